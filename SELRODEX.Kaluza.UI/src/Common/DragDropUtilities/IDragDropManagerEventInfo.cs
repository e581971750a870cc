using System.Windows;
using System.Windows.Media;

namespace SELRODEX.Kaluza.UI.Common.DragDropUtilities
{
    /// <summary>
    /// What the DragDropManager tells a drop target about one drag event.
    /// </summary>
    public interface IDragDropManagerEventInfo
    {
        /// <summary>
        /// Gets the position of the mouse relative to a specified element.
        /// </summary>
        Point GetPosition(Visual relativeTo);

        /// <summary>
        /// Gets or sets the effects of the drop.
        /// </summary>
        DragDropEffects Effects { get; set; }

        /// <summary>
        /// Gets the data of the drag.
        /// </summary>
        IDataObject Data { get; }

        /// <summary>
        /// Gets or sets the tag that marks which part of the drop target is used.
        /// </summary>
        object Tag { get; set; }

        /// <summary>
        /// Gets the start point of the drag relative to an element, or null when the drag began
        /// outside the application.
        /// </summary>
        Point? GetDragStartPoint(Visual relativeTo);
    }
}
