/*
 * Builds small protocols in a fresh AnalysisModel and checks how gates, plots and gate constraints
 * keep each other consistent. Most tests take the protocol of a new worklist entry and its default
 * data set ref, add gates or plot items, then check what a removal, a copy, a Boolean expression
 * or a divider move does to the other objects. Two tests call the compute engine and the hinge
 * geometry directly, without a model. The staggered quadrant test also dumps the analysis, edits
 * the text and loads it into a second Analysis.
 */
using System.IO;
using System.Linq;
using System.Text;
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
                // Append returns a holder whose Item is the added plot, cast back to its concrete
                // type.
                var plot = (ScatterPlotSheetItem)protocol.Sheets.AddNewPlotSheet("Sheet").Append(new ScatterPlotSheetItem()).Item;
                PolygonalGate lymphocytes = protocol.Gates.AddPolygonalGate(dataSet, "Lymphocytes");
                RectangularGate cd4 = protocol.Gates.AddRectangularGate(dataSet, "CD4");
                // CD4 takes its input from Lymphocytes and both are shown on the plot, so removing
                // Lymphocytes must update the plot and the CD4 gate too.
                cd4.InputGate = lymphocytes;
                plot.VisibleGates.Add(lymphocytes);
                plot.VisibleGates.Add(cd4);

                // Remove finds the gate by data set and name and returns true when it removed one.
                Assert.True(protocol.Gates.Remove(dataSet, "Lymphocytes"));

                Assert.Null(protocol.Gates.Find(dataSet, "Lymphocytes"));
                Assert.Equal(new Gate[] { cd4 }, plot.VisibleGates.ToArray());
                Assert.Null(cd4.InputGate);
            }
        }

        [Fact]
        public void CopyingAHistogramWithoutAnInputGateClearsTheTargetsInputGate()
        {
            using (var model = new AnalysisModel())
            {
                Protocol protocol = model.Worklist.AddNew().Protocol;
                DataSetRef dataSet = protocol.DataSetRefs.Default;
                PlotSheet sheet = protocol.Sheets.AddNewPlotSheet("Sheet");
                var source = (HistogramPlotSheetItem)sheet.Append(new HistogramPlotSheetItem()).Item;
                var target = (HistogramPlotSheetItem)sheet.Append(new HistogramPlotSheetItem()).Item;
                // The source histogram has no input gate, so the copy is expected to overwrite the
                // target's gate with null rather than keep it.
                target.InputGate = protocol.Gates.AddLinearGate(dataSet, "A");

                source.CopyTo(target, dataSet);

                Assert.Null(target.InputGate);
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
                // Both linear gates measure FL1, so the Boolean gate can combine them.
                a.Axes[0].Measurement = b.Axes[0].Measurement = fl1;
                BooleanGate aNotB = protocol.Gates.AddBooleanGate(dataSet, "C");
                aNotB.ExpressionText = "A AND NOT B";

                // Terms hold one entry per gate, in the order of Gates. The expected mask is 1 for
                // both A and B, and the pattern is 1 for A and 0 for the negated B.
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
            // Current is read only after Open has chosen the host engine.
            KaluzaComputeEngine.Open(ComputeEngineAccelerationHint.Host);
            var gate = KaluzaComputeEngine.Current.CreateAnalysis(2, 10).Protocol.CreateGate(ComputeEngineGateType.PolygonGate, false);

            // The points zigzag between y 0 and 1. The test passes as long as SetGeometry accepts
            // exactly MaximumCount points without throwing.
            gate.SetGeometry(Enumerable.Range(0, GatePointList.MaximumCount).Select(i => new Point(i, i % 2)).ToArray());
        }

        [Fact]
        public void AGateNameIsTakenOncePerDataSet()
        {
            using (var model = new AnalysisModel())
            {
                Protocol protocol = model.Worklist.AddNew().Protocol;
                protocol.Gates.AddPolygonalGate(protocol.DataSetRefs.Default, "A");

                // A name already used in the data set is refused even for a different gate type.
                var e = Assert.Throws<KaluzaException>(() => protocol.Gates.AddLinearGate(protocol.DataSetRefs.Default, "A"));

                KaluzaMessage message = e.Messages.Single();
                Assert.Equal(ModelMessages.GateAlreadyExistsInProtocolCode, message.ErrorCode);
                Assert.Equal("Gate A already exists", message.Message);
            }
        }

        /// <summary>
        /// A hinged quadrant's ray that runs level from its centre ends on the border it points to.
        /// </summary>
        [Fact]
        public void ALevelHingeRayEndsOnTheSideItPointsTo()
        {
            // The bottom border runs along y 0 from x 0 to 100, and 0 and 100 are passed as the
            // left and right limits.
            var bottom = new StraightLine(new PointM(0, 0), new PointM(100, 0));

            // A level ray from (50,50) toward x 10 ends on the left side at (0,50); the one toward
            // x 90 ends on the right side at (100,50).
            Assert.Equal(new PointM(0, 50), HingedGateConstraint.CalcVerticalLineIntersection(new Ray(new PointM(50, 50), new PointM(10, 50)), bottom, 0, 100));
            Assert.Equal(new PointM(100, 50), HingedGateConstraint.CalcVerticalLineIntersection(new Ray(new PointM(50, 50), new PointM(90, 50)), bottom, 0, 100));
        }

        [Fact]
        public void AStaggeredQuadrantsDividersOnOneAxisMoveTogetherAtOnePositionAndStopEachOtherWhenTheyOverlap()
        {
            using (var model = new AnalysisModel())
            {
                Protocol protocol = model.Worklist.AddNew().Protocol;
                // Both dividers start at 50 and rely on each other, so moving the left one to 70
                // carries the right one with it.
                StaggeredGateConstraint quadrant = protocol.GateConstraints.AddStaggeredGateConstraint(protocol.DataSetRefs.Default, 50, 50, 0, 100, 0, 100);
                Assert.Equal(FlexRelation.Relying, quadrant.LeftRightRelation);
                quadrant.LeftFlexPosition = 70;
                Assert.Equal(70, quadrant.RightFlexPosition);

                // The same quadrant read from a file whose left divider reaches past the right one's end.
                var stream = new MemoryStream();
                // The undo serializer writes the analysis as UTF-8 text. The edit moves the stored
                // LT and RT values from 50 to 60 before the text is loaded into a second Analysis.
                Serializer.Create(model, SerializerMode.Undo, stream).Dump(model.Analysis);
                string text = Encoding.UTF8.GetString(stream.ToArray()).Replace("LT=\"50\" RT=\"50\"", "LT=\"60\" RT=\"60\"");
                using (var analysis = new Analysis(model))
                {
                    Serializer.Create(model, SerializerMode.Undo, new MemoryStream(Encoding.UTF8.GetBytes(text))).Load(analysis);
                    quadrant = analysis.Worklist[0].Protocol.GateConstraints.OfType<StaggeredGateConstraint>().Single();
                    // Read this way, the dividers impede each other instead of relying on each
                    // other.
                    Assert.Equal(FlexRelation.Impeding, quadrant.LeftRightRelation);
                    // After moving left to 90 and back to 20, the right divider is expected at 70
                    // and the left one stopped just past it, between 70.5 and 72, instead of at
                    // 20.
                    quadrant.LeftFlexPosition = 90;
                    quadrant.LeftFlexPosition = 20;
                    Assert.Equal(70, quadrant.RightFlexPosition);
                    Assert.InRange(quadrant.LeftFlexPosition, 70.5, 72);
                }
            }
        }
    }
}
