/*
 * Checks that a gate drawn on FL1 against FL2 does not match plot axes that share its X axis but
 * put FL3 on Y. The check is the visitor's non-public GateAxesMatch, which is reached by
 * reflection and called with the gate's two axes.
 */
using System;
using System.Reflection;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet;
using Xunit;

namespace Kaluza.UI.Tests
{
    /// <summary>
    /// The check that a gate drawn on a dot plot uses the plot's own axes.
    /// </summary>
    public class PlotGateAxesTests
    {
        [Fact]
        public void AGateWhoseYAxisDiffersFromThePlotsDoesNotMatch()
        {
            using (var model = new AnalysisModel())
            {
                Protocol protocol = model.Worklist.AddNew().Protocol;
                PolygonalGate gate = protocol.Gates.AddPolygonalGate(protocol.DataSetRefs.Default, "A");
                gate.Axes[0].Measurement = protocol.AddMeasurement("FL1");
                gate.Axes[1].Measurement = protocol.AddMeasurement("FL2");
                var plotX = new AxisSettings(gate.Axes[0]);
                // The Y axis reuses the gate's own Y scale, so a failed match can come only from
                // the different measurement.
                var plotY = new AxisSettings(protocol.AddMeasurement("FL3"), gate.Axes[1].Scale);

                Type visitorType = typeof(AxisSettings).Assembly.GetType("SELRODEX.Kaluza.UI.Sheet.SheetItems.PlotGateConfigurationVisitor");
                // The plot's X and Y axis settings are the last two constructor arguments.
                object visitor = Activator.CreateInstance(visitorType, null, InteractionMode.Select, plotX, plotY);
                MethodInfo match = visitorType.GetMethod("GateAxesMatch", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(GateAxis), typeof(GateAxis) }, null);

                Assert.False((bool)match.Invoke(visitor, new object[] { gate.Axes[0], gate.Axes[1] }));
            }
        }
    }
}
