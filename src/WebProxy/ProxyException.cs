/*
 * Thrown when a SOCKS5 proxy refuses a handshake step; a refused CONNECT carries the reply code in
 * its message.
 */
using System;

namespace AIMAPI.Classes.WebProxy
{
    public class ProxyException : Exception
    {
        public ProxyException(string message)
            : base(message)
        {
        }

        public ProxyException(int socksReplyCode)
            : base("[SocksWebProxy] The proxy refused the connection with SOCKS reply code " + socksReplyCode)
        {
        }
    }
}
