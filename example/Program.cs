/*
 * The library's one short example. It reads a server reply from a file, or fetches it from an
 * http:// URL through SocksWebProxy, parses it with the parser that KIND names and prints one record
 * to a line, or the reply's error code and message.
 *   dotnet run --project example -- KIND SOURCE [OEM]
 * KIND is login, devices, channels, presets or cusb; OEM (None, Altaria, Blackbox) goes to DeviceParser.
 */
using System;
using System.IO;
using System.Net.Http;
using AIMAPI.Classes.Data;
using AIMAPI.Classes.Parsers;
using AIMAPI.Classes.WebProxy;

namespace AIMAPI.Example
{
    internal static class Program
    {
        /// <summary>
        /// The example's own CUSB naming; it fits stubs/replies/cusb.xml.
        /// </summary>
        private static readonly CUSBNaming Naming = new CUSBNaming
        {
            ContainerNode = "CUSBS", NameKeyword = "NAME", IpKeyword = "IP", ConnectedToKeyword = "CONNECTEDTO",
            CUSBTypeKeyword = "TYPE", CUSBAcceptCommandName = "accept"
        };

        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: KIND SOURCE [OEM]; KIND is login, devices, channels, presets or cusb");
                return 1;
            }

            var xml = args[1].StartsWith("http://") ? Fetch(args[1]) : File.ReadAllText(args[1]);
            switch (args[0])
            {
                case "login":
                    if (Failed(new SuccessParser(xml))) return 2;
                    var login = new LoginParser(xml);
                    Console.WriteLine("Success={0} Version={1} Token={2}", login.Success, login.Version, login.Token);
                    return 0;
                case "devices":
                    var oem = args.Length > 2 ? (OEM) Enum.Parse(typeof(OEM), args[2]) : OEM.None;
                    var devices = new DeviceParser(xml, oem);
                    if (Failed(devices)) return 2;
                    foreach (var device in devices.Devices)
                        Console.WriteLine("{0} {1} {2} {3} {4} heads={5}", device.Id, device.Name, device.Type,
                            device.Status, device.DeviceInfo.Model, device.DeviceInfo.VideoHeads);
                    return 0;
                case "channels":
                    var channels = new ChannelParser(xml);
                    if (Failed(channels)) return 2;
                    foreach (var channel in channels.Channels)
                        Console.WriteLine("{0} {1} view={2} shared={3} exclusive={4} control={5}", channel.Id, channel.Name,
                            channel.ViewButton, channel.SharedButton, channel.ExclusiveButton, channel.ControlButton);
                    return 0;
                case "presets":
                    var presets = new PresetParser(xml);
                    if (Failed(presets)) return 2;
                    foreach (var preset in presets.Presets)
                        Console.WriteLine("{0} {1} view={2} shared={3} exclusive={4} control={5}", preset.Id, preset.Name,
                            preset.ViewButton, preset.SharedButton, preset.ExclusiveButton, preset.ControlButton);
                    return 0;
                case "cusb":
                    var cusbs = new CUSBParser(xml, Naming);
                    if (Failed(cusbs)) return 2;
                    foreach (var cusb in cusbs.CUSB)
                        Console.WriteLine("{0} {1} {2} {3}", cusb.Id, cusb.Name, cusb.IPAddress, cusb.Type);
                    return 0;
                default:
                    Console.WriteLine("unknown KIND: " + args[0]);
                    return 1;
            }
        }

        private static string Fetch(string url)
        {
            // ProxyConfig's default ports: HTTP 8118, SOCKS 1080.
            var proxy = new SocksWebProxy();
            using (var client = new HttpClient(new HttpClientHandler {Proxy = proxy}))
                return client.GetStringAsync(url).Result;
        }

        private static bool Failed(ParserBase parser)
        {
            if (parser.Error.IsError)
                Console.WriteLine("error {0}: {1}", parser.Error.Code, parser.Error.Message);
            return parser.Error.IsError;
        }
    }
}
