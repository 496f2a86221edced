/*
 * Scans for USB printers on a background thread and merges two sources into DeviceClass records:
 * the USB stack enumeration and the interface list from HPSetupDiDetection. Each named USB stack
 * device becomes a record, enriched from the first SetupAPI entry whose path contains its vid/pid.
 * Each SetupAPI entry whose path matches no USB stack device then becomes a record of its own.
 * Both kinds of record get a port name by reading a ContainerID under the registry's USB
 * enumeration key and matching it under USBPRINT. Detect returns at once, and GetUSBPrinters
 * returns null until the thread has published a non-empty list.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Win32;

using FMSDiscoveryTest.USB;
using DetectionInterop;
using System.Diagnostics;

namespace FMSDiscoveryTest.USB
{
    /// <summary>
    /// 检测USB打印机
    /// </summary>
    internal class USBPrinterDetecter
    {
        //Accessor
        private List<DeviceClass> m_printers;

        //Member
        private Thread m_detectThread;

        #region Public Method

        /// <summary>
        /// 开始检测USB打印机
        /// </summary>
        public void Detect()
        {

            // Every call starts another thread, and none is joined. Overlapping scans each assign
            // m_printers when they finish, so the last one to end wins.
            m_detectThread = new Thread(new ThreadStart(DetectProc));
            m_detectThread.Start();
        }

        /// <summary>
        /// 获取找到的USB打印机信息
        /// </summary>
        /// <returns></returns>
        public List<DeviceClass> GetUSBPrinters()
        {
            // Null means either that the scan has not finished or that it found nothing; callers
            // cannot tell the two apart.
            if (m_printers != null && m_printers.Count > 0)
            {
                return m_printers;
            }
            else
            {
                return null;
            }
        }

        #endregion //Public Method

        //Detection Method

        #region  USB打印机检测

        /// <summary>
        /// 在线程中进行检测
        /// </summary>
        private void DetectProc()
        {
            // Filled in a local list and published when the scan ends, so a caller never sees a
            // list that is still being filled.
            List<DeviceClass> printers = new List<DeviceClass>();

            // Fill list with USB IXVEVO printer devices
            HPSetupDiDetection hpSetupDiDetection = new HPSetupDiDetection();
            // Runs synchronously on this worker thread before the USB stack is enumerated.
            hpSetupDiDetection.Detect();

            //Look up the list using strings used by USB Stack

            List<USB_DEVICE_INFO> usbStackDeviceinfoList = new UsbStack().Enumerate();
            foreach (USB_DEVICE_INFO deviceinfo in usbStackDeviceinfoList)
            {
                // "x4" gives four lowercase hex digits, so vendor 0x03F0 with product 0x6117
                // becomes "vid_03f0&pid_6117", the same form the device paths use.
                string searchString = string.Format("vid_{0}&pid_{1}",
                                                    deviceinfo.usVendorID.ToString("x4"),
                                                    deviceinfo.usProductID.ToString("x4"));

                // Find IXVEVO printer device in the list but only the first element
                int nDeviceIndex = hpSetupDiDetection.FindDeviceIndex(searchString);

                HP_DEVICE_DATA pDeviceData = null;

                // Only the first SetupAPI entry whose path contains this vid/pid is used for
                // enrichment.
                if (nDeviceIndex != -1)
                {
                    // Save IXVEVO printer device PortName
                    pDeviceData = hpSetupDiDetection.DeviceData(nDeviceIndex);
                }

                // USB stack devices without a name are skipped even when a SetupAPI entry matched
                // them.
                if (!string.IsNullOrEmpty(deviceinfo.szDeviceName))
                {
                    var printer = CreatePrinter(deviceinfo, pDeviceData);
                    if (printer != null)
                    {
                        printers.Add(printer);
                    }
                }
            }

            {
                //Search on IXVEVO Setup end
                int deviceCount = hpSetupDiDetection.DeviceCount();

                for (int i = 0; i < deviceCount; i++)
                {
                    // Entries whose path matches any USB stack vid/pid were already covered by the
                    // first pass, so only the rest are added here. A matched entry whose USB stack
                    // device had no name is therefore added by neither pass.
                    HP_DEVICE_DATA pDeviceData = hpSetupDiDetection.DeviceData(i);

                    // 如果存在usb栈设备
                    // 这个成为了新的查询设备手段
                    if ((!IsDeviceInUsbStack(usbStackDeviceinfoList, pDeviceData.DevicePath)))
                    {
                        var printer = CreatePrinter(pDeviceData);
                        if (printer != null)
                        {
                            printers.Add(printer);
                        }
                    }
                }
            }

            // Only the finished list is assigned, in a single reference write.
            m_printers = printers;
        }


        /// <summary>
        /// Keeps scanning after a hit and returns true if any device's "vid_xxxx&amp;pid_xxxx" text
        /// occurs anywhere in the path, ignoring case.
        /// </summary>
        private bool IsDeviceInUsbStack(List<USB_DEVICE_INFO> deviceinfoList, string devicePath)
        {
            bool bFind = false;
            foreach (USB_DEVICE_INFO deviceinfo in deviceinfoList)
            {
                string searchString =
                    string.Format("vid_{0}&pid_{1}", ((UInt16)deviceinfo.usVendorID).ToString("x4"),
                                ((UInt16)deviceinfo.usProductID).ToString("x4")).ToLowerInvariant();
                if (devicePath.ToLowerInvariant().Contains(searchString))
                    bFind = true;
            }
            return bFind;
        }

        /// <summary>
        /// 通过USB栈方式实现
        /// </summary>
        /// <param name="usbDeviceInfo"></param>
        /// <param name="hpDeviceData"></param>
        /// <returns></returns>
        private DeviceClass CreatePrinter(USB_DEVICE_INFO usbDeviceInfo, HP_DEVICE_DATA hpDeviceData)
        {
            DeviceClass printer = new DeviceClass();
            // Uses the same lowercase form as the device paths, because FindContainerID uses it as
            // a registry subkey name.
            printer.VidPid = string.Format("vid_{0}&pid_{1}", ((UInt16)usbDeviceInfo.usVendorID).ToString("x4"),
                                            ((UInt16)usbDeviceInfo.usProductID).ToString("x4"));
            printer.ModelName = usbDeviceInfo.szDeviceName;
            //使用系统字符串作为序列号
            printer.SerialNumber = DetectionInterop.DeviceDetectionClass.GetFormatSerialNumber(usbDeviceInfo.szSerialNumber);
            // The raw serial string is kept here, while SerialNumber holds the formatted one used
            // for the registry lookup.
            printer.FullSerialNumber = usbDeviceInfo.szSerialNumber;
            printer.DeviceType = "Device_USB";
            printer.DetectMethod = "DP_USB_Stack";
            printer.IsDefaultPrinter = false;
            printer.DeviceManufacturer = usbDeviceInfo.szManufacturer;

            string strContainerId = "";

            // The lookup uses the formatted USB stack serial, because the SN override below comes
            // after it. The port name found is stored in IpAddress.
            if (FindContainerID(printer.VidPid, printer.SerialNumber, ref strContainerId))
            {
                // Gets the USB stack model name, because the MDL override happens later.
                printer.IpAddress = FindPortName(printer.ModelName, usbDeviceInfo.szManufacturer, strContainerId);
            }

            // Set to -1 when there is no matched entry, which skips the enrichment. A DeviceString
            // from HPSetupDiDetection is at most 1024 characters long, so the range check passes
            // whenever data exists.
            int nStrLen = hpDeviceData != null ? hpDeviceData.DeviceString.Length : -1;
            if (nStrLen >= 0 && nStrLen <= 1024)
            {
                //MFG;MDL;CMD;CLASS;DES
                string labelText = DeviceStringValue(hpDeviceData.DeviceString, "MDL");
                // Each field from the device string overrides the USB stack value only when it is
                // non-empty.
                if (!string.IsNullOrEmpty(labelText))
                {
                    ////如果SetupDi中有型号，那么就覆盖使用USB栈获得的型号
                    printer.ModelName = labelText;
                }

                labelText = DeviceStringValue(hpDeviceData.DeviceString, "DES");
                if (!string.IsNullOrEmpty(labelText))
                {
                    //// 产品编号
                    printer.ModelNumber = labelText;
                }

                labelText = DeviceStringValue(hpDeviceData.DeviceString, "MFG");
                if (!string.IsNullOrEmpty(labelText))
                {
                    //// 设备制造商
                    printer.DeviceManufacturer = labelText;
                }

                // This changes SerialNumber only after the ContainerID lookup, so it does not
                // affect the port name.
                labelText = DeviceStringValue(hpDeviceData.DeviceString, "SN");
                if (!string.IsNullOrEmpty(labelText))
                {
                    //// 获取序列号
                    printer.SerialNumber = labelText;
                }

                labelText = DeviceStringValue(hpDeviceData.DeviceString, "LEDMDIS");
                if (!string.IsNullOrEmpty(labelText))
                {
                    // 是否为LEDM设备
                }

                // Marks the record as enriched. Records without a matched entry keep
                // "DP_USB_Stack".
                printer.DetectMethod = "DP_USB_SetupDi";
            }

            return printer;
        }

        /// <summary>
        /// 通过SetupDi方式实现
        /// </summary>
        /// <param name="hpDeviceData"></param>
        /// <returns></returns>
        private DeviceClass CreatePrinter(HP_DEVICE_DATA hpDeviceData)
        {

            // Builds a record from SetupAPI data alone, for devices the USB stack did not report.
            DeviceClass printer = new DeviceClass();
            printer.DeviceType = "Device_USB";
            printer.IsDefaultPrinter = false;

            // An exception is logged, and the partly filled record is still returned.
            try
            {

                // VidPid stays "" when the path does not contain "vid_03f0&pid_" followed by '&'
                // or '#'.
                int nStrLen = hpDeviceData.DevicePath.Length;
                if (nStrLen >= 0 && nStrLen <= 1024)
                {
                    // 优化: 从设备路径\\?\usb#vid_03f0&pid_1517#cn31cq10d2255z#{<GUID>}中获取vid_pid
                    printer.VidPid = DevicePath4VidPid(hpDeviceData.DevicePath);
                }


                // As in the other overload, this string is at most 1024 characters, so the check
                // passes for any data Detect produced.
                nStrLen = hpDeviceData.DeviceString.Length;
                if (nStrLen >= 0 && nStrLen <= 1024)
                {
                    //MFG;MDL;CMD;CLASS;DES
                    string labelText = DeviceStringValue(hpDeviceData.DeviceString, "MDL");
                    if (!string.IsNullOrEmpty(labelText))
                    {
                        //// 型号名称
                        printer.ModelName = labelText;
                    }

                    labelText = DeviceStringValue(hpDeviceData.DeviceString, "DES");
                    if (!string.IsNullOrEmpty(labelText))
                    {
                        //// 产品编号
                        printer.ModelNumber = labelText;
                    }

                    labelText = DeviceStringValue(hpDeviceData.DeviceString, "MFG");
                    if (!string.IsNullOrEmpty(labelText))
                    {
                        //// 设备制造商
                        printer.DeviceManufacturer = labelText;
                    }

                    labelText = DeviceStringValue(hpDeviceData.DeviceString, "SN");
                    if (!string.IsNullOrEmpty(labelText))
                    {
                        //// 获取序列号
                        printer.SerialNumber = labelText;
                    }

                    labelText = DeviceStringValue(hpDeviceData.DeviceString, "LEDMDIS");
                    if (!string.IsNullOrEmpty(labelText))
                    {
                        // 是否为LEDM设备
                    }
                    // Unlike the other overload, this lookup runs after the SN override, so it
                    // uses the device string's serial number together with the VidPid taken from
                    // the path.
                    string strContainerId = "";

                    if (FindContainerID(printer.VidPid, printer.SerialNumber, ref strContainerId))
                    {
                        printer.IpAddress = FindPortName(printer.ModelName, printer.DeviceManufacturer, strContainerId);
                    }

                    // Set only inside the length check, so a DeviceString longer than the limit
                    // leaves DetectMethod unset.
                    printer.DetectMethod = "DP_USB_SetupDi";
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(string.Format("HpPdiUsbPrinterDetecter::CreatePrinter,Error: {0}", e.Message));
            }
            return printer;
        }

        /// <summary>
        /// Finds the first "KEY:" and returns the text up to the next ';'. For example,
        /// "MFG:A;MDL:B C;" with "MDL" gives "B C". It returns "" when the key or the closing ';'
        /// is missing. The search is a plain substring match, so "SN:" would also match inside a
        /// longer key that ends in SN.
        /// </summary>
        private string DeviceStringValue(string deviceString, string key)
        {
            key += ":";
            int nIdxHaed = deviceString.IndexOf(key);
            if (nIdxHaed >= 0)
            {
                int nIdxEnd = deviceString.IndexOf(";", nIdxHaed);
                if (nIdxEnd >= 0)
                {
                    int nKeyLen = key.Length;
                    return deviceString.Substring(nIdxHaed + nKeyLen, nIdxEnd - nIdxHaed - nKeyLen);
                }
            }
            return "";
        }

        #endregion

        //辅助工具
        #region 在注册表中查找
        //通过查找注册表获取USB设备ContainerID,该值是用于连接串口的唯一标识
        //ContainerID与portName可以一一对应
        private bool FindContainerID(string cszVidPid, string cszSerialNumber, ref string strContainerId)
        {
            bool bRet = false;
            // For example, VidPid "vid_03f0&pid_6117" with serial "ABC" opens
            // SYSTEM\CurrentControlSet\Enum\USB\vid_03f0&pid_6117\ABC under HKLM. Registry key
            // names ignore case.
            string strSubkey = string.Format(@"SYSTEM\CurrentControlSet\Enum\USB\{0}\{1}", cszVidPid, cszSerialNumber);
            try
            {
                // The using without braces covers the whole if statement, so the key is disposed
                // after it runs.
                using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(strSubkey))
                if (rk != null)
                {
                    // A value that is not a string makes the cast throw; the catch logs it and the
                    // method returns false.
                    string strValue = (string)rk.GetValue("ContainerID");
                    if (!string.IsNullOrEmpty(strValue))
                    {
                        strContainerId = strValue;
                        bRet = true;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(string.Format("查找ContainerID错误: {0}", e.Message));
            }
            return bRet;
        }

        //通过查找USBPRINT,匹配ContainerID获取PortName（COM1，COM2等）
        private string FindPortName(string cszProductName, string cszManufactureName, string cszContainerId)
        {
            try
            {
                string strSubkey = @"SYSTEM\CurrentControlSet\Enum\USBPRINT";
                using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(strSubkey))
                {
                    if (rk == null) return "";

                    string[] arName = rk.GetSubKeyNames();
                    if (arName == null || arName.Length == 0) return "";

                    // Spaces become underscores in both candidate names. For example, manufacturer
                    // "Acme" with product "Model 1" gives "AcmeModel_1" and "Model_1".
                    string strManuName = (cszManufactureName + cszProductName).Replace(@" ", @"_");
                    string strProductName = cszProductName.Replace(@" ", @"_");

                    foreach (string name in arName)
                    {
                        // The combined name is compared ignoring case, but the product-only name
                        // is compared case-sensitively.
                        if (string.Compare(name, strManuName, true) == 0 || string.Compare(name, strProductName) == 0)
                        {
                            using (RegistryKey key1 = rk.OpenSubKey(name))
                            {
                                string[] arName1 = key1.GetSubKeyNames();
                                // A matching name with no subkeys returns "" at once, without
                                // checking the remaining names.
                                if (arName1 == null || arName1.Length == 0) return "";
                                foreach (string name1 in arName1)
                                {
                                    using (RegistryKey key2 = key1.OpenSubKey(name1))
                                    {
                                        // The ContainerID is compared ignoring case. A missing
                                        // value is null and never equals a non-empty ID.
                                        string value1 = (string)key2.GetValue("ContainerID");
                                        if (string.Compare(value1, cszContainerId, true) == 0)
                                        {
                                            // A missing "Device Parameters" key leaves key3 null.
                                            // The resulting exception is caught and the method
                                            // returns "". A missing PortName value returns null.
                                            using (RegistryKey key3 = key2.OpenSubKey("Device Parameters"))
                                            {
                                                var strPortName = (string)key3.GetValue("PortName");
                                                return strPortName;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(string.Format("查找PortName错误: {0}", e.Message));
            }
            return "";
        }

        // 提取VidPid
        private string DevicePath4VidPid(string devicePath)
        {
            // Only paths containing this vendor's prefix give a result; any other path returns "".
            string strBgn = @"vid_03f0&pid_";

            // The index is found in a lowercased copy and used on the original; ToLowerInvariant
            // keeps the length, so the index stays valid.
            int nIdxBgn = devicePath.ToLowerInvariant().IndexOf(strBgn);
            if (nIdxBgn >= 0)
            {
                int nIdxEnd = devicePath.IndexOfAny(new char[] { '&', '#' }, nIdxBgn + strBgn.Length);
                if (nIdxEnd >= 0)
                {
                    return devicePath.Substring(nIdxBgn, nIdxEnd - nIdxBgn);
                }
            }
            return "";
        }

        #endregion
    }
}
