/*
 * Exercises the UDP server with unicast and multicast clients, its port checks, and the TCP server
 * sending to a connected client. Handlers store what arrived and set an event that the test waits
 * on with a timeout.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using JALVIRIO.Utilities.Communications;
using Xunit;

namespace Tests
{
    public class SocketTests
    {
        [Fact]
        public void UdpServerReceivesWhatUdpClientSends()
        {
            int port = Net.FreePort();
            string received = null;
            var got = new ManualResetEventSlim();
            var server = new UDP_Server(port);
            server.IncomingUDPMessage += (s, e) => { received = e.Message; got.Set(); };
            server.Start();
            try
            {
                UDP_Client.SendMessage("127.0.0.1", port, "hello udp", false);

                // Fails after 5 s if nothing arrived.
                Assert.True(got.Wait(5000));
                Assert.Equal("hello udp", received);
            }
            finally
            {
                server.Stop();
                server.Dispose();
            }

            // A multicast server hears what is sent to its group; it listens from the pool, so send until it does.
            port = Net.FreePort();
            // The event is reused from the first part and cleared, so only the group message can
            // set it.
            got.Reset();
            var group = new UDP_Server(port) { MCastGroupAddress = IPAddress.Parse("239.255.42.1") };
            group.IncomingUDPMessage += (s, e) => { received = e.Message; got.Set(); };
            group.Start();
            try
            {
                // At most 50 sends, 100 ms apart, about 5 s in all, stopping as soon as the group
                // message has been heard.
                for (int i = 0; i < 50 && !got.IsSet; i++)
                {
                    UDP_Client.SendMessage("239.255.42.1", port, "hello group", true);
                    got.Wait(100);
                }
                Assert.True(got.IsSet);
                Assert.Equal("hello group", received);
            }
            finally
            {
                group.Stop();
            }
        }

        [Fact]
        public void UdpServerRefusesAPortOutOfRangeAndKeepsTheRemotePort()
        {
            var server = new UDP_Server();

            // 70000 is above 65535, the highest port number, and the error message names the value
            // given.
            var error = Assert.Throws<ArgumentException>(() => server.Port = 70000);
            Assert.Contains("70000", error.Message);

            int port = Net.FreePort();
            var remote = new UDP_Server(port) { IsBroadcast = false, RemoteComputer = IPAddress.Loopback };
            remote.Start();
            // After a start and a stop with a remote computer set, Port still holds the value
            // given to the constructor.
            remote.Stop();
            Assert.Equal(port, remote.Port);
        }

        [Fact]
        public void TcpServerSendsToConnectedClientsAndRefusesABusyPort()
        {
            int port = Net.FreePort();
            using (var server = new TCP_Server(port))
            using (var client = new TcpClient("127.0.0.1", port))
            {
                // The server accepts in the background: send until the client has data.
                for (int i = 0; i < 100 && client.Available == 0; i++)
                {
                    // Up to 100 sends, 50 ms apart, about 5 s. Each ends in \r\n, so ReadLine
                    // below can take the first one.
                    server.SendMsg("hello tcp\r\n");
                    Thread.Sleep(50);
                }
                // Only the first line is read; later repeats may still be waiting in the stream.
                Assert.Equal("hello tcp", new StreamReader(client.GetStream()).ReadLine());

                // The first server still holds the port inside the using block, so a second one on
                // the same port throws.
                Assert.Throws<SocketException>(() => new TCP_Server(port));
            }
        }
    }
}
