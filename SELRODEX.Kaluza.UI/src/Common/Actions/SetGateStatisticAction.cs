using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;
using System;

namespace SELRODEX.Kaluza.UI.Common.Actions
{
    /// <summary>
    /// Sets either the statistics label visibility or the statistic shown for the selected gates.
    /// </summary>
    [Serializable]
    public class SetGateStatisticAction : BaseAction
    {
        #region fields
        private bool? _ShowLabel;
        private GateStatistics? _Statistic;
        #endregion fields

        #region constructors
        /// <summary>
        /// Constructor for a SetGateStatisticAction
        /// </summary>
        /// <param name="selection">The selection that identifies what will be changed on Execute.</param>
        /// <param name="showStatLabel">A tri-state, set the gate's to true, false or unknown.</param>
        public SetGateStatisticAction(GateSelection selection, bool? showStatLabel, GateStatistics? stat, bool UpdateLabel)
            : base(selection)
        {
            //Only update one of those two!
            if (UpdateLabel)
            {
                // Exactly one field is non-null, so Execute changes only the label or only the
                // statistic, never both.
                _ShowLabel = showStatLabel;
                _Statistic = null;
            }
            else
            {
                _Statistic = stat;
                _ShowLabel = null;
            }
        }
        #endregion constructors

        #region properties
        /// <summary>
        /// Gets the description of this action
        /// </summary>
        public override string Description
        {
            get { return Properties.Resources.Common_SetGateStatisticActionDescription; }
        }

        public GateSelection Selection
        {
            get { return (GateSelection)base.Selection; }
        }
        #endregion properties

        #region methods
        /// <summary>
        /// Instructs the action to perform as it was intended to.
        /// </summary>
        /// <param name="model">the model the action is to perform upon.</param>
        protected override void Execute(IModel model)
        {
            foreach (Gate g in Selection.GetGates(model))
            {
                if (_ShowLabel != null)
                {
                    // A null _ShowLabel means the label visibility is left untouched.
                    g.ShowGateStatisticsLabel = (bool)_ShowLabel;
                }

                if (_Statistic != null)
                {
                    g.GateStatistics = (GateStatistics)_Statistic;
                }
            }

        }
        #endregion methods
    }
}
