/*
 * Wraps one worklist model entry for the WPF worklist view, exposing display strings (index,
 * component role, protocol name, data set name, modified marker), a merged-data icon and a tooltip
 * grid built on first read, and raising PropertyChanged so bindings refresh. The presenter is
 * expected to call Update(index) after the worklist changes. Update refreshes the child wrapper
 * collection, rewrites the index strings of this wrapper and its children, clears their cached
 * tooltips and rebuilds their component strings, and only then raises change notifications. A
 * tooltip is built only while the presenter's worklist still maps the stored id to this same entry
 * object.
 */
using System;
using System.Data;
using System.Drawing.Design;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;
using Grid = System.Windows.Controls.Grid;

namespace SELRODEX.Kaluza.UI.Worklist
{
    public class WorklistEntryWrapper : System.ComponentModel.INotifyPropertyChanged
    {
        private string _IndexString;
        private string _ComponentString;
        /// <summary>
        /// Cached tooltip; null means "not built yet". Update clears it, and BuildToolTip can
        /// return null, in which case the next read tries again.
        /// </summary>
        private Grid _ToolTip;

        /// <summary>
        /// Id captured at construction; BuildToolTip looks it up in the presenter's worklist to
        /// check that this wrapper's entry is still current.
        /// </summary>
        Guid _UniqueID;
        WorklistPresenter _Presenter;

        SELRODEX.Kaluza.Model.WorklistEntry _Entry;
        /// <summary>
        /// Set only when the entry has both an Owner and an Owner.Owner; null marks a top-level
        /// entry. When set, it supplies the protocol name, the tooltip's file name and container
        /// type, and the fallback for the Control component string.
        /// </summary>
        SELRODEX.Kaluza.Model.WorklistEntry _Parent;

        /// <summary>
        /// Sets or gets the datatype that child should be replaced with.  Used during
        /// drag and drop operations.
        /// </summary>
        private WorklistUnit _ReplaceType;          

        /// <summary>
        /// Stays null if the entry had no children when this wrapper was constructed; every use of
        /// it checks for null first.
        /// </summary>
        UpdateableCollection<SELRODEX.Kaluza.Model.WorklistEntry, WorklistEntryWrapper> _Children;

        public WorklistEntryWrapper(WorklistPresenter presenter, SELRODEX.Kaluza.Model.WorklistEntry entry)
        {
            if (presenter == null) throw new ArgumentNullException("presenter");
            if (entry == null) throw new ArgumentNullException("entry");

            _Presenter = presenter;
            _UniqueID = entry.UniqueId;
            _Entry = entry;

            // Both Owner levels are checked so that an entry directly under a root owner gets no
            // parent.
            if (_Entry.Owner != null && _Entry.Owner.Owner != null)
                _Parent = _Entry.Owner.Owner;

            if (_Entry.Children.Count > 0)
            {
                // An existing wrapper is matched to an entry by reference equality of the wrapped
                // entry, and a missing one is created with the same presenter, so child wrappers
                // never hold a different presenter.
                _Children =
                    new UpdateableCollection<WorklistEntry, WorklistEntryWrapper>(entry.Children,
                                                                                  (e, refEntry) =>
                                                                                  ReferenceEquals(e, refEntry.Entry),
                                                                                  e =>
                                                                                  new WorklistEntryWrapper(_Presenter, e));
            }
        }

