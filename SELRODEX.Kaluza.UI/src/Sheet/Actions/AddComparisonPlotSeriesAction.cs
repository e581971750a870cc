/*
 * Appends a series to the one comparison plot in a sheet item selection. The constructor rejects a
 * null selection or one whose count is not one. Execute picks a line color for the new series that
 * avoids colors already in use, copies title options from the plot's first existing series, and
 * records a series selection in ResultSelection. Coalesce uses ResultSelection to merge later
 * series edits into this action.
 */
using System;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.Sheet.Selections;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class AddComparisonPlotSeriesAction : BaseAction
    {
        public override string Description
        {
            get
            {
                return Resources.Sheet_AddComparisonPlotSeriesActionDescription;
            }
        }

        public ComparisonPlotSeriesSelection ResultSelection { get; private set; }

        public AddComparisonPlotSeriesAction(SheetItemSelection selection)
            : base(selection)
        {
            if (selection == null)
                throw new ArgumentNullException("selection");

            if (selection.Count != 1)
                throw new ArgumentException("selection should contain a single comparison plot.");
        }

        public SheetItemSelection Selection
        {
            get
            {
                return (SheetItemSelection)base.Selection;
            }
        }

        protected override void Execute(IModel model)
        {
            var analysisModel = model as AnalysisModel;
            // Single throws unless the selection yields exactly one CorrelationSheetItem.
            var item = Selection.GetSheetItems(analysisModel).OfType<CorrelationSheetItem>().Single();

            // The first series is captured before Add. A plot that had no series leaves the new
            // series with its default title settings.
            CorrelationSeries previousSeries = null;
            if (item.CorrelationSeries.Count > 0)
                previousSeries = item.CorrelationSeries[0];

            var addedSeries = item.CorrelationSeries.Add();
            addedSeries.LineColor = GetNewSeriesColor(item);

            if (previousSeries != null)
            {
                addedSeries.UseCustomTitle = previousSeries.UseCustomTitle;
                addedSeries.ShowInputGateNameInTitle = previousSeries.ShowInputGateNameInTitle;
                addedSeries.ShowTransformationDescriptionInTitle = previousSeries.ShowTransformationDescriptionInTitle;
                addedSeries.ShowTransformationNameInTitle = previousSeries.ShowTransformationNameInTitle;
                addedSeries.ShowTransformationScaleInTitle = previousSeries.ShowTransformationScaleInTitle;
            }

            // ResultSelection refers to series index 0 of the selected plot.
            ResultSelection = new ComparisonPlotSeriesSelection(Selection, 0);
        }

        /// <summary>
        /// The palette depends on the black-background user option; the line colors of the plot's
        /// current series are passed in as the ones already used.
        /// </summary>
        private static ColorPattern GetNewSeriesColor(CorrelationSheetItem item)
        {
            if (Settings.Default.User_Options_UseBlackBackgrounds)
                return ColorPalette.SelectAvailableColorPattern(ColorPalette.BlackBackgroundColors, item.CorrelationSeries.Select(series => series.LineColor));

            return ColorPalette.SelectAvailableColorPattern(ColorPalette.WhiteBackgroundColors, item.CorrelationSeries.Select(series => series.LineColor));
        }

        /// <summary>
        /// Merges only an IComparisonPlotSeriesModificationAction that does not start a new
        /// interaction and targets the same selection as ResultSelection; any other action stays
        /// separate.
        /// </summary>
        public override bool Coalesce(IAction action)
        {
            var modificationAction = action as IComparisonPlotSeriesModificationAction;

            if (modificationAction == null)
                return false;

            return !modificationAction.StartsNewInteraction && ResultSelection.IsSameSelection(action.Selection);
        }
    }
}
