/*
 * Sets the chart type of every correlation sheet item in a selection; other item types in the
 * selection are skipped by the OfType filter.
 */
using System;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
	public class SetComparisonPlotDisplayStyleAction : BaseAction
	{
        private ChartType DesiredType;
		public SetComparisonPlotDisplayStyleAction(SheetItemSelection selection, ChartType desiredType)
			: base(selection)
		{
			// The base constructor has already received the selection by the time this check
			// rejects a null one.
			if (selection == null)
			{
				throw new ArgumentNullException("selection");
			}

            this.DesiredType = desiredType;
		}

        public override string Description
        {
            get {
                return Properties.Resources.Sheet_SetComparisonPlotDisplayStyleActionDescription;
            }
        }

		public SheetItemSelection Selection
		{
			get { return (SheetItemSelection)base.Selection; }
		}

		protected override void Execute(SELRODEX.Kaluza.Core.IModel model)
		{
			AnalysisModel analysisModel = model as AnalysisModel;

			foreach (CorrelationSheetItem item in Selection.GetSheetItems(analysisModel).OfType<CorrelationSheetItem>())
			{
				// The same type is written to every selected item, whatever each one showed
				// before.
				item.ChartType = DesiredType;
			}
		}
    }
}
