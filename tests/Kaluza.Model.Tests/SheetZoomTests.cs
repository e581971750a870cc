using SELRODEX.Kaluza.Model;
using Xunit;

namespace Kaluza.Model.Tests
{
    /// <summary>
    /// The zoom a sheet keeps, within the 50 to 500 percent the sheet's zoom control offers.
    /// </summary>
    public class SheetZoomTests
    {
        [Fact]
        public void ASheetKeepsTheZoomsTheZoomControlAllowsAndRefusesOneBelowItsSmallest()
        {
            using (var model = new AnalysisModel())
            {
                Sheet sheet = model.Worklist.AddNew().Protocol.Sheets.AddNewPlotSheet("Sheet");

                sheet.Zoom = 500;
                Assert.Equal(500, sheet.Zoom);
                sheet.Zoom = 50;
                Assert.Equal(50, sheet.Zoom);
                Assert.Throws<System.ArgumentOutOfRangeException>(() => sheet.Zoom = 49);
            }
        }

        /// <summary>
        /// A plot's zoom markers, looked up by the "ID = n" name a zoom marker selection keeps.
        /// </summary>
        [Fact]
        public void AZoomMarkerIsFoundByItsNameAfterAnEarlierMarkerIsRemoved()
        {
            using (var model = new AnalysisModel())
            {
                Sheet sheet = model.Worklist.AddNew().Protocol.Sheets.AddNewPlotSheet("Sheet");
                ZoomInMarkerCollection markers = sheet.Append(new HistogramPlotSheetItem()).Item.ZoomMarkers;
                var first = (ZoomInMarker)markers.Create(ZoomInMarkerType.Linear);
                var second = (ZoomInMarker)markers.Create(ZoomInMarkerType.Linear);

                markers.Remove(first);

                Assert.Same(second, markers.FindByName(second.ToString()));
            }
        }

        /// <summary>
        /// Zoom markers are equal by their flags and bounds, whatever their IDs, so a hashed set
        /// holding one finds the other.
        /// </summary>
        [Fact]
        public void ZoomMarkersOfTheSameFlagsAndBoundsAreOneKeyInAHashedSet()
        {
            using (var model = new AnalysisModel())
            {
                Sheet sheet = model.Worklist.AddNew().Protocol.Sheets.AddNewPlotSheet("Sheet");
                ZoomInMarkerCollection markers = sheet.Append(new ScatterPlotSheetItem()).Item.ZoomMarkers;
                foreach (ZoomInMarkerType type in new[] { ZoomInMarkerType.Linear, ZoomInMarkerType.Rectangle })
                {
                    var set = new System.Collections.Generic.HashSet<object> { markers.Create(type) };

                    Assert.Contains(markers.Create(type), set);
                }
            }
        }
    }
}
