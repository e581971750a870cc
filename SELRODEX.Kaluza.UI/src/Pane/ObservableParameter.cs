/*
 * Wraps one parameter's display values (name, description, detector, signal measurement, source
 * type, validity, loaded and enable flags, validation state) as change-notifying properties for a
 * data-bound editing UI. An instance can be built from a DataColumn, a Measurement, another
 * instance or explicit values. Each setter raises PropertyChanged only when the stored value
 * actually differs, so CopyFrom onto a bound instance notifies only for the fields that changed.
 * IsEqualTo compares every field, including the contents of the validation state, so a caller can
 * tell whether an existing item needs CopyFrom at all.
 */
using System;
using System.ComponentModel;

using SELRODEX.Kaluza.Model;

using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Pane {
	/// <summary>
	/// Class used to simplefy UI component for parameter editing.
	/// </summary>
	public class ObservableParameter : INotifyPropertyChanged {

		#region Construction
    public event PropertyChangedEventHandler PropertyChanged;
    private void OnPropertyChanged(PropertyChangedEventArgs e) {
      if (PropertyChanged != null)
        PropertyChanged(this, e);
    }

    /// <summary>
    /// IsValid is always true here, IsLoaded follows the column's enabled flag, and CanEnable is
    /// false only when the column state is Hidden.
    /// </summary>
    public ObservableParameter(DataColumn column) {
      _Description = column.Description;
			_Name = column.Name;
			_Detector = column.Detector;
			_SignalMeasurement = column.SignalMeasurement;
			_SourceType = column.SourceType;
			_IsValid = true;
			_IsLoaded = column.IsEnabled;
			_CanEnable = (column.State != DataColumnState.Hidden);
			this.ParameterType = column.ColumnType;
		}

    /// <summary>
    /// A measurement is always treated as loaded, enableable and of type Raw; detector name and
    /// source type are read through measurement.Detector.
    /// </summary>
    public ObservableParameter(Measurement measurement) {
			_Description = measurement.Description;
			_Name = measurement.Name;
			_Detector = measurement.Detector.Name;
			_SignalMeasurement = measurement.MeasurementType;
			_SourceType = measurement.Detector.SourceType;
			_IsValid = measurement.IsValid;
			_IsLoaded = true;
			_CanEnable = true;
			this.ParameterType = DataColumnType.Raw;
		}

    /// <summary>
    /// CopyFrom runs on a fresh instance with no subscribers yet, so its notifications reach no
    /// one.
    /// </summary>
    public ObservableParameter(ObservableParameter other) {
      CopyFrom(other);
    }

		public ObservableParameter(string name, string description, SourceType sourceType, string detector,
			SignalMeasurement signalMeasurement, bool isValid, bool isLoaded, bool canEnable,
			DataColumnType paramType = DataColumnType.Raw ) {
			_Name = name;
			_Description = description;
			_IsValid = isValid;
			_SignalMeasurement = signalMeasurement;
			_SourceType = sourceType;
			_Detector = detector;
			_IsLoaded = isLoaded;
			_CanEnable = canEnable;
			this.ParameterType = paramType;
		}

		/// <summary>
		/// A reference match returns true at once; null or a non-ObservableParameter returns false.
		/// Strings use ==, so the comparison is ordinal and case-sensitive, and ValidationState is
		/// compared by its InputState and ErrorCase rather than by reference.
		/// </summary>
		public bool IsEqualTo(Object value) {
			if (this == value) {
				return true;
			}

			ObservableParameter other = value as ObservableParameter;
			if (other == null)
				return false;

			return other.Description == this.Description
				&& other.Name == this.Name
				&& other.IsValid == this.IsValid
				&& other.IsLoaded == this.IsLoaded
				&& other.CanEnable == this.CanEnable
				&& other.SourceType == this.SourceType
				&& other.Detector == this.Detector
				&& other.SignalMeasurement == this.SignalMeasurement
				&& other.ValidationState.InputState == this.ValidationState.InputState
				&& other.ValidationState.ErrorCase == this.ValidationState.ErrorCase
				&& other.ParameterType == this.ParameterType;
		}

		/// <summary>
		/// Most fields go through their setters so each changed one raises its own notification;
		/// CanEnable has no setter and ParameterType is an auto-property, so those two change
		/// silently.
		/// </summary>
		public void CopyFrom(ObservableParameter copy) {
			this.Description = copy.Description;
			this.Name = copy.Name;
			this.IsValid = copy.IsValid;
			this.SourceType = copy.SourceType;
			this.Detector = copy.Detector;
			this.SignalMeasurement = copy.SignalMeasurement;
			this.ValidationState = copy.ValidationState;
			this.IsLoaded = copy.IsLoaded;
			this._CanEnable = copy.CanEnable;
			this.ParameterType = copy.ParameterType;
		}
		#endregion

    /// <summary>
    /// Auto-property: changes raise no PropertyChanged.
    /// </summary>
    public DataColumnType ParameterType {
      get;
      set;
    }

    private string _Name = "";
		public string Name {
			get { return _Name; }
			set {
				// Ordinal comparison; replacing "" with null counts as a change and notifies.
				if (!String.Equals(_Name, value)) {
					_Name = value;
        	OnPropertyChanged(new PropertyChangedEventArgs("Name"));
				}
			}
		}

		private string _Description = "";
		public string Description {
			get { return _Description; }
			set {
				if (!String.Equals(_Description, value)) {
					_Description = value;
        	OnPropertyChanged(new PropertyChangedEventArgs("Description"));
				}
			}
		}

		private string _Detector = "";
		public string Detector {
			get { return _Detector; }
			set {
				if (!String.Equals(_Detector, value)) {
					_Detector = value;
					OnPropertyChanged(new PropertyChangedEventArgs("Detector"));
				}
			}
		}

		private SourceType _SourceType = SourceType.Unknown;
		public SourceType SourceType {
			get { return _SourceType; }
			set {
				if (_SourceType != value) {
					_SourceType = value;
        	OnPropertyChanged(new PropertyChangedEventArgs("SourceType"));
				}
			}
		}
        
		private SignalMeasurement _SignalMeasurement = SignalMeasurement.Unknown;
		public SignalMeasurement SignalMeasurement {
			get { return _SignalMeasurement; }
			set {
				if (_SignalMeasurement != value) {
					_SignalMeasurement = value;
          OnPropertyChanged(new PropertyChangedEventArgs("SignalMeasurement"));
				}
			}
		}
		
    private bool _IsValid;
    public bool IsValid {
      get { return _IsValid; }
      // Private setter: only the constructors and CopyFrom change validity.
      private set {
        if (_IsValid != value) {
          _IsValid = value;
          OnPropertyChanged(new PropertyChangedEventArgs("IsValid"));
			}
      }
    }
        
    private bool _IsLoaded;
    public bool IsLoaded {
      get { return _IsLoaded; }
      set {
        if (_IsLoaded != value) {
          _IsLoaded = value;
          OnPropertyChanged(new PropertyChangedEventArgs("IsLoaded"));
        }
      }
    }

    /// <summary>
    /// Read-only; written only by the constructors and CopyFrom, never with a notification.
    /// </summary>
    private bool _CanEnable;
    public bool CanEnable {
      get { return _CanEnable; }
    }
    
		/// <summary>
		/// Starts as Okay with no error until someone assigns a validation result.
		/// </summary>
		private ValidationState _ValidationState = new ValidationState(InputState.Okay, ErrorCase.None);
    public ValidationState ValidationState {
      get { return _ValidationState; }
      set {
        // Content comparison means assigning a new but equal ValidationState neither replaces the
        // stored object nor notifies.
        if (!_ValidationState.IsEqualTo(value)) {
          _ValidationState = value;
          OnPropertyChanged(new PropertyChangedEventArgs("ValidationState"));
        }
      }
    }
  }
}
