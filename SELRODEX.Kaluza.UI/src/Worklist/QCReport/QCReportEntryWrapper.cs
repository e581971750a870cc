/*
 * Wraps one worklist entry, or a file-contents reference, as a bindable row of a QC report list
 * and raises PropertyChanged for values that depend on other state. Update runs one of five
 * placement rules chosen by a sort mode and returns the index where the row belongs in the owner's
 * list. On the way it refreshes IndexDate from the entry's "$Date" metadata, which the date rules
 * also read from the rows already listed. IndexString reads its number from the position in the
 * owning collection. Lock and plot-visibility flags notify the display properties derived from
 * them. Disposal drops the held references, after which CheckNotDisposed makes the Entry and
 * FileContentsRef getters throw.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using System.Globalization;
using System.Linq;


using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common;
using Grid = System.Windows.Controls.Grid;



namespace SELRODEX.Kaluza.UI.Worklist.QCReport
{
    public class QCReportEntryWrapper : INotifyPropertyChanged, IDisposable
    {
        private string _IndexString;
        private string _IndexDate;
        private string _ComponentString;

        private Grid _ToolTip;

        private Guid _RelatedUniqueID;

        private bool _IsLocked;
        private bool _IsDataSetModified;
        private string _LockImage;

        private QCReportPresenter _Presenter;

        private WorklistEntry _Parent;
        private WorklistUnit _ReplaceType;
        private UpdateableCollection<WorklistEntry, QCReportEntryWrapper> _Children;

        private bool _ShowInLJPlot = true;

        public Guid RelatedUniqueID
        {
            get { return _RelatedUniqueID; }
            set { _RelatedUniqueID = value; }
        }

        private AnalysisModel _Model;

        private FileContentsRef _FileContentsRef;

        private WorklistEntry _QCEntry;

        /// <summary>
        /// Needs a non-null entry and keeps its UniqueId as RelatedUniqueID. Lock and LJ-plot state
        /// are copied from the entry's data set through the property setters, so any value that
        /// differs from the defaults (unlocked, shown) goes through OnChanged.
        /// </summary>
        public QCReportEntryWrapper(AnalysisModel model, WorklistEntry entry, QCReportEntryWrapperCollection owner)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry");
            }

            _Model = model;
            _RelatedUniqueID = entry.UniqueId;

            Entry = entry;
            _Owner = owner;

            IsLocked = entry.DataSet.IsQCLocked;
            ShowInLJPlot = entry.DataSet.QCDataSetSettings.ShowInLJPlot;
            _IsDataSetModified = false;
        }

        /// <summary>
        /// Keeps only the file-contents reference. Entry stays null and RelatedUniqueID stays
        /// Guid.Empty.
        /// </summary>
        public QCReportEntryWrapper(AnalysisModel model, FileContentsRef fileContentsRef, QCReportEntryWrapperCollection owner)
        {
            if (fileContentsRef == null)
            {
                throw new ArgumentNullException("fileContentsRef");
            }
            _Model = model;
            _FileContentsRef = fileContentsRef;
            _Owner = owner;
            _IsDataSetModified = false;
        }

        /// <summary>
        /// Computes an insert index without changing List. A sort value that no case handles
        /// returns -1 and leaves IndexDate as it was.
        /// </summary>
        public int Update(ObservableCollection<QCReportEntryWrapper> List, SortStatus sort)
        {
            int insertPos = -1;
            switch (sort)
            {
                case SortStatus.ByDateAscending:
                    insertPos = OrderByDateAscending(List);
                    break;
                case SortStatus.ByDateDescending:
                    insertPos = OrderByDateDescending(List);
                    break;
                case SortStatus.ByDateNameAscending:
                    insertPos = OrderByDateNameAscending(List);
                    break;
                case SortStatus.ByDateNameDescending:
                    insertPos = OrderByDateNameDescending(List);
                    break;
                case SortStatus.None:
                    insertPos = InsertUnderNoSortStatus(List);
                    break;


            }
            return insertPos;

        }

        /// <summary>
        /// Always returns List.Count, so the row is appended. The date is parsed only to refresh
        /// IndexDate. Without a "$Date" key the previous IndexDate is kept.
        /// </summary>
        private int InsertUnderNoSortStatus(ObservableCollection<QCReportEntryWrapper> List)
        {
            string indexDateString;
            DateTime metaDataTime;
            if (Entry.DataSet.Metadata.ContainsKey("$Date"))
            {
                indexDateString = this.Entry.DataSet.Metadata["$Date"];
                try
                {
                    // Invariant-culture parsing throws FormatException for unreadable text. The
                    // catch turns that into the error text in IndexDate and raises a change with
                    // an empty name.
                    metaDataTime = DateTime.Parse(indexDateString, CultureInfo.InvariantCulture);
                    this._IndexDate = metaDataTime.ToString("yyyy-MM-dd");
                    return List.Count;
                }
                catch (FormatException)
                {
                    // invalid date passed in
                    this._IndexDate = Resources.ErrorValue;
                    // An empty property name tells WPF bindings that every property of this object
                    // may have changed.
                    OnChanged(string.Empty);
                    return List.Count;
                }              
            }
            else
            {
                OnChanged(string.Empty);
                return List.Count;
            }
        }
        /// <summary>
        /// Keeps the list newest first. The scan from the top stops at the first row whose date
        /// parses and is not later than this row's date, and this row goes in front of it. Example:
        /// with days D3, D2, D1 listed and this row on D2, the scan stops at index 1, ahead of the
        /// existing D2 row. Rows whose IndexDate holds the error text or is empty are stepped over,
        /// and if no row qualifies the result is List.Count.
        /// </summary>
        private int OrderByDateDescending(ObservableCollection<QCReportEntryWrapper> List)
        {
            // use same index ordering here as wanted for the entries in the output file and entries display in the GUI - this is 
			// descending date, name order
			// default insert position = 0 - top of list
            int pos = 0;
            string indexDateString;
            DateTime metaDataTime;

            if (Entry.DataSet.Metadata.ContainsKey("$Date"))
            {
                indexDateString = this.Entry.DataSet.Metadata["$Date"];

                try
                {
                    metaDataTime = DateTime.Parse(indexDateString, CultureInfo.InvariantCulture);
                     // This is the displayable date also - same as there
                    this._IndexDate = metaDataTime.ToString("yyyy-MM-dd");

                    if (List.Count == 0)
                    {
                        return pos;
                    }

                    DateTime compareDateTime;
                    int index;
                    for (index = 0; index < List.Count; index++)
                    {
                        // IndexDate strings were written as yyyy-MM-dd, but TryParse here uses the
                        // current culture rather than the invariant one.
                        bool dateConverted = DateTime.TryParse(List[index].IndexDate, out compareDateTime);
                        if (dateConverted && metaDataTime >= compareDateTime)
                        {
                            break;
                        }
                    }

                    return index;
                }
                catch (FormatException)
                {
                    // invalid date passed in
                    this._IndexDate = Resources.ErrorValue;
                    OnChanged(string.Empty);
                    return List.Count;
                }

            }
            else
            {
                OnChanged(string.Empty);
                return List.Count;
            }
        }

        /// <summary>
        /// Keeps the list oldest first. The scan from the bottom finds the last row dated on or
        /// before this row, and this row goes right after it, so it follows earlier rows with the
        /// same date. Example: D1, D2, D3 listed and this row on D2 stops at index 1 and returns 2.
        /// If no row qualifies the index ends at -1, and the +1 places the row at the top.
        /// </summary>
        private int OrderByDateAscending(ObservableCollection<QCReportEntryWrapper> List)
        {
            // default insert position = 0 - top of list
            int pos = 0;
            string indexDateString;
            DateTime metaDataTime;

            if (Entry.DataSet.Metadata.ContainsKey("$Date"))
            {
                indexDateString = this.Entry.DataSet.Metadata["$Date"];

                try
                {
                    metaDataTime = DateTime.Parse(indexDateString, CultureInfo.InvariantCulture);
                    // This is the displayable date also - same as there
                    this._IndexDate = metaDataTime.ToString("yyyy-MM-dd");

                    if (List.Count == 0)
                    {
                        return pos;
                    }

                    DateTime compareDateTime;
                    int index;
                    for (index = List.Count - 1; index >= 0; index--)
                    {
                        bool dateConverted = DateTime.TryParse(List[index].IndexDate, out compareDateTime);
                        if (dateConverted && compareDateTime <= metaDataTime)
                        {
                            break;
                        }
                    }
                    index += 1;
                    return index;
                }
                catch (FormatException)
                {
                    // invalid date passed in
                    this._IndexDate = Resources.ErrorValue;
                    OnChanged(string.Empty);
                    return List.Count;
                }

            }
            else
            {
                OnChanged(string.Empty);
                return List.Count;
            }
        }

        /// <summary>
        /// Despite the date handling, placement depends only on DataSetName. The date just
        /// refreshes IndexDate, which is set empty without "$Date". An unparseable date returns
        /// List.Count without comparing names and without raising a change.
        /// </summary>
        private int OrderByDateNameAscending(ObservableCollection<QCReportEntryWrapper> List)
        {
            string indexDateString;
            DateTime metaDataTime;

            if (Entry.DataSet.Metadata.ContainsKey("$Date"))
            {
                indexDateString = this.Entry.DataSet.Metadata["$Date"];

                try
                {
                    metaDataTime = DateTime.Parse(indexDateString, CultureInfo.InvariantCulture);
                    // This is the displayable date also - same as there
                    this._IndexDate = metaDataTime.ToString("yyyy-MM-dd");
                }
                catch (FormatException)
                {
                    // invalid date passed in
                    this._IndexDate = Resources.ErrorValue;
                    return List.Count;
                }

            }
            else
            {
                this._IndexDate = String.Empty;
            }


            int index;
            string listName;

            // Scans from the bottom for the last row whose name sorts at or before this one and
            // inserts after it. The comparison is case-sensitive and invariant-culture. Example:
            // "B" into A, C stops at A (index 0) and returns 1. If no row qualifies, the result is
            // 0.
            for (index = List.Count - 1; index >= 0; index--)
            {
                listName = List[index].DataSetName;

                if (string.Compare(listName, DataSetName, false, CultureInfo.InvariantCulture) <= 0)
                {
                    break;
                }
            }
            index += 1;
            return index;
        }

        /// <summary>
        /// Mirrors the ascending name rule for a descending list. Only the name decides placement,
        /// and the date handling matches OrderByDateNameAscending.
        /// </summary>
        private int OrderByDateNameDescending(ObservableCollection<QCReportEntryWrapper> List)
        {
            string indexDateString;
            DateTime metaDataTime;

            if (Entry.DataSet.Metadata.ContainsKey("$Date"))
            {
                indexDateString = this.Entry.DataSet.Metadata["$Date"];

                try
                {
                    metaDataTime = DateTime.Parse(indexDateString, CultureInfo.InvariantCulture);
                    // This is the displayable date also - same as there
                    this._IndexDate = metaDataTime.ToString("yyyy-MM-dd");
                }
                catch (FormatException)
                {
                    // invalid date passed in
                    this._IndexDate = Resources.ErrorValue;
                    return List.Count;
                }

            }
            else
            {
                this._IndexDate = String.Empty;
            }


            int index;
            string listName;
            // Inserts before the first row whose name sorts at or before this one. Example: "B"
            // into C, A passes C, stops at A (index 1) and returns 1. If no row qualifies, the
            // result is List.Count.
            for (index = 0; index < List.Count; index++)
            {
                listName = List[index].DataSetName;
                if (string.Compare(DataSetName, listName, false, CultureInfo.InvariantCulture) >= 0)
                {
                    break;
                }
            }
            return index;
        }

        public FileContentsRef FileContentsRef
        {
            get
            {
                this.CheckNotDisposed();
                return _FileContentsRef;
            }
        }
        /// <summary>
        /// The getter goes through CheckNotDisposed, so it throws once _QCEntry is null. The setter
        /// neither checks nor notifies.
        /// </summary>
        public WorklistEntry Entry
        {
            get
            {
                this.CheckNotDisposed();
                return _QCEntry;
            }
            set
            {

                this._QCEntry = value;
            }
        }

        public UpdateableCollection<WorklistEntry, QCReportEntryWrapper> Children
        {
            get { return _Children; }
        }

        public WorklistUnit ReplaceType
        {
            get { return this._ReplaceType; }
            set
            {
                if (this._ReplaceType != value)
                {
                    this._ReplaceType = value;
                    this.OnChanged("ReplaceType");
                }
            }
        }

        public string ProtocolName
        {
            get
            {
                // A set parent's protocol name wins over the entry's own.
                if (this._Parent != null)
                {
                    return this._Parent.Protocol.Name;
                }
                else
                {
                    return this.Entry.Protocol.Name;
                }
            }
        }

        public string IsModified
        {
            get
            {

                // Shown as text: empty for an unmodified entry, otherwise the modified symbol
                // resource.
                if (!Entry.IsModified)
                {
                    return "";
                }
                else
                {
                    return Resources.Common_ModifiedSymbol;
                }
            }
        }

        public string DataSetName
        {
            get
            {
                // An unnamed data set shows the drop placeholder text. The name-order rules
                // compare against this value, so unnamed rows sort by the placeholder.
                return string.IsNullOrEmpty(Entry.DataSet.Name) ?
                    Resources.Worklist_DropDataSet :
                    Entry.DataSet.DisplayName;
            }
        }

        public bool IsDataSetNameError
        {
            // An error is flagged only for a named data set whose display-name formula reports an
            // error.
            get { return !string.IsNullOrEmpty(Entry.DataSet.Name) && Entry.DataSet.DisplayNameError != null; }
        }

        public BitmapImage MergedImage
        {
            get
            {
                // A data set with more than one segment is treated as merged. A new BitmapImage is
                // created on each read.
                if (Entry.DataSet.Segments.Count > 1)
                {
                    return new BitmapImage(new Uri(
                        "pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/compress_green.png"));
                }
                else
                {
                    return null;
                }
            }
        }

        public double MergedImageWidth
        {
            // The width is 16 exactly when MergedImage returns an image, and otherwise 0 so the
            // icon takes no space.
            get { return Entry.DataSet.Segments.Count <= 1 ? 0 : 16; }
        }
        // deals with sorted data
        public string IndexString
        {
            // Computes the one-based row number from this wrapper's position in the owner's List.
            // ToList copies the list on each read. A wrapper not found in the list gives -1 + 1,
            // so "0". Without an owner the text is empty.
            get
            {
                if (this._Owner != null)
                {
                    ObservableCollection<QCReportEntryWrapper> theList = this._Owner.List;
                    int theIndex = theList.ToList().IndexOf(this);
                    return (theIndex + 1).ToString(CultureInfo.CurrentCulture);
                }
                else
                {
                    return string.Empty;
                }

            }
            // The getter derives its number from the list position. The stored value plays no part
            // in it, and raising IndexString makes bindings read the position again.
            set
            {

                _IndexString = value;
                OnChanged("IndexString");
            }
        }

        public string IndexDate
        {
            get
            {
              return _IndexDate;
            }
        }
           

        public string LockImage
        {
            get
            {
                
                if (IsLocked)
                {
                    return "/Kaluza.UI;Component/Common/Images/16x16/Lock.png";
                }
                else
                {
                    return "/Kaluza.UI;Component/Common/Images/16x16/UnLock.png";
                }
            }
        }
        /// <summary>
        /// Empty while the row is used in the LJ plot, otherwise the delete marker text.
        /// </summary>
        public string Flag
        {
            get
            {
                
                return this._ShowInLJPlot ? string.Empty : Properties.QCReportResources.QCCSV_Delete;
            }
        }

        /// <summary>
        /// LockImage and CanUnLock are both derived from this flag, so both are announced on a
        /// change.
        /// </summary>
        public bool IsLocked
        {
            get { return _IsLocked; }
            set
            {
                if (_IsLocked != value)
                {
                    this._IsLocked = value;

                    OnChanged("LockImage");
					OnChanged("CanUnLock");
                }
            }
        }
        /// <summary>
        /// whether this dataset is used in LJ plot
        /// </summary>
        public bool ShowInLJPlot
        {
            // Changing this flag raises Flag, whose text is derived from it.
            get
            {
				return this._ShowInLJPlot;
            }
            set
            {
                if (_ShowInLJPlot != value)
                {
					this._ShowInLJPlot = value;
                    OnChanged("Flag");
                }
            }
        }
        /// <summary>
        /// whether this DataSet was modified.
        /// </summary>
        public bool IsDataSetModified
        {
            // The setter raises no change notification.
            get
            {
                return _IsDataSetModified;
            }
            set
            {
                if (_IsDataSetModified != value)
                {
                    this._IsDataSetModified = value;
                }
            }
        }

        /// <summary>
        /// Returns false in only one case: the row is locked, the application is not in Analysis
        /// mode, the current user's first role is named "Operator", and the data set records a
        /// locking user other than the current login. Example: an Operator may not unlock a row
        /// locked by someone else, while any other first role, or the same user, may.
        /// </summary>
        public bool CanUnLock
        {
            get
            {
                if (IsLocked && ApplicationMode.CurrentMode != KaluzaModes.Analysis)
                {
                    var user = SELRODEX.Kaluza.Entities.UserMgnt.UserSession.CurrentLoginUser;
                    string loginId = user.Id;
                    var roles = user.Roles;
                    if (roles.First().Name.Equals("Operator") && !string.IsNullOrEmpty(Entry.DataSet.LockedUserId) && !Entry.DataSet.LockedUserId.Equals(loginId))
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
        }

        public string ComponentString
        {
            get { return this._ComponentString;}
        }

        public string ToolTip
        {
            get
            {
                    // Reports the entry's file name.
                    this.CheckNotDisposed();
                    if (this.Entry != null)
                    {
                        return this.Entry.FileName;
                    }
                    return null;
            }
        }


        /// <summary>
        /// Maps the entry's component type to its resource text. A Control entry uses its control
        /// detector, falling back to the parent's when its own is empty. Any other type leaves
        /// ComponentString unchanged.
        /// </summary>
        public void BuildComponentString(WorklistEntry parent)
        {
            if (Entry.ComponentType == ComponentType.None)
            {
                _ComponentString = Resources.ComponentType_None;
            }
            else if (Entry.ComponentType == ComponentType.Autofluorescence)
            {
                _ComponentString = Resources.ComponentType_Autofluorescence;
            }
            else if (Entry.ComponentType == ComponentType.Verification)
            {
                _ComponentString = Resources.ComponentType_Verification;
            }
            else if (Entry.ComponentType == ComponentType.Control)
            {
                // Component is more complex
                _ComponentString = GetControlComponentString(Entry);
                if (string.IsNullOrEmpty(_ComponentString) && parent != null)
                {
                    // Not there?  Try the Composite.
                    _ComponentString = GetControlComponentString(parent);
                }
            }
        }

        private static string GetControlComponentString(WorklistEntry we)
        {
            return we.ControlDetector;
        }

        private Grid BuildToolTip()
        {
            // Builds nothing unless the presenter's worklist still resolves RelatedUniqueID to
            // this exact entry instance. This keeps a replaced entry from showing stale details.
            if (!ReferenceEquals(Entry, _Presenter.Model.Worklist.FindById(_RelatedUniqueID)))
            {
                return null;
            }

            Grid grid = new Grid();

            // Protocol layout: labels in column 0 and values in column 1. Rows 0 to 3 hold file
            // name, container type with protocol, data-set name and event count. Row 4 holds the
            // compensation role, only for children of a compensation container. Row 5 holds the
            // merged segment names.
            if (Entry.IsProtocol()) // Protocol / Unsaved Analysis
            {
                int rows = 6;
                int cols = 2;
                SetupRowsAndColumns(grid, rows, cols);

                // FileName
                AddTextBlock(grid, 0, 0, Resources.Worklist_ToolTip_FileName_Colon);
                // DataSet
                AddTextBlock(grid, 2, 0, Resources.Worklist_ToolTip_DataSet_Colon);
                // Number of Events
                AddTextBlock(grid, 3, 0, Resources.Worklist_ToolTip_EventCount_Colon);

                // FileName                          
                if (_Parent == null)
                {
                    AddTextBlock(grid, 0, 1, string.IsNullOrEmpty(Entry.FileName) ? Resources.Worklist_ToolTip_UnsavedAnalysis : Entry.FileName);
                    // ContainerType
                    AddTextBlock(grid, 1, 0, string.Format(CultureInfo.CurrentCulture,
                        Resources.Worklist_ToolTip_ContainerType_Colon, Entry.ContainerType.Description()));
                }
                else // child
                {
                    AddTextBlock(grid, 0, 1, string.IsNullOrEmpty(_Parent.FileName) ? Resources.Worklist_ToolTip_UnsavedAnalysis : _Parent.FileName);
                    // ContainerType
                    AddTextBlock(grid, 1, 0, string.Format(CultureInfo.CurrentCulture,
                        Resources.Worklist_ToolTip_ContainerType_Colon, _Parent.ContainerType.Description()));

                    // CompensationControlRole
                    // Only need if Compensation ContainerType 

                    if (_Parent.ContainerType == ContainerType.Compensation)
                    {

                        AddTextBlock(grid, 4, 0, Resources.Worklist_ToolTip_CompensationRole_Colon);

                        if (string.IsNullOrEmpty(ComponentString))
                        {
                            // The component text is built lazily, only on its first use here, with
                            // the parent as the fallback source.
                            BuildComponentString(_Parent);
                        }
                        AddTextBlock(grid, 4, 1, ComponentString);

                    }

                }

                // ProtocolName
                AddTextBlock(grid, 1, 1, ProtocolName);
                // DataSetName
                AddTextBlock(grid, 2, 1, GetDataSetToolTipDisplayName(Entry));
                // EventCount
                string eventCountText = BuildInteger(Entry.DataSet.EventCount);
                if (Entry.DataSet.Segments.Count > 1)
                {
                    // Merged
                    eventCountText = string.Format(CultureInfo.CurrentCulture, Resources.Worklist_ToolTip_Merged,
                        eventCountText);
                    Grid mergeGrid = new Grid();
                    int numSegments = Entry.DataSet.Segments.Count;
                    // Rows are the segment count halved and rounded up. Example: 5 segments give 3
                    // rows, and names fill column 0 top-down (segments 0 to 2) before wrapping to
                    // column 1 (segments 3 and 4).
                    int numRows = (numSegments % 2 == 0) ? numSegments / 2 : ((numSegments / 2) + 1);
                    SetupRowsAndColumns(mergeGrid, numRows, 2);
                    int row = 0;
                    int col = 0;
                    for (int idx = 0; idx < numSegments; idx++)
                    {
                        AddTextBlock(mergeGrid, row, col, Entry.DataSet.Segments[idx].Name);
                        row++;
                        if (row >= numRows)
                        {
                            row = 0;
                            col++;
                        }
                    }
                    // The segment grid is nested as one cell of the tooltip grid, beside its
                    // label.
                    AddToGrid(grid, mergeGrid, 5, 1);
                    AddTextBlock(grid, 5, 0, Resources.Worklist_ToolTip_MergedIdentifiers_Colon);
                }
                AddTextBlock(grid, 3, 1, eventCountText);
            }
            else if (this.Entry.IsComposite() || this.Entry.IsCompensation() )
            {
                // FileName, ContainerType
                int rows = 2;
                int cols = 2;
                SetupRowsAndColumns(grid, rows, cols);
                // FileName
                AddTextBlock(grid, 0, 0, Resources.Worklist_ToolTip_FileName_Colon);
                // ContainerType
                AddTextBlock(grid, 1, 0, string.Format(CultureInfo.CurrentCulture,
                    Resources.Worklist_ToolTip_ContainerType_Colon, Entry.ContainerType.Description()));
                // FileName's value.
                AddTextBlock(grid, 0, 1, string.IsNullOrEmpty(Entry.FileName) ? Resources.Worklist_ToolTip_UnsavedAnalysis : Entry.FileName);
                // ProtocolName
                AddTextBlock(grid, 1, 1, ProtocolName);
            }
            return grid;
        }

        public static string BuildInteger(int value)
        {
            // The user setting picks the format. Example: 12345 becomes "12,345" with N0 in an
            // English culture, or "12345" with D.
            return string.Format(CultureInfo.CurrentCulture,
                                    Settings.Default.User_Options_Statistics_Integer_UseThousandsSeparator ? "{0:N0}" : "{0:D}", value);
        }

        private static string GetDataSetToolTipDisplayName(WorklistEntry entry)
        {
            // An unnamed data set yields empty text. A display-name error adds only its first
            // message, in parentheses after the name.
            if (string.IsNullOrEmpty(entry.DataSet.Name))
            {
                return string.Empty;
            }
            InterpreterError error = entry.DataSet.DisplayNameError;
            if (error != null)
            {
                return string.Format(CultureInfo.CurrentCulture, "{0} ({1})",
                    entry.DataSet.DisplayName, error.Messages.First().ToString());
            }
            return entry.DataSet.DisplayName;
        }

        private static TextBlock BuildTextBlock(string text)
        {
            return new TextBlock { Text = text, Margin = new Thickness(5, 1, 5, 1), VerticalAlignment = VerticalAlignment.Top, HorizontalAlignment = HorizontalAlignment.Left };
        }

        public static void AddTextBlock(Grid grid, int row, int col, string text)
        {
            AddToGrid(grid, BuildTextBlock(text), row, col);
        }

        private static void AddToGrid(Grid grid, FrameworkElement fe, int row, int col)
        {
            grid.Children.Add(fe);
            Grid.SetRow(fe, row);
            Grid.SetColumn(fe, col);
        }

        public static void SetupRowsAndColumns(Grid grid, int numberRows, int numberCols)
        {
            // Adds auto-sized definitions to those already present rather than replacing them.
            for (int row = 0; row < numberRows; row++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            for (int col = 0; col < numberCols; col++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            }
        }

        
        private QCReportEntryWrapperCollection _Owner;
        

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnChanged(string propertyName)
        {
            // Called with an empty name by the ordering rules, which tells bindings to refresh
            // every property.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        #region IDisposable Members

        /// <summary>
        /// Allows a <see cref="QCReportEntryWrapper"/> to attempt to free resources and perform other cleanup operations before the
        /// <see cref="QCReportEntryWrapper"/> is reclaimed by garbage collection.
        /// </summary>
        ~QCReportEntryWrapper()
        {
            // The finalizer runs the same reference clearing as Dispose(false).
            Dispose(false);
        }

        /// <summary>
        /// Releases all resources used by this <see cref="QCReportEntryWrapper"/>.
        /// </summary>
        public void Dispose()
        {
            // Both disposal paths just drop the file reference, the model and the entry.
            // Afterwards the Entry, FileContentsRef and ToolTip getters throw.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            this._FileContentsRef = null;
            this._Model = null;
            this._QCEntry = null;
        }

        private void CheckNotDisposed()
        {
            // Disposal is detected only by _QCEntry being null.
            if (this._QCEntry == null)
                throw new ObjectDisposedException("QCReportEntryWrapper");
        }

        #endregion
    }
}
