/*
 * SOCKS5 method 0, no authentication: there is nothing to exchange.
 */
using System.Net.Sockets;

namespace AIMAPI
{
    internal sealed class AuthNone : AuthMethod
    {
        public AuthNone(Socket server)
            : base(server)
        {
        }

        public override void Authenticate()
        {
        }
    }
}
