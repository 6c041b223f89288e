using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace DataCenter
{
    /// <summary>
    /// The model's keyboard capabilities, as QueKb stores them under HKCU\Software\hotkey, and the
    /// localised strings of combokeys.ini.
    /// </summary>
    public static class UiStringTable
    {
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retStr, int bufferSize, string filePath);

        static bool Supports(string name)
        {
            return Convert.ToString(Registry.GetValue(@"HKEY_CURRENT_USER\Software\hotkey\", name, "0")) == "1";
        }

        public static bool GetSupport3LedKB() { return Supports("Support3LedKB"); }
        public static bool GetSupportTpColor() { return Supports("SupportTpColor"); }
        public static bool GetSupportLightbar() { return Supports("SupportLightbar"); }
        public static bool GetSupportLogoColor() { return Supports("SupportLogoColor"); }

        public static string GetLanguage()
        {
            return CultureInfo.CurrentCulture.Name;
        }

        /// <summary>
        /// The key from the culture's section of the ini file, "null" when it is missing. The
        /// section is chosen as 001's Warnings_Restart chooses it: the first name the culture
        /// contains, "en" for English and for cultures not listed.
        /// </summary>
        public static string UpdateLbl(string iniPath, string key)
        {
            string culture = GetLanguage().ToLower();
            string[] sections = { "es", "de", "it", "ja", "ko", "zh-cn", "zh-tw", "fr-fr", "fr-ca", "pt-br", "pt-pt", "tr-tr", "th-th", "vi-vn", "pl-pl", "ru" };
            string section = culture.Contains("en-") ? "en" : sections.FirstOrDefault(s => culture.Contains(s)) ?? "en";
            StringBuilder value = new StringBuilder(255);
            GetPrivateProfileString(section, key, "null", value, 255, iniPath);
            return value.ToString();
        }
    }
}
