/*
 * Where a SocksWebProxy listens for HTTP clients, where the SOCKS server listens, and the SOCKS
 * version spoken; by default HTTP port 8118 and the usual SOCKS port 1080.
 */
namespace AIMAPI.Classes.WebProxy
{
    public class ProxyConfig
    {
        public int HttpPort { get; set; } = 8118;
        public int SocksPort { get; set; } = 1080;
        public int Version { get; set; } = 5;
    }
}
