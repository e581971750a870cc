/*
 * Presents a plot sheet. It swaps the item grid for a single maximized item when the sheet model
 * names one. It turns a mouse position into the node before which pasted or new items are
 * inserted. It exports the QC data of the first worklist entry to CSV. UpdateOverride re-reads the
 * sheet's MaximizedNode on every update, and SetMaximizedNode keeps the view's tool, panel
 * visibility, keyboard focus and the maximized presenter in step with it. The CSV export sizes one
 * string grid in InitRowAndColumn, fills it top to bottom with info rows, a header, one row per
 * data set, boundary rows and custom index formulas, and then hands it to CsvWriter.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Common.Utilities;
using SELRODEX.Kaluza.UI.LeveyJennings;
using SELRODEX.Kaluza.UI.LeveyJennings.Actions;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.Output;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;
using SELRODEX.Kaluza.UI.Sheet.Tools;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
namespace SELRODEX.Kaluza.UI.Sheet
{
	public class PlotSheetPresenter : SheetBasePresenter
	{
		private PlotSheet _PlotSheet;
		/// <summary>
		/// Presenter built for the node shown maximized, or null while the sheet shows its normal
		/// item panel. SetMaximizedNode creates it and unlinks it through SheetItemFactory.
		/// </summary>
		private BaseSheetItemPresenter _MaximizedPresenter;
		public PlotSheetView View
		{
			[DebuggerHidden]
			get
			{
				return (PlotSheetView)base.View;
			}
		}
		public PlotSheet Sheet
		{
			[DebuggerHidden]
			get
			{
				return this._PlotSheet;
			}
		}
		internal BaseSheetItemPresenter MaximizedSheetItem
		{
			[DebuggerHidden]
			get
			{
				return this._MaximizedPresenter;
			}
		}
		public PlotSheetPresenter(PlotSheet sheet, BaseSheetManagerPresenter host) : base(sheet, host)
		{
			this._PlotSheet = sheet;
		}
		public override Adorner CreateSelectionAdorner(BaseSheetItemView itemView)
		{
			// The maximized item fills the panel on its own, so its view gets no selection
			// adorner.
			if (this._MaximizedPresenter != null && this._MaximizedPresenter.View == itemView)
			{
				return null;
			}
			return new PlotSheetSelectionAdorner(itemView, this.View);
		}
		protected override void UpdateOverride()
		{
			// Reads the model's maximized node on every update, so maximizing and restoring follow
			// the sheet model and not the view.
			this.SetMaximizedNode(this._PlotSheet.MaximizedNode);
			if (this._MaximizedPresenter != null)
			{
				this._MaximizedPresenter.Update();
			}
		}
		protected override void OnUnlinked(EventArgs e)
		{
			// The sheet reference is dropped before base unlinking. The maximized presenter is
			// torn down afterwards through SetMaximizedNode(null), which only works on the view.
			this._PlotSheet = null;
			base.OnUnlinked(e);
			this.SetMaximizedNode(null);
		}
		private void SetMaximizedNode(SheetItemNode node)
		{
			if (node == null)
			{
				if (this._MaximizedPresenter != null)
				{
					// Focus moves to the sheet view before unlinking, so keyboard focus does not
					// stay inside a view that is about to be discarded.
					if (this._MaximizedPresenter.View.IsKeyboardFocusWithin)
					{
						Keyboard.Focus(this.View);
					}
					SheetItemFactory.UnlinkSheetItem(this._MaximizedPresenter);
					this._MaximizedPresenter = null;
				}
				// Only the maximized tool is replaced on restore; any other active tool is kept.
				if (this.View.Tool is MaximizedTool)
				{
					this.View.Tool = new SelectionTool(this.View);
				}
				this.View.MaximizedItemPanel.Visibility = Visibility.Collapsed;
				this.View.MaximizedItemHolder.Content = null;
				this.View.ItemScrollViewer.Visibility = Visibility.Visible;
				return;
			}
			// Only the selection tool is swapped for the maximized tool; other tools stay active
			// while an item is maximized.
			if (this.View.Tool is SelectionTool)
			{
				this.View.Tool = new MaximizedTool(this.View);
			}
			this.View.ItemScrollViewer.Visibility = Visibility.Collapsed;
			this.View.MaximizedItemPanel.Visibility = Visibility.Visible;
			// A new presenter is built only when none exists or the node ID has changed. The same
			// ID keeps the current presenter, which UpdateOverride then refreshes.
			if (this._MaximizedPresenter == null || this._MaximizedPresenter.Node.ID != node.ID)
			{
				// Records whether focus was inside the old maximized view before it is unlinked,
				// so focus can be handed to the replacement view.
				bool isKeyboardFocusWithin = false;
				if (this._MaximizedPresenter != null)
				{
					isKeyboardFocusWithin = this._MaximizedPresenter.View.IsKeyboardFocusWithin;
					SheetItemFactory.UnlinkSheetItem(this._MaximizedPresenter);
				}
				this._MaximizedPresenter = SheetItemFactory.ConstructSheetItemPresenter(this, node);
				this._MaximizedPresenter.IsMaximized = true;
				this._MaximizedPresenter.IsSheetItemDisplayed = true;
				this.View.MaximizedItemHolder.Content = SheetItemFactory.ConstructSheetItemView(this._MaximizedPresenter);
				if (isKeyboardFocusWithin)
				{
					Keyboard.Focus(this._MaximizedPresenter.View);
				}
			}
		}
		/// <summary>
		/// Returns the ID of the node under the mouse, used as the insertion point, or -1 when the
		/// point hits no item. While an item is maximized, its node is returned without hit
		/// testing. getDataSetId is called only when the sheet is grouped.
		/// </summary>
		private int GetPlacementNodeId(MousePosition position, Func<int> getDataSetId)
		{
			if (this._MaximizedPresenter != null)
			{
				return this._MaximizedPresenter.Node.ID;
			}
			// Item rectangles are in scrolled content coordinates, so the scroll offsets are added
			// to the panel-relative point.
			Point contentPoint = position.GetPosition(this.View.ItemPanel);
			contentPoint.X += this.View.ItemPanel.HorizontalOffset;
			contentPoint.Y += this.View.ItemPanel.VerticalOffset;
			int hitIndex = -1;
			if (this.Sheet.GroupingMode == GroupingMode.NoGrouping)
			{
				// Ungrouped sheets hit-test every item rectangle, so the hit index is directly an
				// index into Items.
				hitIndex = FlowPanel.HitTest(contentPoint, this.View.ItemPanel.CurrentItemRectangles, 0);
			}
			else
			{
				int indexOffset;
				// In grouped mode only the rectangles of the given data set's group are tested.
				// indexOffset shifts the group-local hit back to an index into the whole Items
				// list.
				hitIndex = FlowPanel.HitTest(contentPoint, ((FlowPanel)this.View.ItemPanel).GetItemRectanglesForDataSet(getDataSetId(), out indexOffset), indexOffset);
			}
			int result = -1;
			// A hit index outside Items leaves the result at -1.
			if (hitIndex >= 0 && hitIndex < this.Items.Count)
			{
				result = this.Items[hitIndex].Node.ID;
			}
			return result;
		}
		internal override IAction GeneratePasteAction(SheetItemSerializedData data, MousePosition position, bool link)
		{
			// Without a mouse position, the base class chooses where the pasted items go.
			if (position == null)
			{
				return base.GeneratePasteAction(data, position, link);
			}
			// The data set index comes from the pasted data. When the source is not a child entry,
			// the source worklist entry is deserialized only to read the data set index of the
			// first copied node, and is then disposed.
			int placementNodeId = this.GetPlacementNodeId(position, () =>
			{
				int dataSetIndex = 0;
				SheetItemSerializedDataSource externalDataType = data.GetExternalDataType(this.WorklistEntry, out dataSetIndex);
				if (externalDataType != SheetItemSerializedDataSource.ChildEntry)
				{
					WorklistEntry worklistEntry = data.DeserializeWorklistEntry(base.Model);
					dataSetIndex = worklistEntry.Protocol.Sheets.FindNode(data.NodeIds[0]).Item.GetDataSetIndex();
					BaseSerializedData.DisposeDeserializedWorklistEntry(worklistEntry);
				}
				return dataSetIndex;
			});
			// Both actions insert before the hit node; link chooses adding linked items over
			// adding copies.
			if (link)
			{
				return new AddLinkedSheetItemsAction(data, new SheetSelection(base.WorklistEntry.UniqueId, this.Sheet.ID, RibbonTabType.None), placementNodeId, NodePlacement.Before);
			}
			return new AddExistingSheetItemsAction(data, new SheetSelection(base.WorklistEntry.UniqueId, this.Sheet.ID, RibbonTabType.None), placementNodeId, NodePlacement.Before);
		}
		internal override void PasteItems(SheetItemSerializedData data, MousePosition position, bool link)
		{
			// Non-QC sheets paste normally. QC plot sheets also refresh Levey-Jennings statistics
			// for the pasted items.
			if (!this.Sheet.IsQCPlotSheet)
			{
				base.PasteItems(data, position, link);
				return;
			}
			// Snapshot of the items before pasting. It is compared with the snapshot taken after
			// base.PasteItems returns to find what the paste added.
			List<SheetItem> originalSheetItemList = new List<SheetItem>();
			foreach (SheetItemNode node in this.Sheet)
			{
				originalSheetItemList.Add(node.Item);
			}
			base.PasteItems(data, position, link);
			List<SheetItem> currentSheetItemList = new List<SheetItem>();
			foreach (SheetItemNode node in this.Sheet)
			{
				currentSheetItemList.Add(node.Item);
			}
			List<SheetItem> newSheetItemList = new List<SheetItem>();
			using (List<SheetItem>.Enumerator enumerator3 = currentSheetItemList.GetEnumerator())
			{
				while (enumerator3.MoveNext())
				{
					SheetItem current = enumerator3.Current;
					// Items present before the paste are skipped, so only the new items get their
					// statistics recomputed. Each check is a linear Contains.
					if (!originalSheetItemList.Contains(current))
					{
						newSheetItemList.Add(current);
					}
				}
			}
			RefreshAllLJPlotStatisticsValueAction.Execute(base.Model, newSheetItemList);
		}
		internal override void AddItem(SheetItemType type, MousePosition position)
		{
			if (position == null)
			{
				base.AddItem(type, position);
				return;
			}
			// The data set lambda returns 0, so a grouped sheet is hit-tested against the
			// rectangles for data set 0.
			base.Model.Execute(new AddNewSheetItemAction(type, new SheetSelection(base.WorklistEntry.UniqueId, this.Sheet.ID, RibbonTabType.None), this.GetPlacementNodeId(position, () =>
			{
				return 0;
			}), NodePlacement.Before));
		}
		internal override void AddMergedFileTimeHistogram(MousePosition position)
		{
			if (position == null)
			{
				base.AddMergedFileTimeHistogram(position);
				return;
			}
			// Same placement rule as AddItem, with data set 0 for grouped sheets.
			base.Model.Execute(new AddMergedFileTimeHistogramAction(new SheetSelection(base.WorklistEntry.UniqueId, this.Sheet.ID, RibbonTabType.None), this.GetPlacementNodeId(position, () =>
			{
				return 0;
			}), NodePlacement.Before));
		}
		public void ExportQCPlotSheetToCsv()
		{
			// Only the first worklist entry is exported. With an empty worklist nothing happens,
			// not even the save dialog.
			if (this.Model.Worklist.Count < 1)
			{
				return;
			}
			// The default file name joins the protocol name and the file-safe sheet name with a
			// comma.
			string defaultFileName = string.Format(CultureInfo.CurrentCulture, "{0},{1}", new object[]
			{
				this.Model.Worklist[0].Protocol.Name,
				this.Sheet.Name.GetFileSafeString()
			});
			FileDialogUtilities.Result result = FileDialogUtilities.ShowSaveDialog(Resources.Common_ExportData, defaultFileName, new List<FileType>
			{
				FileType.CSV
			}, "");
			if (!result.OK)
			{
				return;
			}
			DataSetRefCollection dataSetRefs = this.Model.Worklist[0].Protocol.DataSetRefs;
			WorklistEntry entry = this.Model.Worklist[0];
			// Column layout: 0 number, 1 data set name, 2 date, 3 flag, then one column per QC
			// index from column 4, then the comment. Example: 2 QC indexes, 3 data sets, no info
			// items and no custom indexes give 7 rows by 7 columns: header row 0, data rows 1-3,
			// blank row 4, upper row 5, lower row 6, comment in column 6.
			IList<PlotSheetPresenter.IndexSheetItemKeyPair> qCIndexList = this.GetQCIndexList(dataSetRefs, entry);
			// The grid is sized once here, so the row counting in InitRowAndColumn must match the
			// rows the steps below write.
			string[,] outputData = this.InitRowAndColumn(qCIndexList.Count, entry, dataSetRefs);
			int rowIndex = 0;
			this.ExportSignAndInfoSheet(entry, ref rowIndex, ref outputData);
			// One blank row separates the info block from the header when any info rows were
			// written.
			if (rowIndex > 0)
			{
				rowIndex++;
			}
			// The header must be written before the data rows. It copies a block as tall as the
			// header plus all data rows, which would blank any data written earlier.
			this.ExportQCCSVHeader(dataSetRefs, ref outputData, rowIndex, qCIndexList);
			foreach (DataSetRef current in dataSetRefs)
			{
				// The row number comes from the data set's position in the worklist entry, not
				// from its order in dataSetRefs.
				int inputIndex = entry.IndexOfDataSet(current.DataSet);
				DateTime date = default(DateTime);
				bool hasDate = current.DataSet.GetDate(out date);
				string dateString = string.Empty;
				if (hasDate)
				{
					// Dates are written as invariant yyyy-MM-dd before CSV formatting. A data set
					// without a date gets an empty cell.
					string format = "yyyy-MM-dd";
					string dateText = date.ToString(format, DateTimeFormatInfo.InvariantInfo);
					dateString = CsvFormatter.FormatExportDateTimeString(dateText);
				}
				this.ExportQCCSVData(current, inputIndex, dateString, ++rowIndex, ref outputData, qCIndexList);
			}
			// Leaves one blank row after the last data row; the pre-increment below places the
			// upper limit row one further down.
			rowIndex++;
			this.ExportQCDataBountdary(++rowIndex, ref outputData, qCIndexList, dataSetRefs);
			try
			{
				CsvWriter csvWriter = new CsvWriter();
				csvWriter.TableData = outputData;
				csvWriter.RowPerfixs = null;
				csvWriter.Write(result.Paths[0]);
			}
			catch
			{
				// Any failure while writing is reported as an export error that names the target
				// path.
				throw new KaluzaException(CommonMessages.ExportDataFailedError(result.Paths[0]));
			}
		}
		private void ExportQCDataBountdary(int rowIndex, ref string[,] outputData, IList<PlotSheetPresenter.IndexSheetItemKeyPair> qcIndexSheetItemList, DataSetRefCollection dataSetRefCollection)
		{
			// Labels go in column 1 and values in the QC columns from column 4, with the lower
			// limit row directly below the upper one. A NaN limit, including when the item has no
			// boundary setting, is written as the StatisticsValueNA text.
			outputData[rowIndex, 1] = Resources.QC_ExportCSV_DataBoundary_UpperValue;
			outputData[rowIndex + 1, 1] = Resources.QC_ExportCSV_DataBoundary_LowerValue;
			int firstQCColumn = 4;
			for (int i = 0; i < qcIndexSheetItemList.Count; i++)
			{
				QCSheetItem sheetItem = qcIndexSheetItemList[i].SheetItem;
				double upperValue;
				double lowerValue;
				this.GetQCSheetItemUpperLowerLimit(dataSetRefCollection, sheetItem, out upperValue, out lowerValue);
				if (double.IsNaN(upperValue))
				{
					outputData[rowIndex, firstQCColumn + i] = Resources.StatisticsValueNA;
				}
				else
				{
					outputData[rowIndex, firstQCColumn + i] = CsvFormatter.FormatExportString(upperValue.ToString(), false);
				}
				if (double.IsNaN(lowerValue))
				{
					outputData[rowIndex + 1, firstQCColumn + i] = Resources.StatisticsValueNA;
				}
				else
				{
					outputData[rowIndex + 1, firstQCColumn + i] = CsvFormatter.FormatExportString(lowerValue.ToString(), false);
				}
			}
		}
		private void ExportSignAndInfoSheet(WorklistEntry entry, ref int rowIndex, ref string[,] outputData)
		{
			// Walks the selected sheet of the entry's protocol and writes text and InformationEx
			// items in sheet order. InitRowAndColumn counts rows with the same rules.
			foreach (SheetItemNode current in entry.Protocol.Sheets.SelectedSheet)
			{
				if (current.Item is TextSheetItem)
				{
					// A blank row separates each info item from the previous one; the first item
					// starts at row 0 without a gap.
					if (rowIndex != 0)
					{
						rowIndex++;
					}
					TextSheetItem textSheetItem = current.Item as TextSheetItem;
					// A text item takes a single cell in column 0.
					outputData[rowIndex++, 0] = CsvFormatter.FormatExportString(textSheetItem.Text, true);
				}
				else
				{
					if (current.Item is InformationExSheetItem)
					{
						if (rowIndex != 0)
						{
							rowIndex++;
						}
						InformationExSheetItem informationExSheetItem = current.Item as InformationExSheetItem;
						if (!string.IsNullOrEmpty(informationExSheetItem.Title))
						{
							outputData[rowIndex++, 0] = CsvFormatter.FormatExportString(informationExSheetItem.Title, true);
						}
						int columnIndex = 0;
						// Captions fill the next row. An empty caption still advances the column
						// so later captions keep their positions.
						foreach (InformationExColumnDefinition columnDefinition in informationExSheetItem.ColumnDefinitions)
						{
							if (!string.IsNullOrEmpty(columnDefinition.Caption))
							{
								outputData[rowIndex, columnIndex++] = CsvFormatter.FormatExportString(columnDefinition.Caption, true);
							}
							else
							{
								columnIndex++;
							}
						}
						rowIndex++;
						using (IEnumerator<Dictionary<Guid, string>> enumerator2 = informationExSheetItem.RowDataList.GetEnumerator())
						{
							while (enumerator2.MoveNext())
							{
								Dictionary<Guid, string> rowData = enumerator2.Current;
								columnIndex = 0;
								// Cells are written in the dictionary's value enumeration order.
								// An empty value leaves a blank cell but still takes a column.
								foreach (string cellValue in rowData.Values)
								{
									if (!string.IsNullOrEmpty(cellValue))
									{
										// Values starting with '=' are formatted as expressions
										// rather than quoted text.
										if (cellValue.StartsWith("="))
										{
											outputData[rowIndex, columnIndex++] = CsvFormatter.FormatExportExpression(cellValue);
										}
										else
										{
											outputData[rowIndex, columnIndex++] = CsvFormatter.FormatExportString(cellValue, true);
										}
									}
									else
									{
										columnIndex++;
									}
								}
								rowIndex++;
							}
						}
					}
				}
			}
		}
		private void GetQCSheetItemUpperLowerLimit(DataSetRefCollection dataSetRefCollection, QCSheetItem item, out double upperValue, out double lowerValue)
		{
			// Without a boundary setting both limits come back NaN, which the export writes as the
			// N/A text.
			if (item.QCSettings.BoundarySetting == null)
			{
				lowerValue = double.NaN;
				upperValue = double.NaN;
				return;
			}
			List<double> list = new List<double>();
			foreach (DataSetRef current in dataSetRefCollection)
			{
				// Only data sets that have a QC result and are shown in the Levey-Jennings plot
				// feed the limits. A missing value is added as NaN, so the list keeps one entry
				// per such data set.
				if (current.DataSet.QCResult != null && current.DataSet.QCDataSetSettings.ShowInLJPlot)
				{
					double? value = current.DataSet.QCResult.GetValue(current, item.EvaluatedIndex);
					list.Add(value.HasValue ? value.Value : double.NaN);
				}
			}
			LeveyJenningsBoundaryCalculate boundaryCalculate = new LeveyJenningsBoundaryCalculate(list, item.QCSettings.BoundarySetting.AlarmType);
			boundaryCalculate.AlarmStandard = item.QCSettings.BoundarySetting.AlarmCustomValue;
			boundaryCalculate.AlarmBoundary = item.QCSettings.BoundarySetting.AlarmBoundaryValue;
			// The calculator returns the lower limit first, then the upper one.
			boundaryCalculate.CalculateBoundaryValue(out lowerValue, out upperValue);
		}
		private IList<PlotSheetPresenter.IndexSheetItemKeyPair> GetQCIndexList(DataSetRefCollection dataSetRefCollection, WorklistEntry entry)
		{
			IList<PlotSheetPresenter.IndexSheetItemKeyPair> list = new List<PlotSheetPresenter.IndexSheetItemKeyPair>();
			using (IEnumerator<SheetItemNode> enumerator = entry.Protocol.Sheets.SelectedSheet.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					SheetItemNode current = enumerator.Current;
					QCSheetItem qCSheetItem = current.Item as QCSheetItem;
					// Only QC items whose evaluated index has an index type become columns, in
					// sheet order.
					if (qCSheetItem != null && qCSheetItem.EvaluatedIndex.IndexType != null)
					{
						list.Add(new PlotSheetPresenter.IndexSheetItemKeyPair(qCSheetItem.EvaluatedIndex, qCSheetItem));
					}
				}
			}
			return list;
		}
		private string[,] InitRowAndColumn(int qcIndexListCount, WorklistEntry entry, DataSetRefCollection datasetRefCollection)
		{
			// Row budget matching the export: info rows, one header, one row per data set, one
			// blank, upper and lower limits. When custom indexes exist, it adds another blank row
			// plus one formula row per distinct custom index.
			int infoRowCount = 0;
			int separatorRowCount = 1;
			int headerRowCount = 1;
			int limitRowCount = 2;
			// Four fixed columns, one per QC index and one comment column; a wider info table
			// widens the grid.
			int minColumnCount = qcIndexListCount + 5;
			int infoColumnCount = 0;
			using (IEnumerator<SheetItemNode> enumerator = entry.Protocol.Sheets.SelectedSheet.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					SheetItemNode current = enumerator.Current;
					if (current.Item is TextSheetItem)
					{
						// Mirrors ExportSignAndInfoSheet: a gap row before every info item but the
						// first, and one row per text item.
						if (infoRowCount != 0)
						{
							infoRowCount++;
						}
						infoRowCount++;
					}
					else
					{
						if (current.Item is InformationExSheetItem)
						{
							if (infoRowCount != 0)
							{
								infoRowCount++;
							}
							InformationExSheetItem informationExSheetItem = current.Item as InformationExSheetItem;
							if (!string.IsNullOrEmpty(informationExSheetItem.Title))
							{
								infoRowCount++;
							}
							// Caption row plus data rows; the optional title row is counted just
							// above.
							infoRowCount += informationExSheetItem.RowCount + 1;
							if (informationExSheetItem.ColumnCount > infoColumnCount)
							{
								infoColumnCount = informationExSheetItem.ColumnCount;
							}
						}
					}
				}
			}
			List<QCIndex> customIndex = this.getCustomIndex(entry);
			if (infoRowCount > 0)
			{
				// Trailing blank row between the info block and the header, matching the increment
				// in ExportQCPlotSheetToCsv.
				infoRowCount++;
			}
			int rowCount = 0;
			if (customIndex.Count > 0)
			{
				// Example: 5 info rows including the trailing blank, 3 data sets and 2 custom
				// indexes give 5 + 1 + 3 + 1 + 2 + 1 + 2 = 15 rows.
				rowCount = infoRowCount + headerRowCount + datasetRefCollection.Count + separatorRowCount + limitRowCount + separatorRowCount + customIndex.Count;
			}
			else
			{
				rowCount = infoRowCount + headerRowCount + datasetRefCollection.Count + separatorRowCount + limitRowCount;
			}
			int columnCount = (minColumnCount > infoColumnCount) ? minColumnCount : infoColumnCount;
			return new string[rowCount, columnCount];
		}
		/// <summary>
		/// Distinct custom QC indexes on the selected sheet, compared with QCIndexComparer. The
		/// count must match the formula rows ExportQCCSVHeader writes, which removes duplicates
		/// with the same comparer.
		/// </summary>
		private List<QCIndex> getCustomIndex(WorklistEntry entry)
		{
			List<QCIndex> list = new List<QCIndex>();
			QCIndexComparer eq = new QCIndexComparer();
			using (IEnumerator<SheetItemNode> enumerator = entry.Protocol.Sheets.SelectedSheet.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					SheetItemNode current = enumerator.Current;
					QCSheetItem qCSheetItem = current.Item as QCSheetItem;
					if (qCSheetItem != null && qCSheetItem.EvaluatedIndex.IndexType != null && qCSheetItem.EvaluatedIndex.IndexType.CustomQcIndex != null && !list.Contains(qCSheetItem.EvaluatedIndex, eq))
					{
						list.Add(qCSheetItem.EvaluatedIndex);
					}
				}
			}
			return list;
		}
		private void ExportQCCSVData(DataSetRef datasetRef, int worklistindex, string dateString, int rowIndex, ref string[,] outputData, IList<PlotSheetPresenter.IndexSheetItemKeyPair> qcindexlist)
		{
			int firstQCColumn = 4;
			int columnIndex = 0;
			QCDataSetResultData qCResult = datasetRef.DataSet.QCResult;
			// The number column is 1-based.
			outputData[rowIndex, columnIndex++] = CsvFormatter.FormatExportString((worklistindex + 1).ToString(), true);
			outputData[rowIndex, columnIndex++] = CsvFormatter.FormatExportString(datasetRef.DataSet.DisplayName, true);
			outputData[rowIndex, columnIndex++] = dateString;
			// The flag column is empty for data sets shown in the plot and holds the QCCSV_Delete
			// text for those hidden from it.
			if (datasetRef.DataSet.QCDataSetSettings.ShowInLJPlot)
			{
				outputData[rowIndex, columnIndex++] = string.Empty;
			}
			else
			{
				outputData[rowIndex, columnIndex++] = CsvFormatter.FormatExportString(SELRODEX.Kaluza.UI.Properties.QCReportResources.QCCSV_Delete, true);
			}
			for (int i = 0; i < qcindexlist.Count; i++)
			{
				QCIndex index = qcindexlist[i].Index;
				// A QC cell is empty when the data set has no QC result, lacks the index or has no
				// stored value. NaN is written as the N/A text.
				if (qCResult != null && qCResult.ContainsKey(index))
				{
					double qcValue = 0.0;
					bool hasValue = qCResult.QCValues.TryGetValue(index, out qcValue);
					if (hasValue)
					{
						if (double.IsNaN(qcValue))
						{
							outputData[rowIndex, columnIndex + i] = Resources.StatisticsValueNA;
						}
						else
						{
							outputData[rowIndex, columnIndex + i] = CsvFormatter.FormatExportString(qcValue.ToString(), false);
						}
					}
					else
					{
						outputData[rowIndex, columnIndex + i] = string.Empty;
					}
				}
				else
				{
					outputData[rowIndex, columnIndex + i] = string.Empty;
				}
			}
			// The comment goes right after the last QC column.
			int commentColumn = firstQCColumn + qcindexlist.Count;
			outputData[rowIndex, commentColumn] = CsvFormatter.FormatExportString(datasetRef.DataSet.QCDataSetSettings.Comment, true);
		}
		private void ExportQCCSVHeader(DataSetRefCollection dataSetRefCollection, ref string[,] outputData, int rowIndex, IList<PlotSheetPresenter.IndexSheetItemKeyPair> qcIndexSheetItemList)
		{
			int columnIndex = 0;
			int firstQCColumn = 4;
			int separatorRowCount = 1;
			int commentColumnCount = 1;
			// Only row 0 of this block is filled. Its other rows cover the data row range and are
			// copied over it as nulls.
			string[,] headerBlock = new string[dataSetRefCollection.Count + 1, firstQCColumn + qcIndexSheetItemList.Count + commentColumnCount];
			headerBlock[0, columnIndex++] = CsvFormatter.FormatExportString(SELRODEX.Kaluza.UI.Properties.QCReportResources.QCCSV_Num, true);
			headerBlock[0, columnIndex++] = CsvFormatter.FormatExportString(SELRODEX.Kaluza.UI.Properties.QCReportResources.QCCSV_DataSet, true);
			headerBlock[0, columnIndex++] = CsvFormatter.FormatExportString(SELRODEX.Kaluza.UI.Properties.QCReportResources.QCCSV_DateTime, true);
			headerBlock[0, columnIndex++] = CsvFormatter.FormatExportString(SELRODEX.Kaluza.UI.Properties.QCReportResources.QCCSV_Flag, true);
			List<CustomQCIndex> customQCIndices = new List<CustomQCIndex>();
			List<QCIndex> addedCustomIndices = new List<QCIndex>();
			QCIndexComparer eq = new QCIndexComparer();
			for (int i = 0; i < qcIndexSheetItemList.Count; i++)
			{
				QCIndex index = qcIndexSheetItemList[i].Index;
				string description = "";
				// Custom indexes are labelled by name alone and collected once each for the
				// formula rows. Built-in indexes use the hardware or statistic description plus
				// gate and parameter.
				if (index.IndexType.CustomQcIndex != null)
				{
					description = index.IndexType.CustomQcIndex.Name;
					if (!addedCustomIndices.Contains(index, eq))
					{
						addedCustomIndices.Add(index);
						customQCIndices.Add(index.IndexType.CustomQcIndex);
					}
				}
				else
				{
					if (index.IndexType.IsHardwareIndex)
					{
						description = index.IndexType.HardwareIndex.Description();
					}
					else
					{
						description = index.IndexType.StatisticIndex.Description();
					}
				}
				string value = description;
				if (index.IndexType.CustomQcIndex == null)
				{
					value = this.AddGateParameterName(index, value);
				}
				headerBlock[0, columnIndex + i] = CsvFormatter.FormatExportString(value, true);
			}
			headerBlock[0, firstQCColumn + qcIndexSheetItemList.Count] = CsvFormatter.FormatExportString(SELRODEX.Kaluza.UI.Properties.QCReportResources.QCCSV_Comment, true);
			this.CopyArrayData(headerBlock, ref outputData, dataSetRefCollection.Count + 1, firstQCColumn + qcIndexSheetItemList.Count + commentColumnCount, rowIndex);
			// Formula rows start at header + 1 + data rows + 1 + 3, which skips the blank row,
			// both limit rows and another blank. Example: header at row 0 with 3 data sets puts
			// the first formula at row 8.
			int formulaRowOffset = 1 + dataSetRefCollection.Count + separatorRowCount + 3;
			for (int j = 0; j < customQCIndices.Count; j++)
			{
				CustomQCIndex customQCIndex = customQCIndices[j];
				// Column 0 gets the custom index name; column 1 gets its expression formatted as
				// an expression.
				outputData[rowIndex + formulaRowOffset + j, 0] = CsvFormatter.FormatExportString(customQCIndex.Name, true);
				outputData[rowIndex + formulaRowOffset + j, 1] = CsvFormatter.FormatExportExpression(customQCIndex.Expression);
			}
		}
		/// <summary>
		/// Example: description "Mean", gate "G1" and parameter "FL1" give "Mean [G1] FL1"; without
		/// a gate the result is "Mean FL1".
		/// </summary>
		private string AddGateParameterName(QCIndex qcIndex, string description)
		{
			string result;
			if (!string.IsNullOrEmpty(qcIndex.InputGateName))
			{
				description = description + " [" + qcIndex.InputGateName + "] ";
				result = description + qcIndex.ParameterName;
			}
			else
			{
				result = description + " " + qcIndex.ParameterName;
			}
			return result;
		}
		/// <summary>
		/// Copies rowCount by columnCount cells into des, starting at row rowIndex and column 0.
		/// des must be large enough to hold them.
		/// </summary>
		private void CopyArrayData(string[,] src, ref string[,] des, int rowCount, int columnCount, int rowIndex)
		{
			for (int i = 0; i < rowCount; i++)
			{
				for (int j = 0; j < columnCount; j++)
				{
					des[i + rowIndex, j] = src[i, j];
				}
			}
		}
		/// <summary>
		/// Pairs a QC index with its sheet item. The index keys the header and data cells, and the
		/// item supplies the boundary settings.
		/// </summary>
		private class IndexSheetItemKeyPair
		{
			public QCIndex Index
			{
				get;
				set;
			}
			public QCSheetItem SheetItem
			{
				get;
				set;
			}
			public IndexSheetItemKeyPair(QCIndex index, QCSheetItem item)
			{
				this.Index = index;
				this.SheetItem = item;
			}
		}
	}
}
