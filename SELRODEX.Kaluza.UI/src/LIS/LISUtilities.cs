using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.LIS
{
    /// <summary>
    /// Summary description for LISUtilities.
    /// </summary>
    public class LISUtilities
    {
      /// <summary>
      /// Get the keyword value defined in worklist entry, analysis protocol and dataset
      /// </summary>
      /// <param name="workListEntry"></param>
      /// <param name="datasetIndex"></param>
      /// <param name="key"></param>
      /// <param name="isValid"></param>
      /// <returns></returns>
      public static String GetKeyWordValue(WorklistEntry workListEntry, Int32 datasetIndex, String key, out Boolean isValid)
      {
         // The keyword lookup is delegated to LISKeyWordService. isValid is set by that service,
         // so callers must check it before trusting the returned string.
         LISKeyWordService keyWordService = new LISKeyWordService();
         String gateName = keyWordService.GetKeywordValue(workListEntry, datasetIndex, key, out isValid);

         return gateName;
      }

      /// <summary>
      /// Get current selected worklist entry, it may be in a tree
      /// </summary>
      /// <param name="model"></param>
      /// <returns></returns>
      public static WorklistEntry GetCurrentWorklistEntry(AnalysisModel model)
      {
         // The method returns null when nothing is selected or the worklist is empty. Callers such
         // as the statistics methods treat null as "nothing to compute".
         WorklistEntry entry = null;
         int index = model.Worklist.SelectedEntryIndex;
         // The count check guards the indexer below. SelectedEntryIndex alone is not trusted when
         // the list is empty.
         if (index == -1 || model.Worklist.Count == 0)
         {
            return null;
         }

         // get current entry
         WorklistEntry currentEntry = model.Worklist[index];

         // check the entry is in a tree or not
         if (currentEntry.Owner.Owner == null)
         {
            // The entry's owner has no owner of its own, so it sits at the top level and is used
            // as is.
            entry = currentEntry;
         }
         else//in a tree
         {
            //parent entry
            index = currentEntry.Owner.Owner.Owner.SelectedEntryIndex;
            // A nested entry is replaced by the selected entry of the top-level list three owners
            // up. The statistics are then taken from that parent entry's protocol rather than from
            // the child.
            entry = currentEntry.Owner.Owner.Owner[index];
         }

         return entry;
      }

      /// <summary>
      /// Build description for statistics
      /// </summary>
      /// <param name="DataSetName"></param>
      /// <param name="ParameterName"></param>
      /// <param name="ScaleName"></param>
      /// <param name="GateName"></param>
      /// <param name="StatisticName"></param>
      /// <returns></returns>
      public static String BuildStatisticsDescription(String DataSetName, String ParameterName, String ScaleName, String GateName, String StatisticName)
      {
         // The parts are joined with "-" in a fixed order: dataset, parameter, scale, gate,
         // statistic. Null or empty parts are skipped without leaving a double dash. For example,
         // ("DS1", "FL1", "", "A", "Mean") gives "DS1-FL1-A-Mean".
         String description = DataSetName;
         if (!String.IsNullOrEmpty(ParameterName))
         {
            description += "-";
            description += ParameterName;
         }
         if (!String.IsNullOrEmpty(ScaleName))
         {
            description += "-";
            description += ScaleName;
         }
         if (!String.IsNullOrEmpty(GateName))
         {
            description += "-";
            description += GateName;
         }
         if (!String.IsNullOrEmpty(StatisticName))
         {
            description += "-";
            description += StatisticName;
         }
         return description;
      }

      /// <summary>
      /// Build description for keyword
      /// </summary>
      /// <param name="DataSetName"></param>
      /// <param name="Key"></param>
      /// <returns></returns>
      public static String BuildKeyWordDescription(String DataSetName, String Key)
      {
         // The key is appended only when it is non-empty. A null or empty key leaves just the
         // dataset name.
         String description = DataSetName;
         if (!String.IsNullOrEmpty(Key))
         {
            description += "-";
            description += Key;
         }
         return description;
      }

      /// <summary>
      /// Get sequence settings and compute the statistics for parameters or populations
      /// </summary>
      /// <param name="SelectParameterStatisticList"></param>
      /// <param name="SelectPopulationStatisticList"></param>
      /// <param name="model"></param>
      public static void ComputeStatistics(ref List<SelectStatisticItem> SelectParameterStatisticList, ref List<SelectStatisticItem> SelectPopulationStatisticList, AnalysisModel model)
      {
         //compute parameters
         LISUtilities.ComputeParameterStatistics(ref SelectParameterStatisticList, model);
         //compute populations
         LISUtilities.ComputePopulationStatistics(ref SelectPopulationStatisticList, model);
      }

      /// <summary>
      /// Compute the statistics for populations
      /// </summary>
      /// <param name="SelectPopulationStatisticList"></param>
      /// <param name="model"></param>
      private static void ComputePopulationStatistics(ref List<SelectStatisticItem> SelectPopulationStatisticList, AnalysisModel model)
      {
         WorklistEntry entry = LISUtilities.GetCurrentWorklistEntry(model);
         if (entry == null)
         {
            return;
         }

         // The rack index is the selected position in the entry's owner list. It is passed to the
         // statistic service to choose which result set to read.
         Int32 rackIndex = entry.Owner.SelectedEntryIndex;

         LISStatisticService statisticService = new LISStatisticService(model);

         // One PopulationStatistics instance is reused across all items. Compute flags set by
         // FillComputePopulationStatistic build up and are never cleared, so later computations
         // also recompute statistics requested earlier in the list.
         PopulationStatistics populationStat = new PopulationStatistics();
         // The starting values -1 and -2 are chosen so that the first item always differs from the
         // "last" state. A gate id of -1 is a real result from FindGateId, so -2 is used to make
         // sure the first item is computed.
         Int32 DataSetIndexLast = -1;
         Int32 GateIDLast = -2;
         int count = SelectPopulationStatisticList.Count;
         Boolean rsltValid;

         // Consecutive items with the same dataset and gate reuse the previous computation.
         // Ordering the list by dataset and gate therefore reduces the number of engine calls.
         for (int i = 0; i < count; i++)
         {
            SelectStatisticItem item = SelectPopulationStatisticList[i];

            //fill select options to compute structure
            if (PopulationNeedCompute(DataSetIndexLast, GateIDLast, item))
            {
               DataSetIndexLast = item.DataSetIndex;
               // get the dataset reference
               DataSetRef ds = entry.Protocol.DataSetRefs.Find(DataSetIndexLast);
               // get the gate id
               GateIDLast = FindGateId(entry, ds, item.GateName);
               FillComputePopulationStatistic(ref populationStat, item);
               // compute statistics
               rsltValid = statisticService.GetGatePopulationStatisticValue(rackIndex, DataSetIndexLast, populationStat, GateIDLast);
               if (!rsltValid)// result is not valid
               {
                  item.IsValid = false;
                  // When the result is invalid, Value is set to NaN here. Skipping the fill
                  // keeps Value as NaN, so the invalid item is shown as a dash.
                  item.Value = Double.NaN;
                  continue;// continue for drawing dash
               }
               else
               {
                  item.IsValid = true;
               }
            }

            // This runs for every item, including items that were not recomputed. Those items read
            // their value from the results of the last computation.
            FillComputePopulationResult(ref item, populationStat);
         }
      }

      /// <summary>
      /// Compute the statistics for parameters
      /// actually, it computes parameter statistics by bin width
      /// </summary>
      /// <param name="SelectParameterStatisticList"></param>
      /// <param name="model"></param>
      private static void ComputeParameterStatistics(ref List<SelectStatisticItem> SelectParameterStatisticList, AnalysisModel model)
      {
         WorklistEntry entry = LISUtilities.GetCurrentWorklistEntry(model);
         if (entry == null)
         {
            return;
         }

         // The rack index is taken the same way as for populations: it is the selected position in
         // the owner list.
         Int32 rackIndex = entry.Owner.SelectedEntryIndex;

         LISStatisticService statisticService = new LISStatisticService(model);

         // The parameter statistics object is also shared across items, and its compute flags only
         // accumulate.
         ParameterStatistics parameterStat = new ParameterStatistics();
         Int32 DataSetIndexLast = -1;
         Int32 ParameterIndexLast = -1;
         Int32 GateIDLast = -2;
         // scaleLast starts at Linear, but the first item is still always computed because
         // ParameterIndexLast is -1.
         Scale scaleLast = Scale.Linear;
         int count = SelectParameterStatisticList.Count;
         Boolean rsltValid;
         for (int i = 0; i < count; i++)
         {
            SelectStatisticItem item = SelectParameterStatisticList[i];

            //fill select options to compute structure
            if (ParameterNeedCompute(DataSetIndexLast, ParameterIndexLast, GateIDLast, scaleLast, item))
            {
               ParameterIndexLast = item.ParameterIndex;
               DataSetIndexLast = item.DataSetIndex;
               // get the dataset reference
               DataSetRef ds = entry.Protocol.DataSetRefs.Find(DataSetIndexLast);
               // get the gate id
               GateIDLast = FindGateId(entry, ds, item.GateName);
               // get the scale
               scaleLast = item.ScaleType;
               FillComputeParameterStatistic(ref parameterStat, item);
               // compute gate statistics
               rsltValid = statisticService.GetGateParameterStatisticValue(rackIndex, item.DataSetIndex,
                                                                 item.ParameterName, item.ScaleType, parameterStat, GateIDLast);
               if (!rsltValid)// result is not valid
               {
                  item.IsValid = false;
                  item.Value = Double.NaN;
                  // Skipping the fill keeps Value as NaN, so the invalid item is shown as a dash
                  // instead of a stale number.
                  continue;// continue for drawing dash
               }
               else
               {
                  item.IsValid = true;
               }
            }

            // Items that were not recomputed copy their value from the previous computation's
            // results.
            FillComputeParameterResult(ref item, parameterStat);
         }
      }

      /// <summary>
      /// Get the gate enigne index
      /// </summary>
      /// <param name="entry"></param>
      /// <param name="ds"></param>
      /// <param name="name"></param>
      /// <returns></returns>
      private static Int32 FindGateId(WorklistEntry entry, DataSetRef ds, string name)
      {
         // The gate is looked up by dataset and name. A missing gate and a gate with no engine id
         // both produce -1.
         Gate gate = entry.Protocol.Gates.Find(ds, name);
         if (gate == null)
         {
            return -1;
         }
         // Gates that have not been registered with the engine have a null EngineID. That null is
         // mapped to -1, the same value used for "not found".
         return gate.EngineID ?? -1;
      }

      /// <summary>
      /// Check if statistics need re-compute, otherwise, just re-draw it again
      /// For paramter, the size range and statistics are not needed to recompute in populations
      /// </summary>
      /// <param name="olddatasetindex"></param>
      /// <param name="oldgateid"></param>
      /// <param name="st"></param>
      /// <returns></returns>
      private static bool PopulationNeedCompute(Int32 olddatasetindex, Int32 oldgateid, SelectStatisticItem st)
      {
         if (olddatasetindex != st.DataSetIndex)
         {
            return true;
         }
         // A null GateId on the item always forces a recompute, even when the previous gate id was
         // also -1.
         if (oldgateid != (st.GateId ?? -1) || st.GateId == null)
         {
            return true;
         }

         // Absolute count is always recomputed and is never taken from a cached result.
         if (st.PopulationStatisticIndex == 3) // Abs Cnt
         {
            return true;
         }

         return false;
      }

      /// <summary>
      /// Check if statistics need re-compute, otherwise, just re-draw it again
      /// For paramter, the size range and statistics are not needed to recompute in populations
      /// </summary>
      /// <param name="datasetindex"></param>
      /// <param name="oldparameter"></param>
      /// <param name="oldgateid"></param>
      /// <param name="scaletype"></param>
      /// <param name="st"></param>
      /// <returns></returns>
      private static bool ParameterNeedCompute(Int32 datasetindex, Int32 oldparameter, Int32 oldgateid, Scale scaletype, SelectStatisticItem st)
      {
         if (oldparameter != st.ParameterIndex)
         {
            return true;
         }
         if (oldgateid != (st.GateId ?? -1) || st.GateId == null)
         {
            return true;
         }
         if (scaletype != st.ScaleType)
         {
            return true;
         }
         if (datasetindex != st.DataSetIndex)
         {
            return true;
         }

         // These statistics are always recomputed, even when the dataset, parameter, gate and
         // scale are unchanged.
         if (st.ParameterStatisticIndex == 7 //Hpcv
          || st.ParameterStatisticIndex == 10  //MedianBin
          || st.ParameterStatisticIndex == 6  //Median
          || st.ParameterStatisticIndex == 5 //Mode
          || st.ParameterStatisticIndex == 8) // Geometric Mean
         {
            return true;
         }

         return false;
      }

      /// <summary>
      /// Round the results to the precision
      /// </summary>
      /// <param name="st"></param>
      /// <param name="computestatistic"></param>
      private static void FillComputePopulationResult(ref SelectStatisticItem st, PopulationStatistics computestatistic)
      {
         // The number of decimal places comes from the user options and applies to every
         // percentage statistic.
         int roundDigits = Settings.Default.User_Options_Statistics_Float_NumberDecimalPlaces;
         switch (st.PopulationStatisticIndex)
         {
            case 3: // Abs Cnt
               // Absolute count is rounded to a whole number regardless of the decimal setting.
               // Count is an integer and is copied without rounding.
               st.Value = Math.Round(computestatistic.AbsCnt);
               break;
            case 0:// Count
               st.Value = computestatistic.Count;
               break;
            case 1:// %Gated
               st.Value = Math.Round(computestatistic.PctGated, roundDigits);
               break;
            case 2:// %Total
               st.Value = Math.Round(computestatistic.PctTotal, roundDigits);
               break;
            // Unknown statistic indexes leave Value unchanged.
            default:
               break;
         }
      }

      /// <summary>
      /// Round the results to the precision
      /// </summary>
      /// <param name="st"></param>
      /// <param name="computestatistic"></param>
      private static void FillComputeParameterResult(ref SelectStatisticItem st, ParameterStatistics computestatistic)
      {
         // The same user decimal setting applies to every parameter statistic.
         int roundDigits = Settings.Default.User_Options_Statistics_Float_NumberDecimalPlaces;
         switch (st.ParameterStatisticIndex)
         {
            case 1:// Max
               st.Value = Math.Round(computestatistic.MaxValue, roundDigits);
               break;
            case 2:// Min
               st.Value = Math.Round(computestatistic.MinValue, roundDigits);
               break;
            case 4:// Mean
               st.Value = Math.Round(computestatistic.ArithmeticMeanValue, roundDigits);
               break;
            case 3:// Cv
               st.Value = Math.Round(computestatistic.CvValue, roundDigits);
               break;
            case 9:// StdDev
               st.Value = Math.Round(computestatistic.StdDevValue, roundDigits);
               break;
            case 5:// Mode
               st.Value = Math.Round(computestatistic.ModeValue, roundDigits);
               break;
            case 6:// Median
               st.Value = Math.Round(computestatistic.MedianValue, roundDigits);
               break;
            case 7:// Hpcv
               st.Value = Math.Round(computestatistic.HpcvValue, roundDigits);
               break;
            case 8:// Geometric Mean
               st.Value = Math.Round(computestatistic.GeometricMeanValue, roundDigits);
               break;
            case 10: // Median bin
               st.Value = Math.Round(computestatistic.MedianBinValue, roundDigits);
               break;
            // An index with no matching case leaves Value as it is.
            default:
               break;
         }
      }

      /// <summary>
      /// Fill select options to population compute structure
      /// </summary>
      /// <param name="computestatistic"></param>
      /// <param name="selectstatistic"></param>
      private static void FillComputePopulationStatistic(ref PopulationStatistics computestatistic, SelectStatisticItem selectstatistic)
      {
         // The switch only sets flags to true and never clears one. Each call therefore adds to
         // the set of statistics that the shared structure computes.
         switch (selectstatistic.PopulationStatisticIndex)
         {
            case 3: // Abs Cnt
               computestatistic.CmputeAbsCnt = true;
               break;
            case 0:// Count
               computestatistic.ComputeCount = true;
               break;
            case 2:// %Total
               computestatistic.ComputePctTotal = true;
               break;
            case 1:// %Gated
               computestatistic.ComputePctGated = true;
               break;
            default:
               break;
         }
      }

      /// <summary>
      /// Fill select options to parameter compute structure
      /// </summary>
      /// <param name="computestatistic"></param>
      /// <param name="selectstatistic"></param>
      private static void FillComputeParameterStatistic(ref ParameterStatistics computestatistic, SelectStatisticItem selectstatistic)
      {
         // As with populations, the flags only ever turn on, and index values with no case add
         // nothing.
         switch (selectstatistic.ParameterStatisticIndex)
         {
            case 1:// Max
               computestatistic.ComputeMax = true;
               break;
            case 2:// Min
               computestatistic.ComputeMin = true;
               break;
            case 4:// Mean
               computestatistic.ComputeArithmeticMean = true;
               break;
            case 9:// StdDev
               computestatistic.ComputeStdDev = true;
               break;
            case 3:// Cv
               computestatistic.ComputeCv = true;
               break;
            case 7:// Hpcv
               computestatistic.ComputeHpcv = true;
               break;
            case 6:// Median
               computestatistic.ComputeMedian = true;
               break;
            case 5:// Mode
               computestatistic.ComputeMode = true;
               break;
            case 8:// Geometric Mean
               computestatistic.ComputeGeometricMean = true;
               break;
            case 10: // Median bin
               computestatistic.ComputeMedianBin = true;
               break;
            default:
               break;
         }
      }
   }
}
