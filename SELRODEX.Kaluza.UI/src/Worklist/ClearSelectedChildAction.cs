using System;
using System.Globalization;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Worklist
{
    [Serializable]
    public class ClearSelectedChildAction : BaseAction
    {
        #region Fields

        /// <summary>
        /// Captured at construction so the undo description keeps naming the container type even if
        /// the entry changes later.
        /// </summary>
        readonly ContainerType ContainerType;
        readonly int ChildIndex; 

        #endregion Fields

        #region Interface
        #region Public

        /// <summary>
        /// Clears one child of the single selected worklist entry; the selection and index are
        /// validated before any action is recorded.
        /// </summary>
        public static void Execute(AnalysisModel model, int childIndex)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            if (!WorklistUtilities.AreSelectionAndChildIndexValid(model, childIndex))
            {
                throw new InvalidOperationException();      // Command should have been disabled if not valid.
            }

            // The selection snapshot wraps the entry at SelectedEntryIndex, so it is the entry as
            // selected now, not at a later redo.
            model.Execute(new ClearSelectedChildAction(new WorklistModelSelection(model.Worklist[model.Worklist.SelectedEntryIndex]), childIndex));
        }

        #endregion Public 

        #endregion Interface

        #region Implementation
        #region Construction

        private ClearSelectedChildAction(WorklistModelSelection selection, int childIndex)
            : base(selection)
        {
            ContainerType = selection.Entry.ContainerType;
            ChildIndex = childIndex;
        }

        public override string Description
        {
            get { return string.Format(CultureInfo.CurrentCulture, Resources.Worklist_ActionDescription_ClearSelectedChildDataSet, ContainerType.Description()); }
        }
        #endregion Construction

        #region Properties
        /// <summary>
        /// We do not expect a Controller to listen to un-exec/re-exec of this Action, so do not provide any kind of Selection type.
        /// </summary>
        public WorklistModelSelection Selection
        {
            get { return (WorklistModelSelection)base.Selection; }
        }
        #endregion Properties

        #region Methods 
        #region Protected

        /// <summary>
        /// Perform the Action of clearing the Selected children of the Selected OBJECT
        /// into which we drag-and-dropped a new FCS File.
        /// (Alternatively called Clear Sample Contribution.)
        /// </summary>
        protected override void Execute(IModel model)
        {
            // Execute runs on every do and redo; it works through the stored entry and child
            // index, not the live selection.
            AnalysisModel amModel = WorklistUtilities.GetAnalysisModel(model);

            WorklistUtilities.ClearContainerChild(amModel, Selection.Entry, ChildIndex);
        }
        #endregion Protected
        #endregion Methods

        #endregion Implementation

    }
}
