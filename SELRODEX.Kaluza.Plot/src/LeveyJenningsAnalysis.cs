using System;

namespace SELRODEX.Kaluza.Plot
{
	/// <summary>
	/// One point of a Levey-Jennings plot: the QC data set of a worklist entry, its acquisition
	/// date and the label shown for it on the X axis.
	/// </summary>
	public sealed class LeveyJenningsAnalysis : PlotItem
	{
		private string _AxisLabel;
		private bool _IsError;
		private DateTime _Date;
		private string _DataSetName;
		private string _DataSetComment;

		/// <summary>
		/// Gets or sets the index of the worklist entry the point belongs to.
		/// </summary>
		public int QCWorklistIndex { get; set; }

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
		/// Gets or sets the acquisition date of the data set.
		/// </summary>
		public DateTime Date
		{
			get { return this._Date; }
			set
			{
				if (this._Date == value)
					return;
				this._Date = value;
				this.OnChanged();
			}
		}

		public string DataSetName
		{
			get { return this._DataSetName; }
			set
			{
				if (this._DataSetName == value)
					return;
				this._DataSetName = value;
				this.OnChanged();
			}
		}

		public string DataSetComment
		{
			get { return this._DataSetComment; }
			set
			{
				if (this._DataSetComment == value)
					return;
				this._DataSetComment = value;
				this.OnChanged();
			}
		}
	}
}
