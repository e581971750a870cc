/*
 * Sets the input gate name of one comparison-plot series, and lets consecutive series edits on the
 * same selection merge.
 */
using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.Selections;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
	public class SetComparisonPlotSeriesInputGateAction : BaseAction, IComparisonPlotSeriesModificationAction
	{
        private string _Description;
        private string InputGateName;

        public override string Description
        {
            get { return _Description; }
        }

        /// <summary>
        /// When true, the Coalesce of another series action refuses to merge with this one.
        /// </summary>
        public bool StartsNewInteraction { get; private set; }

		public SetComparisonPlotSeriesInputGateAction(ComparisonPlotSeriesSelection selection, bool startsNewInteraction, string inputGateName)
			: base(selection)
		{
			if (selection == null)
			{
				throw new ArgumentNullException("selection");
			}

            this._Description = Properties.Resources.Sheet_SetComparisonPlotSeriesInputGateActionDescription;

			// Empty and null are both stored as null, so the series' input gate is set to null in
			// either case rather than to an empty name.
			InputGateName = (string.IsNullOrEmpty(inputGateName) ? null : inputGateName);
            StartsNewInteraction = startsNewInteraction;
		}

        /// <summary>
        /// Same rule as the other series actions: true for any series-modification action on the
        /// same selection that does not start a new interaction.
        /// </summary>
        public override bool Coalesce(SELRODEX.Kaluza.Core.IAction action)
        {
            IComparisonPlotSeriesModificationAction comparisonPlotAction = action as IComparisonPlotSeriesModificationAction;
            return comparisonPlotAction != null &&
                (!comparisonPlotAction.StartsNewInteraction && this.Selection.IsSameSelection(action.Selection));
        }

		public ComparisonPlotSeriesSelection Selection
		{
			get { return (ComparisonPlotSeriesSelection)base.Selection; }
		}

		protected override void Execute(SELRODEX.Kaluza.Core.IModel model)
		{
			CorrelationSeries s = Selection.GetComparisonPlotSeries(model);
			s.InputGate = this.InputGateName;
		}
    }
}
