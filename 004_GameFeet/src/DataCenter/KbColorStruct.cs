/*
 * Plain data for one profile's keyboard lighting, filled and read by KbColorPicker. Every colour
 * list and Group_AutoLightBar is indexed by colour group. The constructor leaves them empty, so
 * KbColorPicker.LoadUi pads each one to four entries before anything indexes it.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace DataCenter
{
    /// <summary>
    /// A profile's keyboard colours: one entry per colour group in each list, ActiveGroup the one
    /// in use.
    /// </summary>
    public class KbColorStruct
    {
        /// <summary>
        /// Index of the group in use, 0 to 3, as box_group's SelectedIndex gives it.
        /// </summary>
        public int ActiveGroup;
        public int Brightness;
        public int Mode;
        public List<Color> Group_Left;
        public List<Color> Group_Mid;
        public List<Color> Group_Right;
        public List<Color> Group_Tp;
        public List<Color> Group_LightBar;
        public List<Color> Group_KbAll;
        public List<Color> Group_Logo;
        public List<bool> Group_AutoLightBar;

        public KbColorStruct()
        {
            Group_Left = new List<Color>();
            Group_Mid = new List<Color>();
            Group_Right = new List<Color>();
            Group_Tp = new List<Color>();
            Group_LightBar = new List<Color>();
            Group_KbAll = new List<Color>();
            Group_Logo = new List<Color>();
            Group_AutoLightBar = new List<bool>();
        }
    }
}
