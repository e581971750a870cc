using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;
using System;

namespace SELRODEX.Kaluza.UI.Common.Actions
{
    /// <summary>
    /// Sets the compensation algorithm of a worklist entry.
    /// </summary>
    [Serializable]
    public class SetCompensationAlgorithmAction : BaseAction
    {
        /// <summary>
        /// This holds only the requested algorithm; the entry itself is found again through the
        /// selection on every Execute.
        /// </summary>
        private readonly CompensationAlgorithm Algorithm;

        /// <summary>
        /// Constructor for a SetCompensationAlgorithmAction
        /// </summary>
        /// <param name="selection">The selection that identified what this action will change. (A worklist entry)</param>
        /// <param name="algorithm">The requested algorithm.</param>
        public SetCompensationAlgorithmAction(WorklistModelSelection selection, CompensationAlgorithm algorithm)
            : base(selection)
        {
            Algorithm = algorithm;
        }

        /// <summary>
        /// Gets the description of this action
        /// </summary>
        public override string Description
        {
            get { return Properties.Resources.SetCompensationAlgorithmAction_Description; }
        }
        
        /// <summary>
        /// The selection describing what this action will change.
        /// </summary>
        public WorklistModelSelection Selection
        {
            get { return (WorklistModelSelection)base.Selection; }
        }

        /// <summary>
        /// Instructs the action to perform as it was intended to.
        /// In this case set the compensation algorithm of the selected worklist entry.
        /// </summary>
        /// <param name="model">the model the action is to perform upon.</param>
        protected override void Execute(IModel model)
        {
            // The selection resolves the entry directly and does not use the model argument.
            WorklistEntry entry = Selection.Entry;
            entry.CompensationAlgorithm = Algorithm;
        }
    }
}
