/*
 * Stores a marker selection on one overlay sheet item as plain values: marker names, the overlay's
 * node ID and the worklist position of its protocol. The factory validates the markers and fixes
 * these values; each Get method then resolves the worklist entry, the node and the overlay or
 * sheet again from whatever model it is given. A non-null model that is not an AnalysisModel makes
 * each lookup throw InvalidOperationException. Equality compares the stored values, not resolved
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet
{
	[Serializable]
	public class OverlayMarkerSelection : BaseSelection, ILinearCoordinatesSelection
	{
		/// <summary>
		/// Names keep the order given and any duplicates, so Count can exceed the number of
		/// distinct markers.
		/// </summary>
		readonly List<string> _MarkerNames;
		readonly int _NodeIdentifier;
		/// <summary>
		/// Index into the analysis worklist rather than a protocol reference; if the worklist is
		/// reordered, later lookups land on whatever entry now sits at this position.
		/// </summary>
		readonly int _WorklistIndex;

		/// <summary>
		/// Markers are kept by name, so a renamed or removed marker no longer resolves through
		/// GetMarkers.
		/// </summary>
		private OverlayMarkerSelection(IPresenter presenter, int worklistIndex, SheetItemNode node, IEnumerable<OverlayMarker> markers) : base(presenter)
		{
			_MarkerNames = markers.ConvertAll(a => a.Name);
			_NodeIdentifier = node.ID;
			_WorklistIndex = worklistIndex;
		}

		/// <summary>
		/// GetAssociatedProtocols reads the worklist position through this property.
		/// </summary>
		public int WorklistIndex{get { return _WorklistIndex; }}

		/// <summary>
		/// The marker is wrapped in a one-item list so that all validation happens in the sequence
		/// overload.
		/// </summary>
		public static OverlayMarkerSelection CreateOverlayMarkerSelection(IPresenter presenter, OverlayMarker marker)
		{
			if (marker == null)
				throw new ArgumentNullException("marker");

			return CreateOverlayMarkerSelection(presenter, new List<OverlayMarker>{ marker });
		}

		public static OverlayMarkerSelection CreateOverlayMarkerSelection(IPresenter presenter, IEnumerable<OverlayMarker> markers)
		{
			if (markers == null)
				throw new ArgumentNullException("markers");

			// An empty sequence, or one whose first element is null, yields null here and is
			// reported as an empty selection.
			OverlayMarker firstMarker = markers.FirstOrDefault();

			if (firstMarker == null)
				throw new InvalidOperationException(Resources.Sheet_Exception_EmptySelection);

			SheetItem overlay = firstMarker.Owner.Owner;

			// All markers must share the first marker's overlay item, since a single node
			// identifier is kept.
			if (!markers.All(a => a.Owner.Owner == overlay))
				throw new InvalidOperationException(Resources.Sheet_Exception_InvalidSelection);

			int index = overlay.Protocol.Analysis.Worklist.IndexOf(overlay.Protocol.Owner);

			// The overlay's owner is its sheet node, whose ID the constructor keeps.
			return new OverlayMarkerSelection(presenter, index, overlay.Owner, markers);
		}

		public int Count { get { return _MarkerNames.Count; } }
		public IEnumerable<OverlayMarker> GetMarkers(IModel model)
		{
			if (model == null)
				throw new ArgumentNullException("model");

			AnalysisModel analysisModel = model as AnalysisModel;

			if (analysisModel == null)
				throw new InvalidOperationException(Resources.Sheet_Exception_InvalidModel);

			// The null-conditional makes a missing node and a node holding some other item type
			// both come out null, so both throw the same exception.
			OverlaySheetItem overlay = (analysisModel.Worklist[_WorklistIndex].Protocol.Sheets.FindNode(_NodeIdentifier)?.Item as OverlaySheetItem);

			if(overlay == null)
				throw new InvalidOperationException(Resources.Sheet_Exception_InvalidNodeReference);

			// Lookup is lazy: nothing here runs, including the model checks, until the sequence is
			// enumerated.
			foreach (string name in _MarkerNames)
			{
				// Whatever Find returns for a name that is no longer present is yielded as is.
				OverlayMarker marker = overlay.Markers.Find(name);
				yield return marker;
			}//eof foreach

		}

		public OverlaySheetItem GetOverlay(IModel model)
		{
			AnalysisModel analysisModel = model as AnalysisModel;

			if (analysisModel == null)
				throw new InvalidOperationException(Resources.Sheet_Exception_InvalidModel);

			SheetItemNode node = analysisModel.Worklist[_WorklistIndex].Protocol.Sheets.FindNode(_NodeIdentifier);

			if (node == null)
				throw new InvalidOperationException(Resources.Sheet_Exception_InvalidNodeReference);

			// Unlike GetMarkers, a found node whose item is not an OverlaySheetItem returns null
			// here instead of throwing.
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
			if (model == null)
				throw new ArgumentNullException("model");

			AnalysisModel analysis = model as AnalysisModel;

			if (analysis == null)
				throw new InvalidOperationException("invalid model");

			// This reaches the same entry as GetProtocol, but a null model throws
			// ArgumentNullException instead of InvalidOperationException.
			return new List<Protocol> { analysis.Worklist[WorklistIndex].Protocol };
		}

		public Model.Sheet GetSheet(IModel model)
		{
			AnalysisModel analysisModel = model as AnalysisModel;

			if (analysisModel == null)
				throw new InvalidOperationException(Resources.Sheet_Exception_InvalidModel);

			SheetItemNode node = analysisModel.Worklist[_WorklistIndex].Protocol.Sheets.FindNode(_NodeIdentifier);

			if (node == null)
				throw new InvalidOperationException(Resources.Sheet_Exception_InvalidNodeReference);

			// The node's sheet is returned without checking the item's type.
			return node.Sheet;
		}

		public override bool IsSameSelection(ISelection otherSelection)
		{
			OverlayMarkerSelection other = otherSelection as OverlayMarkerSelection;

			if (other == null)
				return false;

			// The cheap field checks run first; for example, ["A","B"] and ["A"] on the same node
			// differ at the count check.
			if ((_WorklistIndex != other._WorklistIndex) || (_NodeIdentifier != other._NodeIdentifier) ||
				(_MarkerNames.Count != other._MarkerNames.Count))
				return false;

			// Names are compared with ordinal, case-sensitive string equality and in stored order.
			for (int i = 0; i < _MarkerNames.Count; i++)
				if (_MarkerNames[i] != other._MarkerNames[i])
					return false;

			// Selections built from different model instances match whenever their indexes, ID and
			// names agree.
			return true;
		}

		public override void Highlight()
		{
		}

		public IEnumerable<ILinearCoordinates> GetILinearCoordinatesItems(IModel model)
		{
			// The cast runs per element as the sequence is enumerated, so the lazy model checks in
			// GetMarkers also run only then.
			return GetMarkers(model).Cast<ILinearCoordinates>();
		}

		/// <summary>
		/// Safe to index because the factory rejects an empty marker sequence.
		/// </summary>
		public string FirstName { get { return _MarkerNames[0]; } }
	}
}
