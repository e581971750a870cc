/*
 * Applies one axis scale mode either to an explicitly given protocol, on its own, or to every
 * selected worklist entry's protocol, and for container entries also to each data set's protocol.
 * The mode is serialized with the action but the target protocol is not, so a deserialized action
 * falls back to the selection.
 */
using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Worklist
{
    /// <summary>
    /// Sets the axis scale mode on one given protocol, or on every selected entry. Containers also
    /// update each data set's protocol.
    /// </summary>
    [Serializable()]
    public class SetProtocolModeAction : BaseAction
    {
        /// <summary>
        /// Legacy is only the initial value; both constructors overwrite it.
        /// </summary>
        private ScaleModeType _modeType = ScaleModeType.Legacy;

        [NonSerialized]
        private Protocol _currentProtocol;

        public SetProtocolModeAction(ScaleModeType type)
        {
            _modeType = type;
        }

        /// <summary>
        /// Passing a null protocol makes the action behave like the one-argument constructor.
        /// </summary>
        public SetProtocolModeAction(ScaleModeType type, Protocol curProtocol)
        {
            _modeType = type;
            _currentProtocol = curProtocol;
        }

        protected override void Execute(IModel model)
        {
            // An explicit protocol overrides the selection and is the only thing changed.
            if (_currentProtocol != null)
            {
                _currentProtocol.CurrentMode = _modeType;
                return;
            }

            AnalysisModel analysisModel = WorklistUtilities.GetAnalysisModel(model);
            // With no selected entries the loop does nothing. Non-container entries skip the
            // data-set pass and only their own protocol is changed.
            IEnumerable<WorklistEntry> worklistEntries = analysisModel.Worklist.SelectedEntries;
            foreach (WorklistEntry worklistEntry in worklistEntries)
            {
                if (worklistEntry.ContainerType == ContainerType.Container)
                {
                    foreach (DataSetRef dataSetRef in worklistEntry.Protocol.DataSetRefs)
                    {
                        dataSetRef.Protocol.CurrentMode = _modeType;
                    }
                }

                worklistEntry.Protocol.CurrentMode = _modeType;
            }
        }

        public override string Description
        {
            get { return "Set Protocol Mode action"; }
        }
    }
}
