/*
 * Records a selection of overlay layers as plain integers and resolves them back against a model
 * on each call. The integers are the worklist position, the sheet node ID and each layer's
 * position within its owner. The factories require a non-empty set of layers that all share one
 * overlay sheet item, because only one node ID is kept. Each lookup casts the model to
 * AnalysisModel, indexes the worklist and finds the node, throwing InvalidOperationException when
 * either step fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet
{
	/// <summary>Primary selection stored by Overlay flow diagram items</summary>
	[Serializable]
	public class OverlayLayerSelection : IDisplaysGatedEventsSelection, IEnumerable<int>
	{
		/// <summary>
		/// Each entry is a layer's position within its owner, in the order the layers were given.
		/// </summary>
		readonly List<int> _LayerIndexes;
		readonly int _NodeIdentifier;
		readonly int _WorklistIndex;

		private OverlayLayerSelection(int worklistIndex, SheetItemNode node, IEnumerable<OverlayLayer> layers)
		{
			 // FirstIndex with reference equality finds where each layer sits in its owner's
			 // collection.
			 _LayerIndexes = layers.ConvertAll(a => a.Owner.FirstIndex(b => b == a));
			 _NodeIdentifier = node.ID;
			 _WorklistIndex = worklistIndex;
		}

		public static OverlayLayerSelection CreateOverlayLayerSelection(OverlayLayer layer)
		{
			if (layer == null)
				throw new ArgumentNullException("layer");

			return CreateOverlayLayerSelection(new List<OverlayLayer>{ layer });
		}

		public static OverlayLayerSelection CreateOverlayLayerSelection(IEnumerable<OverlayLayer> layers)
		{
			if (layers == null)
				throw new ArgumentNullException("layers");

			// The first layer fixes the overlay that every other layer must match, and an empty
			// sequence is rejected here.
			OverlayLayer firstLayer = layers.FirstOrDefault();

			if (firstLayer == null)
				throw new InvalidOperationException(Resources.Sheet_Exception_EmptySelection);

			SheetItem overlay = firstLayer.Owner.Owner;

			// Every layer must have the same owner's owner, since the selection stores a single
			// node ID for all of them.
			if (!layers.All(a => a.Owner.Owner == overlay))
				throw new InvalidOperationException(Resources.Sheet_Exception_InvalidSelection);

			// The worklist position of the protocol's owner is stored so that lookups can later
			// reach the protocol through Worklist[index].Protocol.
			int index = overlay.Protocol.Analysis.Worklist.IndexOf(overlay.Protocol.Owner);

			return new OverlayLayerSelection(index, overlay.Owner, layers);
		}

		#region IOverlaySelection

		public int Count { get { return _LayerIndexes.Count; } }
		/// <summary>
		/// Only this method checks for a null model. In the other lookups a null model fails the
		/// AnalysisModel cast and throws InvalidOperationException instead.
		/// </summary>
		public IList<OverlayLayer> GetLayers(IModel model)
		{
			if (model == null)
				throw new ArgumentNullException("model");

			AnalysisModel analysisModel = model as AnalysisModel;

			if (analysisModel == null)
				throw new InvalidOperationException(Resources.Sheet_Exception_InvalidModel);

			// A missing node leaves the overlay null for the check below.
			OverlaySheetItem overlay = (analysisModel.Worklist[_WorklistIndex].Protocol.Sheets.FindNode(_NodeIdentifier)?.Item as OverlaySheetItem);

			if (overlay == null)
				throw new InvalidOperationException(Resources.Sheet_Exception_InvalidNodeReference);

			// Stored positions [0, 2] yield the first and third entries of OverlayLayers, in that
			// order.
			return _LayerIndexes.ConvertAll(a => overlay.OverlayLayers[a]);
		}

		public OverlaySheetItem GetOverlay(IModel model)
		{
			AnalysisModel analysisModel = model as AnalysisModel;

			if (analysisModel == null)
				throw new InvalidOperationException(Resources.Sheet_Exception_InvalidModel);

			SheetItemNode node = analysisModel.Worklist[_WorklistIndex].Protocol.Sheets.FindNode(_NodeIdentifier);

			if (node == null)
				throw new InvalidOperationException(Resources.Sheet_Exception_InvalidNodeReference);

			// Unlike GetLayers, a node whose item is not an OverlaySheetItem gives null here
			// rather than an exception.
			return node.Item as OverlaySheetItem;
		}

		public Protocol GetProtocol(IModel model)
		{
			AnalysisModel analysisModel = model as AnalysisModel;

			if (analysisModel == null)
				throw new InvalidOperationException(Resources.Sheet_Exception_InvalidModel);

			return analysisModel.Worklist[_WorklistIndex].Protocol;
		}

		public IEnumerable<Protocol> GetAssociatedProtocols(IModel model)
		{
			return new List<Protocol>{GetProtocol(model)};
		}

		public Model.Sheet GetSheet(IModel model)
		{
			AnalysisModel analysisModel = model as AnalysisModel;

			if (analysisModel == null)
				throw new InvalidOperationException(Resources.Sheet_Exception_InvalidModel);

			SheetItemNode node = analysisModel.Worklist[_WorklistIndex].Protocol.Sheets.FindNode(_NodeIdentifier);

			if (node == null)
				throw new InvalidOperationException(Resources.Sheet_Exception_InvalidNodeReference);

			return node.Sheet;
		}

		/// <summary>
		/// Returns the stored layer position, not the layer itself; use GetLayers to resolve it.
		/// </summary>
		public int this[int index] { get { return _LayerIndexes[index]; } }

		#endregion

		#region IGatedDisplaysEventsSelection

		public IEnumerable<IDisplaysEvents> GetIDisplaysEventsItems(IModel model)
		{
			return GetLayers(model).Cast<IDisplaysEvents>();
		}

		public IEnumerable<IDisplaysGatedEvents> GetIDisplaysGatedEventsItems(IModel model)
		{
			return GetLayers(model).Cast<IDisplaysGatedEvents>();
		}

		#endregion

		#region ISelection

		public bool IsSameSelection(ISelection otherSelection)
		{
			OverlayLayerSelection other = otherSelection as OverlayLayerSelection;

			if (other == null)
				return false;

			// The layer comparison below is positional, so the same layers recorded in a different
			// order do not count as the same selection.
			if ((_WorklistIndex != other._WorklistIndex) || (_NodeIdentifier != other._NodeIdentifier) ||
				(_LayerIndexes.Count != other._LayerIndexes.Count))
				return false;

			for (int i = 0; i < _LayerIndexes.Count; i++)
				if (_LayerIndexes[i] != other._LayerIndexes[i])
					return false;

			return true;
		}

		/// <summary>
		/// Setting the presenter throws NotSupportedException, so callers must not assign one to
		/// this selection.
		/// </summary>
		public IPresenter Presenter { get { return null; } set { throw new NotSupportedException(); } }

		public void Highlight()
		{
		}

		public object Hint
		{
			get { return null; }
		}       
	    #endregion
        
		#region IEnumerable

		/// <summary>
		/// Yields the stored layer positions in selection order.
		/// </summary>
		public IEnumerator<int> GetEnumerator()
		{
			return _LayerIndexes.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion
	}
}