        /// <summary>
        /// Order matters. The collection is updated first so the loop below sees the current
        /// children, and notifications are raised last so bound views read fully updated strings.
        /// The top-level index is formatted with the current culture.
        /// </summary>
        public void Update(int index)
        {
            // notify children collection...
            if (_Children != null)
                _Children.Update();

            // update self and our children properties...
            _IndexString = index.ToString( CultureInfo.CurrentCulture );
            _ToolTip = null;
            BuildComponentString(_Parent);

            if (_Children != null)
            {
                for (int i = 0; i < _Children.Count; ++i)
                {
                    // A child's index is the parent index, the culture's decimal separator and the
                    // child's 1-based position; with index 3 and separator ".", the children read
                    // "3.1", "3.2", and so on.
                    _Children[i]._IndexString = String.Format(CultureInfo.CurrentCulture, "{0}{1}{2}", index, 
                        CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, i + 1);
                    _Children[i]._ToolTip = null;
                    // Children use this wrapper's entry, not their own _Parent, as the fallback
                    // source for a Control component string.
                    _Children[i].BuildComponentString(Entry);
                }
            }

            // An empty property name tells WPF bindings that every property of the object may have
            // changed, so one call refreshes all bound values.
            OnChanged(string.Empty);

            if (_Children != null)
            {
                foreach (WorklistEntryWrapper child in _Children)
                {
                    child.OnChanged(string.Empty);
                }
            }
        }

        #region View Methods

        public WorklistEntry Entry
        {
            get { return _Entry; }
        }

        public UpdateableCollection<WorklistEntry, WorklistEntryWrapper> Children
        {
            get { return _Children; }
        }

        public WorklistUnit ReplaceType
        {
            get { return _ReplaceType; }
            set
            {
                if (_ReplaceType != value)
                {
                    _ReplaceType = value;
                    OnChanged("ReplaceType");
                }
            }
        }

        /// <summary>
        /// A nested entry shows its parent's protocol name; a top-level entry shows its own.
        /// </summary>
        public string ProtocolName
        {
            get
            {
                return (_Parent != null ? _Parent.Protocol.Name : Entry.Protocol.Name);
            }
        }

        public string IsModified
        {
            get
            {
                return 
                    Entry.IsModified
                    ? Resources.Common_ModifiedSymbol
                    : ""
                    ;
            }
        }

        /// <summary>
        /// The emptiness test uses DataSet.Name, but the text shown when a name exists is
        /// DataSet.DisplayName. With no name, a resource placeholder is shown instead.
        /// </summary>
        public string DataSetName
        {
            get
            {
                return (string.IsNullOrEmpty(Entry.DataSet.Name) ? Resources.Worklist_DropDataSet : Entry.DataSet.DisplayName);
            }
        }

        /// <summary>
        /// True only when a data set is named and its display name carries an interpreter error; an
        /// unnamed data set is never flagged.
        /// </summary>
        public bool IsDataSetNameError
        {
            get
            {
                return ((!string.IsNullOrEmpty(Entry.DataSet.Name)) && (Entry.DataSet.DisplayNameError != null));
            }
        }

        /// <summary>
        /// A new image is created from a pack URI on each read when the data set has more than one
        /// segment; with one or no segments there is no image.
        /// </summary>
        public BitmapImage MergedImage
        {
            get
            {
                if (Entry.DataSet.Segments.Count > 1)
                    return new BitmapImage(new Uri("pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/compress_green.png"));

                return null;
            }
        }

        /// <summary>
        /// 16 when the merged icon shows and 0 otherwise, so the icon column takes no space for
        /// unmerged data.
        /// </summary>
        public double MergedImageWidth
        {
            get
            {
                return (Entry.DataSet.Segments.Count > 1 ? 16 : 0);
            }
        }

        public string IndexString
        {
            get { return _IndexString; }
        }

        public string ComponentString
        {
            get { return this._ComponentString; }
        }

        public Grid ToolTip
        {
            get
            {
                if (_ToolTip == null)
                    _ToolTip = BuildToolTip();

                return _ToolTip;
            }
        }

