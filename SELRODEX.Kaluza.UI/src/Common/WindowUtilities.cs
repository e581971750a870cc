/*
 * Reads window geometry and display scaling for a WPF visual and reaches the application's main
 * window. GetWindowRect takes the native window bounds in device pixels and maps both corners into
 * device-independent units. GetResolution measures the device transform to find pixels per inch,
 * and GetDpiMultiplier turns that into a scale factor relative to 96. The main-window helpers act
 * only when called on the application's dispatcher thread.
 */
#region

using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using SELRODEX.Kaluza.Core;
using System.Security.Permissions;

#endregion

namespace SELRODEX.Kaluza.UI.Common
{
	public static class WindowUtilities
	{
		[EnvironmentPermissionAttribute(SecurityAction.Demand, Unrestricted = true)]
		public static Rect GetWindowRect(Visual visual)
		{
			// The visual must be shown in an HwndSource-backed window for its native handle to be
			// read.
			var ptr = ((HwndSource)PresentationSource.FromVisual(visual)).Handle;

			NativeMethods.RECT r;
			NativeMethods.GetWindowRect(ptr, out r);

			// Converts device pixels to WPF units; at 144 DPI, 150 pixels become 100 units.
			var transformFromDevice = PresentationSource.FromVisual(visual).CompositionTarget.TransformFromDevice;

			return new Rect
				(
				transformFromDevice.Transform(new Point(r.Left, r.Top)),
				transformFromDevice.Transform(new Point(r.Right, r.Bottom))
				);
		}

		[EnvironmentPermissionAttribute(SecurityAction.Demand, Unrestricted = true)]
		public static Point GetResolution(Visual visual)
		{
			// Returned unchanged when the visual has no presentation source.
			var resolution = new Point(120.0, 120.0);
			var presentationSource = PresentationSource.FromVisual(visual);
			if (presentationSource == null)
			{
				return resolution;
			}

			var compositionTarget = presentationSource.CompositionTarget;
			var dpiConverter = compositionTarget.TransformToDevice;
			var dpiTransform = new MatrixTransform(dpiConverter);
			var origin = new Point(0.0, 0.0);
			origin = dpiTransform.Transform(origin);

			// Mapping 96 units (one inch) and subtracting the mapped origin gives pixels per inch;
			// at 150% scaling 96 maps to 144.
			var renderpoint = new Point(96.0, 96.0);
			renderpoint = dpiTransform.Transform(renderpoint);

			resolution.X = renderpoint.X - origin.X;
			resolution.Y = renderpoint.Y - origin.Y;

			return resolution;
		}

		[EnvironmentPermissionAttribute(SecurityAction.Demand, Unrestricted = true)]
		public static double GetDpiMultiplier(this Visual visual)
		{
			var multiplier = 1.0;
			var resolution = GetResolution(visual);

			// Only the vertical resolution is used; 144 gives 1 + 48/96 = 1.5.
			if (resolution.Y != 96.0)
			{
				multiplier += (resolution.Y - 96.0) / 96.0;
			}

			return multiplier;
		}

		public static void FocusMainframeWindow()
		{
			if (Application.Current != null && Application.Current.Dispatcher == Dispatcher.CurrentDispatcher)
			{
				Application.Current.MainWindow.Focus();
			}
		}

		public static IntPtr AppHandle
		{
			get
			{
				// Returns IntPtr.Zero when there is no application or when called off its
				// dispatcher thread.
				if (Application.Current != null && Application.Current.Dispatcher == Dispatcher.CurrentDispatcher)
				{
					WindowInteropHelper helper = new WindowInteropHelper(Application.Current.MainWindow);
					return helper.Handle;
				}
				return IntPtr.Zero;
			}
		}
	}
}
