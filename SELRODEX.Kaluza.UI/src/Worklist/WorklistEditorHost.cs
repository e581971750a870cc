/*
 * Finds the visual elements of a worklist cell that a formula editor attaches to. For entries
 * whose container type is Protocol it uses the cell's own Canvas and TextBlock. Otherwise it uses
 * those inside the item container of one child, chosen from the entry's Children. The canvas's
 * Unloaded and LayoutUpdated events are re-raised as this host's events with the host as sender.
 * Font and position values are read from the label and canvas, so those must have been found
 * before they are read.
 */
using System;
using SELRODEX.Kaluza.UI.Common;
using Microsoft.Windows.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using DataGrid=Microsoft.Windows.Controls.DataGrid;
using DataGridCell = Microsoft.Windows.Controls.DataGridCell;

namespace SELRODEX.Kaluza.UI.Worklist
{
    public class WorklistEditorHost : IFormulaEditorHost
    {
        /// <summary>
        /// A value of -1 means the entry's own data set is edited; otherwise this is an index into
        /// Entry.Children.
        /// </summary>
        private int EditChildIndex;

        public WorklistEditorHost(WorklistEntry entry, DataGridCell cell, int compositeChildIndex)
        {
            Entry = entry;
            Cell = cell;

            if (entry.ContainerType == ContainerType.Protocol)
            {
                // Not a composite plot, so the properties of the grid can be used.
                Canvas = cell.FindVisualChild<Canvas>();
                Label = cell.FindVisualChild<TextBlock>();
                CompositeChildIndex = -1;
                EditChildIndex = -1;
            }
            else
            {
                // Composite plot so find the labels in the child array of the free-form plot.
                CompositeChildIndex = Math.Min(compositeChildIndex, entry.Children.Count - 1);
                // Example: a requested index of 5 with 3 children gives CompositeChildIndex 2 and
                // EditChildIndex 2. A requested index of -1 with 3 children gives -1 and 0. With
                // no children both are at most -1.
                EditChildIndex = entry.Children.Count > 0 ? Math.Max(0, CompositeChildIndex) : -1;
                var ic = cell.FindVisualChild<ItemsControl>();
                // With no ItemsControl or no child, Canvas and Label stay null, which
                // WorklistEditorContext.CreateEditor checks before opening.
                if (ic != null && EditChildIndex >= 0)
                {
                    // Composite plot so find the labels in the child array of the free-form plot.
                    var container = ic.ItemContainerGenerator.ContainerFromIndex(EditChildIndex);
                    Canvas = container.FindVisualChild<Canvas>();
                    Label = container.FindVisualChild<TextBlock>();
                }
            }
            if (Canvas != null)
            {
                // Use the handlers to report unload and layout events.
                Canvas.Unloaded += CanvasUnloaded;
                Canvas.LayoutUpdated += CanvasLayoutUpdated;
            }
        }

        // Cell-related stuff.
        public WorklistEntry Entry { get; private set; }
        public DataGridCell Cell { get; private set; }
        public Canvas Canvas { get; private set; }
        public TextBlock Label { get; private set; }
        public event RoutedEventHandler Unloaded;
        public event EventHandler LayoutUpdated;
        public int CompositeChildIndex { get; private set; }

        // IFormulaEditorHost properties.
        public DataSet DataSet { get { return EditChildIndex >= 0 ? Entry.Children[EditChildIndex].DataSet : Entry.DataSet; } }
        public string Formula { get { return DataSet.DisplayFormula; } }
        /// <summary>
        /// Returns the canvas bounds at the origin, grown by 2 on each side horizontally, and
        /// vertically by 2 for the entry's own label or 1 for a composite child. Example: a 100x20
        /// canvas gives (-2,-2,104,24) or (-2,-1,104,22).
        /// </summary>
        public Rect Position { get { var r = new Rect(Canvas.RenderSize); r.Inflate(2, EditChildIndex < 0 ? 2 : 1); return r; }}
        public FontFamily FontFamily { get { return Label.FontFamily; } }
        public FontStretch FontStretch { get { return Label.FontStretch; } }
        public FontStyle FontStyle { get { return Label.FontStyle; } }
        public FontWeight FontWeight { get { return Label.FontWeight; } }
        public double FontSize { get { return Label.FontSize; } }
        /// <summary>
        /// Fixed at 1, so the editor applies no scaling to the label.
        /// </summary>
        public double Scale { get { return 1; } }
        public UIElementCollection Children { get { return Canvas.Children; } }
        public bool Focus() { return Cell.Focus(); }

        #region Event-handlers

        private void CanvasLayoutUpdated(object sender, EventArgs e)
        {
            if (LayoutUpdated != null)
                LayoutUpdated(this, e);
        }

        private void CanvasUnloaded(object sender, RoutedEventArgs e)
        {
            if (Unloaded != null)
                Unloaded(this, e);
        }

        #endregion
    }
}
