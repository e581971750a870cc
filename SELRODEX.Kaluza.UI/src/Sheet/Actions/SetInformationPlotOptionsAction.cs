/*
 * Applies the row colors, border visibility and configuration-link visibility of an information
 * plot to the selected sheet items as one undoable action. Each option is nullable, and null
 * leaves that property as it is on every item. Information items take all four options, while the
 * extended information items take only the border setting.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using System;
using System.Linq;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
   [Serializable]
   public class SetInformationPlotOptionsAction : BaseAction
   {
      private ColorPattern? _EvenColor;
      private ColorPattern? _OddColor;
      private Boolean? _ShowBorders;
      private Boolean? ShowConfigurationLinks;

      public SetInformationPlotOptionsAction(SheetItemSelection selection, ColorPattern? evenColor, ColorPattern? oddColor, Boolean? showBorders, Boolean? showConfigLinks) :
         base(selection)
      {
         _EvenColor = evenColor;
         _OddColor = oddColor;
         _ShowBorders = showBorders;
         ShowConfigurationLinks = showConfigLinks;
      }

      public override String Description
      {
         get
         {
            return Resources.Sheet_SetInformationPlotOptionsActionDescription;
         }
      }

      public new SheetItemSelection Selection
      {
         get
         {
            return (SheetItemSelection)base.Selection;
         }
      }

      protected override void Execute(IModel model)
      {
         foreach (InformationSheetItem sheetItem in Selection.GetSheetItems((AnalysisModel)model).OfType<InformationSheetItem>())
         {
            // The ?? keeps the item's current value when an option was not given, so one action
            // can change a single option and leave the others alone.
            sheetItem.EvenColor = _EvenColor ?? sheetItem.EvenColor;
            sheetItem.OddColor = _OddColor ?? sheetItem.OddColor;
            sheetItem.ShowBorders = _ShowBorders ?? sheetItem.ShowBorders;
            sheetItem.ShowConfigLinks = ShowConfigurationLinks ?? sheetItem.ShowConfigLinks;
         }

         // The selection is resolved a second time for this item type; only ShowBorders applies
         // here, and the colors and link setting are ignored.
         foreach (InformationExSheetItem sheetItem in Selection.GetSheetItems((AnalysisModel)model).OfType<InformationExSheetItem>())
         {
            sheetItem.ShowBorders = _ShowBorders ?? sheetItem.ShowBorders;
         }
      }
   }
}
