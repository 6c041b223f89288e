using CPU_DRAM_OC;

namespace HkeyTray
{
    /// <summary>
    /// The objects that the tray creates at start and ArgHandle uses.
    /// </summary>
    static class Global
    {
        public static WMIEvent wmi;
        public static MyDevice myDevice;
        public static ModeBox modebox;

        public enum CcPage { close, loading, system, device }

        public enum KbPart { logo, volume, left, mid, right, touchpad }
    }
}
