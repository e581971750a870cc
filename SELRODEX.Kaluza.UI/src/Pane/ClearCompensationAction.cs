using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;
using System;
using System.Windows;


namespace SELRODEX.Kaluza.UI.Pane
{
    /// <summary>
    /// Undoable action that clears the compensation of every protocol in the selection.
    /// </summary>
    [Serializable]
    public class ClearCompensationAction : BaseAction
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ClearCompensationAction"/> class.
        /// </summary>
        /// <param name="selection">The selection.</param>
        public ClearCompensationAction(ProtocolSelection selection) : base(selection) { }
        #endregion

        #region BaseAction Members
        /// <summary>
        /// Gets the description.
        /// </summary>
        public override string Description
        {
            get { return Kaluza.UI.Properties.Resources.ClearCompensation_Description; }
        }
        #endregion
        /// <summary>
        /// Gets the typed selection.
        /// </summary>
        public ProtocolSelection Selection { get { return (ProtocolSelection)base.Selection; } }
               
        /// <summary>
        /// Executes the specified model.
        /// </summary>
        /// <param name="model">The model.</param>
        protected override void Execute(IModel model)
        {
            // Every protocol in the selection is cleared; an empty selection leaves the model
            // untouched.
            foreach (Protocol protocol in Selection.Protocols)
            protocol.Compensation.Clear();
        }
    }
}