        /// <summary>
        /// Maps the entry's component type to a resource string. For Control, the entry's own
        /// ControlDetector is used, falling back to the given parent's when empty. Any other
        /// component type leaves _ComponentString as it was.
        /// </summary>
        public void BuildComponentString(SELRODEX.Kaluza.Model.WorklistEntry parent)
        {
            SELRODEX.Kaluza.Model.ComponentType cType = Entry.ComponentType;

            if (cType == ComponentType.None)
            {
                _ComponentString = Resources.ComponentType_None;
            }
            else if (cType == ComponentType.Autofluorescence)
            {
                _ComponentString = Resources.ComponentType_Autofluorescence;
            }
            else if (cType == ComponentType.Verification)
            {
                _ComponentString = Resources.ComponentType_Verification;
            }
            else if (cType == ComponentType.Control)
            {
                _ComponentString = GetControlComponentString(Entry);

                if (string.IsNullOrEmpty(_ComponentString) && parent != null)
                {
                    _ComponentString = GetControlComponentString(parent);
                }
            }
        }

        private static string GetControlComponentString(SELRODEX.Kaluza.Model.WorklistEntry we)
        {            
            return we.ControlDetector;
        }

        /// <summary>
        /// Returns null if the presenter's worklist no longer holds this entry under the stored id.
        /// Protocol entries get a 6×2 grid with label and value rows: 0 file name, 1 container type
        /// and protocol name, 2 data set, 3 event count, 4 compensation role, 5 merged identifiers.
        /// Composite and compensation entries get a 2×2 grid. Any other entry yields an empty grid.
        /// </summary>
        private Grid BuildToolTip()
        {
            if (!object.ReferenceEquals(this.Entry, this._Presenter.Model.Worklist.FindById(_UniqueID)))
            {
                return null;
            }

            Grid tip = new Grid();

            if (this.Entry.IsProtocol())
            {
                SetupRowsAndColumns(tip, 6, 2);
                AddTextBlock(tip, 0, 0, Resources.Worklist_ToolTip_FileName_Colon);
                AddTextBlock(tip, 2, 0, Resources.Worklist_ToolTip_DataSet_Colon);
                AddTextBlock(tip, 3, 0, Resources.Worklist_ToolTip_EventCount_Colon);

                // A top-level protocol shows its own file and container type; a nested one shows
                // those of the parent that holds it.
                if (_Parent == null)
                {
                    AddTextBlock(tip, 0, 1, (string.IsNullOrEmpty(Entry.FileName) ? Resources.Worklist_ToolTip_UnsavedAnalysis : Entry.FileName));
                    AddTextBlock(tip, 1, 0, string.Format(CultureInfo.CurrentCulture, Resources.Worklist_ToolTip_ContainerType_Colon, Entry.ContainerType.Description()));
                }
                else
                {
                    AddTextBlock(tip, 0, 1, (string.IsNullOrEmpty(_Parent.FileName) ? Resources.Worklist_ToolTip_UnsavedAnalysis : _Parent.FileName));
                    AddTextBlock(tip, 1, 0, string.Format(CultureInfo.CurrentCulture, Resources.Worklist_ToolTip_ContainerType_Colon, _Parent.ContainerType.Description()));
                    if (_Parent.ContainerType == SELRODEX.Kaluza.Model.ContainerType.Compensation)
                    {
                        AddTextBlock(tip, 4, 0, Resources.Worklist_ToolTip_CompensationRole_Colon);

                        // The role row reads ComponentString, which may not be built yet, so it is
                        // built here using the parent as fallback source.
                        if (string.IsNullOrEmpty(ComponentString))
                        {
                            this.BuildComponentString(this._Parent);
                        }
                        AddTextBlock(tip, 4, 1, this.ComponentString);
                    }
                }

                AddTextBlock(tip, 1, 1, ProtocolName);
                AddTextBlock(tip, 2, 1, GetDataSetToolTipDisplayName(Entry));

                string evCount =  BuildInteger(Entry.DataSet.EventCount);

                // For merged data, the count text is wrapped in the merged resource format, and a
                // nested grid lists the segment names.
                if (Entry.DataSet.Segments.Count > 1)
                {
                    evCount = String.Format(CultureInfo.CurrentCulture, Resources.Worklist_ToolTip_Merged, evCount); 

                    Grid mergeTip = new Grid();

                    int numSegs = this.Entry.DataSet.Segments.Count;
                    // Rows are the number of segments divided by two, rounded up: 5 segments give
                    // 3 rows. Names fill column 0 top to bottom, then column 1, so segments 0–2 go
                    // left and 3–4 go right.
                    int numRows = (numSegs % 2 == 0 ? numSegs / 2 : (numSegs / 2) + 1);

                    SetupRowsAndColumns(mergeTip, numRows, 2);

                    int cc = 0;
                    int rr = 0;
                    for (int i = 0; i < numSegs; ++i)
                    {
                        AddTextBlock(mergeTip, rr, cc, this.Entry.DataSet.Segments[i].Name);
                        rr++;
                        if (rr >= numRows)
                        {
                            rr = 0;
                            cc++;
                        }
                    }

                    AddToGrid(tip, mergeTip, 5, 1);
                    AddTextBlock(tip, 5, 0, Resources.Worklist_ToolTip_MergedIdentifiers_Colon);
                }

                AddTextBlock(tip, 3, 1, evCount);

            }
            else if (this.Entry.IsComposite() || this.Entry.IsCompensation())
            {
                SetupRowsAndColumns(tip, 2, 2);
                AddTextBlock(tip, 0, 0, Resources.Worklist_ToolTip_FileName_Colon);
                AddTextBlock(tip, 1, 0, string.Format(CultureInfo.CurrentCulture, Resources.Worklist_ToolTip_ContainerType_Colon, this.Entry.ContainerType.Description()));
                AddTextBlock(tip, 0, 1, (string.IsNullOrEmpty(this.Entry.FileName) ? Resources.Worklist_ToolTip_UnsavedAnalysis : this.Entry.FileName));
                AddTextBlock(tip, 1, 1, ProtocolName);
            }

            return tip;
        }

