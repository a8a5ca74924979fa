using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Unix;
using SupportLib.Services;
using Xunit;

namespace SupportLib.Tests
{
    public class InstallerServiceTests
    {
        /// <summary>
        /// The service opens the pipe on a thread of its own, so the first connection may wait for it.
        /// </summary>
        private static Socket Connect()
        {
            for (var attempt = 0; ; attempt++)
            {
                var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
                try
                {
                    socket.Connect(new UnixEndPoint(Path.Combine(Path.GetTempPath(), "installer_piper")));
                    return socket;
                }
                catch (SocketException) when (attempt < 50)
                {
                    socket.Close();
                    Thread.Sleep(100);
                }
            }
        }

        private static string Send(string message)
        {
            using (var socket = Connect())
            {
                socket.Send(Encoding.Default.GetBytes(message));
                var buffer = new byte[1024];
                return Encoding.Default.GetString(buffer, 0, socket.Receive(buffer));
            }
        }

        [Fact]
        public void PipeCommandsAreRaisedAndAnswered()
        {
            var raised = new BlockingCollection<ServiceCommandArgs>();
            EventHandler<ServiceCommandArgs> handler = (sender, args) => raised.Add(args);
            InstallerService.OnCommand += handler;
            InstallerService.Instance.Init();
            try
            {
                ServiceCommandArgs command;
                Assert.Equal("::::ServiceFinished", Send("InsertEmail::user@example.com"));
                Assert.True(raised.TryTake(out command, 5000));
                Assert.Equal(InstallerServiceCommand.InsertEmail, command.Command);
                Assert.Equal("user@example.com", command.Argument);

                Assert.Equal("::::ServiceFinished", Send("PiperExecuted"));
                Assert.Equal("::::ServiceFinished", Send("NoSuchCommand"));
                Assert.False(raised.TryTake(out command, 500));
            }
            finally
            {
                InstallerService.OnCommand -= handler;
                // The serving thread waits for a client; one more connection lets it see the stop.
                InstallerService.Instance.Close();
                Connect().Close();
            }
        }
    }
}
