using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace HkeyTray
{
    /// <summary>
    /// The Windows power calls: the battery state, the active power plan and its lid-close
    /// action, shutting down, and the PC speaker.
    /// </summary>
    static class CallingVariations
    {
        /// <summary>
        /// SYSTEM_BATTERY_STATE, as CallNtPowerInformation(SystemBatteryState) fills it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NtPowerInformation
        {
            public byte AcOnLine;
            public byte BatteryPresent;
            public byte Charging;
            public byte Discharging;
            public byte Spare1, Spare2, Spare3, Tag;
            public uint MaxCapacity;
            public uint RemainingCapacity;
            public int Rate;
            public uint EstimatedTime;
            public uint DefaultAlert1;
            public uint DefaultAlert2;
        }

        const int SystemBatteryState = 5;
        static Guid SUB_BUTTONS = new Guid("4f971e89-eebd-4455-a8de-9e59040e7347");
        static Guid LIDACTION = new Guid("5ca83367-6e45-459f-a27b-476b1d01c936");
        /// <summary>
        /// The power plans seen so far; GetActivePowerPlan returns the index of the active one.
        /// </summary>
        static List<Guid> PowerPlans = new List<Guid>();

        [DllImport("powrprof.dll")]
        static extern uint CallNtPowerInformation(int InformationLevel, IntPtr lpInputBuffer, int nInputBufferSize, out NtPowerInformation lpOutputBuffer, int nOutputBufferSize);
        [DllImport("powrprof.dll")]
        static extern uint PowerGetActiveScheme(IntPtr UserRootPowerKey, out IntPtr ActivePolicyGuid);
        [DllImport("powrprof.dll")]
        static extern uint PowerReadACValueIndex(IntPtr RootPowerKey, ref Guid SchemeGuid, ref Guid SubGroupOfPowerSettingsGuid, ref Guid PowerSettingGuid, out int AcValueIndex);
        [DllImport("powrprof.dll")]
        static extern uint PowerReadDCValueIndex(IntPtr RootPowerKey, ref Guid SchemeGuid, ref Guid SubGroupOfPowerSettingsGuid, ref Guid PowerSettingGuid, out int DcValueIndex);

        public static NtPowerInformation GetNtPowerInformation()
        {
            NtPowerInformation info;
            CallNtPowerInformation(SystemBatteryState, IntPtr.Zero, 0, out info, Marshal.SizeOf(typeof(NtPowerInformation)));
            return info;
        }

        public static byte GetActivePowerPlan()
        {
            IntPtr ptr;
            PowerGetActiveScheme(IntPtr.Zero, out ptr);
            Guid plan = (Guid)Marshal.PtrToStructure(ptr, typeof(Guid));
            Marshal.FreeHGlobal(ptr);
            if (!PowerPlans.Contains(plan))
                PowerPlans.Add(plan);
            return (byte)PowerPlans.IndexOf(plan);
        }

        /// <summary>
        /// The plan's lid-close action on mains: 0 nothing, 1 sleep, 2 hibernate, 3 shut down.
        /// </summary>
        public static int GetLIDACTIONAC(byte plan)
        {
            Guid scheme = PowerPlans[plan];
            int action;
            PowerReadACValueIndex(IntPtr.Zero, ref scheme, ref SUB_BUTTONS, ref LIDACTION, out action);
            return action;
        }

        public static int GetLIDACTIONDC(byte plan)
        {
            Guid scheme = PowerPlans[plan];
            int action;
            PowerReadDCValueIndex(IntPtr.Zero, ref scheme, ref SUB_BUTTONS, ref LIDACTION, out action);
            return action;
        }

        /// <summary>
        /// 0 logs off, 1 restarts, 2 shuts down.
        /// </summary>
        public static void MySystemShutDown(int mode)
        {
            string[] switches = { "-l", "-r -t 0", "-s -t 0" };
            Process.Start("shutdown.exe", switches[mode]);
        }

        /// <summary>
        /// The PC speaker is the Beep driver: muting stops it, unmuting starts it again.
        /// </summary>
        public static void pc_beep_Mute(bool mute)
        {
            using (ServiceController beep = new ServiceController("Beep"))
            {
                if (mute)
                    beep.Stop();
                else
                    beep.Start();
            }
        }
    }
}
