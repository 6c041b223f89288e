using System;

namespace HkeyTray
{
    static class DebugLog
    {
        /// <summary>
        /// A debug line on the standard output.
        /// </summary>
        public static void WriteDbgLog(string message)
        {
            Console.WriteLine(message);
        }

        public static void WriteDbgLog2Outlog(string message)
        {
            OutlogHandle.WriteOutlog(message);
        }
    }
}
