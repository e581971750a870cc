/*
 * Turns the high-contrast display on or off for the plot, correlation and overlay items in the
 * selection as one undoable action. Other item types in the selection are skipped, and the type
 * checks run in order, so each item receives at most one assignment.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Properties;
using System;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
   [Serializable]
   public class SetIsUsingBlackBackgroundAction : BaseAction
   {
      /// <summary>
      /// Copied to IsHighContrast on each matching item; false turns high contrast off.
      /// </summary>
      private Boolean IsUsingBlackBackgrounds;

      public SetIsUsingBlackBackgroundAction(SheetItemSelection selection, Boolean isUsingBlackBackgrounds)
         : base(selection)
      {
         IsUsingBlackBackgrounds = isUsingBlackBackgrounds;
      }

      public override String Description
      {
         get
         {
            return Resources.Sheet_SetIsUsingBlackBackgroundActionDescription;
         }
      }

      public new SheetItemSelection Selection
      {
         get { return (SheetItemSelection)base.Selection; }
      }

      protected override void Execute(IModel model)
      {
         // The same value is set on three unrelated item types, which are tested one after another
         // because each has its own IsHighContrast property.
         AnalysisModel analysisModel = model as AnalysisModel;
         foreach (SheetItem sheetItem in Selection.GetSheetItems(analysisModel))
         {
            // Checked first, so an item that is a PlotSheetItem never reaches the correlation or
            // overlay checks.
            PlotSheetItem plotSheetItem = sheetItem as PlotSheetItem;
            if (plotSheetItem != null)
            {
               plotSheetItem.IsHighContrast = IsUsingBlackBackgrounds;
            }
            else
            {
               CorrelationSheetItem correlationSheetItem = sheetItem as CorrelationSheetItem;
               if (correlationSheetItem != null)
               {
                  correlationSheetItem.IsHighContrast = IsUsingBlackBackgrounds;
               }
               else
               {
                  OverlaySheetItem overlaySheetItem = sheetItem as OverlaySheetItem;
                  if (overlaySheetItem != null)
                  {
                     overlaySheetItem.IsHighContrast = IsUsingBlackBackgrounds;
                  }
               }
            }
         }
      }
   }
}
