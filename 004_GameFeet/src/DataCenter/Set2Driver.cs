using System.Linq;
using Microsoft.Win32;

namespace DataCenter
{
    /// <summary>
    /// The key filter driver. Its interface is not in the repo, so what it is handed is kept under
    /// HKCU\Software\ComboKey: KbEnable and MouseEnable ("1" or "0"), which the main window and
    /// HkeyTray read back, and one value per assigned key under the Keyboard or Mouse subkey,
    /// named by its key code.
    /// </summary>
    public class Set2Driver
    {
        const string ComboKey = @"HKEY_CURRENT_USER\Software\ComboKey\";

        public bool IsHidMouseExist;

        public void SetKbCleanFilter() { Clean(KeyGlobal.DeviceType.Keyboard); }
        public void SetMouseCleanFilter() { Clean(KeyGlobal.DeviceType.Mouse); }
        public void SetKbDisableFilter() { Registry.SetValue(ComboKey, "KbEnable", "0"); }
        public void SetMouseDisableFilter() { Registry.SetValue(ComboKey, "MouseEnable", "0"); }
        public void SetKbEnableFilter() { Registry.SetValue(ComboKey, "KbEnable", "1"); }
        public void SetMouseEnableFilter() { Registry.SetValue(ComboKey, "MouseEnable", "1"); }

        /// <summary>
        /// Kept as "Macro" and its steps, each the key code with + for down or - for up, and
        /// the delay before it in ms after an @.
        /// </summary>
        public void SetMacroKey(KeyInfo info)
        {
            Assign(info, "Macro " + string.Join(" ", info.MacroKey.Select(k => k.KeyCode + (k.KeyMakeBreak == KeyGlobal.MakeBreak.KEY_MAKE ? "+" : "-") + "@" + k.KeyDelay)));
        }

        public void SetLaunchApp(KeyInfo info) { Assign(info, "App " + info.AppEventId + " " + info.AppPath); }
        public void SetTextMacro(KeyInfo info) { Assign(info, "Text " + info.TextContent); }
        public void SetKeyDisable(KeyInfo info) { Assign(info, "Disable"); }

        void Assign(KeyInfo info, string action)
        {
            Registry.SetValue(ComboKey + info.Device, info.KeyCode.ToString(), action);
        }

        void Clean(KeyGlobal.DeviceType device)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\ComboKey"))
            {
                key.DeleteSubKeyTree(device.ToString(), false);
            }
        }
    }
}
