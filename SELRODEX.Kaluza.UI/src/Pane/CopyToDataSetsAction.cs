/*
 * Copies compensation from one child data set of the selected worklist entry to chosen sibling
 * data sets. Execute checks that the model is an analysis model and starts the long-operation
 * cursor. It then passes the source child, the entry's full child list and the target indices to
 * the shared compensation helper.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Properties;
using System;
using System.Collections;
using System.Collections.Generic;


namespace SELRODEX.Kaluza.UI.Pane
{
    [Serializable]
    public class CopyToDataSetsAction : BaseAction
    {
        /// <summary>
        /// Index into Selection.Entry.Children that picks the source data set.
        /// </summary>
        private readonly int FromDataSetIndex;
        /// <summary>
        /// Target positions in the same child list. The sequence reference is stored as given, so
        /// it is enumerated only when the helper uses it.
        /// </summary>
        private readonly IEnumerable<int> ToDataSets;


        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="CopyToDataSetsAction"/> class.
        /// </summary>
        /// <param name="selection">The selection.</param>
        public CopyToDataSetsAction(
            WorklistModelSelection selection,
            int fromDataSetIndex,
            IEnumerable<int> toDataSets)
            : base(selection)
        {
            FromDataSetIndex = fromDataSetIndex;
            ToDataSets = toDataSets;
        }
        #endregion

        #region BaseAction Members
        /// <summary>
        /// Gets the description.
        /// </summary>
        public override string Description
        {
            get { return Resources.CopyToDataSetsAction_Description; }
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
            // A model of any other type also ends in an ArgumentNullException naming "model", even
            // when the argument is not null.
            AnalysisModel analysisModel = model as AnalysisModel;
            if (analysisModel == null)
            {
                throw new ArgumentNullException("model");
            }
            // The busy cursor is started before the compensation work begins.
            MouseUtilities.BeginLongOperation();

            // Source and targets come from the same entry's children, and the helper resolves
            // ToDataSets against that list.
            ApplyCompensationActionUtilities.ApplyCompensationInnerExecute(
                Selection.Entry.Children[FromDataSetIndex],
                Selection.Entry.Children,
                ToDataSets);

            return;

        }
    }
}
