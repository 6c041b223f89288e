/*
 * Starts the tray-less form, passing the first command-line argument as its mode.
 */
using System;
using System.Windows.Forms;

namespace nbc
{
    static class Program
    {
        /// <summary>
        /// 應用程式的主要進入點。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // With no arguments an empty string is passed, which takes the start path; only "STOP"
            // selects the stop path.
            Application.Run(new Form1(args.Length > 0 ? args[0] : ""));
            
        }
    }
}
