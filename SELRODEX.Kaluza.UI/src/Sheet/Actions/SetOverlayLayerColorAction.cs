/*
 * Sets the fill color of every selected overlay layer as one undoable action, where a null color
 * leaves each layer's fill unchanged. Consecutive actions on the same layers merge into one undo
 * step unless the later one starts a new interaction.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;
using System;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{

   [Serializable]
   public class SetOverlayLayerColorAction : BaseAction
   {
      /// <summary>
      /// Null means keep the current fill, so running the action still records an undo step but
      /// changes nothing.
      /// </summary>
      private ColorPattern? _FillColor;
      private bool _NewInteraction;

      public SetOverlayLayerColorAction(OverlayLayerSelection selection, ColorPattern? fillColor, Boolean newInteraction)
         : base(selection)
      {
         _FillColor = fillColor;
         _NewInteraction = newInteraction;
      }

      public override String Description
      {
         get
         {
            return Resources.Sheet_SetOverlayLayerColorActionDescription;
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
            // The ?? keeps the existing fill when no color was given.
            layer.FillColor = _FillColor ?? layer.FillColor;
         }
      }

      public override bool Coalesce(IAction action)
      {
         SetOverlayLayerColorAction spAction = action as SetOverlayLayerColorAction;
         // Merges only when the other action targets the same layers and does not begin a new
         // interaction, so one continuous color adjustment becomes a single undo step.
         return spAction != null && !spAction._NewInteraction && Selection.IsSameSelection(spAction.Selection);
      }
   }
}
