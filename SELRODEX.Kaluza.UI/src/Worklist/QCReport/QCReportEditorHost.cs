/*
 * Adapts one cell of the QC report grid so the formula editor can be placed over it. The
 * constructor finds the cell's Canvas and TextBlock and fixes which data set the edit targets.
 * Position, Children and the font properties are then read from that canvas and label, and the
 * canvas's Unloaded and LayoutUpdated events are raised again with the host as sender. DataSet,
 * Formula and Position all depend on EditChildIndex, which the constructor sets once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Windows.Controls;
using DataGridCell = Microsoft.Windows.Controls.DataGridCell;

using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Worklist.QCReport
{
    public class QCReportEditorHost : IFormulaEditorHost
    {
        /// <summary>
        /// The row's child of the QC container, whose data set DataSet, Position and Formula
        /// refer to; -1 for an entry without children, which refers to the entry itself.
        /// </summary>
        private int EditChildIndex;
        /// <summary>
        /// The cell's visual tree must already be built when the host is created, because both
        /// lookups below run only here.
        /// </summary>
        public QCReportEditorHost(WorklistEntry entry, DataGridCell cell, int compositeChildIndex)
        {
            Entry = entry;
            Cell = cell;

            // The canvas can be absent, so the event hookup below is guarded.
            Canvas = cell.FindVisualChild<Canvas>();
            Label = cell.FindVisualChild<TextBlock>();
            // Each row of the QC list is a child of the container, so the row's child index is
            // stored as the worklist stores a composite's.
            CompositeChildIndex = Math.Min(compositeChildIndex, entry.Children.Count - 1);
            EditChildIndex = CompositeChildIndex;
            if (Canvas != null)
            {
                // Both events are subscribed only when a canvas was found; the private handlers
                // re-raise them from the host.
                Canvas.Unloaded += CanvasUnloaded;
                Canvas.LayoutUpdated += CanvasLayoutUpdated;
            }
        }

        public WorklistEntry Entry { get; private set; }
        public DataGridCell Cell { get; private set; }
        public Canvas Canvas { get; private set; }
        public TextBlock Label { get; private set; }

        /// <summary>
        /// The edited row's child index, which the label action edits.
        /// </summary>
        public int CompositeChildIndex { get; private set; }
        /// <summary>
        /// A non-negative EditChildIndex selects that child's data set, and -1 selects the entry's
        /// own data set.
        /// </summary>
        public DataSet DataSet
        {
            get
            {
                if (EditChildIndex >= 0)
                {
                    return Entry.Children[EditChildIndex].DataSet;
                }

                return Entry.DataSet;
            }
        }

        public event RoutedEventHandler Unloaded;
        public event EventHandler LayoutUpdated;

        /// <summary>
        /// The formula shown for editing is the display form taken from the selected data set.
        /// </summary>
        public string Formula
        {
            get { return DataSet.DisplayFormula; }
        }

        public Rect Position
        {
            get
            {
                // For a 100 x 20 canvas and a child row, Inflate(2, 1) gives a rect at (-2, -1) of
                // 104 x 22; for the entry itself the height grows by 4 instead, giving 24.
                Rect position = new Rect(Canvas.RenderSize);
                position.Inflate(2, EditChildIndex < 0 ? 2 : 1);
                return position;
            }
        }

        /// <summary>
        /// The font properties all mirror the cell's TextBlock.
        /// </summary>
        public System.Windows.Media.FontFamily FontFamily
        {
            get { return Label.FontFamily; }
        }

        public System.Windows.FontStretch FontStretch
        {
            get { return Label.FontStretch; }
        }

        public System.Windows.FontStyle FontStyle
        {
            get { return Label.FontStyle; }
        }

        public System.Windows.FontWeight FontWeight
        {
            get { return Label.FontWeight; }
        }

        public double FontSize
        {
            get { return Label.FontSize; }
        }

        /// <summary>
        /// The host reports a fixed scale of 1.
        /// </summary>
        public double Scale
        {
            get { return 1; }
        }

        /// <summary>
        /// This is the canvas's own collection, so elements added through the host land on the
        /// cell's canvas.
        /// </summary>
        public UIElementCollection Children
        {
            get { return Canvas.Children; }
        }

        public bool Focus()
        {
            return Cell.Focus();
        }

        /// <summary>
        /// Listeners receive the host, not the canvas, as sender; the same holds for Unloaded
        /// below.
        /// </summary>
        private void CanvasLayoutUpdated(object sender, EventArgs e)
        {
            if (LayoutUpdated != null)
            {
                LayoutUpdated(this, e);
            }
        }

        private void CanvasUnloaded(object sender, RoutedEventArgs e)
        {
            if (Unloaded != null)
            {
                Unloaded(this, e);
            }
        }
    }
}
