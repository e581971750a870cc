using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SELRODEX.Kaluza.UI.Common.Actions
{
    /// <summary>
    /// Selection object for selecting a gate.
    /// (This one works with gates within a protocol: corral gates may or may not be handled differently
    /// using another selection class.)
    /// </summary>
    [Serializable]
    public class GateSelection : ILinearCoordinatesSelection, ISelection, IProtocolSelection
    {
        /// <summary>
        /// Instantiates with a single gate.
        /// </summary>
        /// <param name="originalGate">gate</param>
        public GateSelection(Gate originalGate)
            : this(originalGate, false)
        {

        }

        /// <summary>
        /// Instantiates with a single gate
        /// </summary>
        /// <param name="originalGate">gate</param>
        /// <param name="bringIntoView">true if the gate should be brought into view</param>
        public GateSelection(Gate originalGate, bool bringIntoView)
        {
            // Presenter is not serialized and the gate-based constructors leave it null, so the
            // selection has no presenter until one is assigned.
            Presenter = null;

            // A lot of work to determine these indices...
            WorklistIndex = originalGate.Owner.Owner.Owner.Analysis.Worklist.SelectedEntryIndex;
            // The target is held as indices and names, not as Gate objects, so the selection can
            // be resolved again against whichever model is passed in later.
            DataSetIndex = originalGate.DataSetRef.Index;

            // This constructor always yields exactly one name, so FirstName and GetSingleGate can
            // read index 0.
            GateNames = new ReadOnlyCollection<string>(new List<string> { originalGate.Name });

            // BringIntoView is exposed only through Hint; every other constructor leaves it false.
            BringIntoView = bringIntoView;
        }

        /// <summary>
        /// Instantiates with selection of multiple gates.
        /// </summary>
        /// <param name="gates">gates</param>
        public GateSelection(IEnumerable<Gate> gates)
        {
            Presenter = null;

            // First throws on an empty sequence before this check runs; the null test covers only
            // a null first element.
            Gate firstGate = gates.First();

            if (firstGate == null)
            {
                throw new InvalidOperationException();
            }

            // A lot of work to determine these indices...
            WorklistIndex = firstGate.Owner.Owner.Owner.Analysis.Worklist.SelectedEntryIndex;
            DataSetIndex = firstGate.DataSetRef.Index;

            List<string> gateNameList = new List<string>();

            foreach (Gate g in gates)
            {
                // Every gate must share the first gate's data set, because only one DataSetIndex
                // is stored and all names are resolved against it.
                if (g.DataSetRef.Index != this.DataSetIndex)
                {
                    throw new KaluzaException(CommonMessages.GateSelectionHasMultipleDataSetsError);
                }
                gateNameList.Add(g.Name);
            }

            GateNames = new ReadOnlyCollection<string>(gateNameList);
        }

        /// <summary>
        /// Instantiates with multiple gate names.
        /// </summary>
        /// <param name="presenter">presenter</param>
        /// <param name="worklistIndex">worklist index</param>
        /// <param name="dataSetIndex">dataset index</param>
        /// <param name="gateNames">gate names</param>
        public GateSelection(IPresenter presenter, int worklistIndex, int dataSetIndex, IList<string> gateNames)
        {
            // An empty list is rejected so that FirstName and GetSingleGate can always read index
            // 0.
            if (gateNames.Count <= 0)
            {
                throw new ArgumentException(
                    "Must be at least 1 gate name",
                    nameof(gateNames));
            }

            WorklistIndex = worklistIndex;
            // ReadOnlyCollection wraps the caller's list rather than copying it, so later changes
            // to that list show through GateNames.
            GateNames = new ReadOnlyCollection<string>(gateNames);

            Presenter = presenter;
            DataSetIndex = dataSetIndex;
        }

        /// <summary>
        /// Instantiates with a single gate.
        /// </summary>
        /// <param name="presenter">presenter</param>
        /// <param name="worklistIndex">worklist index</param>
        /// <param name="gate">gate</param>
        public GateSelection(IPresenter presenter, int worklistIndex, Gate gate)
        {
            if (gate == null)
            {
                throw new ArgumentNullException(nameof(gate));
            }

            Presenter = presenter;
            WorklistIndex = worklistIndex;
            GateNames = new ReadOnlyCollection<string>(new List<string> { gate.Name });
            DataSetIndex = gate.DataSetRef.Index;
        }

        /// <summary>
        /// Instantiates with a single gate name.
        /// </summary>
        /// <param name="presenter">presenter</param>
        /// <param name="worklistIndex">worklist index</param>
        /// <param name="dataSetIndex">dataset index</param>
        /// <param name="gateName">gate name</param>
        public GateSelection(IPresenter presenter, int worklistIndex, int dataSetIndex, string gateName)
            : this(presenter, worklistIndex, dataSetIndex, new List<string> { gateName })
        {
        }

        /// <summary>
        /// Highlights the gate.
        /// </summary>
        public void Highlight()
        {
        }

        /// <summary>
        /// Gets all gates for this selection.
        /// </summary>
        /// <param name="model">Model</param>
        /// <returns>List of gates.</returns>
        public IList<Gate> GetGates(IModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(
                    nameof(model),
                    "Model must not be null");
            }

            Protocol protocol = GetProtocol(model);
            // The data set is found by index in the protocol taken from the model passed in, not
            // from a stored reference.
            DataSetRef dsRef = protocol.DataSetRefs.Find(this.DataSetIndex);
            if (dsRef == null)
            {
                throw new InvalidOperationException();
            }

            // The result has one entry per name, in GateNames order.
            return GateNames.ConvertAll<string, Gate>(a => { return protocol.Gates.Find(dsRef, a); });
        }

        /// <summary>
        /// Only works with selections containing single gates.
        /// </summary>
        /// <param name="model">Model</param>
        /// <returns>Returns the single gate that is specified by this selection.</returns>
        public Gate GetSingleGate(IModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(
                    nameof(model),
                    "Model must not be null");
            }

            Protocol protocol = GetProtocol(model);
            DataSetRef dsRefs = protocol.DataSetRefs.Find(this.DataSetIndex);
            // Only the first name is used. Unlike GetGates, a data set that cannot be found is not
            // rejected here.
            return protocol.Gates.Find(dsRefs, this.GateNames[0]);
        }

        /// <summary>
        /// Gets the linear coordinates of the gates in this selection.
        /// </summary>
        /// <param name="model">Model</param>
        /// <returns>Returns the gates as an enumetable list of linear coordinates.</returns>
        public IEnumerable<ILinearCoordinates> GetILinearCoordinatesItems(IModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(
                    nameof(model),
                    "Model must not be null");
            }

            // OfType drops any gate that does not implement ILinearCoordinates, and any null
            // entry.
            return GetGates(model).OfType<ILinearCoordinates>();
        }

        /// <summary>
        /// Gets the worklist index for this selection.
        /// </summary>
        public int WorklistIndex { get; private set; }

        /// <summary>
        /// Gets the data set index for this selection.
        /// </summary>
        public int DataSetIndex { get; private set; }

        /// <summary>
        /// Gets the gate names in this selection ordered as they appear on the sample tree.
        /// </summary>
        public ReadOnlyCollection<string> GateNames { get; private set; }

        /// <summary>
        /// Number of gates in the selection.
        /// </summary>
        public int Count { get { return this.GateNames.Count; } }

        /// <summary>
        /// First gate name in the selection.
        /// </summary>
        public string FirstName { get { return this.GateNames[0]; } }

        /// <summary>
        /// Returns the protocol object as an object from the given model.
        /// </summary>
        /// <param name="model">Model</param>
        /// <returns>Protocol</returns>
        public Protocol GetProtocol(IModel model)
        {
            // The `as` test also rejects null, because `as` returns null for a null model.
            if ((model as AnalysisModel) == null)
            {
                throw new ArgumentException("Model must be a non-null AnalysisModel");
            }

            AnalysisModel am = model as AnalysisModel;

            // The stored worklist index is used as is, so it resolves to whichever entry currently
            // sits at that position.
            return am.Worklist[this.WorklistIndex].Protocol;
        }

        /// <summary>
        /// Returns the protocol object as an object from the given model.
        /// </summary>
        /// <param name="model">Model</param>
        /// <returns>Protocol</returns>
        public IEnumerable<SELRODEX.Kaluza.Model.Protocol> GetAssociatedProtocols(SELRODEX.Kaluza.Core.IModel model)
        {
            return new List<SELRODEX.Kaluza.Model.Protocol> { GetProtocol(model) };
        }

        /// <summary>
        /// Tests if two selections should be regarded as the same.
        /// </summary>
        /// <param name="selectionA">selection A</param>
        /// <param name="selectionB">selection B</param>
        /// <returns>true if the selections are the same</returns>
        public static bool AreSameSelection(GateSelection selectionA, GateSelection selectionB)
        {
            // This also returns true when both selections are null.
            if (object.ReferenceEquals(selectionA, selectionB))
            {
                return true;
            }

            if (selectionA == null || selectionB == null)
            {
                return false;
            }

            if (selectionA.WorklistIndex != selectionB.WorklistIndex)
            {
                return false;
            }
            if (selectionA.DataSetIndex != selectionB.DataSetIndex)
            {
                return false;
            }
            if (selectionA.GateNames.Count != selectionB.GateNames.Count)
            {
                return false;
            }
            // Names are compared position by position, case-sensitive under the current culture.
            // The same gates listed in a different order count as a different selection.
            for (int x = 0; x < selectionA.GateNames.Count; x++)
            {
                if (!string.Equals(
                    selectionA.GateNames[x],
                    selectionB.GateNames[x],
                    StringComparison.CurrentCulture))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Tests if otherSelection has the same target objects as this selection.
        /// </summary>
        /// <param name="otherSelection">other selection</param>
        /// <returns>true if same, false if not</returns>
        public bool IsSameSelection(
            ISelection otherSelection)
        {
            GateSelection gateSelection = otherSelection as GateSelection;
            return gateSelection != null && AreSameSelection(this, gateSelection);
        }

        /// <summary>
        /// The presenter is UI state and is not restored when the action is deserialized.
        /// </summary>
        [NonSerialized]
        private IPresenter _Presenter;

        /// <summary>
        /// Gets the presenter.
        /// </summary>
        public IPresenter Presenter
        {
            get { return this._Presenter; }
            set { this._Presenter = value; }
        }

        private bool BringIntoView;

        /// <summary>
        /// Provides additional hint information associated with this selection
        /// </summary>
        public object Hint
        {
            get
            {
                // BringIntoView is boxed here; callers read it as a hint to scroll the gate into
                // view.
                return BringIntoView;
            }
        }
    }
}
