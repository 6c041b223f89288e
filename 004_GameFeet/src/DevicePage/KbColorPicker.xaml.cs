/*
 * Edits one profile's keyboard lighting, held in a KbColorStruct, and announces every change
 * through events; whoever subscribes does the keyboard and registry work. LoadUi takes the struct,
 * pads its lists to four groups and fills the controls with the loading flag set. LoadColor then
 * sends the active group to the keyboard, which is why Reset and ReloadDefault call the two in
 * that order. A user edit updates the struct, raises the matching event and then NotifySaveEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DataCenter;

namespace DevicePage
{
    /// <summary>
    /// The keyboard colour page: a colour for each part of the active colour group, brightness,
    /// lighting mode, the auto light bar and the keyboard light on or off. Each change is handed
    /// on through the events; the page keeps the profile's KbColorStruct.
    /// </summary>
    public partial class KbColorPicker : Page
    {
        /// <summary>
        /// The page only raises these and never calls the keyboard itself. Colours arrive as 0 to
        /// 255 channel values with the part they belong to.
        /// </summary>
        public delegate void SetKbColorHandler(int r, int g, int b, KeyGlobal.KbColorPart part);
        public delegate void SetKbBrightnessHandler(int value);
        public delegate void SetKbModeHandler(int mode);
        public delegate void TabSelectedHandler(object sender, int tab);
        public delegate void NotifyDragMoveHandler();
        public delegate void SetAutoLBHandler(bool bStart);
        public delegate void DisableModeHandler();
        public delegate void KbOnOffHandler(bool bIsOn);
        public delegate void NotifySaveHandler();

        public event SetKbColorHandler SetColorEvent;
        public event SetKbBrightnessHandler SetBrightnessEvent;
        public event SetKbModeHandler SetModeEvent;
        public event TabSelectedHandler TabSelectedEvent;
        public event NotifyDragMoveHandler NotifyDragMoveEvent;
        public event SetAutoLBHandler SetAutoLBEvent;
        public event DisableModeHandler DisableModeEvent;
        public event KbOnOffHandler KbOnOffEvent;
        public event NotifySaveHandler NotifySaveEvent;

        /// <summary>
        /// Number of colour groups: box_group shows 1 to 4 for indices 0 to 3. LoadUi pads every
        /// list to this length, so any ActiveGroup the box can produce is in range.
        /// </summary>
        const int Groups = 4;
        /// <summary>
        /// Mode 1 is static colours, as QueKb counts it; the others are the keyboard's effects.
        /// </summary>
        static readonly string[] Modes = { "Static", "Mode 2", "Mode 3", "Mode 4" };

        KbColorStruct data = new KbColorStruct();
        /// <summary>
        /// True while code moves data into controls. Handlers that check it return early, so
        /// filling the boxes and sliders raises no events and marks nothing as changed.
        /// </summary>
        bool loading;
        bool _isSupportTp, _isSupportLightbar, _isSupportACover;

        public KbColorPicker()
        {
            InitializeComponent();
            box_group.ItemsSource = Enumerable.Range(1, Groups).ToList();
            box_mode.ItemsSource = Modes;
            // Reset runs before ShowParts, so box_part has no selection yet and ShowColor returns
            // early. No handler is attached yet either, so LoadColor sends nothing from here.
            Reset();
            ShowParts();
        }

        /// <summary>
        /// Each setter rebuilds the part list, which puts the selection back on ALL.
        /// </summary>
        public bool IsSupportTp { set { _isSupportTp = value; ShowParts(); } }
        public bool IsSupportLightbar { set { _isSupportLightbar = value; chk_autolb.Visibility = value ? Visibility.Visible : Visibility.Collapsed; ShowParts(); } }
        public bool IsSupportACover { set { _isSupportACover = value; ShowParts(); } }

        /// <summary>
        /// ALL and the three zones always come first, then touchpad, light bar and logo as
        /// supported. The part box and LoadColor both use this, so an unsupported part is neither
        /// shown nor sent.
        /// </summary>
        IEnumerable<KeyGlobal.KbColorPart> Parts
        {
            get
            {
                yield return KeyGlobal.KbColorPart.ALL;
                yield return KeyGlobal.KbColorPart.LEFT;
                yield return KeyGlobal.KbColorPart.MID;
                yield return KeyGlobal.KbColorPart.RIGHT;
                if (_isSupportTp) yield return KeyGlobal.KbColorPart.TP;
                if (_isSupportLightbar) yield return KeyGlobal.KbColorPart.LIGHTBAR;
                if (_isSupportACover) yield return KeyGlobal.KbColorPart.LOGO;
            }
        }

        void ShowParts()
        {
            // Selecting index 0 (ALL) raises Part_SelectionChanged, which refreshes the sliders.
            box_part.ItemsSource = Parts.ToList();
            box_part.SelectedIndex = 0;
        }

        List<Color> ListOf(KeyGlobal.KbColorPart part)
        {
            switch (part)
            {
                case KeyGlobal.KbColorPart.LEFT: return data.Group_Left;
                case KeyGlobal.KbColorPart.MID: return data.Group_Mid;
                case KeyGlobal.KbColorPart.RIGHT: return data.Group_Right;
                case KeyGlobal.KbColorPart.TP: return data.Group_Tp;
                case KeyGlobal.KbColorPart.LIGHTBAR: return data.Group_LightBar;
                case KeyGlobal.KbColorPart.LOGO: return data.Group_Logo;
                // ALL falls to the default: it has its own list, Group_KbAll, kept apart from the
                // zones' lists.
                default: return data.Group_KbAll;
            }
        }

        /// <summary>
        /// Sends the active group's colours, brightness and auto light bar to the keyboard.
        /// </summary>
        public void LoadColor()
        {
            // ALL is skipped, since Apply_Click also stores its colour in the three zones' lists.
            // With only the touchpad supported, this sends LEFT, MID, RIGHT and TP. The lists must
            // already be padded past ActiveGroup, as LoadUi does.
            foreach (KeyGlobal.KbColorPart part in Parts.Where(p => p != KeyGlobal.KbColorPart.ALL))
            {
                Color c = ListOf(part)[data.ActiveGroup];
                if (SetColorEvent != null) SetColorEvent(c.R, c.G, c.B, part);
            }
            if (SetBrightnessEvent != null) SetBrightnessEvent(data.Brightness);
            if (_isSupportLightbar && SetAutoLBEvent != null) SetAutoLBEvent(data.Group_AutoLightBar[data.ActiveGroup]);
        }

        /// <summary>
        /// The firmware has already changed the brightness; the page follows it.
        /// </summary>
        public void BrightnessDownFromHotkey()
        {
            StepBrightness(-1);
        }

        public void BrightnessUpFromHotkey()
        {
            StepBrightness(1);
        }

        void StepBrightness(int step)
        {
            // Clamped to 0..3: from 3 a step up gives 4 and Min keeps 3; from 0 a step down gives
            // -1 and Max gives 0.
            data.Brightness = Math.Max(0, Math.Min(3, data.Brightness + step));
            // The flag keeps Brightness_ValueChanged from sending the level back or raising
            // NotifySaveEvent.
            loading = true;
            sl_brightness.Value = data.Brightness;
            loading = false;
        }

        /// <summary>
        /// The set-up colours QueKb gives a new keyboard: red, the light bar blue. They go on the
        /// keyboard at once.
        /// </summary>
        public void Reset()
        {
            // The new struct's lists are empty, so LoadUi fills every group with the padding
            // colours. ActiveGroup is 0, and mode 1 selects Static.
            ReloadDefault(new KbColorStruct { Brightness = 3, Mode = 1 });
        }

        public void LoadUi(KbColorStruct kbColor)
        {
            // The caller's object itself is kept and padded in place, so its lists grow to four
            // entries and later edits change it too.
            data = kbColor;
            // Every part is padded, ALL's Group_KbAll included; only the light bar gets a
            // different padding colour.
            foreach (KeyGlobal.KbColorPart part in Enum.GetValues(typeof(KeyGlobal.KbColorPart)))
            {
                List<Color> list = ListOf(part);
                while (list.Count < Groups)
                    list.Add(part == KeyGlobal.KbColorPart.LIGHTBAR ? Color.FromRgb(0, 0, 0xFC) : Color.FromRgb(0xFF, 0, 0));
            }
            while (data.Group_AutoLightBar.Count < Groups)
                data.Group_AutoLightBar.Add(false);
            loading = true;
            box_group.SelectedIndex = data.ActiveGroup;
            // Mode counts from 1 and the box from 0: mode 3 selects index 2, and mode 0 is clamped
            // to index 0.
            box_mode.SelectedIndex = Math.Max(data.Mode - 1, 0);
            sl_brightness.Value = data.Brightness;
            chk_autolb.IsChecked = data.Group_AutoLightBar[data.ActiveGroup];
            // ShowColor leaves loading as it found it, so the flag is cleared only on the next
            // line.
            ShowColor();
            loading = false;
        }

        public KbColorStruct Save()
        {
            return data;
        }

        public void TurnOnLed()
        {
            chk_on.IsChecked = true;
        }

        /// <summary>
        /// Puts the saved colours back on the keyboard, dropping unsaved ones.
        /// </summary>
        public void ReloadDefault(KbColorStruct kbColor)
        {
            // LoadUi must come first, because it pads the lists that LoadColor indexes.
            LoadUi(kbColor);
            LoadColor();
        }

        void ShowColor()
        {
            if (box_part.SelectedItem == null)
                return;
            Color c = ListOf((KeyGlobal.KbColorPart)box_part.SelectedItem)[data.ActiveGroup];
            // The caller's flag is kept, so a call from LoadUi does not end loading early.
            bool wasLoading = loading;
            loading = true;
            // Moving the sliders only repaints the preview through Color_ValueChanged; nothing is
            // sent until Apply.
            sl_r.Value = c.R;
            sl_g.Value = c.G;
            sl_b.Value = c.B;
            rect_color.Fill = new SolidColorBrush(c);
            loading = wasLoading;
        }

        void Changed()
        {
            if (NotifySaveEvent != null) NotifySaveEvent();
        }

        private void Tab_Click(object sender, RoutedEventArgs e)
        {
            // Each tab button's Tag holds its tab number as text, and int.Parse throws if it is
            // not a number.
            if (TabSelectedEvent != null)
                TabSelectedEvent(this, int.Parse(((Button)sender).Tag.ToString()));
        }

        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a press on the header itself, not on a control inside it, starts the drag.
            if (e.OriginalSource == sender && NotifyDragMoveEvent != null)
                NotifyDragMoveEvent();
        }

        private void On_Click(object sender, RoutedEventArgs e)
        {
            if (KbOnOffEvent != null) KbOnOffEvent(chk_on.IsChecked == true);
        }

        private void Group_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (loading || box_group.SelectedIndex < 0)
                return;
            data.ActiveGroup = box_group.SelectedIndex;
            chk_autolb.IsChecked = data.Group_AutoLightBar[data.ActiveGroup];
            ShowColor();
            // Switching group sends that group's colours at once, after the auto light bar box and
            // sliders show the new group.
            LoadColor();
            Changed();
        }

        private void Mode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (loading || box_mode.SelectedIndex < 0)
                return;
            // Index to mode: index 2 becomes mode 3, which goes to SetModeEvent.
            data.Mode = box_mode.SelectedIndex + 1;
            if (data.Mode == 1)
            {
                // For Static, the running effect is ended first and then the active group's
                // colours are sent again.
                if (DisableModeEvent != null) DisableModeEvent();
                LoadColor();
            }
            else if (SetModeEvent != null)
            {
                SetModeEvent(data.Mode);
            }
            Changed();
        }

        private void AutoLB_Click(object sender, RoutedEventArgs e)
        {
            // The auto light bar is kept per group, so switching group can turn it on or off.
            data.Group_AutoLightBar[data.ActiveGroup] = chk_autolb.IsChecked == true;
            if (SetAutoLBEvent != null) SetAutoLBEvent(data.Group_AutoLightBar[data.ActiveGroup]);
            Changed();
        }

        private void Part_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowColor();
        }

        private void Color_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // This can run before rect_color is assigned, when a slider gets its value while the
            // page is still being built.
            if (rect_color != null)
                rect_color.Fill = new SolidColorBrush(Color.FromRgb((byte)sl_r.Value, (byte)sl_g.Value, (byte)sl_b.Value));
        }

        /// <summary>
        /// The chosen colour goes to the part in the active group; ALL also colours the three
        /// keyboard zones.
        /// </summary>
        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            KeyGlobal.KbColorPart part = (KeyGlobal.KbColorPart)box_part.SelectedItem;
            Color c = Color.FromRgb((byte)sl_r.Value, (byte)sl_g.Value, (byte)sl_b.Value);
            // ALL writes Group_KbAll and all three zones, then one SetColorEvent carries ALL. The
            // subscriber has to colour the zones itself, as Set2KbColor.SetColorAll does.
            ListOf(part)[data.ActiveGroup] = c;
            if (part == KeyGlobal.KbColorPart.ALL)
            {
                data.Group_Left[data.ActiveGroup] = c;
                data.Group_Mid[data.ActiveGroup] = c;
                data.Group_Right[data.ActiveGroup] = c;
            }
            if (SetColorEvent != null) SetColorEvent(c.R, c.G, c.B, part);
            Changed();
        }

        private void Brightness_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (loading)
                return;
            data.Brightness = (int)sl_brightness.Value;
            if (SetBrightnessEvent != null) SetBrightnessEvent(data.Brightness);
            Changed();
        }
    }
}
