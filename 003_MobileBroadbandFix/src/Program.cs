/*
 * Checks a few devices through SetupAPI and, when one is not running, restarts it by disabling and
 * then re-enabling it. Main reads the OS version through WMI and asks BtCtrl about a device on
 * version 10. It then restarts a matched Sensor-class device whose status is not running, does the
 * same for a matched Net-class device, and logs each step to the event log. Each Get and Set
 * method builds a device list, walks it by index, filters by class GUID and by substrings of
 * device property 1, and frees the list in finally. Get methods turn CM_Get_DevNode_Status flags
 * into the Device* codes, or 99 when the list ends, while Set methods send a DIF_PROPERTYCHANGE
 * request and throw when the list ends. Errors surface from CheckError as ApplicationException,
 * and Main's catch swallows every one of them.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MobileBroadbandFix
{
    internal static partial class Program
    {
        /// <summary>
        /// Managed copy of the record SetupAPI fills for each device; sequential layout keeps the
        /// field offsets matching. The fields take 4 + 16 + 4 = 24 bytes, and the pointer, aligned
        /// to 8, brings the size to 32 bytes in a 64-bit process and 28 in a 32-bit one.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SP_DEVINFO_DATA
        {
            /// <summary>
            /// SetupAPI compares this with its own struct size and rejects the struct when they
            /// differ, so it is set from Marshal.SizeOf before enumeration starts.
            /// </summary>
            public uint cbSize;
            /// <summary>
            /// Setup class of the device; every loop compares it with one of the static class GUIDs
            /// before reading any property.
            /// </summary>
            public Guid classGuid;
            /// <summary>
            /// Device instance handle that CM_Get_DevNode_Status takes to report the status flags
            /// and problem number.
            /// </summary>
            public uint devInst;
            public IntPtr reserved;
        };

        /// <summary>
        /// Header that starts the class-install parameter block: cbSize is 8 (two uints) and
        /// InstallFunction names the request, which is DIF_PROPERTYCHANGE in every method here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SP_CLASSINSTALL_HEADER
        {
            public uint cbSize;
            public uint InstallFunction;
        }

        /// <summary>
        /// Parameter block for DIF_PROPERTYCHANGE; the header stays the first field so SetupAPI
        /// finds it at offset 0. Its size is 8 + 3 × 4 = 20 bytes, which the Set methods pass as
        /// ClassInstallParamsSize.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SP_PROPCHANGE_PARAMS
        {
            public SP_CLASSINSTALL_HEADER ClassInstallHeader;
            /// <summary>
            /// Receives a StateChangeAction value cast to uint, e.g. 2 to disable or 1 to enable.
            /// </summary>
            public uint StateChange;
            /// <summary>
            /// A Scopes value; every Set method uses Global, which applies the change in all
            /// hardware profiles.
            /// </summary>
            public uint Scope;
            /// <summary>
            /// Profile number for profile-specific changes; 0 means the current profile, and it
            /// matters only with ConfigSpecific scope.
            /// </summary>
            public uint HwProfile;
        };


        /// <summary>
        /// The values are the numbers SetupAPI expects in StateChange. The Set methods take a raw
        /// UInt32, so callers cast them.
        /// </summary>
        internal enum StateChangeAction
        {
            Enable = 1,
            Disable = 2,
            PropChange = 3,
            Start = 4,
            Stop = 5,
        }

        /// <summary>
        /// Values for the Scope field of SP_PROPCHANGE_PARAMS; only Global is passed here.
        /// </summary>
        internal enum Scopes
        {
            Global = 0x00000001,
            ConfigSpecific = 0x00000002,
            ConfigGeneral = 0x00000004
        }

        /// <summary>
        /// Flags for SetupDiGetClassDevsW that are ORed together, e.g. DIGCF_ALLCLASSES |
        /// DIGCF_PRESENT = 0x4 | 0x2 = 0x6: every class, but only devices attached now.
        /// </summary>
        private const UInt32 DIGCF_DEFAULT = 0x00000001;  // only valid with DIGCF_DEVICEINTERFACE
        private const UInt32 DIGCF_PRESENT = 0x00000002;
        private const UInt32 DIGCF_ALLCLASSES = 0x00000004;
        private const UInt32 DIGCF_PROFILE = 0x00000008;
        private const UInt32 DIGCF_DEVICEINTERFACE = 0x00000010;

        /// <summary>
        /// Win32 codes compared with Marshal.GetLastWin32Error: ERROR_INVALID_DATA makes
        /// GetStringPropertyForDevice return null, and ERROR_NO_MORE_ITEMS ends each enumeration
        /// loop.
        /// </summary>
        private const UInt32 ERROR_INVALID_DATA = 0x000000d;
        private const UInt32 ERROR_NO_MORE_ITEMS = 0x000000103;
        private const UInt32 ERROR_ELEMENT_NOT_FOUND = 0x000000490;

        /// <summary>
        /// InstallFunction for a property change, which makes SetupDiChangeState apply the
        /// StateChange held in SP_PROPCHANGE_PARAMS.
        /// </summary>
        private const UInt32 DIF_PROPERTYCHANGE = 0x00000012;
        /// <summary>
        /// CONFIGRET value for a successful CM_Get_DevNode_Status; on any other value the Get
        /// methods skip that device and keep enumerating.
        /// </summary>
        private const int CR_SUCCESS = (0x00000000);
        /// <summary>
        /// Status codes the Get methods return, next to 99 for a list that ended without a
        /// classified match; Main takes DeviceRunning and 99 as needing no restart.
        /// </summary>
        private const int DeviceFailed = 0;
        private const int DeviceDisabled = 1;
        private const int DeviceStopping = 2;
        private const int DeviceRunning = 3;
        private const int DeviceProblem = 4;


        /// <summary>
        /// Bits of the status word from CM_Get_DevNode_Status and the problem number that comes
        /// with DN_HAS_PROBLEM; together they tell a disabled device from a failed one.
        /// </summary>
        private const Int32 DN_HAS_PROBLEM = 0x00000400;   /* DevNode has Problem */
        private const Int32 CM_PROB_DISABLED = 22;       /* the device is disabled */
        private const int DN_PRIVATE_PROBLEM = 0x00008000;   /* DevNode is having problems. */

        /// <summary>
        /// Set when the device node is started; with no problem bits it is the only flag that maps
        /// a device to DeviceRunning.
        /// </summary>
        private const int DN_STARTED = 0x00000008;

        /// <summary>
        /// Setup class GUIDs; a device's classGuid must equal one of these before its property is
        /// read, so each substring test only sees devices of one class.
        /// </summary>
        private static Guid ComPort = new Guid("4d36e978-e325-11ce-bfc1-08002be10318");
        private static Guid USB = new Guid("36fc9e60-c465-11cf-8056-444553540000");
        private static Guid Sensor = new Guid("5175d334-c371-4806-b3ba-71fd53c9258d");
        private static Guid Net = new Guid("4D36E972-E325-11CE-BFC1-08002BE10318");
        private static Guid Bt = new Guid("e0cbf06c-cd8b-4647-bb8a-263b43f0f974"); 

        /// <summary>
        /// Entry point that runs once and exits. All work sits in one try whose empty catch ends
        /// the run quietly on the first exception, so every later step is skipped. STAThread is the
        /// apartment Windows Forms expects.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            // Windows Forms setup; SetCompatibleTextRenderingDefault has to run before any window
            // is created.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            try
            {
                System.Version vs = new System.Version("1.0.0.0");
                // Reads the OS Version property, a dotted string such as "10.0.1", which
                // System.Version parses into Major 10.
                var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_OperatingSystem");
                // If several rows came back, the last one would set vs.
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    vs = new System.Version(Convert.ToString(queryObj["Version"]));
                }

                // Every entry written below goes under this source and log name.
                EventLog log = new EventLog();
                log.Source = "PowerBIOSServer_Out";
                log.Log = "OutLog";

                int btstatus;
                // The BtCtrl step runs only when Major is 10. GetBtDevice's result is compared
                // with this class's DeviceFailed (0), and only that value leads to BtOn and a log
                // entry.
                if (vs.Major == 10)
                {
                    var btCtrl = new BtCtrl();
                    btstatus = btCtrl.GetBtDevice();
                    if (btstatus == DeviceFailed)
                    {
                        btCtrl.BtOn();
                        log.WriteEntry("MobileBroadbandFix-BT:Enable");
                    }
                }

                // A result of 99 means the list ended without a classified match, so there is
                // nothing to restart. Any other value but DeviceRunning (Disabled, Stopping or
                // Problem) leads to a disable, a 3000 ms pause and an enable. Set_u_blox_Dev
                // throws when no device matches, and the run then ends before the modem step.
                int gpsstatus = Get_u_blox_gpsDevice();
                if (gpsstatus != 99 && gpsstatus != DeviceRunning)
                {
                    Set_u_blox_Dev((UInt32)StateChangeAction.Disable);
                    System.Threading.Thread.Sleep(3000);
                    Set_u_blox_Dev((UInt32)StateChangeAction.Enable);
                }

                // The raw status is logged, e.g. "MobileBroadbandFix-3G:3" for a running modem,
                // which then returns unchanged, or "MobileBroadbandFix-3G:99" when no modem
                // matched.
                int devstatus = GetMobileBroadbandDevice();

                log.WriteEntry("MobileBroadbandFix-3G:" + devstatus); 
                if (devstatus == 99 || devstatus == DeviceRunning)
                    return;

                // Restart sequence: disable, wait 3 s, enable. Each step is logged only after
                // SetDev returns, so a step that throws leaves no entry of its own.
                SetDev((UInt32)StateChangeAction.Disable);
                log.WriteEntry("MobileBroadbandFix-3G:Disable");

                System.Threading.Thread.Sleep(3000);

                SetDev((UInt32)StateChangeAction.Enable);
                log.WriteEntry("MobileBroadbandFix-3G:Enable");

            }
            catch { }

        }

        /// <summary>
        /// Disables the first Sensor-class device whose property 1 contains "USB", "12D1" and
        /// "157", using case-sensitive substring tests. When the list ends without a match,
        /// CheckError throws, and the device list is freed in finally on every path.
        /// </summary>
        private static void DisableHUAWEI_GPS()
        {
            Guid guidNULL = Guid.Empty;
            IntPtr info = IntPtr.Zero;

            try
            {
                // With DIGCF_ALLCLASSES, SetupAPI ignores the empty class GUID and lists devices
                // of every class; the null enumerator adds no bus filter.
                info = SetupDiGetClassDevsW(ref guidNULL, null, IntPtr.Zero, DIGCF_ALLCLASSES);
                CheckError("SetupDiGetClassDevs", -1);

                SP_DEVINFO_DATA devinfo = new SP_DEVINFO_DATA();
                // cbSize must hold the struct size before SetupDiEnumDeviceInfo sees the struct;
                // the same variable is reused for every index.
                devinfo.cbSize = (UInt32)Marshal.SizeOf(devinfo);
                // The for has no end condition: the loop stops at the break after a state change,
                // or when CheckError throws at the end of the list or on a failed call.
                for (uint i = 0; /* set end cond. inside loop  */ ; i++)
                {
                    SetupDiEnumDeviceInfo(info, i, out devinfo);

                    // The last error is read right after the enumeration call, before another call
                    // can replace it; ERROR_NO_MORE_ITEMS means index i has passed the last
                    // device.
                    if (Marshal.GetLastWin32Error() == ERROR_NO_MORE_ITEMS)
                    {
                        // CheckError throws on any nonzero code passed in, so this is how the
                        // method reports that nothing matched.
                        CheckError("No device found matching filter.", 851967);
                    }

                    CheckError("SetupDiEnumDeviceInfo", -1);

                    if (devinfo.classGuid == Sensor)
                    {
                        string value = GetStringPropertyForDevice(info, devinfo, 1);

                        if (value.Contains("USB") && value.Contains("12D1") && value.Contains("157"))
                        {
                            // SetupDiSetClassInstallParams has to come before SetupDiChangeState:
                            // it stores the DIF_PROPERTYCHANGE request on this device, and
                            // SetupDiChangeState then carries out the stored StateChange.
                            SP_CLASSINSTALL_HEADER header = new SP_CLASSINSTALL_HEADER();
                            header.cbSize = (UInt32)Marshal.SizeOf(header);
                            header.InstallFunction = DIF_PROPERTYCHANGE;

                            SP_PROPCHANGE_PARAMS parms = new SP_PROPCHANGE_PARAMS();
                            parms.ClassInstallHeader = header;
                            parms.StateChange = (UInt32)StateChangeAction.Disable;
                            parms.Scope = (UInt32)Scopes.Global;
                            parms.HwProfile = 0;

                            SetupDiSetClassInstallParams(info, ref devinfo, ref parms, (UInt32)Marshal.SizeOf(parms));
                            CheckError("SetupDiSetClassInstallParams", -1);

                            SetupDiChangeState(info, ref devinfo);
                            Marshal.GetLastWin32Error();
                            CheckError("SetupDiChangeState", -1);
                            // Stops after the first match, so only one device changes even when
                            // several match.
                            break;
                        }
                    }
                }
            }
            finally
            {
                // Freed in finally, so the list is released after the no-match throw as well as
                // after a change.
                if (info != IntPtr.Zero)
                {
                    SetupDiDestroyDeviceInfoList(info);
                }
            }
        }

        /// <summary>
        /// SetLastError = true makes the runtime save the Win32 error after the call; every
        /// Marshal.GetLastWin32Error read that follows it depends on this.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiEnumDeviceInfo(IntPtr deviceInfoSet,
        uint memberIndex, out SP_DEVINFO_DATA deviceInfoData);

        /// <summary>
        /// Applies the given state change to the first attached Net-class device that
        /// GetMobileBroadbandDevice's test matches: "VID_12D1" or "VID_1199" in its hardware ID,
        /// in any case. Like the other Set methods, it throws when no device matches.
        /// </summary>
        private static void SetDev(UInt32 action) // disable/Enable/reset   Hauwei 3G/LTE Module
        {
            Guid guidNULL = Guid.Empty;
            IntPtr info = IntPtr.Zero;

            try
            {
                // DIGCF_PRESENT leaves out entries of devices that are no longer attached, whose
                // state cannot be changed.
                info = SetupDiGetClassDevsW(ref guidNULL, null, IntPtr.Zero, DIGCF_ALLCLASSES | DIGCF_PRESENT);
                CheckError("SetupDiGetClassDevs", -1);

                SP_DEVINFO_DATA devinfo = new SP_DEVINFO_DATA();
                devinfo.cbSize = (UInt32)Marshal.SizeOf(devinfo);
                // Ends through the break after a change, or by a throw: CheckError on a failed
                // call, or at the end of the list, which is how SetDev reports that no modem
                // matched.
                for (uint i = 0; /* set end cond. inside loop  */ ; i++)
                {
                    SetupDiEnumDeviceInfo(info, i, out devinfo);

                    if (Marshal.GetLastWin32Error() == ERROR_NO_MORE_ITEMS)
                    {
                        CheckError("No device found matching filter.", 851967);
                    }

                    CheckError("SetupDiEnumDeviceInfo", -1);

                    // Only Net-class devices have their property read, which keeps the property
                    // calls to that class.
                    if (devinfo.classGuid == Net)
                    {
                        string value = GetStringPropertyForDevice(info, devinfo, 1);

                        // The same test as GetMobileBroadbandDevice, so the modem that it
                        // reports is the one changed here.
                        var compareValue = (value ?? "").ToLower();
                        // A null property value becomes "" above and matches neither ID, so
                        // devices without the property are passed over.
                        if (compareValue.Contains("VID_12d1".ToLower()) || compareValue.Contains("VID_1199".ToLower()))
                        {
                            SP_CLASSINSTALL_HEADER header = new SP_CLASSINSTALL_HEADER();
                            header.cbSize = (UInt32)Marshal.SizeOf(header);
                            header.InstallFunction = DIF_PROPERTYCHANGE;

                            SP_PROPCHANGE_PARAMS parms = new SP_PROPCHANGE_PARAMS();
                            parms.ClassInstallHeader = header;

                            // Taken straight from the caller; Main passes Disable (2) and then
                            // Enable (1).
                            parms.StateChange = action;

                            parms.Scope = (UInt32)Scopes.Global;
                            parms.HwProfile = 0;

                            // The size passed is Marshal.SizeOf(parms), 20 bytes, so SetupAPI
                            // reads the header plus the three fields after it.
                            SetupDiSetClassInstallParams(info, ref devinfo, ref parms, (UInt32)Marshal.SizeOf(parms));
                            CheckError("SetupDiSetClassInstallParams", -1);

                            // Carries out the request stored by the call above; CheckError reads
                            // its error right after.
                            SetupDiChangeState(info, ref devinfo);
                            Marshal.GetLastWin32Error();
                            CheckError("SetupDiChangeState", -1);
                            // Only the first matching modem changes.
                            break;
                        }

                    }
                }
            }
            finally
            {
                if (info != IntPtr.Zero)
                {
                    SetupDiDestroyDeviceInfoList(info);
                }
            }
        }

        /// <summary>
        /// Returns the status of the first Net-class device whose property 1 contains "vid_12d1" or
        /// "vid_1199" after lowercasing, the same test SetDev applies. A device whose status call
        /// fails is passed over, and when the list ends the result is 99. Enumeration and property
        /// errors throw through CheckError.
        /// </summary>
        private static int GetMobileBroadbandDevice()
        {
            Guid guidNULL = Guid.Empty;
            IntPtr info = IntPtr.Zero;
            int status = DeviceFailed;

            try
            {
                info = SetupDiGetClassDevsW(ref guidNULL, null, IntPtr.Zero, DIGCF_ALLCLASSES);
                CheckError("SetupDiGetClassDevs", -1);

                SP_DEVINFO_DATA devinfo = new SP_DEVINFO_DATA();
                devinfo.cbSize = (UInt32)Marshal.SizeOf(devinfo);
                // The value returned is set only at a break: 99 at the end of the list, or one of
                // the four Device codes for the first match whose status is read.
                for (uint i = 0; /* set end cond. inside loop  */ ; i++)
                {
                    SetupDiEnumDeviceInfo(info, i, out devinfo);

                    // End of list without a classified match gives 99, which Main treats as no
                    // modem to restart.
                    if (Marshal.GetLastWin32Error() == ERROR_NO_MORE_ITEMS)
                    {
                        status = 99;
                        break;
                    }

                    CheckError("SetupDiEnumDeviceInfo", -1);

                    if (devinfo.classGuid == Net)
                    {
                        string value = GetStringPropertyForDevice(info, devinfo, 1);

                        var compareValue = (value ?? "").ToLower();
                        if (compareValue.Contains("VID_12d1".ToLower()) || compareValue.Contains("VID_1199".ToLower()))
                        {
                            int pulStatus = 0, pulProblemNumber = 0;
                            // Fills the status bit flags and the problem number for the devInst
                            // found by enumeration; the flags argument is 0.
                            int mret = CM_Get_DevNode_Status(ref pulStatus, ref pulProblemNumber, devinfo.devInst, 0);
                            if (mret == CR_SUCCESS)
                            {
                                // Tested in order, and the first hit wins. Status 0x0408
                                // (DN_HAS_PROBLEM | DN_STARTED) with problem 22 gives
                                // DeviceDisabled, even though DN_STARTED is set; the same bits
                                // with any other problem number give DeviceProblem.
                                if (((pulStatus & DN_HAS_PROBLEM) == DN_HAS_PROBLEM) && (pulProblemNumber == CM_PROB_DISABLED))
                                {
                                    status = DeviceDisabled;
                                    break;
                                }
                                else if (((pulStatus & DN_HAS_PROBLEM) == DN_HAS_PROBLEM))  // Driver has problem
                                {
                                    status = DeviceProblem;
                                    break;
                                }
                                else if ((pulStatus & DN_PRIVATE_PROBLEM) == DN_PRIVATE_PROBLEM)
                                {
                                    status = DeviceProblem;
                                    break; 
                                }
                                else if ((pulStatus & DN_STARTED) == DN_STARTED)
                                {
                                    status = DeviceRunning;
                                    break;
                                }
                                else
                                {
                                    status = DeviceStopping;
                                    break;
                                   
                                }


                            }
                        
                        }
                    }
                }
            }
            finally
            {
                // Freed on every path, including a throw from CheckError or from the property
                // read.
                if (info != IntPtr.Zero)
                {
                    SetupDiDestroyDeviceInfoList(info);
                }
            }

            return status;
        }

        /// <summary>
        /// Throws ApplicationException when the code is nonzero. With the default -1 it reads the
        /// error saved by the last SetLastError P/Invoke; any other value is used as given, so 0
        /// passes and a nonzero code such as 851967 throws. Every step shares one message, e.g.
        /// "Error disabling hardware device (Code 5): SetupDiGetClassDevs".
        /// </summary>
        private static void CheckError(string message, int lasterror = -1)
        {
            int error = lasterror == -1 ? Marshal.GetLastWin32Error() : lasterror;
            if (error != 0)
            {
                throw new ApplicationException(string.Format(
                   "Error disabling hardware device (Code {0}): {1}",
                   error, message));
            }
        }

        /// <summary>
        /// Reads a device registry property as UTF-16 text through a 512-byte (0x200) native
        /// buffer, so at most 256 characters come back. It returns null on ERROR_INVALID_DATA,
        /// throws on any other error and frees the buffer in finally. A multi-string value keeps
        /// its separating and trailing nulls, so a Contains test runs across all of its parts.
        /// </summary>
        private static string GetStringPropertyForDevice(IntPtr info,
        SP_DEVINFO_DATA devdata, UInt32 propId)
        {
            IntPtr ptrBuf = IntPtr.Zero;
            try
            {
                UInt32 buffersize = 0x200;
                ptrBuf = Marshal.AllocHGlobal((int)buffersize);
                UInt32 proptype;
                UInt32 outsize = 0;
                // The return value is not checked; outsize, passed by ref, comes back with the
                // size SetupAPI needs, and the error code is read below.
                SetupDiGetDeviceRegistryPropertyW(info, ref devdata, propId, out proptype, ptrBuf, buffersize, ref outsize);
                // outsize is the byte count SetupAPI reports as needed. For example, 40 bytes
                // gives a 20-character string, trailing nulls included.
                // A larger size than the buffer comes with ERROR_INSUFFICIENT_BUFFER, so only the
                // buffer is copied before that error is thrown below.
                byte[] buffer = new byte[Math.Min(outsize, buffersize)];
                Marshal.Copy(ptrBuf, buffer, 0, buffer.Length);

                // Marshal.Copy makes no P/Invoke, so this error still comes from the property
                // call.
                int error = Marshal.GetLastWin32Error();
                if (error == ERROR_INVALID_DATA)
                {
                    // A device without this property yields null; SetDev and
                    // GetMobileBroadbandDevice turn null into an empty string before matching.
                    return null;
                }
                else
                {
                    CheckError("SetupDiGetDeviceProperty", error);
                }
                // Encoding.Unicode is UTF-16 little-endian, the layout the W function writes; 6
                // bytes decode to 3 characters.
                return System.Text.Encoding.Unicode.GetString(buffer);
            }
            finally
            {
                if (ptrBuf != IntPtr.Zero) Marshal.FreeHGlobal(ptrBuf);
            }
        }

        /// <summary>
        /// Same scan and status mapping as GetMobileBroadbandDevice, limited to Bt-class devices
        /// whose property 1 contains "USB", "8087" and "07DC" in case-sensitive tests. Returns 99
        /// when the list ends without a classified match.
        /// </summary>
        private static int Get_BT_3160()
        {
            Guid guidNULL = Guid.Empty;
            IntPtr info = IntPtr.Zero;
            int status = DeviceFailed;

            try
            {
                info = SetupDiGetClassDevsW(ref guidNULL, null, IntPtr.Zero, DIGCF_ALLCLASSES);
                CheckError("SetupDiGetClassDevs", -1);

                SP_DEVINFO_DATA devinfo = new SP_DEVINFO_DATA();
                devinfo.cbSize = (UInt32)Marshal.SizeOf(devinfo);
                for (uint i = 0; /* set end cond. inside loop  */ ; i++)
                {
                    SetupDiEnumDeviceInfo(info, i, out devinfo);

                    if (Marshal.GetLastWin32Error() == ERROR_NO_MORE_ITEMS)
                    {
                        status = 99;
                        break;
                    }

                    CheckError("SetupDiEnumDeviceInfo", -1);

                    if (devinfo.classGuid == Bt)
                    {
                        string value = GetStringPropertyForDevice(info, devinfo, 1);
                        if (value.Contains("USB") && value.Contains("8087") && value.Contains("07DC"))
                        {
                            int pulStatus = 0, pulProblemNumber = 0;
                            int mret = CM_Get_DevNode_Status(ref pulStatus, ref pulProblemNumber, devinfo.devInst, 0);
                            if (mret == CR_SUCCESS)
                            {
                                if (((pulStatus & DN_HAS_PROBLEM) == DN_HAS_PROBLEM) && (pulProblemNumber == CM_PROB_DISABLED))
                                {
                                    status = DeviceDisabled;
                                    break;
                                }
                                else if (((pulStatus & DN_HAS_PROBLEM) == DN_HAS_PROBLEM))  // Driver has problem
                                {
                                    status = DeviceProblem;
                                    break;
                                }
                                else if ((pulStatus & DN_PRIVATE_PROBLEM) == DN_PRIVATE_PROBLEM)
                                {
                                    status = DeviceProblem;
                                    break;
                                }
                                else if ((pulStatus & DN_STARTED) == DN_STARTED)
                                {
                                    status = DeviceRunning;
                                    break;
                                }
                                else
                                {
                                    status = DeviceStopping;
                                    break;

                                }


                            }

                        }
                    }
                }
            }
            finally
            {
                if (info != IntPtr.Zero)
                {
                    SetupDiDestroyDeviceInfoList(info);
                }
            }

            return status;
        }

        /// <summary>
        /// Applies action to the first device that Get_BT_3160's test matches; when the list ends
        /// without one, CheckError throws, and the list is freed in finally.
        /// </summary>
        private static void Set_BT_3160(UInt32 action)
        {
            Guid guidNULL = Guid.Empty;
            IntPtr info = IntPtr.Zero;

            try
            {
                info = SetupDiGetClassDevsW(ref guidNULL, null, IntPtr.Zero, DIGCF_ALLCLASSES);
                CheckError("SetupDiGetClassDevs", -1);

                SP_DEVINFO_DATA devinfo = new SP_DEVINFO_DATA();
                devinfo.cbSize = (UInt32)Marshal.SizeOf(devinfo);
                for (uint i = 0; /* set end cond. inside loop  */ ; i++)
                {
                    SetupDiEnumDeviceInfo(info, i, out devinfo);

                    if (Marshal.GetLastWin32Error() == ERROR_NO_MORE_ITEMS)
                    {
                        CheckError("No device found matching filter.", 851967);
                    }

                    CheckError("SetupDiEnumDeviceInfo", -1);

                    if (devinfo.classGuid == Bt)
                    {
                        string value = GetStringPropertyForDevice(info, devinfo, 1);

                        if (value.Contains("USB") && value.Contains("8087") && value.Contains("07DC"))
                        {
                            SP_CLASSINSTALL_HEADER header = new SP_CLASSINSTALL_HEADER();
                            header.cbSize = (UInt32)Marshal.SizeOf(header);
                            header.InstallFunction = DIF_PROPERTYCHANGE;

                            SP_PROPCHANGE_PARAMS parms = new SP_PROPCHANGE_PARAMS();
                            parms.ClassInstallHeader = header;

                            parms.StateChange = action;

                            parms.Scope = (UInt32)Scopes.Global;
                            parms.HwProfile = 0;

                            SetupDiSetClassInstallParams(info, ref devinfo, ref parms, (UInt32)Marshal.SizeOf(parms));
                            CheckError("SetupDiSetClassInstallParams", -1);

                            SetupDiChangeState(info, ref devinfo);
                            Marshal.GetLastWin32Error();
                            CheckError("SetupDiChangeState", -1);
                            break;
                        }

                    }
                }
            }
            finally
            {
                if (info != IntPtr.Zero)
                {
                    SetupDiDestroyDeviceInfoList(info);
                }
            }
        }

        /// <summary>
        /// Status of the first USB-class device whose property 1 contains "USB", "8087" and "8000",
        /// mapped as in GetMobileBroadbandDevice; 99 when the list ends without a classified match.
        /// </summary>
        private static int Get_P65_USB_8000()
        {
            Guid guidNULL = Guid.Empty;
            IntPtr info = IntPtr.Zero;
            int status = DeviceFailed;
            try
            {
                info = SetupDiGetClassDevsW(ref guidNULL, null, IntPtr.Zero, DIGCF_ALLCLASSES);
                CheckError("SetupDiGetClassDevs", -1);

                SP_DEVINFO_DATA devinfo = new SP_DEVINFO_DATA();
                devinfo.cbSize = (UInt32)Marshal.SizeOf(devinfo);
                for (uint i = 0; /* set end cond. inside loop  */ ; i++)
                {
                    SetupDiEnumDeviceInfo(info, i, out devinfo);

                    if (Marshal.GetLastWin32Error() == ERROR_NO_MORE_ITEMS)
                    {
                        status = 99;
                        break;
                    }

                    CheckError("SetupDiEnumDeviceInfo", -1);

                    if (devinfo.classGuid == USB)
                    {
                        string value = GetStringPropertyForDevice(info, devinfo, 1);
                        // Case-sensitive, unlike the Net-class test: a property in lowercase
                        // letters would not match.
                        if (value.Contains("USB") && value.Contains("8087") && value.Contains("8000"))
                        {
                            int pulStatus = 0, pulProblemNumber = 0;
                            int mret = CM_Get_DevNode_Status(ref pulStatus, ref pulProblemNumber, devinfo.devInst, 0);
                            if (mret == CR_SUCCESS)
                            {
                                if (((pulStatus & DN_HAS_PROBLEM) == DN_HAS_PROBLEM) && (pulProblemNumber == CM_PROB_DISABLED))
                                {
                                    status = DeviceDisabled;
                                    break;
                                }
                                else if (((pulStatus & DN_HAS_PROBLEM) == DN_HAS_PROBLEM))  // Driver has problem
                                {
                                    status = DeviceProblem;
                                    break;
                                }
                                else if ((pulStatus & DN_PRIVATE_PROBLEM) == DN_PRIVATE_PROBLEM)
                                {
                                    status = DeviceProblem;
                                    break;
                                }
                                else if ((pulStatus & DN_STARTED) == DN_STARTED)
                                {
                                    status = DeviceRunning;
                                    break;
                                }
                                else
                                {
                                    status = DeviceStopping;
                                    break;

                                }


                            }

                        }
                    }
                }
            }
            finally
            {
                if (info != IntPtr.Zero)
                {
                    SetupDiDestroyDeviceInfoList(info);
                }
            }

            return status;
        }


        /// <summary>
        /// Same as Get_P65_USB_8000, but matches "8008" in place of "8000".
        /// </summary>
        private static int Get_P65_USB_8008()
        {
            Guid guidNULL = Guid.Empty;
            IntPtr info = IntPtr.Zero;
            int status = DeviceFailed;
            try
            {
                info = SetupDiGetClassDevsW(ref guidNULL, null, IntPtr.Zero, DIGCF_ALLCLASSES);
                CheckError("SetupDiGetClassDevs", -1);

                SP_DEVINFO_DATA devinfo = new SP_DEVINFO_DATA();
                devinfo.cbSize = (UInt32)Marshal.SizeOf(devinfo);
                for (uint i = 0; /* set end cond. inside loop  */ ; i++)
                {
                    SetupDiEnumDeviceInfo(info, i, out devinfo);

                    if (Marshal.GetLastWin32Error() == ERROR_NO_MORE_ITEMS)
                    {
                        status = 99;
                        break;
                    }

                    CheckError("SetupDiEnumDeviceInfo", -1);

                    if (devinfo.classGuid == USB)
                    {
                        string value = GetStringPropertyForDevice(info, devinfo, 1);
                        if (value.Contains("USB") && value.Contains("8087") && value.Contains("8008"))
                        {
                            int pulStatus = 0, pulProblemNumber = 0;
                            int mret = CM_Get_DevNode_Status(ref pulStatus, ref pulProblemNumber, devinfo.devInst, 0);
                            if (mret == CR_SUCCESS)
                            {
                                if (((pulStatus & DN_HAS_PROBLEM) == DN_HAS_PROBLEM) && (pulProblemNumber == CM_PROB_DISABLED))
                                {
                                    status = DeviceDisabled;
                                    break;
                                }
                                else if (((pulStatus & DN_HAS_PROBLEM) == DN_HAS_PROBLEM))  // Driver has problem
                                {
                                    status = DeviceProblem;
                                    break;
                                }
                                else if ((pulStatus & DN_PRIVATE_PROBLEM) == DN_PRIVATE_PROBLEM)
                                {
                                    status = DeviceProblem;
                                    break;
                                }
                                else if ((pulStatus & DN_STARTED) == DN_STARTED)
                                {
                                    status = DeviceRunning;
                                    break;
                                }
                                else
                                {
                                    status = DeviceStopping;
                                    break;

                                }


                            }

                        }
                    }
                }
            }
            finally
            {
                if (info != IntPtr.Zero)
                {
                    SetupDiDestroyDeviceInfoList(info);
                }
            }

            return status;
        }




        /// <summary>
        /// State change for the device Get_P65_USB_8000 checks. It throws when none is found.
        /// </summary>
        private static void Set_P65_USB_8000(UInt32 action) 
        {
            Guid guidNULL = Guid.Empty;
            IntPtr info = IntPtr.Zero;

            try
            {
                info = SetupDiGetClassDevsW(ref guidNULL, null, IntPtr.Zero, DIGCF_ALLCLASSES);
                CheckError("SetupDiGetClassDevs", -1);

                SP_DEVINFO_DATA devinfo = new SP_DEVINFO_DATA();
                devinfo.cbSize = (UInt32)Marshal.SizeOf(devinfo);
                for (uint i = 0; /* set end cond. inside loop  */ ; i++)
                {
                    SetupDiEnumDeviceInfo(info, i, out devinfo);

                    if (Marshal.GetLastWin32Error() == ERROR_NO_MORE_ITEMS)
                    {
                        CheckError("No device found matching filter.", 851967);
                    }

                    CheckError("SetupDiEnumDeviceInfo", -1);

                    if (devinfo.classGuid == USB)
                    {
                        string value = GetStringPropertyForDevice(info, devinfo, 1);

                        if (value.Contains("USB") && value.Contains("8087") && value.Contains("8000"))
                        {
                            SP_CLASSINSTALL_HEADER header = new SP_CLASSINSTALL_HEADER();
                            header.cbSize = (UInt32)Marshal.SizeOf(header);
                            header.InstallFunction = DIF_PROPERTYCHANGE;

                            SP_PROPCHANGE_PARAMS parms = new SP_PROPCHANGE_PARAMS();
                            parms.ClassInstallHeader = header;

                            parms.StateChange = action;

                            parms.Scope = (UInt32)Scopes.Global;
                            parms.HwProfile = 0;

                            // The same two-step request as in SetDev: store the parameters on the
                            // device, then run the change with SetupDiChangeState.
                            SetupDiSetClassInstallParams(info, ref devinfo, ref parms, (UInt32)Marshal.SizeOf(parms));
                            CheckError("SetupDiSetClassInstallParams", -1);

                            SetupDiChangeState(info, ref devinfo);
                            Marshal.GetLastWin32Error();
                            CheckError("SetupDiChangeState", -1);
                            break;
                        }

                    }
                }
            }
            finally
            {
                if (info != IntPtr.Zero)
                {
                    SetupDiDestroyDeviceInfoList(info);
                }
            }
        }

        /// <summary>
        /// State change for the device Get_P65_USB_8008 checks. It throws when none is found.
        /// </summary>
        private static void Set_P65_USB_8008(UInt32 action)
        {
            Guid guidNULL = Guid.Empty;
            IntPtr info = IntPtr.Zero;

            try
            {
                info = SetupDiGetClassDevsW(ref guidNULL, null, IntPtr.Zero, DIGCF_ALLCLASSES);
                CheckError("SetupDiGetClassDevs", -1);

                SP_DEVINFO_DATA devinfo = new SP_DEVINFO_DATA();
                devinfo.cbSize = (UInt32)Marshal.SizeOf(devinfo);
                for (uint i = 0; /* set end cond. inside loop  */ ; i++)
                {
                    SetupDiEnumDeviceInfo(info, i, out devinfo);

                    if (Marshal.GetLastWin32Error() == ERROR_NO_MORE_ITEMS)
                    {
                        CheckError("No device found matching filter.", 851967);
                    }

                    CheckError("SetupDiEnumDeviceInfo", -1);

                    if (devinfo.classGuid == USB)
                    {
                        string value = GetStringPropertyForDevice(info, devinfo, 1);

                        if (value.Contains("USB") && value.Contains("8087") && value.Contains("8008"))
                        {
                            SP_CLASSINSTALL_HEADER header = new SP_CLASSINSTALL_HEADER();
                            header.cbSize = (UInt32)Marshal.SizeOf(header);
                            header.InstallFunction = DIF_PROPERTYCHANGE;

                            SP_PROPCHANGE_PARAMS parms = new SP_PROPCHANGE_PARAMS();
                            parms.ClassInstallHeader = header;

                            parms.StateChange = action;

                            parms.Scope = (UInt32)Scopes.Global;
                            parms.HwProfile = 0;

                            SetupDiSetClassInstallParams(info, ref devinfo, ref parms, (UInt32)Marshal.SizeOf(parms));
                            CheckError("SetupDiSetClassInstallParams", -1);

                            SetupDiChangeState(info, ref devinfo);
                            Marshal.GetLastWin32Error();
                            CheckError("SetupDiChangeState", -1);
                            break;
                        }

                    }
                }
            }
            finally
            {
                if (info != IntPtr.Zero)
                {
                    SetupDiDestroyDeviceInfoList(info);
                }
            }
        }


        /// <summary>
        /// Status of the first Sensor-class device whose property 1 contains "USB", "1546" and
        /// "01A7"; Main restarts that device unless this returns DeviceRunning or 99.
        /// </summary>
        private static int Get_u_blox_gpsDevice()
        {
            Guid guidNULL = Guid.Empty;
            IntPtr info = IntPtr.Zero;
            int status = DeviceFailed;
            try
            {
                info = SetupDiGetClassDevsW(ref guidNULL, null, IntPtr.Zero, DIGCF_ALLCLASSES);
                CheckError("SetupDiGetClassDevs", -1);

                SP_DEVINFO_DATA devinfo = new SP_DEVINFO_DATA();
                devinfo.cbSize = (UInt32)Marshal.SizeOf(devinfo);
                for (uint i = 0; /* set end cond. inside loop  */ ; i++)
                {
                    SetupDiEnumDeviceInfo(info, i, out devinfo);

                    if (Marshal.GetLastWin32Error() == ERROR_NO_MORE_ITEMS)
                    {
                        status = 99;
                        break;
                    }

                    CheckError("SetupDiEnumDeviceInfo", -1);

                    if (devinfo.classGuid == Sensor)
                    {
                        string value = GetStringPropertyForDevice(info, devinfo, 1);
                        if (value.Contains("USB") && value.Contains("1546") && value.Contains("01A7"))
                        {
                            int pulStatus = 0, pulProblemNumber = 0;
                            int mret = CM_Get_DevNode_Status(ref pulStatus, ref pulProblemNumber, devinfo.devInst, 0);
                            if (mret == CR_SUCCESS)
                            {
                                if (((pulStatus & DN_HAS_PROBLEM) == DN_HAS_PROBLEM) && (pulProblemNumber == CM_PROB_DISABLED))
                                {
                                    status = DeviceDisabled;
                                    break;
                                }
                                else if (((pulStatus & DN_HAS_PROBLEM) == DN_HAS_PROBLEM))  // Driver has problem
                                {
                                    status = DeviceProblem;
                                    break;
                                }
                                else if ((pulStatus & DN_PRIVATE_PROBLEM) == DN_PRIVATE_PROBLEM)
                                {
                                    status = DeviceProblem;
                                    break;
                                }
                                else if ((pulStatus & DN_STARTED) == DN_STARTED)
                                {
                                    status = DeviceRunning;
                                    break;
                                }
                                else
                                {
                                    status = DeviceStopping;
                                    break;

                                }


                            }

                        }
                    }
                }
            }
            finally
            {
                if (info != IntPtr.Zero)
                {
                    SetupDiDestroyDeviceInfoList(info);
                }
            }

            return status;
        }

        /// <summary>
        /// Applies action to the device Get_u_blox_gpsDevice checks. Main calls it with Disable and
        /// then Enable, and a device that is gone makes it throw at the end of the list.
        /// </summary>
        private static void Set_u_blox_Dev(UInt32 action)
        {
            Guid guidNULL = Guid.Empty;
            IntPtr info = IntPtr.Zero;

            try
            {
                info = SetupDiGetClassDevsW(ref guidNULL, null, IntPtr.Zero, DIGCF_ALLCLASSES);
                CheckError("SetupDiGetClassDevs", -1);

                SP_DEVINFO_DATA devinfo = new SP_DEVINFO_DATA();
                devinfo.cbSize = (UInt32)Marshal.SizeOf(devinfo);
                for (uint i = 0; /* set end cond. inside loop  */ ; i++)
                {
                    SetupDiEnumDeviceInfo(info, i, out devinfo);

                    if (Marshal.GetLastWin32Error() == ERROR_NO_MORE_ITEMS)
                    {
                        CheckError("No device found matching filter.", 851967);
                    }

                    CheckError("SetupDiEnumDeviceInfo", -1);

                    if (devinfo.classGuid == Sensor)
                    {
                        string value = GetStringPropertyForDevice(info, devinfo, 1);

                        if (value.Contains("USB") && value.Contains("1546") && value.Contains("01A7"))
                        {
                            SP_CLASSINSTALL_HEADER header = new SP_CLASSINSTALL_HEADER();
                            header.cbSize = (UInt32)Marshal.SizeOf(header);
                            header.InstallFunction = DIF_PROPERTYCHANGE;

                            SP_PROPCHANGE_PARAMS parms = new SP_PROPCHANGE_PARAMS();
                            parms.ClassInstallHeader = header;

                            parms.StateChange = action;

                            parms.Scope = (UInt32)Scopes.Global;
                            parms.HwProfile = 0;

                            SetupDiSetClassInstallParams(info, ref devinfo, ref parms, (UInt32)Marshal.SizeOf(parms));
                            CheckError("SetupDiSetClassInstallParams", -1);

                            SetupDiChangeState(info, ref devinfo);
                            Marshal.GetLastWin32Error();
                            CheckError("SetupDiChangeState", -1);
                            // Only the first match changes.
                            break;
                        }

                    }
                }
            }
            finally
            {
                if (info != IntPtr.Zero)
                {
                    SetupDiDestroyDeviceInfoList(info);
                }
            }
        }

        #region pinvoke SetupAPI

        /// <summary>
        /// Frees a list created by SetupDiGetClassDevsW; each method calls it once in its finally.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiDestroyDeviceInfoList(IntPtr handle);

        /// <summary>
        /// Both structs go by reference so SetupAPI reads them in place; the size argument tells it
        /// how many bytes of params to read.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]

        private static extern bool SetupDiSetClassInstallParams(IntPtr
        deviceInfoSet, [In] ref SP_DEVINFO_DATA deviceInfoData,
        [In] ref SP_PROPCHANGE_PARAMS classInstallParams,
        UInt32 ClassInstallParamsSize);

        /// <summary>
        /// Unicode entry point; LPWStr marshals the enumerator as UTF-16, and null means no
        /// enumerator filter. The handle it returns is shared by the later calls until it is
        /// destroyed.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern IntPtr SetupDiGetClassDevsW(
        [In] ref Guid ClassGuid,
        [MarshalAs(UnmanagedType.LPWStr)] string Enumerator,
        IntPtr parent,
        UInt32 flags);

        /// <summary>
        /// Runs the class-install request stored for this device; on failure it returns false and
        /// sets the last error.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]

        private static extern bool SetupDiChangeState(IntPtr deviceInfoSet,
        [In] ref SP_DEVINFO_DATA deviceInfoData);

        /// <summary>
        /// Unicode property read; RequiredSize is in-out and on return holds the byte size SetupAPI
        /// needs for the value.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiGetDeviceRegistryPropertyW(
        IntPtr DeviceInfoSet, [In] ref SP_DEVINFO_DATA DeviceInfoData, uint Property, out uint
        PropertyRegDataType, IntPtr PropertyBuffer, uint PropertyBufferSize, [In][Out]
        ref uint RequiredSize);

        /// <summary>
        /// Returns a CONFIGRET code, which callers compare with CR_SUCCESS instead of reading the
        /// last error.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern int CM_Get_DevNode_Status(ref Int32 pulStatus, ref Int32 pulProblemNumber, UInt32 dnDevInst, Int32 ulFlags);

        #endregion

    }
}
