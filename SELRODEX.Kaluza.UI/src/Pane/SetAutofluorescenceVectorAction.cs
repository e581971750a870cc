using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;
using System;

namespace SELRODEX.Kaluza.UI.Pane
{
    /// <summary>
    /// Updates autofluorescence values for every detector in the data set.
    /// </summary>
    [Serializable]
    public class SetAutofluorescenceVectorAction : BaseAction
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="SetAutofluorescenceVectorAction"/> class.
        /// </summary>
        /// <param name="selection">The selection.</param>
        public SetAutofluorescenceVectorAction(WorklistModelSelection selection,
            int dataSetIndex,
            double[] newAutofluorescence)
            : base(selection)
        {
            // A null vector is rejected here so that Execute can index into it freely.
            if (newAutofluorescence == null)
            {
                throw new ArgumentNullException("newAutofluorescence");
            }
            DataSetIndex = dataSetIndex;
            NewAutofluorescence = newAutofluorescence;
        }
        #endregion

        /// <summary>
        /// The New Autofluorescence values
        /// </summary>
        internal double[] NewAutofluorescence 
        {
            get;
            private set;
        }

        internal int DataSetIndex
        {
            get;
            private set;
        }

        #region BaseAction Members
        /// <summary>
        /// Gets the description.
        /// </summary>
        public override string Description
        {
            get { return Resources.SetAutoFluorescenceVectorAction_Description; }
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
            WorklistEntry entry = Selection.Entry;
            // An entry without children is edited directly; otherwise the child at DataSetIndex is
            // used, which must be in range.
            Protocol protocol = entry.Children.Count == 0 ? entry.Protocol : entry.Children[DataSetIndex].Protocol;

            MouseUtilities.BeginLongOperation();
            // Values are matched to detectors by position: element i goes to the protocol's i-th
            // detector. The array needs at least as many elements as there are detectors; any
            // extra elements are ignored. For example, with 3 detectors and 4 values, the fourth
            // value goes unused.
            for (int i = 0; i < protocol.Detectors.Count; ++i)
            {
                var detector = protocol.Detectors[i];
                protocol.Compensation.Autofluorescence[detector] = NewAutofluorescence[i];
            }
            return;
        }
    }
}
