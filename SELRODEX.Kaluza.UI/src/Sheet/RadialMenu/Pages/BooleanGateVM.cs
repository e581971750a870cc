/*
 * Holds the state of the radial menu's boolean gate page: a list of BooleanGateItem entries and
 * the gate names shown in four quadrants. Each view-model setter stores the value and then calls
 * OnPropertyChanged with the property's name, with no check for an unchanged value.
 * BooleanGateItem is a plain data holder whose setters make no such call.
 */
using System.Collections.Generic;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet.RadialMenu;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// The view model of boolean gate
    /// </summary>
    public class BooleanGateVM : BaseViewModel
    {
        /// <summary>
        /// Only assigning a new list through BooleanGateList calls OnPropertyChanged. Adding to or
        /// removing from the existing list does not.
        /// </summary>
        List<BooleanGateItem> _booleanGateList;
        public List<BooleanGateItem> BooleanGateList
        {
            get { return _booleanGateList; }
            set
            {
                _booleanGateList = value;
                OnPropertyChanged("BooleanGateList");
            }
        }

        /// <summary>
        /// Each quadrant name starts as an empty string rather than null.
        /// </summary>
        private string _leftUpGate = string.Empty;
        public string LeftUpGate
        {
            get { return _leftUpGate; }
            set
            {
                _leftUpGate = value;
                OnPropertyChanged("LeftUpGate");
            }
        }

        private string _rightUpGate = string.Empty;
        /// <summary>
        /// Gets or sets the gate name that is in the right up quadrant
        /// </summary>
        public string RightUpGate
        {
            get { return _rightUpGate; }
            set
            {
                _rightUpGate = value;
                OnPropertyChanged("RightUpGate");
            }
        }

        private string _leftDownGate = string.Empty;
        /// <summary>
        /// Gets or sets the gate name that is in the left down quadrant
        /// </summary>
        public string LeftDownGate
        {
            get { return _leftDownGate; }
            set
            {
                _leftDownGate = value;
                OnPropertyChanged("LeftDownGate");
            }
        }

        private string _rightDownGate = string.Empty;
        /// <summary>
        /// Gets or sets the gate name that is in the right down quadrant
        /// </summary>
        public string RightDownGate
        {
            get { return _rightDownGate; }
            set
            {
                _rightDownGate = value;
                OnPropertyChanged("RightDownGate");
            }
        }

        /// <summary>
        /// The list is written to the field directly, so construction makes no OnPropertyChanged
        /// call.
        /// </summary>
        public BooleanGateVM()
            : base()
        {
            _booleanGateList = new List<BooleanGateItem>();
        }
    }

    /// <summary>
    /// Its setters only store values, so changes made after a binding reads them are not announced.
    /// </summary>
    public class BooleanGateItem
    {
        private string _gateName;
        public string GateName { get { return _gateName; } set { _gateName = value; } }

        private string _booleanGateText;
        public string BooleanGateText { get { return _booleanGateText; } set { _booleanGateText = value; } }

        private string _booleanGateID;
        public string BooleanGateID { get { return _booleanGateID; } set { _booleanGateID = value; } }

        private string _gateExpression;
        public string GateExpression { get { return _gateExpression; } set { _gateExpression = value; } }

        /// <summary>
        /// WorkListIndex and DatasetIndex default to 0.
        /// </summary>
        private int _workListIndex;
        public int WorkListIndex { get { return _workListIndex; } set { _workListIndex = value; } }

        private int _datasetIndex;
        public int DatasetIndex { get { return _datasetIndex; } set { _datasetIndex = value; } }

        private bool _isSelected;
        public bool IsSelected { get { return _isSelected; } set { _isSelected = value; } }

        /// <summary>
        /// Every string except GateExpression starts empty, and GateExpression starts null.
        /// </summary>
        public BooleanGateItem()
        {
            _booleanGateText = string.Empty;
            _booleanGateID = string.Empty;
            _gateName = string.Empty;
            _isSelected = false;
        }
    }
}
