/*
 * Updates how the titles of overlay layers are built on every selected overlay item, as one
 * undoable action. Custom titles for the title and for TitleY are matched to layers by position
 * within each item. The six nullable flags turn the title's parts on or off, with null leaving a
 * flag unchanged. The same lists and flags are applied to each overlay item in the selection.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{

   [Serializable]
   public class SetOverlayLayerTitleDisplayPropertiesAction : BaseAction
   {
      /// <summary>
      /// Matched to layers by position; a null list, a list shorter than the layer count, or a null
      /// entry leaves that layer's title as it is.
      /// </summary>
      private IList<String> _CustomTitles;
      /// <summary>
      /// Defaults to null in the constructor, which leaves every TitleY unchanged.
      /// </summary>
      private IList<String> _CustomTitlesY;
      private Boolean? _ShowDataSet;
      private Boolean? _ShowInputGate;
      private Boolean? _UseCustomTitle;
      private Boolean? _ShowName;
      private Boolean? _ShowScale;
      private Boolean? _ShowDescription;

      /// <summary>
      /// Each nullable flag may be null to keep the current setting on every layer.
      /// </summary>
      public SetOverlayLayerTitleDisplayPropertiesAction(SheetItemSelection selection, Boolean? showDataSet, Boolean? showInputGate, Boolean? useCustomTitle,
         Boolean? showName, Boolean? showScale, Boolean? showDescription, IList<String> customTitles, IList<String> customTitlesY = null)
         : base(selection)
      {
         _CustomTitles = customTitles;
         _CustomTitlesY = customTitlesY;
         _ShowDataSet = showDataSet;
         _ShowInputGate = showInputGate;
         _UseCustomTitle = useCustomTitle;
         _ShowName = showName;
         _ShowScale = showScale;
         _ShowDescription = showDescription;
      }

      public override String Description
      {
         get
         {
            return Resources.Sheet_SetOverlayLayerTitleDisplayPropertiesActionDescription;
         }
      }

      public new SheetItemSelection Selection
      {
         get { return (SheetItemSelection)base.Selection; }
      }

      protected override void Execute(IModel model)
      {
         foreach (OverlaySheetItem sheetItem in Selection.GetSheetItems((AnalysisModel)model).OfType<OverlaySheetItem>())
         {
            // Counts layers within one item and restarts at zero for each item, so the first title
            // in each list goes to the first layer of every selected overlay.
            Int32 index = 0;
            foreach (OverlayLayer layer in sheetItem.OverlayLayers)
            {
               // Example: with titles ["A", null] and three layers, layer 0 becomes "A" while
               // layers 1 and 2 keep their titles, because of the null entry and the list's end.
               if (_CustomTitles != null && _CustomTitles.Count > index && _CustomTitles[index] != null)
               {
                  layer.Title = _CustomTitles[index];
               }
               if (_CustomTitlesY != null && _CustomTitlesY.Count > index && _CustomTitlesY[index] != null)
               {
                  layer.TitleY = _CustomTitlesY[index];
               }
               // Each flag is applied separately with ??, so a caller can change one part of the
               // title and leave the others alone.
               layer.UseCustomTitle = _UseCustomTitle ?? layer.UseCustomTitle;
               layer.ShowTransformationNameInTitle = _ShowName ?? layer.ShowTransformationNameInTitle;
               layer.ShowTransformationDescriptionInTitle = _ShowDescription ?? layer.ShowTransformationDescriptionInTitle;
               layer.ShowTransformationScaleInTitle = _ShowScale ?? layer.ShowTransformationScaleInTitle;

               layer.ShowDataSetNameInTitle = _ShowDataSet ?? layer.ShowDataSetNameInTitle;
               layer.ShowInputGateNameInTitle = _ShowInputGate ?? layer.ShowInputGateNameInTitle;

               // Increments whether or not a title was applied, so positions in the lists stay
               // aligned with layer positions.
               index++;
            }
         }
      }
   }
}
