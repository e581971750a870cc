/*
 * Keeps the rows of a compensation assignment screen, one row for each child of a worklist entry,
 * and turns the user's choices into model actions. Update rebuilds the row wrappers from an entry,
 * reusing existing wrappers where it can. ChangeCurrentOption, SetAlgorithm, GenerateProtocol and
 * DoAssignment each wrap a request in an action and run it through Model.Execute. While linked,
 * the presenter listens to Model.AfterChanged and resets model children whose row shows None or is
 * flagged as a warning. The Updating and InAfterChanged flags stop selection events raised during
 * a rebuild from becoming actions, and stop the change handler from recursing.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// The presenter for the <see cref="AssignmentView" />.
    /// This class is responsible for maintaining information required to display valid options for compensation controls.
    /// </summary>
    public class AssignmentPresenter
        : BasePresenter
        , INotifyPropertyChanged
    {
        /// <summary>
        /// Set while Model_AfterChanged runs, so any AfterChanged raised during that run, including
        /// one from its own PerformChange call, returns at once instead of recursing.
        /// </summary>
        private bool InAfterChanged = false;
        /// <summary>
        /// True while Update rewrites the rows; ChangeCurrentOption ignores every call in that
        /// window, so selection changes caused by rebinding never turn into model actions.
        /// </summary>
        private bool Updating = false;

        /// <summary>
        /// Casts the base model; the presenter reads the worklist and runs all of its actions
        /// through this AnalysisModel.
        /// </summary>
        public AnalysisModel Model
        {
            get { return (AnalysisModel)base.Model; }
        }

        public AssignmentView View
        {
            get { return (AssignmentView)base.View; }
        }

        /// <summary>
        /// A collection of representations of the entries, including the list of information for the cmobobox options.
        /// </summary>
        readonly ObservableCollection<AssignmentEntryWrapper> _Entries = new ObservableCollection<AssignmentEntryWrapper>();
        /// <summary>
        /// Bound by the view; only the contents of this collection change, never the collection
        /// object, so bindings stay attached across updates.
        /// </summary>
        public ObservableCollection<AssignmentEntryWrapper> Entries { get { return _Entries; } }

        public bool CanGenerate
        {
            get
            {
                // True as soon as one row has any option other than None; an empty list gives
                // false. For example, rows None, None and FL1 give true.
                bool result = false;
                foreach (AssignmentEntryWrapper entry in Entries)
                {
                    if (!String.Equals(entry.CurrentOption, Properties.Resources.ComponentType_None))
                    {
                        result = true;
                        break;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// The current compensation algorithm.
        /// </summary>
        public String CurrentAlgorithm
        {
            get
            {
                // With no rows this returns an empty string without touching the worklist;
                // otherwise it translates the algorithm of the entry at SelectedEntryIndex.
                if (_Entries.Count > 0)
                {
                    return EnumTranslator.GetString(Model.Worklist[Model.Worklist.SelectedEntryIndex].CompensationAlgorithm);
                }
                else
                {
                    return "";
                }
            }

            set
            {
                // Writing through a binding throws here; algorithm changes reach the model through
                // SetAlgorithm instead.
                throw new InvalidOperationException();
            }
        }

        protected override void OnLinked(EventArgs e)
        {
            // Subscribing on link and unsubscribing in OnUnlinked means a detached presenter stops
            // editing the model.
            Model.AfterChanged += Model_AfterChanged;
            
            base.OnLinked(e);
        }

        protected override void OnUnlinked(EventArgs e)
        {
            Model.AfterChanged -= Model_AfterChanged;

            base.OnUnlinked(e);
        }

        /// <summary>
        /// We need to clear any options when the model updates and finds that options have changed, particularly when returning from a step that changed options.
        /// </summary>
        private void Model_AfterChanged(object sender, EventArgs e)
        {
            if (InAfterChanged == true)
            {
                return;
            }

            try
            {
                InAfterChanged = true;
                bool changed = false;
                // Relies on Entries[i] describing Children[i] of the selected entry, since Update
                // builds rows index for index from an entry's children.
                for (int i = 0; i < Entries.Count; i++)
                {
                    // A row showing None while the model child still has a type, for example a
                    // Control whose detector is not among the compensated detectors, is written
                    // back to None with no detector.
                    if (Entries[i].CurrentOption == Properties.Resources.ComponentType_None
                        && Model.Worklist[Model.Worklist.SelectedEntryIndex].Children[i].ComponentType != ComponentType.None)
                    {
                        Model.Worklist[Model.Worklist.SelectedEntryIndex].Children[i].ComponentType = ComponentType.None;
                        Model.Worklist[Model.Worklist.SelectedEntryIndex].Children[i].ControlDetector = String.Empty;
                        changed = true;
                    }
                    // A row flagged as a warning, meaning its protocol does not match the
                    // master's, may not keep any option other than None.
                    if (Entries[i].IsWarning && Entries[i].CurrentOption != Properties.Resources.ComponentType_None)
                    {
                        Model.Worklist[Model.Worklist.SelectedEntryIndex].Children[i].ComponentType = ComponentType.None;
                        Model.Worklist[Model.Worklist.SelectedEntryIndex].Children[i].ControlDetector = String.Empty;
                        changed = true;
                    }
                }
                // PerformChange runs once after all rows are checked, and only when at least one
                // child was reset.
                if (changed)
                {
                    Model.PerformChange();
                }
            }
            finally
            {
                // Cleared in finally so an exception does not leave the handler switched off for
                // good.
                InAfterChanged = false;
            }
        }

        /// <summary>
        /// Updates the list of entries.
        /// More specifically, this function handles updating, moving, adding and removing entries while ensuring minimal changes to the UI.
        /// </summary>
        /// <param name="entry">entry to update with</param>
        public void Update(WorklistEntry entry)
        {
            try
            {
                Updating = true;
                // A null entry empties the rows; the finally block still clears Updating.
                if (entry == null)
                {
                    _Entries.Clear();
                    return;
                }

                // The master is the first child that already has a type other than None; with
                // none, it is null, so rows get an empty MasterName and no warnings.
                var master = entry.Children
                    .FirstOrDefault(E => E.ComponentType != ComponentType.None);

                // Adjust the number entries if there are too many or too few.
                for (int i = 0; i < Math.Min(entry.Children.Count, Entries.Count); i++)
                {
                    // Existing wrappers are refreshed in place through CopyFrom rather than
                    // replaced, so their UI containers are kept. With 5 rows and 3 children, rows
                    // 0 to 2 are refreshed here and 2 rows are removed below.
                    _Entries[i].CopyFrom(new AssignmentEntryWrapper(entry.Children[i], master, i));
                }
                if (entry.Children.Count > Entries.Count)
                {
                    for (int i = Entries.Count; i < entry.Children.Count; i++)
                    {
                        _Entries.Add(new AssignmentEntryWrapper(entry.Children[i], master, i));
                    }
                }
                else
                {
                    // i holds the starting row count and j counts up from the child count, so
                    // Entries.Count minus Children.Count rows are removed from the end. With i = 5
                    // and j = 3, j takes the values 3 and 4, giving two removals.
                    for (int i = Entries.Count, j = entry.Children.Count; j < i; j++)
                    {
                        Entries.RemoveAt(Entries.Count - 1);
                    }
                }

                // Raised after the rows change so bindings re-read values that are derived from
                // the rows.
                OnPropertyChanged("CanGenerate");
                OnPropertyChanged("ShowWarning");
                OnPropertyChanged("CurrentAlgorithm");
            }
            finally
            {
                Updating = false;
            }
        }

        internal void ChangeCurrentOption(AssignmentEntryWrapper we, string newOption)
        {
            // Selection changes during Update come from rebinding, not from the user.
            if (Updating == true)
            {
                return;
            }

            // Reselecting the current option must not queue an action.
            if (newOption == we.CurrentOption)
            {
                return;
            }

            ComponentType type;
            string detector = String.Empty;

            // The three resource strings map to their types; any other string is treated as a
            // detector name, so it becomes a Control with that detector.
            if (newOption == Properties.Resources.ComponentType_None)
            {
                type = ComponentType.None;
                detector = String.Empty;
            }
            else if (newOption == Properties.Resources.ComponentType_Autofluorescence)
            {
                type = ComponentType.Autofluorescence;
                detector = String.Empty;
            }
            else if (newOption == Properties.Resources.ComponentType_Verification)
            {
                type = ComponentType.Verification;
                detector = String.Empty;
            }
            else
            {
                type = ComponentType.Control;
                detector = newOption;
            }
            // The action targets the selected worklist entry and the row's Index; the wrapper's
            // CurrentOption is not written here.
            SetComponentTypeAction action = new SetComponentTypeAction(
                new WorklistModelSelection(Model.Worklist[Model.Worklist.SelectedEntryIndex])
                , we.Index, type, detector);
            Model.Execute(action);
        }

        internal void GenerateProtocol()
        {
            CreateCompensationProtocolAction action = new CreateCompensationProtocolAction();
            Model.Execute(action);
        }

        internal void DoAssignment()
        {
            // Single throws unless exactly one worklist entry is selected.
            DoControlAssignmentAction cassAction = new DoControlAssignmentAction(new WorklistModelSelection(Model.Worklist.SelectedEntries.Single()));
            Model.Execute(cassAction);
        }

        public static bool ShouldDisplayAssignmentView(WorklistEntry entry)
        {
            // True only for a non-null compensation entry whose protocol has no sheets yet.
            return (entry != null && entry.IsCompensation() && entry.Protocol.Sheets.Count == 0);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        internal void SetAlgorithm(String compensationAlgorithm)
        {
            // Skips an empty selection and one equal to the current display string; otherwise the
            // display string is translated back to the algorithm value.
            if (CurrentAlgorithm == compensationAlgorithm
                || String.IsNullOrEmpty(compensationAlgorithm))
            {
                return;
            }

            SetCompensationAlgorithmAction action = new SetCompensationAlgorithmAction(
                new WorklistModelSelection(Model.Worklist[Model.Worklist.SelectedEntryIndex]),
                EnumTranslator.GetCompensationAlgorithm(compensationAlgorithm));

            this.Model.Execute(action);
        }
    }

    /// <summary>
    /// A wrapper for a worklist entry. This contains extra information that allows for better display of the workspace.
    /// </summary>
    public class AssignmentEntryWrapper
        : INotifyPropertyChanged
    {
        #region Private fields

        private int _Index = 0;

        private String _Name = "";
        private String _MasterName = "";
        private String _CurrentOption = "";
        private bool _IsWarning = false;

        #endregion

        /// <summary>
        /// These initial collections are replaced in the constructor.
        /// </summary>
        ObservableCollection<String> _Detectors = new ObservableCollection<String>();
        ObservableCollection<String> _Options = new ObservableCollection<String>();
        /// <summary>
        /// Instantiates an entry wrapper.
        /// </summary>
        /// <param name="entry">Entry to contain.</param>
        /// <param name="master">The entry against which all others are measured.</param>
        /// <param name="index">Index of the entry.</param>
        public AssignmentEntryWrapper(WorklistEntry entry, WorklistEntry master, int index)
        {            
            // An empty master name is used when no child has a type yet.
            _MasterName = master != null ? master.DataSet.DisplayName : "";
            _Index = index;

            // An entry without event data shows a placeholder name and is never compared with the
            // master below.
            if (!entry.HasEventData)
            {
                _Name = Properties.Resources.Assignment_EmptyDataSetText;
            }
            else
            {
                _Name = entry.DataSet.DisplayName;
            }

            _Options = new ObservableCollection<String>();
            _Detectors = new ObservableCollection<String>();

            // Detectors
            foreach (String detName in entry.Protocol.Compensation.CompensatedDetectorNames)
            {
                // The detectors come from the entry's own compensation, and the option list is
                // built from them.
                _Detectors.Add(detName);
            }

            // CurrentOption
            switch (entry.ComponentType)
            {
                // Autofluorescence and Verification are shown only when detectors exist, and
                // Control only when its detector is one of them; otherwise the row shows None. An
                // unhandled type value throws.
                case ComponentType.Autofluorescence:
                    if (_Detectors.Count > 0)
                    {
                        CurrentOption = Properties.Resources.ComponentType_Autofluorescence;
                    }
                    else
                    {
                        CurrentOption = Properties.Resources.ComponentType_None;
                    }
                    break;
                case ComponentType.Verification:
                    if (_Detectors.Count > 0)
                    {
                        CurrentOption = Properties.Resources.ComponentType_Verification;
                    }
                    else
                    {
                        CurrentOption = Properties.Resources.ComponentType_None;
                    }
                    break;
                case ComponentType.None:
                    CurrentOption = Properties.Resources.ComponentType_None;
                    break;
                case ComponentType.Control:
                    if (!_Detectors.Contains(entry.ControlDetector))
                    {
                        CurrentOption = Properties.Resources.ComponentType_None;
                    }
                    else
                    {
                        CurrentOption = entry.ControlDetector;
                    }
                    break;
                default:
                    throw new NotImplementedException();
            }

            // None is always the first option, so even a warning row offers a choice.
            _Options.Add(Properties.Resources.ComponentType_None);

            if (master != null && entry.HasEventData == true)
            {
                // A mismatch between the master's compensation and this entry's compensation marks
                // the row as a warning.
                _IsWarning = !master.Protocol.IsCompensationMatch(entry.Protocol);
            }

            // Fill out the rest of the control options (verification, autofluorescence and *every* detector, assuming none are used)
            if (!IsWarning && _Detectors.Count > 0)
            {
                // A warning row gets only None; any other row with at least one detector also gets
                // Autofluorescence and Verification.
                _Options.Add(Properties.Resources.ComponentType_Autofluorescence);
                _Options.Add(Properties.Resources.ComponentType_Verification);
            }
            // One detector gives None, Autofluorescence and Verification; three detectors add all
            // three detector names as Control choices.
            if (!IsWarning && _Detectors.Count >= 2) // Don't include single detectors
            {
                foreach (String detector in _Detectors)
                {
                    _Options.Add(detector);
                }
            }
        }

        public void CopyFrom(AssignmentEntryWrapper other)
        {
            Index = other.Index;
            IsWarning = other.IsWarning;
            Name = other.Name;
            MasterName = other.MasterName;
            // Takes the other wrapper's Options collection itself instead of copying its items,
            // then announces Options before CurrentOption so a combobox re-reads the list before
            // the selection.
            _Options = other._Options;
            _CurrentOption = other._CurrentOption;
            OnPropertyChanged("Options");
            OnPropertyChanged("CurrentOption");
            Detectors = other.Detectors;
        }

        #region Public properties

        /// <summary>
        /// Index of the current entry.
        /// </summary>
        public int Index
        {
            get { return _Index; }
            // Each private setter raises PropertyChanged only when the value actually differs.
            private set
            {
                if (_Index != value)
                {
                    _Index = value;
                    OnPropertyChanged("Index");
                }
            }
        }
        /// <summary>
        /// The name to display.
        /// </summary>
        public String Name
        {
            get { return _Name; }
            private set
            {
                if (_Name != value)
                {
                    _Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }
        /// <summary>
        /// Gets the name of the master sample.
        /// </summary>
        public String MasterName
        {
            get { return _MasterName; }
            private set
            {
                if (_MasterName != value)
                {
                    _MasterName = value;
                    OnPropertyChanged("MasterName");
                }
            }
        }

        /// <summary>
        /// The current detectors.
        /// </summary>
        public ObservableCollection<String> Detectors
        {
            get { return _Detectors; }
            private set
            {
                if (_Detectors != value)
                {
                    _Detectors = value;
                    OnPropertyChanged("Detectors");
                }
            }
        }

        /// <summary>
        /// The selected option for compensation (None, Autofluorescence, Verification or a detector).
        /// </summary>
        public String CurrentOption
        {
            get { return _CurrentOption; }
            // Public setter so bindings can write it; it changes only the display, and model
            // changes go through AssignmentPresenter.ChangeCurrentOption.
            set
            {
                if (_CurrentOption != value)
                {
                    _CurrentOption = value;
                    OnPropertyChanged("CurrentOption");
                }
            }
        }

        /// <summary>
        /// When true, the row's options are limited to None, and Model_AfterChanged clears any
        /// other option on it.
        /// </summary>
        public bool IsWarning
        {
            get { return _IsWarning; }
            private set
            {
                if (_IsWarning != value)
                {
                    _IsWarning = value;
                    OnPropertyChanged("IsWarning");
                }
            }
        }

        /// <summary>
        /// Options to populate the combobox; this is read-only.
        /// </summary>
        public ObservableCollection<String> Options
        {
            // Replaced as a whole by CopyFrom, which raises the change notification for it.
            get { return _Options; }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
