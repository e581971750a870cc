/*
 * Sets the x-axis label and the per-data-set tick-mark titles of every correlation sheet item in a
 * selection. Each item is switched to its custom label, and each data set that is touched is
 * switched to its custom title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
	public class SetComparisonPlotDisplayOptionsAction : BaseAction
	{
		public SetComparisonPlotDisplayOptionsAction(SheetItemSelection selection, string xAxisLabel, IList<string> tickMarkLabels)
			: base(selection)
		{
            this.TickMarkLabels = tickMarkLabels;
            this.XAxisLabel = xAxisLabel;
		}

        public override string Description
        {
            get {
                return Properties.Resources.Sheet_Action_ChangeComparisonPlotAxisLabels;
            }
        }

		public SheetItemSelection Selection
		{
			get { return (SheetItemSelection)base.Selection; }
		}

        /// <summary>
        /// Each item is switched to a custom x-axis label even when XAxisLabel is null, so a null
        /// label keeps the current text but still marks it custom.
        /// </summary>
        protected override void Execute(SELRODEX.Kaluza.Core.IModel model)
        {
			AnalysisModel analysisModel = model as AnalysisModel;

			foreach (CorrelationSheetItem item in Selection.GetSheetItems(analysisModel).OfType<CorrelationSheetItem>())
			{
                item.UseCustomXAxisLabel = true;
                if (XAxisLabel != null)
                    item.XAxisLabel = XAxisLabel;

                if (TickMarkLabels != null)
                {
                    // TickMarkLabels is indexed by data-set position; data sets beyond its entries,
                    // as in a larger plot selected with a smaller one, keep their titles.
                    for (int i = 0; i < Math.Min(item.CorrelationDataSets.Count, TickMarkLabels.Count); ++i)
                    {
                        CorrelationDataSet set = item.CorrelationDataSets[i];
                        // A null entry keeps the data set's title text while still marking it
                        // custom. For example, labels ["A", null] on three data sets set the first
                        // title to A, mark the second custom with its old text, and leave the
                        // third alone.
                        set.UseCustomTitle = true;
                        if (TickMarkLabels[i] != null)
                            set.Title = TickMarkLabels[i];
                    }
                }
			}
        }
        /// <summary>
        /// Either field may be null, which means that part is not changed.
        /// </summary>
        IList<string> TickMarkLabels;
        string XAxisLabel;
	}
}
