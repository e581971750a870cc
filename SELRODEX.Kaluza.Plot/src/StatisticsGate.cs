/*
 * Represents a gate in the statistics table, either wrapping a PlotGate or holding a fixed label
 * and engine id. When a PlotGate is wrapped, Label and EngineId are read from it on every access.
 * CompareTo orders gates by label, ignoring case and using the invariant culture.
 */
using System;
using System.Globalization;

namespace SELRODEX.Kaluza.Plot
{
    internal class StatisticsGate : IComparable
    {
        /// <summary>
        /// Used only when Gate is null, that is, by the label and engine id constructor.
        /// </summary>
        private string _Label;
        private int? _EngineId;

        public StatisticsGate(PlotGate gate)
        {
            if (gate == null)
                throw new ArgumentNullException("gate");
            Gate = gate;
        }

        public StatisticsGate(string label, int? engineId)
        {
            Label = label;
            EngineId = engineId;
        }

        public string Label
        {
            get { return Gate == null ? _Label : Gate.Label; }
            private set { _Label = value; }
        }

        public int? EngineId
        {
            get
            {
                var engine = Gate as ComputeEnginePlotGate;
                // A wrapped PlotGate that is not a ComputeEnginePlotGate falls back to _EngineId,
                // which is null when the gate constructor was used.
                return engine == null ? _EngineId : engine.EngineId;
            }
            private set { _EngineId = value; }
        }

        public PlotGate Gate { get; private set; }

        public int CompareTo(object obj)
        {
            var statisticsGate = obj as StatisticsGate;
            if (statisticsGate == null)
                throw new ArgumentException("The argument is not a StatisticsGate!", "obj");
            // StringSort places hyphens, apostrophes and other symbols before letters and digits
            // instead of ignoring them; a null label sorts before any other label.
            return string.Compare(Label, statisticsGate.Label, CultureInfo.InvariantCulture, CompareOptions.IgnoreCase|CompareOptions.StringSort);
        }
    }
}
