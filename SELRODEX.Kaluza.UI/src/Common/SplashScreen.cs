/*
 * A splash screen loaded from an image resource in this assembly. After showing, it looks up its
 * native window by class name and title and moves it to the topmost Z-order position, without
 * moving or resizing it.
 */
using System;
using System.Reflection;
using System.Security.Permissions;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Common
{
	public class SplashScreen : System.Windows.SplashScreen
	{
		[SecurityPermission(SecurityAction.LinkDemand, Unrestricted = true)]
		public SplashScreen(string resourceName) : base(Assembly.GetAssembly(typeof(SplashScreen)), resourceName)
		{
		}

		[SecurityPermission(SecurityAction.LinkDemand, Unrestricted = true)]
		public void Show(bool autoClose)
		{
			base.Show(autoClose);
			// If no window matches that class and title, the splash screen stays shown but is not
			// reordered.
			ArrangeSplashWindow(NativeMethods.HWND_TOPMOST);
		}

		private static void ArrangeSplashWindow(IntPtr insertAfter)
		{
			var splashHwnd = NativeMethods.FindWindow("SplashScreen", "Please wait while the application opens");
			if (splashHwnd != IntPtr.Zero)
			{
				NativeMethods.SetWindowPos(splashHwnd, insertAfter, 0, 0, 0, 0, NativeMethods.SWP_NOMOVE | NativeMethods.SWP_NOSIZE);
			}
		}	
	}
}
