using System.Linq;
using System.Windows;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using Xunit;

namespace Kaluza.Model.Tests
{
    /// <summary>
    /// Gates of a protocol drawn on a dot plot of one of its sheets.
    /// </summary>
    public class GateTests
    {
        [Fact]
        public void RemovingAGateTakesItOffThePlotAndFromTheGatesItFed()
        {
            using (var model = new AnalysisModel())
            {
                Protocol protocol = model.Worklist.AddNew().Protocol;
                DataSetRef dataSet = protocol.DataSetRefs.Default;
                var plot = (ScatterPlotSheetItem)protocol.Sheets.AddNewPlotSheet("Sheet").Append(new ScatterPlotSheetItem()).Item;
                PolygonalGate lymphocytes = protocol.Gates.AddPolygonalGate(dataSet, "Lymphocytes");
                RectangularGate cd4 = protocol.Gates.AddRectangularGate(dataSet, "CD4");
                cd4.InputGate = lymphocytes;
                plot.VisibleGates.Add(lymphocytes);
                plot.VisibleGates.Add(cd4);

                Assert.True(protocol.Gates.Remove(dataSet, "Lymphocytes"));

                Assert.Null(protocol.Gates.Find(dataSet, "Lymphocytes"));
                Assert.Equal(new Gate[] { cd4 }, plot.VisibleGates.ToArray());
                Assert.Null(cd4.InputGate);
            }
        }

        [Fact]
        public void ABooleanGatesTermsAreRowsOfOneEntryPerGate()
        {
            using (var model = new AnalysisModel())
            {
                Protocol protocol = model.Worklist.AddNew().Protocol;
                DataSetRef dataSet = protocol.DataSetRefs.Default;
                Measurement fl1 = protocol.AddMeasurement("FL1");
                LinearGate a = protocol.Gates.AddLinearGate(dataSet, "A");
                LinearGate b = protocol.Gates.AddLinearGate(dataSet, "B");
                a.Axes[0].Measurement = b.Axes[0].Measurement = fl1;
                BooleanGate aNotB = protocol.Gates.AddBooleanGate(dataSet, "C");
                aNotB.ExpressionText = "A AND NOT B";

                MinTerms terms = aNotB.Terms;

                Assert.Equal(MinTermState.Partial, terms.State);
                Assert.Equal(new Gate[] { a, b }, terms.Gates.ToArray());
                Assert.Equal(new[] { 1, 1 }, terms.Masks.ToArray());
                Assert.Equal(new[] { 1, 0 }, terms.Patterns.ToArray());
            }
        }

        [Fact]
        public void TheEngineTakesAPolygonOfTheMostPointsAGateHolds()
        {
            KaluzaComputeEngine.Open(ComputeEngineAccelerationHint.Host);
            var gate = KaluzaComputeEngine.Current.CreateAnalysis(2, 10).Protocol.CreateGate(ComputeEngineGateType.PolygonGate, false);

            gate.SetGeometry(Enumerable.Range(0, GatePointList.MaximumCount).Select(i => new Point(i, i % 2)).ToArray());
        }

        [Fact]
        public void AGateNameIsTakenOncePerDataSet()
        {
            using (var model = new AnalysisModel())
            {
                Protocol protocol = model.Worklist.AddNew().Protocol;
                protocol.Gates.AddPolygonalGate(protocol.DataSetRefs.Default, "A");

                var e = Assert.Throws<KaluzaException>(() => protocol.Gates.AddLinearGate(protocol.DataSetRefs.Default, "A"));

                KaluzaMessage message = e.Messages.Single();
                Assert.Equal(ModelMessages.GateAlreadyExistsInProtocolCode, message.ErrorCode);
                Assert.Equal("Gate A already exists", message.Message);
            }
        }
    }
}
