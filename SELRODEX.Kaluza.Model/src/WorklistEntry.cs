namespace SELRODEX.Kaluza.Model
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using SELRODEX.Kaluza.Core;

	/// <summary>
	/// Represents a single worklist entry containing protocol, events (data) and analysis content.
	/// </summary>
	[DebuggerDisplay("WorklistEntry: FileName={FileName}, Modified={IsModified}, Selected={IsSelected}")]
	public sealed class WorklistEntry : IEquatable<WorklistEntry>, IDisposable
	{
		/// <summary>
		/// Flag bits stored in _BitField. Selection, modification and "opened in Kaluza" each
		/// occupy one bit, so they are copied, cleared and compared together with the bit field.
		/// </summary>
		private const int IS_SELECTED = 1 << 0;
		private const int IS_MODIFIED = 1 << 1;
		private const int IS_OUTPUT_OPENED_IN_KALUZA = 1 << 2;

		private Analysis _Analysis;
		private readonly BitField _BitField;
		private Worklist _Children;
		private CompensationAlgorithm _CompensationAlgorithm;
		private ComponentType _ComponentType;
		private ContainerType _ContainerType;
		private string _ControlDetector;
		private DataSet _DataSet;
		private string _FileName;
		private int _Location;
		private int? _LoadedVersion;
		private int _OutputEventCount;
		private string _OutputFileName;
		private Worklist _Owner;
		private Protocol _Protocol;
		private Protocol _UnLockedProtocol;

		private Protocol _TemplateProtocol;

		private Guid _UniqueId;
		private SyncSession _ActiveSyncSession;

		/// <summary>
		/// Gets the analysis.
		/// </summary>
		/// <value>
		/// The analysis.
		/// </value>
		public Analysis Analysis
		{
			get
			{
				CheckNotDisposed();
				return _Analysis;
			}
		}

		/// <summary>
		/// Gets the calibration factor used within the instrument settings to calculate the absolute counts.
		/// </summary>
		/// <value>
		/// The calibration factor or 0 if not set.
		/// </value>
		public int CalibrationFactor
		{
			get
			{
				CheckNotDisposed();
				string TempCalFactor = String.Empty;
				// Missing, null, unparsable (for example "NOT SET") or negative values all read as
				// 0. For example, "250" reads as 250 and "-5" reads as 0.
				if (!_DataSet.Metadata.TryGetValue("@ABSCALFACTOR", out TempCalFactor) || TempCalFactor == null)
				{
					TempCalFactor = String.Empty;
				}
				int Result = 0;
				if (!Invariant.TryParse(TempCalFactor, out Result) || Result < 0)
				{
					Result = 0;
				}
				return Result;
			}
		}

		/// <summary>
		/// Gets the child worklist entries.
		/// </summary>
		/// <value>
		/// The child worklist entries.
		/// </value>
		public Worklist Children
		{
			get
			{
				CheckNotDisposed();
				return _Children;
			}
		}

		/// <summary>
		/// Gets the export name.
		/// </summary>
		/// <value>
		/// The export name.
		/// </value>
		public string ExportName
		{
			get
			{
				// Joins the children's display names with single spaces and cuts the result to 20
				// characters plus "...". For example, "TubeA TubeB TubeC TubeD" (23 characters)
				// becomes "TubeA TubeB TubeC Tu...".
				if(this.ContainerType == ContainerType.Composite)
				{
					string name = null;
					for(int i = 0; i < this.Children.Count ; i++)
					{
						var child = this.Children[i];
						if(name != null)
							name += " " + child.DataSet.DisplayName;
						else
							name += child.DataSet.DisplayName;
					}
					if(name.Length > 20)
						name = name.Remove(20) + "...";
					return name;
				}
				else
				{
					return this.DataSet.DisplayName;
				}
			}
		}

		/// <summary>
		/// Gets the compensation algorithm.
		/// </summary>
		/// <value>
		/// The compensation algorithm.
		/// </value>
		public CompensationAlgorithm CompensationAlgorithm
		{
			get
			{
				CheckNotDisposed();
				return _CompensationAlgorithm;
			}
			set
			{
				CheckNotDisposed();
				// This is the mirror of the ContainerType setter. Setting None on a compensation
				// container turns it into Composite, and any other algorithm forces the container
				// to Compensation.
				if(_ContainerType == ContainerType.Compensation && value == CompensationAlgorithm.None)
				{
					_ContainerType = ContainerType.Composite;
				}
				else if(_ContainerType != ContainerType.Compensation && value != CompensationAlgorithm.None)
				{
					_ContainerType = ContainerType.Compensation;
				}
				_CompensationAlgorithm = value;
			}
		}

		/// <summary>
		/// Gets the component type.
		/// </summary>
		/// <value>
		/// The component type.
		/// </value>
		public ComponentType ComponentType
		{
			get
			{
				CheckNotDisposed();
				return _ComponentType;
			}
			set
			{
				CheckNotDisposed();
				_ComponentType = value;
			}
		}

		/// <summary>
		/// Gets the container type.
		/// </summary>
		/// <value>
		/// The container type.
		/// </value>
		public ContainerType ContainerType
		{
			get
			{
				CheckNotDisposed();
				return _ContainerType;
			}
			set
			{
				CheckNotDisposed();
				// Keeps the pairing between container type and algorithm: the container is
				// Compensation exactly when the algorithm is not None. Switching to Compensation
				// with no algorithm picks PositiveOnly, and leaving Compensation resets the
				// algorithm to None.
				if(_CompensationAlgorithm == CompensationAlgorithm.None && value == ContainerType.Compensation)
				{
					_CompensationAlgorithm = CompensationAlgorithm.PositiveOnly;
				}
				else if(value != ContainerType.Compensation && _CompensationAlgorithm != CompensationAlgorithm.None)
				{
					_CompensationAlgorithm = CompensationAlgorithm.None;
				}
				_ContainerType = value;
			}
		}

		/// <summary>
		/// Gets or sets the control detector.
		/// </summary>
		/// <value>
		/// The control detector.
		/// </value>
		public string ControlDetector
		{
			get
			{
				CheckNotDisposed();
				return _ControlDetector;
			}
			set
			{
				CheckNotDisposed();
				_ControlDetector = value;
			}
		}

		/// <summary>
		/// Gets the type of content.
		/// </summary>
		/// <value>
		/// The type of content.
		/// </value>
		public ContentType ContentType
		{
			get
			{
				CheckNotDisposed();
				if(HasEventData)
				{
					if (HasDataColumns)
					{
						if (HasProtocol)
						{
							// Event data, has data columns and a protocol..
							return ContentType.Analysis;
						}
						else
						{
							// Event data, has data columns but no protocol..
							return ContentType.DataSet;
						}
					}
				}
				else
				{
					if (HasProtocol)
					{
						// No event data, but have a protocol..
						return ContentType.Protocol;
					}
					else if (HasCompensation)
					{
						// A missing LoadedVersion counts as 201, so new or copied entries are not
						// treated as old files. A compensation-only entry is reported as
						// Compensation when its matrix is frozen or it was loaded from version 192
						// or earlier. For example, version 150 gives Compensation, while version
						// 200 with an unfrozen matrix gives Protocol.
						if (Protocol.Compensation.IsFrozen ||
							(LoadedVersion ?? 201) <= 192)
						{
							return ContentType.Compensation;
						}
						else
						{
							return ContentType.Protocol;
						}
					}
				}
				// Event data with no data columns also falls through to Unknown.
				return ContentType.Unknown;
			}
		}

		/// <summary>
		/// Gets the data set.
		/// </summary>
		/// <value>
		/// The data set.
		/// </value>
		public DataSet DataSet
		{
			get
			{
				CheckNotDisposed();
				return _DataSet;
			}
		}

		/// <summary>
		/// Gets or sets the name of the file.
		/// </summary>
		/// <value>
		/// The name of the file.
		/// </value>
		public string FileName
		{
			get
			{
				CheckNotDisposed();
				return _FileName;
			}
			set
			{
				CheckNotDisposed();
				Exception exception = IsValidFileName(value);
				if (exception != null)
				{
					throw exception;
				}
				_FileName = value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance has compensation information.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance has compensation information; otherwise, <c>false</c>.
		/// </value>
		public bool HasCompensation
		{ 
			get
			{ 
				CheckNotDisposed(); 
				return Protocol.Compensation.IsFrozen || !Protocol.Compensation.IsEmpty; 
			} 
		}

		/// <summary>
		/// Gets a value indicating whether this instance has associated event data.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance has associated event data; otherwise, <c>false</c>.
		/// </value>
		public bool HasEventData
		{
			get
			{
				CheckNotDisposed();
				// For composite worklist entries this member needs to traverse all the child worklist entries.
				return _DataSet.Segments.Count > 0 || Children.Any(c => c.HasEventData);
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance has data columns.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance has data columns; otherwise, <c>false</c>.
		/// </value>
		public bool HasDataColumns
		{
			get
			{
				CheckNotDisposed();
				// For composite worklist entries this member needs to traverse all the child worklist entries.
				return _DataSet.Columns.Count > 0 || Children.Any(c => c.HasDataColumns);
			}
		}


		/// <summary>
		/// Gets a value indicating whether this instance has a protocol.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance has a protocol; otherwise, <c>false</c>.
		/// </value>
		public bool HasProtocol
		{
			get
			{
				CheckNotDisposed();
				return _Protocol.Gates.AllGates.Any() || _Protocol.Sheets.Any(s => s.FirstNode != null) || _Protocol.LegacyProtocol;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is modified.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is modified; otherwise, <c>false</c>.
		/// </value>
		public bool IsModified
		{
			get
			{
				CheckNotDisposed();
				return _BitField.Get(IS_MODIFIED);
			}
			set
			{
				CheckNotDisposed();
				_BitField.Set(IS_MODIFIED, value);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is the result of processing and has been loaded in Kaluza at least once.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is the result of processing and has been loaded in Kaluza at least once; otherwise, <c>false</c>.
		/// </value>
		public bool IsOutputOpenedInKaluza
		{
			get
			{
				CheckNotDisposed();
				return _BitField.Get(IS_OUTPUT_OPENED_IN_KALUZA);
			}
			set
			{
				CheckNotDisposed();
				_BitField.Set(IS_OUTPUT_OPENED_IN_KALUZA, value);
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is selected.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is selected; otherwise, <c>false</c>.
		/// </value>
		public bool IsSelected
		{
			get
			{
				CheckNotDisposed();
				return _BitField.Get(IS_SELECTED);
			}
			set
			{
				CheckNotDisposed();
				_BitField.Set(IS_SELECTED, value);
			}
		}

		/// <summary>
		/// Gets or sets the worklist entry's location during batch processing.
		/// </summary>
		/// <value>
		/// The location.
		/// </value>
		public int Location
		{
			get
			{
				CheckNotDisposed();
				return _Location;
			}
			set
			{
				CheckNotDisposed();
				// Negative locations are rejected.
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("value");
				}
				_Location = value;
			}
		}

		/// <summary>
		/// Gets the output event count. The output event count is the count determined after filtering the event data with gates visible in a plot sheet.
		/// </summary>
		/// <value>
		/// The output event count or 0 to indicate it's not available.
		/// </value>
		public int OutputEventCount
		{
			get
			{
				CheckNotDisposed();
				return _OutputEventCount;
			}
			set
			{
				CheckNotDisposed();
				_OutputEventCount = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the output file.
		/// </summary>
		/// <value>
		/// The name of the output file.
		/// </value>
		public string OutputFileName
		{
			get
			{
				CheckNotDisposed();
				return _OutputFileName;
			}
			set
			{
				CheckNotDisposed();
				Exception exception = IsValidFileName(value);
				if (exception != null)
				{
					throw exception;
				}
				_OutputFileName = value;
			}
		}

		/// <summary>
		/// Gets the parent worklist.
		/// </summary>
		/// <value>
		/// The parent worklist.
		/// </value>
		public Worklist Owner
		{
			get
			{
				CheckNotDisposed();
				return _Owner;
			}
		}

		/// <summary>
		/// Gets the protocol.
		/// </summary>
		/// <value>
		/// The protocol.
		/// </value>
		public Protocol Protocol
		{
			get
			{
				CheckNotDisposed();
				return _Protocol;
			}
		}

		/// <summary>
		/// Gets the TemplateProtocol.
		/// </summary>
		/// <value>
		/// The TemplateProtocol.
		/// </value>
		public Protocol TemplateProtocol
		{
			get
			{
				CheckNotDisposed();
				return _TemplateProtocol;
			}
		}

		/// <summary>
		/// Gets the UnLockedProtocol.
		/// </summary>
		/// <value>
		/// The UnLockedProtocol.
		/// </value>
		public Protocol UnLockedProtocol
		{
			get
			{
				CheckNotDisposed();
				return _UnLockedProtocol;
			}
		}

		/// <summary>
		/// Gets the unique identifier for this worklist entry.
		/// </summary>
		/// <value>
		/// The unique identifier.
		/// </value>
		public Guid UniqueId
		{
			get
			{
				CheckNotDisposed();
				return _UniqueId;
			}
			internal set
			{
				CheckNotDisposed();
				_UniqueId = value;
			}
		}

		/// <summary>
		/// Clears this instance.
		/// </summary>
		public void Clear()
		{
			CheckNotDisposed();
			_BitField.Clear();
			_Children.Clear();
			_CompensationAlgorithm = CompensationAlgorithm.None;
			_ComponentType = ComponentType.None;
			// This matches the constructor defaults. The calibration factor and sample IDs are
			// reinitialized because clearing the data set removes its metadata.
			_ContainerType = ContainerType.Protocol;
			_ControlDetector = String.Empty;
			_DataSet.Clear();
			_FileName = String.Empty;
			_Location = 0;
			_OutputEventCount = 0;
			_OutputFileName = String.Empty;
			_Protocol.Clear();
			InitializeCalibrationFactor();
			InitializeSampleID();
			if (_UnLockedProtocol != null)
			{
				_UnLockedProtocol.Clear();
			}
			if (_TemplateProtocol != null)
			{
				_TemplateProtocol.Clear();
			}
		}

		/// <summary>
		/// Copies this instance to another worklist entry.
		/// </summary>
		/// <param name="other">The other worklist entry.</param>
		public void CopyTo(WorklistEntry other)
		{
			CopyTo(other, false);
		}

		/// <summary>
		/// Finalizes an instance of the <see cref="WorklistEntry"/> class.
		/// </summary>
		~WorklistEntry()
		{
			Dispose(false);
		}

		/// <summary>
		/// _Analysis doubles as the disposed marker. The constructor always sets it and Dispose
		/// always nulls it, so every public member calls this first and throws
		/// ObjectDisposedException once the entry is disposed.
		/// </summary>
		internal void CheckNotDisposed()
		{
			if (_Analysis == null)
			{
				throw new ObjectDisposedException(typeof(WorklistEntry).Name);
			}
		}

		internal BitField BitField
		{
			get { return _BitField; }
		}

		/// <summary>
		/// Gets a the file serialization version number for the XML serialised form
		/// of this Analysis, in the source woklist file.
		/// </summary>
		internal int? LoadedVersion { get { return _LoadedVersion; } set { _LoadedVersion = value; } }

		internal void CopyTo(WorklistEntry other, bool keepUniqueId)
		{
			CheckNotDisposed();
			if(other == null)
			{
				throw new ArgumentNullException("other");
			}
			other.CheckNotDisposed();

			WorklistEntry target;
			int RecordIndex;
			DataSetRef businessDSRef;
			// The copy runs as one WorklistEntryChanged batch on the target so that only a single
			// notification fires. Compensation and detector-setting links are suspended while
			// fields change piecemeal.
			using(other.StartBatchUpdate(SyncReason.WorklistEntryChanged))
			using(LinkedCompensation.Suspend())
			using(LinkedDetectorSettings.Suspend())
			{
				_BitField.CopyTo(other._BitField);
				_Children.CopyTo(other._Children);
				other._CompensationAlgorithm = _CompensationAlgorithm;
				other._ComponentType = _ComponentType;
				other._ContainerType = _ContainerType;
				other._ControlDetector = _ControlDetector;
				_DataSet.CopyTo(other._DataSet, false);
				other._FileName = _FileName;
				// The copy is not tied to any loaded file, so the version is cleared. ContentType
				// then treats it as current.
				other._LoadedVersion = null;
				other._Location = _Location;
				other._OutputEventCount = _OutputEventCount;
				other._OutputFileName = _OutputFileName;
				if(keepUniqueId)
				{
					other._UniqueId = _UniqueId;
				}
				_Protocol.CopyTo(other._Protocol);

				// If the protocol's entry sits inside a composite (its worklist has an owning
				// entry), the parent composite entry is used as the owner of the new QC protocols;
				// otherwise the entry itself is used.
				target = other._Protocol.Owner.Owner.Owner != null ? other._Protocol.Owner.Owner.Owner : other._Protocol.Owner;

				if(_UnLockedProtocol != null)
				{
					Worklist worklist = _UnLockedProtocol.Owner.Children;
					// Position of this entry among the children of the unlocked protocol's owner.
					// The unlocked protocol is copied only when the target has at least that many
					// data set refs.
					RecordIndex = worklist.FirstIndex(w => w.Equals(this));
					if (target.Protocol.DataSetRefs.Count >= RecordIndex)
					{
						if(other._UnLockedProtocol == null)
						{
							other._UnLockedProtocol = new Protocol(target, true);
						}
						_UnLockedProtocol.CopyQCCurrentTo(other._UnLockedProtocol);
					}
				}

				if (_TemplateProtocol != null)
				{
					if (other._TemplateProtocol == null)
					{
						other._TemplateProtocol = new Protocol(target, true);
					}
					// The first data set ref is captured before Add appends another ref. Both
					// template protocols are then trimmed back to refs whose index matches this
					// captured one.
					businessDSRef = _TemplateProtocol.DataSetRefs.ToList()[0];
					_TemplateProtocol.DataSetRefs.Add();
					_TemplateProtocol.CopyQCCurrentTo(other._TemplateProtocol);

					other.SynchronizeTemplateProtocolDataSetRef(businessDSRef);
					SynchronizeTemplateProtocolDataSetRef(businessDSRef);
				}
			}
			// Links are rechecked only after the suspensions above have been disposed, so the
			// check sees the finished copy.
			LinkedCompensation.CheckLink(other.Owner);
			LinkedDetectorSettings.CheckLink(other.Owner);
		}

		public void CopyWithoutDataSet(WorklistEntry other, bool keepUniqueId)
		{
			CheckNotDisposed();
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}
			other.CheckNotDisposed();

			WorklistEntry source;
			int RecordIndex;
			WorklistEntry target;
			DataSetRef businessDSRef;
			using (other.StartBatchUpdate(SyncReason.WorklistEntryChanged))
			using (LinkedCompensation.Suspend())
			using (LinkedDetectorSettings.Suspend())
			{
				_BitField.CopyTo(other._BitField);
				// Unlike CopyTo, the children worklist and the data set are shared by reference,
				// not copied. Both entries then hold the same instances, and disposing either
				// entry disposes them.
				other._Children = _Children;
				other._CompensationAlgorithm = _CompensationAlgorithm;
				other._ComponentType = _ComponentType;
				other._ContainerType = _ContainerType;
				other._ControlDetector = _ControlDetector;
				other._DataSet = _DataSet;
				other._FileName = _FileName;
				other._LoadedVersion = null;
				other._Location = _Location;
				other._OutputEventCount = _OutputEventCount;
				other._OutputFileName = _OutputFileName;
				if (keepUniqueId)
				{
					other._UniqueId = _UniqueId;
				}
				_Protocol.CopyTo(other._Protocol);
				if (_UnLockedProtocol != null)
				{
					// The unlocked protocol here is created without the second constructor
					// argument that CopyTo passes.
					source = other._Protocol.Owner.Owner.Owner != null ? other._Protocol.Owner.Owner.Owner : other._Protocol.Owner;
					Worklist worklist = _UnLockedProtocol.Owner.Children;
					RecordIndex = worklist.FirstIndex(w => w.Equals(this));
					if (source.Protocol.DataSetRefs.Count >= RecordIndex)
					{
						if (other._UnLockedProtocol == null)
						{
							other._UnLockedProtocol = new Protocol(source);
						}
						_UnLockedProtocol.CopyQCCurrentTo(other._UnLockedProtocol);
					}
				}

				if (_TemplateProtocol != null)
				{
					target = other._Protocol.Owner.Owner.Owner != null ? other._Protocol.Owner.Owner.Owner : other._Protocol.Owner;
					if (other._TemplateProtocol == null)
					{
						other._TemplateProtocol = new Protocol(target, true);
					}
					businessDSRef = _TemplateProtocol.DataSetRefs.ToList()[0];
					_TemplateProtocol.DataSetRefs.Add();
					_TemplateProtocol.CopyQCCurrentTo(other._TemplateProtocol);

					other.SynchronizeTemplateProtocolDataSetRef(businessDSRef);
					SynchronizeTemplateProtocolDataSetRef(businessDSRef);
				}
			}
			LinkedCompensation.CheckLink(other.Owner);
			LinkedDetectorSettings.CheckLink(other.Owner);
		}

		public void UpdateCustomizedParamters(List<CustomizedParameter> customizedParametersToPreserve)
		{
			this.Protocol.CustomizedParameters.Clear();
			foreach (CustomizedParameter cp in customizedParametersToPreserve)
			{
				// When names repeat in the list, only the first parameter with a given name is
				// kept.
				if (!this.Protocol.CustomizedParameters.ContainsKey(cp.Name))
				{
					this.Protocol.CustomizedParameters.Add(cp.Name, cp);
				}
			}
		}

		/// <summary>
		/// Copies scale settings from the matching measurement (by name) in other. Minimum and
		/// maximum are clamped to the detector range, with the lower limit derived per scale. For
		/// example, with Range 1024 and 4 logarithmic decades, computedMin is 1024 / 10^4 = 0.1024.
		/// </summary>
		public void UpdateCoefficients(WorklistEntry other, bool useValidRange = false)
		{
			foreach (Measurement m in Protocol.Measurements)
			{
				if (other.Protocol.Measurements.Contains(m.Name))
				{
					LogarithmicScaleCoefficients log = m.ScaleCoefficients[Scale.Logarithmic] as LogarithmicScaleCoefficients;
					LogicleScaleCoefficients log2 = m.ScaleCoefficients[Scale.Logicle] as LogicleScaleCoefficients;
					LogarithmicScaleCoefficients logOther = other.Protocol.Measurements[m.Name].ScaleCoefficients[Scale.Logarithmic] as LogarithmicScaleCoefficients;
					LogicleScaleCoefficients log2Other = other.Protocol.Measurements[m.Name].ScaleCoefficients[Scale.Logicle] as LogicleScaleCoefficients;
					// The decades and width are taken over before the loop, because computedMin
					// below depends on them.
					log.Decades = logOther.Decades;
					log2.Width = log2Other.Width;
					log2.Decades = log2Other.Decades;
					foreach (Scale t in m.ScaleCoefficients.Keys)
					{
						ScaleCoefficients s = m.ScaleCoefficients[t];
						ScaleCoefficients sOther = other.Protocol.Measurements[m.Name].ScaleCoefficients[t];
						double computedMin = 0;
						double detectorMax = m.Range;

						switch (t)
						{
							case Scale.Logarithmic:
								computedMin = detectorMax / Math.Pow(10, log.Decades);
								break;
							case Scale.Logicle:
								computedMin = Compute.KaluzaMath.InverseLogicle(0, detectorMax, log2.Width, log2.Decades);
								break;
						}
						// if the scaling is outside detector limit - force within range
						if (DoubleUtilities.GreaterThanOrClose(sOther.Min, detectorMax) || DoubleUtilities.LessThanOrClose(sOther.Max, computedMin))
						{
							// When other's range lies wholly outside the detector limits and
							// useValidRange is set, the full valid range is used instead of
							// clamping.
							if (useValidRange)
							{
								s.Min = computedMin;
								s.Max = detectorMax;
								continue;
							}
						}
						// Each bound is clamped separately. For example, with a valid range of
						// 0.1024 to 1024, an incoming range of 0.01 to 500 becomes 0.1024 to 500.
						if (sOther.Max > detectorMax || sOther.Min < computedMin)
						{
							if (sOther.Max > detectorMax)
								s.Max = detectorMax;
							else
								s.Max = sOther.Max;
							if (sOther.Min < computedMin)
								s.Min = computedMin;
							else
								s.Min = sOther.Min;
						}
						else
						{
							s.Min = sOther.Min;
							s.Max = sOther.Max;
						}
					}
				}
			}
		}

		/// <summary>
		/// Disposes the specified disposing.
		/// </summary>
		/// <param name="disposing">if set to <c>true</c> [disposing].</param>
		private void Dispose(bool disposing)
		{
			// When called from the finalizer (disposing false), the owned children and data set
			// are not touched, because they may already have been finalized. References are
			// dropped in both cases.
			if (disposing)
			{
				_Children.Dispose();
				_DataSet.Dispose();
			}
			// Nulling _Analysis is what makes CheckNotDisposed throw from now on.
			_Analysis = null;
			_Children = null;
			_DataSet = null;
			_FileName = null;
			_LoadedVersion = null;
			_OutputEventCount = 0;
			_OutputFileName = null;
			_Owner = null;
			_Protocol = null;
			_UnLockedProtocol = null;
			_TemplateProtocol = null;
			_UniqueId = Guid.Empty;
		}

		private void InitializeCalibrationFactor()
		{
			if (AnalysisModel.ApplicationType == ApplicationType.GalliosAcquisition)
			{
				_DataSet.Metadata["@ABSCALFACTOR"] = "NOT SET";
			}
		}

		/// <summary>
		/// Initializes the SampleID.
		/// </summary>
		private void InitializeSampleID()
		{
			if (AnalysisModel.ApplicationType == ApplicationType.GalliosAcquisition)
			{
				SetSampleID(0, String.Empty);
				SetSampleID(1, String.Empty);
			}
		}

		/// <summary>
		/// Orphans the gates.
		/// </summary>
		/// <param name="protocol">The protocol.</param>
		private static IList<Gate> OrphanedGates(Protocol protocol)
		{
			List<Gate> gates = protocol.Gates.AllGates.ToList();
			foreach (Sheet sheet in protocol.Sheets)
			{
				foreach (SheetItemNode n in sheet)
				{
					IDefinesGates gs = n.Item as IDefinesGates;
					if (gs != null)
						gates.RemoveAll(g => gs.VisibleGates.Contains(g));
				}
			}
			return gates;
		}

		/// <summary>
		/// Sets the calibration factor.
		/// </summary>
		/// <param name="value">The calibration factor to associate or 0 to clear.</param>
		internal void SetCalibrationFactor(int value)
		{
			if (value < 0)
			{
				throw new ArgumentOutOfRangeException("value");
			}
			// Zero is stored as the "NOT SET" marker, which the CalibrationFactor getter reads
			// back as 0.
			if (value == 0)
			{
				_DataSet.Metadata["@ABSCALFACTOR"] = "NOT SET";
			}
			else
			{
				_DataSet.Metadata["@ABSCALFACTOR"] = Invariant.ToString(value);
			}
		}

		/// <summary>
		/// Sets the SampleID.
		/// </summary>
		/// <param name="index">index of the SampleID.</param>
		/// <param name="value">The sampleid associated with the index</param>
		internal void SetSampleID(int index, string value)
		{
			if (index < 0 || index >= 2)
			{
				throw new ArgumentOutOfRangeException("index");
			}
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}
			// Index 0 maps to the key @SAMPLEID1 and index 1 to @SAMPLEID2.
			string key = Invariant.Format("@SAMPLEID{0}", index + 1);
			_DataSet.Metadata[key] = value;
		}

		/// <summary>
		/// owner must not be null. The entry takes its Analysis from owner, which also marks the
		/// entry as not disposed.
		/// </summary>
		public WorklistEntry(Worklist owner)
		{
			if(owner == null)
			{
				throw new ArgumentNullException("owner");
			}
			_Analysis = owner.Analysis;
			// An empty bit field, so every flag starts as false.
			_BitField = new BitField(new int[0]);
			_Children = new Worklist(this);
			_CompensationAlgorithm = CompensationAlgorithm.None;
			_ComponentType = ComponentType.None;
			_ContainerType = ContainerType.Protocol;
			_ControlDetector = String.Empty;
			_DataSet = new DataSet(this);
			_FileName = String.Empty;
			_OutputFileName = String.Empty;
			_Owner = owner;
			_Protocol = new Protocol(this);
			_UniqueId = Guid.NewGuid();
			InitializeCalibrationFactor();
			InitializeSampleID();
		}

		public Protocol CreateProtocolWithoutQCSheet(Protocol protocol)
		{
			WorklistEntry source = protocol.Owner.Owner.Owner != null ? protocol.Owner.Owner.Owner : protocol.Owner;
			Protocol target = new Protocol(source, true);
			protocol.CopyQCTemplateTo(target, false);			

			return target;
		}

		public Protocol CreateProtocolWithoutQCSheet(Protocol protocol, WorklistEntry entry)
		{
			WorklistEntry source = protocol.Owner.Owner.Owner != null ? protocol.Owner.Owner.Owner : protocol.Owner;
			Protocol target = new Protocol(source, true);
			protocol.CopyQCTemplateTo(target, false);

			DataSetRef businessDSRef = target.DataSetRefs.ToList().Find(d => d.DataSet == entry.DataSet);
			SynchronizeProtocolDataSetRef(target, businessDSRef);
			return target;
		}

		public Protocol CreateProtocolWithQCSheet(Protocol protocol, DataSetRef dsRef)
		{
			WorklistEntry source = protocol.Owner.Owner.Owner != null ? protocol.Owner.Owner.Owner : protocol.Owner;
			Protocol target = new Protocol(source, true);
			protocol.CopyQCTemplateTo(target, true);

			// get business DSRef by Dataset
			DataSetRef businessDSRef = target.DataSetRefs.ToList().Find(d => d.DataSet == dsRef.DataSet);
			SynchronizeProtocolDataSetRef(target, businessDSRef);
			return target;
		}

		public void CreateUnLockedProtocol(Protocol currentProtocol, Protocol compositeProtocol)
		{
			WorklistEntry source = compositeProtocol.Owner.Owner.Owner != null ? compositeProtocol.Owner.Owner.Owner : compositeProtocol.Owner;
			_UnLockedProtocol = new Protocol(source, true);
			currentProtocol.CopyQCCurrentTo(_UnLockedProtocol);

			DataSetRef businessDSRef = _UnLockedProtocol.DataSetRefs.ToList().Find(d => d.DataSet == this.DataSet);
			SynchronizeProtocolDataSetRef(_UnLockedProtocol, businessDSRef);
		}

		public void CreateTemplateProtocol(Protocol source)
		{
			Protocol target = CreateProtocolWithoutQCSheet(source);
			_TemplateProtocol = target;
		}

		/// <summary>
		/// Builds a copy of the template protocol retargeted to syncEntry's data set. The stored
		/// template is first backed up, then mutated to do the retargeting, and finally replaced by
		/// the backup trimmed to one data set ref.
		/// </summary>
		public Protocol GetTemplateProtocol(WorklistEntry syncEntry)
		{
			if (_TemplateProtocol != null)
			{
				Protocol protocolBackup = new Protocol(_TemplateProtocol.Owner, true);
				_TemplateProtocol.DataSetRefs.Add();
				_TemplateProtocol.CopyQCTemplateTo(protocolBackup, false);

				Protocol templateProtocol = new Protocol(_TemplateProtocol.Owner, true);
				// The data set ref is looked up after Add, so the ref list includes the one
				// appended just above.
				DataSetRef businessDSRef = _TemplateProtocol.DataSetRefs.ToList().Find(d => d.DataSet == syncEntry.DataSet);
				SynchronizeProtocolDataSetRef(_TemplateProtocol, businessDSRef);
				SynchronizeProtocolTime(_TemplateProtocol, businessDSRef);   // rebin requires the synchronization of time
				// QC formulas are renumbered to the chosen data set's position.
				UpdateProtocolDataSet(_TemplateProtocol, businessDSRef.Index);
				_TemplateProtocol.CopyQCTemplateTo(templateProtocol, true);

				// clear temporary Protocol (DataSetRef.Count may be Null)
				_TemplateProtocol.Clear();
				_TemplateProtocol = protocolBackup;
				SynchronizeTemplateProtocolDataSetRef(1);

				return templateProtocol;
			}
			else
			{
				return null;
			}
		}

		public WorklistEntry GetParentWorklistEntry()
		{
			// Returns the composite entry that contains this one, or null when the worklist is not
			// owned by an entry.
			return Owner != null ? Owner.Owner : null;
		}

		public static bool ProtocolIsChanged(Protocol protocol1, Protocol protocol2)
		{
			return !(protocol1.PartialEquals(protocol2));
		}

		public void ClearUnLockedProtocol()
		{
			if(_UnLockedProtocol != null)
				_UnLockedProtocol.Clear();
			_UnLockedProtocol = null;
		}

		public void ClearTemplateProtocol()
		{
			if(_TemplateProtocol != null)
			{
				// The QC data set refs are cleared before the protocol itself is cleared.
				TemplateProtocol.DataSetRefs.ClearQC();
				TemplateProtocol.Clear();
			}
			_TemplateProtocol = null;
		}

		public void UpdateUnLockedProtocol(Protocol compositeProtocol)
		{
			if (UnLockedProtocol == null)
				return;

			// A ref is appended before copying so that the composite's QC content has a slot. The
			// refs are then pointed at this entry's data set.
			_UnLockedProtocol.DataSetRefs.Add();
			compositeProtocol.CopyQCCurrentTo(_UnLockedProtocol);

			DataSetRef businessDSRef = _UnLockedProtocol.DataSetRefs.ToList().Find(d => d.DataSet == this.DataSet);
			SynchronizeProtocolDataSetRef(_UnLockedProtocol, businessDSRef);
		}

		public void SetCurrentProtocol(Protocol setProtocol, Protocol compositeProtocol, IEnumerable<Sheet> existedQCSheet, int selectedSheetIndex)
		{
			WorklistEntry source = compositeProtocol.Owner.Owner.Owner != null ? compositeProtocol.Owner.Owner.Owner : compositeProtocol.Owner;
			Protocol compositeproPro = new Protocol(source, true);
			compositeProtocol.CopyQCCurrentTo(compositeproPro);
			setProtocol.CopyQCCurrentTo(_Protocol);
			IEnumerable<Sheet> compositeproSheets = compositeproPro.Sheets.Where<Sheet>(s => s.IsQCPlotSheet);
			_Protocol.Sheets.AddExsitedQCSheet(compositeproSheets, compositeproPro.Sheets._NextID);

			if (selectedSheetIndex < _Protocol.Sheets.Count)
				_Protocol.Sheets.SelectedSheet = _Protocol.Sheets[selectedSheetIndex];

			_Protocol.CustomQCList.Clear();
			foreach (CustomQCIndex customQCIndex in compositeproPro.CustomQCList)
			{
				_Protocol.CustomQCList.Add(customQCIndex);
			}

			int index = FindProtocolDataset(setProtocol);
			UpdateProtocolDataSet(_Protocol, index);
		}

		private int FindProtocolDataset(Protocol setProtocol)
		{
			// The last gate enumerated decides the index. Without gates, the first event display
			// or overlay layer on a QC template sheet decides it, and 0 is the fallback.
			int protocolDataSet = -1;
			foreach (Gate gate in setProtocol.Gates.AllGates)
			{
				protocolDataSet = gate.DataSetRef.Index;
			}
			if (protocolDataSet != -1)
			{
				return protocolDataSet;
			}
			foreach (Sheet sheet in setProtocol.Sheets)
			{
				if (sheet.IsQCTemplatePlotSheet)
				{
					foreach (SheetItemNode n in sheet)
					{
						SheetItem item = n.Item;
						if (item is IDisplaysEvents)
						{
							IDisplaysEvents displaysEvents = item as IDisplaysEvents;
							return displaysEvents.DataSetRef.Index;
						}
						else if (n.Item is OverlaySheetItem)
						{
							OverlaySheetItem overlayItem = n.Item as OverlaySheetItem;
							List<OverlayLayer> list = new List<OverlayLayer>();
							list.AddRange(overlayItem.OverlayLayers.ToList<OverlayLayer>());
							foreach (OverlayLayer ov in list)
							{
								return ov.DataSetRef.Index;
							}
						}
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// When datasets are deleted or inserted, need to update protocol.
		/// </summary>
		/// <param name="_Protocol"></param>
		/// <param name="_DataSetIndex"></param>
		private void UpdateProtocolDataSet(Protocol _Protocol, int _DataSetIndex)
		{
			foreach (Sheet sheet in _Protocol.Sheets)
			{
				if (!sheet.IsQCTemplatePlotSheet)
					continue;

				foreach (SheetItemNode n in sheet)
				{
					SheetItem item = n.Item;
					if (item is InformationSheetItem)
					{
						InformationSheetItem info = item as InformationSheetItem;
						foreach (InformationSheetItemRow row in info)
						{
							string oldFrom = row[0];
							string oldTo = row[1];
							// Data set references in the formulas are one-based, hence the +1. For
							// example, index 2 is written as data set 3.
							string newFrom = info.InterpreterContext.RenumberQCDataSet(oldFrom, _DataSetIndex + 1);
							string newTo = info.InterpreterContext.RenumberQCDataSet(oldTo, _DataSetIndex + 1);
							row[0] = newFrom;
							row[1] = newTo;
						}
					}
					if (item is InformationExSheetItem)
					{
						InformationExSheetItem info = item as InformationExSheetItem;
						for (int i = 0; i < info.RowCount; i++)
						{
							// For each cell.
							for (int j = 0; j < info.ColumnCount; j++)
							{
								string oldValue = info.GetCellValue(i, j);
								string newValue = info.InterpreterContext.RenumberQCDataSet(oldValue, _DataSetIndex + 1);
								info.UpdateCellValue(i, j, newValue);
							}
						}
					}
				}
			}
		}

		public void SynchronizeTemplateProtocolDataSetRef(DataSetRef dsRef)
		{
			List<DataSetRef> dsRefList = TemplateProtocol.DataSetRefs.ToList();
			// Iterates backwards so that removing by index does not shift entries not yet visited.
			// Only refs whose index equals dsRef's are kept.
			for (int i = dsRefList.Count - 1; i >= 0; --i)
			{
				if (!(DataSetRef.IndexEquals(dsRefList[i], dsRef)))
					TemplateProtocol.DataSetRefs.RemoveIndex(i);
			}
		}

		public void SynchronizeTemplateProtocolDataSetRef(int count)
		{
			List<DataSetRef> dsRefList = TemplateProtocol.DataSetRefs.ToList();
			// Keeps the first count refs. For example, with 3 refs and count 1, indices 2 and 1
			// are removed.
			for (int i = dsRefList.Count - 1; i >= count; --i)
			{
				TemplateProtocol.DataSetRefs.RemoveIndex(i);
			}
		}

		public void SynchronizeUnLockedProtocolDataSetRef()
		{
			DataSetRef businessDSRef = _UnLockedProtocol.DataSetRefs.ToList().Find(d => d.DataSet == this.DataSet);
			SynchronizeProtocolDataSetRef(_UnLockedProtocol, businessDSRef);
		}

		/// <summary>
		/// Sets the TimeStep And TimeRange according to the Dataset's backup protocol.
		/// </summary>
		private void SynchronizeProtocolTime(Protocol backupProtocol, DataSetRef dsRef)
		{
			List<IDisplaysEvents> sheetDisplays = new List<IDisplaysEvents>();
			foreach (Sheet sheet in backupProtocol.Sheets)
			{
				if (sheet.IsQCTemplatePlotSheet)
				{
					foreach (SheetItemNode n in sheet)
					{
						if (n.Item is IDisplaysEvents)
						{
							sheetDisplays.Add(n.Item as IDisplaysEvents);
						}
					}
				}
			}
			foreach (IDisplaysEvents disPlayItem in sheetDisplays)
			{
				TransformationPlotSheetItem tPlotItem = disPlayItem as TransformationPlotSheetItem;
				if (tPlotItem != null)
				{
					double? backupTimeStep = null;
					Measurement time = backupProtocol.Measurements.ToList().Find(m => m.MeasurementType == SignalMeasurement.Time);
					if (time != null)
						backupTimeStep = time.TimeStep;
					SetGateTimeStepVisitor tVisitor = new SetGateTimeStepVisitor(backupTimeStep, tPlotItem);
					tPlotItem.VisibleGates.VisitAll(tVisitor);
				}
				TransformationPlotSheetItem tPlotTimeItem = disPlayItem as TransformationPlotSheetItem;
				if (tPlotTimeItem != null)
				{
					// If TIME is not available in the current Dataset, SetGateRangeVisitor needs to treat
					// x-axis as linear when loading older protocols.
					bool isTimeLoaded = false;
					// Time counts as loaded only if an enabled Time column has a maximum above 0.
					// Otherwise the range visitor treats the x-axis as linear.
					foreach(DataColumn col in dsRef.DataSet.Columns.Where(c => c.IsEnabled))
					{
						if(col.SourceType == SourceType.Time && col.MaximumValue > 0)
						{
							isTimeLoaded = true;
							break;
						}
					}

					SetGateRangeVisitor rVisitor = new SetGateRangeVisitor(tPlotTimeItem, !isTimeLoaded);
					rVisitor.BeExecutedOnlyOne = true;
					rVisitor.IsTimeLoaded = isTimeLoaded;
					tPlotTimeItem.VisibleGates.VisitAll(rVisitor);
				}
			}
		}

		/// <summary>
		/// Points every display, overlay layer, boolean gate and displayed gate of the QC template
		/// sheets at dsRef. It then rebinds input gates by name within dsRef and adds any missing
		/// measurements.
		/// </summary>
		private void SynchronizeProtocolDataSetRef(Protocol backupProtocol, DataSetRef dsRef)
		{
			List<IDisplaysEvents> sheetDisplays = new List<IDisplaysEvents>();
			List<OverlayLayer> overlayLayer = new List<OverlayLayer>();

			foreach (Sheet sheet in backupProtocol.Sheets)
			{
				if (sheet.IsQCTemplatePlotSheet)
				{
					foreach (SheetItemNode n in sheet)
					{
						if (n.Item is IDisplaysEvents)
						{
							sheetDisplays.Add(n.Item as IDisplaysEvents);
						}
						else if (n.Item is OverlaySheetItem)
						{
							OverlaySheetItem ov = n.Item as OverlaySheetItem;
							overlayLayer.AddRange(ov.OverlayLayers.ToList<OverlayLayer>());
						}
					}
				}
			}

			List<BooleanGate> bGate = backupProtocol.Gates.AllGates.OfType<BooleanGate>().ToList();
			for (int i = bGate.Count() - 1; i >= 0; --i)
			{
				BooleanGate ga = bGate[i];
				if (ga.DataSetRef != dsRef)
					ga.DataSetRef = dsRef;
			}

			for (int i = overlayLayer.Count - 1; i >= 0; --i)
			{
				OverlayLayer overlay = overlayLayer[i];
				if (overlay.DataSetRef != dsRef)
					overlay.DataSetRef = dsRef;
			}

			foreach (IDisplaysEvents sd in sheetDisplays)
			{
				if (sd.DataSetRef != dsRef)
				{
					sd.DataSetRef = dsRef;
					IDefinesGates iGate = sd as IDefinesGates;
					if (iGate != null)
					{
						foreach (Gate g in iGate.VisibleGates)
						{
							g.DataSetRef = dsRef;
						}
					}
				}
			}

			GateList gl = backupProtocol.Gates;
			UpdateGateReferenceVisitor gv = new UpdateGateReferenceVisitor(dsRef);
			InstantiateMissingMeasurementsVisitor iv = new InstantiateMissingMeasurementsVisitor();
			foreach (IDisplaysEvents ds in sheetDisplays)
			{
				IDisplaysGatedEvents ds1 = ds as IDisplaysGatedEvents;
				if (ds1 != null)
				{
					if (ds1.InputGate != null)
					{
						// Runs after the data set refs have been retargeted, so the lookup finds
						// the gate with the same name under the new ref.
						ChangeInputGate(ds1, gl.Find(dsRef, ds1.InputGate.Name));
					}
				}
				SheetItem si = ds as SheetItem;
				if (si != null)
				{
					si.Accept(gv);
					si.Accept(iv);
				}
			}

			foreach (OverlayLayer overlay in overlayLayer)
			{
				overlay.Owner.Owner.Accept(iv);
			}
		}

		/// <summary>
		/// The new input gate also becomes the input of every gate the item shows, so that the
		/// gates stay in step with the item.
		/// </summary>
		private void ChangeInputGate(IDisplaysGatedEvents gatedItem, Gate newInputGate)
		{
			gatedItem.InputGate = newInputGate;
			IDefinesGates idGate = gatedItem as IDefinesGates;
			if (idGate != null)
			{
				foreach (Gate gate in idGate.VisibleGates)
				{
					gate.InputGate = newInputGate;
				}
			}
		}

		#region IDisposable Members

		/// <summary>
		/// Disposes this instance.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		#region IEquatable<WorklistEntry> Members

		/// <summary>
		/// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
		/// </summary>
		/// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
		/// <returns>
		///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
		/// </returns>
		public override bool Equals(object obj)
		{
			return Equals(obj as WorklistEntry);
		}

		/// <summary>
		/// Returns true if this worklist entry is equal to another worklist entry.
		/// </summary>
		/// <param name="other">The other worklist entry.</param>
		/// <returns></returns>
		public bool Equals(WorklistEntry other)
		{
			CheckNotDisposed();
			if(other == null)
			{
				return false;
			}
			other.CheckNotDisposed();
			// The template and unlocked protocols must both be absent or equal before the
			// remaining fields are compared. UniqueId and LoadedVersion are never compared.
			if(_TemplateProtocol == null)
			{
				if(other._TemplateProtocol != null)
				{
					return false;
				}
			}
			else
			{
				bool templateProtocolEqual = _TemplateProtocol.Equals(other._TemplateProtocol);
				if(templateProtocolEqual == false)
				{
					return false;
				}
			}
			if(UnLockedProtocol == null)
			{
				if(other.UnLockedProtocol != null)
				{
					return false;
				}
			}
			else
			{
				bool unlockedProtocolEqual = UnLockedProtocol.Equals(other.UnLockedProtocol);
				if(unlockedProtocolEqual == false)
				{
					return false;
				}
			}
			return
				Object.Equals(_BitField, other._BitField) &&
				Object.Equals(_Children, other._Children) &&
				Object.Equals(_CompensationAlgorithm, other._CompensationAlgorithm) &&
				Object.Equals(_ComponentType, other._ComponentType) &&
				Object.Equals(_ContainerType, other._ContainerType) &&
				Object.Equals(_ControlDetector, other._ControlDetector) &&
				Object.Equals(_DataSet, other._DataSet) &&
				Object.Equals(_FileName, other._FileName) &&
				Object.Equals(_Location, other._Location) &&
				Object.Equals(_OutputEventCount, other._OutputEventCount) &&
				Object.Equals(_OutputFileName, other._OutputFileName) &&
				Object.Equals(_Protocol, other._Protocol);
		}

		#endregion

		/// <summary>
		/// Finds the DataSet by the specified index.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <returns>The data set or null if not found.</returns>
		public DataSet FindDataSet(int index)
		{
			CheckNotDisposed();
			// For a composite entry, index selects a child's data set. A simple entry answers only
			// index 0, with its own data set.
			if(_Children.Count > 0)
			{
				if(index < 0 || index >= _Children.Count)
				{
					return null;
				}
				return _Children[index]._DataSet;
			}
			return index == 0 ? _DataSet : null;
		}

		/// <summary>
		/// Gets all the datasets in this worklist.
		/// </summary>
		/// <returns></returns>
		public IList<DataSet> GetAllDataSets()
		{
			IList<DataSet> dataSets = new List<DataSet>();
			CheckNotDisposed();
			if(_Children.Count > 0)
			{
				for(int i = 0; i < _Children.Count; i++)
				{
					dataSets.Add(_Children[i]._DataSet);
				}
			}
			else
			{
				dataSets.Add(_DataSet);
			}
			return dataSets;
		}

		/// <summary>
		/// Gets the hash code.
		/// </summary>
		/// <returns>A 32-bit signed integer hash code.</returns>
		public override int GetHashCode()
		{
			CheckNotDisposed();
			// This is an XOR of the same fields Equals compares, apart from the optional
			// protocols.
			return
				_BitField.GetHashCode() ^
				_Children.GetHashCode() ^
				_CompensationAlgorithm.GetHashCode() ^
				_ComponentType.GetHashCode() ^
				_ContainerType.GetHashCode() ^
				_ControlDetector.GetHashCode() ^
				_DataSet.GetHashCode() ^
				_FileName.GetHashCode() ^
				_Location.GetHashCode() ^
				_OutputEventCount.GetHashCode() ^
				_OutputFileName.GetHashCode() ^
				_Protocol.GetHashCode();
		}

		/// <summary>
		/// Returns the SampleID associated with the specified index.
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public string GetSampleID(int index)
		{
			CheckNotDisposed();
			if (index < 0 || index >= 2)
			{
				throw new ArgumentOutOfRangeException("index");
			}
			String key = Invariant.Format("@SAMPLEID{0}", index + 1);
			if (_DataSet.Metadata.ContainsKey(key))
			{
				return _DataSet.Metadata[key];
			}
			else
			{
				return String.Empty;
			}
		}

		/// <summary>
		/// Throws an exception if value is not a valid file name.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>Exception which is not thrown. (For Silverlight.)</returns>
		/// <exception cref="System.ArgumentNullException">Thrown if value is null.</exception>
		/// <exception cref="System.ArgumentException">Thrown if value contains leading or trailing whitespace.</exception>
		public static Exception IsValidFileName(string value)
		{
			// Returns the exception instead of throwing it, so that callers choose whether to
			// throw. A null value or one with leading or trailing whitespace is rejected, for
			// example " a.fcs".
			if (value == null)
			{
				return new ArgumentNullException("value");
			}
			if (value != value.Trim())
			{
				return new ArgumentException("value contains leading or trailing whitespace");
			}
			return null;
		}

		/// <summary>
		/// Examines gate definitions and replaces an invalid measurement name with another.
		/// </summary>
		/// <param name="index">The index of the data set ref that this method should be applied to.</param>
		/// <param name="from">The from.</param>
		/// <param name="to">To.</param>
		/// <remarks>
		/// In order to perform the replacement, the specified measurements should belong to the data set ref's
		/// protocol.
		/// </remarks>
		public void ReplaceInvalidMeasurement(int index, string from, string to)
		{
			if (index < 0)
			{
				throw new ArgumentOutOfRangeException("index");
			}
			DataSetRef dsRef = this.Protocol.DataSetRefs.Find(index);
			if (dsRef == null)
			{
				throw new ArgumentOutOfRangeException("index");
			}
			if (from == null)
			{
				throw new ArgumentNullException("from");
			}
			if (to == null)
			{
				throw new ArgumentNullException("to");
			}
			// Replacing a name with itself, under the measurement name comparer, does nothing.
			if (Measurement.NameComparer.Equals(from, to) == false)
			{
				Protocol protocol = dsRef.Protocol;
				Measurement thisMeasurement = protocol.Measurements[from];
				Measurement thatMeasurement = protocol.Measurements[to];
				if (thisMeasurement == null || thatMeasurement == null)
				{
					throw new NotSupportedException("Must specify existing old and new measurements");
				}
				ChangeMeasurementVisitor visitor = new ChangeMeasurementVisitor(dsRef, thisMeasurement, thatMeasurement);
				this.Protocol.Sheets.VisitAll(visitor);
				// Gates that are not visible on any sheet are visited directly, because the sheet
				// visit above misses them.
				foreach (Gate gate in OrphanedGates(this.Protocol))
				{
					gate.Accept(visitor);
				}
				protocol.RemoveUnusedMeasurements();
			}
		}

		public KaluzaMessage ReplaceDataColumns(WorklistEntry source)
		{
			if(source == null)
			{
				throw new ArgumentNullException("source");
			}

			// Only non-disabled columns are compared. Counts and names are all validated before
			// anything changes, so a failure returns a message and leaves the columns untouched.
			// null means success.
			int sourceColumnCount = source.DataSet.Columns.Count(C => C.State != DataColumnState.Disabled);
			int targetColumnCount = DataSet.Columns.Count(C => C.State != DataColumnState.Disabled);
			if(sourceColumnCount != targetColumnCount)
			{
				return ModelMessages.ReplaceDataColumnsSize(sourceColumnCount, source.DataSet.DisplayName, targetColumnCount, DataSet.DisplayName);
			}
			Dictionary<DataColumn, int> replace = new Dictionary<DataColumn, int>();
			foreach(DataColumn sourceColumn in source.DataSet.Columns.Where(C => C.State != DataColumnState.Disabled))
			{
				int targetIndex = DataSet.Columns.IndexOfName(sourceColumn.Name);
				if(targetIndex == -1)
				{
					return ModelMessages.ReplaceDataColumnsName(source.DataSet.DisplayName, DataSet.DisplayName);
				}
				replace.Add(sourceColumn, targetIndex);
			}
			// All column updates are raised as one DataSetChanged notification.
			using(StartBatchUpdate(SyncReason.DataSetChanged))
			{
				foreach(DataColumn sourceColumn in replace.Keys)
				{
					DataColumn targetColumn = DataSet.Columns[replace[sourceColumn]];
					targetColumn.Description = sourceColumn.Description;
					targetColumn.Detector = sourceColumn.Detector;
					targetColumn.SignalMeasurement = sourceColumn.SignalMeasurement;
					targetColumn.SourceType = sourceColumn.SourceType;
					targetColumn.State = sourceColumn.State;
				}
			}
			return null;
		}

		/// <summary>
		/// Only a non-composite entry can be exported. The caller owns the returned writer. $FIL
		/// holds just the file name, without the directory.
		/// </summary>
		public IFcsEventWriter ExportFcsFile(string path, FileMode mode)
		{
			if (_Children.Count > 0)
			{
				throw new NotSupportedException("An FCS file cannot be created for a composite worklist entry.");
			}
			IFcsWriter fcsFile = FcsWriter.Create(path, mode);
			fcsFile.SetKeywordValue("$FIL", Path.GetFileName(path));
			fcsFile.SetKeywordsFromProtocol(_Protocol);
			return fcsFile;
		}

		/// <summary>
		/// Starts the batch update.
		/// </summary>
		public IDisposable StartBatchUpdate(SyncReason reason)
		{
			// If there are nested WorklistEntries, we need to only handle the outermost one.
			WorklistEntry entry = this;
			// Walks up through parent entries (Owner is the containing Worklist, and Owner.Owner
			// is that worklist's entry) so that only the outermost entry holds the session.
			while(entry.Owner.Owner != null)
			{
				entry = entry.Owner.Owner;
			}

			// A session is already open somewhere up the chain, so this nested call returns null.
			// A using statement accepts null and then does nothing on exit, so only the outermost
			// batch raises a notification when it is disposed.
			if(entry._ActiveSyncSession != null)
			{
				return null;
			}
			// The session records the entry that started it (this), not the root. The notification
			// therefore reports the inner entry, while the root's field is the one cleared on
			// dispose.
			entry._ActiveSyncSession = new SyncSession(this, reason);
			return entry._ActiveSyncSession;
		}

		public SyncReason SyncReason
		{
			get
			{
				WorklistEntry entry = this;
				while(entry.Owner.Owner != null)
				{
					entry = entry.Owner.Owner;
				}
				return entry._ActiveSyncSession == null ? SyncReason.None : entry._ActiveSyncSession.Reason;
			}
		}

		#region SyncSession Class

		private sealed class SyncSession : IDisposable
		{
			internal readonly WorklistEntry Entry;
			internal readonly SyncReason Reason;

			internal SyncSession(WorklistEntry entry, SyncReason reason)
			{
				Entry = entry;
				Reason = reason;
			}

			#region IDisposable Members

			public void Dispose()
			{
				WorklistEntry entry = Entry;
				while(entry.Owner.Owner != null)
				{
					entry = entry.Owner.Owner;
				}
				// Each change reason notifies the application strategy and then falls through to
				// DisableUpdates, which only ends the session. A reason not listed here, such as
				// None, throws.
				switch(Reason)
				{
					case SyncReason.DataSetChanged:
						AnalysisModel.ApplicationStrategy.DataSetChanged(Entry);
						goto case SyncReason.DisableUpdates;
					case SyncReason.ProtocolChanged:
						AnalysisModel.ApplicationStrategy.ProtocolChanged(Entry);
						goto case SyncReason.DisableUpdates;
					case SyncReason.WorklistEntryChanged:
						AnalysisModel.ApplicationStrategy.WorklistEntryChanged(Entry);
						goto case SyncReason.DisableUpdates;
					case SyncReason.DisableUpdates:
						// The session is cleared on the root entry found above, which is the same
						// entry StartBatchUpdate stored it on, so the next StartBatchUpdate call
						// can open a new session.
						entry._ActiveSyncSession = null;
						break;
					default:
						throw new NotImplementedException();
				}
			}

			#endregion
		}

		#endregion
	}
}
