/*
 * Progress window shown during network pairing. Once its native window exists, it clears the
 * maximize, minimize and system-menu style bits, so the title bar shows no caption buttons.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace BelbeVo.UI.Wizards.PairNewDeviceWizard
{
    public partial class PairNewDeviceWizardPairingProgressWindow
    {
        private const int GwlStyle = -16;            //hex constant for style changing
        private const int WsMaximizeBox = 0x10000;  //hex constant for maximize button
        private const int WsMinimizeBox = 0x20000;  //hex constant for minimize button
        private const int WsSysMenu = 0x80000;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        private static void RemoveMaximizeBox(Window window)
        {
            var helper = new WindowInteropHelper(window);
            // Reads the current style and clears the three bits with AND-NOT, leaving every other
            // bit as it was.
            SetWindowLong(helper.Handle, GwlStyle, GetWindowLong(helper.Handle, GwlStyle) & ~WsMaximizeBox & ~WsMinimizeBox & ~WsSysMenu);
        }

        /// <summary>
        /// The handle exists only from SourceInitialized onward, so the style change runs here.
        /// </summary>
        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            RemoveMaximizeBox((Window)sender);
        }

        public PairNewDeviceWizardPairingProgressWindow()
        {
            InitializeComponent();
        }
    }
}
