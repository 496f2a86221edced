/*
 * Enumerates device interfaces of the USB print interface class through SetupAPI, keeps those
 * whose path contains "vid_03f0", opens each one and reads a device string from it with
 * DeviceIoControl, and stores each path with its string. Detect has to run first, because it
 * replaces the list that FindDeviceIndex, DeviceData and DeviceCount read. Before Detect runs,
 * FindDeviceIndex returns -1 and DeviceCount returns 0. The callers look devices up by a
 * "vid_xxxx&pid_xxxx" substring of the path, or walk them by index.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using FMSDiscoveryTest.USB;
using System.Diagnostics;

namespace FMSDiscoveryTest.USB
{
    /// <summary>
    /// 用于描述USB打印机
    /// </summary>
    internal class HP_DEVICE_DATA
    {
        /// <summary>
        /// 设备路径,例如:
        /// \\?\usb#vid_03f0&pid_6117&mi_00#7&29f61732&0&0000#{28d78fad-5a12-11d1-ae5b-0000f803a8c2}
        /// </summary>
        public string DevicePath { get; set; }

        /// <summary>
        /// 设备字符串,例如:
        ///  MFG:IXVEVO;MDL:IXVEVO LaserJet Pro M126a;CMD:PJL,PCLXL,PCL,ACL,DYN,HPGL2,XL2HP,XL3HP;CLASS:PRINTER;DES:Hewlett-Packard LaserJet Pro MFP M127fn;
        /// </summary>
        public string DeviceString { get; set; }
    }

    /// <summary>
    /// Holds only the result of the most recent Detect call, because each call builds a fresh list
    /// and drops the earlier one.
    /// </summary>
    internal class HPSetupDiDetection
    {
        /// <summary>
        /// Byte size of the output buffer given to DeviceIoControl. The whole buffer is decoded
        /// into DeviceString whatever the returned byte count is, so unused bytes show up as '\0'
        /// characters at its end and its length never exceeds 1024 characters.
        /// </summary>
        public const int MAX_DEVID_STRING = 1024;

        /// <summary>
        /// 打印机安装时的类GUID
        /// </summary>
        static readonly Guid GUID_PRINTER_INSTALL_CLASS = new Guid(
                                                                    0x4d36e979,
                                                                    0xe325,
                                                                    0x11ce,
                                                                    0xbf,
                                                                    0xc1,
                                                                    0x08,
                                                                    0x00,
                                                                    0x2b,
                                                                    0xe1,
                                                                    0x03,
                                                                    0x18);

        /// <summary>
        /// 打印机接口的GUID
        /// </summary>
        static readonly Guid GUID_DEVINTERFACE_USBPRINT = new Guid(0x28d78fad,
                                                                    0x5a12,
                                                                    0x11d1,
                                                                    0xae, 0x5b, 0x0, 0x0, 0xf8, 0x03, 0xa8, 0xc2);

        /// <summary>
        /// Stays null until Detect runs. After that it holds one entry for each interface that
        /// passed the path filter, opened, and answered the control call.
        /// </summary>
        private List<HP_DEVICE_DATA> m_deviceDataList;

        const uint DIGCF_PRESENT = 0x00000002;
        /// <summary>
        /// The only flag Detect passes to SetupDiGetClassDevs; it makes the call read the GUID as a
        /// device interface class rather than a setup class.
        /// </summary>
        const uint DIGCF_DEVICEINTERFACE = 0x00000010;
        const int ERROR_INSUFFICIENT_BUFFER = 122;

        /// <summary>
        /// 用于处理返回值
        /// </summary>
        private const UInt32 CR_SUCCESS = 0x00000000;

        const int FILE_DEVICE_PARALLEL_PORT = 0x00000016;
        const int METHOD_BUFFERED = 0;
        const int FILE_ANY_ACCESS = 0;

        /// <summary>
        /// Mirrors the native interface data structure. cbSize must hold Marshal.SizeOf of this
        /// struct before enumeration, or SetupAPI rejects the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct SP_DEVICE_INTERFACE_DATA
        {
            public UInt32 cbSize;
            public Guid InterfaceClassGuid;
            public UInt32 Flags;
            public IntPtr Reserved;
        }

        /// <summary>
        /// Only used through Marshal.OffsetOf to find where the path text starts in the buffer
        /// SetupAPI fills. With Pack = 1 that offset is 4, and the text runs on past the struct's
        /// end inside the allocated buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Auto)]
        private struct SP_DEVICE_INTERFACE_DETAIL_DATA
        {
            public UInt32 cbSize;
            public char DevicePath;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct SP_DEVINFO_DATA
        {
            public UInt32 cbSize;
            public Guid ClassGuid;
            public UInt32 DevInst;
            public IntPtr Reserved;
        }

        //---------------WINDOWS API

        /// <summary>
        /// 返回一个ATTENDED或标识一个设备存在的PRUNED的设备实例句柄
        /// </summary>
        /// <param name="pdnDevInst"></param>
        /// <param name="dnDevInst"></param>
        /// <param name="ulFlags"></param>
        /// <returns></returns>
        [DllImport("cfgmgr32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        static extern UInt32 CM_Get_Parent(out UInt32 pdnDevInst, UInt32 dnDevInst, UInt32 ulFlags);

        /// <summary>
        /// 检索与设备实例相关联的设备实例标识号
        /// </summary>
        /// <param name="dnDevInst"></param>
        /// <param name="Buffer"></param>
        /// <param name="BufferLen"></param>
        /// <param name="ulFlags"></param>
        /// <returns></returns>
        [DllImport("cfgmgr32.dll", CharSet = CharSet.Auto)]
        static extern UInt32 CM_Get_Device_ID(
        UInt32 dnDevInst,
        string Buffer,
        UInt32 BufferLen,
        UInt32 ulFlags);

        /// <summary>
        /// 获取与设备实例句柄关联的设备实例标识符所需的缓冲区大小（不包括终止空值)
        /// </summary>
        /// <param name="pulLen"></param>
        /// <param name="dnDevInst"></param>
        /// <param name="ulFlags"></param>
        /// <returns></returns>
        [DllImport("cfgmgr32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        static extern UInt32 CM_Get_Device_ID_Size(out UInt32 pulLen, UInt32 dnDevInst, UInt32 ulFlags);

        /// <summary>
        /// 返回一个设备信息集句柄，该句柄与一个是本地或远程机器的一部分的设备信息集结合在一起
        /// </summary>
        /// <param name="ClassGuid"></param>
        /// <param name="Enumerator"></param>
        /// <param name="hwndParent"></param>
        /// <param name="Flags"></param>
        /// <returns></returns>
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern IntPtr SetupDiGetClassDevs([MarshalAs(
            UnmanagedType.LPStruct)][In] Guid ClassGuid,
            string Enumerator,
            IntPtr hwndParent,
            UInt32 Flags);

        /// <summary>
        /// 返回指定的设备信息元素的上下文
        /// </summary>
        /// <param name="DeviceInfoSet"></param>
        /// <param name="MemberIndex"></param>
        /// <param name="DeviceInfoData"></param>
        /// <returns></returns>
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern Int32 SetupDiEnumDeviceInfo(
            IntPtr DeviceInfoSet,
            UInt32 MemberIndex,
            ref SP_DEVINFO_DATA DeviceInfoData);

        /// <summary>
        /// 返回用于区分单个设备问题安装和正在获取的操作的设备接口的上下文
        /// </summary>
        /// <param name="DeviceInfoSet"></param>
        /// <param name="DeviceInfoData"></param>
        /// <param name="InterfaceClassGuid"></param>
        /// <param name="MemberIndex"></param>
        /// <param name="DeviceInterfaceData"></param>
        /// <returns></returns>
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern Int32 SetupDiEnumDeviceInterfaces(
            IntPtr DeviceInfoSet,
            [In] IntPtr DeviceInfoData,
            [In][MarshalAs(
            UnmanagedType.LPStruct)]Guid InterfaceClassGuid,
            UInt32 MemberIndex,
            ref SP_DEVICE_INTERFACE_DATA DeviceInterfaceData);

        /// <summary>
        /// 返回设备接口的属性
        /// </summary>
        /// <param name="DeviceInfoSet"></param>
        /// <param name="DeviceInterfaceData"></param>
        /// <param name="DeviceInterfaceDetailData"></param>
        /// <param name="DeviceInterfaceDetailDataSize"></param>
        /// <param name="RequiredSize"></param>
        /// <param name="DeviceInfoData"></param>
        /// <returns></returns>
        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern Int32 SetupDiGetDeviceInterfaceDetail(
            IntPtr DeviceInfoSet,
            [In] ref SP_DEVICE_INTERFACE_DATA DeviceInterfaceData,
            IntPtr DeviceInterfaceDetailData,
            UInt32 DeviceInterfaceDetailDataSize,
            out UInt32 RequiredSize,
            IntPtr DeviceInfoData);

        /// <summary>
        /// 删除设备信息集及释放所有关联的内存
        /// </summary>
        /// <param name="DeviceInfoSet"></param>
        /// <returns></returns>
        [DllImport("setupapi.dll", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true)]
        static extern Int32 SetupDiDestroyDeviceInfoList(
            IntPtr DeviceInfoSet
            );

        /// <summary>
        /// 向设备驱动程序发送控制代码
        /// </summary>
        /// <param name="hDevice"></param>
        /// <param name="IoControlCode"></param>
        /// <param name="InBuffer"></param>
        /// <param name="nInBufferSize"></param>
        /// <param name="OutBuffer"></param>
        /// <param name="nOutBufferSize"></param>
        /// <param name="pBytesReturned"></param>
        /// <param name="Overlapped"></param>
        /// <returns></returns>
        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern bool DeviceIoControl(
                            IntPtr hDevice,
                            int IoControlCode,
                            byte[] InBuffer,
                            int nInBufferSize,
                            byte[] OutBuffer,
                            int nOutBufferSize,
                            out int pBytesReturned,
                            IntPtr Overlapped);

        /// <summary>
        /// 检测系统接入的USB打印机
        /// </summary>
        /// <returns></returns>
        internal void Detect()
        {
            // A new list is made before the handle check, so an invalid handle still leaves an
            // empty list and DeviceCount returns 0.
            m_deviceDataList = new List<HP_DEVICE_DATA>();

            // A null enumerator and no parent window are passed. The returned handle must be
            // released with SetupDiDestroyDeviceInfoList, which the finally block below does.
            IntPtr hDeviceInfoSet = SetupDiGetClassDevs(GUID_DEVINTERFACE_USBPRINT, null,
                                                        IntPtr.Zero, DIGCF_DEVICEINTERFACE);
            // Kernel32.INVALID_HANDLE_VALUE is IntPtr(-1), the value SetupDiGetClassDevs returns
            // on failure.
            if (hDeviceInfoSet.Equals(Kernel32.INVALID_HANDLE_VALUE) == true)
            {
                return;
            }

            // Any exception, including the NotSupportedException thrown below, ends the
            // enumeration. Entries added before it stay in the list.
            try
            {
                // Enumerate found printers
                SP_DEVICE_INTERFACE_DATA interfaceData = new SP_DEVICE_INTERFACE_DATA();
                // cbSize is set once, and the same struct is then reused for every index.
                interfaceData.cbSize = (UInt32)Marshal.SizeOf(typeof(SP_DEVICE_INTERFACE_DATA));

                // Indexes count up from 0 until SetupDiEnumDeviceInterfaces returns 0, which
                // happens after the last interface or on an error.
                for (UInt32 nMemberIndex = 0; SetupDiEnumDeviceInterfaces(hDeviceInfoSet,
                    IntPtr.Zero,
                    GUID_DEVINTERFACE_USBPRINT, nMemberIndex, ref interfaceData) != 0; nMemberIndex++)
                    {
                    // Read required buffer size
                    UInt32 nSize = 0;
                    // This first call passes no buffer and a size of 0, only to learn the required
                    // size in nSize. Its return value is ignored because it fails by design.
                    SetupDiGetDeviceInterfaceDetail(hDeviceInfoSet, ref interfaceData,
                        IntPtr.Zero, 0, out nSize, IntPtr.Zero);

                    // If required buffer size is not nul then let's call again
                    // GetDeviceInterfaceDetail to fill data we are interested in
                    if (nSize > 0)
                    {
                        // Allocate buffer to old data about interface
                        IntPtr pInterfaceDetail = Marshal.AllocCoTaskMem((int)nSize);
                        // The finally frees the buffer on every path out, including the continue
                        // below and any exception.
                        try
                        {
                            // The detail buffer's cbSize must hold the size of the fixed native
                            // struct, not the buffer length, and that size depends on pointer
                            // width. On 32-bit with 2-byte characters this writes 4 + 2 = 6, and
                            // on 64-bit it writes 8 because of alignment.
                            switch (IntPtr.Size)
                            {
                                case 4:
                                    Marshal.WriteInt32(pInterfaceDetail,
                                            4 + Marshal.SystemDefaultCharSize);
                                    break;
                                case 8:
                                    Marshal.WriteInt32(pInterfaceDetail, 8);
                                    break;
                                default:
                                    // Any other pointer size throws, and the outer catch then ends
                                    // detection.
                                    throw new NotSupportedException(
                                            "Architecture not supported.");
                            }


                            // The second call fills the buffer. nSize goes in as the buffer size
                            // and is overwritten with the required size.
                            if (SetupDiGetDeviceInterfaceDetail(hDeviceInfoSet,
                                ref interfaceData, pInterfaceDetail,
                                nSize, out nSize, IntPtr.Zero) != 0)
                            {
                                // We can display interface path
                                string strDevicePath = Marshal.PtrToStringAuto(
                                    new IntPtr(
                                        pInterfaceDetail.ToInt64()
                                        + Marshal.OffsetOf(
                                            typeof(SP_DEVICE_INTERFACE_DETAIL_DATA),
                                            "DevicePath").ToInt64()));

                                // The match ignores case because the path is lowercased. Paths
                                // without this text are skipped before the device is opened.
                                if (!strDevicePath.ToLowerInvariant().Contains("vid_03f0"))
                                {
                                    // Leaving through continue still runs the finally, so the
                                    // detail buffer is freed.
                                    continue;
                                }


                                // The device is opened read-only with share mode 0. If the open
                                // fails, for example because another handle is open, the device is
                                // skipped without a log entry.
                                IntPtr hDevice = Kernel32.CreateFile(strDevicePath,
                                              Kernel32.GENERIC_READ,
                                              0,
                                              IntPtr.Zero, Kernel32.OPEN_EXISTING,
                                              0, IntPtr.Zero);

                                if (!hDevice.Equals(Kernel32.INVALID_HANDLE_VALUE))
                                {
                                    int nBytesReturned = 0;
                                    byte[] byRes = new byte[MAX_DEVID_STRING];
                                    // Despite its name, bRes holds the I/O control code passed to
                                    // DeviceIoControl, not a result.
                                    Int32 bRes = 1441804;

                                    // The call has no input buffer. Only a true return adds an
                                    // entry, and nBytesReturned is not read afterwards.
                                    if (DeviceIoControl(hDevice,
                                        (int)bRes, null, 0, byRes,
                                                        MAX_DEVID_STRING, out nBytesReturned, IntPtr.Zero) == true)
                                    {
                                        var devData = new HP_DEVICE_DATA();
                                        // All 1024 bytes are decoded as UTF-8, so the string keeps
                                        // trailing '\0' characters after the returned text.
                                        devData.DeviceString = Encoding.UTF8.GetString(byRes);
                                        devData.DevicePath = strDevicePath;
                                        m_deviceDataList.Add(devData);
                                    }
                                    // The handle is closed whether or not the control call
                                    // succeeded.
                                    Kernel32.CloseHandle(hDevice);


                                }
                            }
                        }
                        finally
                        {
                            Marshal.FreeCoTaskMem(pInterfaceDetail);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The error only goes to debug output, so the caller gets whatever partial list
                // was built.
                Debug.WriteLine(string.Format("HPSetupDiDetection.Detect error: {0}", e.Message));
                return;
            }
            finally
            {
                // Runs on normal completion and after the catch returns, so the info set is always
                // released once the handle was valid.
                SetupDiDestroyDeviceInfoList(hDeviceInfoSet);
            }
        }

        // 查找设备ID与部件匹配，不完全匹配
        internal int FindDeviceIndex(string searchString)
        {
            // Returns -1 when Detect has not run yet, and also when Detect found nothing.
            if (m_deviceDataList == null)
            {
                return -1;
            }

            if (m_deviceDataList.Count == 0)
                return -1;

            // Matching is a case-insensitive substring test and the first hit wins. For example,
            // "vid_03f0&pid_6117" matches the sample path in the HP_DEVICE_DATA comment.
            for (int i = 0; i < m_deviceDataList.Count; i++)
            {
                string devicePath = m_deviceDataList[i].DevicePath;
                if (!string.IsNullOrEmpty(devicePath) &&
                    devicePath.ToLowerInvariant().Contains(searchString.ToLowerInvariant()))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// A negative index returns null. An index at or past DeviceCount throws, and so does any
        /// call made before Detect.
        /// </summary>
        internal HP_DEVICE_DATA DeviceData(int index)
        {
            if (index >= 0)
                return m_deviceDataList[index];
            return null;
        }

        /// <summary>
        /// Returns 0 before Detect and when nothing was found, so callers can loop without a null
        /// check.
        /// </summary>
        internal int DeviceCount()
        {
            if (m_deviceDataList == null) return 0;

            if (m_deviceDataList.Count == 0)
                return 0;

            return m_deviceDataList.Count;
        }
    }
}
