/*
 * Sets the line style of every selected overlay layer as one undoable action. Consecutive actions
 * on the same layers merge into one undo step unless the later one is flagged as starting a new
 * interaction.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;
using System;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{

   [Serializable]
   public class SetOverlayLayerLineStyleAction : BaseAction
   {
      /// <summary>
      /// Applied to every layer unconditionally; there is no value that means leave the style
      /// unchanged.
      /// </summary>
      private LineStyle _Value;
      private bool _NewInteraction;

      public SetOverlayLayerLineStyleAction(OverlayLayerSelection selection, LineStyle value, Boolean newInteraction)
         : base(selection)
      {
         _Value = value;
         _NewInteraction = newInteraction;
      }

      public override String Description
      {
         get
         {
            return Resources.Sheet_SetOverlayLayerLineStyleActionDescription;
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
            // Every layer in the selection receives the same style, whatever style it had before.
            layer.LineStyle = _Value;
         }
      }

      public override bool Coalesce(IAction action)
      {
         SetOverlayLayerLineStyleAction spAction = action as SetOverlayLayerLineStyleAction;
         // The other action's _NewInteraction flag breaks the merge chain, so a fresh interaction
         // starts its own undo step even on the same layers.
         return spAction != null && !spAction._NewInteraction && Selection.IsSameSelection(spAction.Selection);
      }
   }
}
