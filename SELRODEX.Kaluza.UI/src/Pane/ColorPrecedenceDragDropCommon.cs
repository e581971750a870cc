using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.DragDropUtilities;
using SELRODEX.Kaluza.UI.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SELRODEX.Kaluza.UI.Pane
{

    /// <summary>
    /// class that contains code shared between ColorPrecedenceView and ProtocolView in Worklist pane
    /// </summary>
    public static class ColorPrecedenceDragDropCommon
    {
        /// <summary>
        /// Determines whether drag should be processed
        /// </summary>
        /// <param name="dragged"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        public static bool IsDraggable(DependencyObject dragged, ListBox source)
        {
            // A drag may start only from an item inside this same list box, and never while its
            // name is being edited.
            if (dragged == null || source == null)
            {
                return false;
            }

            var textBox = dragged.FindVisualParent<TextBox>();
            // A text box that has captured the mouse means text is being selected or edited there.
            if (textBox != null && textBox.IsMouseCaptureWithin)
            {
                // Cannot drag if user is trying to edit the gate name with the TextBox
                return false;
            }

            ListBox theListBox = dragged.FindVisualParent<ListBox>();
            // Items dragged from nested or other list boxes are refused.
            if (theListBox == source && dragged.FindVisualParent<ListBoxItem>() != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// return valid drop effects
        /// </summary>
        /// <param name="info"></param>
        /// <param name="adornerLayerSource"></param>
        /// <param name="threshold"></param>
        /// <returns></returns>
        public static DragDropEffects IsValidDragData(IDragDropManagerEventInfo info, UIElement adornerLayerSource, double threshold)
        {
            // Only gate drag data is accepted; any other payload gives no effect.
            if (!info.Data.GetDataPresent(typeof(GateDragData)))
            {
                return DragDropEffects.None;
            }

            Point dropLocation = info.GetPosition(adornerLayerSource);
            // The drop point may lie up to threshold units outside the element on each side. For
            // example, with a width of 200 and a threshold of 10, X values from -10 to 210 are
            // accepted.
            if (dropLocation.X < -threshold ||
                dropLocation.X > (adornerLayerSource.RenderSize.Width + threshold) ||
                dropLocation.Y < -threshold ||
                dropLocation.Y > (adornerLayerSource.RenderSize.Height + threshold))
            {
                return DragDropEffects.None;
            }

            GateDragData gateData = info.Data.GetData(typeof(GateDragData)) as GateDragData;
            // Drag data that carries an expression is refused; only plain gate name lists can be
            // moved.
            if (!string.IsNullOrEmpty(gateData.Expression))
            {
                return DragDropEffects.None;
            }

            // Dropping reorders gates in place, so the only effect offered is Move.
            return DragDropEffects.Move;
        }

        /// <summary>
        /// Makes a DataObject to be used for drag drop operation
        /// </summary>
        /// <param name="dragged"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        public static DataObject GetDataObject(DependencyObject dragged, ListBox source)
        {
            if (dragged == null || source == null)
            {
                return null;
            }

            // Returns null rather than throwing, so callers can treat null as meaning no drag.
            if (!IsDraggable(dragged, source))
            {
                return null;
            }

            if (source.SelectedItems.Count == 0)
            {
                return null;
            }

            var nameSet = new Collection<string>();
            // The data set index is taken from the first selected gate only; all selected gates
            // are assumed to share it.
            var dataSetIndex = ((ObservableGate)source.SelectedItems[0]).DataSetIndex;
            foreach (object obj in source.SelectedItems)
            {
                ObservableGate gate = (ObservableGate)obj;
                // Names are added in selection order, which becomes the order of the gates when
                // they are moved.
                nameSet.Add(gate.Name);
            }

            return new DataObject(new GateDragData(dataSetIndex, nameSet));
        }

        /// <summary>
        /// Makes a feedback text for drag adorner from given names
        /// </summary>
        /// <param name="names"></param>
        /// <returns></returns>
        public static DragFeedbackText MakeDragFeedbackText(IEnumerable<string> names)
        {
            string dragText = "";
            int count = names.Count();
            // Shows the gate's name for a single gate, and only the count for zero or several
            // gates.
            if (count == 1)
            {
                dragText = string.Format(
                    CultureInfo.CurrentCulture,
                    Resources.ColorPrec_DraggingOneStringFormat,
                    names.First());
            }
            else
            {
                dragText = string.Format(
                     CultureInfo.CurrentCulture,
                     Resources.ColorPrec_DraggingMultipleStringFormat,
                     count.ToString(CultureInfo.CurrentCulture));
            }

            return new DragFeedbackText(dragText);
        }
    }
}
