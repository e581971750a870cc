/*
 * Updates the title display options of every series in each correlation sheet item of a selection.
 * One constructor sets the four show flags and the other sets custom titles. Whatever a
 * constructor leaves null is not changed, so each action touches only its own group of settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
	public class SetComparisonPlotSeriesDisplayOptionsAction : BaseAction
	{
		public SetComparisonPlotSeriesDisplayOptionsAction(SheetItemSelection selection, bool? showInputGate, bool? showTransformName, bool? showTransformDescription, bool? showTransformScale)
			: base(selection)
		{
            this.ShowInputGate = showInputGate;
            this.ShowTransformDescription = showTransformDescription;
            this.ShowTransformName = showTransformName;
            this.ShowTransformScale = showTransformScale;
		}

		/// <summary>
		/// Leaves all show flags null, so this action changes only the custom-title flag and the
		/// titles.
		/// </summary>
		public SetComparisonPlotSeriesDisplayOptionsAction(SheetItemSelection selection, bool? useCustomTitles, IList<string> customTitles)
			: base(selection)
		{
            this.CustomTitles = customTitles;
            this.UseCustomTitles = useCustomTitles;
		}

        public override string Description
        {
            get {
                return Properties.Resources.Sheet_SetComparisonPlotSeriesDisplayOptionsActionDescription;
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
                // Each setting is applied to every series of the item, not to one chosen series.
                for (int i = 0; i < item.CorrelationSeries.Count; ++i)
                {
                    CorrelationSeries series = item.CorrelationSeries[i];
                    if (UseCustomTitles != null)
                        series.UseCustomTitle = this.UseCustomTitles.Value;

                    if (ShowInputGate != null)
                        series.ShowInputGateNameInTitle = this.ShowInputGate.Value;

                    if (ShowTransformDescription != null)
                        series.ShowTransformationDescriptionInTitle = this.ShowTransformDescription.Value;

                    if (ShowTransformName != null)
                        series.ShowTransformationNameInTitle = this.ShowTransformName.Value;

                    if (ShowTransformScale != null)
                        series.ShowTransformationScaleInTitle = this.ShowTransformScale.Value;

                    // Titles are matched by series position, so CustomTitles needs at least as
                    // many entries as each selected item has series; a null entry is written as
                    // the title as it is.
                    if (CustomTitles != null)
                        series.Title = CustomTitles[i];
				}
			}
        }
        /// <summary>
        /// Null in any of these fields leaves the matching series setting as it is.
        /// </summary>
        IList<string> CustomTitles;
        bool? ShowInputGate;
        bool? ShowTransformDescription;
        bool? ShowTransformName;
        bool? ShowTransformScale;
        bool? UseCustomTitles;
	}
}
