/*
 * Replaces an old measurement name with a new one on the selected worklist entry for the data set
 * at DataSetIndex. It then prunes unused measurements from the protocol that index points to, and
 * refreshes the entry's measurement list.
 */
namespace SELRODEX.Kaluza.Model
{
    using System;
    using SELRODEX.Kaluza.Core;

    [Serializable]
    public class ReplaceParameterAction : BaseAction
    {
        private readonly string OldMeasurementName;
        private readonly string NewMeasurementName;
        private readonly int DataSetIndex;

        public ReplaceParameterAction(WorklistModelSelection selection, int dataSetIndex, string oldMeasurementName, string newMeasurementName)
            : base(selection)
        {
            DataSetIndex = dataSetIndex;
            OldMeasurementName = oldMeasurementName;
            NewMeasurementName = newMeasurementName;
        }

        public override string Description
        {
            get
            {
                return Properties.Resources.ReplaceParameterAction_Description;
            }
        }

        public WorklistModelSelection Selection
        {
            get { return (WorklistModelSelection)base.Selection; }
        }

        protected override void Execute(IModel model)
        {
            var entry = Selection.Entry;
            entry.ReplaceInvalidMeasurement(DataSetIndex, OldMeasurementName, NewMeasurementName);

            // An index above zero addresses a child through Children[DataSetIndex], whose own
            // protocol is pruned; any other index prunes the entry's protocol. UpdateMeasurements
            // runs on the entry's protocol in both cases.
            if (DataSetIndex > 0)
            {
                entry.Children[DataSetIndex].Protocol.RemoveUnusedMeasurements();
            }
            else
            {
                entry.Protocol.RemoveUnusedMeasurements();
            }

            entry.Protocol.UpdateMeasurements();
        }
    }
}
