/*
 * Where a SocksWebProxy listens for HTTP clients, where the SOCKS server listens, and the SOCKS
 * version spoken.
 */
namespace AIMAPI.Classes.WebProxy
{
    public class ProxyConfig
    {
        public int HttpPort { get; set; }
        public int SocksPort { get; set; }
        public int Version { get; set; } = 5;
    }
}
