/*
 * Runs the client side of a SOCKS5 handshake on a socket connected to a proxy. It offers the
 * no-authentication and username/password methods and lets a dispatcher for the proxy's chosen
 * method finish that step. It then sends a CONNECT request for a host name or an IPv4 endpoint and
 * consumes the proxy's reply. Negotiate does this with blocking calls through Negotiate(byte[]),
 * while BeginNegotiate does it as a chain of callbacks from OnConnect to OnReadLast. That chain
 * shares ReceiveBuffer as its receive buffer and BytesReceived as the count of bytes received so
 * far. The callback gets the exception from whichever step fails, or null once the reply is fully
 * read.
 */
using System;
using AIMAPI.Classes.WebProxy;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace AIMAPI
{
    /// <summary>
    ///     Performs the SOCKS5 handshake with a proxy server.
    /// </summary>
    internal sealed class Socks5Handler : SocksHandler
    {
    #region Private Variables

        /// <summary>
        /// Backing field for Password; the constructors default it to an empty string, so it is
        /// never null.
        /// </summary>
        private string _password;
        /// <summary>
        /// Backing field for ConnectRequest, the CONNECT request built by BeginNegotiate and sent
        /// only after authentication succeeds in OnAuthenticated.
        /// </summary>
        private byte[] _connectRequest;

    #endregion

    #region Public methods

        /// <summary>
        ///     Create a new instance of Socks5Handler class.
        /// </summary>
        /// <param name="server">The socket connected to the proxy server.</param>
        public Socks5Handler(Socket server)
            : this(server, "")
        {
        }

        /// <summary>
        ///     Create a new instance of Socks5Handler class.
        /// </summary>
        /// <param name="server">The socket connected to the proxy server.</param>
        /// <param name="username">The user name for the proxy server.</param>
        public Socks5Handler(Socket server, string username)
            : this(server, username, "")
        {
        }

        /// <summary>
        ///     Create a new instance of Socks5Handler class.
        /// </summary>
        /// <exception cref="ArgumentNullException">Thrown if the password is NULL.</exception>
        /// <param name="server">The socket connected to the proxy server.</param>
        /// <param name="username">The user name for the proxy server.</param>
        /// <param name="password">The password for the proxy server.</param>
        public Socks5Handler(Socket server, string username, string password)
            : base(server, username)
        {
            Password = password;
        }

    #endregion

    #region Async Methods

        private void Authenticate()
        {
            // Greeting: SOCKS version 5, two methods offered, 0 (no authentication) and 2
            // (username/password).
            ServerSocket.Send(new byte[] {5, 2, 0, 2});
            var result = ReadBytes(2);
            // Byte 1 of the method reply is the method the proxy picked; 255 means it accepts
            // neither offered method.
            if (result[1] == 255) throw new ProxyException("SocksWebProxy server is not supporting API connection method.");

            AuthMethod dispatcher;

            // Method 0 gets an AuthNone on the bare socket and method 2 gets an
            // AuthUserPass carrying the stored user name and password; any other value does not
            // match the offer and throws.
            switch (result[1])
            {
                case 0:
                    dispatcher = new AuthNone(ServerSocket);
                    break;
                case 2:
                    dispatcher = new AuthUserPass(ServerSocket, Username, Password);
                    break;
                default:
                    throw new ProtocolViolationException();
            }

            dispatcher.Authenticate();
        }

        private byte[] GetHostPortBytes(string hostname, int port)
        {
            if (hostname == null) throw new ArgumentNullException();
            // The host name length has to fit in the single length byte at data[4], so 255 is the
            // limit; ports outside 1..65535 are rejected before anything is sent.
            if (port <= 0 || port > 65535 || hostname.Length > 255) throw new ArgumentException();

            // Compose the connect request message
            var data = new byte[7 + hostname.Length];
            data[0] = 5; // SOCKS v5
            data[1] = 1; // Connect
            data[2] = 0; // Reserved
            data[3] = 3; // DOMAINNAME
            data[4] = (byte) hostname.Length; // hostname.Length
            // ASCII encodes every char to exactly one byte, so copying hostname.Length bytes
            // always fills the name slot.
            Array.Copy(Encoding.ASCII.GetBytes(hostname), 0, data, 5, hostname.Length);
            Array.Copy(PortToBytes(port), 0, data, hostname.Length + 5, 2); // Port

            return data;
        }

        private byte[] GetEndPointBytes(IPEndPoint endpoint)
        {
            if (endpoint == null) throw new ArgumentNullException();

            // Compose the connect request message
            var data = new byte[10];
            data[0] = 5; // SOCKS version
            data[1] = 1; // Connect
            data[2] = 0; // Reserved
            data[3] = 1; // IPV4
            // IPAddress.Address throws for IPv6 addresses, so only IPv4 endpoints fit this fixed
            // layout.
            Array.Copy(AddressToBytes(endpoint.Address.Address), 0, data, 4, 4);
            Array.Copy(PortToBytes(endpoint.Port), 0, data, 8, 2);

            return data;
        }

        public override void Negotiate(string hostname, int port)
        {
            Negotiate(GetHostPortBytes(hostname, port));
        }

        public override void Negotiate(IPEndPoint remoteEP)
        {
            Negotiate(GetEndPointBytes(remoteEP));
        }

        private void Negotiate(byte[] data)
        {
            // Method selection and any authentication must finish before the proxy accepts a
            // CONNECT request.
            Authenticate();

            ServerSocket.Send(data);

            // The first four reply bytes are version, reply code, reserved byte and address type.
            var reply = ReadBytes(4);

            // A nonzero reply code means the proxy refused the connect; the socket is closed and
            // the code goes into the ProxyException.
            if (reply[1] != 0)
            {
                ServerSocket.Close();
                throw new ProxyException(reply[1]);
            }

            // The bound-address tail is read only to empty it from the socket: IPv4 needs 4 + 2
            // bytes, a domain needs its length byte then length + 2, and IPv6 needs 16 + 2 = 18.
            switch (reply[3])
            {
                case 1:
                    ReadBytes(6);
                    break;
                case 3:
                    var length = ReadBytes(1)[0];
                    ReadBytes(length + 2);
                    break;
                case 4:
                    ReadBytes(18);
                    break;
                default:
                    ServerSocket.Close();
                    throw new ProtocolViolationException();
            }
        }

        public override AsyncHandshakeResult BeginNegotiate(string hostname, int port, HandshakeCallback callback,
            IPEndPoint relayEndPoint)
        {
            // Callback receives every outcome of the async chain: the exception from the
            // failing step, or null on success.
            Callback = callback;
            // The request is built before connecting, so bad host or port arguments throw here
            // synchronously instead of reaching the callback.
            ConnectRequest = GetHostPortBytes(hostname, port);
            ServerSocket.BeginConnect(relayEndPoint, OnConnect, ServerSocket);

            AsyncResult = new AsyncHandshakeResult();
            return AsyncResult;
        }

        public override AsyncHandshakeResult BeginNegotiate(IPEndPoint destEP, HandshakeCallback callback,
            IPEndPoint relayEndPoint)
        {
            Callback = callback;
            ConnectRequest = GetEndPointBytes(destEP);
            ServerSocket.BeginConnect(relayEndPoint, OnConnect, ServerSocket);

            AsyncResult = new AsyncHandshakeResult();
            return AsyncResult;
        }

        private void OnConnect(IAsyncResult ar)
        {
            try
            {
                ServerSocket.EndConnect(ar);
            }
            catch (Exception e)
            {
                Callback(e);
                return;
            }

            try
            {
                // Sends the same two-method greeting as the blocking path.
                ServerSocket.BeginSend(new byte[] {5, 2, 0, 2}, 0, 4, SocketFlags.None, OnMethodSent, ServerSocket);
            }
            catch (Exception e)
            {
                Callback(e);
                return;
            }
        }

        private void OnMethodSent(IAsyncResult ar)
        {
            try
            {
                ServerSocket.EndSend(ar);
            }
            catch (Exception e)
            {
                Callback(e);
                return;
            }

            try
            {
                // BytesReceived counts the bytes received so far, so it restarts at zero for each new
                // buffer.
                ReceiveBuffer = new byte[1024];
                BytesReceived = 0;
                ServerSocket.BeginReceive(ReceiveBuffer, 0, ReceiveBuffer.Length, SocketFlags.None, OnMethodReceive,
                    ServerSocket);
            }
            catch (Exception e)
            {
                Callback(e);
                return;
            }
        }

        private void OnMethodReceive(IAsyncResult ar)
        {
            try
            {
                var received = ServerSocket.EndReceive(ar);
                // A receive of zero bytes means the peer closed the connection before the whole
                // reply arrived.
                if (received <= 0) throw new SocketException();
                BytesReceived = BytesReceived + received;
            }
            catch (Exception e)
            {
                Callback(e);
                return;
            }

            try
            {
                // A short read is resumed at offset BytesReceived until both method-reply bytes are
                // present.
                if (BytesReceived < 2)
                {
                    ServerSocket.BeginReceive(ReceiveBuffer, BytesReceived, ReceiveBuffer.Length - BytesReceived, SocketFlags.None, OnMethodReceive, ServerSocket);
                }
                else
                {
                    AuthMethod dispatcher;

                    // Unlike the blocking path, a refusal (255) or any unknown method is reported
                    // as a SocketException through the callback rather than thrown.
                    switch (ReceiveBuffer[1])
                    {
                        case 0:
                            dispatcher = new AuthNone(ServerSocket);
                            break;
                        case 2:
                            dispatcher = new AuthUserPass(ServerSocket, Username, Password);
                            break;
                        default:
                            Callback(new SocketException());
                            return;
                    }

                    // The dispatcher runs the method's step and then calls OnAuthenticated, with
                    // null on success.
                    dispatcher.BeginAuthenticate(new HandshakeCallback(OnAuthenticated));
                }
            }
            catch (Exception e)
            {
                Callback(e);
                return;
            }
        }

        private void OnAuthenticated(Exception e)
        {
            if (e != null)
            {
                Callback(e);
                return;
            }

            try
            {
                ServerSocket.BeginSend(ConnectRequest, 0, ConnectRequest.Length, SocketFlags.None, OnSent, ServerSocket);
            }
            catch (Exception e1)
            {
                Callback(e1);
                return;
            }
        }

        private void OnSent(IAsyncResult ar)
        {
            try
            {
                ServerSocket.EndSend(ar);
            }
            catch (Exception e)
            {
                Callback(e);
                return;
            }

            try
            {
                // Five bytes cover the four-byte reply header plus the first address byte, which
                // for a domain reply is its length.
                ReceiveBuffer = new byte[5];
                BytesReceived = 0;
                ServerSocket.BeginReceive(ReceiveBuffer, 0, ReceiveBuffer.Length,
                    SocketFlags.None, OnReceive, ServerSocket);
            }
            catch (Exception e)
            {
                Callback(e);
                return;
            }
        }

        private void OnReceive(IAsyncResult ar)
        {
            try
            {
                var received = ServerSocket.EndReceive(ar);
                if (received <= 0) throw new SocketException();
                BytesReceived = BytesReceived + received;
            }
            catch (Exception e)
            {
                Callback(e);
                return;
            }

            try
            {
                if (BytesReceived == ReceiveBuffer.Length)
                {
                    // ProcessReply can throw ProxyException or ProtocolViolationException; the catch
                    // below passes it to the callback.
                    ProcessReply(ReceiveBuffer);
                }
                else
                {
                    ServerSocket.BeginReceive(ReceiveBuffer, BytesReceived, ReceiveBuffer.Length - BytesReceived, SocketFlags.None, OnReceive, ServerSocket);
                }
            }
            catch (Exception e)
            {
                Callback(e);
                return;
            }
        }

        private void ProcessReply(byte[] result)
        {
            // A nonzero reply code means the proxy refused the connect, as in the blocking path.
            if (result[1] != 0) throw new ProxyException(result[1]);

            // One address byte is already read: IPv4 needs 4 - 1 + 2 = 5 more bytes, a domain of
            // length result[4] needs result[4] + 2, and IPv6 needs 16 - 1 + 2 = 17.
            switch (result[3])
            {
                case 1:
                    ReceiveBuffer = new byte[5];
                    break;
                case 3:
                    ReceiveBuffer = new byte[result[4] + 2];
                    break;
                case 4:
                    ReceiveBuffer = new byte[17];
                    break;
                default:
                    throw new ProtocolViolationException();
            }

            BytesReceived = 0;
            ServerSocket.BeginReceive(ReceiveBuffer, 0, ReceiveBuffer.Length, SocketFlags.None, OnReadLast,
                ServerSocket);
        }

        private void OnReadLast(IAsyncResult ar)
        {
            try
            {
                var received = ServerSocket.EndReceive(ar);
                if (received <= 0) throw new SocketException();
                BytesReceived = BytesReceived + received;
            }
            catch (Exception e)
            {
                Callback(e);
                return;
            }

            try
            {
                if (BytesReceived == ReceiveBuffer.Length)
                {
                    // A null argument tells the callback the whole reply was read.
                    Callback(null);
                }
                else
                {
                    ServerSocket.BeginReceive(ReceiveBuffer, BytesReceived, ReceiveBuffer.Length - BytesReceived,
                        SocketFlags.None, OnReadLast, ServerSocket);
                }
            }
            catch (Exception e)
            {
                Callback(e);
                return;
            }
        }

        private string Password
        {
            get => _password;
            set
            {
                // Null is rejected here, which is why the shorter constructors pass "" rather than
                // null.
                if (value == null) throw new ArgumentNullException();
                _password = value;
            }
        }

        private byte[] ConnectRequest { get => _connectRequest; set => _connectRequest = value; }

    #endregion
    }
}
