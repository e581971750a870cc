/*
 * Writes one spillover coefficient into the selected protocol's compensation matrix as an undoable
 * action, and updates worklist selection when the entry belongs to a batch whose compensation is
 * not linked. Coalesce lets the repeated updates of one continuous interaction merge into a single
 * undo step.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;
using System;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
   [Serializable]
   public class SetInteractiveSpilloverValueAction : BaseAction
   {
      /// <summary>
      /// Identifies the interaction that produced this value; actions with equal non-null start
      /// times belong to the same gesture.
      /// </summary>
      private DateTime? InteractionStartTime;
      private Double Value;

      public SetInteractiveSpilloverValueAction(DetectorSpilloverSelection selection, DateTime? interactionStart, Double value)
         : base(selection)
      {
         InteractionStartTime = interactionStart;
         Value = value;
      }

      public override string Description
      {
         get
         {
            return Resources.Sheet_SetInteractiveSpilloverValueActionDescription;
         }
      }

      public new DetectorSpilloverSelection Selection
      {
         get { return (DetectorSpilloverSelection)base.Selection; }
      }

      protected override void Execute(IModel model)
      {
         // The matrix is indexed as [Source, Contributor]; swapping the two would write a
         // different coefficient.
         Selection.Protocol.Compensation.Spillover[Selection.Source, Selection.Contributor] = Value;

         // The entry is in a batch only when its owner has an owner of its own.
         Boolean hasBatch = Selection.Entry.Owner.Owner != null;
         // With linked compensation the selection is left untouched; otherwise every child of the
         // batch is deselected and only the edited entry is selected.
         if (hasBatch && !Selection.Entry.Owner.Owner.Children.LinkCompensation)
         {
            // Set only the selected item as selected
            WorklistEntry batch = Selection.Entry.Owner.Owner;
            for (Int32 i = 0; i < batch.Children.Count; i++)
            {
               batch.Children[i].IsSelected = false;
            }

            Selection.Entry.IsSelected = true;
         }
      }

      /// <summary>
      /// Merges only when the other action has the same non-null interaction start time and the
      /// same selection. A null start time never merges, so each such edit stays its own undo step.
      /// </summary>
      public override bool Coalesce(IAction action)
      {
         SetInteractiveSpilloverValueAction typedAction = action as SetInteractiveSpilloverValueAction;
         if (typedAction != null &&
             InteractionStartTime != null &&
             InteractionStartTime == typedAction.InteractionStartTime)
         {
            return Selection.IsSameSelection(typedAction.Selection);
         }

         return false;
      }
   }
}
