using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;

namespace DataCenter
{
    /// <summary>
    /// The LED keyboard, reached through the firmware service as QueKb reaches it: colours go to
    /// PowerBiosServerLog as "w_arg103^" 0xF&lt;part&gt;RRGGBB. The rest of its state is kept under
    /// HKCU\Software\hotkey\LEDKB, where HkeyTray and QueKb read it.
    /// </summary>
    public class Set2KbColor
    {
        const string LedKb = @"HKEY_CURRENT_USER\Software\hotkey\LEDKB\";

        public bool _SupportTp;
        public bool _SupportLightbar;
        public bool _SupportLogo;

        EventLog inlog = new EventLog();

        public Set2KbColor()
        {
            inlog.Source = "PowerBiosServerSource";
            inlog.Log = "PowerBiosServerLog";
        }

        void SetWmiInt64(long data)
        {
            inlog.WriteEntry("w_arg103^" + data.ToString());
            Thread.Sleep(100);
        }

        /// <summary>
        /// The firmware's part numbers, in QueKb's set-up order: the three keyboard zones, the
        /// touchpad, the light bar, the logo.
        /// </summary>
        static int PartCode(KeyGlobal.KbColorPart part)
        {
            switch (part)
            {
                case KeyGlobal.KbColorPart.LEFT: return 0;
                case KeyGlobal.KbColorPart.MID: return 1;
                case KeyGlobal.KbColorPart.RIGHT: return 2;
                case KeyGlobal.KbColorPart.TP: return 3;
                case KeyGlobal.KbColorPart.LIGHTBAR: return 4;
                default: return 5;
            }
        }

        /// <summary>
        /// Each part's on/off state, under the part names HkeyTray keeps.
        /// </summary>
        static string PartName(KeyGlobal.KbColorPart part)
        {
            switch (part)
            {
                case KeyGlobal.KbColorPart.ALL: return "LEDKB_Status";
                case KeyGlobal.KbColorPart.TP: return "touchpad";
                default: return part.ToString().ToLower();
            }
        }

        public void SetColor(int r, int g, int b, KeyGlobal.KbColorPart part)
        {
            SetWmiInt64(0xF0000000L | ((long)PartCode(part) << 24) | ((long)r << 16) | ((long)g << 8) | (long)b);
        }

        /// <summary>
        /// ALL colours the three keyboard zones; LOGO the logo.
        /// </summary>
        public void SetColorAll(int r, int g, int b, KeyGlobal.KbColorPart part)
        {
            if (part == KeyGlobal.KbColorPart.ALL)
            {
                SetColor(r, g, b, KeyGlobal.KbColorPart.LEFT);
                SetColor(r, g, b, KeyGlobal.KbColorPart.MID);
                SetColor(r, g, b, KeyGlobal.KbColorPart.RIGHT);
            }
            else
            {
                SetColor(r, g, b, part);
            }
        }

        public bool Get_LEDKB_Part_Status(KeyGlobal.KbColorPart part)
        {
            return Convert.ToString(Registry.GetValue(LedKb, PartName(part), "1")) == "1";
        }

        public void Notice_KbPartLedOn(KeyGlobal.KbColorPart part)
        {
            Registry.SetValue(LedKb, PartName(part), "1");
        }

        public void SetKbMode(int mode)
        {
            Registry.SetValue(LedKb, "KbMode", mode.ToString());
        }

        /// <summary>
        /// Ends a lighting effect, as QueKb does before it sets static colours.
        /// </summary>
        public void DisKbMode()
        {
            SetWmiInt64(0x10000000);
            Registry.SetValue(LedKb, "KbMode", "1");
        }

        public void SetKbBrightness(int level)
        {
            Registry.SetValue(LedKb, "LEDKB_Backlight", level.ToString());
        }

        public void SetLEDKBOn()
        {
            Notice_KbLedOn(true);
        }

        public void Notice_KbLedOn(bool bIsOn)
        {
            Registry.SetValue(LedKb, "LEDKB_Status", bIsOn ? "1" : "0");
        }

        public void StartAutoLightBar(bool bStart)
        {
            Registry.SetValue(LedKb, "AutoLightBar", bStart ? "1" : "0");
        }
    }
}
