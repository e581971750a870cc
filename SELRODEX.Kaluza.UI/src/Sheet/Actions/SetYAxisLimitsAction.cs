/*
 * Sets the y-axis range and compute mode on selected items that implement IScalesYAxis. Null
 * values keep each item's current setting. Minimum and maximum are swapped afterwards if they end
 * up reversed.
 */
using System;
using System.Linq;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class SetYAxisLimitsAction : BaseAction
    {
        /// <summary>
        /// Inverse of the manualScale argument: manual true is stored as compute false, and null
        /// means leave the mode alone.
        /// </summary>
        private bool? ComputeScale;
        private double? Maximum;
        private double? Minimum;

        public SetYAxisLimitsAction(SheetItemSelection selection, bool? manualScale, double? minimum, double? maximum) : base(selection)
        {
            if (selection == null)
                throw new ArgumentNullException("selection");

            ComputeScale = manualScale;
            if (ComputeScale.HasValue)
                ComputeScale = !ComputeScale.Value;
            Maximum = maximum;
            Minimum = minimum;
        }

        /// <summary>
        /// This form always sets the minimum to 0 and changes only the maximum and the mode.
        /// </summary>
        public SetYAxisLimitsAction(SheetItemSelection selection, bool? manualScale, double? maximum)
            : this(selection, manualScale, 0d, maximum)
        { }

        public override string Description
        {
            get { return Properties.Resources.Sheet_SetYAxisLimitsActionDescription; }
        }

        public SheetItemSelection Selection { get { return (SheetItemSelection)base.Selection; } }


        protected override void Execute(IModel model)
        {
            foreach (Model.IScalesYAxis item in Selection.GetSheetItems(model as Model.AnalysisModel).OfType<Model.IScalesYAxis>())
            {
                // When the mode is given, a maximum at or near 0 or below is set to 100 before the
                // mode changes. A Maximum given to this action then replaces that 100.
                if (ComputeScale.HasValue)
                {
                    if (DoubleUtilities.LessThanOrClose(item.YAxisMaximum, 0))
                        item.YAxisMaximum = 100;
                    item.ComputeYAxisMaximum = ComputeScale.Value;
                }
                item.YAxisMaximum = Maximum ?? item.YAxisMaximum;
                item.YAxisMinimum = Minimum ?? item.YAxisMinimum;
                // Keeps minimum at or below maximum. For example, a minimum of 50 with a maximum
                // of 10 becomes minimum 10 and maximum 50.
                if (item.YAxisMaximum < item.YAxisMinimum)
                {
                    double temp = item.YAxisMaximum;
                    item.YAxisMaximum = item.YAxisMinimum;
                    item.YAxisMinimum = temp;
                }
            }
        }
    }
}
