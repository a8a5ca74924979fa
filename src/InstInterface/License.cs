/*
 * Carries licence content only as raw bytes.
 */
namespace InstInterface
{
    public class License
    {
        public byte[] Content { get; set; }
    }
}
