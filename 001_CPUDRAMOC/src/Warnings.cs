/*
 * Shows a warning dialog whose tag text and two button captions come from oclanguage.ini beside
 * the executable. The ini section is picked from the current culture. Both buttons just close the
 * window. While the window is open it listens for Windows power changes and closes itself when AC
 * power returns, but only if the OK button has been hidden. The Closed handler removes that
 * subscription.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.ServiceProcess;
using System.Management; 
using System.Diagnostics;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Management.Instrumentation;
using Microsoft.Win32;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace CPU_DRAM_OC
{
	/// <summary>
	/// Interaction logic for Warnings.xaml
	/// </summary>
	public partial class Warnings : System.Windows.Window
	{
		public Warnings()
		{
			this.InitializeComponent();
			
			#region - IniFile read user defined language settings - 
			// Must run after InitializeComponent, because it writes to Text_tag, BTN_OK and
			// BTN_Cancel.
			LoadMultiLang();
			#endregion
			
			#region - Windows power line changed (only addressing Windows 10) -
			Microsoft.Win32.SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(this.SystemEvents_PowerModeChanged);
			// The static event would keep a closed window alive, so the handler is taken off on close.
			this.Closed += (s, e) => Microsoft.Win32.SystemEvents.PowerModeChanged -= this.SystemEvents_PowerModeChanged;
			#endregion
		}
		
		#region - IniFile read user defined language settings - 
		/// <summary>
		/// Win32 INI reader: copies the value of key in section into retStr, up to bufferSize
		/// characters, or copies def when the key is absent.
		/// </summary>
		[DllImport("kernel32", CharSet = CharSet.Unicode)]
		public static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retStr, int bufferSize, string filePath);

		private void LoadMultiLang() {
			StringBuilder strBuilder = new StringBuilder(255);
			// This is the default for every lookup, so a missing key shows the literal text
			// "null".
			string sWarningInfo = "null";
			int nSize = 255;        

			// For Win32, the file name must be fully qualified -
			// so concatenate the current directory with the data filename.
			string system_current_path = System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
			FontFamily language_font = new System.Windows.Media.FontFamily("Calibri"); //Default font family.
			string current_language = System.Globalization.CultureInfo.CurrentCulture.Name.ToLower();

			try {
				// Checks run top to bottom and the first substring match wins. For example,
				// "en-gb" becomes "en-US", "de-at" becomes "de" and "es-mx" becomes "es". An
				// unlisted culture such as "nl-nl" falls through to "en-US".
				if (current_language.Contains("en-")) {
					current_language = "en-US";
				} else if (current_language.Contains("es")) {
					current_language = "es";
				} else if (current_language.Contains("de")) {
					current_language = "de";
				} else if (current_language.Contains("it")) {
					current_language = "it";
				} else if (current_language.Contains("ja")) {
					current_language = "ja";
				} else if (current_language.Contains("ko")) {
					current_language = "ko";
				} else if (current_language.Contains("zh-cn")) {
					current_language = "zh-cn";
				} else if (current_language.Contains("zh-tw")) {
					current_language = "zh-tw";
				} else if (current_language.Contains("fr-fr")) {
					current_language = "fr-fr";
				} else if (current_language.Contains("fr-ca")) {
					current_language = "fr-ca";
				} else if (current_language.Contains("pt-br")) {
					current_language = "pt-br";
				} else if (current_language.Contains("pt-pt")) {
					current_language = "pt-pt";
				} else if (current_language.Contains("tr-tr")) {
					current_language = "tr-tr";
				} else if (current_language.Contains("th-th")) {
					current_language = "th-th";
				} else if (current_language.Contains("vi-vn")) {
					current_language = "vi-vn";
				} else if (current_language.Contains("pl-pl")) {
					current_language = "pl-pl";
				} else if (current_language.Contains("ru")) {
					current_language = "ru";
				} else {
					current_language = "en-US";
				}

				// The same StringBuilder is reused, and each call overwrites it before its text is
				// copied to the control.
				GetPrivateProfileString(current_language, "Text_CPUtag", sWarningInfo, strBuilder, nSize, system_current_path + "\\oclanguage.ini");
				Text_tag.Text = strBuilder.ToString();                

				GetPrivateProfileString(current_language, "BTN_OK", sWarningInfo, strBuilder, nSize, system_current_path + "\\oclanguage.ini");
				BTN_OK.Content = strBuilder.ToString();   
				
				GetPrivateProfileString(current_language, "BTN_Cancel", sWarningInfo, strBuilder, nSize, system_current_path + "\\oclanguage.ini"); 
				BTN_Cancel.Content = strBuilder.ToString();				
				
			}   
			catch {
				//might be error occurs, but ignored are ok
			}
			
		}
		#endregion
	
		#region - Close button click event handler -
		private void BTN_Cancel_Click(object sender, RoutedEventArgs e) {

			#region - original closing method by using CLOSE only -
			this.Close();
			#endregion

		}
		#endregion
		
		#region - OK button click event handler -
		private void BTN_OK_Click(object sender, RoutedEventArgs e) {
			#region - original closing method by using CLOSE only. -
			this.Close();
			#endregion
		}			
		#endregion

		#region - Windows power line changed (only addressing Windows 10) -
		private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e) {
			// SystemEvents raises this event on its own thread, so the check and the Close call
			// are marshalled onto the window's dispatcher.
			this.Dispatcher.BeginInvoke((System.Action)(() => {
				// Only a status change that leaves the machine on AC power counts; every other
				// power event is ignored.
				if ((e.Mode == PowerModes.StatusChange) && (SystemParameters.PowerLineStatus == PowerLineStatus.Online)) {

					if (this.BTN_OK.Visibility == System.Windows.Visibility.Hidden) {
						this.Close();
					}
					
				}
			}));
		}
		#endregion
	}
}
