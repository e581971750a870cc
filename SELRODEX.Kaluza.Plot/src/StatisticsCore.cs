using System;
using System.Collections.Generic;
using System.Linq;

namespace SELRODEX.Kaluza.Plot
{
	/// <summary>
	/// The core data structures and infrastructure for a Statistics Table. The core is non-UI-specific,
	/// and so it separates out the table's UI from its basic data content.
	/// </summary>
	internal class StatisticsCore : IDisposable
	{
		public const int NameColumnIndex = 0;
		public const int CountColumnIndex = 1;
		public const int PctTotalColumnIndex = 2;
		public const int PctGatedColumnIndex = 3;
		public const int GptPctGatedColumnIndex = 4;

		public StatisticsCore(IStatisticsHost host)
		{
			if (host == null)
			{
				throw new ArgumentNullException("host");
			}

			Host = host;
			Rows = new List<StatisticsRow>();
			// Starts with an empty read-only list so the visibility queries work before any
			// columns are assigned; assigning here also runs the setter, which clears the new
			// empty row list and builds the first header.
			Columns = new List<StatisticsColumn>().AsReadOnly();
		}

		~StatisticsCore()
		{
			Dispose(false);
		}

		/// <summary>
		/// Gets the host of the Statistics Table.
		/// </summary>
		public IStatisticsHost Host
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets or sets the list of columns in the Statistics Table.
		/// </summary>
		public IList<StatisticsColumn> Columns
		{
			get
			{
				return _Columns;
			}

			set
			{
				// Existing rows are disposed and removed before the new column list takes effect,
				// so no row keeps cells built for the old columns.
				DeleteAllRows();

				_Columns = value;

				// Generate the Statistics Row that would be displayed as the header of the Statistics Table.
				Header = new HeaderStatisticsRow(Host);

				// Manually set names of cells in the Header Statistics Row.
				for (int i = 0; i < Header.Cells.Count; ++i)
				{
					Header.Cells[i].Value = Host.Columns[i].Title;
				}
			}
		}
		private IList<StatisticsColumn> _Columns;

		/// <summary>
		/// Gets the list of rows in the Statistics Table.
		/// </summary>
		public IList<StatisticsRow> Rows
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the header of the Statistics Table.
		/// </summary>
		public StatisticsRow Header
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the count of visible columns in the Statistics Table.
		/// </summary>
		public int VisibleColumnCount
		{
			get
			{
				// Visibility is asked of each column with the host on every call, so the count can
				// change without the column list changing.
				return Columns.Count(column => column.IsVisible(Host));
			}
		}

		/// <summary>
		/// Gets the list of visible columns in the Statistics Table.
		/// </summary>
		public IList<StatisticsColumn> VisibleColumns
		{
			get
			{
				// Returns a new list snapshot; changing it does not change Columns.
				return Columns.Where(column => column.IsVisible(Host)).ToList();
			}
		}

		/// <summary>
		/// Checks whether any of the statistics columns (those whose <c>IsStatisticsColumn</c> is true)
		/// is visible.
		/// </summary>
		/// <returns> Returns true if at least one statistics column is visible. Otherwise, returns false.</returns>
		public bool AreStatisticColumnsVisible
		{
			get
			{
				return Columns.Any(column => column.IsStatisticsColumn && column.IsVisible(Host));
			}
		}

		/// <summary>
		/// Gets the count of visible rows in the Statistics Table.
		/// </summary>
		public int VisibleRowCount
		{
			get
			{
				return Rows.Count(row => !row.IsHidden);
			}
		}

		/// <summary>
		/// Gets the list of visible rows in the Statistics Table.
		/// </summary>
		public IList<StatisticsRow> VisibleStatisticsRows
		{
			get
			{
				// Returns a snapshot, so rows deleted later stay in a list taken earlier.
				return Rows.Where(row => !row.IsHidden).ToList();
			}
		}

		/// <summary>
		/// Releases all the resources used by the rows and the header of the Statistics Table.
		/// </summary>
		/// <param name="disposing">Determines whether the Resources are being released.</param>
		protected virtual void Dispose(bool disposing)
		{
			// From the finalizer only the early return runs; rows and header are released only
			// through Dispose().
			if (!disposing)
			{
				return;
			}

			DeleteAllRows();
			Header.Dispose();
		}

		public void DeleteComputeEngineDefinitions()
		{
			foreach (StatisticsRow row in Rows)
			{
				// Clears values but keeps the rows, unlike DeleteAllRows.
				row.ClearValues();
			}
		}

		/// <summary>
		/// Deletes the row of the Statistic Table located at the index [<c>index</c>].
		/// </summary>
		/// <param name="index">The row index.</param>
		public bool DeleteRow(int index)
		{
			// An out-of-range index, negative included, returns false instead of throwing.
			if (index < 0 || index >= Rows.Count)
			{
				return false;
			}

			StatisticsRow statisticsRow = Rows[index];

			// The row is removed from the list before it is disposed, so Rows never holds a
			// disposed row.
			Rows.RemoveAt(index);
			statisticsRow.Dispose();

			return true;
		}

		/// <summary>
		/// Deletes all the rows of the Statistic Table.
		/// </summary>
		public void DeleteAllRows()
		{
			foreach (StatisticsRow row in Rows)
			{
				row.Dispose();
			}

			// Clearing after the loop avoids changing Rows while it is being enumerated.
			Rows.Clear();
		}

		/// <summary>
		/// Releases all the resources used by the Statistics.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
