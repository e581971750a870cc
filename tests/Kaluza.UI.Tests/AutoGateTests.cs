/*
 * Builds a one-axis linear gate with points at 100 and 300 and an automatic tool that has no
 * histogram yet. It then runs the Execute step of the movement or sensitivity action by
 * reflection, with a slider value of 40, and checks that the gate's X points are unchanged. The
 * action type is found by name in the assembly that holds GateSelection.
 */
using System;
using System.Linq;
using System.Reflection;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Actions;
using Xunit;

namespace Kaluza.UI.Tests
{
    /// <summary>
    /// The gate page's movement and sensitivity sliders on an automatic linear gate.
    /// </summary>
    public class AutoGateTests
    {
        [Theory]
        [InlineData("SetAutoGateMovementAction")]
        [InlineData("SetAutoGateSensitivityAction")]
        public void ASliderOnAGateWhoseToolHasNoHistogramYetKeepsTheGatesPoints(string actionName)
        {
            using (var model = new AnalysisModel())
            {
                WorklistEntry entry = model.Worklist.AddNew();
                entry.IsSelected = true;
                Protocol protocol = entry.Protocol;
                LinearGate gate = protocol.Gates.AddLinearGate(protocol.DataSetRefs.Default, "A");
                gate.Axes[0].Measurement = protocol.AddMeasurement("FL1");
                gate.Points[0] = new PointM(100, 0);
                gate.Points[1] = new PointM(300, 0);
                gate.CenterX = 200;
                gate.CenterY = 0;
                gate.AutoTool = new AutoGateTool();

                Type type = typeof(GateSelection).Assembly.GetType("SELRODEX.Kaluza.UI.Common.Actions." + actionName);
                // The binding flags include non-public members, so the action is built whatever
                // its constructor's visibility; the selection and the value 40 are its arguments.
                object action = Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, new object[] { new GateSelection(gate), 40 }, null);
                // The action's own step; Perform's log reads a resource, whose assembly names WPF
                // types Mono lacks.
                type.GetMethod("Execute", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(action, new object[] { model });

                Assert.Equal(new[] { 100.0, 300.0 }, gate.Points.Select(p => p.X));
            }
        }
    }
}
