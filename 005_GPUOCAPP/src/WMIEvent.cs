/*
 * Passes commands to another process by writing lowercase text entries to the PowerBiosServerLog
 * event log, and reads fan settings from HKEY_CURRENT_USER\Software\hotkey. SetWmi and FileExec
 * both end in a log write followed by a short sleep, which spaces out a run of commands on the
 * calling thread. FanSpeed, FanStart, FanStop and FanFullSpeed read from a subkey named by the
 * CurrentMode value, so changing CurrentMode changes which stored settings they see.
 * SetFullFanSpeed and SetCustomFan record FanSpeed before sending the encoded value.
 */
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;
using System.Windows;

namespace GPUOC_APP
{
    class WMIEvent
    {
        EventLog inlog = new EventLog();
        EventLog outlog = new EventLog();

        public WMIEvent()
        {
            outlog.Source = "PowerBIOSServer_Out";
            outlog.Log = "OutLog";

            inlog.Source = "PowerBiosServerSource";
            inlog.Log = "PowerBiosServerLog";

            // The handler is attached only when OutLog already exists; otherwise no entry
            // notifications arrive.
            if (EventLog.Exists(outlog.Log))
            {
                outlog.EnableRaisingEvents = true;
                outlog.EntryWritten += new EntryWrittenEventHandler(outlog_EntryWritten);
            }
        }

        void outlog_EntryWritten(object sender, EntryWrittenEventArgs e)
        {
        }


        public string SetWmi(int arg, int data)
        {
            // For arg 121 and data 5, the entry text is "w_arg121^5".
            string message = ("w_arg" + arg.ToString() + "^" + data.ToString()).ToLower();
            inlog.WriteEntry(message);
            Thread.Sleep(100);
            return message;
        }

        public void UpdateGPUOCIcon(int status)
        {
            // This goes to OutLog rather than the command log and is not lowercased, so the text
            // keeps its capital A.
            outlog.WriteEntry("Arg666^" + status.ToString());
        }

        public bool FileExec(string file, string args)
        {
            // With file "a.exe" and args "-q", the command is "w_arg255^a.exe^-q"; an empty args
            // leaves off the second caret. The method always returns true, because SetCommand
            // reports failure by throwing.
            string data = "w_arg255^" + file;
            if (args != "")
            {
                data = data + "^" + args;
            }
            SetCommand(data);
            return true;
        }

        public string SetCommand(string data)
        {
            string error = "";
            data = data.ToLower();
            try
            {
                inlog.WriteEntry(data);
            }
            catch
            {
                error = "";
                // Any failure of the log write reaches callers as an ArgumentException with the
                // message "SetCommand".
                throw new System.ArgumentException("SetCommand");
            }
            Thread.Sleep(50);
            return error;
        }

        public void SetFullFanSpeed(int data)
        {
            FanSpeed = data;

            // The stored value stays raw, while the sent value gets bit 24 set, e.g. 2 becomes
            // 0x01000002.
            data = data | (1 << 24);
            SetWmi(121, data);
        }

        public void SetCustomFan(int data)
        {
            // When the stored speed is 1 or 2, a bare bit-24 value is sent first, ahead of the
            // custom one.
            if ((FanSpeed == 1) || (FanSpeed == 2))
            {
                SetWmi(121, 1 << 24);
            }

            if (data != 0)
                FanSpeed = 3;
            // This sets bits 25 to 27, e.g. 0x32 becomes 0x0E000032. A zero input still sends
            // 0x0E000000 but leaves FanSpeed as it was.
            data = data | (0x7 << 25);
            SetWmi(121, data);
        }

        public string CurrentMode()
        {
            // A missing key or value yields an empty string.
            return (Registry.GetValue(@"HKEY_CURRENT_USER\Software\hotkey\", "CurrentMode", "") ?? "").ToString();
        }

        public int FanSpeed_Backup
        {
            get
            {
                string fanspeed = (Registry.GetValue(@"HKEY_CURRENT_USER\Software\hotkey\", "FanSpeed_Backup", "0") ?? "0").ToString();
                // Non-numeric text throws FormatException, and values outside the Int16 range
                // throw OverflowException.
                return System.Convert.ToInt16(fanspeed);
            }
            set
            {
                Registry.SetValue(@"HKEY_CURRENT_USER\Software\hotkey\", "FanSpeed_Backup", value.ToString());
            }
        }

        public int FanSpeed
        {
            get
            {
                string fanmode = CurrentMode() + '\\';
                string fanspeed = (Registry.GetValue(@"HKEY_CURRENT_USER\Software\hotkey\" + fanmode, "FanSpeed", "0") ?? "0").ToString();
                return System.Convert.ToInt16(fanspeed);
            }
            set
            {
                string fanmode = CurrentMode() + '\\';
                Registry.SetValue(@"HKEY_CURRENT_USER\Software\hotkey\" + fanmode, "FanSpeed", value.ToString());
            }
        }

        public int FanStart()
        {
            string fanmode = CurrentMode() + '\\';
            string command = (Registry.GetValue(@"HKEY_CURRENT_USER\Software\hotkey\" + fanmode, "FanStart", "0") ?? "0").ToString();
            return System.Convert.ToInt32(command, 10);
        }

        public int FanStop()
        {
            string fanmode = CurrentMode() + '\\';
            string command = (Registry.GetValue(@"HKEY_CURRENT_USER\Software\hotkey\" + fanmode, "FanStop", "0") ?? "0").ToString();
            return System.Convert.ToInt32(command, 10);
        }

        public int FanFullSpeed()
        {
            string fanmode = CurrentMode() + '\\';
            string command = (Registry.GetValue(@"HKEY_CURRENT_USER\Software\hotkey\" + fanmode, "FanFullSpeed", "0") ?? "0").ToString();
            return System.Convert.ToInt32(command, 10);
        }
    }
}
