/*
 * Sets the correlation statistic of every correlation sheet item in a selection.
 */
using System;
using System.Globalization;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
	public class SetComparisonPlotStatisticAction : BaseAction
	{
		CorrelationStatistic DesiredStatistic;
        private string _Description;

		public SetComparisonPlotStatisticAction(SheetItemSelection selection, CorrelationStatistic desiredStatistic)
			: base(selection)
		{
			this.DesiredStatistic = desiredStatistic;
            // The description is formatted once, here, from the statistic's description text and
            // the current culture at construction, so later culture changes do not alter it.
            this._Description = string.Format(CultureInfo.CurrentCulture, Properties.Resources.Sheet_SetComparisonPlotStatisticActionDescription, desiredStatistic.Description());
		}

        public override string Description
        {
            get { return _Description; }
        }

		public SheetItemSelection Selection
		{
			get { return (SheetItemSelection)base.Selection; }
		}

		protected override void Execute(SELRODEX.Kaluza.Core.IModel model)
		{
			AnalysisModel analysisModel = model as AnalysisModel;

			// Any model that is not an AnalysisModel is rejected before any items are changed.
			if (analysisModel == null)
			{
				throw new ArgumentException("Expected an analysis model.");
			}

			foreach (CorrelationSheetItem item in Selection.GetSheetItems(analysisModel).OfType<CorrelationSheetItem>())
			{
				item.CorrelationStatistic = DesiredStatistic;
			}
		}
	}
}
