using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;
using System;

namespace SELRODEX.Kaluza.UI.Pane
{
    /// <summary>
    /// Undoable action that sets the autofluorescence value of one detector in the selected
    /// protocol.
    /// </summary>
    [Serializable]
    public class SetAutofluorescenceValueAction : BaseAction
    {
        private readonly double Value;


        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="SetAutofluorescenceValueAction"/> class.
        /// </summary>
        public SetAutofluorescenceValueAction(DetectorSelection selection, double value)
            : base(selection)
        {
            Value = value;
        }
        #endregion

        #region BaseAction Members
        /// <summary>
        /// Gets the description.
        /// </summary>
        public override string Description
        {
            get { return Resources.SetAutoFluorescenceValueAction_Description; }
        }
        #endregion

        /// <summary>
        /// Gets the typed selection.
        /// </summary>
        public DetectorSelection Selection { get { return (DetectorSelection)base.Selection; } }

        /// <summary>
        /// Executes the specified model.
        /// </summary>
        /// <param name="model">The model.</param>
        protected override void Execute(IModel model)
        {
            // Shows the busy cursor before the change, which may set off a recalculation.
            MouseUtilities.BeginLongOperation();
            // Only the selected detector's entry changes; other detectors keep their values.
            Selection.Protocol.Compensation.Autofluorescence[Selection.Detector] = Value;
        }
    }
}
