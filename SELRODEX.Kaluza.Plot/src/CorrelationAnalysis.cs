namespace SELRODEX.Kaluza.Plot
{
	/// <summary>
	/// One analysis (data set) of a correlation plot: a position on the X axis, with the label
	/// shown there and the compute engine analysis its series read.
	/// </summary>
	public sealed class CorrelationAnalysis : PlotItem
	{
		private string _AxisLabel;
		private bool _IsError;
		private int? _AnalysisId;

		/// <summary>
		/// Gets or sets the label of the analysis on the X axis.
		/// </summary>
		public string AxisLabel
		{
			get { return this._AxisLabel; }
			set
			{
				if (this._AxisLabel == value)
					return;
				this._AxisLabel = value;
				this.OnChanged();
			}
		}

		/// <summary>
		/// Gets or sets whether the analysis is in error, e.g. its name cannot be worked out.
		/// </summary>
		public bool IsError
		{
			get { return this._IsError; }
			set
			{
				if (this._IsError == value)
					return;
				this._IsError = value;
				this.OnChanged();
			}
		}

		/// <summary>
		/// Gets or sets the id of the compute engine analysis.
		/// </summary>
		public int? AnalysisId
		{
			get { return this._AnalysisId; }
			set
			{
				if (this._AnalysisId == value)
					return;
				this._AnalysisId = value;
				this.OnChanged();
			}
		}
	}
}
