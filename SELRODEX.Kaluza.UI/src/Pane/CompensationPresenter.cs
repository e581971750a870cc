using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Threading;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Pane
{
    /// <summary>
    /// Presenter for the compensation pane.
    /// </summary>
    public class CompensationPresenter : AttributesPresenter
    {
        #region Public methods

        /// <summary>
        /// Checks that an autofluorescence value is valid for the pane.
        /// </summary>
        /// <param name="autofluorescence">The autofluorescence value</param>
        internal static InputState CheckAutofluorescenceValid(
            double autofluorescence)
        {
            if (!SELRODEX.Kaluza.Model.Autofluorescence.IsValid(autofluorescence))
                return InputState.Error;

            return InputState.Okay;
        }

        /// <summary>
        /// [Called on LostFocus] Called when the user manually changes
        /// an autofluorescence value.
        /// </summary>
        /// <param name="autofluorescence">The autofluorescence value</param>
        /// <param name="paramIndex">The index of the associated detector</param>
        /// <returns>Whether a change was made</returns>
        internal bool AutofluorescenceLostFocus(
            double autofluorescence,
            int paramIndex)
        {
            // Composites and compensation controls keep their values on each child, so the child
            // for the current data set is edited; otherwise the selected entry itself.
            WorklistEntry we = IsComposite || IsCompensation ? 
                SelectedEntry.Children[CurrentDataSetIndex] : SelectedEntry;

            string detectorName = DataSets[CurrentDataSetIndex].Detectors[paramIndex];

            bool autofluorescenceUnchanged = 
                DoubleUtilities.AreClose(autofluorescence, 
                    we.Protocol.Compensation.Autofluorescence[detectorName]);
            
            // Unlike spillover, any state other than Okay rejects the value, so autofluorescence
            // has no warning range.
            if (autofluorescenceUnchanged ||
                CheckAutofluorescenceValid(autofluorescence) != InputState.Okay)
                return false;

            if (IsCompensationLinked)
            {
                // Change all for this detector
                CompoundAction ca = new CompoundAction(
                    Properties.Resources.SetAutoFluorescenceValueAction_Description);
    
                // The loop runs over all DataSets and assumes each child of the selected entry has
                // a detector with this name; one undoable compound action covers every child.
                for (int wIndex = 0; wIndex < DataSets.Count; wIndex++)
                {
                    DetectorSelection ds = new DetectorSelection(
                        SelectedEntry.Children[wIndex].Protocol.Detectors[detectorName]);

                    SetAutofluorescenceValueAction action = new SetAutofluorescenceValueAction(
                        ds, autofluorescence);

                    ca.Add(action);
                }

                Model.Execute(ca);
            }
            else
            {
                // Change just the single value.
                DetectorSelection ds = new DetectorSelection(
                    we.Protocol.Detectors[detectorName]);

                SetAutofluorescenceValueAction action = new SetAutofluorescenceValueAction(
                    ds, autofluorescence);

                Model.Execute(action);
            }

            return true;
        }

        /// <summary>
        /// Checks that a spillover value is valid for the pane. Returns an enum with the check result.
        /// </summary>
        /// <param name="spillover">The spillover value</param>
        /// <returns>Input state for the value</returns>
        internal static InputState CheckSpilloverValid(double spillover)
        {
            if (!SELRODEX.Kaluza.Model.Spillover.IsValid(spillover))
                return InputState.Error;

            // Example: 3.2 passes IsValid but is outside 0..1, so it is a Warning and still
            // accepted; 6 is outside -5..5 and is an Error.
            if (spillover < -5 || spillover > 5)
                return InputState.Error;

            if (spillover < 0 || spillover > 1)
                return InputState.Warning;

            return InputState.Okay;
        }

        /// <summary>
        /// [Called on LostFocus] Called when the user manually changes
        /// a spillover value.
        /// </summary>
        /// <param name="spillover">The spillover value</param>
        /// <param name="parameter1Index">The index of the row detector</param>
        /// <param name="parameter2Index">The index of the column detector</param>
        /// <returns>Whether a change was made</returns>
        internal bool SpilloverLostFocus(
            double spillover,
            int parameter1Index,
            int parameter2Index)
        {
            string parameter1 = DataSets[CurrentDataSetIndex].Detectors[parameter1Index];
            string parameter2 = DataSets[CurrentDataSetIndex].Detectors[parameter2Index];
                        
            WorklistEntry we = IsComposite || IsCompensation ?
                SelectedEntry.Children[CurrentDataSetIndex] : SelectedEntry;

            bool spilloverUnchanged =
                DoubleUtilities.AreClose(spillover, 
                    we.Protocol.Compensation.Spillover[parameter1, parameter2]);

            // Warnings are accepted here; only Error values are rejected.
            if (spilloverUnchanged || CheckSpilloverValid(spillover) == InputState.Error)
                return false;

            if (IsCompensationLinked)
            {
                // Change all for this spillover value
                CompoundAction ca = new CompoundAction(
                    Properties.Resources.SetSpilloverValueAction_Description);
    
                for (int wIndex = 0; wIndex < DataSets.Count; wIndex++)
                {
                    Detector rowDetector = SelectedEntry.Children[wIndex].Protocol.Detectors[parameter1];
                    Detector columnDetector = SelectedEntry.Children[wIndex].Protocol.Detectors[parameter2];
                    DetectorSpilloverSelection dss = new DetectorSpilloverSelection(rowDetector, columnDetector)
                    {
                        Presenter = this
                    };

                    SetSpilloverValueAction action = new SetSpilloverValueAction(dss, spillover);
                    ca.Add(action);
                }

                Model.Execute(ca);
            }
            else
            {
                // Change just the single spillover.
                Detector rowDetector = we.Protocol.Detectors[parameter1];
                Detector columnDetector = we.Protocol.Detectors[parameter2];
                DetectorSpilloverSelection dss = new DetectorSpilloverSelection(rowDetector, columnDetector)
                {
                    Presenter = this
                };

                SetSpilloverValueAction action = new SetSpilloverValueAction(dss, spillover);
                Model.Execute(action);
            }

            return true;
        }

        /// <summary>
        /// Clears both spillover and autofluorescence values from the current Protocol.
        /// </summary>
        internal void ClearValues()
        {
            // Unlike the edit methods, a compensation control that is not composite clears its own
            // protocol, not the current child's.
            Protocol protocol = IsComposite ?
                SelectedEntry.Children[CurrentDataSetIndex].Protocol : SelectedEntry.Protocol;
            
            // Nothing is executed when compensation is already empty, so no empty undo step is
            // added.
            if (!protocol.Compensation.IsEmpty)
            {
                ClearCompensationAction action = new ClearCompensationAction(
                    new ProtocolSelection(protocol));

                Model.Execute(action);
            }
        }

        /// <summary>
        /// Copies the current compensation values to the specified datasets.
        /// </summary>
        /// <param name="copyTo">The target datasets.</param>
        /// <returns>Whether a copy occurred.</returns>
        public bool CopyButtonPressed(IEnumerable<CompensationDataSet> copyTo)
        {
            List<int> indices = new List<int>();

            foreach (CompensationDataSet ds in copyTo)
            {
                // A data set not in DataSets gives index -1, which is passed on unchanged.
                indices.Add(DataSets.IndexOf(ds));
            }

            CopyToDataSetsAction action = new CopyToDataSetsAction(
                new WorklistModelSelection(Model.Worklist[Model.Worklist.SelectedEntryIndex]),
                CurrentDataSetIndex,
                indices);
                
            Model.Execute(action);

            // Always reports a copy, even when copyTo is empty.
            return true;
        }

        /// <summary>
        /// Checks whether the pane can link compensation.
        /// </summary>
        /// <returns>Whether the pane can link compensation</returns>
        public bool CanLinkCompensation()
        {
            return CanOperate && IsComposite && CurrentDataSetIndex != -1 &&
                    SelectedEntry.Children.CanLinkCompensation;
        }

        /// <summary>
        /// Sets whether Compensation is Linked between subsamples/components.
        /// </summary>
        /// <param name="value">Whether to link compensation.</param>
        /// <returns>Whether a change was made.</returns>
        public bool SetIsCompensationLinked(bool value)
        {
            if (value == IsCompensationLinked)
                return false;

            // Unlinking is always allowed; linking needs a composite with a selected child whose
            // children allow it.
            if (value && !CanLinkCompensation())
                return false;

            SetIsCompensationLinkedAction action = new SetIsCompensationLinkedAction(value);
            Model.Execute(action);

            return true;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the pane's View.
        /// </summary>
        public new CompensationView View
        {
            get { return (CompensationView)base.View; }
        }

        /// <summary>
        /// Gets or sets whether Compensation is Linked
        /// between subsamples/components.
        /// </summary>
        public bool IsCompensationLinked
        {
            get 
            {
                // CanOperate is checked before SelectedEntry.Children is read.
                return IsMVPLinked && CanOperate && SelectedEntry.Children.LinkCompensation; 
            }

            set 
            { 
                throw new InvalidOperationException(
                    "IsCompensationLinked must be set via the SetIsCompensationLinked method"); 
            }
        }

        /// <summary>
        /// Gets or sets the index of the currently selected data set.
        /// </summary>
        public override int CurrentDataSetIndex
        {
            get
            {
                                
                if (!IsMVPLinked)
                    return -1;

                if (IsCompensation)
                {
                    // If currently assigning, then the list of values is empty.
                    // So there is no selected index.
                    if (InAssignmentMode)
                        return -1;

                    // Otherwise we use the selected subsample.
                    if (!HasVerification)
                        return CommonUtilities.GetSelectedChildIndex(Model);

                    // With a verification sample, the pane always shows the verification child,
                    // whatever child is selected.
                    return VerificationDataSetIndex;
                }
                else
                {
                    return CommonUtilities.GetSelectedChildIndex(Model);
                }
            }

            set 
            { 
                throw new InvalidOperationException(
                    "CurrentDataSetIndex must be set via the SetSelectedChildIndex method"); 
            }
        }

        /// <summary>
        /// Gets whether the selected WorklistEntry is Composite.
        /// </summary>
        public bool IsComposite
        {
            get 
            {
                return SelectedEntry != null && SelectedEntry.IsComposite(); 
            }
        }

        /// <summary>
        /// Gets whether the selected WorklistEntry is a Compensation control.
        /// </summary>
        public bool IsCompensation
        {
            get 
            {
                return SelectedEntry != null && SelectedEntry.IsCompensation(); 
            }
        }

        /// <summary>
        /// Gets whether the pane is in Assignment Mode.
        /// (Which is if the Protocol being modified is a Compensation control
        /// and it's not yet been assigned any Sheets).
        /// </summary>
        // ReSharper disable once MemberCanBePrivate.Global
        public bool InAssignmentMode
        {
            get
            {
                return IsCompensation && SelectedEntry.Protocol.Sheets.Count == 0;
            }
        }

        /// <summary>
        /// Gets the generic data sets (upcast).
        /// </summary>
        public override IList GenericDataSets
        {
            get
            {
                return _DataSets;
            }
        }

        /// <summary>
        /// Gets the collection of datasets.
        /// </summary>
        public ObservableCollection<CompensationDataSet> DataSets
        {
            get { return _DataSets; }
        }

        /// <summary>
        /// Gets the parent dataset (for Composites).
        /// Null otherwise.
        /// </summary>
        public CompensationDataSet ParentDataSet
        {
            get { return _ParentDataSet; }
        }

        /// <summary>
        /// Gets the collection of spillover values.
        /// </summary>
        public SpilloverCollection Spillover
        {
            get { return _Spillover; }
        }
        
        /// <summary>
        /// Gets the collection of autofluorescence values.
        /// </summary>
        public ObservableCollection<ObservableValue> Autofluorescence
        {
            get { return _Autofluorescence; }
        }

        /// <summary>
        /// Gets whether to show the Compensation Control sliders in the UI.
        /// </summary>
        public bool ShowCompensationSliders
        {
            get 
            {
                return Model.Analysis.CompensationMode == CompensationMode.Advanced;
            }
            set
            {
                throw new InvalidOperationException(
                    "CompensationMode must be set via the Model");
            }
        }

        /// <summary>
        /// Gets the number of decimal places.
        /// </summary>
        public int NumberOfDecimalPlaces
        {
            get { return _NumberOfDecimalPlaces; }
            
            private set
            {
                if (_NumberOfDecimalPlaces == value)
                    return;

                _NumberOfDecimalPlaces = value;
                OnPropertyChanged("NumberOfDecimalPlaces");
            }
        }


        #endregion

        #region Overridden methods

        protected override void OnLinked(EventArgs e)
        {
            Model.AfterChanged += Model_AfterChanged;
            base.OnLinked(e);
        }

        /// <summary>
        /// Additional treatment on unlinking.
        /// </summary>
        /// <param name="e">Not used.</param>
        protected override void OnUnlinked(EventArgs e)
        {
            Model.AfterChanged -= Model_AfterChanged;
            if (_Calculator != null)
            {
                _Calculator.Dispose();
                _Calculator = null;
            }

            // The calculator is disposed before the base unlinking runs.
            base.OnUnlinked(e);
        }

        #endregion

        #region Overlaid methods

        /// <summary>
        /// Loads the data from the model.
        /// </summary>
        protected override void LoadFromModel()
        {
            OnPropertyChanged("IsComposite");
            OnPropertyChanged("IsCompensation");
            OnPropertyChanged("InAssignmentMode");
            OnPropertyChanged("HasVerification");
            OnPropertyChanged("ShowCompensationSliders");

            NumberOfDecimalPlaces = Properties.Settings.Default.User_Options_Compensation_NumberDecimalPlaces;
            
            if (!CanOperate)
            {
                // Clear them out.
                _DataSets.Clear();
                _Spillover.Clear();
                _Autofluorescence.Clear();
            }
            else
            {
                // We need to use or create ParentDataSet.
                int paneDataSetCount = IsComposite || IsCompensation ? SelectedEntry.Children.Count : 1;

                // The data sets are recreated only when their count differs; otherwise existing
                // instances are updated through CopyFrom so views bound to them stay attached.
                if (paneDataSetCount != _DataSets.Count)
                {
                    _DataSets.Clear();

                    if (!IsComposite && !IsCompensation)
                    {
                        _DataSets.Add(new CompensationDataSet(SelectedEntry.DataSet));
                    }
                    else
                    {
                        foreach (WorklistEntry we in SelectedEntry.Children)
                        {
                            _DataSets.Add(new CompensationDataSet(we.DataSet));
                        }

                        // ParentDataSet is set only for composites and compensation controls; for
                        // a single sample it keeps whatever was assigned before.
                        _ParentDataSet = new CompensationDataSet(SelectedEntry.DataSet);
                    }
                }
                else
                {
                    if (!IsComposite && !IsCompensation)
                    {
                        // A new data set is built and copied into the existing one, so the
                        // collection references are swapped and Detectors, Spillover and
                        // Autofluorescence changes are raised.
                        _DataSets[0].CopyFrom(new CompensationDataSet(SelectedEntry.DataSet));
                    }
                    else
                    {
                        for (int i = 0; i < _DataSets.Count; i++)
                        {
                            _DataSets[i].CopyFrom(new CompensationDataSet(SelectedEntry.Children[i].DataSet));
                        }
                        
                        _ParentDataSet = new CompensationDataSet(SelectedEntry.DataSet);
                    }
                }

                UpdateCompensation();

                OnPropertyChanged("CurrentDataSetIndex");
                OnPropertyChanged("IsCompensationLinked");
            }

            // If we have changed entries or are assigning then dispose of the calculator,
            // Else continue to use the same instance for efficiency.
            if (!IsCompensation || InAssignmentMode || SelectedEntry == null)
                DisposeCalculator();
            else if (Updating)
                // A Changed handler may not change the model: the calculation, which applies its
                // matrix, runs once the notification is over.
                _CalculationPending = true;
            else
                Calculator.PrepareCalculation();
        }

        /// <summary>
        /// Runs the calculation that a model change asked for once the model has run what it
        /// queued: an action executed during a notification is only queued, and the calculated
        /// matrix is applied to the verification child after the calculation's own action.
        /// </summary>
        private void Model_AfterChanged(object sender, EventArgs e)
        {
            if (!_CalculationPending || _CalculationScheduled)
                return;

            _CalculationScheduled = true;
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => {
                _CalculationScheduled = false;
                // A calculator disposed in the meantime clears the pending calculation.
                if (!_CalculationPending)
                    return;

                _CalculationPending = false;
                Calculator.PrepareCalculation();
            }));
        }

        #endregion

        #region Private methods

        private void UpdateCompensation()
        {
            // An index of -1 means no subsample is selected, which also covers the unlinked and
            // assignment-mode cases, so the table is emptied instead of indexing DataSets with -1.
            if (CurrentDataSetIndex == -1)
            {
                _Spillover.Clear();
                _Autofluorescence.Clear();
                return;
            }

            if (IsCompensation && !HasVerification)
            {
                _Spillover.Clear();
                _Autofluorescence.Clear();

                // For a compensation control without a verification sample the parent's matrix is
                // shown, so the parent data set must already be built by LoadFromModel before this
                // runs.
                for (int i = 0; i < _ParentDataSet.Spillover.Count; i++)
                {
                    _Spillover.Add(_ParentDataSet.Spillover[i]);
                    _Autofluorescence.Add(_ParentDataSet.Autofluorescence[i]);
                }
            }
            else
            {
                // Need this so that the UI table updates properly.
                if (_Spillover.Count != _DataSets[CurrentDataSetIndex].Spillover.Count ||
                    _Autofluorescence.Count != _DataSets[CurrentDataSetIndex].Autofluorescence.Count)
                {
                    _Spillover.Clear();
                    _Autofluorescence.Clear();

                    for (int i = 0; i < _DataSets[CurrentDataSetIndex].Spillover.Count; i++)
                    {
                        _Autofluorescence.Add(_DataSets[CurrentDataSetIndex].Autofluorescence[i]);
                        _Spillover.Add(_DataSets[CurrentDataSetIndex].Spillover[i]);
                    }
                }
                else
                {
                    for (int i = 0; i < _DataSets[CurrentDataSetIndex].Spillover.Count; i++)
                    {
                        _Autofluorescence[i].Value = _DataSets[CurrentDataSetIndex].Autofluorescence[i].Value;

                        for (int j = 0; j < _DataSets[CurrentDataSetIndex].Spillover[i].Count; j++)
                        {
                            // Updating the existing ObservableValue instances in place, instead of
                            // replacing them, keeps the bound table cells attached and raises only
                            // per-cell Value notifications.
                            _Spillover[i][j].Value = _DataSets[CurrentDataSetIndex].Spillover[i][j].Value;
                            _Spillover[i][j].Parameter1 = _DataSets[CurrentDataSetIndex].Spillover[i][j].Parameter1;
                            _Spillover[i][j].Parameter2 = _DataSets[CurrentDataSetIndex].Spillover[i][j].Parameter2;
                        }
                    }
                }
            }
        }

        #region Autocompensation

        /// <summary>
        /// Gets the Autocompensation Error Messages as a single string with appropriate linebreaking.
        /// </summary>
        public string ErrorText
        {
            get
            {
                string separator = "";
                var sb = new StringBuilder();
                // Messages are joined by new lines in dictionary order; the loci stored as values
                // are not shown.
                foreach (KeyValuePair<string, int> keyValuePair in _Errors)
                {
                    sb.Append(separator);
                    sb.Append(keyValuePair.Key);
                    separator = Environment.NewLine;
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the Autocompensation data set can operate
        /// and if there are any Error Messages (for compensation)
        /// </summary>
        public bool HasErrors
        {
            get { return CanOperate && IsCompensation && _Errors.Count != 0; }
        }
        internal ICollection<string> Errors
        {
            get { return _Errors.Keys; }
        }
        internal int VerificationDataSetIndex
        {
            get
            {
                List<int> verificationIndexes = new List<int>();
                for (int i = 0; i < SelectedEntry.Children.Count; i++)
                {
                    if (SelectedEntry.Children[i].ComponentType == ComponentType.Verification)
                        verificationIndexes.Add(i);
                }
                // Zero or several verification children both give -1, so callers must treat -1 as
                // "no verification sample".
                if (verificationIndexes.Count != 1)
                    return -1;

                return verificationIndexes[0];
            }
        }
        /// <summary>
        /// Gets a value indicating whether the selected item contains a single verification sample,
        /// and has detectors matching the compensated detectors of the single child.
        /// </summary>
        public bool HasVerification
        {
            get
            {
                // The short-circuit matters: VerificationDataSetIndex is only read once exactly
                // one verification child exists, so it is never -1 when used as an index here.
                return IsCompensation 
                    && SelectedEntry.Children.Count(we => we.ComponentType == ComponentType.Verification) == 1
                    && SelectedEntry.Protocol.Compensation.CompensatedDetectorNames.SetEquals(
                        SelectedEntry.Children[VerificationDataSetIndex].Protocol.Compensation.CompensatedDetectorNames,
                        Detector.NameComparer.Equals);
            }
        }

        internal void Recalculate()
        {
            RecalculateAction action = new RecalculateAction(new WorklistModelSelection(SelectedEntry));
            Model.Execute(action);
        }

        internal CompensationCalculation Calculator
        {
            get
            {
                // The cached calculator is rebuilt when the selected entry changes by reference or
                // its algorithm changes, so a calculator never runs against a different entry or
                // algorithm than the one it was built for.
                if (!ReferenceEquals(_CalculatorEntry, SelectedEntry) || _Algorithm != _CalculatorEntry.CompensationAlgorithm)
                    DisposeCalculator();

                if (_Calculator == null)
                {
                    _CalculatorEntry = SelectedEntry;
                    _Algorithm = _CalculatorEntry.CompensationAlgorithm;
                    // The calculator is given this presenter, so it can report through
                    // AddErrorMessages and the other members of this presenter.
                    _Calculator = CompensationCalculation.ConstructCalculatorFor(_Algorithm, this);
                }

                return _Calculator;
            }
        }

        private void DisposeCalculator()
        {
            _CalculationPending = false;
            if (_Calculator == null)
                return;

            _Calculator.Dispose();
            _Calculator = null;
            _CalculatorEntry = null;
        }

        internal void ApplyCalculatedCompensationMatrix()
        {
            // Apply calculated matrix to verification if present.
            if (HasVerification)
            {
                // The calculated matrix is copied only to the single verification child, found by
                // VerificationDataSetIndex.
                ApplyCompensationActionUtilities.ApplyCompensationInnerExecute(
                    SelectedEntry, SelectedEntry.Children, new List<int> { VerificationDataSetIndex });
            }

            // If applying the change to the model throws, the last action is undone before the
            // exception is rethrown, so the matrix applied above does not stay half-committed.
            try
            {
                Model.PerformChange();
            }
            catch
            {
                Model.Undo();
                throw;
            }
        }
        #endregion

        #region Error handling
        internal void ClearErrorMessages(int locus)
        {
            var hadErrors = false;
            // The keys are copied with ToList before removing, because the dictionary cannot
            // change while it is enumerated.
            foreach (var key in _Errors.Where(e => e.Value == locus).Select(e => e.Key).ToList())
            {
                hadErrors = true;
                _Errors.Remove(key);
            }

            // Without a removal no change is raised, so unrelated calls do not refresh the view.
            if (!hadErrors)
                return;

            CheckHasErrorsPropertyChange();
        }
        private void CheckHasErrorsPropertyChange()
        {
            // ErrorText includes messages from loci other than the current one.
            OnPropertyChanged("ErrorText");
            var hasErrors = HasErrors;
            // HadErrors keeps the last reported HasErrors, so HasErrors is raised only when it
            // flips, while ErrorText is raised every time.
            if (HadErrors == hasErrors)
                return;

            HadErrors = hasErrors;
            OnPropertyChanged("HasErrors");
        }
        /// <summary>
        /// Add an error message.
        /// </summary>
        /// <param name="message">The Error Message to add.</param>
        /// <param name="locus">The Locus (object of concern).</param>
        public void AddErrorMessage(KaluzaMessage message, int locus)
        {
            AddErrorMessages(new KaluzaMessage[]{message}, locus);
        }
        /// <summary>
        /// Adds a collection of KaluzaMessages, typically as a result of an exception, to the Error Messages.
        /// </summary>
        /// <param name="exception">A generic exception</param>
        /// <param name="locus">The Locus (object of concern).</param>
        public void AddErrorMessages(Exception exception, int locus)
        {
            var kaluzaException = KaluzaException.GetKaluzaExceptionFromGenericException(exception);
            // An exception with no Kaluza messages still produces one entry built from the
            // exception's own message, so an error is never dropped.
            if (kaluzaException == null || kaluzaException.Messages.Count == 0)
            {
                AddErrorMessage(PaneMessages.UnknownErrorMessage(exception.Message), locus);
                return; // If no Kaluza exception or no messages were found, add an unknown error message.
            }
            AddErrorMessages(kaluzaException.Messages, locus);
        }

        /// <summary>
        /// Adds a collection of KaluzaMessages to the Error Messages.
        /// </summary>
        /// <param name="messages">Amount of Error Messages.</param>
        /// <param name="locus">The Locus (object of concern).</param>
        public void AddErrorMessages(IEnumerable<KaluzaMessage> messages, int locus)
        {
            var hasNewErrors = false;
            string errorText;
            foreach (var message in messages)
            {
                errorText = FormatErrorMessage(message);
                if (!_Errors.ContainsKey(errorText))
                    hasNewErrors = true; // Only need to do this for new errors
                // The same text reported from another locus moves to that locus, so a later
                // ClearErrorMessages for the first locus leaves it in place.
                _Errors[errorText] = locus;
            }
            // Moving an existing message to a new locus does not change the text or count, so no
            // change is raised.
            if (!hasNewErrors)
                return;

            CheckHasErrorsPropertyChange();
        }

        internal static string FormatErrorMessage(KaluzaMessage message)
        {
            return String.Format(CultureInfo.CurrentCulture, Properties.Resources.Autocompensation_ErrorFormatString,
                    Properties.Resources.Common_Bullet, message.Message, message.ErrorCode);
        }
        #endregion




        internal Protocol SelectedProtocol
        {
            get
            {
                if (!CanOperate)
                    return null;

                // With children but no selected child, null is returned.
                return SelectedEntry.Children.Count == 0
                        ? SelectedEntry.Protocol
                        : CurrentDataSetIndex >= 0
                          ? SelectedEntry.Children[CurrentDataSetIndex].Protocol
                          : null;
            }
        }

        #endregion

        #region Fields

        // Collections of values
        private readonly ObservableCollection<CompensationDataSet> _DataSets =
            new ObservableCollection<CompensationDataSet>();
        private readonly SpilloverCollection _Spillover = new SpilloverCollection();
        private readonly ObservableCollection<ObservableValue> _Autofluorescence =
            new ObservableCollection<ObservableValue>();

        // Parent
        private CompensationDataSet _ParentDataSet;

        // How many numbers after the decimal point to display
        private int _NumberOfDecimalPlaces = Properties.Settings.Default.User_Options_Compensation_NumberDecimalPlaces;

        // Autocompensation Error Messages
        private readonly Dictionary<string, int> _Errors = new Dictionary<string, int>();

        private SELRODEX.Kaluza.Model.CompensationAlgorithm _Algorithm;
        private WorklistEntry _CalculatorEntry;
        private CompensationCalculation _Calculator;
        private bool _CalculationPending;
        private bool _CalculationScheduled;
        private bool HadErrors;

        #endregion
    }

    /// <summary>
    /// Holds all the data required for a single Compensation Dataset in the view for a new Compensation pane.
    /// </summary>
    public class CompensationDataSet : ObservableDataSet
    {
        #region Public methods

        /// <summary>
        /// Initializes a new instance of CompensationDataSet.
        /// Populates the detectors, spillover and autofluorescence values
        /// from the compensation of the dataset's protocol.
        /// </summary>
        /// <param name="ds">The dataset to copy from.</param>
        public CompensationDataSet(DataSet ds) 
            : base(ds)
        {
            // Rows and columns follow the order of CompensatedDetectorNames, and the spillover
            // matrix is read with that order, so indices match the detector list.
            DetectorCompensation dc = ds.Owner.Protocol.Compensation;

            _Detectors = new ObservableCollection<string>(dc.CompensatedDetectorNames);
            double[,] spillover = dc.GetSpilloverMatrix();
            _Spillover = new SpilloverCollection();
            for (int d1 = 0; d1 < _Detectors.Count; d1++)
            {
                SpilloverValueCollection svc = new SpilloverValueCollection();

                for (int d2 = 0; d2 < _Detectors.Count; d2++)
                {
                    svc.Add(new ObservableValue(spillover[d1, d2], 
                        _Detectors[d1], _Detectors[d2]));
                }

                _Spillover.Add(svc);
                // Autofluorescence has no second parameter, so Parameter2 is empty.
                _Autofluorescence.Add(new ObservableValue(dc.Autofluorescence[_Detectors[d1]],
                    _Detectors[d1], ""));
            }
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the detector parameters associated with the values.
        /// </summary>
        public ObservableCollection<string> Detectors
        {
            get { return _Detectors; }

            private set
            {
                if (_Detectors == value)
                    return;

                _Detectors = value;
                OnPropertyChanged("Detectors");
            }
        }

        /// <summary>
        /// Gets the collection of spillover values.
        /// </summary>
        // ReSharper disable once MemberCanBePrivate.Global
        public SpilloverCollection Spillover
        {
            get { return _Spillover; }
            
            private set
            {
                if (_Spillover == value)
                    return;

                _Spillover = value;
                OnPropertyChanged("Spillover");
            }
        }

        /// <summary>
        /// Gets the collection of autofluorescence values.
        /// </summary>
        // ReSharper disable once MemberCanBePrivate.Global
        public ObservableCollection<ObservableValue> Autofluorescence
        {
            get { return _Autofluorescence; }

            private set
            {
                if (_Autofluorescence == value)
                    return;

                _Autofluorescence = value;
                OnPropertyChanged("Autofluorescence");
            }
        }

        /// <summary>
        /// Copies self from another dataset.
        /// </summary>
        /// <param name="other">The dataset to copy from.</param>
        public override void CopyFrom(ObservableDataSet other)
        {
            base.CopyFrom(other);

            var ds = other as CompensationDataSet;
            if (ds == null)
                return;

            // The collections are shared with the other data set, not duplicated; later edits to
            // one show in both.
            Detectors = ds.Detectors;
            Spillover = ds.Spillover;
            Autofluorescence = ds.Autofluorescence;
        }

        #endregion

        #region Fields

        private ObservableCollection<string> _Detectors;
        private SpilloverCollection _Spillover;
        private ObservableCollection<ObservableValue> _Autofluorescence =
            new ObservableCollection<ObservableValue>();

        #endregion
    }

    /// <summary>
    /// Collection of lists of Observable Values
    /// (Such that the outer collection is of rows, and
    /// inner collection is of columns).
    /// </summary>
    public class SpilloverCollection : ObservableCollection<SpilloverValueCollection>
    {
        /// <summary>
        /// Initializes the collection.
        /// </summary>
        public SpilloverCollection()
        {
        }
    }

    /// <summary>
    /// A collection of spillover values between parameters
    /// (As in between a subset of columns).
    /// </summary>
    public class SpilloverValueCollection : ObservableCollection<ObservableValue>
    {
        /// <summary>
        /// Initializes the collection.
        /// </summary>
        public SpilloverValueCollection()
        {
        }
    }

    /// <summary>
    /// A value which can be observed for change.
    /// </summary>
    public class ObservableValue : INotifyPropertyChanged
    {
        #region Public methods

        /// <summary>
        /// Initializes the class.
        /// </summary>
        /// <param name="value">The starting value.</param>
        /// <param name="parameter1">The starting parameter1.</param>
        /// <param name="parameter2">The starting parameter2.</param>
        public ObservableValue(double value, string parameter1, string parameter2)
        {
            Value = value;
            Parameter1 = parameter1;
            Parameter2 = parameter2;
        }

        #endregion

        #region Public events

        /// <summary>
        /// Implementation for the INotifyPropertyChanged event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propName)
        {
            var eh = PropertyChanged;

            if (eh != null)
                eh(this, new PropertyChangedEventArgs(propName));
        }

        #endregion

        #region Public properties

        /// <summary>
        /// The first parameter.
        /// </summary>
        public string Parameter1
        {
            get { return _Parameter1; }

            set
            {
                if (_Parameter1 == value)
                    return;

                _Parameter1 = value;
                OnPropertyChanged("Parameter1");
            }
        }

        /// <summary>
        /// The second parameter.
        /// </summary>
        public string Parameter2
        {
            get { return _Parameter2; }

            set
            {
                if (_Parameter2 == value)
                    return;

                _Parameter2 = value;
                OnPropertyChanged("Parameter2");
            }
        }

        /// <summary>
        /// The value (which is the spillover or autofluorescence).
        /// </summary>
        public double Value
        {
            get { return _Value; }

            set
            {
                // Changes within DoubleUtilities.AreClose tolerance are dropped without
                // notification, so a tiny edit from the UI leaves the stored value and the display
                // unchanged.
                if (DoubleUtilities.AreClose(_Value, value))
                    return;

                _Value = value;
                OnPropertyChanged("Value");
            }
        }
        #endregion

        #region Fields

        private string _Parameter1 = "";
        private string _Parameter2 = "";
        private double _Value;

        #endregion
    }
}
