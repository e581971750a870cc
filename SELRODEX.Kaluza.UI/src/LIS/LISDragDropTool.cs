/*
 * Acts as the drop target for the LIS preview. It accepts only drags carrying
 * SheetItemSerializedData. On drop, it adds each dragged sheet node as a plot to the export item
 * of the first selected worklist entry. OnDragEnter creates the feedback text visual, and
 * DropTargetMessageLoop keeps its position relative to the preview container. The drag and drop
 * feedback properties both return that same visual and point. Model must be assigned before a drop
 * completes, since OnDropCompleted reads the worklist from it.
 */
#region Using Directives

using System.Linq;

using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.DragDropUtilities;
using SELRODEX.Kaluza.UI.Sheet.Output;

#endregion Using Directives

namespace SELRODEX.Kaluza.UI.LIS
{
    public class LISDragDropTool : IDropTargetAdvisor
    {
        #region Properties and Constructor

        private Visual _DragVisual;
        private Point _DragVisualLocation;
        private UIElement _LISPreviewContainer;

        /// <summary>
        /// Read only in OnDropCompleted; the constructor does not set it.
        /// </summary>
        private AnalysisModel _Model;

        public AnalysisModel Model
        {
            set { _Model = value; }
            get { return _Model; }
        }

        public LISDragDropTool(UIElement lispreviewcontainer)
        {
            _LISPreviewContainer = lispreviewcontainer;
        }

        #endregion

        #region IDropTargetAdvisor

        public DragDropEffects IsValidDragData(IDragDropManagerEventInfo info)
        {
            SheetItemSerializedData nodeData = info.Data.GetData(typeof(SheetItemSerializedData)) as SheetItemSerializedData;
            if (null == nodeData)
            {
                return DragDropEffects.None;
            }

            // Any drag carrying sheet node data is offered all three effects, and the chosen
            // effect does not change how the drop is handled.
            return DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link;
        }

        public void OnDropCompleted(IDragDropManagerEventInfo info)
        {
            SheetItemSerializedData nodeData = info.Data.GetData(typeof(SheetItemSerializedData)) as SheetItemSerializedData;
            if (null == nodeData)
            {
                return;
            }

            //A dragging may contain a number of plots, we need export all of them
            for (int i = 0; i < nodeData.NodeIds.Count; i++)
            {
                int nodeid = nodeData.NodeIds[i];
                // The entry is fetched again for every node id, and each node is resolved against
                // that entry's protocol sheets.
                var entry = _Model.Worklist.SelectedEntries.FirstOrDefault();

                var node = entry.Protocol.Sheets.FindNode(nodeid);
                var plotname = LISImageUtilities.GetPlotName(node.Item);
                var exportitem = LISPreviewData.GetExportItem(entry.UniqueId);
                // A missing export item ends the whole loop, so later node ids in the same drop
                // are not added either.
                if (null == exportitem)
                {
                    return;
                }

                exportitem.AddPlot(plotname, nodeid);
            }
        }

        public Visual DragVisualFeedback
        {
            get { return _DragVisual; }
        }

        public Visual DropVisualFeedback
        {
            get { return _DragVisual; }
        }

        public Point DragVisualLocation
        {
            get { return _DragVisualLocation; }
        }

        public Point DropVisualLocation
        {
            get { return _DragVisualLocation; }
        }

        public UIElement AdornerLayerSource
        {
            get { return _LISPreviewContainer; }
        }

        public void OnDragEnter(IDragDropManagerEventInfo info)
        {
            // A new feedback visual is built on every entry, and OnDragLeave leaves the last one
            // in place.
            _DragVisual = new DragFeedbackText(Properties.Resources.LIS_Preview_DragPlot_Hint);
        }

        public void OnDragLeave(IDragDropManagerEventInfo info)
        {

        }

        public void DropTargetMessageLoop(IDragDropManagerEventInfo info)
        {
            // The position is taken relative to the preview container, which is also the adorner
            // layer source, so the feedback is placed in that container's coordinates.
            _DragVisualLocation = info.GetPosition(_LISPreviewContainer);
        }

        #endregion IDropTargetAdvisor
    }
}
