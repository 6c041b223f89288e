using System.Collections.Generic;

namespace DataCenter
{
    /// <summary>
    /// One key or mouse button and what it is assigned to do.
    /// </summary>
    public class KeyInfo
    {
        public KeyGlobal.DeviceType Device;
        public KeyGlobal.KeyActionType ActionType;
        public int KeyCode;
        public string KeyName = "";
        public string KeyDisplay = "";
        public bool IsKeypressDelay;
        public string Tip = "";
        public List<MacrokeyContent> MacroKey = new List<MacrokeyContent>();
        public List<MacrokeyContent> StartKey = new List<MacrokeyContent>();
        public List<MacrokeyContent> SendKey = new List<MacrokeyContent>();
        public string AppPath = "";
        public int AppEventId;
        public string TextContent = "";

        public override string ToString()
        {
            return KeyDisplay + "  " + ActionType;
        }
    }

    /// <summary>
    /// One step of a macro: a key going down (make) or up (break), after a delay in ms.
    /// </summary>
    public class MacrokeyContent
    {
        public int KeyCode;
        public int KeysGroup;
        public KeyGlobal.MakeBreak KeyMakeBreak;
        public int KeyDelay;
        public string KeyDisplay = "";
    }
}
