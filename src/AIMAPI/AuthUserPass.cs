/*
 * SOCKS5 method 2, username and password (RFC 1929): it sends version 1, the user name and the
 * password, each behind its length byte, and reads the two-byte reply. A status other than 0 means
 * the proxy refused the credentials and throws a ProxyException.
 */
using System;
using System.Net.Sockets;
using System.Text;
using AIMAPI.Classes.WebProxy;

namespace AIMAPI
{
    internal sealed class AuthUserPass : AuthMethod
    {
        private readonly string _username;
        private readonly string _password;

        public AuthUserPass(Socket server, string username, string password)
            : base(server)
        {
            _username = username;
            _password = password;
        }

        public override void Authenticate()
        {
            var user = Encoding.ASCII.GetBytes(_username);
            var pass = Encoding.ASCII.GetBytes(_password);
            var data = new byte[3 + user.Length + pass.Length];
            data[0] = 1; // Sub-negotiation version
            data[1] = (byte) user.Length;
            Array.Copy(user, 0, data, 2, user.Length);
            data[2 + user.Length] = (byte) pass.Length;
            Array.Copy(pass, 0, data, 3 + user.Length, pass.Length);
            Server.Send(data);

            var reply = SocksHandler.ReadBytes(Server, 2);
            if (reply[1] != 0) throw new ProxyException("[SocksWebProxy] The proxy refused the user name or password.");
        }
    }
}
