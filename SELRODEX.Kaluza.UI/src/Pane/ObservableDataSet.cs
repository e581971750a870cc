using System;
using System.ComponentModel;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Model.Properties;
using SELRODEX.Kaluza.UI.Common;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using SELRODEX.Kaluza.UI.Sheet;

namespace SELRODEX.Kaluza.UI.Pane
{
    /// <summary>
    /// Provides an observable version of a data set
    /// </summary>
    public class ObservableDataSet : INotifyPropertyChanged
    {
        /// <summary>
        /// Creates a new ObservableDataSet instance based on the specified data set
        /// </summary>
        public ObservableDataSet(DataSet dataSet)
        {
            // A data set with an empty name is shown under a placeholder name and always counts as
            // valid.
            if (string.IsNullOrEmpty(dataSet.Name))
            {
                _Name = Resources.EmptyDataSet;
                _IsValid = true;
            }
            else
            {
                _Name = dataSet.DisplayName;
                // Validity depends only on whether the display name has an error.
                _IsValid = dataSet.DisplayNameError == null;
            }
        }

        /// <summary>
        /// Creates a new ObservableDataSet instance based on the specified worklist entry
        /// </summary>
        public ObservableDataSet(WorklistEntry parent, int dataSetIndex)
        {
            // An entry without children has one data set, so any index given is forced to 0.
            if (parent.Children.Count == 0)
                dataSetIndex = 0;
            // The index must lie between 0 and Children.Count - 1, for example 0 to 2 for three
            // children.
            if (dataSetIndex < 0 || (parent.Children.Count > 0 && dataSetIndex > parent.Children.Count - 1))
                throw new ArgumentOutOfRangeException("dataSetIndex");
            DataSet dataSet = parent.FindDataSet(dataSetIndex);
            if (string.IsNullOrEmpty(dataSet.Name))
            {
                _Name = Resources.EmptyDataSet;
                _IsValid = true;
            }
            else
            {
                _Name = dataSet.DisplayName;
                _IsValid = dataSet.DisplayNameError == null;
            }
        }

