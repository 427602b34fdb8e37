/*
 * Sending HTTP through SOCKS5, against Debian's microsocks, which each test starts on a free
 * loopback port and the class ends: SocksWebProxy and its ProxyListener, and the Socks5Handler
 * handshake beneath them. The tests share one class, so they run one at a time over
 * SocksWebProxy's static state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AIMAPI.Classes.WebProxy;
using Xunit;

namespace AIMAPI.Tests
{
    /// <summary>
    /// Runs the proxy stack over real loopback sockets. In each test a microsocks process sits
    /// behind SocksWebProxy's HTTP listener, and small one-shot TCP servers act as targets. Unused
    /// ports stand in for dead targets and silent SOCKS servers. The tests cover request rewriting,
    /// CONNECT tunnelling, the 502 answer, bypass decisions, and synchronous and callback-based
    /// password handshakes. Refusals must arrive as ProxyException and truncated replies as
    /// SocketException.
    /// </summary>
    public class ProxyTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test and disposes it afterwards, so each test's
        /// SOCKS processes are killed when that test ends.
        /// </summary>
        private readonly List<Process> _socks = new List<Process>();

        public void Dispose()
        {
            foreach (var process in _socks) process.Kill();
        }

        /// <summary>
        /// Binding to port 0 lets the system choose a port, which is released again at once. It
        /// then serves either as a port for a new server or as one where nothing listens.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static Socket Connected(int port)
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Connect(IPAddress.Loopback, port);
            return socket;
        }

        /// <summary>
        /// Starts microsocks on loopback with any extra arguments, then polls until it accepts a
        /// connection. The port is returned even if polling runs out.
        /// </summary>
        private int StartSocks(string args = "")
        {
            var port = FreePort();
            _socks.Add(Process.Start("microsocks", "-i 127.0.0.1 -p " + port + " " + args));
            // The loop polls up to 100 times with 50 ms pauses, about five seconds in all.
            for (var tries = 0; tries < 100; tries++)
            {
                try
                {
                    Connected(port).Close();
                    break;
                }
                catch (SocketException)
                {
                    Thread.Sleep(50);
                }
            }
            return port;
        }

        /// <summary>
        /// Starts an asynchronous handshake and gives what it calls back with, within ten seconds.
        /// </summary>
        private static Exception Outcome(Action<HandshakeCallback> start)
        {
            // The callback gets null on success and the exception on failure, and that value
            // completes the task.
            var done = new TaskCompletionSource<Exception>();
            start(error => done.SetResult(error));
            // The assertion fails the test after ten seconds if no callback arrives, so a lost
            // callback cannot hang the run.
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(10)));
            return done.Task.Result;
        }

        /// <summary>
        /// A target on a free port that takes one connection, answers it and gives what it received.
        /// </summary>
        private static Task<string> Target(string answer, out int port)
        {
            // The listener is bound before the method returns, so the port is accepting before the
            // caller hands it to the proxy.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint) listener.LocalEndpoint).Port;
            return Task.Run(() =>
            {
                using (var socket = listener.AcceptSocket())
                {
                    var buffer = new byte[4096];
                    // A single Receive is used, so the check relies on the request arriving in one
                    // read of at most 4096 bytes.
                    var read = socket.Receive(buffer);
                    // Sending the answer and then disposing the socket closes the target side,
                    // which ends the proxy's relay.
                    socket.Send(Encoding.ASCII.GetBytes(answer));
                    listener.Stop();
                    return Encoding.ASCII.GetString(buffer, 0, read);
                }
            });
        }

        [Fact]
        public async Task HttpClientFetchesAPageThroughSocks()
        {
            var proxy = new SocksWebProxy(new ProxyConfig {HttpPort = FreePort(), SocksPort = StartSocks()});
            var seen = Target("HTTP/1.1 200 OK\r\nContent-Length: 5\r\n\r\nhello", out var port);
            using (var client = new HttpClient(new HttpClientHandler {Proxy = proxy}))
            {
                // HttpClient sends an absolute-form GET to the proxy, and the target must see it
                // rewritten to origin form with the path and query kept and Connection: close
                // added.
                Assert.Equal("hello", await client.GetStringAsync("http://127.0.0.1:" + port + "/page?x=1"));
                Assert.StartsWith("GET /page?x=1 HTTP/1.1\r\n", await seen);
                Assert.Contains("\r\nConnection: close\r\n", await seen);

                // Nothing listens on the fresh port, so the SOCKS CONNECT fails and the listener
                // answers 502.
                var closed = await client.GetAsync("http://127.0.0.1:" + FreePort() + "/");
                Assert.Equal(HttpStatusCode.BadGateway, closed.StatusCode);
            }
        }

        [Fact]
        public async Task ConnectRequestIsTunnelled()
        {
            var config = new ProxyConfig {HttpPort = FreePort(), SocksPort = StartSocks()};
            // The test expects the constructor alone to start listening on config.HttpPort.
            new SocksWebProxy(config);
            var seen = Target("pong", out var port);
            using (var client = new TcpClient("127.0.0.1", config.HttpPort))
            {
                var stream = client.GetStream();
                // "ping" follows the CONNECT head in the same write. The listener reads the head a
                // byte at a time, so "ping" stays in the socket and is relayed to the target.
                stream.Write(Encoding.ASCII.GetBytes("CONNECT 127.0.0.1:" + port + " HTTP/1.1\r\n\r\nping"));
                Assert.Equal("ping", await seen);
                // ReadToEnd returns once the target has closed and the relay has shut the sockets
                // down, and the 200 line must come before the target's reply.
                Assert.Equal("HTTP/1.1 200 Connection established\r\n\r\npong", new StreamReader(stream).ReadToEnd());
            }
        }

        [Fact]
        public void BypassFollowsWhetherTheSocksServerListens()
        {
            var destination = new Uri("http://127.0.0.1/");
            // The default config's HttpPort 8118 shows up as the proxy address localhost:8118.
            Assert.Equal(new Uri("http://localhost:8118/"), new SocksWebProxy().GetProxy(destination));
            var idle = new ProxyConfig {HttpPort = FreePort(), SocksPort = FreePort()};
            // Nothing listens on SocksPort, so the destination is bypassed by default. With false
            // as the second argument it is not bypassed.
            Assert.True(new SocksWebProxy(idle).IsBypassed(destination));
            Assert.False(new SocksWebProxy(idle, false).IsBypassed(destination));

            var active = new SocksWebProxy(new ProxyConfig {HttpPort = FreePort(), SocksPort = StartSocks()});
            // Once the SOCKS server is running, the proxy reports itself active and the
            // destination is not bypassed.
            Assert.True(active.IsActive());
            Assert.False(active.IsBypassed(destination));
        }

        [Fact]
        public void AnotherVersionOnAPortInUseThrows()
        {
            var config = new ProxyConfig {HttpPort = FreePort(), SocksPort = FreePort()};
            new SocksWebProxy(config);
            // Assert.Throws needs the exact type Exception, so a derived exception such as
            // ProxyException would fail this test.
            Assert.Throws<Exception>(() => new SocksWebProxy(new ProxyConfig {HttpPort = config.HttpPort, Version = 4}));
        }

        [Fact]
        public async Task PasswordHandshakeReachesTheTarget()
        {
            var socks = StartSocks("-u user -P secret");
            var seen = Target("", out var port);
            var socket = Connected(socks);
            // After the synchronous handshake the socket is a raw tunnel, so byte 42 arrives at
            // the target as "*".
            new Socks5Handler(socket, "user", "secret").Negotiate("127.0.0.1", port);
            socket.Send(new byte[] {42});
            Assert.Equal("*", await seen);

            seen = Target("", out port);
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // The socket is not connected yet. BeginNegotiate is given the target, the callback
            // and the SOCKS endpoint, and a null outcome means success, after which byte 43
            // arrives as "+".
            Assert.Null(Outcome(callback => new Socks5Handler(socket, "user", "secret").BeginNegotiate(
                new IPEndPoint(IPAddress.Loopback, port), callback, new IPEndPoint(IPAddress.Loopback, socks))));
            socket.Send(new byte[] {43});
            Assert.Equal("+", await seen);
        }

        [Fact]
        public void RefusedHandshakesThrowProxyException()
        {
            var socks = StartSocks("-u user -P secret");
            // A wrong password must be refused during authentication, before any CONNECT.
            Assert.Throws<ProxyException>(() =>
                new Socks5Handler(Connected(socks), "user", "wrong").Negotiate("127.0.0.1", 80));

            var refused = Assert.Throws<ProxyException>(() =>
                new Socks5Handler(Connected(socks), "user", "secret").Negotiate("127.0.0.1", FreePort()));
            Assert.EndsWith("code 5", refused.Message);

            // On the callback path the same refusal is handed to the callback as a ProxyException
            // instead of being thrown.
            var asyncRefused = Outcome(callback => new Socks5Handler(
                new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp), "user", "secret").BeginNegotiate(
                new IPEndPoint(IPAddress.Loopback, FreePort()), callback, new IPEndPoint(IPAddress.Loopback, socks)));
            Assert.EndsWith("code 5", Assert.IsType<ProxyException>(asyncRefused).Message);
        }

        [Fact]
        public void AsyncHandshakeReportsAReplyCutShort()
        {
            // A fake SOCKS server accepts the no-authentication method with 5, 0. It then answers
            // the connect request with only three bytes and closes.
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            Task.Run(() =>
            {
                using (var socket = proxy.AcceptSocket())
                {
                    var buffer = new byte[64];
                    socket.Receive(buffer);
                    socket.Send(new byte[] {5, 0});
                    socket.Receive(buffer);
                    socket.Send(new byte[] {5, 0, 0});
                }
                proxy.Stop();
            });
            // A SOCKS5 reply is longer than three bytes, so the handshake meets a closed
            // connection and must pass a SocketException to the callback. The fake server never
            // contacts example.org.
            Assert.IsType<SocketException>(Outcome(callback =>
                new Socks5Handler(new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)).BeginNegotiate(
                    "example.org", 80, callback, (IPEndPoint) proxy.LocalEndpoint)));
        }
    }
}
