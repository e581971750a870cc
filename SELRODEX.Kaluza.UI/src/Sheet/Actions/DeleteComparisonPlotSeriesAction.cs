using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.Selections;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// Delete the data series action
    /// </summary>
    [Serializable]
    public class DeleteComparisonPlotSeriesAction : BaseAction
    {
        /// <summary>
        /// Gets the localized action description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public override string Description
        {
            get { return Properties.Resources.Sheet_DeleteComparisonPlotSeriesActionDescription; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeleteComparisonPlotSeriesAction" /> class.
        /// </summary>
        /// <param name="selection">The selection.</param>
        /// <exception cref="ArgumentNullException">selection</exception>
        public DeleteComparisonPlotSeriesAction(ComparisonPlotSeriesSelection selection)
            : base(selection)
        {
            // The base is given the selection before this check runs, so a null argument is
            // rejected only after the base constructor returns.
            if (selection == null)
            {
                throw new ArgumentNullException("selection");
            }
        }

        /// <summary>
        /// Gets the selection.
        /// </summary>
        /// <value>
        /// The selection.
        /// </value>
        public ComparisonPlotSeriesSelection Selection
        {
            get { return (ComparisonPlotSeriesSelection)base.Selection; }
        }

        /// <inheritdoc />
        protected override void Execute(IModel model)
        {
            CorrelationSeries series = Selection.GetComparisonPlotSeries(model);
            // Removal uses the stored SeriesIndex rather than looking up the series object, so the
            // index must still point to the same series when the action runs.
            series.Owner.RemoveAt(Selection.SeriesIndex);
        }
    }
}
