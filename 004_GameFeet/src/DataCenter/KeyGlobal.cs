namespace DataCenter
{
    public class KeyGlobal
    {
        public enum DeviceType { Keyboard, Mouse }

        /// <summary>
        /// ALL is the whole keyboard; the others are the parts that KbColorStruct keeps.
        /// </summary>
        public enum KbColorPart { ALL, LOGO, LEFT, MID, RIGHT, TP, LIGHTBAR }

        public enum MakeBreak { KEY_MAKE, KEY_BREAK }

        /// <summary>
        /// The profile file stores these as numbers. The capitalised names are the same actions
        /// under the names the main window uses.
        /// </summary>
        public enum KeyActionType
        {
            none,
            macro,
            executrion,
            textitem,
            Disable,
            Macro = macro,
            App = executrion,
            TextMacro = textitem,
        }
    }
}
