using System.Collections.Generic;

namespace GameFeet
{
    /// <summary>
    /// One profile: its name, icon, which device page was open, the devices' enable flags, the key
    /// assignments and the keyboard colours.
    /// </summary>
    public class ProfileInfo
    {
        public string ProfileName = "";
        public bool IsSelected;
        public int ProfileIndex;
        public int CurrentDevice;
        public bool IsKbEnable;
        public bool IsMouseEnable;
        public string ProfileIconPath = "";
        public List<DataCenter.KeyInfo> profileData = new List<DataCenter.KeyInfo>();
        public DataCenter.KbColorStruct kbColorData = new DataCenter.KbColorStruct();
    }
}
