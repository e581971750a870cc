using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Properties;
using System;
using System.Linq;

namespace SELRODEX.Kaluza.UI.Pane
{
    /// <summary>
    /// Undoable action that reapplies the selected entry's compensation to its secondary child data
    /// set.
    /// </summary>
    [Serializable]
    public class RecalculateAction : BaseAction
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="RecalculateAction"/> class.
        /// </summary>
        /// <param name="selection">The selection.</param>
        public RecalculateAction(WorklistModelSelection selection) : base(selection) { }
        #endregion

        #region BaseAction Members
        /// <summary>
        /// Gets the description.
        /// </summary>
        public override string Description
        {
            get { return Resources.RecalculateAction_Description; }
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
            var entry = Selection.Entry;
            // Only the first child marked Secondary is used; when there is none the action does
            // nothing.
            var secondaryEntry = entry.Children.FirstOrDefault(w => w.ComponentType == ComponentType.Secondary);
            if(secondaryEntry != null)
            {
                // Compensation is copied only when both protocols compensate the same set of
                // detectors, matched by detector name and ignoring order.
                if(secondaryEntry.Protocol.Compensation.CompensatedDetectorNames.SetEquals(entry.Protocol.Compensation.CompensatedDetectorNames, Detector.NameComparer.Equals))
                {
                    // A single target at index 0 of the one-element array is the secondary entry.
                    ApplyCompensationActionUtilities.ApplyCompensationInnerExecute(entry, new[] { secondaryEntry }, new int[] { 0 });
                }
            }
        }
    }
}
