/*
 * An undoable edit of elliptical gates. Its nested settings object visits each selected gate and
 * writes any supplied centre, radii and angle. For ordinary elliptical gates the centre is
 * converted from logical to world coordinates through the gate's axes, and the axis scales are
 * recorded. Radar elliptical gates take the values as given. Any other gate kind makes the visitor
 * throw, so the selection must contain only elliptical gates. Coalesce merges a following ellipse
 * edit on the same gates unless that edit starts a new interaction.
 */
using System;
using System.Windows;
using System.Globalization;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Actions;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class ModifyEllipseGateAction : BaseAction, IPlotItemModificationAction
    {
        #region Constructors

        /// <summary>
        /// Passes a null angle, so the gate's existing angle is kept.
        /// </summary>
        public ModifyEllipseGateAction(GateSelection selection, bool newInteraction, double? centerX, double? centerY, double? radiusX, double? radiusY)
            : this(selection, newInteraction, centerX, centerY, radiusX, radiusY, null)
        { }

        public ModifyEllipseGateAction(GateSelection selection, bool newInteraction, double? centerX, double? centerY, 
                                                double? radiusX, double? radiusY, double? angle)
            : base(selection)
        {
            // Normalize starts false and can only be turned on afterwards through the Normalize
            // property, before Execute runs.
            Settings = new EllipticalGateSettings(centerX, centerY, radiusX, radiusY, angle, false);

            _StartsNewInteraction = newInteraction;
            // Exactly one gate name gives the singular text with that name formatted in. Zero or
            // several names give the plural text.
            if (selection.GateNames.Count != 1)
            {
                _Description = Properties.Resources.Sheet_Action_ModifyGate_Plural;
            }
            else
            {
                _Description = String.Format(CultureInfo.CurrentCulture, Properties.Resources.Sheet_Action_ModifyGate_Singular, selection.GateNames[0]);
            }
        }
        #endregion

        public override string Description
        {
            get { return _Description; }
        }

        /// <summary>
        /// Forwards to the settings object, which is what Execute hands to each gate.
        /// </summary>
        public bool Normalize
        {
            get { return Settings.Normalize; }
            set { Settings.Normalize = value; }
        }
        #region Ugly?
        [Serializable]
        class EllipticalGateSettings : IGateVisitor
        {
            #region Private members

            private double? CenterX;
            private double? CenterY;
            private double? RadiusX;
            private double? RadiusY;
            private double? Angle;

            #endregion

            #region Constructors
            public EllipticalGateSettings(double? centerX, double? centerY, double? radiusX, double? radiusY, double? angle, bool normalize)
            {
                CenterX = centerX;
                CenterY = centerY;
                RadiusX = radiusX;
                RadiusY = radiusY;
                Angle = angle;
                Normalize = normalize;
            }
            #endregion
            #region Public properties
            public bool Normalize { get; set; }
            #endregion

            #region IGateVisitor Members
            public void Visit(EllipticalGate gate)
            {
                var xAxis = gate.Axes[0];
                var yAxis = gate.Axes[1];

                // Centre coordinates arrive in logical (axis) units and are stored in world units
                // via each axis. The radii and angle are copied without conversion.
                if (CenterX != null) gate.X = xAxis.LogicalToWorld(CenterX.Value);
                if (CenterY != null) gate.Y = yAxis.LogicalToWorld(CenterY.Value);
                // With Normalize on, a negative radius is made positive, e.g. RadiusX = -3 gives A
                // = 3. With it off, A = -3 is stored as is.
                if (RadiusX != null) gate.A = Normalize ? Math.Abs(RadiusX.Value) : RadiusX.Value;
                if (RadiusY != null) gate.B = Normalize ? Math.Abs(RadiusY.Value) : RadiusY.Value;
                if (Angle != null) gate.Angle = Angle.Value;

                // Records the axis scales that the shape values were set under. This is written
                // even when every value is null.
                gate.XScaleShapeBasedOn = xAxis.Scale;
                gate.YScaleShapeBasedOn = yAxis.Scale;
            }

            public void Visit(RadarEllipticalGate gate)
            {
                // Radar gates take the centre directly, with no axis conversion and no scale
                // recording.
                if (CenterX != null) gate.X = CenterX.Value;
                if (CenterY != null) gate.Y = CenterY.Value;
                if (RadiusX != null) gate.A = Normalize ? Math.Abs(RadiusX.Value) : RadiusX.Value;
                if (RadiusY != null) gate.B = Normalize ? Math.Abs(RadiusY.Value) : RadiusY.Value;
                if (Angle != null) gate.Angle = Angle.Value;
            }

            /// <summary>
            /// The remaining gate kinds have no ellipse shape, so reaching any of them throws
            /// InvalidOperationException and stops Execute partway through the selection.
            /// </summary>
            public void Visit(BooleanGate gate)
            {
                throw new InvalidOperationException();
            }

            public void Visit(LinearGate gate)
            {
                throw new InvalidOperationException();
            }

            public void Visit(PolygonalGate gate)
            {
                throw new InvalidOperationException();
            }

            public void Visit(RadarPolygonalGate gate)
            {
                throw new InvalidOperationException();
            }

            public void Visit(RadarRectangularGate gate)
            {
                throw new InvalidOperationException();
            }

            public void Visit(RectangularGate gate)
            {
                throw new InvalidOperationException();
            }
            #endregion
        }
        #endregion

        #region Action Members

        protected override void Execute(IModel model)
        {
            foreach (var gate in Selection.GetGates(model))
            {
                gate.Accept(Settings);
            }
        }

        public override bool Coalesce(IAction action)
        {
            ModifyEllipseGateAction item = action as ModifyEllipseGateAction;
            // Checks the incoming action's interaction flag and compares the gate sets through
            // GateSelection.AreSameSelection.
            return item != null && !item.StartsNewInteraction && GateSelection.AreSameSelection(Selection, item.Selection);
        }
        #endregion

        private string _Description;
        private bool _StartsNewInteraction;
        public bool StartsNewInteraction
        {
            get { return _StartsNewInteraction; }
        }

        private EllipticalGateSettings Settings;

        public new GateSelection Selection
        {
            // A direct cast, so a non-gate selection throws here rather than returning null.
            get { return (GateSelection)base.Selection; }
        }
    }
}
