/*
 * Turns linked compensation on or off for the children of the currently selected worklist entry.
 * The entry is taken from the model's selected index rather than from a selection object. After
 * setting the flag, it calls LinkedCompensation.Update with one child: the selected child, or else
 * the first child.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;
using System;
using System.Linq;


namespace SELRODEX.Kaluza.UI.Pane
{
    [Serializable]
    public class SetIsCompensationLinkedAction : BaseAction
    {
        private readonly bool NewValue;

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="SetIsCompensationLinkedAction"/> class.
        /// </summary>
        public SetIsCompensationLinkedAction(bool newValue)
        {
            NewValue = newValue;
        }
        #endregion

        #region BaseAction Members
        /// <summary>
        /// Gets the description.
        /// </summary>
        public override string Description
        {
            get { return Resources.SetIsCompensationLinkedAction_Description; }
        }
        #endregion

        /// <summary>
        /// Executes the specified model.
        /// </summary>
        /// <param name="model">The model.</param>
        protected override void Execute(IModel model)
        {
            // A model of any other type also ends in an ArgumentNullException naming "model".
            AnalysisModel analysisModel = model as AnalysisModel;
            if (analysisModel == null)
            {
                throw new ArgumentNullException("model");
            }
            WorklistEntry entry = analysisModel.Worklist[analysisModel.Worklist.SelectedEntryIndex];
            MouseUtilities.BeginLongOperation();
            WorklistEntry selectedEntry = entry.Children.FirstOrDefault(e => e.IsSelected);
            if (selectedEntry == null)
            {
                // When no child is selected, the first child is used, and First throws
                // InvalidOperationException if there are no children.
                selectedEntry = entry.Children.First();
            }
            // The flag is set before Update, so the update runs with the new value already in
            // place.
            entry.Children.LinkCompensation = NewValue;
            LinkedCompensation.Update(selectedEntry);
        }
    }
}
