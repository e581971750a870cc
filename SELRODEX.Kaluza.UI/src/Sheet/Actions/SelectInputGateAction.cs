using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// Changes the gate used to predicate events in a list of gated sheetitems.
    /// </summary>
    [Serializable]
    public class SelectInputGateAction : BaseAction
    {
        /// <summary>
        /// A null or empty name means "no input gate", which clears the input gate on every item.
        /// </summary>
        private string GateName;

        /// <summary>
        /// Initializes a new instance of the SelectInputGateAction class, based on a selection.
        /// </summary>
        /// <param name="selection">The selection of sheetitems.</param>
        /// <param name="gateName">The gate in the selection's dataset to use for predicating events.</param>
        public SelectInputGateAction(IDisplaysGatedEventsSelection selection, string gateName)
            : base(selection)
        {
            GateName = gateName;
        }

        /// <summary>
        /// Gets a description of the effect of the action.
        /// </summary>
        /// <value>A string describing the action.</value>
        public override string Description
        {
            get { return Properties.Resources.Sheet_SelectInputGateActionDescription; }
        }

        /// <summary>
        /// Gets the selection associated with this action.
        /// </summary>
        /// <value>The stored selection.</value>
        public new IDisplaysGatedEventsSelection Selection
        {
            get
            {
                return (IDisplaysGatedEventsSelection)base.Selection;
            }
        }

        /// <summary>
        /// Notifies whether any affected items are changed by this select operation.
        /// </summary>
        /// <param name="model">The model to evaluate the action with.</param>
        /// <returns>True if any affects items actually change; false otherwise.</returns>
        public bool ModifiesAnyItems(IModel model)
        {
            // Read-only: it reports whether Execute would change anything, using the same name
            // lookup per item dataset without touching GateHistory.
            bool result = false;
            foreach (IDisplaysGatedEvents item in Selection.GetIDisplaysGatedEventsItems(model))
            {
                DataSetRef dataSetRef = item.DataSetRef;
                Gate newInputGate = string.IsNullOrEmpty(GateName) ? null : Selection.GetProtocol(model).Gates.Find(dataSetRef, GateName);
                // The gate is resolved per item because each item may be on a different dataset;
                // an unmatched name gives null, which counts as a change if the item has a gate.
                result |= item.InputGate != newInputGate;
            }
            return result;
        }

        /// <summary>
        /// Actually executes the receiver.
        /// </summary>
        /// <param name="model">The model to execute the action with.</param>
        protected override void Execute(IModel model)
        {
            foreach (IDisplaysGatedEvents item in Selection.GetIDisplaysGatedEventsItems(model))
            {
                Gate newInputGate = null;

                if (!string.IsNullOrEmpty(GateName))
                {
                    var protocol = Selection.GetProtocol(model);
                    // The lookup uses each item's own dataset, so one name can resolve to a
                    // different gate, or none, on each item.
                    newInputGate = protocol.Gates.Find(item.DataSetRef, GateName);

                    if (newInputGate != null)
                    {
                        // Only gates that were actually found are added to the history, once per
                        // item, so duplicates are possible.
                        protocol.GateHistory.Add(newInputGate);
                    }
                }

                item.InputGate = newInputGate;

                var definesGates = item as IDefinesGates;
                if (definesGates != null)
                {
                    foreach (Gate gate in definesGates.VisibleGates)
                    {
                        // Gates defined by the item get the same input gate, so its child gates
                        // filter the same events.
                        gate.InputGate = newInputGate;
                    }
                }
            }
        }
    }
}
