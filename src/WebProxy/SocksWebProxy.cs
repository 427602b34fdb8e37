/*
 * Gives HTTP clients a web proxy that points them at a local listener on the configured HTTP port.
 * Listeners are kept in one static list shared by all instances, so each port is started only
 * once. The constructor finds or starts the listener for its configuration under a lock. GetProxy
 * and IsBypassed then decide where requests go: bypass depends on whether anything on this machine
 * is listening on the SOCKS port.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace AIMAPI.Classes.WebProxy
{ 
    /// <summary>
    /// Another ISocksWebProxy service class.
    /// It shares one proxy listener among all SocksWebProxy instances configured for the same port.
    /// </summary>
    public class SocksWebProxy : IWebProxy
    {        
        /// <summary>
        /// A static container which contains the list of socks servers created by this class.
        /// </summary>
        private static List<ProxyListener> _servers;
        /// <summary>
        /// Static, so every constructor call overwrites it and the most recent allowBypass value
        /// applies to IsBypassed on every instance.
        /// </summary>
        private static bool AllowBypass;

        private ProxyConfig _config;

        /// <summary>
        /// Holds the credentials that are used to authentication HTTP requests with the proxy server.
        /// [Not implemented yet in Socks5 protocol]
        /// </summary>
        private ICredentials _credentials = null;

        /// <summary>
        /// The only constructor of the SocksWebProxy class.
        /// </summary>
        /// <param name="config">Configuration settings of the proxies</param>
        /// <param name="allowBypass">Allows the bypass</param>
        public SocksWebProxy(ProxyConfig config = null, bool allowBypass = true)
        {           
            // Without a configuration the default ports of ProxyConfig are used.
            Config = config ?? new ProxyConfig();
            getAvailableServerWith(Config, allowBypass);            
        }

        // Static object for thread safe locking so the only single proxy instance will be 
        // created for the configuration given on the concrete port.
        private static readonly object __locker = new object();

        /// <summary>
        /// This method returns the running proxy server that corresponds to the given configuration.
        /// If no server is running on that port yet, one is created and started.
        /// </summary>
        /// <param name="config">The object which defines the configuration of the server.</param>
        /// <param name="allowBypass">Defines whether requests may bypass the proxy</param>
        /// <returns>ProxyListener object which serves the given proxy configuration.</returns>
        private ProxyListener getAvailableServerWith(ProxyConfig config, bool allowBypass = true)
        {       
            // The lock keeps two threads asking for the same port from each creating and starting
            // a listener.
            lock (__locker)
            {
                AllowBypass = allowBypass;
                if (_servers == null) { _servers = new List<ProxyListener>(); };
                // Listeners are matched by HTTP port alone, so a second configuration on a port
                // already in use reuses the first listener.
                var server = 
                    _servers.Where( 
                        s => s.Port == config.HttpPort
                    ).FirstOrDefault();               

                if (server == null)
                {
                    server = new ProxyListener(config);
                    server.Start();
                    _servers.Add(server);
                }

                // A reused listener must have the same Version as the new configuration; for
                // example, asking for a different Version on a port already served throws instead
                // of sharing it.
                if (server.Version != config.Version) 
                    throw new Exception("[SocksWebProxy] Port is in use by another proxy server: " + config.HttpPort.ToString());

                return server;
            }
        }

        private ProxyConfig Config
        {
            get => _config;
            set => _config = value;
        }

        #region IWebProxy implementation

        /// <summary>
        /// Holds the credentials that are used to authentication HTTP requests with the proxy server.
        /// [Not implemented yet in Socks5 protocol]
        /// </summary>
        public ICredentials Credentials
        {
            get
            {                
                return _credentials;
            }
            set
            {
                _credentials = value;
            }
        }

        /// <summary>
        /// This function returns the modified address of the destination
        /// where the request will be sent!
        /// </summary>
        /// <param name="destination">The original destination address as provided by the user.</param>
        /// <returns>The new destination address pointing to the http proxy server</returns>
        public Uri GetProxy(Uri destination)
        {
            // The destination is ignored: every request is routed to the local listener at the
            // configured HTTP port.
            return new Uri("http://localhost:" + Config.HttpPort.ToString());
        }

        /// <summary>
        /// This function checks whether the destination should be bypassed and
        /// isn't supposed to be proxied.
        /// When bypassing is allowed, requests are bypassed while the SOCKS server is not running.
        /// </summary>
        /// <param name="host">The original destination address as provided by the user.</param>
        /// <returns>Whether the bypass is needed</returns>
        public bool IsBypassed(Uri host)
        {
            // With bypass allowed, requests go direct whenever no local TCP listener is found on
            // the SOCKS port; with it disallowed, they are always proxied.
            if (AllowBypass) { return !IsActive(); }
            return false;            
        }
        #endregion

        /// <summary>
        /// Check whether the SOCKS server is running.
        /// </summary>
        /// <returns>Whether a listener is active on the SOCKS port</returns>
        public bool IsActive()
        {
            // Any active local TCP listener on SocksPort counts, whatever its address or owning
            // process.
            return
                IPGlobalProperties.GetIPGlobalProperties().
                    GetActiveTcpListeners().
                    Any( 
                        endpoints => endpoints.Port == Config.SocksPort
                    );
        }
    }
}
