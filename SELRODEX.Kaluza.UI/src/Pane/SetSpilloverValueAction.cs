using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;
using System;

namespace SELRODEX.Kaluza.UI.Pane
{
    /// <summary>
    /// Undoable action that sets one spillover coefficient in the selected protocol's compensation.
    /// </summary>
    [Serializable]
    public class SetSpilloverValueAction : BaseAction
    {
        private readonly double Value;


        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="SetSpilloverValueAction"/> class.
        /// </summary>
        public SetSpilloverValueAction(DetectorSpilloverSelection selection, double value)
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
            get { return Resources.SetSpilloverValueAction_Description; }
        }
        #endregion

        /// <summary>
        /// Gets the typed selection.
        /// </summary>
        public DetectorSpilloverSelection Selection { get { return (DetectorSpilloverSelection)base.Selection; } }

        /// <summary>
        /// Executes the specified model.
        /// </summary>
        /// <param name="model">The model.</param>
        protected override void Execute(IModel model)
        {
            MouseUtilities.BeginLongOperation();
            // The matrix is indexed by source first and then contributor; swapping them would
            // write to the transposed cell.
            Selection.Protocol.Compensation.Spillover[Selection.Source, Selection.Contributor] = Value;
            return;
        }
    }
}
