/*
 * The HTTP proxy that a SocksWebProxy points its clients at. It listens on 127.0.0.1:Port and
 * serves each client on a background thread. Every target is reached through the SOCKS server on
 * 127.0.0.1:SocksPort by a Socks5Handler handshake. A CONNECT request is answered 200 and then
 * tunnelled; an absolute-form request goes on in origin-form with Connection: close. Bytes are then
 * relayed both ways until one side closes. A failed handshake is answered 502.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace AIMAPI.Classes.WebProxy
{
    public class ProxyListener
    {
        private readonly ProxyConfig _config;
        private TcpListener _listener;

        public ProxyListener(ProxyConfig config)
        {
            _config = config;
        }

        public int Port
        {
            get { return _config.HttpPort; }
        }

        public int Version
        {
            get { return _config.Version; }
        }

        public void Start()
        {
            _listener = new TcpListener(IPAddress.Loopback, Port);
            _listener.Start();
            new Thread(Accept) {IsBackground = true}.Start();
        }

        private void Accept()
        {
            while (true)
            {
                var client = _listener.AcceptSocket();
                new Thread(() => Serve(client)) {IsBackground = true}.Start();
            }
        }

        private void Serve(Socket client)
        {
            var server = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                // The head is read a byte at a time, so any body stays in the socket for the relay.
                var head = "";
                while (!head.EndsWith("\r\n\r\n", StringComparison.Ordinal))
                    head += (char) SocksHandler.ReadBytes(client, 1)[0];
                var lines = head.Split(new[] {"\r\n"}, StringSplitOptions.RemoveEmptyEntries);
                var request = lines[0].Split(' ');
                var connect = request[0] == "CONNECT";
                var target = new Uri(connect ? "http://" + request[1] : request[1]);

                try
                {
                    server.Connect(IPAddress.Loopback, _config.SocksPort);
                    new Socks5Handler(server).Negotiate(target.DnsSafeHost, target.Port);
                }
                catch (Exception)
                {
                    client.Send(Encoding.ASCII.GetBytes("HTTP/1.1 502 Bad Gateway\r\nConnection: close\r\n\r\n"));
                    return;
                }

                if (connect)
                {
                    client.Send(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
                }
                else
                {
                    var origin = new StringBuilder(request[0] + " " + target.PathAndQuery + " " + request[2] + "\r\n");
                    for (var i = 1; i < lines.Length; i++)
                    {
                        var name = lines[i].Split(':')[0].Trim();
                        if (!name.Equals("Connection", StringComparison.OrdinalIgnoreCase) &&
                            !name.Equals("Proxy-Connection", StringComparison.OrdinalIgnoreCase))
                            origin.Append(lines[i] + "\r\n");
                    }
                    origin.Append("Connection: close\r\n\r\n");
                    server.Send(Encoding.ASCII.GetBytes(origin.ToString()));
                }

                using (var clientStream = new NetworkStream(client))
                using (var serverStream = new NetworkStream(server))
                {
                    var relays = new[]
                    {
                        Task.Run(() => clientStream.CopyTo(serverStream)),
                        Task.Run(() => serverStream.CopyTo(clientStream))
                    };
                    Task.WaitAny(relays);
                    // Shutting both sockets down ends the other copy, so they close with nothing
                    // pending and the last bytes sent are not lost to a reset.
                    client.Shutdown(SocketShutdown.Both);
                    server.Shutdown(SocketShutdown.Both);
                    Task.WaitAll(relays);
                }
            }
            catch (Exception)
            {
                // The client or the target went away; there is no one left to answer.
            }
            finally
            {
                server.Close();
                client.Close();
            }
        }
    }
}
