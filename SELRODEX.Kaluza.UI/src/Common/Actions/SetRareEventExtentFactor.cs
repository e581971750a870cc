using System;

namespace SELRODEX.Kaluza.UI.Common.Actions
{
    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model;
    using SELRODEX.Kaluza.Model.Utility;

    /// <summary>
    /// Action to set extend factor which is being used to ramp the rare events in gate border
    /// </summary>
    [Serializable]
    public class SetRareEventExtentFactor : BaseAction
    {
        #region Variables
        private readonly double _RareEventExtendFactor;
        #endregion Variables

        #region Construction
        public SetRareEventExtentFactor(GateSelection selection, double newValue)
            : base(selection)
        {
            // This runs in the constructor, where _RareEventExtendFactor is still its default. The
            // early return therefore leaves the stored value at that default when newValue is
            // close to it, and either way the stored value ends up equal to or close to newValue.
            if (DoubleUtilities.AreClose(newValue, _RareEventExtendFactor))
            {
                return;
            }

            _RareEventExtendFactor = newValue;
        }
        #endregion Construction

        #region Public Properties/Methods
        public override string Description => UI.Properties.Resources.Sheet_ShowRareEventExtendFactorActionDescription;

        public new GateSelection Selection => (GateSelection)base.Selection;

        #endregion Public Properties/Methods

        #region Protected Properties/Methods
        /// <summary>
        /// Set/Reset extend factor for Particular gate
        /// </summary>
        /// <param name="model">Current Analysis Model.</param>
        protected override void Execute(IModel model)
        {
            foreach (var gate in Selection.GetGates(model))
            {
                gate.RareEventInfo = GetFactorFromDouble(_RareEventExtendFactor);
            }
        }

        #endregion Protected Properties/Methods

        #region Private Properties/Methods
        /// <summary>
        /// Rounds the value to an integer with Convert.ToInt32, which uses banker's rounding: 2.5
        /// becomes 2 and 3.5 becomes 4. Any value that is not a defined ExtendFactor member falls
        /// back to ExtendFactor.Zero. Values outside the int range throw an OverflowException.
        /// </summary>
        private ExtendFactor GetFactorFromDouble(double dPara)
        {
            ExtendFactor m_eFactor = ExtendFactor.Zero;
            int itemp = Convert.ToInt32(dPara);

            // This check is just to ensure that Values passed are from predefined list 
            // and not any random integer value.
            if (Enum.IsDefined(typeof(ExtendFactor), itemp))
            {
                m_eFactor = (ExtendFactor)itemp;
            }

            return m_eFactor;
        }
        #endregion Private Properties/Methods
    }
}
