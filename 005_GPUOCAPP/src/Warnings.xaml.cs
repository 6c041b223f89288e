/*
 * Dialog window whose label and two button captions come from oclanguage.ini beside the
 * executable, picked by the current culture. Both buttons only close the window. While open, it
 * listens for system power changes and closes itself once the machine is on AC power and the OK
 * button is hidden.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Win32;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.IO;
using System.Globalization;

namespace GPUOC_APP
{
    /// <summary>
    /// warnings.xaml 的交互逻辑
    /// </summary>
    public partial class Warnings : Window
    {
        /// <summary>
        /// The Unicode charset binds the wide-character version of the Win32 ini reader, and the
        /// text comes back through the StringBuilder.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        public static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retStr, int bufferSize, string filePath);

        public Warnings()
        {
            InitializeComponent();
            LoadMultiLang();

            // Power notifications drive the self-closing check in SystemEvents_PowerModeChanged.
            Microsoft.Win32.SystemEvents.PowerModeChanged += this.SystemEvents_PowerModeChanged;
            // The static event would keep a closed window alive, so the handler is taken off on close.
            this.Closed += (s, e) => Microsoft.Win32.SystemEvents.PowerModeChanged -= this.SystemEvents_PowerModeChanged;
        }

        private void LoadMultiLang()
        {
            StringBuilder temp = new StringBuilder(255);
            string def = "null";
            int num_size = 255;

            // This is the folder of the running executable, so the ini file is found beside the
            // program rather than in the working directory.
            string strPath = System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);

            FontFamily font_UI = new FontFamily("Calibri");

            // The name is lowercased so that the substring checks below match "zh-CN" and "zh-cn"
            // alike.
            string cultureName = System.Globalization.CultureInfo.CurrentCulture.Name.ToLower();
            // Any exception abandons the rest of the assignments: controls already set keep their
            // new text and the others keep their XAML content.
            try
            {
                // The substring checks run in order and the first hit wins, e.g. "de-ch" becomes
                // "de", while "fr-be" matches none and falls back to "en-US".
                if (cultureName.Contains("en-"))
                {
                    cultureName = "en-US";
                }
                else if (cultureName.Contains("es"))
                {
                    cultureName = "es";
                }
                else if (cultureName.Contains("de"))
                {
                    cultureName = "de";
                }
                else if (cultureName.Contains("it"))
                {
                    cultureName = "it";
                }
                else if (cultureName.Contains("ja"))
                {
                    cultureName = "ja";
                }
                else if (cultureName.Contains("ko"))
                {
                    cultureName = "ko";
                }
                else if (cultureName.Contains("zh-cn"))
                {
                    cultureName = "zh-cn";
                }
                else if (cultureName.Contains("zh-tw"))
                {
                    cultureName = "zh-tw";
                }
                else if (cultureName.Contains("fr-fr"))
                {
                    cultureName = "fr-fr";
                }
                else if (cultureName.Contains("fr-ca"))
                {
                    cultureName = "fr-ca";
                }
                else if (cultureName.Contains("pt-br"))
                {
                    cultureName = "pt-br";
                }
                else if (cultureName.Contains("pt-pt"))
                {
                    cultureName = "pt-pt";
                }
                else if (cultureName.Contains("tr-tr"))
                {
                    cultureName = "tr-tr";
                }
                else if (cultureName.Contains("th-th"))
                {
                    cultureName = "th-th";
                }
                else if (cultureName.Contains("vi-vn"))
                {
                    cultureName = "vi-vn";
                }
                else if (cultureName.Contains("pl-pl"))
                {
                    cultureName = "pl-pl";
                }
                else if (cultureName.Contains("ru"))
                {
                    cultureName = "ru";
                }
                else
                {
                    cultureName = "en-US";
                }

                // A missing section or key puts the default "null" into the buffer, so the control
                // shows that word. The buffer is reused and each call overwrites it; values longer
                // than the 255-character buffer are cut short.
                GetPrivateProfileString(cultureName, "Text_tag", def, temp, num_size, strPath + "\\oclanguage.ini");
                this.Text_tag.Text = temp.ToString();
                GetPrivateProfileString(cultureName, "BTN_OK", def, temp, num_size, strPath + "\\oclanguage.ini");
                this.BTN_OK.Content = temp.ToString();
                GetPrivateProfileString(cultureName, "BTN_Cancel", def, temp, num_size, strPath + "\\oclanguage.ini");
                this.BTN_Cancel.Content = temp.ToString();
            }
            catch { }
        }

        private void BTN_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BTN_OK_Click(object sender, RoutedEventArgs e)
        {
            // Like Cancel, OK only closes, so the dialog gives callers no distinct result.
            this.Close();
        }

        private void SystemEvents_PowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            // The event arrives on a system-events thread, and WPF controls can only be touched
            // from their own dispatcher thread, so the check is queued there.
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                // Suspend and resume notifications are ignored; only a power status change
                // triggers the check.
                if (e.Mode == Microsoft.Win32.PowerModes.StatusChange)
                {
                    // The window closes only on AC power with OK hidden. With OK visible the user
                    // must close it, and a change to battery does nothing.
                    if (System.Windows.SystemParameters.PowerLineStatus == System.Windows.PowerLineStatus.Online)
                        if (BTN_OK.Visibility == Visibility.Hidden)
                        {
                            this.Close();
                        }
                }
            }));
        }
    }
}
