/*
 * Calls the generated SOAP clients against the in-process server started by the UserArea
 * collection fixture, which is why this class joins that collection. Both services refuse. Each
 * refusal is text whose field after the first colon parses to an ErrCode.
 */
using System.ServiceModel;
using SupportLib.DemoService;
using SupportLib.ServiceReference;
using Xunit;

namespace SupportLib.Tests
{
    [Collection("UserArea")]
    public class SoapClientTests
    {
        private static EndpointAddress Address(string service)
        {
            return new EndpointAddress("http://127.0.0.1:18089/" + service + ".asmx");
        }

        [Fact]
        public void ActivateHardwareRefuses()
        {
            var client = new ActivateHardwareSoapClient(new BasicHttpBinding(), Address("ActivateHardware"));
            var result = client.AddHardware("alice@example.com", "hash", "s1", "aGlk", "office", "seed");
            // Index 1 is the field between the first and second colon.
            Assert.Equal(ErrCode.CannotActivateThisHardware, result.Split(':')[1].ToErrCode());
        }

        [Fact]
        public void DemoServiceRefuses()
        {
            var client = new DemoServiceSoapClient(new BasicHttpBinding(), Address("DemoService"));
            Assert.Equal(ErrCode.DemoExpired, client.RegisterUser("alice@example.com", "ru", "hash").Split(':')[1].ToErrCode());
            Assert.False(client.PassCaptcha("guid", "ru", 0, "seed"));
        }
    }
}
