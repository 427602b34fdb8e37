/*
 * A CUSB device record as CUSBParser fills it from one child of the caller's container element.
 */
namespace AIMAPI.Classes.Data
{
    public class CUSB : Base
    {
        public string IPAddress = "";
        public string MacAddress = "";
        public string ConnectedTo = "";
        public bool Online = false;
        public DeviceType Type = DeviceType.TX;
    }
}
