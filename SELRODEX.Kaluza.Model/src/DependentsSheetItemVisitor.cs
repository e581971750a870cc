using System;
using System.Collections.Generic;
using System.Linq;

namespace SELRODEX.Kaluza.Model
{
	/// <summary>
	/// An implementation of <see cref="ISheetItemVisitor"/> used to collect the gates and
	/// measurements that visited sheet items depend on, including gates reached transitively
	/// through input gates.
	/// </summary>
	public class DependentsSheetItemVisitor : ISheetItemVisitor
	{
		/// <summary>
		/// Returns a reference to the set of gates that visitor encountered.
		/// </summary>
		public IEnumerable<Gate> Gates
		{
			get { return _Gates; }
		}

		/// <summary>
		/// Returns a reference to the set of measurements that visitor encountered.
		/// </summary>
		public IEnumerable<Measurement> Measurements
		{
			get { return _Measurements; }
		}

		public void Visit(CorrelationSheetItem item)
		{
			foreach (CorrelationSeries series in item.CorrelationSeries)
			{
				if (series.Measurement != null)
				{
					// The measurement named by the series is resolved in the protocol of every
					// worklist entry under the owner, so one series can add a measurement from
					// each entry.
					foreach (WorklistEntry entry in item.Protocol.Owner.Children)
					{
						Measurement measurement = entry.Protocol.Measurements[series.Measurement];
						if (measurement != null)
							AddMeasurement(measurement);
					}
				}
			}
		}

		public void Visit(DateTimeSheetItem item)
		{
		}

		public void Visit(HistogramPlotSheetItem item)
		{
			AddGate(item.InputGate);
			AddGates(item.VisibleGates);
			AddMeasurement(item.Axis.Measurement);
		}

		public void Visit(QCSheetItem item)
		{
			string name = item.EvaluatedIndex.InputGateName;
			if (name != null)
			{
				// Gates are matched by exact ordinal string equality here, not by
				// Gate.NameComparer; a name with no matching gate adds nothing.
				Gate input = item.Protocol.Gates.AllGates.FirstOrDefault(g => g.Name == name);
				if (input != null)
					AddGate(input);
			}
		}

		public void Visit(CellCyclePlotSheetItem item)
		{
			AddGate(item.InputGate);
			AddMeasurement(item.Axis.Measurement);
		}

		public void Visit(ImageSheetItem item)
		{
		}

		public void Visit(CytoSettingsSheetItem item)
		{
		}

		public void Visit(InformationSheetItem item)
		{
		}

		public void Visit(InformationExSheetItem item)
		{
		}

		public void Visit(OverlaySheetItem item)
		{
			foreach (OverlayLayer layer in item.OverlayLayers)
			{
				AddGate(layer.InputGate);
				AddMeasurement(layer.Measurement);
				AddMeasurement(layer.MeasurementY);
			}
		}

		public void Visit(PageNumberSheetItem item)
		{
		}

		public void Visit(RadarPlotSheetItem item)
		{
			AddGate(item.InputGate);
			AddGates(item.VisibleGates);
			foreach (RadarPlotAxis axis in item.Axes)
			{
				AddMeasurement(axis.Measurement);
			}
		}

		public void Visit(ScatterPlotSheetItem item)
		{
			AddGate(item.InputGate);
			AddGates(item.VisibleGates);
			AddMeasurement(item.XAxis.Measurement);
			AddMeasurement(item.YAxis.Measurement);
		}

		public void Visit(StatisticsSheetItem item)
		{
			AddGates(item.Gates);
		}

		public void Visit(TextSheetItem item)
		{
		}

		public void Visit(TreePlotSheetItem item)
		{
			AddGate(item.InputGate);
			AddGates(item.BranchGates);
			AddGates(item.LeafGates);
		}

		private HashSet<Gate> _Gates = new HashSet<Gate>();
		private HashSet<Measurement> _Measurements = new HashSet<Measurement>();

		/// <summary>
		/// Null gates are ignored, so callers can pass optional input gates directly.
		/// </summary>
		private void AddGate(Gate gate)
		{
			if (gate != null)
			{
				_Gates.Add(gate);
				// Fresh sets are used for each call, so the visited-set check in
				// FindGateDependents only prevents repeats within one chain. A gate shared by
				// several items is walked again each time, and the union into the fields removes
				// duplicates.
				HashSet<Gate> gates = new HashSet<Gate>();
				HashSet<Measurement> measurements = new HashSet<Measurement>();
				FindGateDependents(gate, gates, measurements);
				foreach (Gate g in gates)
				{
					_Gates.Add(g);
				}
				foreach (Measurement m in measurements)
				{
					_Measurements.Add(m);
				}
			}
		}

		private void AddGates(IEnumerable<Gate> gates)
		{
			foreach (Gate gate in gates)
			{
				AddGate(gate);
			}
		}

		private void AddMeasurement(Measurement measurement)
		{
			if (measurement != null)
				_Measurements.Add(measurement);
		}

		/// <summary>
		/// Identifies the full set of not-null gates that are referenced by this gate directly
		/// and transitively through input gates, and adds these to a set, if the gate has not
		/// already been visited. The measurements of each visited gate's axes are collected too.
		/// </summary>
		/// <param name="gate">
		/// The gate to visit.
		/// </param>
		/// <param name="gates">
		/// The set, in and out, that currently has all the visited gates. Incoming sets across
		/// multiple calls to this function must be the same instance.
		/// </param>
		/// <param name="measurements">
		/// The set, in and out, that receives the measurements of the visited gates.
		/// </param>
		private static void FindGateDependents(Gate gate, HashSet<Gate> gates, HashSet<Measurement> measurements)
		{
			// A null input gate ends the chain.
			if (gate != null)
			{
				// The visited check stops the recursion on a cycle of input gates, and skips a
				// gate already reached.
				if (!gates.Contains(gate))
				{
					gates.Add(gate);
					// The walk recurses once per link in the chain, so stack depth grows with the
					// length of the input-gate chain.
					FindGateDependents(gate.InputGate, gates, measurements);
					foreach (Measurement measurement in gate.Axes.Select(a => a.Measurement).Where(a => a != null))
					{
						measurements.Add(measurement);
					}
				}
			}
		}
	}
}
