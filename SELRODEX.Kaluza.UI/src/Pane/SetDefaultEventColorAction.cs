using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;
using System;


namespace SELRODEX.Kaluza.UI.Pane
{
    /// <summary>
    /// Undoable action that sets the default event color on the selected entry's protocol.
    /// </summary>
    [Serializable]
    public class SetDefaultEventColorAction : BaseAction
    {
        private readonly ColorPattern Color;


        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="SetDefaultEventColorAction"/> class.
        /// </summary>
        public SetDefaultEventColorAction(WorklistModelSelection selection, ColorPattern color)
            : base(selection)
        {
            Color = color;
        }
        #endregion

        #region BaseAction Members
        /// <summary>
        /// Gets the description.
        /// </summary>
        public override string Description
        {
            get { return Resources.SetDefaultEventColorAction_Description; }
        }
        #endregion

        /// <summary>
        /// Gets the typed selection.
        /// </summary>
        public WorklistModelSelection Selection { get { return (WorklistModelSelection)base.Selection; } }

        /// <summary>
        /// Executes the specified model.
        /// </summary>
        /// <param name="model">The model.</param>
        protected override void Execute(IModel model)
        {
            // Sets the color on the entry's own protocol, not on its child data sets.
            Selection.Entry.Protocol.DefaultEventColor = Color;
        }
    }
}
