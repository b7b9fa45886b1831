namespace WelriRa
{
    /// <summary>
    /// A Wpf winforms host with experimental filtering.
    /// </summary>
    class LanvaVanWinformsHost: System.Windows.Forms.Integration.WindowsFormsHost
    {
        /// <summary>
        /// Standard Win32 message ids. Any id listed in the WndProc filter stops at this host and
        /// never reaches the base host.
        /// </summary>
        const int WM_GETTEXT = 0x000D;
        const int WM_GETTEXTLENGTH = 0x000E;
        const int WM_ERASEBKGND = 0x0014;
        const int WM_SHOWWINDOW = 0x0018;
        const int WM_WINDOWPOSCHANGING = 0x0046;
        const int WM_WINDOWPOSCHANGED = 0x0047;
        const int WM_NCCALCSIZE = 0x0083;
        const int WM_NCPAINT = 0x0085;
        const int WM_QUERYUISTATE = 0x0129;
        const int WM_SIZING = 0x0214;

        /// <summary>
        /// Default constructor
        /// </summary>
        public LanvaVanWinformsHost(): base()
        {
        }

        /// <summary>
        /// Marks selected window messages as handled and passes all others to the base host.
        /// </summary>
        /// <param name="hwnd">The handle for the control.</param>
        /// <param name="msg">The value of the message that occurred.</param>
        /// <param name="wParam">Any data associated with the message.</param>
        /// <param name="lParam">Any data associated with the message.</param>
        /// <returns>1 for a filtered message, otherwise the result of the base host.</returns>
        /// <param name="handled">param: name="handled"
         /// If the callback sets the handled parameter to true, the Win32 code path is terminated.
         /// If the callback sets the handled parameter to false, or if there are no callbacks,
         /// processing continues down the normal Win32 code paths.
         /// </param>
        protected override System.IntPtr WndProc(System.IntPtr hwnd, int msg, System.IntPtr wParam, System.IntPtr lParam, ref bool handled)
        {
            // Setting handled and returning 1 ends processing here. The base host never sees these
            // messages, including show, size and position changes. Add or remove an id here to
            // change what the host handles.
            if((msg == WM_GETTEXT) || 
               (msg == WM_GETTEXTLENGTH) || 
               (msg == WM_ERASEBKGND) ||
               (msg == WM_SHOWWINDOW) ||
               (msg == WM_WINDOWPOSCHANGING) ||
               (msg == WM_WINDOWPOSCHANGED) ||
               (msg == WM_NCCALCSIZE) ||
               (msg == WM_NCPAINT) ||
               (msg == WM_QUERYUISTATE) ||
               (msg == WM_SIZING))
            {
                 handled = true;
                 return new System.IntPtr(1);
            }

            // All other messages keep the default host handling.
            return base.WndProc(hwnd, msg, wParam, lParam, ref handled);
        }

    }//class LanvaVanWinformsHost
}//namespace WelriRa
