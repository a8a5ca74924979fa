/*
 * Exercises InstallerService through its Unix domain socket in the temp folder. The helpers
 * connect with retries, send one message and read one reply of up to 1024 bytes. They stop the
 * service by closing it, waking its serving thread with a throwaway connection, and waiting for
 * the socket file to disappear. The first test checks that a known command reaches OnCommand, that
 * every message gets the finishing reply, and that the idle service does not spin. The second test
 * checks that Close straight after Init still removes the socket.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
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
        private static readonly string SocketPath = Path.Combine(Path.GetTempPath(), "installer_piper");

        /// <summary>
        /// The service opens the pipe on a thread of its own, so the first connection may wait for it.
        /// </summary>
        private static Socket Connect()
        {
            // Makes up to 51 attempts 100 ms apart, about 5 s in all. The filter lets the 51st
            // failure propagate to the caller.
            for (var attempt = 0; ; attempt++)
            {
                var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
                try
                {
                    socket.Connect(new UnixEndPoint(SocketPath));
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
                // One Receive is taken as the whole reply, so a reply longer than 1024 bytes, or
                // one split across reads, would be cut short.
                socket.Send(Encoding.Default.GetBytes(message));
                var buffer = new byte[1024];
                return Encoding.Default.GetString(buffer, 0, socket.Receive(buffer));
            }
        }

        /// <summary>
        /// A serving thread that waits for a client sees the stop once one has come and gone; the
        /// pipe's socket is gone once the thread has closed the pipe.
        /// </summary>
        private static void Stop()
        {
            InstallerService.Instance.Close();
            try
            {
                Connect().Close();
            }
            catch (SocketException)
            {
            }
            // Waits up to 5 s for the socket file to go without failing here, leaving the check to
            // the test's own assertion.
            for (var attempt = 0; attempt < 50 && File.Exists(SocketPath); attempt++)
                Thread.Sleep(100);
        }

        [Fact]
        public void PipeCommandsAreRaisedAndAnswered()
        {
            var raised = new BlockingCollection<ServiceCommandArgs>();
            EventHandler<ServiceCommandArgs> handler = (sender, args) => raised.Add(args);
            InstallerService.OnCommand += handler;
            InstallerService.Instance.Init();
            // The second service finds the pipe in use and leaves it to the first.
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
                // PiperExecuted and an unknown command get the same reply, yet neither raises an
                // event within half a second.
                Assert.False(raised.TryTake(out command, 500));

                // Checks that the serving thread blocks instead of spinning: over one second of
                // sleep, the whole process may use less than 500 ms of CPU.
                var processorTime = Process.GetCurrentProcess().TotalProcessorTime;
                Thread.Sleep(1000);
                Assert.True(Process.GetCurrentProcess().TotalProcessorTime - processorTime < TimeSpan.FromMilliseconds(500));
            }
            finally
            {
                InstallerService.OnCommand -= handler;
                Stop();
            }
            Assert.False(File.Exists(SocketPath));
        }

        [Fact]
        public void CloseRightAfterInitStopsTheService()
        {
            InstallerService.Instance.Init();
            Stop();
            Assert.False(File.Exists(SocketPath));
        }
    }
}
