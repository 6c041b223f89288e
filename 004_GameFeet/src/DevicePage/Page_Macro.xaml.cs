/*
 * Keeps a profile's key assignments for keyboard and mouse in one list and edits them in two
 * steps. A press in the key box becomes the pending key, and Assign_Click copies it with the
 * chosen action and value into a new KeyInfo. Macro steps come from a recording that Record_Click
 * starts and stops, while the page's preview key handlers add one step per key going down or up.
 * The events ask the owner to lock the profile list, drag the window, switch tabs, toggle a
 * device's filter and mark the profile changed.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataCenter;

namespace DevicePage
{
    /// <summary>
    /// The key assignments of a profile: pick a key or mouse button, then a macro (recorded), a
    /// program, a text or "disabled" for it. The macro tab offers macros, the static tab the rest.
    /// </summary>
    public partial class Page_Macro : Page
    {
        public delegate void LockSelectionHandler(bool bLock);
        public delegate void NotifyDragMoveHandler();
        public delegate void NotifySaveHandler();
        public delegate void DeviceEnableHandler(KeyGlobal.DeviceType device, bool bEnable);
        public delegate void TabSelectedHandler(object sender, int tab);
        public delegate void Lock4StaHandler(Page_KB.StaState state);

        public event LockSelectionHandler LockSelectionEvent;
        public event NotifyDragMoveHandler NotifyDragMoveEvent;
        public event NotifySaveHandler NotifySaveEvent;
        public event DeviceEnableHandler DeviceEnableEvent;
        public event TabSelectedHandler TabSelectedEvent;
        public event Lock4StaHandler Lock4StaEvent;

        /// <summary>
        /// Assignments for both devices; the list box shows only those of the device page in view.
        /// </summary>
        List<KeyInfo> keys = new List<KeyInfo>();
        /// <summary>
        /// The key captured last. Assign_Click copies it, so one capture can be assigned again with
        /// another action.
        /// </summary>
        KeyInfo pending;
        /// <summary>
        /// Steps of the latest recording. Assign_Click hands this list itself to the KeyInfo, and
        /// the next recording starts a new list, so an assigned macro is not changed afterwards.
        /// </summary>
        List<MacrokeyContent> recorded = new List<MacrokeyContent>();
        /// <summary>
        /// Non-null exactly while recording, and restarted after each step. Each step's delay is
        /// therefore the time since the step before it, or since the record click for the first.
        /// </summary>
        Stopwatch recordClock;

        public Page_Macro()
        {
            InitializeComponent();
            Change2Macro();
        }

        public string Tips
        {
            set { txt_tips.Text = value; }
        }

        public bool IsKbEnable
        {
            get { return chk_kb.IsChecked == true; }
            set { chk_kb.IsChecked = value; }
        }

        public bool IsMouseEnable
        {
            get { return chk_mouse.IsChecked == true; }
            set { chk_mouse.IsChecked = value; }
        }

        /// <summary>
        /// The device shown: a KeyGlobal.DeviceType value.
        /// </summary>
        public int CurrentDevicePage
        {
            get { return rb_mouse.IsChecked == true ? (int)KeyGlobal.DeviceType.Mouse : (int)KeyGlobal.DeviceType.Keyboard; }
        }

        public void DisableKbColorTag()
        {
            tab_color.Visibility = Visibility.Collapsed;
        }

        public void SetupKbColorTag(bool bSupport)
        {
            tab_color.Visibility = bSupport ? Visibility.Visible : Visibility.Collapsed;
        }

        public void ResetUi()
        {
            // Recorded steps are kept; only the assignments and the pending key are cleared.
            keys = new List<KeyInfo>();
            pending = null;
            box_key.Text = "(press a key)";
            box_value.Text = "";
            ShowKeys();
        }

        public List<KeyInfo> Save()
        {
            // A new list that holds the same KeyInfo objects.
            return new List<KeyInfo>(keys);
        }

        public void LoadUi(List<KeyInfo> data)
        {
            // Copied, so Assign_Click and Remove_Click leave the caller's list alone.
            keys = new List<KeyInfo>(data);
            ShowKeys();
        }

        public void UpdateDeviceAndNotify(int device, bool bKbEnable, bool bMouseEnable)
        {
            rb_kb.IsChecked = device == (int)KeyGlobal.DeviceType.Keyboard;
            rb_mouse.IsChecked = device == (int)KeyGlobal.DeviceType.Mouse;
            IsKbEnable = bKbEnable;
            IsMouseEnable = bMouseEnable;
            ShowKeys();
        }

        public void Change2Macro()
        {
            // Macro is the only action here, and recording is offered instead of browsing.
            box_action.ItemsSource = new[] { KeyGlobal.KeyActionType.Macro };
            box_action.SelectedIndex = 0;
            btn_record.Visibility = Visibility.Visible;
            btn_browse.Visibility = Visibility.Collapsed;
        }

        public void Change2Static()
        {
            box_action.ItemsSource = new[] { KeyGlobal.KeyActionType.App, KeyGlobal.KeyActionType.TextMacro, KeyGlobal.KeyActionType.Disable };
            box_action.SelectedIndex = 0;
            btn_record.Visibility = Visibility.Collapsed;
            btn_browse.Visibility = Visibility.Visible;
        }

        void ShowKeys()
        {
            // A new list each time, so the list box picks up added and removed keys.
            list_keys.ItemsSource = keys.Where(k => (int)k.Device == CurrentDevicePage).ToList();
        }

        private void Tab_Click(object sender, RoutedEventArgs e)
        {
            if (TabSelectedEvent != null)
                TabSelectedEvent(this, int.Parse(((Button)sender).Tag.ToString()));
        }

        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource == sender && NotifyDragMoveEvent != null)
                NotifyDragMoveEvent();
        }

        private void Device_Checked(object sender, RoutedEventArgs e)
        {
            // The radio buttons can fire this while InitializeComponent is still running, before
            // list_keys is assigned.
            if (list_keys != null)
                ShowKeys();
        }

        private void Enable_Click(object sender, RoutedEventArgs e)
        {
            // chk_kb stands for the keyboard, any other sender for the mouse; an unset box counts
            // as off.
            if (DeviceEnableEvent != null)
                DeviceEnableEvent(sender == chk_kb ? KeyGlobal.DeviceType.Keyboard : KeyGlobal.DeviceType.Mouse, ((CheckBox)sender).IsChecked == true);
        }

        /// <summary>
        /// The key to assign: a keyboard key by its virtual-key code.
        /// </summary>
        private void Key_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // While recording, the page's own handlers take the keys; on the mouse page no key is
            // captured.
            if (recordClock != null || CurrentDevicePage != (int)KeyGlobal.DeviceType.Keyboard)
                return;
            // Alt combinations arrive as Key.System with the real key in SystemKey.
            // VirtualKeyFromKey turns that key into its Win32 virtual-key code.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            pending = new KeyInfo { Device = KeyGlobal.DeviceType.Keyboard, KeyCode = KeyInterop.VirtualKeyFromKey(key), KeyName = key.ToString(), KeyDisplay = key.ToString() };
            box_key.Text = pending.KeyDisplay;
            // Marking it handled keeps the key from reaching the text box and later handlers.
            e.Handled = true;
        }

        /// <summary>
        /// The button to assign on the mouse page: 1 left, 2 middle, 3 right, 4 and 5 the side buttons.
        /// </summary>
        private void Key_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (recordClock != null || CurrentDevicePage != (int)KeyGlobal.DeviceType.Mouse)
                return;
            // ChangedButton counts from 0 at Left, hence the + 1.
            pending = new KeyInfo { Device = KeyGlobal.DeviceType.Mouse, KeyCode = (int)e.ChangedButton + 1, KeyName = e.ChangedButton.ToString(), KeyDisplay = e.ChangedButton.ToString() };
            box_key.Text = pending.KeyDisplay;
            e.Handled = true;
        }

        /// <summary>
        /// While recording, the profile list is locked and the filters are off, and every key
        /// going down or up becomes a step, with the time since the step before it.
        /// </summary>
        private void Record_Click(object sender, RoutedEventArgs e)
        {
            if (recordClock == null)
            {
                recorded = new List<MacrokeyContent>();
                recordClock = Stopwatch.StartNew();
                btn_record.Content = "STOP";
                if (LockSelectionEvent != null) LockSelectionEvent(true);
                if (Lock4StaEvent != null) Lock4StaEvent(Page_KB.StaState.Counting);
                Focus();
            }
            else
            {
                recordClock = null;
                btn_record.Content = "RECORD";
                // Each step shows as its key with ↓ for down and ↑ for up, e.g. "A↓ A↑" for one
                // tap of A.
                box_value.Text = string.Join(" ", recorded.Select(k => k.KeyDisplay + (k.KeyMakeBreak == KeyGlobal.MakeBreak.KEY_MAKE ? "↓" : "↑")));
                // On stop the owner gets Detecting, then TimeExpired, and only then the unlock.
                if (Lock4StaEvent != null) Lock4StaEvent(Page_KB.StaState.Detecting);
                if (Lock4StaEvent != null) Lock4StaEvent(Page_KB.StaState.TimeExpired);
                if (LockSelectionEvent != null) LockSelectionEvent(false);
            }
        }

        private void Page_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            RecordStep(e, KeyGlobal.MakeBreak.KEY_MAKE);
        }

        private void Page_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            RecordStep(e, KeyGlobal.MakeBreak.KEY_BREAK);
        }

        void RecordStep(KeyEventArgs e, KeyGlobal.MakeBreak makeBreak)
        {
            // Auto-repeat is skipped, so a held key records one down step and one up step.
            if (recordClock == null || e.IsRepeat)
                return;
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            // ElapsedMilliseconds is cut to int. If A is released 250 ms after it went down, the
            // A-up step gets a delay of 250.
            recorded.Add(new MacrokeyContent { KeyCode = KeyInterop.VirtualKeyFromKey(key), KeyMakeBreak = makeBreak, KeyDelay = (int)recordClock.ElapsedMilliseconds, KeyDisplay = key.ToString() });
            recordClock.Restart();
            e.Handled = true;
        }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            if (dlg.ShowDialog() == true)
                box_value.Text = dlg.FileName;
        }

        private void Assign_Click(object sender, RoutedEventArgs e)
        {
            if (pending == null || box_action.SelectedItem == null)
                return;
            KeyInfo info = new KeyInfo { Device = pending.Device, KeyCode = pending.KeyCode, KeyName = pending.KeyName, KeyDisplay = pending.KeyDisplay };
            info.ActionType = (KeyGlobal.KeyActionType)box_action.SelectedItem;
            // Macro takes the recorded steps, which may be none; App and TextMacro take the value
            // box; Disable takes nothing.
            if (info.ActionType == KeyGlobal.KeyActionType.Macro)
                info.MacroKey = recorded;
            else if (info.ActionType == KeyGlobal.KeyActionType.App)
                info.AppPath = box_value.Text;
            else if (info.ActionType == KeyGlobal.KeyActionType.TextMacro)
                info.TextContent = box_value.Text;
            // One assignment per device and key code: assigning A again replaces the earlier A.
            keys.RemoveAll(k => k.Device == info.Device && k.KeyCode == info.KeyCode);
            keys.Add(info);
            ShowKeys();
            if (NotifySaveEvent != null) NotifySaveEvent();
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            if (list_keys.SelectedItem == null)
                return;
            // The list box shows the objects held in keys, so removal by reference finds the same
            // one.
            keys.Remove((KeyInfo)list_keys.SelectedItem);
            ShowKeys();
            if (NotifySaveEvent != null) NotifySaveEvent();
        }
    }
}
