using System.Diagnostics;

namespace HkeyTray
{
    static class OutlogHandle
    {
        /// <summary>
        /// One entry in OutLog, as the other programs of the suite write their notices.
        /// </summary>
        public static void WriteOutlog(string message)
        {
            using (EventLog outlog = new EventLog("OutLog"))
            {
                outlog.Source = "PowerBIOSServer_Out";
                outlog.WriteEntry(message);
            }
        }
    }
}
