/*
 * An authentication method of a SOCKS5 handshake, run on the socket once the proxy has picked it.
 * Authenticate runs the method's exchange blocking; BeginAuthenticate runs the same exchange on a
 * pool thread and calls back with null, or with the exception it threw.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace AIMAPI
{
    internal abstract class AuthMethod
    {
        protected AuthMethod(Socket server)
        {
            Server = server;
        }

        protected Socket Server { get; }

        public abstract void Authenticate();

        public void BeginAuthenticate(HandshakeCallback callback)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                Exception error = null;
                try
                {
                    Authenticate();
                }
                catch (Exception e)
                {
                    error = e;
                }
                callback(error);
            });
        }
    }
}
