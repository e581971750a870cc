/*
 * Sets the normalization method, and optionally the reference index, on every correlation sheet
 * item in a selection.
 */
using System;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
	public class SetComparisonPlotNormalizationAction : BaseAction
	{
		CorrelationNormalizationMethod NormalizationMethod;
		/// <summary>
		/// Null keeps each item's current reference index. Otherwise the value is written unchanged
		/// to every selected item, with no range check here.
		/// </summary>
		int? ControlIndex;

		public SetComparisonPlotNormalizationAction(SheetItemSelection selection, CorrelationNormalizationMethod normalizationMethod, int? controlIndex)
			: base(selection)
		{
			if (selection == null)
			{
				throw new ArgumentNullException("selection");
			}

			NormalizationMethod = normalizationMethod;
			ControlIndex = controlIndex;
		}

        public override string Description
        {
            get
            {
                return Properties.Resources.Sheet_SetComparisonPlotNormalizationActionDescription;
            }
        }

		public SheetItemSelection Selection
		{
			get { return (SheetItemSelection)base.Selection; }
		}

		protected override void Execute(SELRODEX.Kaluza.Core.IModel model)
		{
			AnalysisModel analysisModel = model as AnalysisModel;

			// Unlike a plain cast, this rejects any other model type with an ArgumentException
			// before any item is touched.
			if (analysisModel == null)
			{
				throw new ArgumentException("Expected an analysis model.");
			}

			foreach (CorrelationSheetItem item in Selection.GetSheetItems(analysisModel).OfType<CorrelationSheetItem>())
			{
				// The method is always written, so an action with a null index changes only the
				// method.
				item.NormalizationMethod = this.NormalizationMethod;

				if (this.ControlIndex != null)
					item.NormalizationReferenceIndex = ControlIndex.Value;
			}
		}
	}
}
