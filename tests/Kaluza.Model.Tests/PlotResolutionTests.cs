/*
 * Puts one scatter plot for each image size on a sheet, saves the analysis in undo mode, loads it
 * into a new analysis and checks that every size came back in order.
 */
using System;
using System.IO;
using System.Linq;
using SELRODEX.Kaluza.Model;
using Xunit;

namespace Kaluza.Model.Tests
{
    /// <summary>
    /// The plot resolutions that the resolution slider offers, one step per ImageSize value.
    /// </summary>
    public class PlotResolutionTests
    {
        [Fact]
        public void EveryResolutionTheSliderOffersIsSavedAndLoadedBack()
        {
            // Distinct counts enum values, not names, so aliases count as one step. Casting step
            // numbers back to ImageSize relies on the values running from 0 without gaps.
            int steps = Enum.GetValues(typeof(ImageSize)).Cast<ImageSize>().Distinct().Count();
            using (var model = new AnalysisModel())
            {
                Sheet sheet = model.Worklist.AddNew().Protocol.Sheets.AddNewPlotSheet("Panel");
                for (int step = 0; step < steps; step++)
                    sheet.Append(new ScatterPlotSheetItem { ImageSize = (ImageSize)step });

                var stream = new MemoryStream();
                Serializer.Create(model, SerializerMode.Undo, stream).Dump(model.Analysis);
                // The stream must be rewound before the second serializer reads what the first one
                // wrote.
                stream.Position = 0;
                using (var analysis = new Analysis(model))
                {
                    Serializer.Create(model, SerializerMode.Undo, stream).Load(analysis);
                    Assert.Equal(Enumerable.Range(0, steps).Select(step => (ImageSize)step),
                        analysis.Worklist[0].Protocol.Sheets.Single().Select(n => ((ScatterPlotSheetItem)n.Item).ImageSize));
                }
            }
        }
    }
}
