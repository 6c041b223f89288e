/*
 * Sends commands by writing them as entries to one Windows event log, listens for entries on
 * another log, and keeps fan settings in the current user's registry. Each command is a lowercase
 * "w_arg" string with caret-separated fields, written through inlog. The fan methods OR a mode
 * flag into the caller's value and send the result as argument 121. Per-mode fan values are stored
 * under a subkey named by CurrentMode, so that value must be set before they are read or written.
 */
using System;
using System.Management;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.ServiceProcess;
using System.Timers;
using Microsoft.Win32;
using System.Windows.Controls;

namespace CPU_DRAM_OC
{
	class WMIEvent
	{

		System.Diagnostics.EventLog outlog = new System.Diagnostics.EventLog();
		System.Diagnostics.EventLog inlog = new System.Diagnostics.EventLog();
		public WMIEvent()
		{
			this.outlog.Source = "PowerBIOSServer_Out";
			this.outlog.Log = "OutLog";
			this.inlog.Source = "PowerBiosServerSource";
			this.inlog.Log = "PowerBiosServerLog";

			// The listener is attached only if the OutLog log already exists; otherwise no entries
			// are received.
			if (EventLog.Exists(outlog.Log))
			{
				outlog.EnableRaisingEvents = true;
				outlog.EntryWritten += new EntryWrittenEventHandler(outlog_EntryWritten);
			}
		}

		void outlog_EntryWritten(object sender, EntryWrittenEventArgs e)
		{
		}

		public string SetWmi(int arg , int data)
		{
			// For example, arg 121 and data 0x1000005 give "w_arg121^16777221".
			string str = ("w_arg" + arg.ToString() + "^" + data.ToString()).ToLower();

			inlog.WriteEntry(str);
			Thread.Sleep(100);
			return str;
		}

		public void UpdateCPUOCIcon(int status)
		{
			outlog.WriteEntry("Arg666^" + status.ToString());
		}


		public bool FileExec(string file, string args)
		{
			string cmd = "w_arg255^" + file;
			// Args are appended only when non-empty, giving "w_arg255^file^args". SetCommand
			// lowercases the whole command, file path included.
			if (args != "")
			{
				cmd += "^" + args;
			}
			
			this.SetCommand(cmd);
			return true;
		}
		

		public string SetCommand(string data)
		{
			string ret = "";
			data = data.ToLower();
			try
			{
				inlog.WriteEntry(data);
			}
			catch
			{
				ret = "";
				// A failed log write is rethrown as ArgumentException; after a successful write
				// the result is always empty.
				throw new ArgumentException("SetCommand");
			}

			Thread.Sleep(50);
			return ret;
		}


		public void SetFullFanSpeed(int data) {
			FanSpeed = data;
			data = data | 0x1000000;	//Fan Mode Set
			SetWmi(121, data);
		}

		public void SetCustomFan(int data) {
			// When FanSpeed is 1 or 2, a bare mode-flag command is sent first. FanSpeed becomes 3
			// only for non-zero data.
			if (FanSpeed == 1 || FanSpeed == 2) {
				SetWmi(121, 0x1000000); 
			}
			if (data != 0) FanSpeed = 3; 
			data = data | 0x7000000;
			SetWmi(121, data);
		}

		public string CurrentMode() {
			return Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\hotkey\", "CurrentMode", "").ToString();
		}

		public int FanSpeed_Backup {
			get {
				return Convert.ToInt16(Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\hotkey\", "FanSpeed_Backup", "0").ToString());
			}
			set {
				Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\hotkey\", "FanSpeed_Backup", value.ToString());
			}
		}
		/// <summary>
		/// The value is read from and written to the subkey named by CurrentMode, so changing the
		/// mode changes which value is used.
		/// </summary>
		public int FanSpeed {
			get {
				return Convert.ToInt16(Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\hotkey\" + CurrentMode() + @"\", "FanSpeed", "0").ToString());
			}
			set {
				Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\hotkey\" + CurrentMode() + @"\", "FanSpeed", value.ToString());
			}
		}

		public int FanStart() {
			return Convert.ToInt32(Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\hotkey\" + CurrentMode() + @"\", "FanStart", "0").ToString(),10);

		}

		public int FanStop() {
			return Convert.ToInt32(Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\hotkey\" + CurrentMode() + @"\", "FanStop", "0").ToString(), 10);

		}

		public int FanFullSpeed() {
			return Convert.ToInt32(Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\hotkey\" + CurrentMode() + @"\", "FanFullSpeed", "0").ToString(), 10);

		}

	}
}
