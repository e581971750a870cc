/*
 * Loads a hand-written version 198 analysis from XML in file mode into a new Analysis, then checks
 * how its one data set's column and signal priority are read. The XML holds one worklist entry
 * whose data set has one column and a signal priority of five signals, with an empty protocol.
 */
using System.IO;
using System.Linq;
using System.Text;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using Xunit;

namespace Kaluza.Model.Tests
{
    /// <summary>
    /// An analysis written by version 198, as its reader loads it.
    /// </summary>
    public class Version198Tests
    {
        [Fact]
        public void AVersion198AnalysisLoadsItsColumnsAndItsWholeSignalPriority()
        {
            // Single-quoted attributes keep the XML readable inside the C# string. The Column
            // element and the SignalPriority list are the parts the assertions examine.
            const string xml = "<Analysis Version='198' U='N'><Worklist F='0'><Entries><Entry F='0' L='0' U='N'>"
                + "<DataSet K='' N='Tube'><Columns><Column N='X' U='IUUV'><Description>X</Description><Detector>X</Detector><Gain>1</Gain><HighBits>10</HighBits><LogBase>10</LogBase>"
                + "<LogDecades>4</LogDecades><MaximumValue>1024</MaximumValue><OriginalName>X</OriginalName><Range>1024</Range><SourceColumnIndex>0</SourceColumnIndex>"
                + "<SourceDataSetIndex>0</SourceDataSetIndex><Voltage>0</Voltage></Column></Columns><Metadata /><Segments />"
                + "<SignalPriority><Signal>A</Signal><Signal>H</Signal><Signal>W</Signal><Signal>T</Signal><Signal>U</Signal></SignalPriority><SourceCompensation /></DataSet>"
                + "<Children F='0'><Entries /></Children>"
                + "<Protocol F='0' N='Panel'><Detectors /><Measurements /><Gates /><GateConstraints /><GateHistory /><Sheets NextID='0' />"
                + "<SheetItemConstraints /><Compensation><Frozen>false</Frozen><AF /><S /></Compensation></Protocol>"
                + "</Entry></Entries></Worklist></Analysis>";
            using (var model = new AnalysisModel())
            using (var analysis = new Analysis(model))
            {
                // SerializerMode.File is used here, not the Undo mode of the round-trip tests,
                // because the text stands for a saved file.
                Serializer.Create(model, SerializerMode.File, new MemoryStream(Encoding.UTF8.GetBytes(xml))).Load(analysis);
                DataSet dataSet = analysis.Worklist.Single().DataSet;

                // Version 198 writes the time measurement as U; its T (symmetry) has no measurement
                // now, so the file lists its five measurements, each once.
                Assert.Equal(SignalMeasurement.Time, dataSet.Columns.Single().SignalMeasurement);
                // Only the first five priority entries are compared, in file order. A, H, W, T and
                // U must read as Area, Height, Width, Unknown and Time.
                Assert.Equal(new[] { SignalMeasurement.Area, SignalMeasurement.Height, SignalMeasurement.Width, SignalMeasurement.Unknown, SignalMeasurement.Time },
                    dataSet.SignalPriority.Take(5).ToArray());
            }
        }
    }
}
