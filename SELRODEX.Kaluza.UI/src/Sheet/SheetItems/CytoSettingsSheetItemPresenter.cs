/*
 * Presenter for a compensation settings sheet item. It mirrors the model's selected worklist entry
 * into observable collections for binding: one CompensationDataSet per child entry (or one for a
 * plain entry), plus the spillover rows and autofluorescence values of the data set in view. On
 * link it subscribes to Model.Changed and picks a data set index. Assigning CurrentDataSetIndex
 * points the sheet item at the matching data set reference and then reloads. Each reload rebuilds
 * a collection when its size changes and otherwise copies values into the existing objects, then
 * passes detector and spillover counts to the sheet item.
 */
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Pane;
using SettingsProperties = SELRODEX.Kaluza.UI.Properties.Settings;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using SELRODEX.Kaluza.Core;
using System.Collections.ObjectModel;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    public class CytoSettingsSheetItemPresenter : BaseSheetItemPresenter, INotifyPropertyChanged
    {
        #region Members

        #region Inherited public members ..................................................

        /// <summary>
        /// Holds the entry's own data set, wrapped, for compensation and composite entries. It is
        /// set only on those paths, so it keeps its last value otherwise. UpdateCompensation reads
        /// its spillover for compensation entries.
        /// </summary>
        private CompensationDataSet _ParentDataSet;

        /// <see cref="System.ComponentModel.INotifyPropertyChanged.PropertyChanged"/>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Background is not set by UpdatePropertiesFromModel; Foreground and the font values are
        /// refreshed there from the sheet item.
        /// </summary>
        public Brush Background { get; set; }
        public Brush Foreground { get; set; }
        public FontFamily FontFamily { get; private set; }
        public double FontSize { get; private set; }
        public FontStyle FontStyle { get; private set; }
        public FontWeight FontWeight { get; private set; }

        #endregion .........................................................................

        #region Inherited protected members ...............................................

        #endregion .........................................................................

        #region Public properties and indexers -- INTERNAL USE ONLY .......................

        /// <summary>
        /// Null whenever the presenter is not linked; otherwise it is the worklist entry at the
        /// model's selected index. Most members below dereference it, so they expect a linked
        /// presenter.
        /// </summary>
        internal WorklistEntry SelectedEntry
        {
            get
            {
                if (!CanOperate) { return null; }
                return Model.Worklist[Model.Worklist.SelectedEntryIndex];
            }
        }
        /// <summary>
        /// True only when linked and the selected entry's children have LinkCompensation set. The
        /// setter always throws, so bindings cannot change the value through this property.
        /// </summary>
        public bool IsCompensationLinked
        {
            get { return IsMVPLinked && CanOperate && SelectedEntry.Children.LinkCompensation; }
            set { throw new InvalidOperationException("IsCompensationLinked must be set via the SetIsCompensationLinked method"); }
        }
        #endregion

        #region Public properties and indexers -- INTENDED FOR DATA BINDING ...............
        /// <summary>
        /// A value of -1 means no data set is chosen. The setter skips all work when the value is
        /// unchanged; otherwise it retargets the sheet item's DataSetRef and then reloads, in that
        /// order.
        /// </summary>
        private int _CurrentDataSetIndex = -1;
        public int CurrentDataSetIndex
        {
            get
            {
                return _CurrentDataSetIndex;
            }
            set
            {
                if (_CurrentDataSetIndex == value)
                {
                    return;
                }
                _CurrentDataSetIndex = value;
                
                UpdateDataSet();
                
                LoadData();
            }
        }

        /// <summary>
        /// Picks the first data set reference of the selected entry's protocol whose Index equals
        /// the current index and whose owner's owner is the sheet item's protocol. If none matches,
        /// the item's reference is left as it was.
        /// </summary>
        void UpdateDataSet()
        {            
            foreach (var dsr in SelectedEntry.Protocol.DataSetRefs)
            {
                if (dsr.Index == _CurrentDataSetIndex && ((CytoSettingsSheetItem)Node.Item).Protocol == dsr.Owner.Owner)
                {
                    ((CytoSettingsSheetItem)Node.Item).DataSetRef = dsr;
                    break;
                }
            }
        }
       
        /// <summary>
        /// Returns the index of the only Verification child, or -1 when there are none or several.
        /// Example: one other child followed by two Verification children gives -1.
        /// </summary>
        internal int VerificationDataSetIndex
        {
            get
            {
                List<int> verificationEntries = new List<int>();
                for (int i = 0; i < SelectedEntry.Children.Count; i++)
                {
                    if (SelectedEntry.Children[i].ComponentType == ComponentType.Verification)
                    {
                        verificationEntries.Add(i);
                    }
                }
                if (verificationEntries.Count != 1)
                {
                    return -1;
                }
                return verificationEntries[0];
            }
        }

        /// <summary>
        /// True only for a compensation entry with exactly one Verification child whose compensated
        /// detector names match the entry's own, compared with Detector.NameComparer.Equals.
        /// </summary>
        public bool HasVerification
        {
            get
            {
                if (IsCompensation)
                {
                    if (SelectedEntry.Children.Count(we => we.ComponentType == ComponentType.Verification) == 1)
                    {
                        return SelectedEntry.Protocol.Compensation.CompensatedDetectorNames.SetEquals(
                                    SelectedEntry.Children[VerificationDataSetIndex].Protocol.Compensation.CompensatedDetectorNames,
                                    Detector.NameComparer.Equals);
                    }
                }
                return false;
            }
        }

        public bool IsComposite
        {
            get { return (this.SelectedEntry != null) && SelectedEntry.IsComposite(); }
        }

        public bool IsCompensation
        {
            get { return (this.SelectedEntry != null) && SelectedEntry.IsCompensation(); }
        }

        /// <summary>
        /// Assignment mode means a compensation entry whose protocol has no sheets yet.
        /// </summary>
        public bool InAssignmentMode
        {
            get { return this.IsCompensation && this.SelectedEntry.Protocol.Sheets.Count == 0; }
        }

        /// <summary>
        /// Returns the same collection as DataSets, exposed as a non-generic IList.
        /// </summary>
        public IList GenericDataSets
        {
            get { return _DataSets; }
        }

        #region DataSets
        /// <summary>
        /// The collection object never changes; loads clear, refill or update its items, so
        /// bindings on it stay attached.
        /// </summary>
        private readonly ObservableCollection<CompensationDataSet> _DataSets = new ObservableCollection<CompensationDataSet>();

        public ObservableCollection<CompensationDataSet> DataSets
        {
            get { return _DataSets; }
        }

        public CompensationDataSet ParentDataSet
        {
            get { return _ParentDataSet; }
        }

        #endregion

        #region Spillover

        /// <summary>
        /// Holds the spillover rows shown for the current data set. UpdateCompensation either
        /// refills it or writes values into its existing entries.
        /// </summary>
        private readonly SpilloverCollection _Spillover = new SpilloverCollection();

        public SpilloverCollection Spillover
        {
            get { return  _Spillover; }
        }

        #endregion

        #region Background

        /// <summary>
        /// Holds the autofluorescence values kept at the same positions as the spillover rows and
        /// filled by UpdateCompensation.
        /// </summary>
        private readonly ObservableCollection<ObservableValue> _Autofluorescence = new ObservableCollection<ObservableValue>();

        public ObservableCollection<ObservableValue> Autofluorescence
        {
            get { return _Autofluorescence; }
        }

        #endregion

        /// <summary>
        /// Sliders show only in Visual compensation mode. The setter always throws because the mode
        /// is read from the model's analysis.
        /// </summary>
        public bool ShowCompensationSliders
        {
            get { return this.Model.Analysis.CompensationMode == CompensationMode.Visual; }
            set { throw new InvalidOperationException("CompensationMode must be set via the Model"); }
        }

        #region NumberOfDecimalPlaces
        /// <summary>
        /// Starts from the user setting and is reread on every load. The private setter raises
        /// PropertyChanged only when the value differs.
        /// </summary>
        private int _NumberOfDecimalPlaces = SettingsProperties.Default.User_Options_Compensation_NumberDecimalPlaces;
        public int NumberOfDecimalPlaces
        {
            get
            {
                return _NumberOfDecimalPlaces;
            }
            private set
            {
                if (_NumberOfDecimalPlaces == value)
                {
                    return;
                }
                _NumberOfDecimalPlaces = value;
                OnPropertyChanged("NumberOfDecimalPlaces");
            }
        }
        #endregion NumberOfDecimalPlaces        

        public bool IsSelectedChildIndexValid(int index)
        {
            return CommonUtilities.IsSelectedChildIndexValid(Model, index);
        }
        /// <summary>
        /// Returns false without touching the model when the index fails validation; otherwise it
        /// returns the result from CommonUtilities.
        /// </summary>
        public bool SetSelectedChildIndex(int index)
        {
            if (!IsSelectedChildIndexValid(index))
            {
                return false;
            }
            return CommonUtilities.SetSelectedChildIndex(Model, index);
        }

        /// <summary>
        /// Marks this item as selected and then asks the model to apply the change.
        /// </summary>
        public void ModeChangedBySide()
        {
            Node.Item.IsSelected = true;
            Model.PerformChange();
        }

        #endregion .........................................................................

        #region Inherited protected members ...............................................

        /// <summary> PropertyChanged event handler for this presenter
        /// </summary>
        protected void OnPropertyChanged(string property)
        {
            // Nothing is raised when no handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <see cref="BaseMvpPresenter.OnLinked"/>
        protected override void OnLinked(EventArgs e)
        {
            base.OnLinked(e);

            // This subscription is removed again in OnUnlinked.
            this.Model.Changed += Model_Changed;

            // An index stored on the sheet item wins; -1 means none is stored and a fallback is
            // chosen. Compensation entries use -1 in assignment mode, else the single verification
            // child when HasVerification holds, else the model's selected child. Other entries use
            // the model's selected child.
            int calculatedDataSetIndex = Node.Item.GetDataSetIndex();

            if (calculatedDataSetIndex == -1)
            {
                if (this.IsCompensation)
                {
                    calculatedDataSetIndex = this.InAssignmentMode
                            ? -1
                            : this.HasVerification ? this.VerificationDataSetIndex : this.Model.GetSelectedChildIndex();
                }
                else
                {
                    calculatedDataSetIndex = this.Model.GetSelectedChildIndex();
                }
            }

            // Goes through the setter, so when the result equals the current field (for example -1
            // on a fresh presenter) no reload happens here.
            CurrentDataSetIndex = calculatedDataSetIndex;
        }

        /// <summary>To Load the data set and composition from Model to sheet IP</summary>
        private void LoadData()
        {
            // Collections are loaded before counts are passed on, since SetSheetItemData reads
            // Detectors and Spillover.Count.
            LoadDataSetAndComposition();

            if (IsMVPLinked)
            {
                SetSheetItemData();
            }
        }
        /// <summary>To pass the detector and spillover counts to the sheet item</summary>
        private void SetSheetItemData()
        {
            // Detectors is rebuilt on each read, so its count reflects the current entry's
            // columns.
            var cytoSheetItem = Node.Item as CytoSettingsSheetItem;
            if (cytoSheetItem != null)
            {                
                cytoSheetItem.SetItemData(Detectors.Count, Spillover.Count);                   
            }
        }        

        /// <see cref="BaseMvpPresenter.OnUnlinked"/>
        protected override void OnUnlinked(EventArgs e)
        {
            this.Model.Changed -= Model_Changed;
            base.OnUnlinked(e);
        }

        /// <summary>
        /// True only while Model_Changed is reloading. The finally block resets it even if the
        /// reload throws.
        /// </summary>
        public bool Updating { get; private set; }

        private void Model_Changed(object sender, ModelChangedEventArgs e)
        {
            try
            {
                this.Updating = true;
                // The item's data set index moves when an earlier data set is removed, so it is
                // taken again before the reload indexes the shorter collections with it.
                _CurrentDataSetIndex = Node.Item.GetDataSetIndex();
                // Because the index was written to the field rather than the property, the
                // unchanged-value check and UpdateDataSet are skipped, and LoadData runs on every
                // model change.
                LoadData();
            }
            finally
            {
                this.Updating = false;
            }
        }

        #region Load model to IP

        /// <summary>To load the data set and composition from Cyto Model</summary>
        protected void LoadDataSetAndComposition()
        {
            // The decimal places setting is reread first, even when the presenter is not linked.
            NumberOfDecimalPlaces = SettingsProperties.Default.User_Options_Compensation_NumberDecimalPlaces;

            // When unlinked, all three collections are emptied so bindings show nothing.
            if (!CanOperate)
            {
                this._DataSets.Clear();
                this._Spillover.Clear();
                this._Autofluorescence.Clear();

                return;
            }

            // Composite and compensation entries get one data set per child; other entries get one
            // for themselves. Example: a compensation entry with 4 children expects 4.
            var nExpectedCount = (IsComposite || IsCompensation) ? SelectedEntry.Children.Count : 1;

            // A count mismatch rebuilds the list. A match copies fresh values into the existing
            // CompensationDataSet objects, so items bound to them stay attached.
            if (nExpectedCount != this._DataSets.Count)
            {
                this._DataSets.Clear();

                if (!(IsComposite || IsCompensation))
                {
                    this._DataSets.Add(new CompensationDataSet(this.SelectedEntry.DataSet));
                }
                else
                {
                    foreach (var entry in this.SelectedEntry.Children)
                    {
                        this._DataSets.Add(new CompensationDataSet(entry.DataSet));
                    }
                    this._ParentDataSet = new CompensationDataSet(this.SelectedEntry.DataSet);
                }
            }
            else
            {
                if (!(IsComposite || IsCompensation))
                {
                    this._DataSets[0].CopyFrom(new CompensationDataSet(this.SelectedEntry.DataSet));
                }
                else
                {
                    // Children are matched to the existing list position by position.
                    for (int i = 0; i < this._DataSets.Count; i++)
                    {
                        this._DataSets[i].CopyFrom(new CompensationDataSet(this.SelectedEntry.Children[i].DataSet));
                    }
                    this._ParentDataSet = new CompensationDataSet(this.SelectedEntry.DataSet);
                }
            }

            // Spillover and autofluorescence are refreshed after the data sets, since the
            // non-compensation path reads _DataSets at the current index.
            this.UpdateCompensation();
        }

        /// <summary>To load the detectors from worklist entry</summary>
        /// <param name="workListEntry">worklist entry from the model</param>
        /// <returns>detectors from worklist entry</returns>
        public List<Detector> LoadDetectorsFromWorkListEntry(WorklistEntry workListEntry)
        {
            List<Detector> detectors = new List<Detector>();

            foreach (Detector detector in workListEntry.Protocol.Detectors)
            {
                // Detectors are returned in protocol order, leaving out any whose name equals Time
                // under case-sensitive string Equals.
                if (!detector.Name.Equals("Time"))
                {
                    detectors.Add(detector);
                }
            }

            return detectors;
        }

        /// <summary>To get the selected worklist entry</summary>
        public WorklistEntry SelectedWorkListEntry
        {
            get
            {
                // For composite and compensation entries this indexes Children with the current
                // data set index, so that index must be a valid child position. Otherwise it
                // returns the entry itself.
                WorklistEntry selectedEntry = (IsComposite || IsCompensation) ? SelectedEntry.Children[this._CurrentDataSetIndex] : SelectedEntry;
                return selectedEntry;
            }
        }

        /// <summary>To update the spillover value</summary>
        private void UpdateCompensation()
        {
            // There are four cases. No data set chosen clears both lists; compensation entries
            // copy the parent data set's rows; a size mismatch with the current data set rebuilds
            // from it; matching sizes copy values in place.
            if (CurrentDataSetIndex == -1)
            {
                this._Spillover.Clear();
                this._Autofluorescence.Clear();
            }
            else if (this.IsCompensation)
            {
                this._Spillover.Clear();
                this._Autofluorescence.Clear();

                // Autofluorescence is read at the same positions as the spillover rows, so the
                // parent must hold at least as many autofluorescence values as spillover rows.
                for (int i = 0; i < _ParentDataSet.Spillover.Count; ++i)
                {
                    this._Spillover.Add(this._ParentDataSet.Spillover[i]);
                    this._Autofluorescence.Add(this._ParentDataSet.Autofluorescence[i]);
                }
            }
            else if (this._Spillover.Count != this._DataSets[this.CurrentDataSetIndex].Spillover.Count ||
                     this._Autofluorescence.Count != this._DataSets[this.CurrentDataSetIndex].Autofluorescence.Count)
            {
                this._Spillover.Clear();
                this._Autofluorescence.Clear();

                for (int i = 0; i < this._DataSets[this.CurrentDataSetIndex].Spillover.Count; ++i)
                {
                    this._Autofluorescence.Add(this._DataSets[this.CurrentDataSetIndex].Autofluorescence[i]);
                    this._Spillover.Add(this._DataSets[this.CurrentDataSetIndex].Spillover[i]);
                }
            }
            else
            {
                // Writing Value, Parameter1 and Parameter2 into existing elements keeps the same
                // row objects in the bound collections instead of resetting them.
                for (int i = 0; i < this._DataSets[this.CurrentDataSetIndex].Spillover.Count; ++i)
                {
                    this._Autofluorescence[i].Value = this._DataSets[this.CurrentDataSetIndex].Autofluorescence[i].Value;

                    for (int j = 0; j < this._DataSets[this.CurrentDataSetIndex].Spillover[i].Count; ++j)
                    {
                        this._Spillover[i][j].Value = this._DataSets[this.CurrentDataSetIndex].Spillover[i][j].Value;

                        this._Spillover[i][j].Parameter1 = this._DataSets[this.CurrentDataSetIndex].Spillover[i][j].Parameter1;
                        this._Spillover[i][j].Parameter2 = this._DataSets[this.CurrentDataSetIndex].Spillover[i][j].Parameter2;
                    }
                }
            }
        }
        #endregion Load model to IP

        #endregion .........................................................................

        #endregion

        #region Constructor

        /// <summary>Creates the presenter for the given host and sheet item node</summary>
        public CytoSettingsSheetItemPresenter(ISheetItemHost host, SheetItemNode node)
            : base(host, node)
        {
        }

        #endregion

        #region Getter properties

        /// <summary>To get the analysis model</summary>
        public AnalysisModel Model
        {
            get { return (AnalysisModel)base.Model; }
        }
        #endregion

        #region Methods

        #region Virtual methods

        protected override void UpdatePropertiesFromModel()
        {
            // Foreground and font settings are read from the sheet item through the format
            // utilities before the base update runs.
            CytoSettingsSheetItem cytoSettingsSheetItem = this.Node.Item as CytoSettingsSheetItem;

            this.Foreground = CytoSettingsSheetItemFormatUtilities.GetForegroundBrush(cytoSettingsSheetItem);
            this.FontFamily = CytoSettingsSheetItemFormatUtilities.GetFontFamily(cytoSettingsSheetItem);
            this.FontSize = CytoSettingsSheetItemFormatUtilities.GetFontSize(cytoSettingsSheetItem);
            this.FontWeight = CytoSettingsSheetItemFormatUtilities.GetFontWeight(cytoSettingsSheetItem);

            base.UpdatePropertiesFromModel();
        }

        protected internal override BaseSheetItemView CreateView()
        {
            return new CytoSettingsSheetItemView();
        }

        #endregion
        
        /// <summary>
        /// Every member that reads the model's worklist depends on this link state.
        /// </summary>
        protected bool CanOperate
        {
            get { return this.IsMVPLinked; }
        }

        #region Detectors

        /// <summary>To get the list of detectors from the selected worklist entry</summary>
        /// <value>detectors from worklist entry</value>
        public List<Detector> Detectors
        {
            get
            {
                List<Detector> detectors = new List<Detector>();

                // An empty list is returned when the entry, its data set or its columns are null.
                if (this.SelectedWorkListEntry != null && this.SelectedWorkListEntry.DataSet != null && this.SelectedWorkListEntry.DataSet.Columns != null)
                {
                    // Deleted columns and columns with a Customized or Time source type are left
                    // out.
                    List<DataColumn> dataDetectors = this.SelectedWorkListEntry.DataSet.Columns.Where(c =>
                        c.State != DataColumnState.Deleted && c.SourceType != SourceType.Customized && c.SourceType != SourceType.Time).ToList();

                    foreach (DataColumn dataDetector in dataDetectors)
                    {
                        string detectorName = dataDetector.Detector;
                        // Only the first column for each detector name creates a Detector.
                        // Example: two columns that share detector name A give one entry.
                        if ((detectors.FirstIndex(d => d.Name.Equals(detectorName))) == -1)
                        {
                            Detector detector = new Detector(dataDetector);
                            detectors.Add(detector);
                        }
                    }
                }

                return detectors;
            }
        }

        #endregion

        #endregion
    }
}
