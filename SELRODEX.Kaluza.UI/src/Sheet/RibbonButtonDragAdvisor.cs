using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Common.DragDropUtilities;
using SELRODEX.Kaluza.UI.Sheet.Output;
using SELRODEX.Kaluza.UI.Sheet.Tools;
using DevComponents.WpfRibbon;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// This is a drag advisor specifically written for the ribbon <see cref="ButtonDropDown"/> controls
    /// in particular the Available items collection.  
    /// </summary>
    /// <remarks>
    /// This code allows items in the available
    /// items collection to indicate supported drag affects and drag drop information for serialization is
    /// provided to add items back to the sheet.
    /// </remarks>
    public class RibbonButtonDragAdvisor : IDragSourceAdvisor
    {
        private Ribbon _Ribbon;

        /// <summary>
        /// Create a new instance of the ribbon button drag advisor.
        /// </summary>
        /// <param name="ribbon">The ribbon used for the drag drop</param>
        /// <remarks>
        /// This constructor registers this advisor as the drag source advisor of the ribbon.
        /// </remarks>
        public RibbonButtonDragAdvisor(Ribbon ribbon)
        {
            _Ribbon = ribbon;
            // Registration happens in the constructor, so each instance stays attached to the
            // ribbon until Detach is called.
            DragDropManager.RegisterDragSourceAdvisor(_Ribbon, this);
        }

        /// <summary>
        /// This is a public interface method that unregisters this advisor from the ribbon
        /// and releases the ribbon.
        /// </summary>
        public void Detach()
        {
            // Clears the ribbon reference after unregistering; calling any method that needs the
            // ribbon afterwards would use null.
            DragDropManager.UnregisterDragSourceAdvisor(_Ribbon);
            _Ribbon = null;
        }

        #region IDragSourceAdvisor Members

        /// <summary>
        /// This method determines which items are draggable, in this case, the items from the
        /// Available items collection of the ribbon
        /// </summary>
        /// <param name="dragged">The dependency object being dragged (instance of <see cref="ButtonDropDown"/></param>
        /// <returns>True if the item is draggable, false otherwise</returns>
        /// <remarks>
        /// Items in the available collection can be dragged only if they are an add command and the ribbon is not
        /// minimized
        /// </remarks>
        public bool IsDraggable(DependencyObject dragged)
        {
            // The drag can start on any element inside the button template, so the owning
            // ButtonDropDown is looked up; anything outside one is never draggable.
            ButtonDropDown button = dragged.FindVisualParent<ButtonDropDown>();
            if (button == null)
            {
                return false;
            }
            // Walks the logical Parent chain rather than the visual tree to find the enclosing
            // ribbon; if none is found the button is still allowed to drag.
            FrameworkElement d = button;
            Ribbon ribbon = d as Ribbon;
            while (ribbon == null && d != null)
            {
                d = d.Parent as FrameworkElement;
                ribbon = d as Ribbon;
            }

            // Only buttons bound to the add-sheet-item command qualify, and nothing drags while
            // the ribbon is minimized.
            return (ribbon == null || !ribbon.IsMinimized) && button.Command == SheetCommands.AddSheetItemCommand;
        }

        /// <summary>
        /// This property specifies the valid drag operations supported.  In this case, the only allowed 
        /// option is to copy items to the ribbon.
        /// </summary>
        public DragDropEffects SupportedEffects
        {
            get
            {
                return DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// This method builds the data object used in the drag drop operation.  The serialized item used
        /// for recalculation the graphics control is created and the drag visual set to display during
        /// the drag drop operation.
        /// </summary>
        /// <param name="dragged">The dependency object dragged (instance of <see cref="ButtonDropDown"/></param>
        /// <returns>The serialized item representing the button dragged.</returns>
        public DataObject GetDataObject(DependencyObject dragged)
        {
            ButtonDropDown button = dragged.FindVisualParent<ButtonDropDown>();
            // Assumes the button's Image is an Image element; the drag visual copies its source
            // and size so the preview matches the button icon.
            Image image = button.Image as Image;
            BaseDragDropTool.DragVisual = new Image { Source = image.Source, Height = image.Height, Width = image.Width };

            // CommandParameter must be a SheetItemType, otherwise the cast throws and no drag data
            // is produced.
            SheetItemSerializedData data = new SheetItemSerializedData((SheetItemType)button.CommandParameter);
            return new DataObject(data);
        }

        /// <summary>
        /// This method is called after the drag operation is completed.  The drag visual is cleared.
        /// </summary>
        public void DragFinished(DependencyObject dragged, DragDropEffects finalEffects)
        {
            // The drag visual is static and shared, so it is cleared whatever the final effect was
            // to stop it showing on the next drag.
            BaseDragDropTool.DragVisual = null;
        }

        /// <summary>
        /// This method is called before the drag operation begins, in this case, nothing
        /// needs to be performed.
        /// </summary>
        public void DragStarting(DependencyObject dragged, IDataObject dragObject, Point startPoint)
        {
        }

        #endregion

    }
}
