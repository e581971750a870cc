/*
 * Sets the alpha value of every selected overlay layer as one undoable action. Coalesce merges the
 * steps of one continuing adjustment into a single undo entry until an action flagged as a new
 * interaction arrives.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;
using System;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{

   [Serializable]
   public class SetOverlayAlphaAction : BaseAction
   {
      /// <summary>
      /// A byte, so it ranges from 0 to 255.
      /// </summary>
      private Byte _Alpha;
      private bool _NewInteraction;

      public SetOverlayAlphaAction(OverlayLayerSelection selection, Byte alpha, Boolean newInteraction)
         : base(selection)
      {
         _Alpha = alpha;
         _NewInteraction = newInteraction;
      }

      public override String Description
      {
         get
         {
            return Resources.Sheet_SetOverlayAlphaActionDescription;
         }
      }

      public new OverlayLayerSelection Selection
      {
         get { return (OverlayLayerSelection)base.Selection; }
      }

      protected override void Execute(IModel model)
      {
         foreach (OverlayLayer layer in Selection.GetLayers(model))
         {
            layer.Alpha = _Alpha;
         }
      }

      public override bool Coalesce(IAction action)
      {
         SetOverlayAlphaAction spAction = action as SetOverlayAlphaAction;
         // Looks at the other action's flag, not this one's: an action that starts a new
         // interaction never merges into the one before it, and it must also target the same
         // layers to merge.
         return spAction != null && !spAction._NewInteraction && Selection.IsSameSelection(spAction.Selection);
      }
   }
}
