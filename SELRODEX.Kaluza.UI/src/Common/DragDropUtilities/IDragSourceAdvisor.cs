using System.Windows;

namespace SELRODEX.Kaluza.UI.Common.DragDropUtilities
{
    /// <summary>
    /// Decides what may be dragged from an element registered with the DragDropManager and with
    /// what data.
    /// </summary>
    public interface IDragSourceAdvisor
    {
        /// <summary>
        /// Gets the effects the source supports.
        /// </summary>
        DragDropEffects SupportedEffects { get; }

        /// <summary>
        /// Gets whether the element under the mouse may be dragged.
        /// </summary>
        bool IsDraggable(DependencyObject dragged);

        /// <summary>
        /// Gets the data object for the dragged element.
        /// </summary>
        DataObject GetDataObject(DependencyObject dragged);

        /// <summary>
        /// Called once the drag starts.
        /// </summary>
        void DragStarting(DependencyObject dragged, IDataObject dragObject, Point startPoint);

        /// <summary>
        /// Called when the drag ends, with the final effects.
        /// </summary>
        void DragFinished(DependencyObject dragged, DragDropEffects finalEffects);
    }
}
