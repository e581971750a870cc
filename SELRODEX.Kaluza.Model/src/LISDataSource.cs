/*
 * Collects the entries chosen for export in four observable collections (plots, statistics,
 * keywords, information), gives each new entry a node id from a self-advancing counter and reports
 * every add or removal through two handler delegates. A second group of types forms a
 * statistic-selection tree: scale, then data set, then gate, then per-parameter and population
 * flag sets. At each level the Is...Select methods answer whether any flag below is set, and the
 * Get...Select methods return only the children that have one. A lazily created shared instance
 * holds the three scale roots. SelectStatisticItem describes one picked statistic and its value;
 * AddStatistic stores it on the export entry it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SELRODEX.Kaluza.Model
{
    //Store Item info
    public class LISExportItem
    {
        /// <summary>
        /// Called directly by every Add method after the entry is stored, so ItemAdded must be
        /// assigned before any Add call or a NullReferenceException is thrown.
        /// </summary>
        private AddItemHanlder _ItemAdded;
        public AddItemHanlder ItemAdded
        {
            get { return _ItemAdded; }
            set { _ItemAdded = value; }
        }

        /// <summary>
        /// Called by the Delete methods and ClearInformation with the type of entry removed; it
        /// must be assigned before those calls run.
        /// </summary>
        private DeleteItemHandler _ItemDeleted;
        public DeleteItemHandler ItemDeleted
        {
            get { return _ItemDeleted; }
            set { _ItemDeleted = value; }
        }

        public LISExportItem()
        { }

        #region Private Member
        /// <summary>
        /// -1 means no plot is selected. AddPlot sets it to the new plot's sheet item id and
        /// DeletePlot sets it back to -1.
        /// </summary>
        private int _SelectPlotNodeId = -1;
        /// <summary>
        /// Next value handed out by PlotNodeID. ValueNodeID has its own counter, so a plot entry
        /// and a value entry can receive the same id number.
        /// </summary>
        private int _PlotNodeID = 0;
        private int _ValueNodeID = 0;
        private bool _IsLoaded = false;
        /// <summary>
        /// One collection per export category. Each Add method appends to exactly one of them, and
        /// CopyTo refills another instance's collections from these.
        /// </summary>
        private ObservableCollection<LISNodeItem> _ExportPlots = new ObservableCollection<LISNodeItem>();
        private ObservableCollection<LISNodeItem> _ExportStatistics = new ObservableCollection<LISNodeItem>();
        private ObservableCollection<LISNodeItem> _ExportKeyWords = new ObservableCollection<LISNodeItem>();
        private ObservableCollection<LISNodeItem> _ExportInformations = new ObservableCollection<LISNodeItem>();

        #endregion

        public int SelectPlotNodeId
        {
            get { return _SelectPlotNodeId; }
            set { _SelectPlotNodeId = value; }
        }

        /// <summary>
        /// Builds a plot entry whose value text is the sheet item id, passes it the next
        /// PlotNodeID, selects that sheet item and then notifies ItemAdded. Example: with the
        /// counter at 2, AddPlot("CD4", 57) passes 2 as the node id and "57" as the value, sets
        /// SelectPlotNodeId to 57 and leaves the counter at 3.
        /// </summary>
        public void AddPlot(string Description, int SheetItemNodeId)
        {
            LISNodeItem item = new LISNodeItem("", Description, SheetItemNodeId.ToString(), PlotNodeID);
            item.LISSheetItemNodeID = SheetItemNodeId;
            item.LISItemType = ItemType.PlotItem;
            SelectPlotNodeId = SheetItemNodeId;
            _ExportPlots.Add(item);
            _ItemAdded(ItemType.PlotItem, Description, SheetItemNodeId.ToString());
        }

        /// <summary>
        /// A NaN value is shown as the localized not-available resource text rather than "NaN".
        /// Other values use double.ToString with the current culture. The same display text goes
        /// into the entry and to ItemAdded, and sourceitem is stored on the entry.
        /// </summary>
        public void AddStatistic(string Description, double Value, SelectStatisticItem sourceitem)
        {
            string displayValue = String.Empty;
            if (double.IsNaN(Value))
            {
                displayValue = SELRODEX.Kaluza.Model.Properties.Resources.StatisticsValueNA;
            }
            else
            {
                displayValue = Value.ToString();
            }

            LISNodeItem item = new LISNodeItem("", Description,displayValue , ValueNodeID);
            item.LISItemType = ItemType.StatisticItem;
            item.LISStatisticItemSource = sourceitem;
            _ExportStatistics.Add(item);
            _ItemAdded(ItemType.StatisticItem, Description, displayValue);
        }

        /// <summary>
        /// Follows the AddStatistic pattern, except that the value text is stored as given. The id
        /// comes from the same value counter that statistics and information entries use.
        /// </summary>
        public void AddKeyWord(string Description, string Value, KeyWordItem sourceitem)
        {
            LISNodeItem item = new LISNodeItem("", Description, Value, ValueNodeID);
            item.LISKeyWordItemSource = sourceitem;
            item.LISItemType = ItemType.KeyWordItem;
            _ExportKeyWords.Add(item);
            _ItemAdded(ItemType.KeyWordItem, Description, Value);
        }

        /// <summary>
        /// Adds one entry per key/value row of the sheet item's result list. Each entry is tagged
        /// with the channel and with the owner's ID as its sheet item id, and ItemAdded fires once
        /// per row. A null or empty result list adds nothing and sends no notification. Owner must
        /// be non-null whenever there is at least one row.
        /// </summary>
        public void AddInformation(InformationSheetItem sourceitem, string channel)
        {
            List<InformationSheetItemRowResult> RowsResult = sourceitem.ResultList;
            if (RowsResult == null)
                return;
            foreach (InformationSheetItemRowResult item in RowsResult)
            {
                LISNodeItem LisInfo = new LISNodeItem(channel, item.Key, item.Value, ValueNodeID);
                LisInfo.LISItemType = ItemType.Information;
                LisInfo.LISSheetItemNodeID = sourceitem.Owner.ID;
                _ExportInformations.Add(LisInfo);
                _ItemAdded(ItemType.Information, item.Key, item.Value);
            }
        }
        /// <summary>
        /// Stores a ready-made entry as is, with no new id and no type assigned, and notifies
        /// ItemAdded with an empty description and value.
        /// </summary>
        public void AddInformation(LISNodeItem item)
        {
            _ExportInformations.Add(item);
            _ItemAdded(ItemType.Information, "", "");
        }

        /// <summary>
        /// Empties the information entries and then sends one ItemDeleted for the Information type,
        /// even if the collection was already empty.
        /// </summary>
        public void ClearInformation()
        {
            if (_ExportInformations != null)
            {
                _ExportInformations.Clear();
                _ItemDeleted(ItemType.Information);
            }
        }

        /// <summary>
        /// Removes the first plot with a matching ID. If none matches, Remove receives null and
        /// returns false. Either way the selection resets to -1 and ItemDeleted fires, so only the
        /// return value tells whether anything was removed.
        /// </summary>
        public bool DeletePlot(int ID)
        {
            LISNodeItem item = _ExportPlots.FirstOrDefault(I => I.ID == ID);
            bool result = _ExportPlots.Remove(item);
            SelectPlotNodeId = -1;
            _ItemDeleted(ItemType.PlotItem);
            return result;
        }
        /// <summary>
        /// Works like DeletePlot for keyword entries, but leaves the plot selection untouched;
        /// ItemDeleted fires whether or not a match was found.
        /// </summary>
        public bool DeleteKeyWord(int ID)
        {
            LISNodeItem item = _ExportKeyWords.FirstOrDefault(I => I.ID == ID);
            bool result = _ExportKeyWords.Remove(item);
            _ItemDeleted(ItemType.KeyWordItem);

            return result;
        }
        /// <summary>
        /// Statistic version of DeleteKeyWord; the notification also fires when no entry has the
        /// ID.
        /// </summary>
        public bool DeleteStatistics(int ID)
        {
            LISNodeItem item = _ExportStatistics.FirstOrDefault(I => I.ID == ID);
            bool result = _ExportStatistics.Remove(item);
            _ItemDeleted(ItemType.StatisticItem);
            return result;
        }
        /// <summary>
        /// Unlike the other Delete methods, this returns false at once and sends no notification
        /// when no entry has the ID. Otherwise ItemDeleted receives the removed entry's own
        /// LISItemType rather than a fixed Information type. This matters for entries added through
        /// the overload that takes a prebuilt item, whose type is whatever the caller set.
        /// </summary>
        public bool DeleteInformationItem(int ID)
        {
            LISNodeItem item = _ExportInformations.FirstOrDefault(I => I.ID == ID);
            if (item == null)
                return false;
            bool result = _ExportInformations.Remove(item);
            _ItemDeleted(item.LISItemType);
            return result;
        }
        /// <summary>
        /// Empties the information entries like ClearInformation but sends no ItemDeleted
        /// notification, and always returns true.
        /// </summary>
        public bool ClearInformationItem()
        {
            _ExportInformations.Clear();
            return true;
        }
        /// <summary>
        /// Both times start as the local construction time in the 14-digit year-first
        /// yyyyMMddHHmmss form. They differ only if construction crosses a second boundary or a
        /// caller sets them.
        /// </summary>
        private string _BeginTime = DateTime.Now.ToString("yyyyMMddHHmmss");
        public string BeginTime
        {
            get { return _BeginTime; }
            set { _BeginTime = value; }
        }

        private string _EndTime = DateTime.Now.ToString("yyyyMMddHHmmss");
        public string EndTime
        {
            get { return _EndTime; }
            set { _EndTime = value; }
        }

        public ObservableCollection<LISNodeItem> ExportPlots
        {
            get { return _ExportPlots; }
        }

        public ObservableCollection<LISNodeItem> ExportStatistics
        {
            get { return _ExportStatistics; }
        }

        public ObservableCollection<LISNodeItem> ExportKeyWords
        {
            get { return _ExportKeyWords; }
        }

        public ObservableCollection<LISNodeItem> ExportInformations
        {
            get { return _ExportInformations; }
        }


        private string _SampleID = "";

        public string SampleID
        {
            get { return _SampleID; }
            set { _SampleID = value; }
        }

        private bool _UseFCSSampleID = true;

        public bool UseFCSSampleID
        {
            get { return _UseFCSSampleID; }
            set { _UseFCSSampleID = value; }
        }

        private string _UniversalID = "";

        public string UniversalID
        {
            get { return _UniversalID; }
            set { _UniversalID = value; }
        }

        /// <summary>
        /// Each read returns the current counter and then advances it, so any read, including a
        /// debugger watch, uses up an id: reads from a fresh instance give 0, 1, 2 in turn.
        /// </summary>
        public int PlotNodeID
        {
            get { return _PlotNodeID++; }
        }
        /// <summary>
        /// Separate counter for statistic, keyword and information entries. Reads advance it the
        /// same way as PlotNodeID.
        /// </summary>
        public int ValueNodeID
        {
            get { return _ValueNodeID++; }

        }
        public bool IsLoaded
        {
            get { return _IsLoaded; }
            set { _IsLoaded = value; }
        }

        /// <summary>
        /// Copies the scalar state, including both id counters, so the target keeps numbering where
        /// this instance stopped. It then empties the target's four collections and refills them
        /// with the same LISNodeItem objects: the items are shared, the collections are not. The
        /// target's ItemAdded and ItemDeleted are not called, but its ObservableCollections raise
        /// their own change events during the clear and refill.
        /// </summary>
        public void CopyTo(LISExportItem other)
        {
            other._UniversalID = _UniversalID;
            other._SampleID = _SampleID;
            other._UseFCSSampleID = _UseFCSSampleID;
            other._IsLoaded = _IsLoaded;

            other._SelectPlotNodeId = _SelectPlotNodeId;
            other._BeginTime = _BeginTime;
            other._EndTime = _EndTime;

            other._PlotNodeID = _PlotNodeID;
            other._ValueNodeID = _ValueNodeID;

            CopyExportPlots(ref other._ExportPlots);
            CopyExportStatistics(ref other._ExportStatistics);
            CopyExportKeywords(ref other._ExportKeyWords);
            CopyExportInformation(ref other._ExportInformations);

        }


        /// <summary>
        /// Clears the target and appends this instance's plots in order; a null target is left
        /// alone. The three methods below do the same for the other categories.
        /// </summary>
        private void CopyExportPlots(ref ObservableCollection<LISNodeItem> exportplots)
        {
            if (exportplots == null)
                return;

            exportplots.Clear();
            for (int q = 0; q < _ExportPlots.Count; q++)
            {
                LISNodeItem plotItem = _ExportPlots[q];

                exportplots.Add(plotItem);
            }
        }

        private void CopyExportStatistics(ref ObservableCollection<LISNodeItem> exportstatistic)
        {
            if (exportstatistic == null)
                return;

            exportstatistic.Clear();
            for (int q = 0; q < _ExportStatistics.Count; q++)
            {
                LISNodeItem plotItem = _ExportStatistics[q];

                exportstatistic.Add(plotItem);
            }
        }

        private void CopyExportKeywords(ref ObservableCollection<LISNodeItem> exportkeywords)
        {
            if (exportkeywords == null)
                return;

            exportkeywords.Clear();
            for (int q = 0; q < _ExportKeyWords.Count; q++)
            {
                LISNodeItem plotItem = _ExportKeyWords[q];

                exportkeywords.Add(plotItem);
            }
        }


        private void CopyExportInformation(ref ObservableCollection<LISNodeItem> exportinformations)
        {
            if (exportinformations == null)
                return;

            exportinformations.Clear();
            for (int q = 0; q < _ExportInformations.Count; q++)
            {
                LISNodeItem plotItem = _ExportInformations[q];

                exportinformations.Add(plotItem);
            }
        }

    }

    //LIS Statstic Datasource
    public class ParameterStatisticItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Column indexes; each one equals the position of its label in StatisticsName. Index 0 is
        /// the parameter-name column and has no flag behind it.
        /// </summary>
        public const int ParameterIndex = 0;
        public const int MaxIndex = 1;
        public const int MinIndex = 2;
        public const int CVIndex = 3;
        public const int ArithmeticMeanIndex = 4;
        public const int ModeIndex = 5;
        public const int MedianIndex = 6;
        public const int HPCVIndex = 7;
        public const int GeometricMeanIndex = 8;
        public const int StdDevIndex = 9;
        public const int MedianBinIndex = 10;

        /// <summary>
        /// Link up to the owning gate. It holds only what a caller assigns; adding this item to a
        /// gate's list does not set it.
        /// </summary>
        private GateStatisticItem _Parent;


        public GateStatisticItem Parent
        {
            get { return _Parent; }
            set { _Parent = value; }
        }
        public string ParameterName { get; set; }
        public int ParameterId { get; set; }

        /// <summary>
        /// Labels in column index order; GetStatisticName reads this array directly.
        /// </summary>
        public string[] StatisticsName = new string[] { "Parameter Name", "Max", "Min", "CV", "Arithmetic Mean", "Mode", "Median", "HPCV", "Geometric Mean","StdDev","Median Bin" };

        public ParameterStatisticItem(string name)
        {
            ParameterName = name;
        }

        #region Member
        private bool _StdDev = false;
        private bool _Max = false;
        private bool _Min = false;
        private bool _ArithmeticMean = false;
        private bool _CV = false;
        private bool _GeometricMean = false;
        private bool _Median = false;
        private bool _Mode = false;
        private bool _HPCV = false;
        private bool _MedianBin = false;
        #endregion
        /// <summary>
        /// Every flag setter raises PropertyChanged with the property's name on each assignment,
        /// even when the value is unchanged.
        /// </summary>
        public bool StdDev
        {
            get { return _StdDev; }
            set
            {
                _StdDev = value;
                OnPropertyChanged("StdDev");
            }
        }
        public bool Max
        {
            get { return _Max; }
            set
            {
                _Max = value;
                OnPropertyChanged("Max");
            }
        }
        public bool Min
        {
            get { return _Min; }
            set
            {
                _Min = value;
                OnPropertyChanged("Min");
            }
        }

        public bool ArithmeticMean
        {
            get { return _ArithmeticMean; }
            set
            {
                _ArithmeticMean = value;
                OnPropertyChanged("ArithmeticMean");
            }
        }

        public bool CV
        {
            get { return _CV; }
            set
            {
                _CV = value;
                OnPropertyChanged("CV");
            }
        }

        public bool GeometricMean
        {
            get { return _GeometricMean; }
            set
            {
                _GeometricMean = value;
                OnPropertyChanged("GeometricMean");
            }
        }

        public bool Median
        {
            get { return _Median; }
            set
            {
                _Median = value;
                OnPropertyChanged("Median");
            }
        }

        public bool Mode
        {
            get { return _Mode; }
            set
            {
                _Mode = value;
                OnPropertyChanged("Mode");
            }
        }

        public bool HPCV
        {
            get { return _HPCV; }
            set
            {
                _HPCV = value;
                OnPropertyChanged("HPCV");
            }
        }

        public bool MedianBin
        {
            get { return _MedianBin; }
            set
            {
                _MedianBin = value;
                OnPropertyChanged("MedianBin");
            }
        }

        /// <summary>
        /// Maps a column index to its flag. Index 0 and any index outside 1 to 10 return false.
        /// </summary>
        public bool GetStatBoolValue(int columnIndex)
        {
            switch (columnIndex)
            {
                case StdDevIndex:
                    return (StdDev);
                case MaxIndex:
                    return (Max);
                case MinIndex:
                    return (Min);
                case CVIndex:
                    return (CV);
                case ArithmeticMeanIndex:
                    return (ArithmeticMean);
                case ModeIndex:
                    return (Mode);
                case MedianIndex:
                    return (Median);
                case HPCVIndex:
                    return (HPCV);
                case GeometricMeanIndex:
                    return (GeometricMean);
                case MedianBinIndex:
                    return (MedianBin);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Index 0 and out-of-range indexes fall to the default case, so no flag changes and no
        /// notification is raised.
        /// </summary>
        public void SetStatBoolValue(int columnIndex, bool value)
        {
            switch (columnIndex)
            {
                case StdDevIndex:
                    StdDev = value;
                    break;
                case MaxIndex:
                    Max = value;
                    break;
                case MinIndex:
                    Min = value;
                    break;
                case CVIndex:
                    CV = value;
                    break;
                case ArithmeticMeanIndex:
                    ArithmeticMean = value;
                    break;
                case ModeIndex:
                    Mode = value;
                    break;
                case MedianIndex:
                    Median = value;
                    break;
                case HPCVIndex:
                    HPCV = value;
                    break;
                case GeometricMeanIndex:
                    GeometricMean = value;
                    break;
                case MedianBinIndex:
                    MedianBin = value;
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Sets the ten flags one at a time, which raises ten PropertyChanged notifications.
        /// </summary>
        public void SetAllStatistic(bool isSelect)
        {
            StdDev = isSelect;
            Max = isSelect;
            Min = isSelect;
            CV = isSelect;
            ArithmeticMean = isSelect;
            Mode = isSelect;
            Median = isSelect;
            HPCV = isSelect;
            GeometricMean = isSelect;
            MedianBin = isSelect;
        }

        //Is Has Selected.
        public bool IsStatisticSelected() 
        {
            // True when at least one of the ten flags is set; the parameter-name column does not
            // count.
            return (StdDev || Max || Min || CV || ArithmeticMean || Mode || Median || HPCV || GeometricMean || MedianBin);
        }

        //Select Statistic array.
        public List<int> GetSelectStatistic()
        {
            // Indexes come out in a fixed order: StdDev (9) first, then 1 through 8, then
            // MedianBin (10), not in ascending order. For example, Max, StdDev and MedianBin
            // selected give [9, 1, 10]. The list is empty when nothing is selected.
            List<int> result = new List<int>();
            if (StdDev)
                result.Add(StdDevIndex);
            if (Max)
                result.Add(MaxIndex);
            if (Min)
                result.Add(MinIndex);
            if (CV)
                result.Add(CVIndex);
            if (ArithmeticMean)
                result.Add(ArithmeticMeanIndex);
            if (Mode)
                result.Add(ModeIndex);
            if (Median)
                result.Add(MedianIndex);
            if (HPCV)
                result.Add(HPCVIndex);
            if (GeometricMean)
                result.Add(GeometricMeanIndex);
            if (MedianBin)
                result.Add(MedianBinIndex);
            return result;
        }

        /// <summary>
        /// Has no bounds check: an index below 0 or above 10 throws IndexOutOfRangeException, and
        /// index 0 returns the "Parameter Name" label.
        /// </summary>
        public string GetStatisticName(int index)
        {
            return StatisticsName[index];
        }


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    /// <summary>
    /// Population statistic selection for one gate: four flags choose which values to export, and
    /// four Val fields hold the values. Unlike ParameterStatisticItem, it raises no change
    /// notifications.
    /// </summary>
    public class PopulationStatisticItem
    {
        /// <summary>
        /// These indexes match the positions in StatisticsName and are the values
        /// GetSelectStatistic returns.
        /// </summary>
        public const int CountIndex = 0;
        public const int PctGatedIndex = 1;
        public const int PctTotalIndex = 2;
        public const int AbsCountIndex = 3;


        private bool _Count = false;
        private bool _PctGated = false;
        private bool _PctTotal = false;
        private bool _AbsCount = false;

        public int CountVal = 0;
        public double PctGatedVal = 0.0;
        public double PctTotalVal = 0.0;
        public double AbsCountVal = 0.0;


        public bool Count
        {
            get { return _Count; }
            set { _Count = value; }
        }

        public bool PctGated
        {
            get { return _PctGated; }
            set { _PctGated = value; }
        }

        public bool PctTotal
        {
            get { return _PctTotal; }
            set { _PctTotal = value; }
        }

        public bool AbsCount
        {
            get { return _AbsCount; }
            set { _AbsCount = value; }
        }

        public bool IsStatisticSelect()
        {
            return (AbsCount || PctGated || PctTotal || Count);
        }

        /// <summary>
        /// Returns indexes in the order PctGated, PctTotal, AbsCount, Count, so all four selected
        /// give [1, 2, 3, 0].
        /// </summary>
        public List<int> GetSelectStatistic()
        {
            List<int> result = new List<int>();
            if (PctGated)
                result.Add(PctGatedIndex);
            if (PctTotal)
                result.Add(PctTotalIndex);
            if (AbsCount)
                result.Add(AbsCountIndex);
            if (Count)
                result.Add(CountIndex);
            return result;
        }

        private GateStatisticItem _Parent;
        public GateStatisticItem Parent
        {
            get { return _Parent; }
            set { _Parent = value; }
        }

        public string[] StatisticsName = new string[] { "Count", "PctGated", "PctTotal", "AbsCount"};
        /// <summary>
        /// Bounds-checked, unlike ParameterStatisticItem.GetStatisticName: indexes outside 0 to 3
        /// return an empty string.
        /// </summary>
        public string GetStatisticName(int Index)
        {
            if (Index < 0 || Index > AbsCountIndex)
                return "";
            else
            {
                return StatisticsName[Index];
            }
        }

        public void SetAllStatistic(bool isSelect)
        {
            PctGated = isSelect;
            PctTotal = isSelect;
            AbsCount = isSelect;
            Count = isSelect;
        }
    }
    /// <summary>
    /// One data set under a scale. It holds two separate gate lists, one used for parameter
    /// statistics and one for population statistics, and each pair of Is/Get methods looks only at
    /// its own list.
    /// </summary>
    public class DataSetStatisticItem
    {
        private ScaleStatisticItem _Parent;

        public ScaleStatisticItem Parent
        {
            get { return _Parent; }
            set { _Parent = value; }
        }

        private List<GateStatisticItem> _gateParameterStatisticsList = new List<GateStatisticItem>();
        private List<GateStatisticItem> _gatePopulationStatisticsList = new List<GateStatisticItem>();

        private string _DataSetName;
        private int _DataSetIndex;


        public DataSetStatisticItem(string name, int index)
        {
            this._DataSetName = name;
            this._DataSetIndex = index;
        }

        public string DataSetName
        {
            get
            {
                return this._DataSetName;
            }
        }

        public int DataSetIndex
        {
            get
            {
                return this._DataSetIndex;
            }
        }
        /// <summary>
        /// Builds the localized data set label, then the one-based index, then the name, cutting
        /// names longer than 15 characters to their first 15 plus "...". Example: index 0 with an
        /// 18-character name gives the resource text, " 1 : ", the first 15 characters and "...". A
        /// null name throws here.
        /// </summary>
        public string DataSetDisplayName
        {
            get
            {
                string str = SELRODEX.Kaluza.Model.Properties.Resources.DataSet;
                int idx = this._DataSetIndex + 1;
                string result = str + " " + idx.ToString();
                if (_DataSetName.Length > 15)
                {
                    result += " : " + _DataSetName.Substring(0,15) + "...";
                }
                else
                {
                    result += " : " + _DataSetName;
                }
                return result;
            }
        }

        /// <summary>
        /// Applies the same truncation without the label and index. A 15-character name is returned
        /// whole; a 16-character one becomes its first 15 characters plus "...".
        /// </summary>
        public string DataSetDisplaySingleName
        {
            get
            {
                string result = string.Empty;
                if (_DataSetName.Length > 15)
                {
                    result  = _DataSetName.Substring(0, 15) + "...";
                }
                else
                {
                    result  = _DataSetName;
                }
                return result;
            }
        }


        /// <summary>
        /// Can be replaced through the setter, whereas GatePopulationStatisticsList can only be
        /// changed in place.
        /// </summary>
        public List<GateStatisticItem> GateParameterStatisticsList
        {
            get { return this._gateParameterStatisticsList; }
            set { this._gateParameterStatisticsList = value; }
        }   

        public List<GateStatisticItem> GatePopulationStatisticsList
        {
            get { return this._gatePopulationStatisticsList; ; }
        }

        /// <summary>
        /// Returns true as soon as any gate in the parameter list has a parameter flag set; an
        /// empty list gives false.
        /// </summary>
        public bool IsParameterStatisticSelect()
        {
            for (int i = 0; i < _gateParameterStatisticsList.Count; i++)
            {
                GateStatisticItem GateStatItem = _gateParameterStatisticsList[i];
                bool isParameterStatisticSelected = GateStatItem.IsParameterStatisticSelect();
                if (isParameterStatisticSelected)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps the gates that have a selected parameter statistic, in list order. Each gate comes
        /// back whole, with its unselected parameters too, so calling GetParameterSelectStatistic
        /// on each gate is needed to reach only the selected ones.
        /// </summary>
        public List<GateStatisticItem> GetParameterSelectStatistic()
        {
            List<GateStatisticItem> Result = new List<GateStatisticItem>();
            foreach (GateStatisticItem items in _gateParameterStatisticsList)
            {
                if (items.IsParameterStatisticSelect())
                {
                    Result.Add(items);
                }
            }

            return Result;
        }

        /// <summary>
        /// Population counterpart of IsParameterStatisticSelect; it reads only the population gate
        /// list.
        /// </summary>
        public bool IsPopulationStatisticSelect()
        {
            for (int i = 0; i < _gatePopulationStatisticsList.Count; i++)
            {
                GateStatisticItem GateStatItem = _gatePopulationStatisticsList[i];
                bool isPopulationStatisticSelected = GateStatItem.IsPopulationStatisticSelect();
                if (isPopulationStatisticSelected)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps, in list order, the gates whose population item has at least one flag set.
        /// </summary>
        public List<GateStatisticItem> GetPopulationSelectStatistic()
        {
            List<GateStatisticItem> Result = new List<GateStatisticItem>();
            foreach (GateStatisticItem items in _gatePopulationStatisticsList)
            {
                if (items.IsPopulationStatisticSelect())
                {
                    Result.Add(items);
                }
            }

            return Result;
        }

    }

    /// <summary>
    /// One gate within a data set. It holds a list of per-parameter selections and one population
    /// selection, both created empty along with the gate.
    /// </summary>
    public class GateStatisticItem
    {
        private DataSetStatisticItem _Parent;

        public DataSetStatisticItem Parent
        {
            get { return _Parent; }
            set { _Parent = value; }
        }

        private List<ParameterStatisticItem> _parameterStatisticList = new List<ParameterStatisticItem>();
        private PopulationStatisticItem _populationStatisticItem = new PopulationStatisticItem();

        private string _GateName;
        /// <summary>
        /// Stays null until assigned, because the constructor sets only the name.
        /// </summary>
        private int? _GateId;

        public GateStatisticItem(string name)
        {
            this._GateName = name;
        }
        public string GateName
        {
            get { return this._GateName; }
        }

        public int? GateId
        {
            get { return _GateId; }
            set { _GateId = value; }
        }

        public List<ParameterStatisticItem> ParameterStatisticList
        {
            get { return this._parameterStatisticList; }
            set { this._parameterStatisticList = value; }
        }

        /// <summary>
        /// True when any parameter in the list has a selected statistic; it stops at the first hit.
        /// </summary>
        public bool IsParameterStatisticSelect()
        {
            for (int i = 0; i < _parameterStatisticList.Count; i++)
            {
                ParameterStatisticItem Node = _parameterStatisticList[i];
                bool isStatisticSelected = Node.IsStatisticSelected();
                if (isStatisticSelected)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the parameters with at least one flag set, in list order; the list is empty if
        /// none are set.
        /// </summary>
        public List<ParameterStatisticItem> GetParameterSelectStatistic()
        {
            List<ParameterStatisticItem> Result = new List<ParameterStatisticItem>();
            foreach (ParameterStatisticItem items in _parameterStatisticList)
            {
                if (items.IsStatisticSelected())
                {
                    Result.Add(items);
                }
            }

            return Result;
        }

        public PopulationStatisticItem PopulationStatistic
        {
            get { return this._populationStatisticItem; }
            set { this._populationStatisticItem = value; }
        }


        /// <summary>
        /// Calls through PopulationStatistic, so that property must not be set to null.
        /// </summary>
        public bool IsPopulationStatisticSelect()
        {
            return this._populationStatisticItem.IsStatisticSelect();
        }

    }

    /// <summary>
    /// Root of the selection tree for one axis scale. It offers only parameter-statistic queries;
    /// population selection is queried on each DataSetStatisticItem.
    /// </summary>
    public class ScaleStatisticItem
    {
        public List<DataSetStatisticItem> DataSetStatisticList = new List<DataSetStatisticItem>();

        private string _ScaleName;
        private int _ScaleIndex;
        private SELRODEX.Kaluza.Core.Scale _ScaleType;

        public ScaleStatisticItem(string name,int Index,SELRODEX.Kaluza.Core.Scale type)
        {
            this._ScaleName = name;
            this._ScaleIndex = Index;
            this._ScaleType = type;
        }

        public SELRODEX.Kaluza.Core.Scale ScaleType
        {
            get { return this._ScaleType; }
            set { this._ScaleType = value; }
        }

        public string ScaleName
        {
            get { return this._ScaleName; }
            set { this._ScaleName = value; }
        }

        public int ScaleIndex
        {
            get { return this._ScaleIndex; }
            set { this._ScaleIndex = value; }
        }

        /// <summary>
        /// True when any data set under this scale has a gate with a selected parameter statistic.
        /// </summary>
        public bool IsParameterStatisticSelect()
        {
            for (int i = 0; i < DataSetStatisticList.Count; i++)
            {
                DataSetStatisticItem DataSetNode = DataSetStatisticList[i];
                bool isParameterStatisticSelected = DataSetNode.IsParameterStatisticSelect();
                if (isParameterStatisticSelected)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the data sets with a selected parameter statistic, in list order, each with all
        /// of its gates.
        /// </summary>
        public List<DataSetStatisticItem> GetParameterSelectStatistic()
        {
            List<DataSetStatisticItem> Result = new List<DataSetStatisticItem>();
            foreach (DataSetStatisticItem items in DataSetStatisticList)
            {
                if (items.IsParameterStatisticSelect())
                {
                    Result.Add(items);
                }
            }
            return Result;
        }

    }
    public class LISStatisticDataSource
    {
        /// <summary>
        /// Three fixed roots whose positions match the Linear, Log and Logicle constants below;
        /// ScaleNum equals the array length.
        /// </summary>
        public ScaleStatisticItem[] ScaleList = new ScaleStatisticItem[]{
            new ScaleStatisticItem("Linear",0,SELRODEX.Kaluza.Core.Scale.Linear),
            new ScaleStatisticItem("Log",1,SELRODEX.Kaluza.Core.Scale.Logarithmic),
            new ScaleStatisticItem("Logicle",2,SELRODEX.Kaluza.Core.Scale.Logicle)
        };
        //Statistic data 
        public List<DataSetStatisticItem> PopulationStatisticList = new List<DataSetStatisticItem>();
        // Singleton
        private static LISStatisticDataSource _Self = null;
        /// <summary>
        /// Creates the shared instance on the first call and returns that same one afterwards. The
        /// constructor is public, so an instance made with new is separate and has its own
        /// ScaleList.
        /// </summary>
        public static LISStatisticDataSource GetInstance()
        {
            if (_Self == null)
            {
                _Self = new LISStatisticDataSource();
            }
            return _Self;
        }
        public LISStatisticDataSource()
        {

        }

        public const int Linear = 0;
        public const int Log = 1;
        public const int Logicle = 2;
        public const int ScaleNum = 3;
        
        
    }

    /// <summary>
    /// Describes one statistic picked for export, identified by scale, data set, gate, parameter
    /// and statistic, together with its measured Value, which starts as NaN. The index fields start
    /// at -1 and GateId at null until they are filled.
    /// </summary>
    public class SelectStatisticItem
    {
        public int ParameterStatisticIndex = -1;
        public int PopulationStatisticIndex = -1;
        public int DataSetIndex = -1;
        public string DataSetName = "";
        public int? GateId = null;
        public string GateName = "";
        public int ParameterIndex = -1;
        public string ParameterName = "";
        public string ScaleName = "";
        public SELRODEX.Kaluza.Core.Scale ScaleType = Kaluza.Core.Scale.Logarithmic;

        public string StatisticName = "";
        public double Value = double.NaN;
        public bool IsValid = true;

        /// <summary>
        /// Compares every identifying field but not Value or IsValid, so the same statistic with
        /// different results counts as equal. This is an overload taking SelectStatisticItem, not
        /// an override of object.Equals, so lookups through default equality do not use it. other
        /// must not be null.
        /// </summary>
        public bool Equals(SelectStatisticItem other)
        {
            if (other.ParameterStatisticIndex == this.ParameterStatisticIndex
                      && other.PopulationStatisticIndex == this.PopulationStatisticIndex
                      && other.DataSetIndex == this.DataSetIndex
                      && other.DataSetName == this.DataSetName
                      && other.GateId == this.GateId
                      && other.GateName == this.GateName
                      && other.ParameterIndex == this.ParameterIndex
                      && other.ParameterName == this.ParameterName
                      && other.ScaleName == this.ScaleName
                      && other.ScaleType == this.ScaleType
                      && other.StatisticName == this.StatisticName
                      )
            {
                return true;
            }
            else
                return false;
        }
    }
}
