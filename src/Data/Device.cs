/*
 * A device record as DeviceParser fills it from one child of a params element's device element,
 * with the DeviceInfo that names its model.
 */
using AIMAPI.Classes.General;

namespace AIMAPI.Classes.Data
{
    /// <summary>
    /// String fields start as an empty string, flags as false and counts as zero; DeviceInfo alone
    /// has no initializer and stays null until set, yet the example's devices case reads its Model
    /// and VideoHeads.
    /// </summary>
    public class Device : Base
    {
        public string SerialNumber = "";
        public string MacAddress0 = "";
        public string MacAddress1 = "";
        public string MacAddress2 = "";
        public bool Online1 = false;
        public bool Online2 = false;
        /// <summary>
        /// Type starts at TX, the second DeviceType member rather than the enum's first, RX, while
        /// Status starts at Offline, the first DeviceStatus member.
        /// </summary>
        public DeviceType Type = DeviceType.TX;
        public string Version = "";
        public string Variant = "";
        public string Credentials = "";
        /// <summary>
        /// Two IP address slots, numbered 1 and 2 like Online1 and Online2, sit beside
        /// PreferredIPAddress, while the MAC address slots are numbered from 0.
        /// </summary>
        public string IPAddress1 = "";
        public string IPAddress2 = "";
        public string Location = "";
        public bool Configured = false;
        public bool Trusted = false;
        public bool ValidFirmware = false;
        public bool ValidBackupFirmware = false;
        public string FirmwareMain = "";
        public string FirmwareBackup = "";
        public string DateAdded = "";
        public string AIMCertificateUpdatedDateTime = "";
        public DeviceStatus Status = DeviceStatus.Offline;
        public string PreferredIPAddress = "";
        public string StId = "";
        public int CountTransmitterChannels = 0;
        public int CountTransmitterPresets = 0;
        public bool ConnectionExclusive = false;
        public string ConnectionControl = "";
        public string ConnectionStartTime = "";
        public string ConnnectionEndTime = "";
        public string Username = "";
        public string UserId = "";
        public string ChannelName = "";
        public int CountReceiverGroups = 0;
        public int CountReceiverPresets = 0;
        public int CountUsers = 0;
        public DeviceInfo DeviceInfo;
    }
}
