/*
 * Keeps everything as registry strings with no caching, so a value another program writes is seen
 * on the next read. The fan properties depend on CurrentMode through ModeKey: once CurrentMode is
 * set, the same FanSpeed property reads and writes a different subkey. A missing value reads as
 * "0".
 */
using System;
using Microsoft.Win32;

namespace HkeyTray
{
    /// <summary>
    /// The current mode and the settings kept with it. Each property reads the registry on every
    /// access: the fan values under hotkey\&lt;CurrentMode&gt;\ (where WMIEvent keeps them), the LED
    /// keyboard under hotkey\LEDKB\, the rest under hotkey\.
    /// </summary>
    class ModeBox
    {
        /// <summary>
        /// The member names are stored as text, so renaming a member makes values already saved
        /// under the old name unreadable.
        /// </summary>
        public enum ModeType { quiet, def_quiet, pwrsaving, def_pwrsaving, performance, def_performance, entertainment }

        const string Hotkey = @"HKEY_CURRENT_USER\Software\hotkey\";
        const string LedKb = @"HKEY_CURRENT_USER\Software\hotkey\LEDKB\";

        /// <summary>
        /// CurrentMode is read from the registry on every use; with mode performance this yields
        /// HKEY_CURRENT_USER\Software\hotkey\performance\.
        /// </summary>
        string ModeKey
        {
            get { return Hotkey + CurrentMode.ToString() + @"\"; }
        }

        /// <summary>
        /// Kept as the mode's name in hotkey\CurrentMode; a missing value is quiet.
        /// </summary>
        public ModeType CurrentMode
        {
            // Enum.Parse is case-sensitive here and throws when the stored text is not a member
            // name.
            get { return (ModeType)Enum.Parse(typeof(ModeType), Registry.GetValue(Hotkey, "CurrentMode", "quiet").ToString()); }
            // ToString writes the member's name, the form that the getter parses back.
            set { Registry.SetValue(Hotkey, "CurrentMode", value.ToString()); }
        }
        public string FanSpeed
        {
            // MyDevice.SwitchModeByHotkey treats "3" as a custom curve built from FanFullSpeed,
            // FanStop and FanStart; it passes any other value as a number to SetFullFanSpeed.
            get { return Registry.GetValue(ModeKey, "FanSpeed", "0").ToString(); }
            set { Registry.SetValue(ModeKey, "FanSpeed", value); }
        }
        public string FanFullSpeed
        {
            get { return Registry.GetValue(ModeKey, "FanFullSpeed", "0").ToString(); }
            set { Registry.SetValue(ModeKey, "FanFullSpeed", value); }
        }
        public string FanStop
        {
            get { return Registry.GetValue(ModeKey, "FanStop", "0").ToString(); }
            set { Registry.SetValue(ModeKey, "FanStop", value); }
        }
        public string FanStart
        {
            get { return Registry.GetValue(ModeKey, "FanStart", "0").ToString(); }
            set { Registry.SetValue(ModeKey, "FanStart", value); }
        }
        /// <summary>
        /// This value sits directly under hotkey\, so unlike FanSpeed it is one value shared by all
        /// modes.
        /// </summary>
        public string FanSpeed_Backup
        {
            get { return Registry.GetValue(Hotkey, "FanSpeed_Backup", "0").ToString(); }
            set { Registry.SetValue(Hotkey, "FanSpeed_Backup", value); }
        }
        public string LEDKB_Status
        {
            get { return Registry.GetValue(LedKb, "LEDKB_Status", "0").ToString(); }
            set { Registry.SetValue(LedKb, "LEDKB_Status", value); }
        }
        /// <summary>
        /// MyDevice parses this with Convert.ToInt32 and keeps it between 0 and 3, so it must stay
        /// numeric text.
        /// </summary>
        public string LEDKB_Backlight
        {
            get { return Registry.GetValue(LedKb, "LEDKB_Backlight", "0").ToString(); }
            set { Registry.SetValue(LedKb, "LEDKB_Backlight", value); }
        }
        public string Customer
        {
            get { return Registry.GetValue(Hotkey, "Customer", "0").ToString(); }
            set { Registry.SetValue(Hotkey, "Customer", value); }
        }
        public string Tenkey_Status
        {
            get { return Registry.GetValue(Hotkey, "Tenkey_Status", "0").ToString(); }
            set { Registry.SetValue(Hotkey, "Tenkey_Status", value); }
        }
        public int LogoLedStatus
        {
            // The value is stored as text but exposed as an int; text that is not a number makes
            // Convert.ToInt32 throw.
            get { return Convert.ToInt32(Registry.GetValue(Hotkey, "LogoLedStatus", "0").ToString()); }
            set { Registry.SetValue(Hotkey, "LogoLedStatus", value.ToString()); }
        }
    }
}
