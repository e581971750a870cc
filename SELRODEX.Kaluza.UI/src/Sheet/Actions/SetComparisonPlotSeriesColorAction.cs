/*
 * Sets the line color of one comparison-plot series chosen by a series selection, and lets
 * consecutive series edits on the same selection merge.
 */
using System;
using System.Windows;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.Selections;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
	public class SetComparisonPlotSeriesColorAction : BaseAction, IComparisonPlotSeriesModificationAction
	{
        private string _Description;
        private ColorPattern DesiredColor;
        /// <summary>
        /// Read through the interface by the Coalesce of other series actions: when true, they
        /// refuse to merge with this one.
        /// </summary>
        private bool _StartsNewInteraction;

        public override string Description
        {
            get { return _Description; }
        }

        public bool StartsNewInteraction
        {
            get { return _StartsNewInteraction; }
        }

		public SetComparisonPlotSeriesColorAction(ComparisonPlotSeriesSelection selection, bool startsNewInteraction, ColorPattern newColor)
			: base(selection)
		{
			if (selection == null)
			{
				throw new ArgumentNullException("selection");
			}

            _Description = Properties.Resources.Sheet_SetComparisonPlotSeriesColorActionDescription;

			this.DesiredColor = newColor;
            this._StartsNewInteraction = startsNewInteraction;
		}

        /// <summary>
        /// Returns true for any series-modification action, not only a color change, that does not
        /// start a new interaction and targets the same selection. A following action built with
        /// startsNewInteraction false on the same series merges; one built with true does not.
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

		/// <summary>
		/// The series is looked up in the model on each run, so the action holds only the selection
		/// and the color.
		/// </summary>
		protected override void Execute(SELRODEX.Kaluza.Core.IModel model)
		{
			CorrelationSeries s = Selection.GetComparisonPlotSeries(model);
            s.LineColor = DesiredColor;
		}
    }
}
