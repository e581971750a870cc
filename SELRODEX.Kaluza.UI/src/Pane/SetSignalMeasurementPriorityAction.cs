/*
 * Sets the signal measurement priority order of one data set in the selected worklist entry. The
 * constructor stores a data set index and four measurements in order. Execute finds the data set
 * through the entry and passes the four as an array, in the order One, Two, Three, Four.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;
using System;

namespace SELRODEX.Kaluza.UI.Pane
{
    [Serializable]
    public class SetSignalMeasurementPriorityAction : BaseAction
    {
        /// <summary>
        /// Passed to the entry's FindDataSet, not used directly as an index into Children.
        /// </summary>
        private readonly int DataSetIndex;
        /// <summary>
        /// The four fields keep their constructor order, which becomes the array order in Execute.
        /// </summary>
        private readonly SignalMeasurement One;
        private readonly SignalMeasurement Two;
        private readonly SignalMeasurement Three;
        private readonly SignalMeasurement Four;


        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="SetSignalMeasurementPriorityAction"/> class.
        /// </summary>
        public SetSignalMeasurementPriorityAction(
            WorklistModelSelection selection,
            int dataSetIndex,
            SignalMeasurement one,
            SignalMeasurement two,
            SignalMeasurement three,
            SignalMeasurement four)
            : base(selection)
        {
            DataSetIndex = dataSetIndex;
            One = one;
            Two = two;
            Three = three;
            Four = four;
        }
        #endregion

        #region BaseAction Members
        /// <summary>
        /// Gets the description.
        /// </summary>
        public override string Description
        {
            get { return Resources.SetSignalMeasurementPriorityAction_Description; }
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
            // The data set is looked up each time Execute runs, from the entry the selection holds
            // at that moment.
            DataSet dataSetToModify = entry.FindDataSet(DataSetIndex);
            // A new four-element array is built on each run, and duplicate measurements are not
            // checked here.
            dataSetToModify.SetSignalPriority(new[] { One, Two, Three, Four });
        }
    }
}
