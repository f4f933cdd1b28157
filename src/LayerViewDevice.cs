/*
 * Pairs a 64-bit number exposed as MACAddress with a name string. The constructor sets both, and
 * each property reads or replaces its backing field directly, with no checks.
 */
namespace LayerView
{
    public class LayerViewDevice
    {
        private ulong m_lMACAddress;
        private string m_deviceName;

        public LayerViewDevice(ulong lMACAddress, string deviceName)
        {
            this.m_lMACAddress = lMACAddress;
            this.m_deviceName = deviceName;
        }

        public ulong MACAddress
        {
            get { return this.m_lMACAddress; }
            set { this.m_lMACAddress = value; }
        }

        public string DeviceName
        {
            get { return this.m_deviceName; }
            set { this.m_deviceName = value; }
        }
    }
}
