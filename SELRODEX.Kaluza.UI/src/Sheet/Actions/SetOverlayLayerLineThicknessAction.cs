/*
 * Sets the line thickness of every selected overlay layer as one undoable action. Repeated
 * thickness changes on the same layers merge into one undo step until an action marked as a new
 * interaction arrives.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;
using System;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{

   [Serializable]
   public class SetOverlayLayerLineThicknessAction : BaseAction
   {
      /// <summary>
      /// Copied to each layer's LineThickness as given; this action does not check or limit its
      /// range.
      /// </summary>
      private Double _Value;
      private bool _NewInteraction;

      public SetOverlayLayerLineThicknessAction(OverlayLayerSelection selection, Double value, Boolean newInteraction)
         : base(selection)
      {
         _Value = value;
         _NewInteraction = newInteraction;
      }

      public override String Description
      {
         get
         {
            return Resources.Sheet_SetOverlayLayerLineThicknessActionDescription;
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
            // The same thickness goes to all selected layers, replacing their individual values.
            layer.LineThickness = _Value;
         }
      }

      public override bool Coalesce(IAction action)
      {
         SetOverlayLayerLineThicknessAction spAction = action as SetOverlayLayerLineThicknessAction;
         // Merges only with a thickness action on the same layers that continues the current
         // interaction, so one continuous change leaves a single undo entry.
         return spAction != null && !spAction._NewInteraction && Selection.IsSameSelection(spAction.Selection);
      }
   }
}
