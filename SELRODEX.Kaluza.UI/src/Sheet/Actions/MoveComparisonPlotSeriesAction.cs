namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    using SELRODEX.Kaluza.Model;
    using System;
    using SELRODEX.Kaluza.Core;
    using System.Linq;
    using SELRODEX.Kaluza.UI.Properties;

    /// <summary>
    /// Action taken when a series of a comparison plot is moved.
    /// </summary>
    [Serializable]
    internal class MoveComparisonPlotSeriesAction : BaseAction
    {
        /// <summary>
        /// How far to move the series.
        /// </summary>
        private int MoveAmount;

        /// <summary>
        /// The index of the series to move.
        /// </summary>
        private int SeriesIndex;

        /// <summary>
        /// If this starts a new interaction.
        /// </summary>
        private bool StartsNewInteraction;

        /// <summary>
        /// Initializes a new instance of the <see cref="MoveComparisonPlotSeriesAction"/> class.
        /// </summary>
        /// <param name="selection">The selection to move.</param>
        /// <param name="startsNewInteraction">If this starts a new interaction.</param>
        /// <param name="seriesIndex">The index of the series to move.</param>
        /// <param name="moveAmount">The amount to move.</param>
        public MoveComparisonPlotSeriesAction(
            SheetItemSelection selection,
            bool startsNewInteraction,
            int seriesIndex,
            int moveAmount)
            : base(selection)
        {
            if (selection == null)
            {
                throw new ArgumentNullException("selection");
            }

            // Execute uses Single(), so anything other than exactly one selected item fails.
            if (selection.Count != 1)
            {
                throw new ArgumentException("Expected a single sheet item to be selected.");
            }

            this.MoveAmount = moveAmount;
            this.SeriesIndex = seriesIndex;
            this.StartsNewInteraction = startsNewInteraction;
        }

        /// <summary>
        /// The coalesce method.
        /// </summary>
        /// <param name="action">The action to coalesce.</param>
        /// <returns>If the action was coalesced or not.</returns>
        public override bool Coalesce(IAction action)
        {
            // An exact type match is needed; a subclass never coalesces.
            if (!action.GetType().Equals(typeof(MoveComparisonPlotSeriesAction)))
            {
                return false;
            }

            MoveComparisonPlotSeriesAction actionAsSeriesAction = action as MoveComparisonPlotSeriesAction;
            return this.Selection.IsSameSelection(actionAsSeriesAction.Selection) && !actionAsSeriesAction.StartsNewInteraction;
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        public override string Description
        {
            get { return Resources.Sheet_MoveComparisonPlotSeriesActionDescription; }
        }

        /// <summary>
        /// Gets the selection.
        /// </summary>
        public new SheetItemSelection Selection
        {
            get { return (SheetItemSelection)base.Selection; }
        }

        /// <summary>
        /// Moves the correlation series.
        /// </summary>
        /// <param name="model">The analysis model.</param>
        protected override void Execute(IModel model)
        {
            // The model has to be an AnalysisModel, and the selection has to hold exactly one
            // CorrelationSheetItem, or Single() throws.
            var analysisModel = model as AnalysisModel;
            var correlationPlots = Selection.GetSheetItems(analysisModel).OfType<CorrelationSheetItem>();
            var correlationPlot = correlationPlots.Single();

            // The target is clamped to the range 0 to Count - 1, for example index 2 moved by -5 goes
            // to 0. Count itself is one past the last index.
            int newPosition = Math.Max(0, Math.Min(correlationPlot.CorrelationSeries.Count - 1, this.SeriesIndex + this.MoveAmount));
            // SeriesIndex is not clamped, so it must already be a valid index into
            // CorrelationSeries.
            correlationPlot.CorrelationSeries.Move(this.SeriesIndex, newPosition);
        }
    }
}
