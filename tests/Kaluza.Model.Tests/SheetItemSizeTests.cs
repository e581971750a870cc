using SELRODEX.Kaluza.Model;
using Xunit;

namespace Kaluza.Model.Tests
{
    /// <summary>
    /// Sheet item sizes are in inches, as a report page is: what a new report sheet holds.
    /// </summary>
    public class SheetItemSizeTests
    {
        [Fact]
        public void APageNumberTakesAOneLineSizeAndANewPlotFitsOnAReportPage()
        {
            using (var model = new AnalysisModel())
            {
                ReportSheet report = model.Worklist.AddNew().Protocol.Sheets.AddNewReportSheet("Report");

                // "Page 999 of 999" on one line of the default 9 pt font, as its estimate gives it.
                var pageNumber = new PageNumberSheetItem { Size = new SizeM(1.6, 0.21) };
                report.AppendMaster(pageNumber);
                SizeM plot = report.Append(new ScatterPlotSheetItem()).Item.Size;

                Assert.Equal(new SizeM(1.6, 0.21), pageNumber.Size);
                Assert.InRange(plot.Width, 1, report.PageSize.Width - report.LeftMargin - report.RightMargin);
                Assert.InRange(plot.Height, 1, report.PageSize.Height - report.TopMargin - report.BottomMargin);
            }
        }
    }
}
