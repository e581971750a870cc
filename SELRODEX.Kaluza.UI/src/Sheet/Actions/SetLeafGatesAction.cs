/*
 * Replaces the leaf gates of the selected tree plots and rebuilds their classifier color lists to
 * match as one undoable action. Gates are given either as gate objects or as names resolved
 * against a worklist entry and data set, and they are looked up only when the action runs. A null
 * or empty list leaves the target unset, which clears the leaf gates and leaves a single color.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
   public class SetLeafGatesAction : BaseAction
   {
      /// <summary>
      /// Null when no gates were given; Execute treats that as zero gates.
      /// </summary>
      private GateSelection TargetGates;

      public SetLeafGatesAction(SheetItemSelection selection, IList<Gate> leafGates)
         : base(selection)
      {
         if (leafGates != null && leafGates.Count > 0)
         {
            TargetGates = new GateSelection(leafGates);
         }
      }

      /// <summary>
      /// Uses the selection's worklist entry index together with the data set index to locate the
      /// named gates.
      /// </summary>
      public SetLeafGatesAction(SheetItemSelection selection, Int32 dataSetIndex, IList<String> leafGateNames)
         : base(selection)
      {
         if (leafGateNames != null && leafGateNames.Count > 0)
         {
            TargetGates = new GateSelection(null, selection.WorklistEntryIndex, dataSetIndex, leafGateNames);
         }
      }

      public override String Description
      {
         get { return Resources.Sheet_Action_SetLeafGates; }
      }

      public new SheetItemSelection Selection
      {
         get { return (SheetItemSelection)base.Selection; }
      }

      protected override void Execute(IModel model)
      {
         AnalysisModel analysisModel = model as AnalysisModel;
         IList<Gate> gates = null;
         Int32 numClasses = 1;
         if (TargetGates != null)
         {
            // Resolved at run time, so the gates found depend on the model's state when the action
            // executes.
            gates = TargetGates.GetGates(model);
            // One color per class, 2 to the power of the gate count: 3 gates give 8 colors, and no
            // gates give 1. C# takes the shift count modulo 32, so this equals 2^n only up to 30
            // gates.
            numClasses = 1 << gates.Count;
         }

         foreach (TreePlotSheetItem sheetItem in Selection.GetSheetItems(analysisModel).OfType<TreePlotSheetItem>())
         {
            // Both lists are cleared first, so the result replaces the item's previous gates and
            // colors rather than adding to them.
            sheetItem.LeafGates.Clear();
            if (gates != null)
            {
               foreach (Gate gate in gates)
               {
                  sheetItem.LeafGates.Add(gate);
               }
            }

            sheetItem.ClassifierColors.Clear();
            for (Int32 i = 0; i < numClasses; ++i)
            {
               // The palette is reused from its start when there are more classes than colors;
               // with 8 classes and a palette of 5, classes 5 to 7 get colors 0 to 2.
               sheetItem.ClassifierColors.Add(ColorPalette.PatternedColors[i % ColorPalette.PatternedColors.Count]);
            }
         }
      }
   }
}