        /// <summary>
        /// Gets the name of the data set as it should be displayed, or empty if this is an empty gate set
        /// </summary>
        public string Name
        {
            get { return _Name; }
            private set
            {
                // The change event is raised only on a real change, which avoids needless
                // refreshes of bound views.
                if (!string.Equals(_Name, value))
                {
                    _Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }private string _Name = "";

        /// <summary>
        /// Gets or sets a flag indicating if this data set is valid and thus should be displayed on pane
        /// </summary>
        public bool IsValid
        {
            get { return _IsValid; }
            set
            {
                if (_IsValid != value)
                {
                    _IsValid = value;
                    OnPropertyChanged("IsValid");
                }
            }
        }private bool _IsValid;

        /// <summary>
        /// Transfers the properties of another data set in to this one
        /// </summary>
        public virtual void CopyFrom(ObservableDataSet other)
        {
            // Going through the property setters raises change notifications for the bound view.
            Name = other.Name;
            IsValid = other.IsValid;       
        }

        /// <summary>
        /// Occurs when a property value changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Provides the information to represent a data set on a color pane
    /// </summary>
    public class ColorPrecedenceDataSet : ObservableDataSet
    {
        /// <summary>
        /// Creates a new color precedence data set instance
        /// </summary>
        public ColorPrecedenceDataSet(WorklistEntry parent, int dataSetIndex, bool loadGates)
            : base(parent, dataSetIndex)
        {
            if (loadGates)
            {
                // This repeats the base constructor's mapping of an index to 0 for an entry
                // without children.
                if (parent.Children.Count == 0)
                    dataSetIndex = 0;
                DataSetRef dataSetRef = parent.Protocol.DataSetRefs.Find(dataSetIndex);
                // The collections stay null when loadGates is false, and the presenter reads gates
                // only from the focused data set.
                _EnabledGates = new System.Collections.ObjectModel.Collection<ObservableGate>();
                _DisabledGates = new System.Collections.ObjectModel.Collection<ObservableGate>();
                List<Gate> gates = parent.Protocol.Gates.GetGatesIn(dataSetRef).ToList();
                for (int g = gates.Count - 1; g >= 0; --g) // Backwards so that quadrants wind up displaying the same order on the color pane as on worklist and report sheets, and for no apparent reason.
                {
                    Gate gate = gates[g];
                    if (gate.IsColorEnabled)
                        _EnabledGates.Add(new ObservableGate(gate));
                    else
                        _DisabledGates.Add(new ObservableGate(gate));
                }
            }
        }
        
        /// <summary>
        /// Transfers the properties of another data set in to this one
        /// </summary>
        public override void CopyFrom(ObservableDataSet other)
        {
            base.CopyFrom(other);
            ColorPrecedenceDataSet that = other as ColorPrecedenceDataSet;
            // ReSharper disable PossibleNullReferenceException
            if (that != null)
            {
                // The collection references are taken over rather than copied, so this instance
                // shares them with the source.
                EnabledGates = that.EnabledGates;
                DisabledGates = that.DisabledGates;
            }
            // ReSharper restore PossibleNullReferenceException
        }

        /// <summary>
        /// Gets the collection of gates that are enabled on this data set
        /// </summary>
        public Collection<ObservableGate> EnabledGates
        {
            get { return _EnabledGates; }
            private set
            {
                if (_EnabledGates != value)
                {
                    _EnabledGates = value;
                    OnPropertyChanged("EnabledGates");
                }
            }
        }private System.Collections.ObjectModel.Collection<ObservableGate> _EnabledGates;

        /// <summary>
        /// Gets the collection of gates that are not enabled on this data set
        /// </summary>
        public Collection<ObservableGate> DisabledGates
        {
            get { return _DisabledGates; }
            private set 
            {
                if (_DisabledGates != value)
                {
                    _DisabledGates = value;
                    OnPropertyChanged("DisabledGates");
                }
            }
        }private System.Collections.ObjectModel.Collection<ObservableGate> _DisabledGates;
    }    

    /// <summary>
    /// Provides an observable version of a gate by its current enablement
    /// </summary>
    public class ObservableGate : INotifyPropertyChanged
    {
        /// <summary>
        /// Creates a new Observable gate instance based on the specified gate
        /// </summary>
        public ObservableGate(Gate gate)
        {
            // A gate snapshot records the data set index so that equality can tell apart
            // same-named gates in different data sets.
            _DataSetIndex = gate.DataSetRef.Index;
            _Name = gate.Name;
            _Color = gate.Color;
            _IsColorEnabled = gate.IsColorEnabled;
            _GateType = gate.GetGateType();
        }

        /// <summary>
        /// Transfers the properties of another gate in to this one
        /// </summary>
        public ObservableGate(ObservableGate other)
        {
            _DataSetIndex = other._DataSetIndex;
            _Name = other.Name;
            _IsColorEnabled = other.IsColorEnabled;          
            _Color = other.Color;
            _GateType = other._GateType;
        }

        /// <summary>
        /// Gets the index, within the protocol, of the data set in which this gate resides
        /// </summary>
        public int DataSetIndex
        {
            get { return _DataSetIndex; }
            set
            {
                if (_DataSetIndex != value)
                {
                    _DataSetIndex = value;
                    OnPropertyChanged("DataSetIndex");
                }
            }
        }
        private int _DataSetIndex;

        /// <summary>
        /// Gets the name of this gate
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set
            {
                if (_Name != value)
                {
                    _Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }
        private string _Name; 

        /// <summary>
        /// Gets or sets the color of this gate
        /// </summary>
        public ColorPattern Color
        {
            get { return _Color; }
            set
            {
                if (_Color != value)
                {
                    _Color = value;
                    OnPropertyChanged("Color");
                }
            }
        }
        private ColorPattern _Color;

        /// <summary>
        /// Gets a flag indicating if this gate is enabled (i.e. can display colors)
        /// </summary>
        public bool IsColorEnabled
        {
            get { return _IsColorEnabled; }
            set
            {
                if (_IsColorEnabled != value)
                {
                    _IsColorEnabled = value;
                    OnPropertyChanged("IsColorEnabled");
                }
            }
        }
        private bool _IsColorEnabled;

        /// <summary>
        /// Gets or sets the type of gate
        /// </summary>
        public GateType GateType
        {
            get { return _GateType; }
            set
            {
                if (_GateType != value)
                {
                    _GateType = value;
                    OnPropertyChanged("GateType");
                }
            }
        }
        private GateType _GateType;

        /// <summary>
        /// Gets a flag indicating if this gate is logically equal to another gate
        /// </summary>
        public bool IsEqualTo(ObservableGate other)
        {
            if (other == null)
                return false;
            // Every displayed field takes part in the comparison, so any visible change makes the
            // collection treat the gate as a different gate.
            return string.Equals(Name, other.Name) && DataSetIndex.Equals(other.DataSetIndex) && Color.Equals(other.Color)
                && IsColorEnabled == other.IsColorEnabled && GateType == other.GateType;
        }

        /// <summary>
        /// Transfers the state of another gate in to this one
        /// </summary>
        public void CopyFrom(ObservableGate other)
        {
            // Each property is assigned through its setter, so only the fields that actually
            // changed raise a notification.
            if (other == null)
                throw new ArgumentNullException("other");
            DataSetIndex = other.DataSetIndex;
            Name = other.Name;
            Color = other.Color;
            IsColorEnabled = other.IsColorEnabled;          
            GateType = other.GateType;
        }

        /// <summary>
        /// Occurs when a property value changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
