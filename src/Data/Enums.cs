/*
 * The enumerations the parsers map reply texts to; the first member of each is the default.
 */
namespace AIMAPI.Classes.Data
{
    public enum DeviceType { RX, TX }

    public enum OEM { None, Altaria, Blackbox }

    public enum ViewType { Disabled, Enabled, Hidden }

    public enum ActiveType { None, Full, Partial }

    public enum ChannelType { ALIF, RDP }

    public enum DeviceStatus { Offline, Online, Rebooting, Upgrading, RunningBackupFirmware }
}
