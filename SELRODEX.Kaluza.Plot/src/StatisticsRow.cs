using System;
using System.Collections.Generic;
using System.Windows.Media;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Plot
{
	/// <summary>
	/// One row of a statistics table: a cell for each column of the host, the first cell holding
	/// the row name, plus the colour swatch and the hidden state the table draws it with.
	/// </summary>
	public abstract class StatisticsRow : IDisposable
	{
		private readonly IStatisticsHost _Host;

		private readonly List<StatisticsCell> _Cells;

		protected StatisticsRow(IStatisticsHost host)
		{
			if (host == null)
			{
				throw new ArgumentNullException("host");
			}
			_Host = host;
			_Cells = new List<StatisticsCell>();
			// A host still being built has no column list yet, and its rows no cells.
			if (host.Columns != null)
			{
				foreach (StatisticsColumn column in host.Columns)
				{
					_Cells.Add(new StatisticsCell(column));
				}
			}
		}

		~StatisticsRow()
		{
			Dispose(false);
		}

		public IStatisticsHost Host
		{
			get { return _Host; }
		}

		public IList<StatisticsCell> Cells
		{
			get { return _Cells; }
		}

		/// <summary>
		/// The name cell is the first cell of the row.
		/// </summary>
		public StatisticsCell Name
		{
			get { return _Cells[0]; }
		}

		public bool IsHidden { get; set; }

		public bool IsGrandparentGate { get; set; }

		public bool ShowColor { get; set; }

		public Brush Fill { get; set; }

		public Brush Stroke { get; set; }

		public virtual bool HasErrors
		{
			get { return false; }
		}

		public virtual IEnumerable<KaluzaException> Errors
		{
			get { return PlotErrorContainer.Empty; }
		}

		/// <summary>
		/// Drops the computed values of every cell; the name and other non-statistics cells keep
		/// theirs.
		/// </summary>
		public virtual void ClearValues()
		{
			foreach (StatisticsCell cell in _Cells)
			{
				cell.ClearValue();
			}
		}

		/// <summary>
		/// Marks every statistics cell of the row as in error, or clears the mark.
		/// </summary>
		public void SetIsError(bool isError)
		{
			foreach (StatisticsCell cell in _Cells)
			{
				if (cell.Column.IsStatisticsColumn)
				{
					cell.IsError = isError;
				}
			}
		}

		/// <summary>
		/// Marks the statistics cells of the X (population statistics included) or of the Y
		/// parameter as in error, or clears the mark; without isPopulationIncluded the population
		/// cells are left alone.
		/// </summary>
		public void SetIsError(bool isError, bool isX, bool isPopulationIncluded = true)
		{
			foreach (StatisticsCell cell in _Cells)
			{
				StatisticsColumn column = cell.Column;
				if (!column.IsStatisticsColumn || (isX ? !column.IsStatisticsXColumn : !column.IsStatisticsYColumn))
				{
					continue;
				}
				if (!isPopulationIncluded && column.IsPopulationStatisticsColumn)
				{
					continue;
				}
				cell.IsError = isError;
			}
		}

		public void ClearFormatting()
		{
			foreach (StatisticsCell cell in _Cells)
			{
				cell.ClearFormatting();
			}
		}

		/// <summary>
		/// Reads the computed statistics into the cells.
		/// </summary>
		public abstract void UpdateValues();

		/// <summary>
		/// Works out the row's hidden state from its values and the host settings.
		/// </summary>
		internal abstract void UpdateRowProperties();

		protected virtual void Dispose(bool disposing)
		{
		}

		#region IDisposable implementation.

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
