/*
 * Resizes the selected sheet items by overriding visitor methods: most item kinds get their type's
 * fixed default size, date-time and page-number items get a size estimated by a formatting helper,
 * and images are sized from their decoded bitmap. Execute lets the base class run first, then, on
 * a report sheet only, constrains the position of every page and master item and updates layer
 * values. On any other kind of sheet it returns after the base call and changes no positions.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// Resets the selected sheet items to default sizes through the visitor methods below, then
    /// keeps every item on its page.
    /// </summary>
    [Serializable]
    public class ResetSheetItemSizeAction : BaseSheetItemAction
    {
        public ResetSheetItemSizeAction(SheetItemSelection selection)
            :base(selection)
        {
        }

        protected override void Execute(IModel model)
        {
            // The base call runs first so the sizes are reset before any position is constrained.
            base.Execute(model);

            ReportSheet sheet = Selection.GetSheet(model) as ReportSheet;
            if (sheet == null)
            {
                // This only applies to ReportSheets
                return;
            }

            // Both page items and master items are constrained, because a resized item of either
            // kind can extend past the page.
            foreach (var node in sheet.Concat(sheet.MasterNodes))
            {
                // Every node on the sheet is constrained, not only the selected ones, so
                // unselected items are checked as well.
                sheet.ConstrainItemPosition(node.Item);
            }

            // Runs once after the loop, so layer values are computed from the final positions.
            SetSheetItemsLayerAction.UpdateLayerValues(sheet, model);
        }

        public override string Description
        {
            get { return Properties.Resources.Sheet_ResetSheetItemSizeActionDescription; }
        }

        public override void Visit(CorrelationSheetItem item)
        {
            item.Size = CorrelationSheetItem.DefaultSize;
        }

        public override void Visit(DateTimeSheetItem item)
        {
            // The size comes from the item's own formatting rather than a fixed constant, so it
            // can vary from item to item.
            item.Size = Common.DateTimeFormatUtilities.EstimateSize(item);
        }

        public override void Visit(HistogramPlotSheetItem item)
        {
            item.Size = HistogramPlotSheetItem.DefaultSize;
        }

        public override void Visit(CellCyclePlotSheetItem item)
        {
            item.Size = CellCyclePlotSheetItem.DefaultSize;
        }

        public override void Visit(ImageSheetItem item)
        {
            // An image with no stored bytes gets the default size, because there is nothing to
            // decode.
            if (item.Length > 0)
            {
                // The buffer is sized to the item's full length and filled by a single Read after
                // Rewind.
                byte[] bytes = new byte[item.Length];
                item.Rewind();
                item.Read(bytes);
                using (MemoryStream stream = new MemoryStream(bytes, false))
                {
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    // With OnLoad, the image is fully decoded during EndInit, so the bitmap stays
                    // usable after the using block disposes the stream.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.StreamSource = stream;
                    bitmap.EndInit();
                    // Each side is converted to inches and then clamped between its minimum and
                    // maximum. For example, with bounds of 1 to 8, a converted width of 0.5
                    // becomes 1 and a width of 10 becomes 8.
                    item.Size = new SizeM(Math.Min(ImageSheetItem.MaximumWidth, Math.Max(ImageSheetItem.MinimumWidth, UnitConverter.UnitsToInches(bitmap.Width))),
                                          Math.Min(ImageSheetItem.MaximumHeight, Math.Max(ImageSheetItem.MinimumHeight, UnitConverter.UnitsToInches(bitmap.Height))));
                }
            }
            else
            {
                item.Size = ImageSheetItem.DefaultSize;
            }
        }

        public override void Visit(InformationSheetItem item)
        {
            item.Size = InformationSheetItem.DefaultSize;
        }

        public override void Visit(InformationExSheetItem item)
        {
            item.Size = InformationExSheetItem.DefaultSize;
        }

        public override void Visit(CytoSettingsSheetItem item)
        {
            item.Size = CytoSettingsSheetItem.DefaultSize;
        }

        public override void Visit(OverlaySheetItem item)
        {
            item.Size = OverlaySheetItem.DefaultSize;
        }

        public override void Visit(PageNumberSheetItem item)
        {
            // Like date-time items, page-number items are sized from an estimate rather than from
            // a DefaultSize constant.
            item.Size = PageNumberFormatUtilities.EstimateSize(item);
        }

        public override void Visit(RadarPlotSheetItem item)
        {
            item.Size = RadarPlotSheetItem.DefaultSize;
        }

        public override void Visit(ScatterPlotSheetItem item)
        {
            item.Size = ScatterPlotSheetItem.DefaultSize;
        }

        public override void Visit(StatisticsSheetItem item)
        {
            item.Size = StatisticsSheetItem.DefaultSize;
        }

        public override void Visit(TextSheetItem item)
        {
            item.Size = TextSheetItem.DefaultSize;
        }


        public override void Visit(QCSheetItem item)
        {
            item.Size = QCSheetItem.DefaultSize;
        }

        public override void Visit(TreePlotSheetItem item)
        {
            item.Size = TreePlotSheetItem.DefaultSize;
        }
    }
}
