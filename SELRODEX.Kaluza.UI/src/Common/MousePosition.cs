namespace SELRODEX.Kaluza.UI.Common
{
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media;
    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model;
    using System.Security.Permissions;

    /// <summary>
    /// Provides the opportunities to retrieve the mouse's coordinate.
    /// </summary>
    public class MousePosition
    {
        private Point _ScreenPoint;

        /// <summary>
        /// Wraps a mouse state: mouse position, button state.
        /// </summary>
        /// <param name="screenPoint">The screen point observed.</param>
        protected MousePosition(Point screenPoint)
        {
            _ScreenPoint = screenPoint;
        }

        /// <summary>
        /// Gets the Point from screen.
        /// </summary>
        /// <param name="relativeTo">Reference to the screen point.</param>
        /// <returns>A Point from relateTo parameter.</returns>
        public virtual System.Windows.Point GetPosition(System.Windows.Media.Visual relativeTo)
        {
            // throws an exception if screen point cannot be found in relativeTo;
            return relativeTo.PointFromScreen(_ScreenPoint);
        }
        
        /// <summary>
        /// Gets or sets the point on screen.
        /// </summary>
        /// <value>The screen point.</value>
        public virtual Point ScreenPoint
        {
            get 
            {
                return _ScreenPoint; 
            }
            set 
            {
                _ScreenPoint = value; 
            }
        }

        /// <summary>
        /// Get the mouse's button state.
        /// </summary>
        /// <param name="mouseButton">The mouse button.</param>
        /// <returns>The Mouse button's state.</returns>
        public static MouseButtonState GetButtonState(MouseButton mouseButton)
        {
            // An unlisted button leaves vk at 0.
            int vk = 0;
            switch (mouseButton)
            {
                case MouseButton.Left:
                    vk = NativeMethods.VK_LBUTTON;
                    break;
                case MouseButton.Middle:
                    vk = NativeMethods.VK_MBUTTON;
                    break;
                case MouseButton.Right:
                    vk = NativeMethods.VK_RBUTTON;
                    break;
                case MouseButton.XButton1:
                    vk = NativeMethods.VK_XBUTTON1;
                    break;
                case MouseButton.XButton2:
                    vk = NativeMethods.VK_XBUTTON2;
                    break;
            }

            // The high-order bit is set if the specified key is down; it is tested via 0x8000.
            return ((NativeMethods.GetKeyState(vk) & 0x8000) == 0)
                        ? MouseButtonState.Released
                        : MouseButtonState.Pressed;
        }

        /// <summary>
        /// Query the mouse current position.
        /// </summary>
        /// <returns>The mouse current position.</returns>
        public static MousePosition GetMousePosition()
        {
            // Captures the cursor position at call time; the snapshot does not follow later moves.
            return new MousePosition(CurrentScreenPoint);
        }

        /// <summary>
        /// Query the mouse current position relative to visual.
        /// </summary>
        /// <param name="relativeTo">The visual target.</param>
        /// <returns>The mouse current position relative to visual.</returns>
        public static Point GetMousePosition(System.Windows.Media.Visual relativeTo)
        {
            return relativeTo.PointFromScreen(CurrentScreenPoint);
        }

        /// <summary>
        /// Gets the current WPF screen point.
        /// </summary>
        /// <value>The current WPF screen point.</value>
        public static Point CurrentScreenPoint
        {
            get
            {
                NativeMethods.Win32Point w32Mouse = new NativeMethods.Win32Point();
                // GetCursorPos returns physical screen pixels; its result is not checked, so on
                // failure the point stays at 0,0.
                NativeMethods.GetCursorPos(ref w32Mouse);
                return new Point(w32Mouse.X, w32Mouse.Y);
            }
        }



        /// <summary>
        /// Gets the current screen point.
        /// </summary>
        /// <param name="source">Current base visual.</param>
        /// <returns>
        /// X - the screen point X coordinate if the call is successful; otherwise 0
        /// Y - the screen point Y coordinate if the call is successful; otherwise 0
        /// </returns>
        [EnvironmentPermission(System.Security.Permissions.SecurityAction.Demand, Unrestricted = true)]
        public static Point CurrentWpfScreenPoint(PresentationSource source)
        {
            // Converts device pixels into device-independent units using the source's DPI
            // transform.
            return source.CompositionTarget.TransformFromDevice.Transform(CurrentScreenPoint);
        }
    }
}
