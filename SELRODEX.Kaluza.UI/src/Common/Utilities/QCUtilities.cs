/*
 * Compares a QC index chosen in the UI, passed as an untyped tag, with the evaluated index of each
 * QC sheet item in a selection, and reports NONE, Changed or NotChanged. The tag's runtime type
 * picks one of three overloads. Each overload skips items that are not QC sheet items. Each stops
 * with NONE at the first QC item whose index type is null and stops with Changed at the first
 * mismatch. The class also shows a yes/no QC change hint dialog and checks whether the first
 * worklist entry holds a QC-locked data set.
 */
#region

using System.Collections.Generic;
using System.Windows;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet;
using SELRODEX.Kaluza.UI.Properties;

#endregion

namespace SELRODEX.Kaluza.UI.Common.Utilities
{
	public class QCUtilities
	{
		public static IndexChange IsQCIndexChanged(AnalysisModel model, SheetItemSelection selection, object Tag)
		{
			var sheetItems = selection.GetSheetItems(model);

			if (model == null)
			{
				return IndexChange.NONE;
			}

			// The tag is tested against the three index types in this order; a tag that matches
			// none of them, or is null, yields NONE.
			if (Tag is StatisticsQCIndex)
			{
				return IsQCndexChanged(sheetItems, (StatisticsQCIndex) Tag);
			}
			
			if (Tag is HardwareQCIndex)
			{
				return IsQCIndexChanged(sheetItems, (HardwareQCIndex) Tag);
			}
			
			if (Tag is CustomQCIndex)
			{
				return IsQCndexChanged(sheetItems, (CustomQCIndex) Tag);
			}

			return IndexChange.NONE;
		}

		public static IndexChange IsQCndexChanged(IEnumerable<SheetItem> sheetItems, CustomQCIndex customQCIndex)
		{
			foreach (SheetItem sheetItem in sheetItems)
			{
				QCSheetItem qcSheetItem = sheetItem as QCSheetItem;

				if (qcSheetItem == null)
				{
					continue;
				}

				// A null index type on any QC item ends the scan with NONE, even if earlier items
				// matched.
				if (qcSheetItem.EvaluatedIndex.IndexType == null)
				{
					return IndexChange.NONE;
				}

				// An item evaluated without a custom index cannot match the chosen custom index.
				if (qcSheetItem.EvaluatedIndex.IndexType.CustomQcIndex == null)
				{
					return IndexChange.Changed;
				}

				if (!qcSheetItem.EvaluatedIndex.IndexType.CustomQcIndex.Equals(customQCIndex))
				{
					return IndexChange.Changed;
				}
			}

			// Also reached when the selection holds no QC items, so an empty selection reports
			// NotChanged.
			return IndexChange.NotChanged;
		}

		public static IndexChange IsQCIndexChanged(IEnumerable<SheetItem> sheetItems, HardwareQCIndex hardwareQCIndex)
		{
			foreach (SheetItem sheetItem in sheetItems)
			{
				QCSheetItem qcSheetItem = sheetItem as QCSheetItem;

				if (qcSheetItem == null)
				{
					continue;
				}

				if (qcSheetItem.EvaluatedIndex.IndexType == null)
				{
					return IndexChange.NONE;
				}

				// A non-hardware evaluated index counts as a change before the hardware values are
				// compared.
				if (!qcSheetItem.EvaluatedIndex.IndexType.IsHardwareIndex)
				{
					return IndexChange.Changed;
				}

				if (qcSheetItem.EvaluatedIndex.IndexType.HardwareIndex != hardwareQCIndex)
				{
					return IndexChange.Changed;
				}
			}

			return IndexChange.NotChanged;
		}

		public static IndexChange IsQCndexChanged(IEnumerable<SheetItem> sheetItems, StatisticsQCIndex qcSelectedIndex)
		{
			foreach (SheetItem sheetItem in sheetItems)
			{
				QCSheetItem qcSheetItem = sheetItem as QCSheetItem;

				if (qcSheetItem == null)
				{
					continue;
				}

				if (qcSheetItem.EvaluatedIndex.IndexType == null)
				{
					return IndexChange.NONE;
				}

				// A statistics index matches only when the evaluated index is neither hardware nor
				// custom and its statistic equals the chosen one.
				if (qcSheetItem.EvaluatedIndex.IndexType.IsHardwareIndex)
				{
					return IndexChange.Changed;
				}

				if (qcSheetItem.EvaluatedIndex.IndexType.CustomQcIndex != null)
				{
					return IndexChange.Changed;
				}

				if (qcSheetItem.EvaluatedIndex.IndexType.StatisticIndex != qcSelectedIndex)
				{
					return IndexChange.Changed;
				}
			}

			return IndexChange.NotChanged;
		}

		public static bool ShowQCLJChangeHintMessageBox(string description)
		{
			// The dialog is owned by the main window and defaults to No.
			var messageBoxResult = ThemedMessageBox.Show(Application.Current.MainWindow, false, "",
				description, Kaluza.UI.Properties.Resources.QCChange_Hint_Title, MessageBoxButton.YesNo,
				MessageBoxImage.Exclamation, MessageBoxResult.No);

			// Any answer other than Yes returns false.
			return (messageBoxResult == MessageBoxResult.Yes) ? true : false;
		}

		public static bool ExistedLockedDataSet(IModel model)
		{
			var analysisModel = model as AnalysisModel;
			if (analysisModel == null)
			{
				return false;
			}
			
			// Only the children of the first worklist entry are inspected; an empty worklist means
			// no locked data set.
			if (analysisModel.Worklist.Count == 0)
			{
				return false;
			}

			foreach (var item in analysisModel.Worklist[0].Children)
			{
				if (item.DataSet.IsQCLocked)
				{
					return true;
				}
			}

			return false;
		}
	}
}
