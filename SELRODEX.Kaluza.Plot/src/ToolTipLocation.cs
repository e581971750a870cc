using System.Windows;


namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    /// A rectangular region on a host together with the message to show
    /// as a tool tip while the mouse hovers over it
    /// </summary>
    public class ToolTipLocation
    {
        /// <summary>
        /// Bounds is tested with Rect.Contains in mouse coordinates relative to the host.
        /// </summary>
        public ToolTipLocation(Rect bounds, string message)
        {
            Bounds = bounds;
            Message = message;
        }

        /// <summary>
        /// These overloads only build the Rect; width and height must not be negative, or Rect
        /// throws.
        /// </summary>
        public ToolTipLocation(Point point, double width, double height, string message)
            : this(new Rect(point.X, point.Y, width, height), message)
        {
        }

        public ToolTipLocation(double x, double y, double width, double height, string message)
            : this(new Rect(x, y, width, height), message)
        {
        }

        /// <summary>
        /// Gets the region covered by this location
        /// </summary>
        public Rect Bounds { get; private set; }

        /// <summary>
        /// Gets the message shown as the tool tip
        /// </summary>
        public string Message { get; private set; }
    }
}
