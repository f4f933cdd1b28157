using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace LayerView
{
    /// <summary>
    /// Wraps the capture driver handle, lists the adapters it is bound to and reads batches of raw
    /// packets from the one interface opened by StartListening.
    /// </summary>
    public class LayerViewDriver
    {
        const int ERROR_SUCCESS = 0;
        const int ERROR_INSUFFICIENT_BUFFER = 122;

        const uint FILE_SHARE_READ = 0x00000001;
        const uint FILE_SHARE_WRITE = 0x00000002;
        const uint FILE_SHARE_DELETE = 0x00000004;
        const uint OPEN_EXISTING = 3;
        const uint GENERIC_READ = 0x80000000;
        const uint GENERIC_WRITE = 0x40000000;
        const uint FILE_ATTRIBUTE_NORMAL = 0x80;
        const uint IOCTL_LAYERVW_BIND_WAIT = 0x00122000;
        const uint IOCTL_LAYERVW_QUERY_BINDING = 0x00122004;
        const uint IOCTL_LAYERVW_OPEN_DEVICE = 0x00122008;
        const uint IOCTL_LAYERVW_QUERY_OID_VALUE = 0x0012200c;
        const uint IOCTL_LAYERVW_SET_OID_VALUE = 0x00122010;
        const uint IOCTL_LAYERVW_INDICATE_STATUS = 0x00122014;
        const uint IOCTL_LAYERVW_TEST = 0x00122018;
        const uint IOCTL_LAYERVW_TEST_READPACKET = 0x0012201C;
        const uint IOCTL_LAYERVW_TEST_READDEBUGTEXT = 0x00122020;
        const uint IOCTL_LAYERVW_TEST_ADDDEBUGTEXT = 0x00122024;

        public const uint NDIS_PACKET_TYPE_DIRECTED = 0x00000001;
        public const uint NDIS_PACKET_TYPE_MULTICAST = 0x00000002;
        public const uint NDIS_PACKET_TYPE_ALL_MULTICAST = 0x00000004;
        public const uint NDIS_PACKET_TYPE_BROADCAST = 0x00000008;
        public const uint NDIS_PACKET_TYPE_SOURCE_ROUTING = 0x00000010;
        public const uint NDIS_PACKET_TYPE_PROMISCUOUS = 0x00000020;
        public const uint NDIS_PACKET_TYPE_SMT = 0x00000040;
        public const uint NDIS_PACKET_TYPE_ALL_LOCAL = 0x00000080;
        public const uint NDIS_PACKET_TYPE_GROUP = 0x00001000;
        public const uint NDIS_PACKET_TYPE_ALL_FUNCTIONAL = 0x00002000;
        public const uint NDIS_PACKET_TYPE_FUNCTIONAL = 0x00004000;
        public const uint NDIS_PACKET_TYPE_MAC_FRAME = 0x00008000;
        public const uint NDIS_PACKET_TYPE_NO_LOCAL = 0x00010000;
        /// <summary>
        /// Every receive filter except promiscuous, source routing and the token-ring group bits,
        /// so only traffic the adapter would normally accept is delivered.
        /// </summary>
        public const uint LAYERVIEW_PACKET_TYPE_NOT_PROMISCUOUS = 
            NDIS_PACKET_TYPE_DIRECTED |
            NDIS_PACKET_TYPE_MULTICAST |
            NDIS_PACKET_TYPE_BROADCAST |
            NDIS_PACKET_TYPE_ALL_LOCAL;

        /// <summary>
        /// IntPtr.Zero means no driver is open; CloseDriver resets it so a second close does
        /// nothing.
        /// </summary>
        private IntPtr m_hDriver = IntPtr.Zero;
        /// <summary>
        /// -1 means no interface has been opened, and ReadPackets then returns no packets.
        /// </summary>
        private int m_nOpenedInterface = -1;
        /// <summary>
        /// Cached on first enumeration and never refreshed for the life of this object.
        /// </summary>
        private LayerViewDevice[] m_devices;
        
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr CreateFile(
            string lpFileName,
             uint dwDesiredAccess,
             uint dwShareMode,
             IntPtr lpSecurityAttributes,
             uint dwCreationDisposition,
             uint dwFlagsAndAttributes,
             IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern int CloseHandle(IntPtr hObject);
        
        [StructLayout(LayoutKind.Sequential)]
        private struct LayerViewOpenDevice
        {
            public uint nBindContext;
            public uint nPacketFilter;
        };

        [DllImportAttribute("kernel32.dll", SetLastError = true)]
        static extern int DeviceIoControl(
            IntPtr hDevice,
            uint dwIoControlCode,
            IntPtr lpInBuffer,
            uint nInBufferSize,
            [Out()] IntPtr lpOutBuffer,
            uint nOutBufferSize,
            ref uint lpBytesReturned,
            IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern int ReadFile(
            IntPtr hFile,
            IntPtr lpBuffer,
            uint nNumberOfBytesToRead,
            ref uint lpNumberOfBytesRead,
            IntPtr lpOverlapped);

        /// <summary>
        /// Opens the driver device for read only with no sharing, so a second open while this
        /// handle is held would fail.
        /// </summary>
        public bool OpenDriver()
        {
            IntPtr hDriver = CreateFile
                ("\\\\.\\\\LayerVw",
                 GENERIC_READ,
                 0,
                 IntPtr.Zero,
                 OPEN_EXISTING,
                 FILE_ATTRIBUTE_NORMAL,
                 IntPtr.Zero);

            // CreateFile reports failure as INVALID_HANDLE_VALUE (-1), which this check treats the
            // same as zero.
            if (hDriver.ToInt32() <= 0)
                return false;

            m_hDriver = hDriver;
            return true;
        }

        public void CloseDriver()
        {
            m_nOpenedInterface = -1;
            if (m_hDriver != IntPtr.Zero)
            {
                CloseHandle(m_hDriver);
                Console.WriteLine("Closed driver handle: " + m_hDriver);
                m_hDriver = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Runs on the finalizer thread if the owner never called CloseDriver, so the handle is
        /// released anyway.
        /// </summary>
        ~LayerViewDriver()
        {
            CloseDriver();
        }

        /// <summary>
        /// nInterface is the index into Devices; nPacketFilter is a mask of the NDIS_PACKET_TYPE
        /// values above.
        /// </summary>
        public bool StartListening(uint nInterface, uint nPacketFilter)
        {
            bool bSuccess = false;

            LayerViewOpenDevice lvOpenDevice =
                new LayerViewOpenDevice
                {
                    nBindContext = nInterface,
                    nPacketFilter = nPacketFilter,
                };
            uint nOut = 0;

            // Both buffers stay pinned across the call so the driver sees fixed addresses; they
            // are freed whether or not the call succeeded.
            GCHandle pinOut = GCHandle.Alloc(nOut, GCHandleType.Pinned);
            GCHandle pinStruct = GCHandle.Alloc(lvOpenDevice, GCHandleType.Pinned);

            uint nBytesReturned = 0;

            if (DeviceIoControl(
                m_hDriver,
                IOCTL_LAYERVW_OPEN_DEVICE,
                pinStruct.AddrOfPinnedObject(),
                (uint)Marshal.SizeOf(lvOpenDevice),
                pinOut.AddrOfPinnedObject(),
                (uint)Marshal.SizeOf(nOut),
                ref nBytesReturned,
                IntPtr.Zero) != 0)
            {
                // Only recorded on success, so ReadPackets stays disabled after a failed open.
                m_nOpenedInterface = (int)nInterface;
                bSuccess = true;
            }

            pinOut.Free();
            pinStruct.Free();

            return bSuccess;
        }
        
        /// <summary>
        /// Tries nInitialSize first and retries once with nMaxSize only when the driver reports the
        /// buffer was too small.
        /// </summary>
        public bool ReadPackets(uint nInitialSize, uint nMaxSize, out byte[][] by)
        {
            int nError = ReadPackets(nInitialSize, out by);

            if (nError == ERROR_INSUFFICIENT_BUFFER)
            {
                Console.WriteLine("Larger buffer required");
                // The result of the first read is discarded; only this second read is returned.
                nError = ReadPackets(nMaxSize, out by); // read with the max size we'll accept
            }
            if (nError != ERROR_SUCCESS)
            {
                Console.WriteLine("Error reading packet: " + nError);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns a Win32 error code, 0 on success; by is null when no interface is open,
        /// otherwise an array that may be empty.
        /// </summary>
        private int ReadPackets(uint nSize, out byte[][] by)
        {
            by = null;
            int nError = ERROR_SUCCESS;
            List<byte[]> lInStack = null;

            // Starting value of the bytes-read count, overwritten by ReadFile.
            const uint nMarker = 12345678;
            if (m_nOpenedInterface >= 0 && m_hDriver != IntPtr.Zero)
            {
                lInStack = new List<byte[]>();

                byte[] byAll = new byte[nSize];

                uint nBytesRead = nMarker;

                GCHandle pinAll = GCHandle.Alloc(byAll, GCHandleType.Pinned);
                bool bSuccess = (ReadFile(
                                    m_hDriver,
                                    pinAll.AddrOfPinnedObject(),
                                    nSize,
                                    ref nBytesRead,
                                    IntPtr.Zero) != 0);

                if (!bSuccess)
                    nError = Marshal.GetLastWin32Error();
                int nPos = 0;
                // The buffer holds records of a 4-byte little-endian length followed by that many
                // bytes. For example 3C 00 00 00 gives a 60-byte packet and the next record starts
                // 64 bytes on.
                while (bSuccess && nPos + 4 < nBytesRead)
                {
                    int nLength = (byAll[nPos] | (byAll[nPos + 1] << 8) | (byAll[nPos + 2] << 16) | (byAll[nPos + 3] << 24));
                    // A length with the top bit set reads as negative and ends parsing of the rest
                    // of the buffer.
                    if (nLength < 0)
                        break;
                    // The length is clipped to what is left in the buffer, so a truncated last
                    // record yields a shorter packet rather than an exception.
                    byte[] bytes = new byte[Math.Min(nLength, byAll.Length - nPos - 4)];
                    Array.Copy(byAll, nPos + 4, bytes, 0, bytes.Length);
                    lInStack.Add(bytes);
                    nPos += bytes.Length + 4;
                }

                pinAll.Free();

            }
            
            by = (lInStack == null ? null : lInStack.ToArray());
            return nError;
        }

        /// <summary>
        /// Packs the first six bytes big-endian into the low 48 bits, so 00-11-22-33-44-55 gives
        /// 0x001122334455. A null or short array gives 0.
        /// </summary>
        private static UInt64 ToMacAddress(byte[] macAddress)
        {
            if (macAddress == null || macAddress.Length < 6)
                return 0L;
            UInt64 uRet = 0;
            for (int i = 0; i < 6; i++)
            {
                uRet <<= 8;
                uRet |= macAddress[i];
            }
            return uRet;
        }

        public LayerViewDevice[] Devices
        {
            get
            {
                return GetDevices();
            }
        }

        /// <summary>
        /// Queries binding indices from 0 upward until the driver fails, with at most 64 devices;
        /// returns null when the driver is not open.
        /// </summary>
        private LayerViewDevice[] GetDevices()
        {
            if (m_hDriver == IntPtr.Zero)
                return null;
            if (m_devices == null)
            {
                List<LayerViewDevice> lDevices = new List<LayerViewDevice>();
                // stop when we get an error or we have 64 devices
                for (int nDevice = 0; nDevice < 64; nDevice++)
                {
                    UInt64 macAddr;
                    string sDeviceName;
                    bool bSuccess = GetDeviceInfo(nDevice, out macAddr, out sDeviceName);
                    if (!bSuccess)
                        break;
                    LayerViewDevice lvDevice = new LayerViewDevice(macAddr, sDeviceName);
                    lDevices.Add(lvDevice);
                }
                m_devices = lDevices.ToArray();
            }
            return m_devices;
        }

        /// <summary>
        /// The driver reply is a 6-byte MAC address followed by a UTF-16LE adapter name; fewer than
        /// 8 bytes returned counts as no device.
        /// </summary>
        private bool GetDeviceInfo(int nDevice, out UInt64 lAddr, out string deviceName)
        {

            uint nBytesReturned = 0;
            const int BYTES_AVAILABLE = 1024;

            GCHandle pinIn = GCHandle.Alloc(nDevice, GCHandleType.Pinned);

            sbyte[] nOut = new sbyte[BYTES_AVAILABLE];
            GCHandle pinOut = GCHandle.Alloc(nOut, GCHandleType.Pinned);

            int nRet = DeviceIoControl(
                        m_hDriver,
                        IOCTL_LAYERVW_QUERY_BINDING,
                        pinIn.AddrOfPinnedObject(),
                        (uint)Marshal.SizeOf(nDevice),
                        pinOut.AddrOfPinnedObject(),
                        BYTES_AVAILABLE,
                        ref nBytesReturned,
                        IntPtr.Zero);

            pinIn.Free();
            pinOut.Free();

            if (nRet == 0 || nBytesReturned < 8) // wow what a convoluted api
            {
                lAddr = 0;
                deviceName = null;
                return false;
            }

            // Turns the sbyte buffer into bytes bit for bit, so values above 127 keep their value.
            byte[] byOut = Array.ConvertAll<sbyte, byte>(nOut, SByteToByte);

            // The name is copied from offset 6 with a length of the returned count minus 8.
            byte[] byDevName = new byte[nBytesReturned - 8];
            Array.Copy(byOut, 6, byDevName, 0, byDevName.Length);

            byte[] macAddr = new byte[6];
            Array.Copy(byOut, macAddr, 6);
            
            lAddr = ToMacAddress(macAddr);
            // awful hack alert...

            UnicodeEncoding enc = new UnicodeEncoding(false, false);
            deviceName = enc.GetString(byDevName, 0, byDevName.Length).Trim();
            // Cuts the name at the first NUL, since the driver may pad the name with zeros.
            for (int nChar = 0; nChar < deviceName.Length; nChar++)
            {
                if (deviceName[nChar] == 0)
                {
                    deviceName = deviceName.Substring(0, nChar);
                    break;
                }
            }
            return true;
        }

        private byte SByteToByte(sbyte by)
        {
            return (byte)by;
        }
    }
}
