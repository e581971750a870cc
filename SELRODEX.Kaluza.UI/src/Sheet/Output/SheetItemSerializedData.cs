/*
 * Builds and reads the clipboard or drag payload for copied sheet items. Initialize serializes the
 * chosen nodes' items into a memory stream and stores a SheetItemSerializedData in a DataObject.
 * That record carries the node IDs, optional client sizes in inches, the source entry's id, the
 * sheet type and counts of linkable and restricted items. It can also add outside formats: text or
 * an image for one item, an enhanced metafile for several, and CSV statistics. On the receiving
 * side, GetExternalDataType classifies the payload relative to the current worklist entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Permissions;
using System.Windows;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;
using Microsoft.VisualBasic;

namespace SELRODEX.Kaluza.UI.Sheet.Output
{
	using Sheet = SELRODEX.Kaluza.Model.Sheet;

	[Serializable]
	public class SheetItemSerializedData : BaseSerializedData
	{
		/// <summary>
		/// Null for payloads built from a type alone, which GetExternalDataType reports as New.
		/// </summary>
		public IList<int> NodeIds { get; private set; }
		/// <summary>
		/// Sizes in inches, one per node; null when Initialize was given no nodeToInstance.
		/// </summary>
		public IList<Size> ClientSizes { get; private set; }
		public SheetItemType ItemType { get; private set; }
		public SheetType SourceSheetType { get; private set; }
		public bool AddAsOverlayLayers { get; private set; }
		/// <summary>
		/// These three counts are computed over all copied nodes in Initialize.
		/// </summary>
		public int LinkableItems { get; private set; }
		public int ItemsRestrictedToReportSheets { get; private set; }
		public int ItemsRestrictedToAnalysis { get; private set; }

		/// <summary>
		/// Builds a payload that carries only an item type, with no serialized stream, version or
		/// node IDs.
		/// </summary>
		public SheetItemSerializedData(SheetItemType type)
			: base(null, -1, null)
		{
			ItemType = type;
		}

		public SheetItemSerializedData(MemoryStream worklistEntryStream, int version, IList<int> nodeIds, IList<Size> clientSizes, Guid entryID, SheetType sheetType, bool altMode, int linkableItems, int itemsForReportSheetsOnly, int itemsForAnalysisOnly)
			: base(worklistEntryStream, version, entryID)
		{
			NodeIds = nodeIds;
			ClientSizes = clientSizes;
			SourceSheetType = sheetType;
			AddAsOverlayLayers = altMode;
			LinkableItems = linkableItems;
			ItemsRestrictedToReportSheets = itemsForReportSheetsOnly;
			ItemsRestrictedToAnalysis = itemsForAnalysisOnly;
		}

		/// <summary>
		/// The serializer writes into byteStrm, and that same stream is stored in the payload.
		/// nodeToInstance is optional: without it, no client sizes or CSV data are produced.
		/// addExternalData controls only the formats that other applications can read.
		/// </summary>
		internal static DataObject Initialize (AnalysisModel model, WorklistEntry entry, Sheet sheet, IList<SheetItemNode> nodes, Func<SheetItemNode, NodeTuple> nodeToInstance, bool altMode, bool addExternalData, double metafileWidth) {
			var byteStrm = new MemoryStream ();
			var generator = Serializer.Create (model, SerializerMode.Current, byteStrm);
			var dataObj = new DataObject ();
			if (addExternalData) {
				// A single node gets text or an image, while several nodes become one metafile of
				// the given width.
				if (nodes.Count == 1)
					AddSingleItemData (nodes[0], dataObj);
				else AddMetafile (nodes, dataObj, metafileWidth);
			}

			IList<Size> clientSizes = null;
			if (nodeToInstance != null) {
				// Live instances are needed both for the rendered sizes and for the statistics
				// export.
				var instances = nodes.ConvertAll (a => nodeToInstance (a));

				clientSizes = instances.ConvertAll (b => GetClientSize (b));

				if (addExternalData)
					SetStatsData (instances, dataObj);
			}

			var ids = nodes.ConvertAll (a => a.ID);
			var linkableItems = nodes.Count (a => LinkedSheetItemConstraint.IsItemTypeLinkable (a.Item));
			// Report-only items are counted here and again in the next count, because
			// IsItemRestrictedToAnalysis includes them.
			var resctrictedToReportAluItems = nodes.Count (node => IsItemRestrictedToReportSheet(node.Item));
			var resctrictedToAnalysisItems = nodes.Count (node => IsItemRestrictedToAnalysis(node.Item));
			// The serializer's version is stored with the stream so the bytes can be read in the
			// matching format.
			generator.Dump (nodes.ConvertAll (a => a.Item));
			// Any sheet that is not a ReportSheet is recorded as SheetType.Sheet.
			var sheetType = (sheet is ReportSheet) ? SheetType.Report : SheetType.Sheet;

			// The payload is stored under the type's full name as its data format key.
			dataObj.SetData (typeof (SheetItemSerializedData).FullName, new SheetItemSerializedData (byteStrm, generator.Version, ids, clientSizes, entry.UniqueId, sheetType, altMode, linkableItems, resctrictedToReportAluItems, resctrictedToAnalysisItems));

			return dataObj;
		}

		/// <summary>
		/// Report-only items count as restricted as well. A scatter plot is restricted only while
		/// ShowContours is on, so one without contours returns false. Each listed type is
		/// restricted whatever its settings.
		/// </summary>
		public static bool IsItemRestrictedToAnalysis (SheetItem item) {
			if (IsItemRestrictedToReportSheet(item)) {
				return true;
			}
			var scatterPlotItem = item as ScatterPlotSheetItem;
			if (scatterPlotItem != null) {
				return scatterPlotItem.ShowContours;
			}
			return item is CorrelationSheetItem || item is OverlaySheetItem
				|| item is TreePlotSheetItem || item is RadarPlotSheetItem
				|| item is InformationSheetItem || item is StatisticsSheetItem
				|| item is ImageSheetItem || item is TextSheetItem;
		}

		public static bool IsItemRestrictedToReportSheet (SheetItem item) {
			return item is DateTimeSheetItem || item is PageNumberSheetItem;
		}

		/// <summary>
		/// On plot sheets, or when the view is not a PlotSheetItemView, the whole render size of
		/// the view is used. Otherwise the plot layer's actual size is used instead of the view's.
		/// Both are converted from units to inches.
		/// </summary>
		static Size GetClientSize (NodeTuple tuple) {
			if (tuple.Presenter.Node.Sheet is PlotSheet || !(tuple.Presenter.View is PlotSheetItemView)) {
				var intSize = tuple.Presenter.View.RenderSize;
				return new Size (UnitConverter.UnitsToInches (intSize.Width), UnitConverter.UnitsToInches (tuple.Presenter.View.RenderSize.Height));
			}
			var view = (PlotSheetItemView) tuple.Presenter.View;
			return new Size (UnitConverter.UnitsToInches (view.PlotDisplay.PlotSurface.PlotLayer.ActualWidth), UnitConverter.UnitsToInches (view.PlotDisplay.PlotSurface.PlotLayer.ActualHeight));
		}

		/// <summary>
		/// Text and date items export their text, and a page-number item exports its formatted
		/// text. Any other item is exported as an image.
		/// </summary>
		static void AddSingleItemData (SheetItemNode node, DataObject obj) {
			var textInstance = node.Item as TextSheetItem;
			if (textInstance != null) {
				obj.SetText (textInstance.Text);
				return;
			}
			var dateInstance = node.Item as DateTimeSheetItem;
			if (dateInstance != null) {
				obj.SetText (DateTimeFormatUtilities.GenerateText (dateInstance));

				return;
			}
			var pageInstance = node.Item as PageNumberSheetItem;
			if (pageInstance != null) {
				// The total page count is one for an empty sheet, or the highest item page plus
				// one: items on pages 0 and 2 give 3.
				var maxPageIndex = node.Sheet.FirstNode == null ? 1 : node.Sheet.Max (a => a.Item.Page) + 1;
				obj.SetText (PageNumberFormatUtilities.GenerateText (pageInstance.PageNumberFormat, pageInstance.Page, maxPageIndex));

				return;
			}

			SheetItemImageUtilities.MakeImage (node, obj);
		}

		[EnvironmentPermission (SecurityAction.Demand, Unrestricted = true)]
		static void AddMetafile (IList<SheetItemNode> nodes, DataObject dataObj, double metafileWidth) {
			// A failure to build the metafile is logged and swallowed, so the copy continues
			// without that format.
			try {
				MouseUtilities.BeginLongOperation ();
				dataObj.SetData (DataFormats.EnhancedMetafile, SheetItemImageUtilities.GetMetafile (nodes, metafileWidth));
			} catch (Exception e) {
				KaluzaExceptionLogger.AppendExceptionToLogFile (e);
			}
		}

		/// <summary>
		/// Collects three sections (statistics, information and comparison) from each presenter and
		/// writes them in that order into one stream. The flag passed to each Write tells whether
		/// an earlier section was already written. The stream is attached only if something was
		/// written.
		/// </summary>
		static void SetStatsData (IList<NodeTuple> instances, DataObject dataObj) {
			bool exportAsFixedColumns = !Settings.Default.User_Options_UseFixedColumnExport;
			var accumulator = new StatisticsAccumulator ();
			var infoAccumulator = new StatisticsAccumulator ();
			var compareAccumulator = new StatisticsAccumulator ();
			foreach (var tup in instances) {
				accumulator.AccumulateToManyLines (tup.Presenter.ExportStatistics());
				// A blank line is added after a presenter's comparison block only when that
				// presenter contributed lines.
				if (compareAccumulator.AccumulateToManyLines (tup.Presenter.ExportComparison())) {
					compareAccumulator.AccumulateBlankLine();
				}
				// InformationEx presenters add many lines; every other presenter adds its
				// information as a single line, which EndSingleLineAccumulation then closes.
				if (tup.Presenter is InformationExPlotSheetItemPresenter) {
					infoAccumulator.AccumulateToManyLines (tup.Presenter.ExportInformation());
				} else {
					infoAccumulator.AccumulateToSingleLine (tup.Presenter.ExportInformation());
				}
			}
			infoAccumulator.EndSingleLineAccumulation();

			var stream = new MemoryStream ();
			var containsStats = accumulator.ContainsAccumulatedData (exportAsFixedColumns);
			var containsInfo = infoAccumulator.ContainsAccumulatedData (exportAsFixedColumns);
			var containsComparison = compareAccumulator.ContainsAccumulatedData (exportAsFixedColumns);
			if (containsStats) {
				accumulator.Write (stream, false, exportAsFixedColumns);
			}
			if (containsInfo) {
				infoAccumulator.Write (stream, containsStats, exportAsFixedColumns);
			}
			if (containsComparison) {
				compareAccumulator.Write (stream, containsStats || containsInfo, exportAsFixedColumns);
			}

			if (stream.Length > 0) {
				// The same stream is registered under both spellings of the format name.
				dataObj.SetData ("CSV", stream);
				dataObj.SetData ("Csv", stream);
			}

			// Only the accumulators are disposed; the stream stays with the data object.
			accumulator.Dispose ();
			infoAccumulator.Dispose ();
			compareAccumulator.Dispose ();
		}

		public SheetItemSerializedDataSource GetExternalDataType (WorklistEntry currentEntry) {
			int dataSetIndex;
			return GetExternalDataType (currentEntry, out dataSetIndex);
		}
			
		/// <summary>
		/// Returns New when there are no node IDs, ThisEntry when the source entry is the current
		/// one, and ChildEntry with the index of the first child whose id matches. Anything else is
		/// DifferentEntry. dataSetIndex stays 0 except for ChildEntry.
		/// </summary>
		public SheetItemSerializedDataSource GetExternalDataType (WorklistEntry currentEntry, out int dataSetIndex) {
			dataSetIndex = 0;
			if (NodeIds == null) {
				return SheetItemSerializedDataSource.New;
			}
			if (currentEntry.UniqueId == WorklistEntryID) {
				return SheetItemSerializedDataSource.ThisEntry;
			}
			for (int i = 0; i < currentEntry.Children.Count; i++) {
				if (currentEntry.Children [i].UniqueId == WorklistEntryID) {
					dataSetIndex = i;
					return SheetItemSerializedDataSource.ChildEntry;
				}
			}
			return SheetItemSerializedDataSource.DifferentEntry;
		}		
	}
}
