/*
 * Two view-model classes for a parameter statistics grid, both raising INotifyPropertyChanged so
 * bindings refresh. ParameterStatisticsGridRow holds one row: a selected flag, a parameter name
 * and nine boolean flags, one per statistic. ParameterStatisticsGridColumn holds nine matching
 * "Checked" flags for the column-level state. Both classes map integer values of
 * StatisticsGridColumnType to their flags through paired get/set switch methods, so a caller can
 * read or write a flag by column index instead of by property name. Each flag setter raises
 * PropertyChanged only when the stored value actually changes.
 */
using System;
using System.ComponentModel;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// One grid row: a parameter name plus a flag for each statistic column, each flag reachable
    /// either by property or by column index.
    /// </summary>
    public class ParameterStatisticsGridRow : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for RowSelected; its setter notifies only on a real change, so assigning
        /// the same value twice raises nothing.
        /// </summary>
        private bool rowSelected;
        public bool RowSelected
        {
            get { return this.rowSelected; }
            set
            {
                if (this.rowSelected != value)
                {
                    this.rowSelected = value;
                    this.OnPropertyChanged("RowSelected");
                }
            }
        }

        /// <summary>
        /// Plain auto-property: unlike the flags, changing it raises no PropertyChanged, so a bound
        /// view only shows the value present when it read the row.
        /// </summary>
        public string ParameterName
        { get; set; }

        /// <summary>
        /// Statistic flags follow one pattern: a private field and a setter that compares before
        /// storing and notifying. The string passed to OnPropertyChanged must equal the property
        /// name exactly, or bindings to that property will not refresh.
        /// </summary>
        private bool meanStatistics;
        public bool MeanStatistics
        {
            get { return this.meanStatistics; }
            set
            {
                if (this.meanStatistics != value)
                {
                    this.meanStatistics = value;
                    this.OnPropertyChanged("MeanStatistics");
                }
            }
        }

        private bool medianStatistics;
        public bool MedianStatistics
        {
            get { return this.medianStatistics; }
            set
            {
                if (this.medianStatistics != value)
                {
                    this.medianStatistics = value;
                    this.OnPropertyChanged("MedianStatistics");
                }
            }
        }

        /// <summary>
        /// Flag that the GMMed column index maps to in GetGridRowStatBoolValue and
        /// SetGridRowStatBoolValue.
        /// </summary>
        private bool _GMStatistics;
        public bool GMStatistics
        {
            get { return this._GMStatistics; }
            set
            {
                if (this._GMStatistics != value)
                {
                    this._GMStatistics = value;
                    this.OnPropertyChanged("GMStatistics");
                }
            }
        }

        private bool _ModeStatistics;
        public bool ModeStatistics
        {
            get { return this._ModeStatistics; }
            set
            {
                if (this._ModeStatistics != value)
                {
                    this._ModeStatistics = value;
                    this.OnPropertyChanged("ModeStatistics");
                }
            }
        }

        private bool _CVStatistics;
        public bool CVStatistics
        {
            get { return this._CVStatistics; }
            set
            {
                if (this._CVStatistics != value)
                {
                    this._CVStatistics = value;
                    this.OnPropertyChanged("CVStatistics");
                }
            }
        }

        private bool _HPCVStatistics;
        public bool HPCVStatistics
        {
            get { return this._HPCVStatistics; }
            set
            {
                if (this._HPCVStatistics != value)
                {
                    this._HPCVStatistics = value;
                    this.OnPropertyChanged("HPCVStatistics");
                }
            }
        }

        private bool _MaxStatistics;
        public bool MaxStatistics
        {
            get { return this._MaxStatistics; }
            set
            {
                if (this._MaxStatistics != value)
                {
                    this._MaxStatistics = value;
                    this.OnPropertyChanged("MaxStatistics");
                }
            }
        }

        private bool _MinStatistics;
        public bool MinStatistics
        {
            get { return this._MinStatistics; }
            set
            {
                if (this._MinStatistics != value)
                {
                    this._MinStatistics = value;
                    this.OnPropertyChanged("MinStatistics");
                }
            }
        }

        /// <summary>
        /// Flag that the StdDev column index maps to in the index-based get/set methods.
        /// </summary>
        private bool _StdStatistics;
        public bool StdStatistics
        {
            get { return this._StdStatistics; }
            set
            {
                if (this._StdStatistics != value)
                {
                    this._StdStatistics = value;
                    this.OnPropertyChanged("StdStatistics");
                }
            }
        }

        /// <summary>
        /// PropertyChanged event to refresh bindings.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// For firing the PropertyChanged event
        /// </summary>
        /// <param name="propertyName"></param>
        private void OnPropertyChanged(string propertyName)
        {
            // With no subscriber attached the event field is null, so a change is stored but
            // nobody is notified.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Integer value of the Mean enum member, exposed for binding; Mean is the first case in
        /// the get/set switches.
        /// </summary>
        public int StatStartIndex
        { get { return ((int)StatisticsGridColumnType.Mean); } }

        /// <summary>
        /// Integer value of the StdDev enum member; StdDev is the last case in the get/set
        /// switches.
        /// </summary>
        public int StatEndIndex
        { get { return ((int)StatisticsGridColumnType.StdDev); } }

        /// <summary>
        /// Every flag field already defaults to false, so these setter calls find no change and
        /// raise no PropertyChanged; their visible effect is only that ParameterName becomes an
        /// empty string rather than null.
        /// </summary>
        public ParameterStatisticsGridRow()
        {
            this.rowSelected = false;
            this.ParameterName = string.Empty;
            this.MeanStatistics = false;
            this.MedianStatistics = false;
            this.ModeStatistics = false;
            this.CVStatistics = false;
            this.GMStatistics = false;
            this.HPCVStatistics = false;
            this.MaxStatistics = false;
            this.MinStatistics = false;
            this.StdStatistics = false;
        }

        /// <summary>
        /// Maps a column index to its flag. For example, passing
        /// (int)StatisticsGridColumnType.Median returns MedianStatistics. Any integer without a
        /// matching case, including negative values, throws ArgumentException with no message.
        /// </summary>
        public bool GetGridRowStatBoolValue(int columnIndex)
        {
            switch (columnIndex)
            {
                case (int)StatisticsGridColumnType.Mean:
                    return this.MeanStatistics;
                case (int)StatisticsGridColumnType.Median:
                    return this.MedianStatistics;
                case (int)StatisticsGridColumnType.GMMed:
                    return this.GMStatistics;
                case (int)StatisticsGridColumnType.Mode:
                    return this.ModeStatistics;
                case (int)StatisticsGridColumnType.CV:
                    return this.CVStatistics;
                case (int)StatisticsGridColumnType.HPCV:
                    return this.HPCVStatistics;
                case (int)StatisticsGridColumnType.Max:
                    return this.MaxStatistics;
                case (int)StatisticsGridColumnType.Min:
                    return this.MinStatistics;
                case (int)StatisticsGridColumnType.StdDev:
                    return this.StdStatistics;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Writes through the public properties rather than the fields, so a changed value raises
        /// PropertyChanged just as a direct property assignment would; a value equal to the current
        /// one raises nothing.
        /// </summary>
        public void SetGridRowStatBoolValue(int columnIndex, bool value)
        {
            switch (columnIndex)
            {
                case (int)StatisticsGridColumnType.Mean:
                    this.MeanStatistics = value;
                    break;
                case (int)StatisticsGridColumnType.Median:
                    this.MedianStatistics = value;
                    break;
                case (int)StatisticsGridColumnType.GMMed:
                    this.GMStatistics = value;
                    break;
                case (int)StatisticsGridColumnType.Mode:
                    this.ModeStatistics = value;
                    break;
                case (int)StatisticsGridColumnType.CV:
                    // CV column index writes CVStatistics.
                    this.CVStatistics = value;                    
                    break;
                case (int)StatisticsGridColumnType.HPCV:
                    this.HPCVStatistics = value;
                    break;
                case (int)StatisticsGridColumnType.Max:
                    this.MaxStatistics = value;
                    break;
                case (int)StatisticsGridColumnType.Min:
                    this.MinStatistics = value;
                    break;
                case (int)StatisticsGridColumnType.StdDev:
                    this.StdStatistics = value;
                    break;
                default:
                    // Unknown column indexes throw instead of being ignored, so a caller cannot
                    // silently write to no flag.
                    throw new ArgumentException();
            }
        }
    }

    /// <summary>
    /// Column-level counterpart of ParameterStatisticsGridRow: the same nine statistics, here as
    /// "Checked" flags, with the same index mapping.
    /// </summary>
    public class ParameterStatisticsGridColumn : INotifyPropertyChanged
    {
        /// <summary>
        /// PropertyChanged event to refresh bindings.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// For firing the PropertyChanged event
        /// </summary>
        /// <param name="propertyName"></param>
        private void OnPropertyChanged(string propertyName)
        {
            // Null when no handler is attached; the change is still stored.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Each Checked flag uses the same compare-then-notify setter as the row flags; the
        /// notified name must match the property name for bindings to update.
        /// </summary>
        private bool meanStatisticsChecked;
        public bool MeanStatisticsChecked
        {
            get { return this.meanStatisticsChecked; }
            set
            {
                if (this.meanStatisticsChecked != value)
                {
                    this.meanStatisticsChecked = value;
                    this.OnPropertyChanged("MeanStatisticsChecked");
                }
            }
        }

        private bool medianStatisticsChecked;
        public bool MedianStatisticsChecked
        {
            get { return this.medianStatisticsChecked; }
            set
            {
                if (this.medianStatisticsChecked != value)
                {
                    this.medianStatisticsChecked = value;
                    this.OnPropertyChanged("MedianStatisticsChecked");
                }
            }
        }

        /// <summary>
        /// Flag that the GMMed column index maps to in GetGridColStatBoolValue and
        /// SetGridColStatBoolValue.
        /// </summary>
        private bool _GMStatisticsChecked;
        public bool GMStatisticsChecked
        {
            get { return this._GMStatisticsChecked; }
            set
            {
                if (this._GMStatisticsChecked != value)
                {
                    this._GMStatisticsChecked = value;
                    this.OnPropertyChanged("GMStatisticsChecked");
                }
            }
        }

        private bool _ModeStatisticsChecked;
        public bool ModeStatisticsChecked
        {
            get { return this._ModeStatisticsChecked; }
            set
            {
                if (this._ModeStatisticsChecked != value)
                {
                    this._ModeStatisticsChecked = value;
                    this.OnPropertyChanged("ModeStatisticsChecked");
                }
            }
        }

        private bool _CVStatisticsChecked;
        public bool CVStatisticsChecked
        {
            get { return this._CVStatisticsChecked; }
            set
            {
                if (this._CVStatisticsChecked != value)
                {
                    this._CVStatisticsChecked = value;
                    this.OnPropertyChanged("CVStatisticsChecked");
                }
            }
        }

        private bool _HPCVStatisticsChecked;
        public bool HPCVStatisticsChecked
        {
            get { return this._HPCVStatisticsChecked; }
            set
            {
                if (this._HPCVStatisticsChecked != value)
                {
                    this._HPCVStatisticsChecked = value;
                    this.OnPropertyChanged("HPCVStatisticsChecked");
                }
            }
        }

        private bool maxStatisticsChecked;
        public bool MaxStatisticsChecked
        {
            get { return this.maxStatisticsChecked; }
            set
            {
                if (this.maxStatisticsChecked != value)
                {
                    this.maxStatisticsChecked = value;
                    this.OnPropertyChanged("MaxStatisticsChecked");
                }
            }
        }

        private bool minStatisticsChecked;
        public bool MinStatisticsChecked
        {
            get { return this.minStatisticsChecked; }
            set
            {
                if (this.minStatisticsChecked != value)
                {
                    this.minStatisticsChecked = value;
                    this.OnPropertyChanged("MinStatisticsChecked");
                }
            }
        }

        /// <summary>
        /// Flag for the StdDev column index.
        /// </summary>
        private bool stdStatisticsChecked;
        public bool StdStatisticsChecked
        {
            get { return this.stdStatisticsChecked; }
            set
            {
                if (this.stdStatisticsChecked != value)
                {
                    this.stdStatisticsChecked = value;
                    this.OnPropertyChanged("StdStatisticsChecked");
                }
            }
        }

        

        /// <summary>
        /// Arguments are applied in declaration order through the setters. For example, passing
        /// true only for stdColChecked leaves every other flag false and sets StdStatisticsChecked
        /// true.
        /// </summary>
        public ParameterStatisticsGridColumn(bool meanColChecked, bool medianColChecked, bool GMColChecked, bool modeColChecked, bool cvColChecked, bool hpcvColChecked, bool maxColChecked, bool minColChecked, bool stdColChecked)
        {
            this.MeanStatisticsChecked = meanColChecked;
            this.MedianStatisticsChecked = medianColChecked;
            this.GMStatisticsChecked = GMColChecked;
            this.ModeStatisticsChecked = modeColChecked;
            this.CVStatisticsChecked = cvColChecked;
            this.HPCVStatisticsChecked = hpcvColChecked;
            this.MaxStatisticsChecked = maxColChecked;
            this.MinStatisticsChecked = minColChecked;
            this.StdStatisticsChecked = stdColChecked;
        }

        /// <summary>
        /// Same index-to-flag mapping as the row's GetGridRowStatBoolValue, reading the Checked
        /// flags instead. An index with no case throws ArgumentException.
        /// </summary>
        public bool GetGridColStatBoolValue(int columnIndex)
        {
            switch (columnIndex)
            {
                case (int)StatisticsGridColumnType.Mean:
                    return this.MeanStatisticsChecked;                    
                case (int)StatisticsGridColumnType.Median:
                    return this.MedianStatisticsChecked;
                case (int)StatisticsGridColumnType.GMMed:
                    return this.GMStatisticsChecked;
                case (int)StatisticsGridColumnType.Mode:
                    return this.ModeStatisticsChecked;
                case (int)StatisticsGridColumnType.CV:
                    return this.CVStatisticsChecked;
                case (int)StatisticsGridColumnType.HPCV:
                    return this.HPCVStatisticsChecked;
                case (int)StatisticsGridColumnType.Max:
                    return this.MaxStatisticsChecked;
                case (int)StatisticsGridColumnType.Min:
                    return this.MinStatisticsChecked;
                case (int)StatisticsGridColumnType.StdDev:
                    return this.StdStatisticsChecked;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Writes through the properties, so a change raises PropertyChanged; an unmatched index
        /// throws ArgumentException and changes nothing.
        /// </summary>
        public void SetGridColStatBoolValue(int columnIndex, bool value)
        {
            switch (columnIndex)
            {
                case (int)StatisticsGridColumnType.Mean:
                    this.MeanStatisticsChecked = value;
                    break;
                case (int)StatisticsGridColumnType.Median:
                    this.MedianStatisticsChecked = value;
                    break;
                case (int)StatisticsGridColumnType.GMMed:
                    this.GMStatisticsChecked = value;
                    break;
                case (int)StatisticsGridColumnType.Mode:
                    this.ModeStatisticsChecked = value;
                    break;
                case (int)StatisticsGridColumnType.CV:
                    this.CVStatisticsChecked = value;
                    break;
                case (int)StatisticsGridColumnType.HPCV:
                    this.HPCVStatisticsChecked = value;
                    break;
                case (int)StatisticsGridColumnType.Max:
                    this.MaxStatisticsChecked = value;
                    break;
                case (int)StatisticsGridColumnType.Min:
                    this.MinStatisticsChecked = value;
                    break;
                case (int)StatisticsGridColumnType.StdDev:
                    this.StdStatisticsChecked = value;
                    break;
                default:
                    throw new ArgumentException();
            }
        }
    }
}
