/*
 * Sets the measurement and the scale of one comparison-plot series. Either may be null to keep the
 * current value, and consecutive series edits on the same selection can merge.
 */
using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.Selections;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
	public class SetComparisonPlotSeriesParameterAction : BaseAction, IComparisonPlotSeriesModificationAction
	{
        /// <summary>
        /// Readonly, so the values fixed at construction are the ones applied each time Execute
        /// runs.
        /// </summary>
        private readonly Scale? Scale;
        private readonly string Measurement;

        public override string Description
        {
            get
            {
                return Properties.Resources.Sheet_SetComparisonPlotSeriesTransformActionDescription;
            }
        }

        public bool StartsNewInteraction { get; private set; }

		public SetComparisonPlotSeriesParameterAction(ComparisonPlotSeriesSelection selection, bool startsNewInteraction,
													  string measurement, Scale? scale)
			: base(selection)
		{
			if (selection == null)
			{
				throw new ArgumentNullException("selection");
			}

			this.Measurement = measurement;
			StartsNewInteraction = startsNewInteraction;
            Scale = scale;
		}

        /// <summary>
        /// Accepts any series-modification action, such as a color change, not only another
        /// parameter change, as long as it does not start a new interaction and has the same
        /// selection.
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

			// Measurement and scale are applied independently, so an action built with only a
			// scale changes only the scale.
			if (Measurement != null)
				s.Measurement = Measurement;

			if (Scale != null)
                s.Scale = Scale.Value;
		}
    }
}
