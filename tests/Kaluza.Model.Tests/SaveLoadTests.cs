/*
 * Round-trips analyses through the model's repository and through the Serializer, then checks what
 * comes back. The file tests store worklist entries in a per-test temporary folder with
 * Repository.Store, then read them with Retrieve or with a load session. The in-memory tests dump
 * the analysis to a MemoryStream in undo mode, sometimes edit the written text with a regular
 * expression, and load it into a fresh Analysis of the same model. Every load goes into a new
 * AnalysisModel or a new Analysis, so nothing read back is the object that was written. The
 * constructor and Dispose create and delete the folder around each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using Xunit;

namespace Kaluza.Model.Tests
{
    /// <summary>
    /// Analyses written by the Dump writer into their archive and read back by the newest reader.
    /// </summary>
    public class SaveLoadTests : IDisposable
    {
        /// <summary>
        /// A random folder name for each instance. xUnit builds a new instance of the class for
        /// every test, so no two tests share files.
        /// </summary>
        private readonly string _Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public SaveLoadTests()
        {
            // The stores write straight into this folder. The missing-folder check further down
            // shows that a store into an absent folder fails rather than creating it.
            Directory.CreateDirectory(_Folder);
        }

        public void Dispose()
        {
            // The delete is recursive, so every archive written inside the folder goes with it.
            Directory.Delete(_Folder, true);
        }

        [Fact]
        public void AnAnalysisSavedToItsFileLoadsBackWithItsSheetsPlotsGatesAndColours()
        {
            // Builds one entry with a named plot sheet, a scatter plot on it and a coloured
            // rectangular gate shown on that plot. It stores the entry as XML and reads it back in
            // a second model.
            string path = Path.Combine(_Folder, "Panel.analysis");
            using (var model = new AnalysisModel())
            {
                WorklistEntry entry = model.Worklist.AddNew();
                Protocol protocol = entry.Protocol;
                DataSetRef dataSet = protocol.DataSetRefs.Default;
                var plot = (ScatterPlotSheetItem)protocol.Sheets.AddNewPlotSheet("Lymphocytes").Append(new ScatterPlotSheetItem()).Item;
                // The gate is bound to the protocol's default data set. The load side finds it
                // again by that same data set and the name "CD4".
                RectangularGate gate = protocol.Gates.AddRectangularGate(dataSet, "CD4");
                gate.Color = new ColorPattern(200, 30, 40);
                gate.GateStatistics = GateStatistics.Count | GateStatistics.Percent;
                // This link from plot to gate is what the load must restore as a reference to the
                // protocol's own gate.
                plot.VisibleGates.Add(gate);

                // The model is disposed right after the store, so only the file carries the data
                // into the second model.
                model.Repository.Store(new[] { entry }, path, StorageMode.XML);
            }
            using (var model = new AnalysisModel())
            using (Analysis analysis = model.Repository.Retrieve(path))
            {
                // Single() throws if the load produced more or fewer than one entry, sheet or
                // sheet item, so the counts are checked as well.
                Protocol protocol = analysis.Worklist.Single().Protocol;
                Sheet sheet = protocol.Sheets.Single();
                var plot = (ScatterPlotSheetItem)sheet.Single().Item;
                Gate gate = protocol.Gates.Find(protocol.DataSetRefs.Default, "CD4");

                Assert.Equal("Lymphocytes", sheet.Name);
                Assert.IsType<RectangularGate>(gate);
                Assert.Equal(new ColorPattern(200, 30, 40), gate.Color);
                Assert.Equal(GateStatistics.Count | GateStatistics.PercentGated, gate.GateStatistics);
                // Assert.Same shows that the plot's visible gate is resolved to the gate the
                // protocol's gate list holds, not read back as a detached copy.
                Assert.Same(gate, plot.VisibleGates.Single());
            }
        }

        /// <summary>
        /// The QC list's container, built under the QC report's name, saved as the analysis file saves
        /// a composite.
        /// </summary>
        [Fact]
        public void AnAnalysisHoldingAQCReportContainerSavesAndLoadsBack()
        {
            // The entry is marked as a QC report container with two children and stored in the
            // Analysis storage mode rather than as XML.
            string path = Path.Combine(_Folder, "QC.analysis");
            using (var model = new AnalysisModel())
            {
                WorklistEntry entry = model.Worklist.AddNew();
                entry.ContainerType = ContainerType.QCReport;
                entry.Children.AddNew();
                entry.Children.AddNew();
                model.Repository.Store(new[] { entry }, path, StorageMode.Analysis);
            }
            using (var model = new AnalysisModel())
            using (Analysis analysis = model.Repository.Retrieve(path))
            {
                Assert.Equal(ContainerType.QCReport, analysis.Worklist[0].ContainerType);
                Assert.Equal(2, analysis.Worklist[0].Children.Count);
            }
        }

        [Fact]
        public void AnAnalysisSavedTwiceToOneFileOpensWithTheSecondSave()
        {
            // The same entry is stored twice to one path, the second time with a sheet added. The
            // retrieved analysis must hold only that sheet, so the second store replaces what the
            // first wrote.
            string path = Path.Combine(_Folder, "Twice.analysis");
            using (var model = new AnalysisModel())
            {
                WorklistEntry entry = model.Worklist.AddNew();
                model.Repository.Store(new[] { entry }, path, StorageMode.XML);
                entry.Protocol.Sheets.AddNewPlotSheet("Second");
                model.Repository.Store(new[] { entry }, path, StorageMode.XML);
            }
            using (var model = new AnalysisModel())
            using (Analysis analysis = model.Repository.Retrieve(path))
                Assert.Equal("Second", analysis.Worklist.Single().Protocol.Sheets.Single().Name);
        }

        /// <summary>
        /// The QC list sorted as a drop sorts it, and a dot plot zoomed in once, opened as a file
        /// opens: loaded in a session of its own, its entry copied into the worklist, the session
        /// closed.
        /// </summary>
        [Fact]
        public void TheQCSortOfADropAndADotPlotsZoomMarkerAreSavedAndOpenedIntoTheWorklistWithTheirOwnPlot()
        {
            string path = Path.Combine(_Folder, "Zoomed.analysis");
            using (var model = new AnalysisModel())
            {
                WorklistEntry entry = model.Worklist.AddNew();
                // The worklist sort is set to RuntimeSorted before saving. The load session is
                // expected to report TimeAscending for it.
                model.Worklist.WorkListSort = SortStatus.RuntimeSorted;
                Sheet sheet = entry.Protocol.Sheets.AddNewPlotSheet("Zoomed");
                var plot = (ScatterPlotSheetItem)sheet.Append(new ScatterPlotSheetItem()).Item;
                var histogram = (HistogramPlotSheetItem)sheet.Append(new HistogramPlotSheetItem()).Item;
                // Each plot's axis gets its measurement before the marker is created on it, so the
                // loaded markers can be checked against FS and FL1.
                plot.XAxis.Measurement = entry.Protocol.AddMeasurement("FS");
                histogram.Axis.Measurement = entry.Protocol.AddMeasurement("FL1");
                // The rectangle marker takes both axes of the scatter plot. The linear marker
                // below takes only the histogram's single axis.
                var marker = (RectangleZoomInMarker)plot.ZoomMarkers.Create(ZoomInMarkerType.Rectangle);
                marker.SetXAxisInformation(plot.XAxis);
                marker.SetYAxisInformation(plot.YAxis);
                marker.WorldX1 = 200;
                marker.WorldY1 = 300;
                var linearMarker = (LinearZoomInMarker)histogram.ZoomMarkers.Create(ZoomInMarkerType.Linear);
                linearMarker.SetXAxisInformation(histogram.Axis);
                linearMarker.WorldX1 = 400;
                model.Repository.Store(new[] { entry }, path, StorageMode.XML);
            }
            using (var model = new AnalysisModel())
            {
                // PrepareLoad only reads the file when Execute runs. The loaded entry is copied
                // into this model's worklist before the session is disposed, and every check after
                // the block reads that copy.
                using (RepositorySession session = model.Repository.PrepareLoad(new[] { path }))
                {
                    session.Execute();
                    Assert.Equal(SortStatus.TimeAscending, session.Analysis.Worklist.WorkListSort);
                    model.Worklist.InsertCopy(0, session.Analysis.Worklist.Single());
                }
                // Sheet items come back in the order they were appended: the scatter plot first,
                // then the histogram.
                SheetItem[] items = model.Worklist.Single().Protocol.Sheets.Single().Select(node => node.Item).ToArray();
                var plot = (ScatterPlotSheetItem)items[0];
                var marker = (RectangleZoomInMarker)plot.ZoomMarkers.Single();
                ZoomInMarker linear = items[1].ZoomMarkers.Single();
                // The copied marker must point at the copy's own marker collection and axes, not
                // at objects left in the closed session.
                Assert.Same(plot.ZoomMarkers, marker.Owner);
                Assert.Same(plot.XAxis, marker.CurrentAxis);
                Assert.Same(plot.YAxis, marker.CurrentYAxis);
                Assert.Equal("FS", marker.Measurement.Name);
                Assert.Equal(200, marker.WorldX1);
                Assert.Equal(300, marker.WorldY1);
                Assert.Equal("FL1", linear.Measurement.Name);
                Assert.Equal(400, linear.WorldX1);

                // An entry copied in the worklist gets markers of its own, bounds included.
                marker.X0 = 100;
                // InsertCopy returns the inserted entry, and its marker is reached through the
                // single sheet, first item and single marker. X0 was set to 100 before the copy,
                // so the copy reads 100. Setting the copy to 333 then leaves the original at 100.
                var copy = (RectangleZoomInMarker)model.Worklist.InsertCopy(1, model.Worklist[0]).Protocol.Sheets.Single().First().Item.ZoomMarkers.Single();
                Assert.Equal(100, copy.X0);
                copy.X0 = 333;
                Assert.Equal(100, marker.X0);
            }
        }

        [Fact]
        public void ANonArchiveFileAtTheTargetIsReplacedAndAMissingFolderIsReported()
        {
            // A plain text file already sits at the target path. The archive store overwrites it,
            // and the retrieve then finds the one stored entry.
            string path = Path.Combine(_Folder, "notes.analysis");
            File.WriteAllText(path, "not an archive");
            using (var model = new AnalysisModel())
                model.Repository.Store(new[] { model.Worklist.AddNew() }, path, StorageMode.Analysis);
            using (var model = new AnalysisModel())
            using (Analysis analysis = model.Repository.Retrieve(path))
                Assert.Single(analysis.Worklist);

            // The parent folder does not exist. The store throws a KaluzaException whose messages
            // include UnexpectedZipErrorCode2, and the last check shows the folder was not
            // created.
            string missing = Path.Combine(_Folder, "missing", "a.analysis");
            using (var model = new AnalysisModel())
            {
                var e = Assert.Throws<KaluzaException>(() => model.Repository.Store(new[] { model.Worklist.AddNew() }, missing, StorageMode.Analysis));
                Assert.Contains(ModelMessages.UnexpectedZipErrorCode2, e.Messages.Select(m => m.ErrorCode));
            }
            Assert.False(Directory.Exists(Path.GetDirectoryName(missing)));
        }

        /// <summary>
        /// The analysis written and read back as the undo snapshot does, whole, with the values
        /// the views set under their own names.
        /// </summary>
        private static Analysis SaveAndLoad(AnalysisModel model)
        {
            // One stream is written and then read, so its position must go back to zero, or the
            // load would start at the end of the data.
            var stream = new MemoryStream();
            Serializer.Create(model, SerializerMode.Undo, stream).Dump(model.Analysis);
            stream.Position = 0;
            // The load goes into a new Analysis of the same model, so the checks read loaded
            // objects, not the dumped ones. The caller disposes the result.
            var analysis = new Analysis(model);
            Serializer.Create(model, SerializerMode.Undo, stream).Load(analysis);
            return analysis;
        }

        [Fact]
        public void TheSettingsTheViewsNameAreSavedAndLoadedBackAsTheOnesTheyMean()
        {
            using (var model = new AnalysisModel())
            {
                model.Analysis.CompensationMode = CompensationMode.Compensated;
                // One sheet holds seven items, each set to a mode value of its own type. After the
                // load they are checked by index in this append order.
                Sheet sheet = model.Worklist.AddNew().Protocol.Sheets.AddNewPlotSheet("Panel");
                var dot = new ScatterPlotSheetItem { ColorMode = ColorMode.Event, EventDisplayMode = EventDisplayMode.AllEvents };
                dot.DisplayEventInfo = new DisplayEventInfo { Type = DisplayEventType.DisplayFirstNEvents, Count = 500 };
                sheet.Append(dot);
                sheet.Append(new ScatterPlotSheetItem { ColorMode = ColorMode.Density, EventDisplayMode = EventDisplayMode.AllEvents });
                sheet.Append(new ScatterPlotSheetItem { ColorMode = ColorMode.Density, ShowContours = true, EventDisplayMode = EventDisplayMode.BackgroundDots });
                sheet.Append(new StatisticsSheetItem { GateOrder = GateOrder.Named });
                sheet.Append(new CellCyclePlotSheetItem { ConstraintType = ConstraintsType.Range });
                sheet.Append(new ImageSheetItem { FitStyle = FitStyle.Maintain });
                sheet.Append(new CorrelationSheetItem { ChartType = ChartType.BarChart });
                // A second entry becomes a matrix container with one single-control child. The
                // first entry stays at ContainerType.None, which is also checked.
                WorklistEntry compensation = model.Worklist.AddNew();
                compensation.ContainerType = ContainerType.Matrix;
                compensation.Children.AddNew().ComponentType = ComponentType.SingleControl;
                model.Worklist.WorkListSort = SortStatus.DataSetAscending;

                using (Analysis analysis = SaveAndLoad(model))
                {
                    SheetItem[] items = analysis.Worklist[0].Protocol.Sheets.Single().Select(n => n.Item).ToArray();
                    Assert.Equal(CompensationMode.Compensated, analysis.CompensationMode);
                    Assert.Equal(EventDisplayMode.AllEvents, ((ScatterPlotSheetItem)items[0]).EventDisplayMode);
                    Assert.Equal(DisplayEventType.DisplayFirstNEvents, ((ScatterPlotSheetItem)items[0]).DisplayEventInfo.Type);
                    Assert.Equal(500, ((ScatterPlotSheetItem)items[0]).DisplayEventInfo.Count);
                    Assert.Equal(EventDisplayMode.AllEvents, ((ScatterPlotSheetItem)items[1]).EventDisplayMode);
                    Assert.Equal(ColorMode.Density, ((ScatterPlotSheetItem)items[1]).ColorMode);
                    Assert.Equal(EventDisplayMode.BackgroundDots, ((ScatterPlotSheetItem)items[2]).EventDisplayMode);
                    Assert.Equal(GateOrder.Named, ((StatisticsSheetItem)items[3]).GateOrder);
                    Assert.Equal(ConstraintsType.Range, ((CellCyclePlotSheetItem)items[4]).ConstraintType);
                    Assert.Equal(FitStyle.Maintain, ((ImageSheetItem)items[5]).FitStyle);
                    Assert.Equal(ChartType.BarChart, ((CorrelationSheetItem)items[6]).ChartType);
                    Assert.Equal(ContainerType.None, analysis.Worklist[0].ContainerType);
                    Assert.Equal(ContainerType.Matrix, analysis.Worklist[1].ContainerType);
                    Assert.Equal(ComponentType.SingleControl, analysis.Worklist[1].Children.Single().ComponentType);
                    Assert.Equal(SortStatus.DataSetAscending, analysis.Worklist.WorkListSort);
                }
            }
        }

        [Fact]
        public void TheCompensationProtocolsLymphsGateIsSavedWithTheCountAndPercentGatedItsPlotShows()
        {
            using (var model = new AnalysisModel())
            {
                Protocol protocol = model.Worklist.AddNew().Protocol;
                // The gate is given ArithmeticMeans and CvOfForwardScatter. After the undo round
                // trip, the test expects Count and PercentGated on that same gate.
                protocol.Gates.AddEllipticalGate(protocol.DataSetRefs.Default, "Lymphs").GateStatistics = GateStatistics.ArithmeticMeans | GateStatistics.CvOfForwardScatter;
                using (Analysis analysis = SaveAndLoad(model))
                {
                    protocol = analysis.Worklist[0].Protocol;
                    Assert.Equal(GateStatistics.Count | GateStatistics.PercentGated, protocol.Gates.Find(protocol.DataSetRefs.Default, "Lymphs").GateStatistics);
                }
            }
        }

        /// <summary>
        /// A histogram's zoom markers as a file may list them, with one id twice.
        /// </summary>
        [Fact]
        public void AZoomMarkerListHoldingAnIdTwiceLoadsWithTheFirstMarkerOfThatId()
        {
            using (var model = new AnalysisModel())
            {
                Protocol protocol = model.Worklist.AddNew().Protocol;
                var histogram = (HistogramPlotSheetItem)protocol.Sheets.AddNewPlotSheet("Zoomed").Append(new HistogramPlotSheetItem()).Item;
                histogram.Axis.Measurement = protocol.AddMeasurement("FL1");
                // Two linear markers go on one histogram, with WorldX1 of 400 and 500. The first
                // is the one the load must keep.
                foreach (double x1 in new[] { 400.0, 500.0 })
                {
                    var marker = (LinearZoomInMarker)histogram.ZoomMarkers.Create(ZoomInMarkerType.Linear);
                    marker.SetXAxisInformation(histogram.Axis);
                    marker.WorldX1 = x1;
                }
                var stream = new MemoryStream();
                // The dump is taken in undo mode and then edited as text before loading.
                Serializer.Create(model, SerializerMode.Undo, stream).Dump(model.Analysis);
                string dumped = Encoding.UTF8.GetString(stream.ToArray());
                // Rewrites I="1" on ZML elements to I="0", so two markers in the text carry one
                // id. The NotEqual check fails if the pattern matched nothing, which proves the
                // edit happened.
                string text = Regex.Replace(dumped, "(<ZML [^>]* I=\")1\"", "${1}0\"");
                Assert.NotEqual(dumped, text);
                using (var analysis = new Analysis(model))
                {
                    // The load runs on a worker task and gets 30 seconds, so a load that never
                    // ends fails the test instead of hanging it.
                    var load = Task.Run(() => Serializer.Create(model, SerializerMode.Undo, new MemoryStream(Encoding.UTF8.GetBytes(text))).Load(analysis));
                    Assert.True(load.Wait(TimeSpan.FromSeconds(30)), "the load does not end");
                    // Single() requires exactly one marker after the load, and a WorldX1 of 400
                    // shows it is the first one listed.
                    ZoomInMarker loaded = analysis.Worklist[0].Protocol.Sheets.Single().Single().Item.ZoomMarkers.Single();
                    Assert.Equal(400, loaded.WorldX1);
                }
            }
        }

        /// <summary>
        /// A text and a date-time item read from a file that leaves out their signer elements.
        /// </summary>
        [Fact]
        public void TextAndDateTimeItemsReadWithoutTheirSignerCanBeHashed()
        {
            using (var model = new AnalysisModel())
            {
                // A report sheet with a text item and a date-time item is dumped. Every empty SB
                // or SP element, with or without a space before the slash, is then removed from
                // the text before loading.
                Sheet sheet = model.Worklist.AddNew().Protocol.Sheets.AddNewReportSheet("Report");
                sheet.Append(new TextSheetItem());
                sheet.Append(new DateTimeSheetItem());
                var stream = new MemoryStream();
                Serializer.Create(model, SerializerMode.Undo, stream).Dump(model.Analysis);
                string text = Regex.Replace(Encoding.UTF8.GetString(stream.ToArray()), "<S[BP] ?/>", "");
                using (var analysis = new Analysis(model))
                {
                    Serializer.Create(model, SerializerMode.Undo, new MemoryStream(Encoding.UTF8.GetBytes(text))).Load(analysis);
                    SheetItem[] items = analysis.Worklist[0].Protocol.Sheets.Single().Select(n => n.Item).ToArray();
                    Assert.Null(((TextSheetItem)items[0]).SignatureBy);
                    Assert.Null(((DateTimeSheetItem)items[1]).SignatureBy);
                    // The set keeps both items only if they can be hashed with no signer and are
                    // not equal to each other.
                    Assert.Equal(2, new HashSet<SheetItem>(items).Count);
                }
            }
        }

        [Fact]
        public void TheWriterRefusesAValueNoNameStandsFor()
        {
            using (var model = new AnalysisModel())
            {
                // 99 is cast to GateOrder. The writer is expected to throw NotSupportedException
                // rather than write that value.
                model.Worklist.AddNew().Protocol.Sheets.AddNewPlotSheet("Panel").Append(new StatisticsSheetItem { GateOrder = (GateOrder)99 });
                Assert.Throws<NotSupportedException>(() => Serializer.Create(model, SerializerMode.Undo, new MemoryStream()).Dump(model.Analysis));
            }
        }
    }
}
