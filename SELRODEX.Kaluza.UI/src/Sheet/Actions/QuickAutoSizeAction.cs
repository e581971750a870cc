/*
 * Resets the size of every item on a report sheet to a size chosen by item type, acting as a sheet
 * item visitor. Execute walks a list copy of the sheet's nodes and calls Accept on each item, so
 * the matching Visit overload sets its Size. It then has the sheet constrain that item's position.
 * Layer values are refreshed once, after all items are resized. Most types get a fixed
 * DefaultSize, date/time and page number items get an estimated size, and images are measured from
 * their own stored data.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    class QuickAutoSizeAction : BaseAction, ISheetItemVisitor
    {
        public QuickAutoSizeAction(SheetSelection selection)
            : base(selection)
        {
        }

        public override string Description
        {
            get { return Properties.Resources.Sheet_QuickAutoSize; }
        }

        public new SheetSelection Selection
        {
            get
            {
                return (SheetSelection)base.Selection;
            }
        }

        protected override void Execute(IModel model)
        {
            ReportSheet sheet = Selection.GetSheet(model) as ReportSheet;
            // Only report sheets can be auto-sized; any other sheet type, or no sheet at all, ends
            // the action with an exception before any item changes.
            if (sheet == null)
            {
                throw new KaluzaException(SheetMessages.ReportOnlyError);
            }

            foreach (var item in sheet.ToList())
            {
                item.Item.Accept(this);
                // This runs right after each resize, so the position check sees the item's new
                // size.
                sheet.ConstrainItemPosition(item.Item);
            }

            SetSheetItemsLayerAction.UpdateLayerValues(sheet, model);
        }

        #region ISheetItemVisitor Members

        public void Visit(CorrelationSheetItem item)
        {
            item.Size = CorrelationSheetItem.DefaultSize;
        }

        public void Visit(DateTimeSheetItem item)
        {
            // Date/time items get a size estimated from the item itself rather than a fixed
            // default.
            item.Size = Common.DateTimeFormatUtilities.EstimateSize(item);
        }

        public void Visit(HistogramPlotSheetItem item)
        {
            item.Size = HistogramPlotSheetItem.DefaultSize;
        }

        public void Visit(CellCyclePlotSheetItem item)
        {
            item.Size = CellCyclePlotSheetItem.DefaultSize;
        }

        public void Visit(QCSheetItem item)
        {
            item.Size = QCSheetItem.DefaultSize;
        }

        public void Visit(ImageSheetItem item)
        {
            // An image with no stored bytes can't be measured, so it falls back to the image
            // default size.
            if (item.Length > 0)
            {
                byte[] bytes = new byte[item.Length];
                // Rewinding first makes the read start at the beginning of the stored data, so the
                // buffer holds all Length bytes.
                item.Rewind();
                item.Read(bytes);
                using (MemoryStream stream = new MemoryStream(bytes, false))
                {
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    // OnLoad makes the bitmap decode the whole stream during EndInit, so its Width
                    // and Height stay valid after the using block disposes the stream.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.StreamSource = stream;
                    bitmap.EndInit();
                    // Each dimension is converted with UnitsToInches and then clamped. Max raises
                    // it to the minimum, then Min caps it at the maximum. For example, a converted
                    // width below MinimumWidth becomes MinimumWidth, and one above MaximumWidth
                    // becomes MaximumWidth.
                    item.Size = new SizeM(Math.Min(ImageSheetItem.MaximumWidth, Math.Max(ImageSheetItem.MinimumWidth, UnitConverter.UnitsToInches(bitmap.Width))),
                                          Math.Min(ImageSheetItem.MaximumHeight, Math.Max(ImageSheetItem.MinimumHeight, UnitConverter.UnitsToInches(bitmap.Height))));
                }
            }
            else
            {
                item.Size = ImageSheetItem.DefaultSize;
            }
        }

        public void Visit(InformationSheetItem item)
        {
            item.Size = InformationSheetItem.DefaultSize;
        }

        public void Visit(InformationExSheetItem item)
        {
            item.Size = InformationExSheetItem.DefaultSize;
        }

        public void Visit(CytoSettingsSheetItem item)
        {
            item.Size = CytoSettingsSheetItem.DefaultSize;
        }

        public void Visit(OverlaySheetItem item)
        {
            item.Size = OverlaySheetItem.DefaultSize;
        }

        public void Visit(PageNumberSheetItem item)
        {
            item.Size = PageNumberFormatUtilities.EstimateSize(item);
        }

        public void Visit(RadarPlotSheetItem item)
        {
            item.Size = RadarPlotSheetItem.DefaultSize;
        }

        public void Visit(ScatterPlotSheetItem item)
        {
            item.Size = ScatterPlotSheetItem.DefaultSize;
        }

        public void Visit(StatisticsSheetItem item)
        {
            item.Size = StatisticsSheetItem.DefaultSize;
        }

        public void Visit(TextSheetItem item)
        {
            item.Size = TextSheetItem.DefaultSize;
        }

        public void Visit(TreePlotSheetItem item)
        {
            item.Size = TreePlotSheetItem.DefaultSize;
        }

        #endregion
    }
}
