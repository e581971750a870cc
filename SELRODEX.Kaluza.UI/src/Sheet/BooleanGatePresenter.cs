using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// Provides functionality to a <see cref="BooleanGateView"/>.
    /// </summary>
    public class BooleanGatePresenter : BasePresenter, INotifyPropertyChanged
    {
        /// <summary>
        /// Worklist position of the current entry, or -1 when none; used to address gate actions.
        /// </summary>
        private int _Index = -1;
        private ObservableCollection<ObservableBooleanGate> _ObservableBooleanGates = new ObservableCollection<ObservableBooleanGate>();
        private List<DataSetRef> _DataSets = new List<DataSetRef>();

        /// <summary>
        /// Gets the Kaluza analysis model.
        /// </summary>
        public new AnalysisModel Model
        {
            get { return (AnalysisModel)base.Model; }
        }

        /// <summary>
        /// Gets the view that is associated with the presenter.
        /// </summary>
        public new BooleanGateView View
        {
            get { return (BooleanGateView)base.View; }
        }

        /// <summary>
        /// Gets or sets the data that is displayed in the boolean gate manager.
        /// </summary>
        public WorklistEntry CurrentEntry
        {
            get { return _CurrentEntry; }
            set
            {
                if (value == null)
                {
                    _Index = -1;
                    _CurrentEntryUniqueId = System.Guid.Empty;
                }
                else if (_CurrentEntry == null)
                {
                    _Index = Model.Worklist.IndexOf(value);
                    _CurrentEntryUniqueId = value.UniqueId;
                }
                else if (_CurrentEntryUniqueId != value.UniqueId)
                {
                    // Affirm that the property view is updated when the worksheet selection is changed.
                    if (View.IsVisible == true)
                    {
                        View.CommitChangesBeforeTeardown();
                        View.Close();
                    }
                    _Index = Model.Worklist.IndexOf(value);
                    _CurrentEntryUniqueId = value.UniqueId;
                }
                _CurrentEntry = value;
            }
        }
        private System.Guid _CurrentEntryUniqueId;
        private WorklistEntry _CurrentEntry;

        /// <summary>
        /// Gets a value indicating whether the boolean gate manager is displaying a composite entry.
        /// </summary>
        public bool IsComposite
        {
            get { return CurrentEntry == null ? false : CurrentEntry.ContainerType != ContainerType.Single; }
        }

        /// <summary>
        /// Gets an ObservableCollection of ObservableBooleanGate for display in the boolean gate manager.
        /// </summary>
        public ObservableCollection<ObservableBooleanGate> ObservableBooleanGates
        {
            get { return _ObservableBooleanGates; }
        }

        /// <summary>
        /// Gets a list of data sets that are in the current entry.
        /// </summary>
        public IList<DataSetRef> DataSets
        {
            get { return _DataSets; }
        }

        /// <summary>
        /// Gets a value indicating whether the current entry has boolean gates.
        /// </summary>
        public bool HasBooleanGates
        {
            get { return ObservableBooleanGates.Count > 0; }
        }

        /// <summary>
        /// Gets a value indicating whether the current entry does not have boolean gates.
        /// </summary>
        public bool HasNoBooleanGates
        {
            get { return HasBooleanGates == false; }
        }

        /// <summary>
        /// Updates the bindable properties with all the boolean gates, grouping those from composites into data sets.
        /// </summary>
        public void Update()
        {
            ObservableBooleanGates.Clear();
            _DataSets.Clear();

            if (CurrentEntry != null)
            {
                // Data sets are processed in index order and gates by name within each, which
                // NewGate relies on when inserting.
                var dsRefs = CurrentEntry.Protocol.DataSetRefs.OrderBy(d => d.Index);
                foreach (var dsRef in dsRefs)
                {
                    _DataSets.Add(dsRef);

                    var gatabs = CurrentEntry.Protocol.Gates.GetGatesIn(dsRef);
                    var gates = gatabs.OfType<BooleanGate>().OrderBy(g => g.Name);

                    foreach (var gate in gates)
                        _ObservableBooleanGates.Add(new ObservableBooleanGate(gate));
                }

                UpdateGateProperties();
            }
            OnChanged();
        }

        /// <summary>
        /// Deletes the specified gate.
        /// </summary>
        /// <param name="gate">Boolean gate to delete.</param>
        public void DeleteGate(ObservableBooleanGate gate)
        {
            if (gate == null)
                throw new System.ArgumentNullException("gate");

            // The action is executed before removing the row, since the selection is built from
            // the gate's current name and data set.
            Model.Execute(new DeleteGateAction(new GateSelection(this, _Index, gate.Gate.DataSetRef.Index, gate.Gate.Name)));
            ObservableBooleanGates.Remove(gate);
            UpdateGateProperties();
            OnChanged();
        }

        /// <summary>
        /// Executes a new gate action on the default data set.
        /// </summary>
        public void NewGate()
        {
            NewGate(CurrentEntry.Protocol.DataSetRefs.Default);
        }

        /// <summary>
        /// Executes a new gate action on the specified data set.
        /// </summary>
        /// <param name="dsRef">Data set on which to create the new gate.</param>
        public void NewGate(DataSetRef dsRef)
        {
            // Make up a name.
            var name = CurrentEntry.Protocol.Gates.GenerateNextName().Base;
            // The view is told the generated name before the action runs, so it can identify the
            // new row once the collection changes.
            View.SetAddedName(name);

            // Execute the action.
            Model.Execute(new AddNewBooleanGateAction(new WorklistModelSelection(CurrentEntry), dsRef.Index, name, string.Empty));

            // Add the new gate to the observable collection, in the correct order wrt data set.
            var gate = CurrentEntry.Protocol.Gates.Find(dsRef, name) as BooleanGate;
            var observableGate = new ObservableBooleanGate(gate);
            // Each data set's gates are contiguous in the collection, so inserting at the first
            // gate of the same data set keeps the grouping and puts the new gate at the top of its
            // group.
            var index = _ObservableBooleanGates.FirstIndex(g => g.DataSetIndex == gate.DataSetRef.Index);
            if (index != -1)
            {
                _ObservableBooleanGates.Insert(index, observableGate);
            }
            else
            {
                // With no gate yet in this data set, the new gate goes before the first gate of a
                // higher data set index, or at the end, keeping ascending data set order.
                for (int i = 0; i < _ObservableBooleanGates.Count; i++)
                {
                    if (_ObservableBooleanGates[i].DataSetIndex > observableGate.DataSetIndex)
                    {
                        index = i;
                        break;
                    }
                }

                if (index != -1)
                    _ObservableBooleanGates.Insert(index, observableGate);
                else
                    _ObservableBooleanGates.Add(observableGate);
            }

            UpdateGateProperties();
            OnChanged();
        }

        /// <summary>
        /// Updates the connection between an observable boolean gate and its underlying boolean gate name.
        /// </summary>
        /// <param name="gate">Boolean gate to be updated.</param>
        /// <param name="name">New name of gate.</param>
        /// <param name="commit">A flag indicating whether to commit the action.</param>
        public void UpdateGateName(ObservableBooleanGate gate, string name, [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")] bool commit)
        {
            if (gate == null)
                throw new System.ArgumentNullException("gate");

            name = name.Trim();
            SetNameValidity(gate, name);
            // The rename is committed only when the name passed validation, actually differs, and
            // the gate still exists under its old name in the current protocol.
            if (commit == true &&
                gate.IsValidName == true &&
                gate.Gate.Name != name &&
                CurrentEntry.Protocol.Gates.Find(gate.Gate.DataSetRef, gate.Gate.Name) != null)
            {
                // The action is addressed by the old name, so the wrapper must be rebound by
                // looking the gate up again under the new name afterwards.
                Model.Execute(new SetGateNameAction(new GateSelection(this, _Index, gate.Gate.DataSetRef.Index, gate.Gate.Name), name));
                // The protocol holds a different gate instance after the action, so the wrapper is
                // repointed to it; a null result would make the Gate setter throw.
                gate.Gate = _CurrentEntry.Protocol.Gates.Find(gate.Gate.DataSetRef, name) as BooleanGate;
                UpdateGateProperties();
            }
            OnChanged();
        }

        /// <summary>
        /// Updates the connection between an observable boolean gate and its underlying boolean gate logic.
        /// </summary>
        /// <param name="gate">Boolean gate to be updated.</param>
        /// <param name="logic">New logic of gate.</param>
        /// <param name="commit">A flag indicating whether to commit the action.</param>
        public void UpdateGateLogic(ObservableBooleanGate gate, string logic, bool commit)
        {
            if (gate == null)
                throw new System.ArgumentNullException("gate");

            logic = logic.Trim();
            gate.SetLogicValidity(logic);
            if (commit == true && gate.Gate.ExpressionText != logic)
            {
                // Skips the commit when the parsed expression already prints as the typed text, so
                // formatting differences alone do not create an undoable action.
                if (gate.Gate.Expression == null || string.Equals(gate.Gate.Expression.ToString(), logic, System.StringComparison.Ordinal) == false)
                {
                    Model.Execute(new SetBooleanGateLogicAction(new GateSelection(this, _Index, gate.Gate.DataSetRef.Index, gate.Gate.Name), logic));
                    gate.Gate = _CurrentEntry.Protocol.Gates.Find(gate.Gate.DataSetRef, gate.Gate.Name) as BooleanGate;
                    UpdateGateProperties();
                }
            }
            OnChanged();
        }

        /// <summary>
        /// Sets the validity of the boolean gate name.
        /// <para>If the name is valid <see cref="ObservableBooleanGate.IsValidName"/> is set to <c>true</c>, 
        /// otherwise it is set to <c>false</c>.</para>
        /// </summary>
        /// <param name="gate">The boolean gate modified.</param>
        /// <param name="name">The boolean gate name to check.</param>
        public void SetNameValidity(ObservableBooleanGate gate, string name)
        {
            name = name.Trim();
            var selection = new GateSelection(this, _Index, gate.Gate.DataSetRef.Index, gate.Gate.Name);
            gate.IsValidName = SetGateNameAction.CanExecute(Model, selection, name);
        }

        /// <summary>
        /// Updates the properties of the gates.
        /// </summary>
        private void UpdateGateProperties()
        {
            // Starts at -1 so the first gate always counts as a group change; data set indexes are
            // assumed to be non-negative.
            var dsIndex = -1;
            foreach (var g in _ObservableBooleanGates)
            {
                // Logic validity is rechecked for every gate because a rename or deletion can
                // change whether other gates' expressions still resolve.
                g.UpdateLogicValidity();
                // Group headers are shown only for composite entries; for single entries every
                // gate is marked as not first.
                if (dsIndex != g.DataSetIndex && IsComposite == true)
                {
                    dsIndex = g.DataSetIndex;
                    g.IsFirstForDataSet = true;
                }
                else
                {
                    g.IsFirstForDataSet = false;
                }
            }
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Event raised when a property has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        private void OnChanged()
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(string.Empty));
        }

        #endregion

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        internal int GetObservableBooleanGateIndex(GateSelection selection)
        {
            // Gate names are matched with a culture-sensitive comparison, not an ordinal one.
            return _ObservableBooleanGates.FirstIndex(g => g.DataSetIndex == selection.DataSetIndex &&
                                                           string.Equals(g.Gate.Name, selection.FirstName, System.StringComparison.CurrentCulture));
        }
    }
}
