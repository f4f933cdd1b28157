using System;
using System.Management;

namespace LayerView
{
    /// <summary>
    /// Reads machine identifiers through WMI, each joined with "/"; null means the WMI query threw.
    /// </summary>
    class SysInfo
    {
        public static string MacAddresses
        {
            get
            {
                // Only adapters with IP enabled are read, and colons are removed, so
                // 00:11:22:33:44:55 becomes 001122334455.
                return ToMacAddressList(GetManagementObjects("Win32_NetworkAdapterConfiguration", "MacAddress", "WHERE IPEnabled=1"));
            }
        }
        public static string HDDSerialNumbers
        {
            get
            {
                // DriveType 3 restricts the query to local fixed disks.
                return GetManagementObjects("Win32_LogicalDisk", "VolumeSerialNumber", "WHERE DriveType=3");
            }
        }
        public static string CDSerialNumbers
        {
            get
            {
                return GetManagementObjects("Win32_CDROMDrive", "DeviceID");
            }
        }

        /// <summary>
        /// Throws when given null, which is what GetManagementObjects returns after a WMI failure.
        /// </summary>
        private static string ToMacAddressList(string s)
        {
            return s.Replace(":", "");
        }

        private static string GetManagementObjects(string wmiclass, string objname)
        {
            return GetManagementObjects(wmiclass, objname, null);
        }
        private static string GetManagementObjects(string wmiclass, string objname, string where)
        {
            try
            {
                string sResult = "";
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM " + wmiclass + (where == null ? "" : " " + where));
                ManagementObjectCollection retObjectCollection = searcher.Get();
                foreach (ManagementObject ret in retObjectCollection)
                {
                    String id = (String)ret[objname];
                    if (id != null)
                        sResult += (sResult.Length == 0 ? "" : "/") + id;
                }
                return sResult;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                Console.WriteLine(e.StackTrace);
                return null;
            }
        }
    }
}
