/*
 * Toggles the elevation shield icon on a Windows Forms button by sending BCM_SETSHIELD to its
 * handle, and does so only on Vista and only when the process is not already elevated.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PriroRio.Common
{
    public class UIUtils
    {
        [DllImport("user32.dll")]
        static extern IntPtr SendMessage(HandleRef hWnd, uint msg, IntPtr wParam, IntPtr lParam);
        private const uint BCM_FIRST = 0x1600;
        /// <summary>
        /// The message sits at offset 0x000C from BCM_FIRST, so its value is 0x160C.
        /// </summary>
        private const uint BCM_SETSHIELD = BCM_FIRST + 0x000C;

        public static void SetShieldIcon(Button button, bool enable)
        {
            if (OSUtils.GetCurrentOS() == OSUtils.OSList.Vista)
            {
                if (OSUtils.IsElevated() == false)
                {
                    // add SHIELDICON to button. 
                    SendMessage(new HandleRef(button, button.Handle), BCM_SETSHIELD, IntPtr.Zero, enable ? new IntPtr(1) : new IntPtr(0));
                }
            }
        }
    }
}
