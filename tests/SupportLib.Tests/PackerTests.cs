/*
 * Runs RsaUniPacker the way a client and a server would use it. A request encrypted for the
 * server's public key opens with the server's private key and reveals the sender's public key,
 * which the server then uses to reply. The client marks a reply as signed only when the signer's
 * key is in its list. A flipped byte makes decryption fail.
 */
using System;
using System.Collections.Generic;
using InstUniPacker;
using Xunit;

namespace SupportLib.Tests
{
    public class PackerTests
    {
        private static string[] NewPair()
        {
            // The tests treat index 0 as the private key and index 1 as the public key, as the
            // SenderPublicKey check confirms.
            return new RsaUniPacker().GenKeysPair().Split(new[] { "<RsaKeyNode>" }, StringSplitOptions.None);
        }

        [Fact]
        public void AReplyOpensSignedOnlyFromATrustedKey()
        {
            var client = NewPair();
            var server = NewPair();
            var other = NewPair();
            var clientPacker = new RsaUniPacker(client[0], new List<string> { server[1] });

            var request = clientPacker.EncryptData("ProductVersion:1.0");
            var opened = new RsaUniPacker(server[0], new List<string>()).DecryptData(request);
            Assert.False(opened.IsErrorDecryption);
            Assert.Equal("ProductVersion:1.0", opened.DecriptionResult);
            Assert.Equal(client[1], opened.SenderPublicKey);

            var reply = new RsaUniPacker(server[0], new List<string> { opened.SenderPublicKey }).EncryptData("user:ok");
            var fromServer = clientPacker.DecryptData(reply);
            Assert.True(fromServer.IsSigned);
            Assert.Equal("user:ok", fromServer.DecriptionResult);

            // A packet from a third key pair still decrypts, because it is encrypted for the
            // client's key. It is not signed, because the client's list holds only the server's
            // key.
            var forged = clientPacker.DecryptData(new RsaUniPacker(other[0], new List<string> { client[1] }).EncryptData("user:ok"));
            Assert.False(forged.IsErrorDecryption);
            Assert.False(forged.IsSigned);

            reply[reply.Length - 1] ^= 0xFF;
            Assert.True(clientPacker.DecryptData(reply).IsErrorDecryption);
        }
    }
}
