/*
 * Abstract base for actions that modify a line-type gate, working through a linear-coordinates
 * selection. The constructor stores optional X0, X1 and Y values for subclasses and fixes the
 * description once, based on how many items the selection holds.
 */
#region Imports

using System;
using System.Windows;
using System.Globalization;

using SELRODEX.Kaluza.UI;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;

using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Core;
#endregion

namespace SELRODEX.Kaluza.UI.Sheet.Actions {
    [Serializable]
    public abstract class BaseModifyLineTypeGateAction : BaseAction, IPlotItemModificationAction {
        protected bool _StartsNewInteraction;
        /// <summary>
        /// Each coordinate may be null; they are only stored here and read by subclasses.
        /// </summary>
        protected double? X0;
        protected double? X1;
        protected double? Y;
        protected string _Description;

        public bool Normalize { get; set; }

        public new ILinearCoordinatesSelection Selection { get { return (ILinearCoordinatesSelection)base.Selection; } }
        public bool StartsNewInteraction { get { return _StartsNewInteraction; } }

        protected BaseModifyLineTypeGateAction(ILinearCoordinatesSelection selection, double? x0, double? x1, double? y, bool startNewInteraction)
            : base(selection) {
            this.X0 = x0;
            this.X1 = x1;
            this.Y = y;
            this._StartsNewInteraction = startNewInteraction;

            // A single selected item gives a description with its name formatted in by the current
            // culture; zero or several items get the plural text.
            if (selection.Count == 1) {
                _Description = string.Format(CultureInfo.CurrentCulture, Properties.Resources.Sheet_Action_ModifyGate_Singular, selection.FirstName);
            } else {
                _Description = Properties.Resources.Sheet_Action_ModifyGate_Plural;
            }
        }

        public override string Description { get { return _Description; } }
    }
}
