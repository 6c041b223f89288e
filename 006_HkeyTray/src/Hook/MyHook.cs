/*
 * Watches once for the next user input through global mouse and keyboard hooks. StartHook attaches
 * handlers and enables both hooks; the first key press, mouse move or mouse button press disables
 * both hooks and detaches all three handlers, so monitoring ends after a single event. Only the
 * mouse path also calls Global.wmi.SetWmi(94, 1). StopHook performs the same teardown with no
 * input having occurred. When the constructor flag is false, every method and handler returns at
 * once.
 */
namespace HkeyTray.Hook
{
    class MyHook
    {
        /// <summary>
        /// Set only in the constructor and checked at the start of every method, so a false value
        /// turns the whole class into a no-op.
        /// </summary>
        private bool _bSupport;

        // 生成器 

        public MyHook(bool bSupport)
        {
            _bSupport = bSupport;
        }

        // メソッド 

        public void StartHook()
        {
            if (!_bSupport)
            {
                return;
            }
            DebugLog.WriteDbgLog2Outlog("StartHook");
            // Move and button-down share one handler, so either one ends the monitoring.
            WindowsHookSample.MouseHook.GlobalMouseMove += MouseHook_GlobalMouseEvent;
            WindowsHookSample.MouseHook.GlobalMouseDown += MouseHook_GlobalMouseEvent;
            WindowsHookSample.MouseHook.Enabled = true;
            WindowsHookSample.KeyboardHook.GlobalKeyDown += KeyboardHook_GlobalKeyDown;
            WindowsHookSample.KeyboardHook.Enabled = true;
        }

        private void KeyboardHook_GlobalKeyDown(object sender, WindowsHookSample.KeyboardHook.KeyEventArgs e)
        {
            if (!_bSupport)
            {
                return;
            }
            DebugLog.WriteDbgLog2Outlog("StopHook-KB");
            // The handler detaches itself while its own event is being raised, so monitoring stops
            // after this first key press.
            WindowsHookSample.KeyboardHook.Enabled = false;
            WindowsHookSample.MouseHook.Enabled = false;
            WindowsHookSample.KeyboardHook.GlobalKeyDown -= KeyboardHook_GlobalKeyDown;
            WindowsHookSample.MouseHook.GlobalMouseMove -= MouseHook_GlobalMouseEvent;
            WindowsHookSample.MouseHook.GlobalMouseDown -= MouseHook_GlobalMouseEvent;
        }

        private void MouseHook_GlobalMouseEvent(object sender, WindowsHookSample.MouseHook.MouseEventArgs e)
        {
            if (!_bSupport)
            {
                return;
            }
            DebugLog.WriteDbgLog2Outlog("StopHook-MO");
            WindowsHookSample.KeyboardHook.Enabled = false;
            WindowsHookSample.MouseHook.Enabled = false;
            WindowsHookSample.KeyboardHook.GlobalKeyDown -= KeyboardHook_GlobalKeyDown;
            WindowsHookSample.MouseHook.GlobalMouseMove -= MouseHook_GlobalMouseEvent;
            WindowsHookSample.MouseHook.GlobalMouseDown -= MouseHook_GlobalMouseEvent;
            // The keyboard handler makes no such call, so a key press only stops the hooks.
            Global.wmi.SetWmi(94, 1);
        }

        public void StopHook()
        {
            if (!_bSupport)
            {
                return;
            }
            // Ends monitoring without any input event, so SetWmi is not called.
            DebugLog.WriteDbgLog2Outlog("StopHook");
            WindowsHookSample.KeyboardHook.Enabled = false;
            WindowsHookSample.MouseHook.Enabled = false;
            WindowsHookSample.KeyboardHook.GlobalKeyDown -= KeyboardHook_GlobalKeyDown;
            WindowsHookSample.MouseHook.GlobalMouseMove -= MouseHook_GlobalMouseEvent;
            WindowsHookSample.MouseHook.GlobalMouseDown -= MouseHook_GlobalMouseEvent;
        }
    }
}
