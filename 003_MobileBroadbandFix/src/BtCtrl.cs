using System;

namespace MobileBroadbandFix
{
    internal static partial class Program
    {
        /// <summary>
        /// The Bluetooth radio: the Bt-class device with USB, 8087 and 07DC that Get_BT_3160 and
        /// Set_BT_3160 handle.
        /// </summary>
        private class BtCtrl
        {
            /// <summary>
            /// DeviceFailed for a radio that is present but not running; otherwise what Get_BT_3160
            /// returns (DeviceRunning, or 99 when there is none).
            /// </summary>
            public int GetBtDevice()
            {
                int status = Get_BT_3160();
                if (status == DeviceRunning || status == 99)
                {
                    return status;
                }
                return DeviceFailed;
            }

            public void BtOn()
            {
                Set_BT_3160((UInt32)StateChangeAction.Enable);
            }
        }
    }
}
