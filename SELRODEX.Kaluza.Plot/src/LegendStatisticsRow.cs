/*
 * A legend form of GateStatisticsRow that keeps its GateStatisticsValues holders in a list. The
 * list starts with the inherited X and Y holders, and InsertGateSatisticsValue can add more.
 * Errors, disposal, engine definition updates and clearing run over every holder in the list.
 * Visibility treats the row as empty only when no holder has values.
 */
using System.Collections.Generic;
using System.Windows;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using System.Collections.Concurrent;
namespace SELRODEX.Kaluza.Plot
{
	public class LegendStatisticsRow : GateStatisticsRow
	{
		private readonly List<GateStatisticsValues> _GateStatisticsValuesList;

		public List<GateStatisticsValues> GateStatisticsValuesList
		{
			get
			{
				return _GateStatisticsValuesList;
			}
		}

		public override bool HasErrors
		{
			get
			{
				// True when any holder in the list has errors.
				return _GateStatisticsValuesList.Find((GateStatisticsValues i) => i.HasErrors) != null;
			}
		}

		public override IEnumerable<KaluzaException> Errors
		{
			get
			{
				PlotErrorContainer plotErrorContainer = new PlotErrorContainer();
				foreach (GateStatisticsValues current in _GateStatisticsValuesList)
				{
					if (current.HasErrors)
					{
						plotErrorContainer.Add(current.Errors);
					}
				}
				return plotErrorContainer.Errors;
			}
		}

		public LegendStatisticsRow(IStatisticsHost host) : base(host)
		{
			_GateStatisticsValuesList = new List<GateStatisticsValues>();
			// The inherited holders go in first, so the loops over the list also reach them.
			InsertGateSatisticsValue(XValues);
			InsertGateSatisticsValue(YValues);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (!disposing)
			{
				return;
			}
			foreach (GateStatisticsValues current in _GateStatisticsValuesList)
			{
				current.Dispose();
			}
		}

		public override void UpdateComputeEngineDefinitions()
		{
			IEnumerator<GateStatisticsValues> enumerator = _GateStatisticsValuesList.GetEnumerator();
			while (enumerator.MoveNext())
			{
				GateStatisticsValues current = enumerator.Current;
				ComputeEngineDataManager.UpdateComputeEngineDefinitions(current);
			}
		}

		public override void ClearValues()
		{
			IEnumerator<GateStatisticsValues> enumerator = _GateStatisticsValuesList.GetEnumerator();
			while (enumerator.MoveNext())
			{
				GateStatisticsValues current = enumerator.Current;
				current.DeleteComputeEngineDefinitions();
			}
			base.ClearValues();
		}

		public override void UpdateValues()
		{
			// Unlike the base row, the visitor gets only the row, input gates keep their
			// grandparent percentage, and the grandparent calculation runs for every row.
			EvaluateStatisticsColumnVisitor evaluateStatisticsColumnVisitor = new EvaluateStatisticsColumnVisitor(this);
			foreach (StatisticsCell current in base.Cells)
			{
				current.Column.Accept(evaluateStatisticsColumnVisitor);
				current.Value = evaluateStatisticsColumnVisitor.Value;
				current.IsError = evaluateStatisticsColumnVisitor.IsError;
			}
			if (IsInputGate)
			{
				NormalizePctGatedForInputGate();
			}
			if (IsBooleanGate)
			{
				PctGated.Value = PctTotal.Value;
				base.Cells[3].Value = PctTotal.Value;
			}
			CalculateGptPctGatedValue();
			UpdateRowProperties();
		}

		internal override void UpdateRowProperties()
		{
			IsGrandparentGate = false;
			// A grandparent row is hidden and flagged before the empty check, which never applies
			// to it.
			if (Name.Value.ToString() == PlotConstants.GrandparentGateName)
			{
				IsHidden = true;
				IsGrandparentGate = true;
				return;
			}
			// Hidden only when the host hides empty rows and every holder's Values is null.
			IsHidden = (Host.HideEmptyRows && _GateStatisticsValuesList.Find((GateStatisticsValues i) => i.Values != null) == null);
		}

		public void InsertGateSatisticsValue(GateStatisticsValues gsv)
		{
			GateStatisticsValuesList.Add(gsv);
		}
	}
}
