/*
 * Moves one or more named gates to a new precedence position within one data set of a protocol.
 * The gate names are read from the selection when the action is built. Execute resolves the
 * protocol and the data set reference, turns each name into its position among that reference's
 * gates, and passes those positions with the target precedence to the gate collection's Move.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Properties;
using System;
using System.Collections.Generic;

namespace SELRODEX.Kaluza.UI.Pane
{
    [Serializable]
    public class SetGatePrecedenceAction : BaseAction
    {
        private readonly ICollection<string> GateNames;
        private readonly int NewPrecedence;

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="SetGatePrecedenceAction"/> class.
        /// </summary>
        public SetGatePrecedenceAction(GateSelection selection, int newPrecedence) 
            : base(selection)
        {
            // The names are read once here, and Execute works from these names.
            GateNames = selection.GateNames;
            NewPrecedence = newPrecedence;
        }
        #endregion

        #region BaseAction Members
        /// <summary>
        /// Gets the description.
        /// </summary>
        public override string Description
        {
            get { return Resources.SetGatePrecedenceAction_Description; }
        }
        #endregion

        /// <summary>
        /// Gets the typed selection.
        /// </summary>
        public GateSelection Selection { get { return (GateSelection)base.Selection; } }

        /// <summary>
        /// Executes the specified model.
        /// </summary>
        /// <param name="model">The model.</param>
        protected override void Execute(IModel model)
        {
            Protocol protocol = Selection.GetProtocol(model);

            List<int> sourceIndices = new List<int>();
            // Gates are looked up only within this data set reference, so the positions are
            // relative to it.
            var dataSetRefThing = protocol.DataSetRefs.Find(Selection.DataSetIndex);
            foreach(var name in GateNames)
            {
                // Positions follow the enumeration order of GateNames. For example, with gates A,
                // B, C and the names C then A, the list becomes 2, 0.
                sourceIndices.Add(protocol.Gates.GetGatesIn(dataSetRefThing).FirstIndex(G => G.Name == name));
            }

            // One Move call relocates all collected gates to NewPrecedence together.
            protocol.Gates.Move(dataSetRefThing, NewPrecedence, sourceIndices);
        }
    }
}
