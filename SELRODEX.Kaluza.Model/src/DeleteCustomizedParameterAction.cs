/*
 * Removes a list of customized parameters from the selected data set and from the protocol that
 * owns it, all within one batch update with reason DataSetChanged. Each parameter is matched by
 * Name: its data set column is removed if present, and its entry in the protocol's
 * CustomizedParameters dictionary is removed if present. Null items in the list are skipped. If
 * the data set has no owner or protocol, nothing changes.
 */
namespace SELRODEX.Kaluza.Model
{
    using System;
    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model.Properties;
    using System.Collections.Generic;

    [Serializable]
    public class DeleteCustomizedParameterAction : BaseAction
    {
        List<CustomizedParameter> CustomizedParameters;
        public DeleteCustomizedParameterAction(DataSetSelection selection, List<CustomizedParameter> customizedParameters) : base(selection)
        {
            CustomizedParameters = customizedParameters;
        }

        public override string Description
        {
            get
            {
                return Resources.DeleteCustomizedParameterDescription;
            }
        }

        public DataSetSelection Selection
        {
            get { return (DataSetSelection)base.Selection; }
        }

        private void RemoveCustomizedParameters()
        {
            DataSet dataSet = this.Selection.DataSet;
            if (this.Selection.DataSet.Owner != null)
            {
                Protocol protocol = this.Selection.DataSet.Owner.Protocol;
                if (protocol != null)
                {
                    // Names missing from the columns or the dictionary are ignored, so deleting
                    // the same parameter twice leaves the data unchanged the second time.
                    foreach (CustomizedParameter customizedParameter in CustomizedParameters)
                    {
                        if (customizedParameter != null && dataSet.Columns.ContainsName(customizedParameter.Name))
                        {
                            dataSet.Columns.Remove(customizedParameter.Name);
                        }
                        if (customizedParameter != null && protocol.CustomizedParameters.ContainsKey(customizedParameter.Name))
                        {
                            protocol.CustomizedParameters.Remove(customizedParameter.Name);
                        }
                    }
                    // EngineID is cleared once after the loop, even when no item in the list
                    // matched anything.
                    this.Selection.DataSet.EngineID = null;
                }
            }
        }

        protected override void Execute(IModel model)
        {
            using (this.Selection.Entry.StartBatchUpdate(SyncReason.DataSetChanged))
            {
                RemoveCustomizedParameters();
            }
        }
    }
}
