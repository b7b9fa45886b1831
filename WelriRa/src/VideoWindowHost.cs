using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace WelriRa
{
	/// <summary>
	/// Hosts a native child window inside WPF. BuildWindowCore creates a LISTBOX 640 by 480 at the
	/// parent's origin.
	/// </summary>
	class VideoWindowHost : HwndHost
	{
		/// <summary>
		/// HwndHost requires the hosted window to be a child of the parent handle it supplies.
		/// </summary>
		public const int WS_CHILD = 0x40000000;	// attributes of the created child window
		public const int WS_VISIBLE = 0x10000000;	// attributes of the created child window
		public const int WS_BORDER = 0x00800000;		//window with border

		/// <summary>
		/// Set by BuildWindowCore and handed to HwndHost inside the returned HandleRef.
		/// </summary>
		private IntPtr hwnd;
		
		// The (managed) declaration of the CreateWindowEx Win32 API
		[DllImport("user32.dll", EntryPoint = "CreateWindowEx")]
		public static extern IntPtr CreateWindowEx(uint dwExStyle, string lpClassName, string lpWindowName, uint dwStyle,
			int x, int y, int width, int height, IntPtr hWndParent, int hMenu, IntPtr hInstance, string lpParam);
		
		// The override for HwndHost
		protected override HandleRef BuildWindowCore(HandleRef hwndParent)
		{
			// Create a Win32 Listbox as a child of the drawing surface
			this.hwnd	= CreateWindowEx(0, "LISTBOX", "this is a Win32 listbox", WS_CHILD | WS_VISIBLE, 0, 0, 640, 480,
				hwndParent.Handle, 0, IntPtr.Zero, null);
			
			// Return the HWND to the base class
			return new HandleRef(this, this.hwnd);
		}
		
		// The override for HwndHost
		protected override void DestroyWindowCore(HandleRef hwnd) { }
	}
}
