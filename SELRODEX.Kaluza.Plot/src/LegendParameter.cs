using System;

namespace SELRODEX.Kaluza.Plot {
    /// <summary>
    /// A legend parameter object belonging to a legend plot
    /// </summary>
    public sealed class LegendParameter : PlotItem {

        #region Construction

        /// <summary>
        /// Initialize a new legend parameter attached to the given legend plot
        /// </summary>
        public LegendParameter(LegendPlot plot) {
            if (plot == null) throw new ArgumentNullException("plot");
            _Plot = plot;
        }

        /// <summary>
        /// Each setter that is given a changed value raises OnChanged during construction.
        /// </summary>
        public LegendParameter(LegendPlot plot, string gateName, string gateLogic, int? engineId, int? parentGateId, bool isBooleanGate) :
            this(plot) {
            IsBooleanGate = isBooleanGate;
            GateName = gateName;
            GateLogic = gateLogic;
            EngineId = engineId;
            ParentGateId = parentGateId;
        }

        #endregion // construction

        #region Public Properties

        /// <summary>
        /// Get the plot object containing this parameter
        /// </summary>
        public LegendPlot Plot {
            get { return _Plot; }
        }

        /// <summary>
        /// Get or set the gate name of this legend item
        /// </summary>
        public string GateName {
            get { return _GateName; }
            set {
                // Change notification is raised only when the value actually differs.
                if (_GateName == value) return;
                _GateName = value;
                OnChanged();
            }
        }

        /// <summary>
        /// Get or set the gate logic of this legend item
        /// </summary>
        public string GateLogic {
            get { return _GateLogic; }
            set {
                if (_GateLogic == value) return;
                _GateLogic = value;
                OnChanged();
            }
        }

        /// <summary>
        /// Get or set the compute engine id of this legend item
        /// </summary>
        public int? EngineId {
            get { return _EngineId; }
            set {
                if (_EngineId == value) return;
                _EngineId = value;
                OnChanged();
            }
        }

        /// <summary>
        /// Get or set the compute engine id of the parent gate to this legend item
        /// </summary>
        public int? ParentGateId {
            get { return _ParentGateId; }
            set {
                if (_ParentGateId == value) return;
                _ParentGateId = value;
                OnChanged();
            }
        }

        /// <summary>
        /// True iff this parameter instance represents a boolean gate
        /// </summary>
        public bool IsBooleanGate {
            // Unlike the other properties, setting this raises no change notification.
            get;
            set;
        }

        /// <summary>
        /// True iff this parameter instance represents a grant-parent gate for which we
        /// do not display any gate logic
        /// </summary>
        public bool IsGrantParentGate {
            // Also raises no change notification when set.
            get;
            set;
        }

        #endregion // public properties

        #region Private Fields

        private readonly LegendPlot _Plot;        
        private string _GateName;
        private string _GateLogic;
        private int? _EngineId;
        private int? _ParentGateId;

        #endregion // Private Fields
    }
}
