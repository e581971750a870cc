using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
	/// <summary>
	/// A sample.
	/// </summary>
	/// <remarks>
	/// <para>A sample can be clustered as part of an analysis.</para>
	/// <para>A DataSet is equatable, however cannot correctly compare defective datasets, sorting cluster labels and assignments are not compared.</para>
	/// </remarks>
	public sealed class DataSet : IDisposable, IEquatable<DataSet>
	{
		private bool _IsQCLocked;
		private Analysis _Analysis;
		private readonly DataColumnList _Columns;
		private string _DisplayFormula;
		private object _DisplayName;
		private InterpreterEngine _DisplayNameEngine;
		private int? _EngineID;
		private DataSetContext _FormulaContext;
		private readonly MetadataCollection _Metadata;
		private string _Name;
		private WorklistEntry _Owner;
		private double? _Pad;
		private int _Position;
		private readonly DataSegmentList _Segments;
		private SignalMeasurement[] _SignalPriority;
		private readonly ListmodeCompensation _SourceCompensation;
		private double[] _TimeMaximum;
		private double[] _TimeOffsets;
		private double? _TimePad;
		private AbsoluteCountSetting _ACSetting;
		private string _LockedBy;
		private QCDataSetSetting _QCDataSetSettings = new QCDataSetSetting();

		/// <summary>
		/// Gets the analysis containing this dataset, or null if this has been disposed.
		/// </summary>
		public Analysis Analysis
		{
			get
			{
				CheckNotDisposed();
				return _Analysis;
			}
		}

		/// <summary>
		/// Get the list of columns for this DataSet.
		/// </summary>
		public DataColumnList Columns
		{
			get
			{
				CheckNotDisposed();
				return _Columns;
			}
		}

		/// <summary>
		///  Generate new source column index
		/// </summary>
		public int GenerateNewSourceColumnId()
		{
			// The new ID is one above the current maximum. Max throws if there are no columns.
			int iLastsourceColumnIndex = _Columns.Max(col=> col.SourceColumnIndex);

			return ++iLastsourceColumnIndex;
		}
		
		/// <summary>
		/// Gets or sets whether QC locked
		/// </summary>
		public bool IsQCLocked
		{
			get { return _IsQCLocked; }
			set
			{
				if (_IsQCLocked == value)
				{
					return;
				}
				_IsQCLocked   = value;
			}
		}

		/// <summary>
		/// Gets or sets analysis-dependent setting values of the item template.
		/// </summary>
		public QCDataSetSetting QCDataSetSettings
		{
			get { return _QCDataSetSettings; }
			set { _QCDataSetSettings = value; }
		}
		private          QCDataSetResultData _QCResult = new QCDataSetResultData { QCValues = new Dictionary<QCIndex, double>() };

		/// <summary>
		/// Gets QC result data.
		/// </summary>
		public QCDataSetResultData QCResult
		{
			get { return _QCResult; }
			set { _QCResult = value; }
		}

		/// <summary>
		/// Gets or sets the default formula used when evaluating the display name of a dataset.
		/// </summary>
		public static string DefaultDisplayFormula
		{
			get
			{
				return _DefaultDisplayFormula;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				_DefaultDisplayFormula = value;
			}
		}

		/// <summary>
		/// Gets or sets the engine used to display the formula for a dataset.
		/// </summary>
		public static InterpreterEngine DisplayEngine
		{
			get
			{
				return _DisplayEngine;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				_DisplayEngine = value;
			}
		}

		/// <summary>
		/// Gets or sets the formula used to display the name of the dataset.
		/// </summary>
		public string DisplayFormula
		{
			get
			{
				CheckNotDisposed();
				return _DisplayFormula;
			}
			set
			{
				CheckNotDisposed();
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				// The cache is cleared before the new formula is stored. The next DisplayName or
				// DisplayNameError access evaluates it again.
				InvalidateDisplayName();
				_DisplayFormula = value;
			}
		}

		/// <summary>
		/// Gets the display name of the dataset.
		/// </summary>
		/// <remarks>
		/// <para>
		/// <em>DisplayName</em> evaluates and returns the formula defined by <em>DisplayFormula</em>.
		/// </para>
		/// </remarks>
		public string DisplayName
		{
			get
			{
				CheckNotDisposed();
				EvaluateDisplayName();
				return Interpreter.ResultToString(_DisplayEngine, _DisplayName);
			}
		}

		/// <summary>
		/// If the last attempt to evaluate the formula failed, stores the reason.
		/// </summary>
		public InterpreterError DisplayNameError
		{
			get
			{
				CheckNotDisposed();
				EvaluateDisplayName();
				return _DisplayName as InterpreterError;
			}
		}

		/// <summary>
		/// Gets or sets the software engine ID, if known.
		/// </summary>
		public int? EngineID
		{
			get
			{
				CheckNotDisposed();
				return _EngineID;
			}
			set
			{
				CheckNotDisposed();
				_EngineID = value;
			}
		}
		
		/// <summary>
		/// Gets or sets UserId whenthe dataset is locked
		/// </summary>
		public string LockedUserId
		{
			get
			{
				CheckNotDisposed();
				return _LockedBy;
			}
			set
			{
				CheckNotDisposed();
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				_LockedBy = value;
			}
		}

		/// <summary>
		/// Gets the total number of events in the dataset.
		/// </summary>
		/// <value>Return 0 if no segments are owned by the dataset.</value>
		public int EventCount
		{
			get
			{
				CheckNotDisposed();
				return _Segments.Sum(s => s.EventCount);
			}
		}

		/// <summary>
		/// Gets the metadata associated with this dataset.
		/// </summary>
		public MetadataCollection Metadata
		{
			get
			{
				CheckNotDisposed();
				return _Metadata;
			}
		}

		/// <summary>
		/// Gets or sets the name of the data set.
		/// </summary>
		public string Name
		{
			get
			{
				CheckNotDisposed();
				return _Name;
			}
			set
			{
				CheckNotDisposed();
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				if (value != value.Trim())
				{
					throw new ArgumentException("value contains leading or trailing whitespace");
				}
				// Name can appear in the display formula, so the cached display name is dropped.
				InvalidateDisplayName();
				_Name = value;
			}
		}

		/// <summary>
		/// Gets the workist entry owning this dataset.
		/// </summary>
		public WorklistEntry Owner
		{
			get
			{
				CheckNotDisposed();
				return _Owner;
			}
		}

		/// <summary>
		/// Gets or sets pad-value.
		/// </summary>
		/// <value>
		/// <para>nonnegative real number</para>
		/// <para>Default = null</para>
		/// </value>
		/// <exception cref="System.ArgumentOutOfRangeException"><paramref name="value"/> is negative.</exception>
		public double? Pad
		{
			get {
				CheckNotDisposed();
				return _Pad; }
			set {
				CheckNotDisposed();
				// Null is allowed and means no fixed pad, so Read derives the pad from the data.
				if (value < 0 && value != null)
				{
					throw new ArgumentOutOfRangeException("value");
				}
				_Pad = value; }
		}

		/// <summary>
		/// Gets the segments owned by this dataset.
		/// </summary>
		public DataSegmentList Segments
		{
			get
			{
				CheckNotDisposed();
				return _Segments;
			}
		}

		/// <summary>
		/// Gets the priority set for clustering signals.
		/// </summary>
		/// <remarks>
		/// <para>See <see cref="SetSignalPriority"/>.</para>
		/// </remarks>
		public IEnumerable<SELRODEX.Kaluza.Core.SignalMeasurement> SignalPriority
		{
			get
			{
				return _SignalPriority;
			}
		}

		/// <summary>
		/// Gets the ListModecompensation settings for this analysis.
		/// </summary>
		public ListmodeCompensation SourceCompensation
		{
			get
			{
				CheckNotDisposed();
				return _SourceCompensation;
			}
		}

		/// <summary>
		/// Gets or sets ACSetting of the dataset.
		/// </summary>
		/// 
		public AbsoluteCountSetting ACSetting
		{
			get 
			{
				return this._ACSetting;
			}

			set
			{
				this._ACSetting = value;
			}
		}

		/// <summary>
		/// Appends another dataset.
		/// </summary>
		/// <param name="other">The <see cref="DataSet">DataSet</see> to append with this dataset.</param>
		/// <exception cref="System.ObjectDisposedException">Dataset has been disposed.</exception>
		/// <exception cref="SELRODEX.Kaluza.Core.KaluzaException">
		/// The dataset could not be appended. A detailed reason is contained in the <paramref name="other"/>'s exception message.
		/// </exception>
		/// <exception cref="System.ArgumentNullException"><paramref name="other"/> is a null reference.</exception>
		public void Append(DataSet other)
		{
			CheckNotDisposed();
			var reason = CanAppend(other);
			if (reason != null)
			{
				throw new KaluzaException(reason);
			}
			// The sum is done in long so that two large datasets cannot overflow int before the
			// check against _MaximumEventCount.
			long count = _Segments.Sum(s => (long)s.EventCount) + other._Segments.Sum(s => (long)s.EventCount);
			if (count > _MaximumEventCount)
			{
				var message = ModelMessages.TooManyEventsToAppend(count, _MaximumEventCount);
				throw new KaluzaException(message);
			}
			// A single unnamed segment takes this dataset's display name before others are
			// appended, so each segment keeps a label once the data is merged.
			if (_Segments.Count==1 && _Segments[0].Name == null)
			{
				_Segments[0].Name = DisplayName;
			}
			foreach (var segment in other.Segments)
			{
				 // An unnamed incoming segment is labelled with its source dataset's display name,
				 // reached through segment.Owner.Owner.
				 _Segments.Add(segment.Name ?? segment.Owner.Owner.DisplayName,  segment.CacheItem, segment.DataIndex);
			}
			// The engine ID is cleared because the merged data no longer matches what the engine
			// held.
			_EngineID = null;
		}

		/// <summary>
		/// Determines whether another dataset can be appened to this dataset.
		/// </summary>
		/// <param name="other">The dataset to append.</param>
		/// <exception cref="ArgumentNullException"><paramref name="other"/> is a null reference.</exception>
		/// <returns>
		/// Returns null if can append; otherwise, return an appriopriate KaluzaMessage with reason details.
		/// </returns>
		public KaluzaMessage CanAppend(DataSet other)
		{
			CheckNotDisposed();
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}
			if (other.Segments.Count <= 0)
			{
				return ModelMessages.NoSegmentsToAppend();
			}
			// The count check comes before the column comparison, so the cheaper rejection is
			// reported first.
			if (_Segments.Count + other.Segments.Count > DataSegmentList.MaximumCount)
			{
				return ModelMessages.TooManySegments();
			}
			DataColumnList c1 = _Columns;
			DataColumnList c2 = other._Columns;
			if (c1.Count != c2.Count)
			{
				return ModelMessages.ParameterCountMismatch();
			}
			// Columns must match by position, not just as a set. The first mismatch found, by
			// index, is the reason returned.
			for (int i = 0; i < c1.Count; i++)
			{
				DataColumn p1 = c1[i];
				DataColumn p2 = c2[i];
				if (!p1.EqualsName(p2.Name))
				{
					return ModelMessages.ParameterNameMismatch(i);
				}
				if (p1.Range != p2.Range)
				{
					return ModelMessages.ParameterRangeMismatch(i);
				}
				if (p1.Scale != p2.Scale)
				{
					return ModelMessages.ParameterScaleMismatch(i);
				}
				if (p1.LogBase != p2.LogBase)
				{
					return ModelMessages.ParameterLogBaseMismatch(i);
				}
				if (p1.LogDecades != p2.LogDecades)
				{
					return ModelMessages.ParameterLogDecadesMismatch(i);
				}
			}
			if (!_SourceCompensation.Equals(other._SourceCompensation))
			{
				return ModelMessages.SourceCompensationMismatch();
			}
			return null;
		}

		/// <summary>
		/// Checks the results of evaluting the display formula.
		/// </summary>
		/// <param name="formula">The formula to check.</param>
		/// <returns>Returns an error message if the formula is invalid; otherwise null.</returns>
		public InterpreterError CheckDisplayFormula(string formula)
		{
			using (Interpreter engine = new Interpreter(formula, _FormulaContext, _DisplayEngine))
			{
				engine.Prepare();
				object result = engine.Evaluate();
				var evaluate = result as InterpreterError;
				return evaluate;
			}
		}

		/// <summary>
		/// Checks the syntax of a formula as used to display the name of this dataset.
		/// </summary>
		/// <param name="formula">The formula to check.</param>
		/// <returns>Returns an error message if the formula is invalid; otherwise null.</returns>
		public static InterpreterError CheckDisplayFormulaSyntax(string formula)
		{
			// The context has no dataset, so only the syntax and the formula structure are
			// checked, not values taken from a real sample.
			var context = new DataSetContext(null);
			using (Interpreter engine = new Interpreter(formula, context, _DisplayEngine))
			{
				engine.Prepare();
				object result = engine.Evaluate();
				var evaluate = result as InterpreterError;
				return evaluate;
			}
		}

		/// <summary>
		/// Clears the dataset resetting all parameters to their default state.
		/// </summary>
		/// <exception cref="System.ObjectDisposedException">Dataset has been disposed.</exception>
		public void Clear()
		{
			CheckNotDisposed();
			_Columns.Clear();
			_DisplayFormula = _DefaultDisplayFormula;
			InvalidateDisplayName();
			_EngineID = null;

			_Metadata.Clear();

			_Name = String.Empty;
			_IsQCLocked = false;
			_LockedBy = String.Empty;
			_Pad = null;
			_Segments.Clear();
			_SourceCompensation.Clear();
			// Clearing columns and compensation can leave protocol measurements unused, so
			// compensation is invalidated and unused measurements are pruned.
			_Owner.Protocol.Compensation.Invalidate();
			_Owner.Protocol.RemoveUnusedMeasurements();
		}
		
		public bool CheckDatasetIsClear()
		{
			bool isClear = false;
			isClear = (_Columns.Count == 0
                && _DisplayFormula == _DefaultDisplayFormula
                && _Metadata.Count == 0
                && string.IsNullOrEmpty(_Name)
                && _IsQCLocked == false
                && _LockedBy == String.Empty
                && _Pad == null
                && _Segments.Count == 0);

			return isClear;
		}
		/// <summary>
		/// Copies the settings of this dataset to another dataset.
		/// </summary>
		/// <param name="other">The dataset receiving the settings.</param>
		/// <param name="skeleton">True if no non-metadata data should be copied; otherwise false.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="other"/> is a null reference.</exception>
		/// <exception cref="System.ObjectDisposedException">Dataset has been disposed.</exception>
		public void CopyTo(DataSet other, bool skeleton)
		{
			CheckNotDisposed();

			if (other == null)
			{
				throw new ArgumentNullException("other");
			}

			other.CheckNotDisposed();
			// The batch update groups the many property writes below into one DataSetChanged sync.
			using(other.Owner.StartBatchUpdate(SyncReason.DataSetChanged))
			{

				_Metadata.CopyTo(other.Metadata);
				_Columns.CopyTo(other._Columns);
				other._DisplayFormula = _DisplayFormula;
				other.InvalidateDisplayName();
				// EngineID is reset rather than copied, since the engine state belongs to the
				// source dataset.
				other.EngineID = null;
				other._Name = _Name;
				other._IsQCLocked = _IsQCLocked;
				other._LockedBy = _LockedBy;
				other.Pad = _Pad;
				if (skeleton)
				{
					other._Segments.Clear();
				}
				else
				{
					_Segments.CopyTo(other._Segments);
				}
				other._SignalPriority = _SignalPriority;
				_SourceCompensation.CopyTo(other._SourceCompensation);
				if(_ACSetting != null)
					other.ACSetting = _ACSetting.Clone();
			}
			// QC results are cloned, so the two datasets do not share one result dictionary.
			other._QCResult = _QCResult.Clone();
			if (_QCDataSetSettings != null)
				_QCDataSetSettings.CopyTo(other._QCDataSetSettings);
		}

		#region IDisposable

        /// <exclude/>
        ~DataSet()
        {
            Dispose(false);
        }

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before destroying this dataset.
        /// </summary>
        /// <remarks>
        /// <para>Calling this method invalidates this DataSet and any objects that reference it.</para>
        /// </remarks>
		public void Dispose()
		{
		    Dispose(true);
		    GC.SuppressFinalize(this);
		}

		#endregion

		#region IEquatable<DataSet>

		/// <summary>
		/// Determines whether this instance is equal to another DataSet.
		/// </summary>
		/// <param name="other">The <see cref="SELRODEX.Kaluza.Model.DataSet">DataSet</see> to compare with this instance.</param>
		/// <returns>true if the value of the <paramref name="other"/> parameter is the same as this instance; otherwise, false.</returns>
		/// <exception cref="System.ObjectDisposedException">Dataset has been disposed.</exception>
		public bool Equals(DataSet other)
		{
			CheckNotDisposed();
			if (other == null)
			{
				return false;
			}
			other.CheckNotDisposed();
			return
				Object.Equals(_Columns, other._Columns) &&
				Object.Equals(_DisplayFormula, other._DisplayFormula) &&
				Object.Equals(_EngineID, other._EngineID) &&
				Object.Equals(_Metadata, other._Metadata) &&
				Object.Equals(_Name, other._Name) &&
				Object.Equals(_IsQCLocked, other._IsQCLocked) &&
				Object.Equals(_Pad, other._Pad) &&
				Object.Equals(_Segments, other._Segments) &&
				_SignalPriority.SequenceEqual(other._SignalPriority) &&
				Object.Equals(_SourceCompensation, other._SourceCompensation);
		}

		/// <summary>
		/// Determines whether this instance and a specified object, which must also be a DataSet, have the same value.
		/// </summary>
		/// <param name="obj">The <see cref="SELRODEX.Kaluza.Model.DataSet">DataSet</see> to compare with this instance.</param>
		/// <returns>true if <paramref name="obj"/> is a DataSet and its value is the same as this instance; otherwise, false.</returns>
		/// <exception cref="System.ObjectDisposedException">Dataset has been disposed.</exception>
		public override bool Equals(Object obj)
		{
			return Equals(obj as DataSet);
		}

		/// <summary>
		/// Returns the hash code of the current dataset.
		/// </summary>
		/// <returns>A 32-bit signed integer that is the hash code for the current DataSet.</returns>
		public override int GetHashCode()
		{
			CheckNotDisposed();
			int priority = 0;
			for (int i = 0; i < _SignalPriority.Length; i++)
			{
				// Each priority value is shifted right by its position, so the order of the
				// priorities affects the hash.
				priority ^= ((int)_SignalPriority[i] >> i);
			}
			return
				_Columns.GetHashCode() ^
				_DisplayFormula.GetHashCode() ^
				_EngineID.GetHashCode() ^
				_Metadata.GetHashCode() ^
				_Name.GetHashCode() ^
				_Pad.GetHashCode() ^
				_Segments.GetHashCode() ^
				priority ^
				_SourceCompensation.GetHashCode() ^
				_IsQCLocked.GetHashCode() ^
				_LockedBy.GetHashCode();
		}

		#endregion //IEquatable<DataSet>

		#region Methods

		/// <summary>
		/// Reads event data into a specified matrix of values.
		/// </summary>
		/// <param name="values">The matrix receiving the events, one row per event.</param>
		/// <returns>The number of events which have been read.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="values"/> is a null reference.</exception>
		public int Read(double[,] values)
		{
			CheckNotDisposed();
			if (values == null)
			{
				throw new ArgumentNullException("values");
			}

			if (_Segments == null)
			{
				throw new ObjectDisposedException("DataSet");
			}

			if (_Segments.Count <= 0)
			{
				return 0;
			}
			int offset = 0;
			int total = 0;
			int size = values.GetUpperBound(0) + 1;
			// Matrix columns are indexed by position in this filtered list, not by position in
			// _Columns.
			var visible = _Columns.Where(a => a.IsEnabled && a.ColumnType != DataColumnType.Customized).ToList();
			// The offset arrays are sized to the visible columns. They are built only on the first
			// read after Rewind, so a change to which columns are visible must be followed by
			// Rewind.
			if (null == _TimeMaximum || null == _TimeOffsets)
			{
				_TimeMaximum = new double[visible.Count];
				_TimeOffsets = new double[visible.Count];
			}
			// The read is resumable. _Position, _TimeOffsets, _TimeMaximum and _TimePad persist
			// between calls until Rewind resets them, so several Read calls fill successive
			// chunks.
			while (_Position < _Segments.Count)
			{
				{
					int read = _Segments[_Position].Read(_Columns.GetNormalParamEngineMap(), values, offset, _Columns.LowCol, _Columns.HighCol);
					for (int i = 0; i < read; i++)
					{
						for (int col = 0; col < visible.Count; col++)
						{
							if (visible[col].SortType != SortIndexType.None)
							{
								UpdateIndexSortingValue(values,offset,visible,i,col,visible[col].SortType);
							}
							else
							{
								// Each value is shifted by the offset accumulated for its column,
								// so segments appended one after another appear end to end on one
								// axis instead of overlapping.
								values[offset + i, col] += _TimeOffsets[col];
								if (values[offset + i, col] > _TimeMaximum[col])
								{
									_TimeMaximum[col] = values[offset + i, col];
								}
								// The column maximum grows with the shifted values, so it covers
								// the full concatenated span.
								if (values[offset + i, col] > visible[col].MaximumValue)
								{
									visible[col].SetMaximumValue(values[offset + i, col]);
								}
							}
						}
					}
					offset += read;
					total += read;
					// Stopping here leaves _Position on the current segment, so the next call
					// continues reading it, and the offsets of the next segment are not computed
					// yet. The matrix is full once total reaches the row count.
					if (total >= size) { break; }
					var p1 = _Position;
					var p2 = _Position + 1;
					for (int c = 0; c < visible.Count; c++)
					{
						if (visible[c].SourceType == SourceType.Time)
						{
							if (!_TimePad.HasValue)
							{
								// The pad is fixed once per pass, from the first parameter column
								// reached after the first segment: either the explicit Pad or a
								// twelfth of that column's maximum. For example, a maximum of 1200
								// with no Pad gives a pad of 100 for every column and every later
								// segment.
								_TimePad = _Pad ?? (_TimeMaximum[c] / 12);
							}
							// The next segment's values for this column are shifted past
							// everything read so far. With a maximum of 1200 and a pad of 100, the
							// next segment starts at 1300.
							_TimeOffsets[c] = _TimeMaximum[c] + _TimePad.Value;
							if (visible[c].EngineIndex.HasValue)
							{
								var index = visible[c].EngineIndex.Value;
								// The gap between segments is split at its midpoint. The current
								// segment's upper bound becomes maximum + pad/2 (1250), and the
								// next segment's lower bound becomes offset - pad/2 (also 1250),
								// so the two ranges meet without overlapping.
								_Segments[p1].SetUpperBound(index, _TimeMaximum[c] + _TimePad.Value / 2);
								if (p2 < _Segments.Count)
								{
									_Segments[p2].SetLowerBound(index, _TimeOffsets[c] - _TimePad.Value / 2);
								}
							}
						}
					}
					_Position++;
				}
			}

			// After each chunk, every segment's bounds are clamped to the range from 0 to the
			// column maximum, so a midpoint bound never falls outside the column range.
			foreach (DataSegment segment in _Segments)
			{
				foreach (DataColumn column in _Columns.Where(a => a.EngineIndex.HasValue))
				{
					var index = column.EngineIndex.Value;
					segment.SetLowerBound(index, Math.Max(0, segment.GetLowerBound(index)));
					segment.SetUpperBound(index, Math.Min(column.MaximumValue, segment.GetUpperBound(index)));
				}
			}
			return total;
		}

		private static bool UpdateIndexSortingValue(double[,] values, int offset, List<DataColumn> visible, int iEventIndex,
			int iParameterIndex, SortIndexType type)
		{
			double dSortMedia = values[offset + iEventIndex, iParameterIndex]; 
			
			SortDecisionParam sortDecisionParam = new SortDecisionParam((uint)dSortMedia);
			if (type == SortIndexType.SortIndexY)
			{
				dSortMedia = sortDecisionParam.GetSortMediaY();
			}
			else if (type == SortIndexType.SortIndexX)
			{
				dSortMedia = sortDecisionParam.GetSortMediaX();
			}
			else
			{
				return false;
			}
			uint iDecFlag = sortDecisionParam.GetDecFlag();
			// Decision flags above 3 leave the raw packed value in the matrix unchanged and report
			// false; the caller ignores the return value.
			if (iDecFlag > 3u)
			{
				return false;
			}
			// A decoded value above the column maximum widens both the maximum and the range, so
			// later reads and bound clamping accept it.
			if (dSortMedia > visible[iParameterIndex].MaximumValue)
			{
				visible[iParameterIndex].SetMaximumValue(dSortMedia);
				visible[iParameterIndex].SetRange(dSortMedia);
			}
			values[offset + iEventIndex, iParameterIndex] = dSortMedia;
			return true;
		}

		#endregion //Methods

		/// <summary>
		/// Resets the data reader so it can iterate over the its events again.
		/// </summary>
		/// <exception cref="ObjectDisposedException">Dataset has been disposed.</exception>
		public void Rewind()
		{
			CheckNotDisposed();
			if (_Segments == null)
			{
				throw new ObjectDisposedException("DataSet");
			}
			foreach (DataSegment segment in _Segments)
			{
				segment.Rewind();
			}
			_Position = 0;
			_TimeMaximum = null;
			_TimeOffsets = null;
			_TimePad = null;
		}

		/// <exception cref="ArgumentException"><paramref name="priorities"/> is a null reference, empty, or contains duplicate or invalid values.</exception>
		public void SetSignalPriority(params SignalMeasurement[] priorities)
		{
			if (priorities == null || priorities.Length == 0)
			{
				throw new ArgumentException("no values defined", "priorities");
			}
			if (priorities.Distinct().Count() != priorities.Length)
			{
				throw new ArgumentException("duplicate parameter", "priorities");
			}
			HashSet<SignalMeasurement> possibleValues = new HashSet<SignalMeasurement>(Enum.GetValues(typeof(SignalMeasurement)).Cast<SignalMeasurement>());
			if (!priorities.All(v => possibleValues.Contains(v)))
			{
				throw new ArgumentException("invalid parameter", "priorities");
			}
			// Caller priorities come first. Every enum value left out is appended in ascending
			// order, so _SignalPriority always lists each measurement exactly once.
			var except = possibleValues.Except(priorities).OrderBy(v => v);
			var concat = priorities.Concat(except);
			_SignalPriority = concat.ToArray();
			// The compensation depends on the signal priority, so it is invalidated after every
			// change.
			_Owner.Protocol.Compensation.Invalidate();
		}

		/// <summary>
		/// Returns a string representation of the value of the current instance.
		/// </summary>
		/// <returns>A string representation of the value of the current instance.</returns>
		/// <exception cref="ObjectDisposedException">Dataset has been disposed.</exception>
		public override String ToString()
		{
			CheckNotDisposed();
			return DisplayName;
		}

		#region Object//DataSet(WorklistEntry)

		/// <summary>
		/// Initializes a new instance of the <see cref="DataSet">DataSet</see> class.
		/// </summary>
		internal DataSet(WorklistEntry owner)
		{
			_Analysis = owner.Analysis;
			_Columns = new DataColumnList(this);
			_DisplayFormula = _DefaultDisplayFormula;
			_FormulaContext = new DataSetContext(this);
			_Metadata = new MetadataCollection(this);
			_Name = String.Empty;
			_Owner = owner;
			_Segments = new DataSegmentList(this);
			_SignalPriority = Analysis.DefaultSignalPriority.ToArray();
			_SourceCompensation = new ListmodeCompensation(this);
			_ACSetting = null;
			_IsQCLocked = false;
			_LockedBy = String.Empty;
		}

		/// <exception cref="ObjectDisposedException">Dataset has been disposed.</exception>
		private void CheckNotDisposed()
		{
			// A null _Analysis marks the dataset as disposed; Dispose sets it to null.
			if (_Analysis == null)
			{
				throw new ObjectDisposedException("DataSet");
			}
		}

		private void Dispose(bool disposing)
		{
			// Segments are disposed only on an explicit Dispose. On the finalizer path, other
			// managed objects may already be finalized.
			if (disposing)
			{
				_Segments.Dispose();
			}
			_Analysis = null;
			_DisplayFormula = null;
			_EngineID = null;
			_Name = null;
			_Owner = null;
			_Position = 0;
			_TimeMaximum = null;
			_TimeOffsets = null;
			_TimePad = null;
			InvalidateDisplayName();
		}

		private void EvaluateDisplayName()
		{
			// The cached result is reused only while the same static DisplayEngine instance is
			// set. Replacing DisplayEngine forces a new evaluation even if nothing else changed.
			// An error result is cached too and returned as DisplayNameError.
			if (_DisplayName == null || !object.ReferenceEquals(_DisplayNameEngine, _DisplayEngine))
			{
				using (Interpreter engine = new Interpreter(_DisplayFormula, _FormulaContext, _DisplayEngine))
				{
					engine.Prepare();
					_DisplayName = engine.Evaluate();
					_DisplayNameEngine = _DisplayEngine;
				}
			}
		}

		internal void InvalidateDisplayName()
		{
			_DisplayName = null;
			_DisplayNameEngine = null;
		}

		#endregion //Object//DataSet(WorklistEntry)

		#region Constants

		private static string _DefaultDisplayFormula = Properties.Settings.Default.DefaultDataSetDisplayFormula;
		private static InterpreterEngine _DisplayEngine = new DataSetEngine();

		private static readonly long _MaximumEventCount = Properties.Settings.Default.MaximumEventCount;

		#endregion //Constants
		private string DateKeyWords = "$DATE";

		/// <summary>Fetch Date metadata, if exist</summary>
		/// <param name="result">if false, the result will use current time.</param>
		/// <returns>return the date result</returns>
		public bool GetDate(out DateTime result)
		{
			result = DateTime.Now;
			var ret = false;
			if (Metadata.ContainsKey(DateKeyWords))
			{
				var value = Metadata[DateKeyWords];

				DateTime parsed;
				// The date is parsed with the invariant culture. If the key is missing or the text
				// fails to parse, the method returns false and result stays DateTime.Now.
				ret = DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None,out parsed);
				if (ret)
				{
					result = parsed;
				}
			}

			return ret;
		}


		 public bool ContainParameter(string parameterName)
         {
             // Metadata keys of the form $P followed by digits and N hold parameter names. The
             // name comparison ignores case.
             const string pattern = @"\$P\d{1,}N";
             foreach (var key in Metadata.Keys)
             {
                 if (SELRODEX.Kaluza.Core.Invariant.Compare(parameterName, Metadata[key], true) == 0
                     && Regex.IsMatch(key, pattern))
                 {
                     return true;
                 }
             }
             return false;
         }
	}
}
