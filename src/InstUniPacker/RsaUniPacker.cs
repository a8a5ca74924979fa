/*
 * Builds and opens hybrid RSA/AES packages. EncryptData signs the UTF-8 text with this packer's
 * private key, packs the text with the packer's public key and the signature, and encrypts the
 * result with a fresh AES key, which is itself RSA-encrypted for the recipient. DecryptData
 * reverses these steps with the same private key and checks the signature against the key list.
 * Both methods need the second constructor's arguments, so an instance built with the empty
 * constructor is only fit for GenKeysPair.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace InstUniPacker
{
    /// <summary>
    /// Packs a text for the holder of the first public key: the body (this packer's public key, the
    /// text and the text's signature) is encrypted with a new AES key, and that key with RSA.
    /// </summary>
    public class RsaUniPacker
    {
        /// <summary>
        /// Splitting GenKeysPair's result on this marker gives the private half first and the
        /// public half second.
        /// </summary>
        private const string KeyNode = "<RsaKeyNode>";

        private readonly string _privateKeyXml;
        private readonly List<string> _publicKeys;

        public RsaUniPacker()
        {
        }

        public RsaUniPacker(string privateKeyXml, List<string> publicKeys)
        {
            _privateKeyXml = privateKeyXml;
            _publicKeys = publicKeys;
        }

        /// <summary>
        /// A new key pair as "private key XML&lt;RsaKeyNode&gt;public key XML".
        /// </summary>
        public string GenKeysPair()
        {
            using (var rsa = new RSACryptoServiceProvider(2048))
                return rsa.ToXmlString(true) + KeyNode + rsa.ToXmlString(false);
        }

        public byte[] EncryptData(string data)
        {
            using (var own = CreateRsa(_privateKeyXml))
            using (var recipient = CreateRsa(_publicKeys[0]))
            using (var aes = Aes.Create())
            {
                var text = Encoding.UTF8.GetBytes(data);
                var body = Pack(Encoding.UTF8.GetBytes(own.ToXmlString(false)), text,
                    own.SignData(text, CryptoConfig.MapNameToOID("SHA256")));
                var encryptedBody = aes.CreateEncryptor().TransformFinalBlock(body, 0, body.Length);
                // The outer layout is the OAEP-encrypted AES key, then the IV, then the
                // ciphertext, each with a length prefix. DecryptData reads the parts back by
                // position, so this order must not change.
                return Pack(recipient.Encrypt(aes.Key, true), aes.IV, encryptedBody);
            }
        }

        public RsaUniPackerResult DecryptData(byte[] package)
        {
            var result = new RsaUniPackerResult();
            try
            {
                var parts = Unpack(package);
                using (var own = CreateRsa(_privateKeyXml))
                using (var aes = Aes.Create())
                {
                    aes.Key = own.Decrypt(parts[0], true);
                    aes.IV = parts[1];
                    var body = Unpack(aes.CreateDecryptor().TransformFinalBlock(parts[2], 0, parts[2].Length));
                    result.SenderPublicKey = Encoding.UTF8.GetString(body[0]);
                    result.DecriptionResult = Encoding.UTF8.GetString(body[1]);
                    // A signature counts if any listed key verifies it. With an empty list
                    // IsSigned is false, but the text is still returned.
                    result.IsSigned = _publicKeys.Any(key => Verify(key, body[1], body[2]));
                }
            }
            catch (Exception)
            {
                // Any failure, such as the wrong private key, bad padding, a damaged package or
                // too few parts, lands here. Fields set before the failure keep their values.
                result.IsErrorDecryption = true;
            }
            return result;
        }

        private static bool Verify(string publicKeyXml, byte[] data, byte[] signature)
        {
            using (var rsa = CreateRsa(publicKeyXml))
                return rsa.VerifyData(data, CryptoConfig.MapNameToOID("SHA256"), signature);
        }

        private static RSACryptoServiceProvider CreateRsa(string keyXml)
        {
            var rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString(keyXml);
            return rsa;
        }

        /// <summary>
        /// Each part as its length (4 bytes) and its bytes.
        /// </summary>
        private static byte[] Pack(params byte[][] parts)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                foreach (var part in parts)
                {
                    // BinaryWriter writes the Int32 length little-endian, so a 3-byte part takes 7
                    // bytes: 03 00 00 00 followed by the data.
                    writer.Write(part.Length);
                    writer.Write(part);
                }
                writer.Flush();
                return stream.ToArray();
            }
        }

        private static byte[][] Unpack(byte[] data)
        {
            var parts = new List<byte[]>();
            using (var reader = new BinaryReader(new MemoryStream(data)))
            {
                while (reader.BaseStream.Position < data.Length)
                {
                    var length = reader.ReadInt32();
                    // Throws on a negative length or one that runs past the end. Empty input
                    // yields zero parts, and fewer than 4 bytes left makes ReadInt32 throw
                    // EndOfStreamException.
                    if (length < 0 || length > data.Length - reader.BaseStream.Position)
                        throw new CryptographicException("Damaged package");
                    parts.Add(reader.ReadBytes(length));
                }
            }
            return parts.ToArray();
        }
    }

    public class RsaUniPackerResult
    {
        public bool IsErrorDecryption { get; set; }

        public bool IsSigned { get; set; }

        public string DecriptionResult { get; set; }

        /// <summary>
        /// The public key the sender packed along, for the reply.
        /// </summary>
        public string SenderPublicKey { get; set; }
    }
}
