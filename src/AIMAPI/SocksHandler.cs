/*
 * The base of a SOCKS handshake on a socket connected to a proxy. It keeps the socket and user name,
 * the state that the asynchronous handshake shares between its callbacks, and the byte helpers:
 * ReadBytes reads an exact count of bytes, and PortToBytes and AddressToBytes lay out ports and
 * IPv4 addresses as the protocol sends them.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace AIMAPI
{
    /// <summary>
    /// Receives the outcome of an asynchronous handshake step: null on success, else the exception.
    /// </summary>
    internal delegate void HandshakeCallback(Exception error);

    /// <summary>
    /// What an asynchronous handshake hands back to its starter while it runs.
    /// </summary>
    internal sealed class AsyncHandshakeResult
    {
    }

    internal abstract class SocksHandler
    {
        protected HandshakeCallback Callback;
        protected AsyncHandshakeResult AsyncResult;
        protected byte[] ReceiveBuffer;
        protected int BytesReceived;

        protected SocksHandler(Socket server, string username)
        {
            ServerSocket = server;
            Username = username;
        }

        protected Socket ServerSocket { get; }

        protected string Username { get; }

        public abstract void Negotiate(string hostname, int port);

        public abstract void Negotiate(IPEndPoint remoteEP);

        public abstract AsyncHandshakeResult BeginNegotiate(string hostname, int port, HandshakeCallback callback,
            IPEndPoint relayEndPoint);

        public abstract AsyncHandshakeResult BeginNegotiate(IPEndPoint destEP, HandshakeCallback callback,
            IPEndPoint relayEndPoint);

        protected byte[] ReadBytes(int count)
        {
            return ReadBytes(ServerSocket, count);
        }

        /// <summary>
        /// Reads exactly count bytes; a peer that closes first gives a SocketException.
        /// </summary>
        internal static byte[] ReadBytes(Socket socket, int count)
        {
            var buffer = new byte[count];
            var received = 0;
            while (received < count)
            {
                var read = socket.Receive(buffer, received, count - received, SocketFlags.None);
                if (read <= 0) throw new SocketException((int) SocketError.ConnectionReset);
                received += read;
            }
            return buffer;
        }

        /// <summary>
        /// A port as two bytes, high byte first.
        /// </summary>
        protected byte[] PortToBytes(int port)
        {
            return new[] {(byte) (port >> 8), (byte) port};
        }

        /// <summary>
        /// The four bytes of an IPv4 IPAddress.Address in address order: its lowest byte is the first.
        /// </summary>
        protected byte[] AddressToBytes(long address)
        {
            return new[] {(byte) address, (byte) (address >> 8), (byte) (address >> 16), (byte) (address >> 24)};
        }
    }
}
