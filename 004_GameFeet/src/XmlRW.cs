/*
 * Saves the application's list of profiles to an XML file and reads it back; each profile holds
 * key assignments and, on supported keyboards, lighting colours. Save2Xml builds a root element
 * with one Profile_ element per profile. Each profile gets a Set_ child for every assigned key,
 * and the step elements nested under it depend on the key's action type. LoadXml rebuilds the
 * whole list, and LoadActiveProfile returns only the first selected profile's keys. Both pass each
 * macro or text-key step to AddMacroKeyData, and LoadXml turns stored colour strings back into WPF
 * colours through MyColorTranslator. The readers expect the attribute names and enum spellings
 * that Save2Xml writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Windows.Media;
using DataCenter;
using System.Drawing;
using System.Diagnostics;
using DevicePage;
using System.Windows;
using Microsoft.Win32;

namespace GameFeet
{
    /// <summary>
    /// Has only static methods and keeps no state between calls, so save and load can be called in
    /// any order.
    /// </summary>
    public class XmlRW
    {
        /// <summary>
        /// Writes every profile in list order and overwrites filename. Profile element names use
        /// ProfileIndex, but the loaders don't look at these names: they treat every child of root
        /// as a profile and number profiles by position.
        /// </summary>
        public static void Save2Xml(List<ProfileInfo> _profileInfo, string filename)
        {
            XmlDocument myxml = new XmlDocument();

            System.Xml.XmlDeclaration xmldecl;
            // The declaration is appended before the root element because an XML declaration may
            // only come first in a document.
            xmldecl = myxml.CreateXmlDeclaration("1.0", "UTF-8", "yes");
            myxml.AppendChild(xmldecl);

            XmlElement xmlroot = myxml.CreateElement("root");
            myxml.AppendChild(xmlroot);
            string configPath = System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\oem.ini";
            // Read once before the loop; it decides whether a ColorKb element is written for each
            // profile.
            bool Support3LEDKB = UiStringTable.GetSupport3LedKB();
            foreach (ProfileInfo p in _profileInfo)
            {
                XmlElement profile = myxml.CreateElement("Profile_" + p.ProfileIndex.ToString());
                profile.SetAttribute("Name", p.ProfileName);
                profile.SetAttribute("IsSelected", Convert.ToInt32(p.IsSelected).ToString());
                // SetAttribute overwrites, so if several profiles are selected, Active on the root
                // holds the last one's index. The readers here use each profile's IsSelected
                // instead.
                if (p.IsSelected == true)
                {
                    xmlroot.SetAttribute("Active", p.ProfileIndex.ToString());
                }
                profile.SetAttribute("CurrentDevice", Convert.ToString(p.CurrentDevice));
                profile.SetAttribute("IsKbEnable", Convert.ToInt32(p.IsKbEnable).ToString());
                profile.SetAttribute("IsMouseEnable", Convert.ToInt32(p.IsMouseEnable).ToString());
                profile.SetAttribute("Icon", p.ProfileIconPath);
                xmlroot.AppendChild(profile);
                // iKeyInfo numbers keys by their position in profileData, including keys that are
                // skipped, so names can have gaps. With keys whose actions are macro, none, macro,
                // the elements are Set_1 and Set_3. Readers match only on the Set_ prefix.
                int iKeyInfo = 0;
                int iMacroInfo = 0;
                foreach (KeyInfo key in p.profileData)
                {
                    iKeyInfo += 1;
                    // Keys with no action are not written at all, so after a save and load,
                    // profileData holds only assigned keys.
                    if (key.ActionType != KeyGlobal.KeyActionType.none)
                    {

                        XmlElement data = myxml.CreateElement("Set_" + iKeyInfo.ToString());
                        // Device and action are stored as the enums' integer values, which the
                        // readers cast back; other numbers are stored as their ToString text.
                        data.SetAttribute("Device", Convert.ToString((int)key.Device));
                        data.SetAttribute("KeyCode", key.KeyCode.ToString());
                        data.SetAttribute("UiName", key.KeyName);
                        data.SetAttribute("KeyDisplay", key.KeyDisplay);
                        data.SetAttribute("Action", Convert.ToString((int)key.ActionType));
                        data.SetAttribute("IsKeypressDelay", Convert.ToInt32(key.IsKeypressDelay).ToString());
                        data.SetAttribute("Tip", key.Tip);

                        profile.AppendChild(data);

                        // Other action types get no child elements, only the Set_ attributes.
                        switch (key.ActionType)
                        {
                            case KeyGlobal.KeyActionType.macro:
                                // Macro steps are written in list order as Index_0, Index_1 and so
                                // on. Readers take children in document order, which keeps the
                                // sequence.
                                iMacroInfo = 0;
                                foreach (MacrokeyContent macrokey in key.MacroKey)
                                {
                                    XmlElement macroelement = myxml.CreateElement("Index_" + iMacroInfo.ToString());
                                    macroelement.SetAttribute("KeyCode", macrokey.KeyCode.ToString());
                                    // KeysGroup is written only for macro steps, and
                                    // AddMacroKeyData reads it only when the action is macro.
                                    macroelement.SetAttribute("KeysGroup", macrokey.KeysGroup.ToString());
                                    macroelement.SetAttribute("KeyMakeBreak", macrokey.KeyMakeBreak.ToString());
                                    macroelement.SetAttribute("KeyDelay", macrokey.KeyDelay.ToString());
                                    macroelement.SetAttribute("KeyDisplay", macrokey.KeyDisplay);
                                    iMacroInfo += 1;
                                    data.AppendChild(macroelement);
                                }
                                break;
                            case KeyGlobal.KeyActionType.executrion:
                                iMacroInfo = 0;
                                // An execution key always gets exactly one child, Index_0, holding
                                // the program path and the event id.
                                XmlElement AppEle = myxml.CreateElement("Index_" + iMacroInfo.ToString());
                                AppEle.SetAttribute("AppPath", key.AppPath);
                                AppEle.SetAttribute("AppEventId", key.AppEventId.ToString());
                                data.AppendChild(AppEle);
                                break;
                            case KeyGlobal.KeyActionType.textitem:
                                iMacroInfo = 0;
                                // An empty start-key list is filled with a make step and a break
                                // step whose codes and delays are zero. These steps are added to
                                // the key object itself, so the caller's profile data also keeps
                                // them after the save.
                                if (key.StartKey.Count == 0)
                                {
                                    MacrokeyContent makeKey = new MacrokeyContent();
                                    makeKey.KeyCode = 0;
                                    makeKey.KeyDelay = 0;
                                    makeKey.KeyDisplay = "";
                                    makeKey.KeyMakeBreak = KeyGlobal.MakeBreak.KEY_MAKE;
                                    makeKey.KeysGroup = 0;
                                    key.StartKey.Add(makeKey);

                                    MacrokeyContent breakKey = new MacrokeyContent();
                                    breakKey.KeyCode = 0;
                                    breakKey.KeyDelay = 0;
                                    breakKey.KeyDisplay = "";
                                    breakKey.KeyMakeBreak = KeyGlobal.MakeBreak.KEY_BREAK;
                                    breakKey.KeysGroup = 0;
                                    key.StartKey.Add(breakKey);
                                }

                                foreach (MacrokeyContent macrokey in key.StartKey)
                                {
                                    // Each step becomes its own StartKey element without
                                    // KeysGroup, which is why reading KeysGroup is limited to
                                    // macros.
                                    XmlElement macroelement = myxml.CreateElement("StartKey");
                                    macroelement.SetAttribute("KeyCode", macrokey.KeyCode.ToString());
                                    macroelement.SetAttribute("KeyMakeBreak", macrokey.KeyMakeBreak.ToString());
                                    macroelement.SetAttribute("KeyDelay", macrokey.KeyDelay.ToString());
                                    macroelement.SetAttribute("KeyDisplay", macrokey.KeyDisplay);
                                    data.AppendChild(macroelement);
                                    iMacroInfo += 1;
                                }
                                // The text is stored between the start and send steps as a single
                                // Text element with one attribute.
                                XmlElement textElement = myxml.CreateElement("Text");
                                textElement.SetAttribute("TextContent", key.TextContent);
                                data.AppendChild(textElement);
                                iMacroInfo = 0;
                                // The send-key list gets the same two zero placeholder steps when
                                // empty, with the same lasting effect on the caller's data.
                                if (key.SendKey.Count == 0)
                                {
                                    MacrokeyContent makeKey = new MacrokeyContent();
                                    makeKey.KeyCode = 0;
                                    makeKey.KeyDelay = 0;
                                    makeKey.KeyDisplay = "";
                                    makeKey.KeyMakeBreak = KeyGlobal.MakeBreak.KEY_MAKE;
                                    makeKey.KeysGroup = 0;
                                    key.SendKey.Add(makeKey);

                                    MacrokeyContent breakKey = new MacrokeyContent();
                                    breakKey.KeyCode = 0;
                                    breakKey.KeyDelay = 0;
                                    breakKey.KeyDisplay = "";
                                    breakKey.KeyMakeBreak = KeyGlobal.MakeBreak.KEY_BREAK;
                                    breakKey.KeysGroup = 0;
                                    key.SendKey.Add(breakKey);
                                }
                                foreach (MacrokeyContent macrokey in key.SendKey)
                                {
                                    XmlElement macroelement = myxml.CreateElement("SendKey");
                                    macroelement.SetAttribute("KeyCode", macrokey.KeyCode.ToString());
                                    macroelement.SetAttribute("KeyMakeBreak", macrokey.KeyMakeBreak.ToString());
                                    macroelement.SetAttribute("KeyDelay", macrokey.KeyDelay.ToString());
                                    macroelement.SetAttribute("KeyDisplay", macrokey.KeyDisplay);
                                    data.AppendChild(macroelement);
                                    iMacroInfo += 1;
                                }
                                break;
                        }
                    }
                }

                // Colour data is written only when the keyboard support check is true, whereas
                // LoadXml reads a ColorKb element whenever one is present.
                if (Support3LEDKB == true)
                {
                    XmlElement kbcolor = myxml.CreateElement("ColorKb");
                    kbcolor.SetAttribute("ActiveGroup", Convert.ToString(p.kbColorData.ActiveGroup));
                    kbcolor.SetAttribute("Brightness", Convert.ToString(p.kbColorData.Brightness));
                    kbcolor.SetAttribute("Mode", Convert.ToString(p.kbColorData.Mode));
                    profile.AppendChild(kbcolor);

                    // The length of Group_Left sets how many groups are written. Every other group
                    // list is indexed with the same j, so each must hold at least that many
                    // entries; otherwise the indexer throws and no file is written.
                    for (int j = 0; j < p.kbColorData.Group_Left.Count; j++)
                    {
                        
                        // Elements are named Group0, Group1 and so on, but LoadXml reads them in
                        // document order, not by name.
                        XmlElement kcolor = myxml.CreateElement("Group" + j.ToString());
                        // Colours are written as their ToString text, which MyColorTranslator
                        // parses back on load.
                        kcolor.SetAttribute("Group_Left", p.kbColorData.Group_Left[j].ToString());
                        kcolor.SetAttribute("Group_Mid", p.kbColorData.Group_Mid[j].ToString());
                        kcolor.SetAttribute("Group_Right", p.kbColorData.Group_Right[j].ToString());
                        kcolor.SetAttribute("Group_Tp", p.kbColorData.Group_Tp[j].ToString());
                        kcolor.SetAttribute("Group_LightBar", p.kbColorData.Group_LightBar[j].ToString());
                        kcolor.SetAttribute("Group_KbAll", p.kbColorData.Group_KbAll[j].ToString());
                        // The auto light bar flag is stored as 1 or 0; on load, a missing
                        // attribute counts as 0.
                        if (p.kbColorData.Group_AutoLightBar[j])
                        {
                            kcolor.SetAttribute("Group_AutoLB", "1");
                        }
                        else
                        {
                            kcolor.SetAttribute("Group_AutoLB", "0");
                        }
                        kcolor.SetAttribute("Group_Logo", p.kbColorData.Group_Logo[j].ToString());
                        kbcolor.AppendChild(kcolor);

                        
                    }
                }
            }
            
            // The file is written only here, after the whole document is built, so an exception
            // earlier leaves any existing file unchanged.
            myxml.Save(filename);
        }
        /// <summary>
        /// Returns true when the file loads and false on any exception reaching the outer handler.
        /// _profileInfo is assigned before the try and filled as profiles are read, so after a
        /// failure it still holds the profiles completed before the error. LoadBrightness chooses
        /// between the brightness stored in the file and the current user's registry setting.
        /// </summary>
        public static bool LoadXml(string filename, bool LoadBrightness, out List<ProfileInfo> _profileInfo)
        {
            _profileInfo = new List<ProfileInfo>();
            try
            {
                XmlDocument myxml = new XmlDocument();
                // With no resolver, references to external resources such as DTDs are not fetched
                // during loading.
                myxml.XmlResolver = null;
                myxml.Load(filename);
                // Selects the top element only when it is named root. Any other root name gives an
                // empty list, an empty result and a return value of true.
                XmlNodeList xnl = myxml.SelectNodes("root");
                string configPath = System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\oem.ini";
                bool Support3LEDKB = UiStringTable.GetSupport3LedKB();
                int xnlCount = xnl.Count;

                for (int i = 0; i < xnlCount; i++)
                {
                    // Every child of root is treated as a profile, whatever its name. A missing
                    // profile attribute makes Attributes[...] return null, and the resulting
                    // exception ends the whole load with false.
                    foreach (XmlNode xn1 in xnl.Item(i).ChildNodes)
                    {
                        ProfileInfo p = new ProfileInfo();
                        p.ProfileName = xn1.Attributes["Name"].Value;
                        // Any nonzero number reads as true, so "2" counts as selected; Save2Xml
                        // writes only 0 or 1.
                        p.IsSelected = Convert.ToBoolean(Convert.ToInt32(xn1.Attributes["IsSelected"].Value));
                        p.CurrentDevice = Convert.ToInt32(xn1.Attributes["CurrentDevice"].Value);
                        p.IsKbEnable = Convert.ToBoolean(Convert.ToInt32(xn1.Attributes["IsKbEnable"].Value));
                        p.IsMouseEnable = Convert.ToBoolean(Convert.ToInt32(xn1.Attributes["IsMouseEnable"].Value));
                        p.ProfileIconPath = xn1.Attributes["Icon"].Value;
                        // ProfileIndex is set from the profile's position in the file, not from
                        // the element name, so indexes come out as 0, 1, 2 in file order.
                        p.ProfileIndex = _profileInfo.Count;
                        foreach (XmlNode xn2 in xn1.ChildNodes)
                        {
                            if (xn2.Name.Contains("Set_"))
                            {
                                // A key that fails to parse, for example because an attribute is
                                // missing or a code isn't numeric, is dropped on its own, and the
                                // rest of the profile still loads.
                                try
                                {
                                    KeyInfo key = new KeyInfo();
                                    // The casts accept any integer, including ones with no named
                                    // enum member.
                                    key.Device = (KeyGlobal.DeviceType)Convert.ToInt32(xn2.Attributes["Device"].Value);
                                    key.ActionType = (KeyGlobal.KeyActionType)Convert.ToInt32(xn2.Attributes["Action"].Value);
                                    key.KeyCode = Convert.ToInt32(xn2.Attributes["KeyCode"].Value);
                                    key.KeyDisplay = xn2.Attributes["KeyDisplay"].Value;
                                    key.KeyName = xn2.Attributes["UiName"].Value;
                                    key.Tip = xn2.Attributes["Tip"].Value;
                                    key.IsKeypressDelay = Convert.ToBoolean(Convert.ToInt32(xn2.Attributes["IsKeypressDelay"].Value));
                                    foreach (XmlNode xn3 in xn2.ChildNodes)
                                    {
                                        // The switch runs once per child element. Each macro child
                                        // adds one step, and for execution keys the values of the
                                        // last child win.
                                        switch (key.ActionType)
                                        {
                                            case KeyGlobal.KeyActionType.macro:
                                                key.MacroKey = AddMacroKeyData(xn3, key.MacroKey, KeyGlobal.KeyActionType.macro);
                                                break;
                                            case KeyGlobal.KeyActionType.executrion:
                                                key.AppPath = xn3.Attributes["AppPath"].Value;
                                                key.AppEventId = Convert.ToInt32(xn3.Attributes["AppEventId"].Value);
                                                break;
                                            // Each StartKey or SendKey element carries one step
                                            // that is appended to the list, so the make and break
                                            // pair written by Save2Xml comes back as two entries.
                                            // Neither step name contains "Text", so the three
                                            // checks don't overlap.
                                            case KeyGlobal.KeyActionType.textitem:
                                                if (xn3.Name.Contains("StartKey"))
                                                {
                                                    key.StartKey = AddMacroKeyData(xn3, key.StartKey, KeyGlobal.KeyActionType.textitem);
                                                }
                                                if (xn3.Name.Contains("Text"))
                                                {
                                                    key.TextContent = xn3.Attributes["TextContent"].Value;
                                                }
                                                if (xn3.Name.Contains("SendKey"))
                                                {
                                                    key.SendKey = AddMacroKeyData(xn3, key.SendKey, KeyGlobal.KeyActionType.textitem);
                                                }
                                                break;
                                        }
                                    }
                                    p.profileData.Add(key);
                                }
                                catch
                                {
                                    //do nothing.
                                }
                            }

                            // Checked separately from Set_; the lighting is read here even when
                            // the keyboard support flag is false.
                            if ((xn2.Name.Contains("ColorKb")) == true )
                            {
                                {
                                    // Any failure in the colour data, such as a bad colour string
                                    // or a non-numeric registry value, leaves p.kbColorData
                                    // unchanged. Keys already read are kept.
                                    try
                                    {
                                        int groupindex = 0;
                                        string group = "";
                                        KbColorStruct kbcolordata = new KbColorStruct();
                                        kbcolordata.ActiveGroup = Convert.ToInt32(xn2.Attributes["ActiveGroup"].Value);
                                        if (LoadBrightness)
                                        {
                                            kbcolordata.Brightness = Convert.ToInt32(xn2.Attributes["Brightness"].Value);
                                        }
                                        else
                                        {
                                            string str = "";
                                            // Registry.GetValue returns null when the key is
                                            // missing and the supplied "3" when only the value is
                                            // missing; both cases fall back to brightness 3.
                                            str = (Registry.GetValue("HKEY_CURRENT_USER\\Software\\hotkey\\LEDKB", "LEDKB_Backlight", "3") ?? "3").ToString();
                                            kbcolordata.Brightness = Convert.ToInt32(str);
                                        }
                                        kbcolordata.Mode = Convert.ToInt32(xn2.Attributes["Mode"].Value);

                                        // Each group element adds one entry to every list, so all
                                        // lists keep the same length and index j refers to the
                                        // same group in each.
                                        foreach (XmlNode xn4 in xn2.ChildNodes)
                                        {
                                            group = xn4.Attributes["Group_Left"].Value;
                                            kbcolordata.Group_Left.Add(MyColorTranslator(group));
                                            group = xn4.Attributes["Group_Mid"].Value;
                                            kbcolordata.Group_Mid.Add(MyColorTranslator(group));
                                            group = xn4.Attributes["Group_Right"].Value;
                                            kbcolordata.Group_Right.Add(MyColorTranslator(group));
                                            group = xn4.Attributes["Group_Tp"].Value;
                                            kbcolordata.Group_Tp.Add(MyColorTranslator(group));
                                            group = xn4.Attributes["Group_Logo"].Value;
                                            kbcolordata.Group_Logo.Add(MyColorTranslator(group));
                                            group = xn4.Attributes["Group_LightBar"].Value;
                                            kbcolordata.Group_LightBar.Add(MyColorTranslator(group));
                                            group = xn4.Attributes["Group_KbAll"].Value;
                                            kbcolordata.Group_KbAll.Add(MyColorTranslator(group));
                                            // Files without Group_AutoLB make the lookup return
                                            // null and throw. The catch records false, so the flag
                                            // list stays the same length as the colour lists.
                                            try
                                            {
                                                group = xn4.Attributes["Group_AutoLB"].Value;
                                                if (group == "1")
                                                {
                                                    kbcolordata.Group_AutoLightBar.Add(true);
                                                }
                                                else
                                                {
                                                    kbcolordata.Group_AutoLightBar.Add(false);
                                                }
                                            }
                                            catch
                                            {
                                                kbcolordata.Group_AutoLightBar.Add(false);
                                            }
                                            groupindex++;
                                           
                                        }
                                        // The profile's colour data is replaced only after every
                                        // group has parsed.
                                        p.kbColorData = kbcolordata;
                                    }
                                    catch
                                    {
                                        //do nothing.
                                    }
                                }
                            }
                        }

                        
                        // The profile is added even when some of its keys or its colour data were
                        // skipped.
                        _profileInfo.Add(p);
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Parses an HTML-style colour and keeps only red, green and blue, so alpha is always 255.
        /// For example, "#102030" gives R=16, G=32, B=48. Text that can't be parsed throws to the
        /// caller.
        /// </summary>
        private static System.Windows.Media.Color MyColorTranslator(string strColor)
        {
            System.Drawing.Color color = System.Drawing.ColorTranslator.FromHtml(strColor);
            System.Windows.Media.Color UIColor = System.Windows.Media.Color.FromRgb(color.R, color.G, color.B);
            return UIColor;   
        }
        /// <summary>
        /// Returns the first profile whose IsSelected is nonzero, with its keys read the same way
        /// as in LoadXml, or an empty ProfileInfo if no profile is selected. Colour data is not
        /// read. With no exception handling, a missing file, malformed XML or missing attribute
        /// reaches the caller.
        /// </summary>
        public static ProfileInfo LoadActiveProfile(string filename)
        {
            ProfileInfo profile = new ProfileInfo();
            XmlDocument myxml = new XmlDocument();
            myxml.XmlResolver = null;
            myxml.Load(filename);
            XmlNodeList xnl = myxml.SelectNodes("root");
            int xnlCount = xnl.Count;
            // index counts the profiles before the selected one, giving the same position-based
            // ProfileIndex that LoadXml assigns; if the third profile is selected, index is 2.
            int index = 0;

            for (int i = 0; i < xnlCount; i++)
            {
                foreach (XmlNode xn1 in xnl.Item(i).ChildNodes)
                {
                    // Only IsSelected is read from profiles before the selected one; their other
                    // attributes and keys are never examined.
                    bool IsSelected = Convert.ToBoolean(Convert.ToInt32(xn1.Attributes["IsSelected"].Value));
                    if (IsSelected)
                    {
                        profile.ProfileName = xn1.Attributes["Name"].Value;
                        profile.IsSelected = IsSelected;
                        profile.ProfileIconPath = xn1.Attributes["Icon"].Value;
                        profile.ProfileIndex = index;
                        profile.CurrentDevice = Convert.ToInt32(xn1.Attributes["CurrentDevice"].Value);
                        profile.IsKbEnable = Convert.ToBoolean(Convert.ToInt32(xn1.Attributes["IsKbEnable"].Value));
                        profile.IsMouseEnable = Convert.ToBoolean(Convert.ToInt32(xn1.Attributes["IsMouseEnable"].Value));
                        foreach (XmlNode xn2 in xn1.ChildNodes)
                        {
                            // Children that are not keys, such as ColorKb, are skipped.
                            if (!xn2.Name.Contains("Set_"))
                            {
                                continue;
                            }
                            KeyInfo key = new KeyInfo();
                            key.Device = (KeyGlobal.DeviceType)Convert.ToInt32(xn2.Attributes["Device"].Value);
                            key.ActionType = (KeyGlobal.KeyActionType)Convert.ToInt32(xn2.Attributes["Action"].Value);
                            key.IsKeypressDelay = Convert.ToBoolean(Convert.ToInt32(xn2.Attributes["IsKeypressDelay"].Value));
                            key.KeyCode = Convert.ToInt32(xn2.Attributes["KeyCode"].Value);
                            key.KeyDisplay = xn2.Attributes["KeyDisplay"].Value;
                            key.KeyName = xn2.Attributes["UiName"].Value;
                            key.Tip = xn2.Attributes["Tip"].Value;
                            foreach (XmlNode xn3 in xn2.ChildNodes)
                            {
                                switch (key.ActionType)
                                {
                                    case KeyGlobal.KeyActionType.macro:
                                        key.MacroKey = AddMacroKeyData(xn3, key.MacroKey, KeyGlobal.KeyActionType.macro);
                                        break;
                                    case KeyGlobal.KeyActionType.executrion:
                                        key.AppPath = xn3.Attributes["AppPath"].Value;
                                        key.AppEventId = Convert.ToInt32(xn3.Attributes["AppEventId"].Value);
                                        break;
                                    case KeyGlobal.KeyActionType.textitem:
                                        // Each child's step is added to the key's own list, so a
                                        // make and break pair keeps both steps.
                                        List<MacrokeyContent> tList = new List<MacrokeyContent>();
                                        if (xn3.Name.Contains("Start"))
                                        {
                                            tList.Clear();
                                            tList = AddMacroKeyData(xn3, key.StartKey, KeyGlobal.KeyActionType.textitem);
                                            key.StartKey = tList;
                                        }
                                        if (xn3.Name.Contains("Text"))
                                        {
                                            key.TextContent = xn3.Attributes["TextContent"].Value;
                                        }
                                        if (xn3.Name.Contains("SendKey"))
                                        {
                                            tList.Clear();
                                            tList = AddMacroKeyData(xn3, key.SendKey, KeyGlobal.KeyActionType.textitem);
                                            key.SendKey = tList;
                                        }
                                        break;
                                }
                            }
                            profile.profileData.Add(key);
                        }
                        // Returns at the first selected profile, so any later selected ones are
                        // ignored.
                        return profile;
                    }
                    index++;
                }
                
            }
            return profile;
        }

        /// <summary>
        /// Builds one step from a single element, appends it to MacroKey and returns that same
        /// list, so callers can assign it back. A missing KeyCode, KeyMakeBreak, KeyDelay or
        /// KeyDisplay attribute throws, and so does a missing KeysGroup when action is macro.
        /// </summary>
        private static List<MacrokeyContent> AddMacroKeyData(XmlNode data, List<MacrokeyContent> MacroKey, KeyGlobal.KeyActionType action)
        {
            MacrokeyContent macrokey = new MacrokeyContent();
            macrokey.KeyCode = Convert.ToInt32(data.Attributes["KeyCode"].Value);
            // Only "KEY_MAKE" and "KEY_BREAK", the names Save2Xml writes, are recognised. Any other
            // text leaves KeyMakeBreak at its default value.
            if (data.Attributes["KeyMakeBreak"].Value == "KEY_MAKE")
            {
                macrokey.KeyMakeBreak = KeyGlobal.MakeBreak.KEY_MAKE;
            }
            else if (data.Attributes["KeyMakeBreak"].Value == "KEY_BREAK")
            {
                macrokey.KeyMakeBreak = KeyGlobal.MakeBreak.KEY_BREAK;
            }
            macrokey.KeyDelay = Convert.ToInt32(data.Attributes["KeyDelay"].Value);
            macrokey.KeyDisplay = data.Attributes["KeyDisplay"].Value;
            // Only macro step elements carry KeysGroup. StartKey and SendKey elements don't, so
            // reading it for text keys would throw.
            if (action == KeyGlobal.KeyActionType.macro)
            {
                macrokey.KeysGroup = Convert.ToInt32(data.Attributes["KeysGroup"].Value);
            }
            MacroKey.Add(macrokey);
            return MacroKey;
        }
    }
}
