/*
 * Fills the Global fields and creates ArgHandle before the OutLog watcher is started, so no entry
 * can arrive before its handlers exist. Exit_Click stops the watcher first, then tears down the
 * tray.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using CPU_DRAM_OC;

namespace HkeyTray
{
    /// <summary>
    /// The tray icon and the OutLog listener. Each entry is handed to the UI thread and handled
    /// there one at a time: "Arg001^code" goes to ArgCase, "Arg997^n" to ShowFlexikeyOsd, any other
    /// "Arg&lt;id&gt;^value" to CcCase.
    /// </summary>
    class TrayContext : ApplicationContext
    {
        NotifyIcon tray = new NotifyIcon();
        EventLog outlog = new EventLog();
        Control ui = new Control();
        ArgHandle argHandle;

        public TrayContext()
        {
            // MyDevice and the entry handlers reach the firmware and the registry through these
            // statics, so they are set first.
            Global.wmi = new WMIEvent();
            Global.myDevice = new MyDevice();
            Global.modebox = new ModeBox();
            argHandle = new ArgHandle();
            Global.myDevice.ShowWhiteLedKbOsd = () => argHandle.ArgCase("061");
            // BeginInvoke needs a window handle and runs its delegate on the thread that created
            // that handle, which is the thread running the message loop.
            ui.CreateControl();

            tray.Icon = SystemIcons.Application;
            tray.Text = "HkeyTray";
            tray.ContextMenu = new ContextMenu(new MenuItem[] { new MenuItem("Exit", Exit_Click) });
            tray.Visible = true;

            outlog.Log = "OutLog";
            outlog.EntryWritten += new EntryWrittenEventHandler(outlog_EntryWritten);
            // This is set last, once the handler and the ui handle exist.
            outlog.EnableRaisingEvents = true;
        }

        void outlog_EntryWritten(object sender, EntryWrittenEventArgs e)
        {
            string message = e.Entry.Message;
            // BeginInvoke queues the call and returns at once, so the watcher thread never waits
            // on handling.
            ui.BeginInvoke((Action)(() => Dispatch(message)));
        }

        void Dispatch(string message)
        {
            // Trailing NULs are trimmed first. For example, "Arg001^061" gives id "001" and
            // argument "061". Entries with no '^', or not starting with Arg, are dropped, and any
            // parts after the second '^' are ignored.
            string[] args = message.TrimEnd('\0').Split('^');
            if (args.Length < 2 || !args[0].StartsWith("Arg"))
                return;
            string id = args[0].Substring(3);
            if (id == "001")
            {
                argHandle.ArgCase(args[1]);
            }
            else if (id == "997")
            {
                int status;
                // A value that does not parse leaves status at 0.
                int.TryParse(args[1], out status);
                argHandle.ShowFlexikeyOsd(status);
            }
            else
            {
                argHandle.CcCase(id, args[1]);
            }
        }

        void Exit_Click(object sender, EventArgs e)
        {
            // Raising is turned off before disposal, so the watcher raises no new entries while
            // shutting down.
            outlog.EnableRaisingEvents = false;
            outlog.Dispose();
            argHandle.ESS_Beep_stop();
            tray.Visible = false;
            tray.Dispose();
            ExitThread();
        }
    }
}
