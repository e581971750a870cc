/*
 * Changes Levey-Jennings QC plot settings on the QC sheet items of a selection. Each BaseAction
 * subclass overrides Execute to walk selection.GetSheetItems(model), ignore items that are not
 * QCSheetItem, and write new values into the item's QCSettings or EvaluatedIndex. The compound
 * actions bundle an update action with a ComputeLJSatatisticsDataAction, and the update is added
 * first, so the compute step is queued after the update has changed the index and set
 * UpdateComputeIsRequired. The static Execute helpers only build the compound action and hand it
 * to model.Execute. UpdateLJPlotCustomIndexAction works differently: it captures the model and
 * plot sheet when constructed and edits custom index names and expressions in both dataset QC
 * results and sheet items.
 */
using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Sheet;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.LeveyJennings.Actions
{
   #region serializable
   /// <summary>
   /// ChangeLJPlotDataBoundaryAction class
   /// </summary>
   [Serializable]
   public class ChangeLJPlotDataBoundaryAction : BaseAction
   {
      /// <summary>
      /// Source of the values copied into every selected item's boundary setting; it is marked
      /// NonSerialized, so it is not written when the action is serialized.
      /// </summary>
      [NonSerialized]
      private LJPlotBoundarySetting _newSetting;

      /// <summary>
      /// Description
      /// </summary>
      public override string Description
      {
         get { return Resources.LJ_ChangeLJPlotDataActionDescription; }
      }

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="selection"></param>
      /// <param name="setting">the setting been to modify</param>
      public ChangeLJPlotDataBoundaryAction(SheetItemSelection selection, LJPlotBoundarySetting setting)
         : base(selection)
      {
         _newSetting = setting;
      }

      /// <summary>
      /// Execute
      /// </summary>
      /// <param name="model"></param>
      protected override void Execute(IModel model)
      {
         SheetItemSelection selection = Selection as SheetItemSelection;
         // The selection is resolved against the model cast to AnalysisModel, and any sheet item
         // that is not a QCSheetItem is skipped by the null check below.
         foreach (SheetItem item in selection.GetSheetItems(model as AnalysisModel))
         {
            QCSheetItem qcsItem = item as QCSheetItem;
            if (qcsItem != null)
            {
               //update boundary setting
               if (qcsItem.QCSettings.BoundarySetting == null)
               {
                  // Creating a default setting when none exists lets the field-by-field copy below
                  // run without a null check.
                  qcsItem.QCSettings.BoundarySetting = new LJPlotBoundarySetting();
               }
               // Values are copied into the item's own setting object instead of assigning
               // _newSetting, so items never share one instance; any new field of
               // LJPlotBoundarySetting must be added to this list or it will not be applied.
               qcsItem.QCSettings.BoundarySetting.AlarmType = _newSetting.AlarmType;
               qcsItem.QCSettings.BoundarySetting.AlarmBoundaryValue = _newSetting.AlarmBoundaryValue;
               qcsItem.QCSettings.BoundarySetting.AlarmCustomValue = _newSetting.AlarmCustomValue;
               qcsItem.QCSettings.BoundarySetting.AutoScale = _newSetting.AutoScale;
               qcsItem.QCSettings.BoundarySetting.MinScale = _newSetting.MinScale;
               qcsItem.QCSettings.BoundarySetting.MaxScale = _newSetting.MaxScale;
               qcsItem.QCSettings.BoundarySetting.SDBoundaryValue = _newSetting.SDBoundaryValue;
               qcsItem.QCSettings.BoundarySetting.MeanPercentageValue = _newSetting.MeanPercentageValue;
               qcsItem.QCSettings.BoundarySetting.MeanOffSetValue = _newSetting.MeanOffSetValue;
               qcsItem.QCSettings.BoundarySetting.CustomBoundaryValue = _newSetting.CustomBoundaryValue;
               qcsItem.QCSettings.BoundarySetting.CustomBoundaryOffset = _newSetting.CustomBoundaryOffset;
            }
         }
      }
   }

   /// <summary>
   /// ChangeLJPlotParameterAction class
   /// </summary>
   [Serializable]
   public class ChangeLJPlotParameterAction : CompoundAction
   {
      /// <summary>
      /// Action description
      /// </summary>
      public static String Description
      {
         // Static because it is passed to the base constructor as the compound's description,
         // where instance members cannot be used.
         get { return Resources.LJ_ChangeLJPlotParameterActionDescription; }
      }
      /// <summary>
      /// Execute
      /// </summary>
      /// <param name="model"></param>
      /// <param name="selection"></param>
      /// <param name="parameterName"></param>
      /// <param name="scale"></param>
      /// <param name="inputGate"></param>
      public static void Execute(IModel model, SheetItemSelection selection, string parameterName, Scale? scale, Gate inputGate)
      {
         // Convenience entry point: builds the compound action and runs it through the model.
         model.Execute(new ChangeLJPlotParameterAction(selection, parameterName, scale, inputGate));
      }

      /// <summary>
      /// Execute
      /// </summary>
      /// <param name="model"></param>
      /// <param name="selection"></param>
      /// <param name="parameterName"></param>
      /// <param name="scale"></param>
      /// <param name="inputGateName"></param>
      public static void Execute(IModel model, SheetItemSelection selection, string parameterName, Scale? scale, string inputGateName)
      {
         model.Execute(new ChangeLJPlotParameterAction(selection, parameterName, scale, inputGateName));
      }

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="selection"></param>
      /// <param name="parameterName"></param>
      /// <param name="scale"></param>
      /// <param name="inputGate"></param>
      public ChangeLJPlotParameterAction(SheetItemSelection selection, string parameterName, Scale? scale, Gate inputGate)
         : base(Description)
      {
         // The parameter update is added before the statistics computation so that the compute
         // step runs against the new parameter, scale and gate.
         Add(new UpdateLJParamAction(selection, parameterName, scale, inputGate));
         Add(new ComputeLJSatatisticsDataAction(selection));
      }

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="selection"></param>
      /// <param name="parameterName"></param>
      /// <param name="scale"></param>
      /// <param name="inputGateName"></param>
      public ChangeLJPlotParameterAction(SheetItemSelection selection, string parameterName, Scale? scale, string inputGateName)
         : base(Description)
      {
         // Same pairing as the Gate overload; both constructors end up storing only a gate name.
         Add(new UpdateLJParamAction(selection, parameterName, scale, inputGateName));
         Add(new ComputeLJSatatisticsDataAction(selection));
      }
   }

   /// <summary>
   /// UpdateLJParamAction class
   /// </summary>
   [Serializable]
   public class UpdateLJParamAction : BaseAction
   {
      /// <summary>
      /// Target parameter name written into each item's evaluated index.
      /// </summary>
      private String _parameterName;
      /// <summary>
      /// Target scale; null is stored as is.
      /// </summary>
      private Scale? _scale;
      /// <summary>
      /// Gate kept by name only; null or empty means no input gate.
      /// </summary>
      private String _gateName;

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="selection"></param>
      /// <param name="parameterName"></param>
      /// <param name="scale"></param>
      /// <param name="inputGateName"></param>
      public UpdateLJParamAction(SheetItemSelection selection, string parameterName, Scale? scale, string inputGateName)
         : base(selection)
      {
         _parameterName = parameterName;
         _scale = scale;
         _gateName = inputGateName;
      }

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="selection"></param>
      /// <param name="parameterName"></param>
      /// <param name="scale"></param>
      /// <param name="inputGate"></param>
      public UpdateLJParamAction(SheetItemSelection selection, string parameterName, Scale? scale, Gate inputGate)
         : base(selection)
      {
         _parameterName = parameterName;
         _scale = scale;
         // Only the gate's name is kept, so inputGate must not be null here.
         _gateName = inputGate.Name;
      }

      /// <summary>
      /// Returns true when the new parameter, scale or gate differs from what the item's evaluated
      /// index already holds, and false when the index or its type is missing or the index is a
      /// hardware index. Example: stored gate null and new gate "" gives false; stored gate null
      /// and new gate "G1" gives true.
      /// </summary>
      private Boolean IsComputeRequired(QCSheetItem qcSheetItem, String measureName, Scale? measureScale, String inputGateName)
      {
         QCIndex qcIndex = qcSheetItem.EvaluatedIndex;
         if (qcIndex == null || qcIndex.IndexType == null || qcIndex.IndexType.IsHardwareIndex)
         {
            return false;
         }
         // A parameter name mismatch alone is enough to require a recompute.
         Boolean rslt = Invariant.Compare(qcIndex.ParameterName, measureName, false) != 0;
         if (rslt)
         {
            return true;
         }
         // A different scale also forces a recompute.
         rslt = !qcIndex.ParameterScale.Equals(measureScale);
         if (rslt)
         {
            return true;
         }
         // A stored null gate matches only a null or empty new name, so both mean no gate.
         if (qcIndex.InputGateName == null)
         {
            if (String.IsNullOrEmpty(inputGateName))
            {
               return false;
            }
            else
            {
               return true;
            }
         }
         // Both gate names are set here, so a plain comparison decides the last case.
         rslt = Invariant.Compare(qcIndex.InputGateName, inputGateName, false) != 0;
         if (rslt)
         {
            return true;
         }

         return false;
      }

      protected override void Execute(IModel model)
      {
         SheetItemSelection selection = Selection as SheetItemSelection;
         foreach (SheetItem item in selection.GetSheetItems(model as AnalysisModel))
         {
            QCSheetItem qcsItem = item as QCSheetItem;
            if (qcsItem != null)
            {
               // Cleared first so a true left from an earlier action does not survive when nothing
               // changed.
               qcsItem.UpdateComputeIsRequired = false;

               // This test must run before the index is overwritten below, otherwise it would
               // compare the new values against themselves and always return false.
               if (IsComputeRequired(qcsItem, _parameterName, _scale, _gateName))
               {
                  qcsItem.UpdateComputeIsRequired = true;
               }
               // The evaluated index is updated whether or not a recompute is required.
               qcsItem.EvaluatedIndex.ParameterName = _parameterName;
               qcsItem.EvaluatedIndex.ParameterScale = _scale;

               // An empty gate name is stored as null, which keeps the null check in
               // IsComputeRequired consistent.
               if (!String.IsNullOrEmpty(_gateName))
               {
                  qcsItem.EvaluatedIndex.InputGateName = _gateName;
               }
               else
               {
                  qcsItem.EvaluatedIndex.InputGateName = null;
               }
            }
         }
      }

      /// <summary>
      /// Uses the same resource string as ChangeLJPlotParameterAction's description.
      /// </summary>
      public override string Description
      {
         get { return Resources.LJ_ChangeLJPlotParameterActionDescription; }
      }
   }

   /// <summary>
   /// Update the QC index of LJSheetItem
   /// </summary>
   [Serializable]
   public class UpdateLJPlotIndexAction : CompoundAction
   {
      /// <summary>
      /// Action description
      /// </summary>
      public static String Description
      {
         get { return Resources.LJ_UpdateLJIndexActionDescription; }
      }

      /// <summary>
      /// Execute
      /// </summary>
      /// <param name="model"></param>
      /// <param name="selection"></param>
      /// <param name="statisticIndex"></param>
      public static void Execute(IModel model, SheetItemSelection selection, StatisticsQCIndex statisticIndex)
      {
         // Runs the statistics-index compound, which also recomputes the statistics data.
         model.Execute(new UpdateLJPlotIndexAction(selection, statisticIndex));
      }

      /// <summary>
      /// Execute
      /// </summary>
      /// <param name="model"></param>
      /// <param name="selection"></param>
      /// <param name="hardwareIndex"></param>
      public static void Execute(IModel model, SheetItemSelection selection, HardwareQCIndex hardwareIndex)
      {
         // Runs the hardware-index compound, which adds no compute step.
         model.Execute(new UpdateLJPlotIndexAction(selection, hardwareIndex));
      }

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="selection"></param>
      /// <param name="statisticIndex"></param>
      public UpdateLJPlotIndexAction(SheetItemSelection selection, StatisticsQCIndex statisticIndex)
         : base(Description)
      {
         // Index update first, then computation, so the compute step sees the new statistic index.
         Add(new UpdateLJStatisticsIndexAction(selection, statisticIndex));
         Add(new ComputeLJSatatisticsDataAction(selection));
      }

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="selection"></param>
      /// <param name="hardwareIndex"></param>
      public UpdateLJPlotIndexAction(SheetItemSelection selection, HardwareQCIndex hardwareIndex)
         : base(Description)
      {
         // Unlike the statistic and custom overloads, no ComputeLJSatatisticsDataAction is added
         // for a hardware index.
         Add(new UpdateLJHardWareIndexAction(selection, hardwareIndex));
      }

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="selection"></param>
      /// <param name="customQCIndex"></param>
      public UpdateLJPlotIndexAction(SheetItemSelection selection, CustomQCIndex customQCIndex)
         : base(Description)
      {
         // Custom index update followed by computation, the same order as the statistic overload.
         Add(new UpdateLJCustomStatisticsIndexAction(selection, customQCIndex));
         Add(new ComputeLJSatatisticsDataAction(selection));
      }
   }



   /// <summary>
   /// UpdateLJHardWareIndexAction class
   /// </summary>
   [Serializable]
   public class UpdateLJHardWareIndexAction : BaseAction
   {
      /// <summary>
      /// Hardware index applied to every QC item in the selection.
      /// </summary>
      private HardwareQCIndex HardwareIndex;

      /// <summary>
      /// UpdateLJHardWareIndexAction class
      /// </summary>
      /// <param name="selection"></param>
      /// <param name="hardwareIndex"></param>
      public UpdateLJHardWareIndexAction(SheetItemSelection selection, HardwareQCIndex hardwareIndex)
         : base(selection)
      {
         HardwareIndex = hardwareIndex;
      }

      protected override void Execute(IModel model)
      {
         SheetItemSelection selection = Selection as SheetItemSelection;
         foreach (SheetItem item in selection.GetSheetItems(model as AnalysisModel))
         {
            QCSheetItem qcsItem = item as QCSheetItem;
            if (qcsItem != null)
            {
               // A fresh type flagged as hardware replaces the item's type;
               // UpdateComputeIsRequired is left untouched here.
               QCIndexType indexType = new QCIndexType();
               indexType.IsHardwareIndex = true;
               indexType.HardwareIndex = HardwareIndex;
               qcsItem.EvaluatedIndex.IndexType = indexType;
            }
         }
      }

      public override string Description
      {
         get { return Resources.LJ_UpdateLJHardwareIndexActionDescription; }
      }
   }

   /// <summary>
   /// UpdateLJStatisticsIndexAction class
   /// </summary>
   [Serializable]
   public class UpdateLJStatisticsIndexAction : BaseAction
   {
      /// <summary>
      /// Statistic index applied to every QC item in the selection.
      /// </summary>
      private StatisticsQCIndex StatisticsIndex;

      /// <summary>
      /// UpdateLJStatisticsIndexAction constructor
      /// </summary>
      /// <param name="selection"></param>
      /// <param name="statisticsIndex"></param>
      public UpdateLJStatisticsIndexAction(SheetItemSelection selection, StatisticsQCIndex statisticsIndex)
         : base(selection)
      {
         StatisticsIndex = statisticsIndex;
      }

      protected override void Execute(IModel model)
      {
         SheetItemSelection selection = Selection as SheetItemSelection;
         foreach (SheetItem item in selection.GetSheetItems(model as AnalysisModel))
         {
            QCSheetItem qcsItem = item as QCSheetItem;
            if (qcsItem != null)
            {
               // A fresh type is built so it can be compared with the current one by Equals before
               // anything is changed.
               QCIndexType indexType = new QCIndexType();
               indexType.IsHardwareIndex = false;
               indexType.StatisticIndex = StatisticsIndex;
               // An item whose type is unchanged is skipped; later items in the selection are
               // still updated.
               if (qcsItem.EvaluatedIndex.IndexType != null && qcsItem.EvaluatedIndex.IndexType.Equals(indexType)) //no changed, no need to apply
                  continue;
               
               // The flag is set only when the type really changes, because unchanged items were
               // skipped above.
               qcsItem.UpdateComputeIsRequired = true;
               
               qcsItem.EvaluatedIndex.IndexType = indexType;

               // For a population statistic the parameter name is cleared, so the index no longer
               // names a parameter.
               if (QCIndexType.IsPopulationStatistic(indexType.StatisticIndex))
               {
                  qcsItem.EvaluatedIndex.ParameterName = null;
               }
            }
         }
      }

      public override string Description
      {
         get { return Resources.LJ_UpdateLJStatisticsIndexActionDescription; }
      }
   }

   /// <summary>
   /// UpdateLJCustomStatisticsIndexAction class
   /// </summary>
   [Serializable]
   public class UpdateLJCustomStatisticsIndexAction : BaseAction
   {
      /// <summary>
      /// Marked NonSerialized, so this index is not written when the action is serialized.
      /// </summary>
      [NonSerialized]
      private CustomQCIndex CustomQcIndex;

      /// <summary>
      /// UpdateLJCustomStatisticsIndexAction constructor
      /// </summary>
      /// <param name="selection"></param>
      /// <param name="customQCIndex"></param>
      public UpdateLJCustomStatisticsIndexAction(SheetItemSelection selection, CustomQCIndex customQCIndex)
         : base(selection)
      {
         CustomQcIndex = customQCIndex;
      }

      protected override void Execute(IModel model)
      {
         SheetItemSelection selection = Selection as SheetItemSelection;
         foreach (SheetItem item in selection.GetSheetItems(model as AnalysisModel))
         {
            QCSheetItem qcsItem = item as QCSheetItem;
            if (qcsItem != null)
            {
               QCIndexType indexType = new QCIndexType();
               indexType.IsHardwareIndex = false;
               // Unlike the statistic action, there is no equality check here, so every QC item is
               // flagged for recompute even if its custom index is unchanged.
               indexType.CustomQcIndex = CustomQcIndex;

               qcsItem.UpdateComputeIsRequired = true;

               qcsItem.EvaluatedIndex.IndexType = indexType;
            }
         }
      }

      public override string Description
      {
         get { return Resources.LJ_UpdateLJStatisticsIndexActionDescription; }
      }
   }

   /// <summary>
   /// UpdateLJPlotCustomIndexAction class
   /// </summary>
   [Serializable]
   public class UpdateLJPlotCustomIndexAction : BaseAction
   {
      /// <summary>
      /// Model, sheet and list are captured from the host at construction, and this constructor
      /// passes no selection to a base constructor.
      /// </summary>
      [NonSerialized]
      private AnalysisModel Model;
      [NonSerialized]
      private PlotSheet Sheet;
      [NonSerialized]
      private List<CustomQCIndex> CustomQcIndexList;

      /// <summary>
      /// UpdateLJPlotCustomIndexAction constructor
      /// </summary>
      /// <param name="host"></param>
      /// <param name="cqiList"></param>
      public UpdateLJPlotCustomIndexAction(ISheetItemHost host, List<CustomQCIndex> cqiList)
      {
         Sheet = host.Sheet as PlotSheet;
         Model = host.Model;
         CustomQcIndexList = cqiList;
      }

      protected override void Execute(IModel model)
      {
         // Does nothing when the host had no model or its sheet is not a PlotSheet.
         if (Model == null || Sheet == null)
         {
            return;
         }
         // For each edited custom index there are two passes: stored QC values in the datasets,
         // then the QC items on the sheet.
         foreach (CustomQCIndex customIndex in CustomQcIndexList)
         {
            // Only the datasets of the first worklist entry's protocol are scanned.
            foreach (DataSetRef dsr in Model.Worklist[0].Protocol.DataSetRefs)
            {
               // Keys to drop are collected and removed after the loop, because changing a
               // standard .NET collection while enumerating its keys fails.
               List<QCIndex> list = new List<QCIndex>();
               foreach (QCIndex qci in dsr.DataSet.QCResult.QCValues.Keys)
               {
                  CustomQCIndex cqi = qci.IndexType.CustomQcIndex;
                  // Matching is by Id, not by name, so an index that is being renamed is still
                  // found.
                  if (cqi != null && cqi.Id.Equals(customIndex.Id))
                  {
                     // Stored values are dropped only for QC-locked datasets whose expression
                     // changed; other matches are only renamed below.
                     if (dsr.DataSet.IsQCLocked && customIndex.IsExpressionChanged)
                     {
                        //re-compute
                        list.Add(qci);
                     }
                     // Name and expression are changed on the key object itself, so the stored
                     // entry carries the edited definition.
                     cqi.Name = customIndex.Name;
                     cqi.Expression = customIndex.Expression;
                  }
               }
               foreach (QCIndex index in list)
               {
                  dsr.DataSet.QCResult.QCValues.Remove(index);
               }
            }
            // The sheet is enumerated as nodes; only nodes holding a QCSheetItem are updated.
            foreach (SheetItemNode node in Sheet)
            {
               QCSheetItem item = node.Item as QCSheetItem;
               if (item != null)
               {
                  QCIndexType indexType = item.EvaluatedIndex.IndexType;
                  // Both the type and its custom index may be null on a sheet item, so each is
                  // checked before the Id comparison.
                  if (indexType != null && indexType.CustomQcIndex != null && indexType.CustomQcIndex.Id.Equals(customIndex.Id))
                  {
                     // The item's existing custom index object is edited in place instead of being
                     // replaced.
                     indexType.CustomQcIndex.Name = customIndex.Name;
                     indexType.CustomQcIndex.Expression = customIndex.Expression;
                     // A rename alone does not flag a recompute; only an expression change does.
                     if (customIndex.IsExpressionChanged)
                     {
                        item.UpdateComputeIsRequired = true;
                     }
                  }
               }
            }
         }

      }

      public override string Description
      {
         get { return Resources.LJ_UpdateLJStatisticsIndexActionDescription; }
      }
   }

   /// <summary>
   /// UpdateLJPlotPreferenceCompoundAction
   /// </summary>
   [Serializable]
   public class UpdateLJPlotPreferenceCompoundAction : CompoundAction
   {
      /// <summary>
      /// Description
      /// </summary>
      public static String Description
      {
         // Static so it can be passed to the base constructor as the compound's description.
         get { return Resources.LJ_ChangeLJPlotPreferenceActionDescription; }
      }

      /// <summary>
      /// Execute 
      /// </summary>
      /// <param name="model"></param>
      /// <param name="selection"></param>
      /// <param name="ColorInAlarmBoundary"></param>
      /// <param name="ColorAboveAlarmBoundary"></param>
      /// <param name="ColorDataSetComment"></param>
      /// <param name="MeanColor"></param>
      /// <param name="BoundaryColor"></param>
      /// <param name="QCLineColor"></param>
      /// <param name="StartDate"></param>
      /// <param name="EndDate"></param>
      /// <param name="followByDataSetRange"></param>
      /// <param name="axisMode"></param>
      /// <param name="summary"></param>
      public static void Execute(IModel model, SheetItemSelection selection, ColorPattern ColorInAlarmBoundary, ColorPattern ColorAboveAlarmBoundary,
                                 ColorPattern  ColorDataSetComment, ColorPattern MeanColor, ColorPattern BoundaryColor, ColorPattern QCLineColor,
                                 DateTime StartDate, DateTime EndDate, Boolean followByDataSetRange, AxisDisplayMode axisMode, StatisticsSummary summary)
      {
         // Builds the preference compound from all the color, date, axis and summary arguments and
         // runs it through the model.
         model.Execute(new UpdateLJPlotPreferenceCompoundAction(selection, ColorInAlarmBoundary, ColorAboveAlarmBoundary,
                                    ColorDataSetComment, MeanColor, BoundaryColor, QCLineColor, StartDate, EndDate, followByDataSetRange, axisMode, summary));
      }

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="selection"></param>
      /// <param name="ColorInAlarmBoundary"></param>
      /// <param name="ColorAboveAlarmBoundary"></param>
      /// <param name="ColorDataSetComment"></param>
      /// <param name="MeanColor"></param>
      /// <param name="BoundaryColor"></param>
      /// <param name="QCLineColor"></param>
      /// <param name="StartDate"></param>
      /// <param name="EndDate"></param>
      /// <param name="followByDataSetRange"></param>
      /// <param name="mode"></param>
      /// <param name="summary"></param>
      public UpdateLJPlotPreferenceCompoundAction(SheetItemSelection selection, ColorPattern ColorInAlarmBoundary, ColorPattern ColorAboveAlarmBoundary, ColorPattern ColorDataSetComment, ColorPattern MeanColor, ColorPattern BoundaryColor, ColorPattern QCLineColor, DateTime StartDate, DateTime EndDate, Boolean followByDataSetRange, AxisDisplayMode mode, StatisticsSummary summary)
         : base(Description)
      {
         // The compound holds this single preference action, which carries every argument
         // unchanged.
         Add(new UpdateLJPlotPreferenceAction(selection, ColorInAlarmBoundary, ColorAboveAlarmBoundary, ColorDataSetComment, MeanColor, BoundaryColor, QCLineColor, StartDate, EndDate, followByDataSetRange, mode, summary));
      }
   }
   #endregion
}
