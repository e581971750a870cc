/*
 * Adds or replaces a customized parameter in the protocol that owns the selected data set. Execute
 * opens a batch update on the selection's entry with reason DataSetChanged and runs
 * AddCustomizedParameter inside it, so the column removal, the dictionary write and the
 * measurement changes form one update. If the data set has no owner, or the owner has no protocol,
 * nothing changes. The parameter's Name is the single key used for the data set column, the
 * protocol dictionary and the measurement lookup.
 */
namespace SELRODEX.Kaluza.Model
{
    using System;
    using System.Linq;
    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model.Properties;
    using System.Collections.Generic;

    [Serializable]
    public class AddCustomizedParameterAction : BaseAction
    {
        /// <summary>
        /// The parameter to add or replace; it is stored at construction and read only by
        /// AddCustomizedParameter.
        /// </summary>
        CustomizedParameter CustomizedParameter;
        public AddCustomizedParameterAction(DataSetSelection selection, CustomizedParameter customizedParameter, IEnumerable<DataColumn> desiredColumns) : base(selection)
        {
            this.CustomizedParameter = customizedParameter;
        }

        public override string Description
        {
            get
            {
                return Resources.AddCustomizedParameterDescription;
            }
        }

        public DataSetSelection Selection
        {
            get { return (DataSetSelection)base.Selection; }
        }


        private void AddCustomizedParameter()
        {
            DataSet dataSet = this.Selection.DataSet;
            if (this.Selection.DataSet.Owner != null)
            {
                Protocol protocol = this.Selection.DataSet.Owner.Protocol;
                if (protocol != null)
                {
                    // An existing column with the same name is removed first, so the data set does
                    // not keep a column built from the earlier definition.
                    if (this.CustomizedParameter != null && dataSet.Columns.ContainsName(this.CustomizedParameter.Name))
                    {
                        dataSet.Columns.Remove(this.CustomizedParameter.Name);
                    }
                    // When the name is already registered, the stored definition is replaced and
                    // the measurement under that name is flagged with IsForceUpdateRange; this
                    // indexer read expects a measurement with that name to exist.
                    if (protocol.CustomizedParameters.ContainsKey(this.CustomizedParameter.Name))
                    {
                        protocol.CustomizedParameters[this.CustomizedParameter.Name] = this.CustomizedParameter;
                        protocol.Measurements[this.CustomizedParameter.Name].IsForceUpdateRange = true;
                    }
                    else
                    {
                        protocol.CustomizedParameters.Add(this.CustomizedParameter.Name, this.CustomizedParameter);
                    }
                    if (protocol.Measurements.Contains(this.CustomizedParameter.Name))
                    {
                        protocol.Measurements[this.CustomizedParameter.Name].Description  = this.CustomizedParameter.Description;
                    }
                    // EngineID is cleared on both the add and the replace path, after the protocol
                    // has been updated.
                    this.Selection.DataSet.EngineID = null;
                }
            }
        }

        protected override void Execute(IModel model)
        {
            // The using block disposes the batch update even when AddCustomizedParameter throws.
            using (this.Selection.Entry.StartBatchUpdate(SyncReason.DataSetChanged))
            {
                AddCustomizedParameter();
            }
        }
    }
}