        /// <summary>
        /// With the user option set, "N0" adds the current culture's group separators with no
        /// decimals (1234567 becomes "1,234,567" in en-US); otherwise "D" gives plain digits
        /// ("1234567").
        /// </summary>
        public static string BuildInteger(int value)
        {
            return String.Format(CultureInfo.CurrentCulture, Settings.Default.User_Options_Statistics_Integer_UseThousandsSeparator ? "{0:N0}" : "{0:D}", value);
        }

        /// <summary>
        /// Gives empty text for an unnamed data set. When there is a display-name error, the first
        /// error message is added in parentheses after the display name.
        /// </summary>
        private static string GetDataSetToolTipDisplayName(SELRODEX.Kaluza.Model.WorklistEntry entry)
        {
            if (string.IsNullOrEmpty(entry.DataSet.Name))
                return string.Empty;

            InterpreterError error = entry.DataSet.DisplayNameError;
            if (error != null)
            {
                return string.Format(CultureInfo.CurrentCulture, "{0} ({1})", entry.DataSet.DisplayName, error.Messages.First());
            }
            else
            {
                return entry.DataSet.DisplayName;
            }
        }

        /// <summary>
        /// Top-left alignment with a margin of 5 horizontally and 1 vertically keeps the label and
        /// value cells compact and lined up.
        /// </summary>
        private static TextBlock BuildTextBlock(string text)
        {
            return new TextBlock
            {
                Text = text,
                Margin = new Thickness(5, 1, 5, 1),
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left
            };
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

        /// <summary>
        /// Adds auto-sized rows and columns to whatever definitions the grid already has, so each
        /// grid is meant to be set up once.
        /// </summary>
        public static void SetupRowsAndColumns(Grid grid, int numberRows, int numberCols)
        {
            for (int i = 0; i < numberRows; ++i)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            for (int i = 0; i < numberCols; ++i)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            }
        }

        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot cause a null invocation.
        /// </summary>
        public void OnChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
