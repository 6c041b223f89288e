using System;
using System.Drawing;
using System.Windows.Forms;

namespace HkeyTray
{
    /// <summary>
    /// The on-screen display: a borderless top-most window that shows the picture for a value and
    /// hides itself after a moment. The OSD art is not in the repo, so the value's name (or the
    /// level) stands in for the picture.
    /// </summary>
    class OsdForm : Form
    {
        public enum OsdImage
        {
            bg_entetainment, bg_peformance, bg_powerSaving, bg_quiet, osd_3g_off, osd_3g_on,
            osd_airplane_off, osd_airplane_on, osd_backlight_high, osd_backlight_low, osd_backlight_off, osd_backlight_on,
            osd_battery_off, osd_battery_on, osd_camera_off, osd_camera_on, osd_caps_off, osd_caps_on,
            osd_combo_off, osd_combo_on, osd_docking_off, osd_docking_on, osd_fan_speed_MaxQ, osd_fan_speed_auto,
            osd_fan_speed_max, osd_flexiaccess_off, osd_flexiaccess_on, osd_gc_off, osd_gc_on, osd_gps_off,
            osd_gps_on, osd_num_off, osd_num_on, osd_scr_off, osd_scr_on, osd_silent_off,
            osd_silent_on, osd_touchpad_off, osd_touchpad_on, osd_tp_led_off, osd_tp_led_on, osd_wireless_off,
            osd_wireless_on
        }

        /// <summary>
        /// Off: no OSD is shown.
        /// </summary>
        public bool IsSupportOSD = true;
        /// <summary>
        /// Off: the num, caps and scroll lock OSDs are not shown.
        /// </summary>
        public bool IsSupportLockOsd = true;

        Label picture = new Label();
        Timer hideTimer = new Timer();

        public OsdForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            TopMost = true;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Size = new Size(300, 120);
            BackColor = Color.Black;
            picture.Dock = DockStyle.Fill;
            picture.ForeColor = Color.White;
            picture.Font = new Font(FontFamily.GenericSansSerif, 16F);
            picture.TextAlign = ContentAlignment.MiddleCenter;
            Controls.Add(picture);
            hideTimer.Interval = 2000;
            hideTimer.Tick += delegate { hideTimer.Stop(); Hide(); };
        }

        public void ShowOsd(OsdImage image)
        {
            if (!IsSupportLockOsd && (image == OsdImage.osd_num_on || image == OsdImage.osd_num_off || image == OsdImage.osd_caps_on
                || image == OsdImage.osd_caps_off || image == OsdImage.osd_scr_on || image == OsdImage.osd_scr_off))
                return;
            Display(image.ToString());
        }

        public void ShowBrightness(int value)
        {
            Display("brightness " + value);
        }

        public void ShowVolume(int value)
        {
            Display("volume " + value);
        }

        public void ShowVolumeMute()
        {
            Display("volume mute");
        }

        /// <summary>
        /// The six-level white keyboard backlight.
        /// </summary>
        public void ShowWhiteKbfor6(int level)
        {
            Display("white keyboard " + level);
        }

        void Display(string text)
        {
            if (!IsSupportOSD)
                return;
            DebugLog.WriteDbgLog("OSD " + text);
            picture.Text = text;
            Show();
            hideTimer.Stop();
            hideTimer.Start();
        }
    }
}
