/*
 * Installs a new absolute count setting on the data set that owns it. It then checks every data
 * set reference in the protocol. For each data set that names a beads gate, it sets the beads gate
 * engine id to -1 when that reference holds no gate with that name.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using System;
using System.Linq;

namespace SELRODEX.Kaluza.UI.Pane.Actions
{
    /// <summary>
    /// This action will update the protocol
    /// </summary>
    [Serializable]
    public class SetAbsoluteCountSettingAction : BaseAction
    {
        [NonSerialized]
        private AbsoluteCountSetting _newAboluteCountSetting;
        [NonSerialized]
        private Protocol _Protocol;

        public SetAbsoluteCountSettingAction(AbsoluteCountSetting setting, Protocol Protocol)
        {
            this._newAboluteCountSetting = setting;
            _Protocol = Protocol;
        }

        public override string Description
        {
            get
            {
                return string.Empty;
            }
        }

        protected override void Execute(IModel model)
        {

            // The target data set comes from the setting's own Owner, not from the model argument.
            DataSet owner = _newAboluteCountSetting.Owner;

            owner.ACSetting = this._newAboluteCountSetting;
            //Loop through all datasetrefs and check if gates are present
            foreach (DataSetRef datasetRef in _Protocol.DataSetRefs)
            {
                // Data sets with no setting, or with an empty beads gate name, have nothing to
                // check.
                if (datasetRef.DataSet.ACSetting != null && !string.IsNullOrEmpty(datasetRef.DataSet.ACSetting.FactorSetting.BeadsGateName))
                {
                    var gates = _Protocol.Gates.GetGatesIn(datasetRef).ToList();
                    // A gate counts as a match only if both its name and its DataSetRef agree.
                    Gate gate = gates.Find(g => g.Name == datasetRef.DataSet.ACSetting.FactorSetting.BeadsGateName
                        && g.DataSetRef == datasetRef);
                    if (gate == null)
                    {
                        // When a match is found, the engine id is left as it was.
                        datasetRef.DataSet.ACSetting.FactorSetting.BeadsGateEngineId = -1;
                    }
                }
            }

        }
    }
}
