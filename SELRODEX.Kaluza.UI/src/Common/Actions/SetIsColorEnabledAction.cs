using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELRODEX.Kaluza.UI.Common.Actions
{
    /// <summary>
    /// Enables or disables coloring for the selected gates.
    /// </summary>
    [Serializable]
    public class SetIsColorEnabledAction : BaseAction
    {
        private bool _NewValue;

        /// <summary>
        /// Constructor for a SetIsColorEnabledAction
        /// </summary>
        /// <param name="selection">The selection that identifies what will be changed on Execute</param>
        /// <param name="newValue">a boolean, the setting to change the group to</param>
        public SetIsColorEnabledAction(GateSelection selection, bool newValue)
            : base(selection)
        {
            _NewValue = newValue;
        }

        /// <summary>
        /// Gets the description of this action
        /// </summary>
        public override string Description
        {
            get { return Properties.Resources.Common_SetIsColorEnabled_Description; }
        }

        /// <summary>
        /// Gets the current selection as the GateSelection type.
        /// (base.Selection is type ISelection)
        /// </summary>
        public GateSelection Selection
        {
            get { return (GateSelection)base.Selection; }
        }


        /// <summary>
        /// Instructs the action to perform as it was intended to.
        /// In this case set the gates in a group to the desired setting of on or off.
        /// </summary>
        /// <param name="model">the model the action is to perform upon.</param>
        protected override void Execute(IModel model)
        {
            AnalysisModel analysisModel = model as AnalysisModel;

            if (analysisModel == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            WorklistEntry entry = analysisModel.Worklist[Selection.WorklistIndex];

            // These gates are resolved fresh from the model each time Execute runs.
            IList<Gate> gates = Selection.GetGates(analysisModel);

            //Don't allow gates to be enabled more than we allow.
            if (_NewValue && !CanEnableGates(gates))
            {
                // Enabling is all or nothing. If the limit would be exceeded, no gate is changed.
                throw new KaluzaException(CommonMessages.ReachedGateLimitError);
            }

            //Color enable and update color only for gates that need it.
            foreach (Gate gate in gates)
            {
                // Only gates still using the default color get a new pattern, and only when
                // enabling. Disabling keeps the current color.
                if (gate.IsDefaultColor && _NewValue)
                { //Gate is being color enabledand used the defult.
                    //Give it a new color.
                    gate.Color = GetNewGateColor(entry.Protocol);
                }

                // Each gate is enabled after it gets its color, so GetNewGateColor for the next
                // gate counts the color just given.
                gate.IsColorEnabled = _NewValue;
            }
        }

        /// <summary>
        /// Gets whether a gate can be changed to an enabled status.
        /// </summary>
        /// <param name="gate">The gate</param>
        /// <returns>true if it can be enabled, false otherwise</returns>
        public static bool CanEnableGate(Gate gate)
        {
            if (gate == null)
            {
                throw new ArgumentNullException(nameof(gate));
            }

            DataSetRef dsRef = gate.DataSetRef;

            if (gate.IsColorEnabled == false)
            { //want to know if we can go to enabled.
                  
                // This counts enabled gates in the same data set only, not across the whole
                // protocol.
                int currentEnableCount = dsRef.Owner.Owner.Gates.GetGatesIn(dsRef).Count(g => (g.IsColorEnabled));

                // Strictly less than, so the one gate being enabled still fits within the maximum.
                return (currentEnableCount < Constants.MaximumColorEnabledCount);

            }
            else
            { //Already enabled?
                return true;
            }
        }

        /// <summary>
        /// Determines wheter the gates in the list can be enabled.
        /// </summary>
        /// <param name="gates">list of gates</param>
        /// <returns>true if they all can be enabled, false otherwise</returns>
        public static bool CanEnableGates(IList<Gate> gates)
        {
            if (gates == null)
            {
                throw new ArgumentNullException(nameof(gates));
            }

            if (gates.Count == 0)
            {
                // An empty list reports false, so enabling nothing throws the limit error in
                // Execute.
                return false;
            }

            // All gates are assumed to share the first gate's data set; GateSelection enforces
            // this on construction.
            DataSetRef dsRef = gates[0].DataSetRef;

            //Get the current number of enabled gates
            int currentEnableCount = dsRef.Owner.Owner.Gates.GetGatesIn(dsRef).Count(g => (g.IsColorEnabled));

            //Get the number of gates in the list that are currently disabled.
            int toBeEnabledCount = gates.Count(g => !g.IsColorEnabled);

            // Already-enabled gates in the list are not counted twice. For example, a maximum of 8
            // with 6 enabled allows 2 more.
            return (currentEnableCount + toBeEnabledCount <= Constants.MaximumColorEnabledCount);
        }

        /// <summary>
        /// Given the Protocol context returns a color for it that should ne different than everything currently in use
        /// in the protocol.
        /// </summary>
        /// <param name="containingProtocol">The Protocol that is considering a new gate who just got color enabled.</param>
        /// <returns>A new color, distinct from everything else currently in use for the protocol provided.</returns>
        public static ColorPattern GetNewGateColor(Protocol containingProtocol)
        {
            //Obtain a pattern list that does not include the patterns used by gates in the protocol.
            //Also, don't include the default color in that list, default color can be used by multiple entities.
            IEnumerable<ColorPattern> used = containingProtocol.Gates.AllGates.Where(g => g.IsColorEnabled).Select(g => g.Color);

            //Ignore the "Default" color to facilitate it showing up several times as a sample or control gate color.
            List<ColorPattern> ignoreColors = new List<ColorPattern> { containingProtocol.DefaultEventColor };

            // This is true when no gate in the whole protocol is enabled yet, and is passed to the
            // palette so it can choose its starting color.
            bool thisIsTheFirstGateBeingColorEnabled = (containingProtocol.Gates.AllGates.Where(g => g.IsColorEnabled).Count() == 0);

            //Depending on User setting; choose between black and white backgrounds.
            if (Settings.Default.User_Options_UseBlackBackgrounds)
            {
                return ColorPalette.SelectAvailableColorPattern(ColorPalette.BlackBackgroundColors, used, ignoreColors, thisIsTheFirstGateBeingColorEnabled);
            }
            else
            {
                return ColorPalette.SelectAvailableColorPattern(ColorPalette.WhiteBackgroundColors, used, ignoreColors, thisIsTheFirstGateBeingColorEnabled);
            }
        }

    }
}
