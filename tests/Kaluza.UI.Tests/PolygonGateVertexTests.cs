using System.Reflection;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using Xunit;

namespace Kaluza.UI.Tests
{
    /// <summary>
    /// A polygon gate's corner moved to given coordinates, as the add-on gate service does.
    /// </summary>
    public class PolygonGateVertexTests
    {
        [Fact]
        public void MovingACornerWithoutACenterKeepsTheGatesCenter()
        {
            using (var model = new AnalysisModel())
            {
                Protocol protocol = model.Worklist.AddNew().Protocol;
                PolygonalGate gate = protocol.Gates.AddPolygonalGate(protocol.DataSetRefs.Default, "A");
                gate.Axes[0].Measurement = protocol.AddMeasurement("FL1");
                gate.Axes[1].Measurement = protocol.AddMeasurement("FL2");
                foreach (var point in new[] { new PointM(100, 100), new PointM(300, 100), new PointM(200, 400) })
                    gate.Points.Add(point);
                gate.CenterX = 200;
                gate.CenterY = 200;

                var action = new ModifyPolygonGateVertexAction(new GateSelection(gate), false, 1, 500, 100, TrackingPointOptions.XAndY);
                // What Execute hands each selected gate; its lookup of the gates runs through a
                // class that holds WPF fonts, which Mono cannot load.
                gate.Accept((IGateVisitor)typeof(ModifyPolygonGateVertexAction).GetField("Settings", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(action));

                Assert.Equal(new double?[] { 200, 200 }, new[] { gate.CenterX, gate.CenterY });
            }
        }
    }
}
