/*
 * Turns a device-list reply into a list of Device objects. The base constructor runs first on the
 * same XML text. Then each params element is scanned, but only while the inherited error code is
 * empty. Each child of that element's first device element becomes one Device, filled field by
 * field from named child nodes. The device's type, version and variant, together with the caller's
 * OEM, feed a DeviceInfo that picks the model name and head count, and ParseStatus maps the status
 * text to a DeviceStatus.
 */
using System.Collections.Generic;
using System.Xml;
using AIMAPI.Classes.Data;
using AIMAPI.Classes.General;

namespace AIMAPI.Classes.Parsers
{
    public class DeviceParser : SuccessParser
    {
        /// <summary>
        /// Filled by the constructor in document order. It stays empty when the reply has no params
        /// element, the error code is not empty, or no device element exists.
        /// </summary>
        public List<Device> Devices = new List<Device>();

        public DeviceParser(string xml, OEM oem)
            : base(xml)
        {
            // The XML is parsed again here, apart from the base constructor, so malformed text
            // makes LoadXml throw before any device is added.
            var xmldoc = new XmlDocument();
            xmldoc.LoadXml(xml);
            // GetElementsByTagName finds params elements at any depth, so nested ones are visited
            // too.
            var nodelist = xmldoc.GetElementsByTagName("params");
            foreach (XmlNode node in nodelist)
            {
                // The error code is checked inside the loop, so a non-empty code skips every
                // params element and leaves Devices empty.
                if (_errorcode == "")
                {
                    // Only the first device child is taken; enumerating it below yields its child
                    // nodes, and each child is read as one device record.
                    var device = node.SelectSingleNode("device");
                    if (device != null)
                    {
                        foreach (XmlNode _device in device)
                        {
                            var dev = new Device();
                            // The raw inner XML is kept so fields not copied below can still be
                            // read from the record.
                            dev.Xml = _device.InnerXml;
                            dev.APIVersion = _version;
                            dev.Id = GetNode(_device, "id");
                            dev.SerialNumber = GetNode(_device, "serial_number");
                            dev.MacAddress0 = GetNode(_device, "mac_address0");
                            dev.MacAddress1 = GetNode(_device, "mac_address1");
                            dev.MacAddress2 = GetNode(_device, "mac_address2");
                            dev.Name = GetNode(_device, "name");
                            // The zero-based tags online0 and online1 fill the one-based
                            // properties Online1 and Online2; the ip_address tags below follow the
                            // same shift.
                            dev.Online1 = Str2Bool(GetNode(_device, "online0"));
                            dev.Online2 = Str2Bool(GetNode(_device, "online1"));
                            var type = GetNode(_device, "type");
                            // The comparison is case-sensitive, so any other text, including "RX"
                            // or an empty value, makes the device a transmitter.
                            if (type == "rx")
                                dev.Type = DeviceType.RX;
                            else
                                dev.Type = DeviceType.TX;
                            dev.Version = GetNode(_device, "version");
                            dev.Variant = GetNode(_device, "variant");
                            dev.Credentials = GetNode(_device, "credentials");
                            dev.IPAddress1 = GetNode(_device, "ip_address0");
                            dev.IPAddress2 = GetNode(_device, "ip_address1");
                            dev.Description = GetNode(_device, "description");
                            dev.Location = GetNode(_device, "location");
                            dev.Configured = Str2Bool(GetNode(_device, "configured"));
                            dev.Trusted = Str2Bool(GetNode(_device, "trusted"));
                            dev.ValidFirmware = Str2Bool(GetNode(_device, "valid_firmware"));
                            dev.ValidBackupFirmware = Str2Bool(GetNode(_device, "valid_firmware_backup"));
                            dev.FirmwareMain = GetNode(_device, "firmware_main");
                            dev.FirmwareBackup = GetNode(_device, "firmware_backup");
                            dev.DateAdded = GetNode(_device, "date_added");
                            dev.AIMCertificateUpdatedDateTime = GetNode(_device, "aim_certificate_updated_date_time");
                            dev.Status = ParseStatus(GetNode(_device, "status"));
                            dev.PreferredIPAddress = GetNode(_device, "preferred_ip_address");
                            dev.StId = GetNode(_device, "stid");
                            // Counts go through Str2Int, so if it follows the Useful helper of the
                            // same name, a missing or non-numeric value becomes 0 rather than
                            // failing the parse.
                            dev.CountTransmitterChannels =
                                Str2Int(GetNode(_device, "count_transmitter_channels"));
                            dev.CountTransmitterPresets =
                                Str2Int(GetNode(_device, "count_transmitter_presets"));
                            dev.ConnectionExclusive = Str2Bool(GetNode(_device, "connection_exclusive"));
                            dev.ConnectionControl = GetNode(_device, "connection_control");
                            dev.ConnectionStartTime = GetNode(_device, "connection_starttime");
                            dev.ConnnectionEndTime = GetNode(_device, "connection_endtime");
                            dev.Username = GetNode(_device, "username");
                            dev.UserId = GetNode(_device, "userid");
                            dev.ChannelName = GetNode(_device, "channel_name");
                            dev.CountReceiverGroups = Str2Int(GetNode(_device, "count_receiver_groups"));
                            dev.CountReceiverPresets = Str2Int(GetNode(_device, "count_receiver_presets"));
                            dev.CountUsers = Str2Int(GetNode(_device, "count_users"));
                            // This step must come after Type, Version and Variant are set, because
                            // DeviceInfo derives the model from those three values at
                            // construction.
                            dev.DeviceInfo = new DeviceInfo(dev.Type, dev.Version, dev.Variant, oem);
                            Devices.Add(dev);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each check below is a separate if, so when several lookups match, the last one wins.
        /// Text that matches nothing, including an empty value, leaves the Offline default.
        /// </summary>
        private DeviceStatus ParseStatus(string value)
        {
            var status = DeviceStatus.Offline;

            // This branch only restates the default; it does not change the result.
            if (value == ViewSet.ReplacePlugin(7169))
            {
                status = DeviceStatus.Offline;
            }

            if (value == ViewSet.ReplacePlugin(2693))
            {
                status = DeviceStatus.Online;
            }

            if (value == ViewSet.ReplacePlugin(7172))
            {
                status = DeviceStatus.Rebooting;
            }

            if (value == ViewSet.ReplacePlugin(1214))
            {
                status = DeviceStatus.Upgrading;
            }

            // This is the one state compared against a literal rather than a lookup value.
            if (value == "running_backup_firmware")
            {
                status = DeviceStatus.RunningBackupFirmware;
            }

            return status;
        }
    }
}
