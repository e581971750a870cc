/*
 * Moves a radar plot's origin, or changes the angle and length of one of its axes, for each radar
 * plot in a selection, and carries the change onto the plot's visible gates. An empty
 * MeasurementName selects origin mode and a non-empty one axis mode; each constructor sets up one
 * mode, and Description and Execute branch on the same test.
 */
using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class ModifyRadarAxisPositionAction : BaseAction
    {
        /// <summary>
        /// Empty in origin mode; in axis mode it names the measurement whose axis is edited,
        /// together with Scale.
        /// </summary>
        string MeasurementName;
        Scale Scale;
        double? OffsetX;
        double? OffsetY;
        double? Angle;
        double? Length;
        bool StartsNewInteraction;

        public new SheetItemSelection Selection
        {
            get { return (SheetItemSelection)base.Selection; }
        }

        public bool Normalize { get; set; }

        public ModifyRadarAxisPositionAction(SheetItemSelection selection, bool newInteraction, double? x, double? y)
            : base(selection)
        {
            this.MeasurementName = String.Empty;
            this.StartsNewInteraction = newInteraction;
            this.OffsetX = x;
            this.OffsetY = y;
        }

        /// <summary>
        /// Rejects a null or empty name, since an empty name would turn the action into an origin
        /// move.
        /// </summary>
        public ModifyRadarAxisPositionAction(SheetItemSelection selection, bool newInteraction, string measurementName, Scale scale, double? angle, double? length)
            : base(selection)
        {
            if (String.IsNullOrEmpty(measurementName))
                throw new InvalidOperationException("Must specify an axis");

            this.MeasurementName = measurementName;
            this.Scale = scale;
            this.StartsNewInteraction = newInteraction;
            this.Angle = angle;
            this.Length = length;
        }

        public override string Description
        {
            get 
            {
                if (String.IsNullOrEmpty(this.MeasurementName) == false)
                {
                    return Resources.Sheet_RadarPlot_MoveAxisDescription;
                }

                return Resources.Sheet_RadarPlot_MoveOriginDescription;
            }
        }
        protected override void Execute(IModel model)
        {
            AnalysisModel analysis = model as AnalysisModel;

            // With Normalize set, the angle is wrapped into 0 to 360 and stored back in the field,
            // so later runs use the wrapped value; e.g. -30 becomes 330, 725 becomes 5, and
            // exactly 360 stays 360.
            if (this.Normalize && this.Angle.HasValue)
            {
                while (this.Angle < 0 && this.Angle.HasValue)
                    this.Angle = this.Angle + 360;

                while (this.Angle > 360 && this.Angle.HasValue)
                    this.Angle = this.Angle - 360;
            }

            foreach (var item in this.Selection.GetSheetItems(analysis))
            {
                RadarPlotSheetItem radar = item as RadarPlotSheetItem;
                if (radar != null)
                {
                    if (String.IsNullOrEmpty(this.MeasurementName))
                    {
                        // A null offset keeps that coordinate of the current origin, and
                        // afterwards each visible gate's Offset is set to the new origin.
                        double x = (this.OffsetX.HasValue) ? this.OffsetX.Value : radar.Origin.X;
                        double y = (this.OffsetY.HasValue) ? this.OffsetY.Value : radar.Origin.Y;
                        radar.Origin = new PointM(x, y);
                        foreach (var gate in radar.VisibleGates)
                        {
                            gate.Offset = radar.Origin;
                        }
                    }
                    else
                    {
                        Measurement m = radar.DataSetRef.Protocol.Measurements[this.MeasurementName];
                        // The axis is found by measurement and scale, and its animation is
                        // switched off before the angle and length are edited.
                        var rpa = radar.Axes.Find(m, this.Scale);
                        rpa.IsAnimating = false;
                        if (this.Angle.HasValue)
                        {
                            rpa.Angle = this.Angle.Value;
                        }
                        if (this.Length.HasValue)
                        {
                            rpa.Length = this.Length.Value;
                        }

                        // Gates copy the axis's resulting angle and length, including any value
                        // left unchanged, so their matching axes agree with the plot axis.
                        foreach (var gate in radar.VisibleGates)
                        {
                            var ga = gate.Axes.Find(m, this.Scale);
                            ga.Angle = rpa.Angle;
                            ga.Length = rpa.Length;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Merges only with a continuing action on the same selection, scale and measurement name,
        /// compared with Measurement.NameComparer; two origin moves can match because both names
        /// are empty.
        /// </summary>
        public override bool Coalesce(IAction action)
        {
            ModifyRadarAxisPositionAction modify = action as ModifyRadarAxisPositionAction;
            return modify != null
                && this.Selection.IsSameSelection(modify.Selection)
                && modify.StartsNewInteraction == false
                && this.Scale == modify.Scale
                && Measurement.NameComparer.Equals(this.MeasurementName,modify.MeasurementName);
        }
    }
}
