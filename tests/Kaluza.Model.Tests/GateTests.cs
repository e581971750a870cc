using System.IO;
using System.Linq;
using System.Text;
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

        [Fact]
        public void AStaggeredQuadrantsDividersOnOneAxisMoveTogetherAtOnePositionAndStopEachOtherWhenTheyOverlap()
        {
            using (var model = new AnalysisModel())
            {
                Protocol protocol = model.Worklist.AddNew().Protocol;
                StaggeredGateConstraint quadrant = protocol.GateConstraints.AddStaggeredGateConstraint(protocol.DataSetRefs.Default, 50, 50, 0, 100, 0, 100);
                Assert.Equal(FlexRelation.Relying, quadrant.LeftRightRelation);
                quadrant.LeftFlexPosition = 70;
                Assert.Equal(70, quadrant.RightFlexPosition);

                // The same quadrant read from a file whose left divider reaches past the right one's end.
                var stream = new MemoryStream();
                Serializer.Create(model, SerializerMode.Undo, stream).Dump(model.Analysis);
                string text = Encoding.UTF8.GetString(stream.ToArray()).Replace("LT=\"50\" RT=\"50\"", "LT=\"60\" RT=\"60\"");
                using (var analysis = new Analysis(model))
                {
                    Serializer.Create(model, SerializerMode.Undo, new MemoryStream(Encoding.UTF8.GetBytes(text))).Load(analysis);
                    quadrant = analysis.Worklist[0].Protocol.GateConstraints.OfType<StaggeredGateConstraint>().Single();
                    Assert.Equal(FlexRelation.Impeding, quadrant.LeftRightRelation);
                    quadrant.LeftFlexPosition = 90;
                    quadrant.LeftFlexPosition = 20;
                    Assert.Equal(70, quadrant.RightFlexPosition);
                    Assert.InRange(quadrant.LeftFlexPosition, 70.5, 72);
                }
            }
        }
    }
}
