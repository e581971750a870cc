/*
 * Sets the corners of rectangular gates in a selection as one action, with each corner coordinate
 * optional. The constructor packs the four values into a private visitor, RectangularGateSettings,
 * and fixes the description text; Execute passes that visitor to each selected gate, whose type
 * picks the Visit overload. Plain rectangular gates convert the values from logical to world units
 * through their first two axes, radar rectangular gates store them as given, and any other gate
 * type throws InvalidOperationException.
 */
using System;
using System.Globalization;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class ModifyRectangularGateAction : BaseAction, IPlotItemModificationAction
    {
        bool _StartsNewInteraction;
        string _Description;
        private RectangularGateSettings Settings;

        public ModifyRectangularGateAction(GateSelection selection, double? x0, double? y0, double? x1, double? y1, bool startNewInteraction)
            : base(selection)
        {
            this.Settings = new RectangularGateSettings(x0, y0, x1, y1);
            _StartsNewInteraction = startNewInteraction;
            // The description is built once here: a single gate is named, and any other count uses
            // the plural text.
            if (selection.GateNames.Count == 1)
                _Description = string.Format(CultureInfo.CurrentCulture, Resources.Sheet_Action_ModifyGate_Singular, selection.GateNames[0]);
            else
                _Description = Resources.Sheet_Action_ModifyGate_Plural;
        }

        public override string Description
        {
            get { return _Description; }
        }

        /// <summary>
        /// Forwards to the visitor, so setting it after construction but before Execute still takes
        /// effect.
        /// </summary>
        public bool Normalize
        {
            get { return this.Settings.Normalize; }
            set { this.Settings.Normalize = value; }
        }

        public new GateSelection Selection
        {
            get { return (GateSelection)base.Selection; }
        }

        public bool StartsNewInteraction { get { return _StartsNewInteraction; } }

        protected override void Execute(IModel model)
        {
            foreach (Gate gate in Selection.GetGates(model))
                gate.Accept(this.Settings);
        }

        /// <summary>
        /// Only the type, the interaction flag and the selection are compared; corner values are
        /// not.
        /// </summary>
        public override bool Coalesce(IAction action)
        {
            ModifyRectangularGateAction modify = action as ModifyRectangularGateAction;
            bool result = modify != null
                && modify.StartsNewInteraction == false
                && GateSelection.AreSameSelection(Selection, modify.Selection);
            return result;
        }

        [Serializable]
        private class RectangularGateSettings : IGateVisitor
        {
            private double? X0;
            private double? X1;
            private double? Y0;
            private double? Y1;

            /// <summary>
            /// Parameters come in x0, y0, x1, y1 order, unlike the field order, and a null keeps
            /// the gate's current value for that corner.
            /// </summary>
            public RectangularGateSettings(double? x0, double? y0, double? x1, double? y1)
            {
                this.X0 = x0;
                this.X1 = x1;
                this.Y0 = y0;
                this.Y1 = y1;
            }

            /// <summary>
            /// Gets/Sets whether or not the gate should be normalized such that X0 &lt; X1 and Y0 &lt; Y1.
            /// </summary>
            public bool Normalize
            {
                get;
                set;
            }

            public void Visit(RadarRectangularGate gate)
            {
                if (this.X0.HasValue == true)
                    gate.X0 = this.X0.Value;
                if (this.X1.HasValue == true)
                    gate.X1 = this.X1.Value;
                if (this.Y0.HasValue == true)
                    gate.Y0 = this.Y0.Value;
                if (this.Y1.HasValue == true)
                    gate.Y1 = this.Y1.Value;

                // Swapping runs after all four writes and compares the resulting values, including
                // unchanged ones; e.g. a new X0 = 8 with the gate's existing X1 = 3 ends as X0 = 3
                // and X1 = 8.
                if (this.Normalize == true && gate.X0 > gate.X1)
                {
                    double swap = gate.X0;
                    gate.X0 = gate.X1;
                    gate.X1 = swap;
                }
                if (this.Normalize == true && gate.Y0 > gate.Y1)
                {
                    double swap = gate.Y0;
                    gate.Y0 = gate.Y1;
                    gate.Y1 = swap;
                }
            }

            public void Visit(RectangularGate gate)
            {
                // Values are converted with axis 0 for X and axis 1 for Y before they are stored,
                // so normalization compares world coordinates.
                GateAxis x = gate.Axes[0];
                GateAxis y = gate.Axes[1];
                if (this.X0.HasValue == true)
                    gate.X0 = x.LogicalToWorld(this.X0.Value);
                if (this.X1.HasValue == true)
                    gate.X1 = x.LogicalToWorld(this.X1.Value);
                if (this.Y0.HasValue == true)
                    gate.Y0 = y.LogicalToWorld(this.Y0.Value);
                if (this.Y1.HasValue == true)
                    gate.Y1 = y.LogicalToWorld(this.Y1.Value);

                if (this.Normalize == true && gate.X0 > gate.X1)
                {
                    double swap = gate.X0;
                    gate.X0 = gate.X1;
                    gate.X1 = swap;
                }
                if (this.Normalize == true && gate.Y0 > gate.Y1)
                {
                    double swap = gate.Y0;
                    gate.Y0 = gate.Y1;
                    gate.Y1 = swap;
                }
            }

            /// <summary>
            /// Every gate type other than the two rectangular ones throws, and gates visited
            /// earlier in Execute have already been changed by then.
            /// </summary>
            public void Visit(BooleanGate gate)
            {
                throw new InvalidOperationException();
            }

            public void Visit(EllipticalGate gate)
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

            public void Visit(RadarEllipticalGate gate)
            {
                throw new InvalidOperationException();
            }

            public void Visit(RadarPolygonalGate gate)
            {
                throw new InvalidOperationException();
            }
        }
    }
}
