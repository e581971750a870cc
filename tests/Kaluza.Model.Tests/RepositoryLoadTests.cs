/*
 * Loads files through the repository and checks what it makes of them: an older CXP protocol
 * written as an INI file, zip archives with an unknown header version or no header, a plain text
 * file, a cut-off archive, and analysis XML of versions 170 and 174. Each test instance gets its
 * own temporary folder, created in the constructor and deleted with its contents in Dispose. Zip
 * and Cxp write the input files into that folder. LoadError opens a file and returns the code of
 * the single message it must produce.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using SELRODEX.Kaluza.Model;
using Xunit;

namespace Kaluza.Model.Tests
{
    /// <summary>
    /// Older protocols and damaged or unknown files, as the repository opens or refuses them.
    /// </summary>
    public class RepositoryLoadTests : IDisposable
    {
        private readonly string _Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public RepositoryLoadTests()
        {
            Directory.CreateDirectory(_Folder);
        }

        public void Dispose()
        {
            Directory.Delete(_Folder, true);
        }

        /// <summary>
        /// Arguments alternate between entry name and text, so they must come in pairs, and each
        /// text is written as UTF-8. With an odd count, the index for the last text falls past the
        /// end of the array.
        /// </summary>
        private string Zip(string name, params string[] entriesAndTexts)
        {
            string path = Path.Combine(_Folder, name);
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                for (int i = 0; i < entriesAndTexts.Length; i += 2)
                {
                    using (var writer = new StreamWriter(zip.CreateEntry(entriesAndTexts[i]).Open(), Encoding.UTF8))
                        writer.Write(entriesAndTexts[i + 1]);
                }
            }
            return path;
        }

        /// <summary>
        /// Only PrepareLoad runs, not Execute. A refused file must leave the worklist empty and
        /// yield exactly one message, since Single throws on none or on several.
        /// </summary>
        private static int LoadError(string path)
        {
            using (var model = new AnalysisModel())
            using (RepositorySession session = model.Repository.PrepareLoad(new[] { path }))
            {
                Assert.Empty(session.Analysis.Worklist);
                return session.Messages.Single().ErrorCode;
            }
        }

        /// <summary>
        /// A protocol of the older CXP software: an INI file whose long sections hold
        /// '/'-delimited keywords, with a histogram of FL1 (parameter 1) showing region A.
        /// </summary>
        private string Cxp()
        {
            Func<string, string, string> section = (name, value) =>
                "[" + name + "]\r\nLine Count=1\r\nLine 1=#" + value + "#\r\nCharacter Count=" + value.Length + "\r\n";
            string path = Path.Combine(_Folder, "Panel.cxp");
            File.WriteAllText(path, "[BuildInformation]\r\nBuildCaption=CXP\r\n[File Section]\r\nNoofFiles=1\r\n[File Number : 1]\r\nCal File=Setup 1\r\n"
                + section("Setup 1", "/$CYT/Gallios/$P1N/FS/$P1R/1024/$P2N/FL1/$P2S/CD4 FITC/$P2E/4,1/$P2R/1024")
                + section("Gates", "/$G0N/Lymphs/$G0M/R1/$G0C/255")
                + section("Regions", "/$R1N/A/$R1I/2/$R1W/100,20;500,20/$R1P/150,40")
                + section("CYTOSTRING", new string('0', 2608) + "*120")
                + "[Plots Section]\r\nNoofPlots=1\r\n[Plot :1]\r\nPlot Type=130\r\nXLabelCaption=$STAIN\r\nYLabelCaption=$NAME\r\nX Parameter=1\r\nGate Number=-1\r\nShow Regions=0\r\n");
            return path;
        }

        [Fact]
        public void AnOlderCxpProtocolOpensWithItsParametersGatesAndAHistogramShowingItsRegion()
        {
            using (var model = new AnalysisModel())
            using (RepositorySession session = model.Repository.PrepareLoad(new[] { Cxp() }))
            {
                Assert.Empty(session.Messages);
                Protocol protocol = session.Analysis.Worklist.Single().Protocol;
                DataSetRef dataSet = protocol.DataSetRefs.Default;
                // Gates and regions are found by name within the default data set reference.
                // Region R1 is known by its $R1N name, A.
                var region = (LinearGate)protocol.Gates.Find(dataSet, "A");
                var histogram = (HistogramPlotSheetItem)protocol.Sheets.Single().Single().Item;

                Assert.Equal("CD4 FITC", protocol.Measurements["FL1"].Description);
                Assert.Equal("FL1", region.XMeasurement.Name);
                // The gate Lymphs, whose $G0M is R1, comes out as an expression naming the region
                // A.
                Assert.Equal("A", protocol.Gates.Find(dataSet, "Lymphs").ExpressionText);
                // X Parameter=1 in the plot and $R1I/2 in the region both lead to FL1, the second
                // parameter. So the plot counts parameters from zero and the region counts them
                // from one.
                Assert.Equal("FL1", histogram.Axis.MeasurementName);
                Assert.Equal(SELRODEX.Kaluza.Core.Scale.Logarithmic, histogram.Axis.Scale);
                Assert.Same(region, histogram.VisibleGates.Single());
            }
        }

        [Fact]
        public void AnAnalysisOfAnUnknownHeaderVersionAOneWithoutHeaderAndAnUnknownFileAreRefused()
        {
            // A header entry reporting Version 2 is refused as an unknown version. A zip without
            // the Kaluza.app entry is not recognised at all, just like the text file.
            string newer = Zip("newer.zip", "Kaluza.app", "<Kaluza><Version>2</Version><Entries /></Kaluza>", "Analysis.xml", "<Analysis />");
            string headless = Zip("headless.zip", "Analysis.xml", "<Analysis />");
            string text = Path.Combine(_Folder, "notes.txt");
            File.WriteAllText(text, "not an analysis");

            Assert.Equal(ModelMessages.AppHeaderUnknownVersionCode, LoadError(newer));
            Assert.Equal(ModelMessages.UnrecognizedFileTypeCode, LoadError(headless));
            Assert.Equal(ModelMessages.UnrecognizedFileTypeCode, LoadError(text));
        }

        [Fact]
        public void ADamagedArchiveIsReportedAsAnUnexpectedLoadError()
        {
            string damaged = Path.Combine(_Folder, "damaged.zip");
            // The bytes start with the ZIP local file header signature and then stop, so the file
            // looks like an archive but cannot be read.
            File.WriteAllBytes(damaged, Encoding.ASCII.GetBytes("PK\u0003\u0004 this archive was cut short"));

            Assert.Equal(ModelMessages.UnexpectedLoadErrorCode, LoadError(damaged));
        }

        private static string OldColumn(int version, string name, bool shown)
        {
            // Only version 174 columns carry HighBits. Both versions state IsCompensationShown,
            // which the test expects to decide each column's state.
            return "<Column Name='" + name + "'><Description>" + name + "</Description><Detector>" + name + "</Detector><Gain>1</Gain>" + (version == 174 ? "<HighBits>10</HighBits>" : "")
                + "<IsCompensationShown>" + (shown ? "true" : "false") + "</IsCompensationShown><LogBase>10</LogBase><LogDecades>4</LogDecades><MaximumValue>1024</MaximumValue>"
                + "<OriginalName>" + name + "</OriginalName><Range>1024</Range><Scale>Linear</Scale><SignalMeasurement>Area</SignalMeasurement>"
                + "<SourceColumnIndex>0</SourceColumnIndex><SourceType>Fluorescence</SourceType><Voltage>0</Voltage></Column>";
        }

        /// <summary>
        /// Versions 170 and 174 read a column's state from its IsCompensationShown, each in its own
        /// reader and under its own names.
        /// </summary>
        [Theory, InlineData(170), InlineData(174)]
        public void AnOldAnalysisShowsItsShownColumnsHidesTheOthersAndSavesAgain(int version)
        {
            string xml = "<Analysis Version='" + version + "'><CompensationMode>None</CompensationMode><Worklist><Entry>"
                + "<ComponentType>Sample</ComponentType><ControlNumber>0</ControlNumber><ContainerType>None</ContainerType>"
                + "<DataSet><Columns>" + OldColumn(version, "FL1", true) + OldColumn(version, "FL2", false) + "</Columns><Compensation><Autofluorescence /><Spillover /></Compensation>"
                + "<Metadata /><Name>Tube</Name><Segments /><SourceCompensation><Autofluorescence /><Spillover /></SourceCompensation></DataSet><Children />"
                + "<Protocol><DataSetRefs /><DefaultEventColor><Color>0</Color><Pattern>Solid</Pattern></DefaultEventColor><IsCompensationLinked>false</IsCompensationLinked>"
                + "<Name>Panel</Name><Transformations /><Gates /><GateConstraints /><GateHistory /><Sheets NextID='0' /><SheetItemConstraints /></Protocol>"
                + "</Entry></Worklist></Analysis>";
            using (var model = new AnalysisModel())
            using (var analysis = new Analysis(model))
            {
                Serializer.Create(model, SerializerMode.File, new MemoryStream(Encoding.UTF8.GetBytes(xml))).Load(analysis);
                DataColumn[] columns = analysis.Worklist.Single().DataSet.Columns.ToArray();

                // FL1, written as shown, becomes Visible and enabled; FL2, written as not shown,
                // becomes Hidden and disabled.
                Assert.Equal(new[] { DataColumnState.Visible, DataColumnState.Hidden }, columns.Select(c => c.State).ToArray());
                Assert.Equal(new[] { true, false }, columns.Select(c => c.IsEnabled).ToArray());
                // Saving in undo mode afterwards checks that the loaded analysis can be written
                // again without throwing.
                Serializer.Create(model, SerializerMode.Undo, new MemoryStream()).Dump(analysis);
            }
        }
    }
}
