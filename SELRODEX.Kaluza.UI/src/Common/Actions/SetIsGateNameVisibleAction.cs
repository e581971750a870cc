/*
 * Sets, or leaves alone, the name-visibility flag on every gate of a gate selection as an undoable
 * action with a resource-based description. The base class stores the selection, and this class
 * reads it back typed.
 */
using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Common.Actions
{
   [Serializable]
   internal class SetIsGateNameVisibleAction : BaseAction
   {
      private Boolean? _ShowName;

      public SetIsGateNameVisibleAction(GateSelection selection, Boolean? newValue)
         : base(selection)
      {
         _ShowName = newValue;
      }

      public override String Description
      {
         get { return Properties.Resources.Common_SetIsGateNameVisible_Description; }
      }

      /// <summary>
      /// The constructor hands the base a GateSelection, so this cast matches what was stored.
      /// </summary>
      public new GateSelection Selection
      {
         get { return (GateSelection)base.Selection; }
      }

      protected override void Execute(IModel model)
      {
         // Gates are looked up in the model passed to each execution, not held by the action.
         foreach (Gate gate in Selection.GetGates(model))
         {
            // A null value changes nothing on any gate, which still leaves an undo step.
            if (_ShowName.HasValue)
            {
               gate.ShowName = _ShowName.Value;
            }
         }
      }
   }
}
