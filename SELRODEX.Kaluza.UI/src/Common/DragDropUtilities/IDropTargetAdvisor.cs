using System.Windows;
using System.Windows.Media;

namespace SELRODEX.Kaluza.UI.Common.DragDropUtilities
{
    /// <summary>
    /// Decides what an element registered with the DragDropManager accepts and shows while data
    /// is dragged over it.
    /// </summary>
    public interface IDropTargetAdvisor
    {
        /// <summary>
        /// Gets the element whose adorner layer shows the feedback.
        /// </summary>
        UIElement AdornerLayerSource { get; }

        /// <summary>
        /// Gets the visual that follows the mouse.
        /// </summary>
        Visual DragVisualFeedback { get; }

        /// <summary>
        /// Gets the visual that marks the drop place.
        /// </summary>
        Visual DropVisualFeedback { get; }

        /// <summary>
        /// Gets the location of the drag visual.
        /// </summary>
        Point DragVisualLocation { get; }

        /// <summary>
        /// Gets the location of the drop visual.
        /// </summary>
        Point DropVisualLocation { get; }

        /// <summary>
        /// Gets the effects the target accepts for the dragged data.
        /// </summary>
        DragDropEffects IsValidDragData(IDragDropManagerEventInfo info);

        /// <summary>
        /// Called when the drag enters the target.
        /// </summary>
        void OnDragEnter(IDragDropManagerEventInfo info);

        /// <summary>
        /// Called when the drag leaves the target.
        /// </summary>
        void OnDragLeave(IDragDropManagerEventInfo info);

        /// <summary>
        /// Called on every drag event over the target.
        /// </summary>
        void DropTargetMessageLoop(IDragDropManagerEventInfo info);

        /// <summary>
        /// Called when the data is dropped.
        /// </summary>
        void OnDropCompleted(IDragDropManagerEventInfo info);
    }
}
