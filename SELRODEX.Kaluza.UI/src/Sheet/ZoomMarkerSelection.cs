/*
 * Records a selection of zoom markers on one sheet item as plain identifiers (a worklist index, a
 * sheet node ID and the marker names) instead of object references, so it can be serialized and
 * resolved again against a model later. The factory methods check that all markers share one
 * owning sheet item and derive the indices from it. GetMarkers, GetProtocol and GetSheet look
 * those identifiers up in an AnalysisModel and throw when the model or node does not fit. The
 * linear subclass exposes the same markers as linear-coordinate items.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;

namespace SELRODEX.Kaluza.UI.Sheet
{
    [Serializable]
    public class ZoomMarkerSelection : BaseSelection, IProtocolSelection
    {
        #region Constructor
        /// <summary>
        /// Marker names are stored from ToString and later resolved with FindByName, so lookups
        /// depend on ToString giving the name FindByName expects.
        /// </summary>
        public ZoomMarkerSelection(IPresenter presenter, int worklistIndex, SheetItemNode node, IEnumerable<ZoomInMarker> markers)
            : base(presenter)
        {
            _MarkerNames = markers.ConvertAll(a => a.ToString());
            _NodeIdentifier = node.ID;
            _WorklistIndex = worklistIndex;
        }
        #endregion Constructor

        #region public Quick query members, as per ISelection interface
        private int _WorklistIndex;
        public int WorklistIndex
        {
            get
            {
                return _WorklistIndex;
            }

            set
            {
                _WorklistIndex = value;
            }
        }

        public int Count
        {
            get { return _MarkerNames.Count; }
        }

        private int _NodeIdentifier;
        public int NodeIdentifier
        {
            get
            {
                return _NodeIdentifier;
            }

            set
            {
                _NodeIdentifier = value;
            }
        }
        #endregion public Quick query members, as per ISelection interface

        #region Factory methods

        /// <summary>
        /// Create selection from markers
        /// </summary>
        public static ZoomMarkerSelection CreateMarkerSelection(IPresenter presenter, ZoomInMarker marker)
        {
            // A null marker returns null here instead of throwing, unlike the linear subclass's
            // factory.
            if (marker == null)
            {
                return null;
            }

            return CreateZoomMarkerSelection(presenter, new List<ZoomInMarker> { marker });
        }

        public static ZoomMarkerSelection CreateZoomMarkerSelection(IPresenter presenter, IEnumerable<ZoomInMarker> markers)
        {
            if (markers == null)
            {
                throw new ArgumentNullException("markers");
            }

            // An empty sequence is rejected. The markers sequence is enumerated again by All and
            // by the constructor.
            ZoomInMarker marker = markers.FirstOrDefault();

            if (marker == null)
            {
                throw new InvalidOperationException(Properties.Resources.Sheet_Exception_EmptySelection);
            }

            // The owning sheet item is the marker owner's owner. Every marker must share it, so
            // that one node and one worklist index describe the whole selection.
            SheetItem item = marker.Owner.Owner;

            if (!markers.All(a => a.Owner.Owner == item))
            {
                throw new InvalidOperationException(Properties.Resources.Sheet_Exception_InvalidSelection);
            }

            // The worklist index is the position of the item's protocol owner in the analysis
            // worklist.
            int wIndex = item.Protocol.Analysis.Worklist.IndexOf(item.Protocol.Owner);

            return new ZoomMarkerSelection(presenter: presenter, worklistIndex: wIndex, node:item.Owner, markers: markers);
        }

        #endregion Factory methods
            
        /// <summary>
        /// Marker names in the order given, which IsSameSelection compares position by position.
        /// </summary>
        protected List<string> _MarkerNames;

        /// <summary>
        /// Find our original selection.
        /// </summary>
        public IEnumerable<ZoomInMarker> GetMarkers(IModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            AnalysisModel analysisModel = model as AnalysisModel;

            if (analysisModel == null)
            {
                throw new InvalidOperationException(Properties.Resources.Sheet_Exception_InvalidModel);
            }

            // Worklist index and node ID must both still be valid in the given model; a missing
            // node leaves the item null for the check below.
            SheetItemNode _SelectedNode = analysisModel.Worklist[this._WorklistIndex].Protocol.Sheets.FindNode(this._NodeIdentifier);
            SheetItem _SelectedItem = _SelectedNode == null ? null : _SelectedNode.Item;

            if (_SelectedItem == null)
            {
                throw new InvalidOperationException(Properties.Resources.Sheet_Exception_InvalidNodeReference);
            }

            // This is an iterator, so the null and model checks above run only when enumeration
            // starts, not when GetMarkers is called. Each stored name yields whatever FindByName
            // returns for it.
            foreach (string markerName in this._MarkerNames)
            {
                yield return _SelectedItem.ZoomMarkers.FindByName(markerName);
            }
        }

        /// <summary>
        /// Get a same-worklist protocol referenced by us.
        /// </summary>
        public Protocol GetProtocol(IModel model)
        {
            AnalysisModel analysisModel = model as AnalysisModel;

            if (analysisModel == null)
            {
                throw new InvalidOperationException(Properties.Resources.Sheet_Exception_InvalidModel);
            }

            // A null model throws InvalidOperationException here, because the as-cast yields null;
            // GetMarkers throws ArgumentNullException in that case instead.
            return analysisModel.Worklist[_WorklistIndex].Protocol;
        }

        /// <summary>
        /// Get the same-worklist protocol referenced by us.      
        /// </summary>
        public IEnumerable<Protocol> GetAssociatedProtocols(IModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            AnalysisModel m = model as AnalysisModel;

            if (m == null)
            {
                throw new InvalidOperationException("invalid model");
            }

            // Always a one-element list holding the protocol at WorklistIndex.
            return new List<Protocol> { m.Worklist[this.WorklistIndex].Protocol };
        }

        public SELRODEX.Kaluza.Model.Sheet GetSheet(IModel model)
        {
            AnalysisModel analysisModel = model as AnalysisModel;

            if (analysisModel == null)
            {
                throw new InvalidOperationException(Properties.Resources.Sheet_Exception_InvalidModel);
            }

            // Only the node has to exist here; unlike GetMarkers, its item is not checked.
            SheetItemNode node = analysisModel.Worklist[_WorklistIndex].Protocol.Sheets.FindNode(_NodeIdentifier);

            if (node == null)
            {
                throw new InvalidOperationException(Properties.Resources.Sheet_Exception_InvalidNodeReference);
            }

            return node.Sheet;
        }

        /// <summary>
        /// Equal only to another ZoomMarkerSelection, including the linear subclass, with the same
        /// worklist index, the same node ID and the same marker names in the same order.
        /// </summary>
        public override bool IsSameSelection(ISelection otherSelection)
        {
            ZoomMarkerSelection cast = otherSelection as ZoomMarkerSelection;

            if (cast == null)
            {
                return false;
            }

            if (this._WorklistIndex != cast._WorklistIndex ||
                this._NodeIdentifier != cast._NodeIdentifier ||
                this._MarkerNames.Count != cast._MarkerNames.Count)
            {
                return false;
            }

            for (int i = 0; i < this._MarkerNames.Count; i++)
            {
                if (this._MarkerNames[i] != cast._MarkerNames[i])
                {
                    return false;
                }
            }

            return true;
        }

        public override void Highlight()
        {
            //Not needed, we dont save the sheet selection
        }
    }

    [Serializable]
    public class LinearZoomMarkerSelection : ZoomMarkerSelection, ILinearCoordinatesSelection
    {
        #region Constructor

        /// <summary>
        /// Private, so instances are created only through the factory methods.
        /// </summary>
        LinearZoomMarkerSelection(IPresenter presenter, int worklistIndex, SheetItemNode node, IEnumerable<ZoomInMarker> markers)
            : base(presenter, worklistIndex, node, markers)
        {
            this._MarkerNames = markers.ConvertAll(a => a.ToString());
            this.NodeIdentifier = node.ID;
            this.WorklistIndex = worklistIndex;
        }
        #endregion Constructor

        #region Factory methods

        /// <summary>
        /// A null marker throws ArgumentNullException here, whereas the base factory returns null.
        /// </summary>
        public static LinearZoomMarkerSelection CreateMarkerSelection(IPresenter presenter, ZoomInMarker marker)
        {
            if(marker == null)
            {
                throw new ArgumentNullException("marker");
            }
            
            return CreateRectZoomMarkerSelection(new List<ZoomInMarker>() { marker }, presenter);
        }

        public static LinearZoomMarkerSelection CreateRectZoomMarkerSelection(IList<ZoomInMarker> markers, IPresenter presenter)
        {
            if (markers == null)
            {
                throw new ArgumentNullException("markers");
            }
                        
            ZoomInMarker marker = markers.FirstOrDefault();
            if (marker == null)
            {
                throw new InvalidOperationException(Properties.Resources.Sheet_Exception_EmptySelection);
            }

            SheetItem item = marker.Owner.Owner;

            if (!markers.All(a => a.Owner.Owner == item))
            {
                throw new InvalidOperationException(Properties.Resources.Sheet_Exception_InvalidSelection);
            }

            int wIndex = item.Protocol.Analysis.Worklist.IndexOf(item.Protocol.Owner);

            return new LinearZoomMarkerSelection(presenter, wIndex, item.Owner, markers);
        }

        #endregion Factory methods

        /// <summary>
        /// Declares Count again on this class with the same value as the base property.
        /// </summary>
        public int Count
        {
            get { return _MarkerNames.Count; }
        }

        public IEnumerable<ILinearCoordinates> GetILinearCoordinatesItems(IModel model)
        {
            // Reuses GetMarkers, so the same deferred checks apply. Each marker must implement
            // ILinearCoordinates, or the cast throws InvalidCastException during enumeration.
            return this.GetMarkers(model).Cast<ILinearCoordinates>();
        }

        /// <summary>
        /// Get the name of the first marker
        /// </summary>
        public string FirstName
        {
            // Throws ArgumentOutOfRangeException if the name list is empty; the factories reject
            // empty input, so instances created through them always have a first name.
            get {return _MarkerNames[0];}
        }
    }
}
