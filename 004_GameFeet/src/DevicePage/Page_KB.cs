namespace DevicePage
{
    /// <summary>
    /// The states of a macro recording, which the main window follows to lock the profile list.
    /// </summary>
    public class Page_KB
    {
        public enum StaState { WaitingKeyRelease, Detecting, Counting, TimeExpired }
    }
}
