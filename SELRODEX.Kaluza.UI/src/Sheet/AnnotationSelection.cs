/*
 * Records a selection of annotations on one sheet item as numbers rather than object references.
 * It stores the worklist index of the protocol's owner, the sheet node's ID, and each annotation's
 * position in its owner's list. CreateAnnotationSelection checks the input and captures these
 * numbers. GetAnnotations later resolves them against an analysis model: it looks up the worklist
 * entry, finds the node by ID and indexes its annotations. IsSameSelection compares only the
 * stored numbers. Reordering annotations or the worklist between capture and resolution therefore
 * makes the numbers point elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Sheet
{
	[Serializable]
	public class AnnotationSelection: BaseSelection, IProtocolSelection
	{
		/// <summary>
		/// Private, so it is only reached through CreateAnnotationSelection, which has already
		/// ensured a non-empty list drawn from a single sheet item.
		/// </summary>
		private AnnotationSelection(int worklistIndex, SheetItemNode node, IPresenter presenter, IList<Model.Annotation> annotations): base(presenter)
		{
			// Keeps input order, so annotations at positions 3 and 0 in their owner's list are
			// stored as [3, 0].
			_AnnotationIndexes = Common.CommonExtensionMethods.ConvertAll<Model.Annotation, int>(annotations, a => a.Owner.IndexOf(a));
			// The ID is kept instead of the node so that GetAnnotations can find the node again
			// with FindNode in whatever model it is given.
			_NodeIdentifier = node.ID;

			WorklistIndex = worklistIndex;
		}

		public int WorklistIndex { get; private set; }

		List<int> _AnnotationIndexes;

		int _NodeIdentifier;

		public static AnnotationSelection CreateAnnotationSelection(Model.Annotation annotation, IPresenter presenter)
		{
			if(annotation == null)
				throw new ArgumentNullException("annotation");

			return CreateAnnotationSelection(new List<Model.Annotation>() { annotation }, presenter);
		}

		public static AnnotationSelection CreateAnnotationSelection(IList<Model.Annotation> annotations, IPresenter presenter)
		{
			if(annotations == null)
				throw new ArgumentNullException("annotations");

			if(annotations.Count == 0)
				throw new InvalidOperationException(SELRODEX.Kaluza.UI.Properties.Resources.Sheet_Exception_EmptySelection);

			// The cast throws if the annotations' Owner.Owner is not a SheetItem.
			SheetItem sheetItem = (SheetItem)annotations[0].Owner.Owner;

			// Every annotation must share this sheet item by reference; a mix from two items is
			// rejected.
			if(!annotations.All(a => a.Owner.Owner == sheetItem))
				throw new InvalidOperationException(SELRODEX.Kaluza.UI.Properties.Resources.Sheet_Exception_InvalidSelection);

			int worklistIndex = sheetItem.Protocol.Analysis.Worklist.IndexOf(sheetItem.Protocol.Owner);

			return new AnnotationSelection(worklistIndex, sheetItem.Owner, presenter, annotations);
		}

		public int Count { get { return _AnnotationIndexes.Count; } }

		public IList<Model.Annotation> GetAnnotations(IModel model)
		{
			if(model == null)
				throw new ArgumentNullException("model");

			AnalysisModel analysisModel = model as AnalysisModel;
			if(analysisModel == null)
				throw new InvalidOperationException(SELRODEX.Kaluza.UI.Properties.Resources.Sheet_Exception_InvalidModel);

			// A node that is not found and an item that does not implement IDefinesAnnotations
			// both yield null here, and both end in the invalid-node-reference error.
			IDefinesAnnotations sheetItem = analysisModel.Worklist[WorklistIndex].Protocol.Sheets.FindNode(_NodeIdentifier)?.Item as IDefinesAnnotations;
			if(sheetItem == null)
				throw new InvalidOperationException(SELRODEX.Kaluza.UI.Properties.Resources.Sheet_Exception_InvalidNodeReference);


			// Annotations come back in stored order, using the current list of the resolved item.
			return _AnnotationIndexes.ConvertAll(a => sheetItem.Annotations[a]);
		}

		public IEnumerable<Protocol> GetAssociatedProtocols(IModel model)
		{
			if(model == null)
				throw new ArgumentNullException("model");

			AnalysisModel analysisModel = model as AnalysisModel;
			if(analysisModel == null)
				throw new InvalidOperationException("invalid model");

			return new List<Protocol>() { analysisModel.Worklist[WorklistIndex].Protocol };
		}

		public override void Highlight()
		{
		}

		public override bool IsSameSelection(ISelection otherSelection)
		{
			AnnotationSelection other = otherSelection as AnnotationSelection;
			if(other == null)
				return false;

			if(this.WorklistIndex != other.WorklistIndex)
				return false;

			if(this._NodeIdentifier != other._NodeIdentifier)
				return false;

			// Comparison is order-sensitive, so [0, 3] and [3, 0] count as different selections.
			if(this._AnnotationIndexes.Count != other._AnnotationIndexes.Count)
				return false;

			for(Int32 i = 0; i < this._AnnotationIndexes.Count; i++) {
				if(this._AnnotationIndexes[i] != other._AnnotationIndexes[i])
					return false;
			}

			return true;
		}
	}
}
