using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;
using System;
using System.ComponentModel;
using System.Globalization;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// Provides observable wrapping around a <see cref="BooleanGate"/> instance.
    /// </summary>
    public class ObservableBooleanGate : INotifyPropertyChanged
    {
        private BooleanGate _Gate;
        private string _Logic;
        private string _LogicMessage;
        private bool _IsValidName = true;
        private bool _IsValidLogic = true;
        private bool _IsFirstForDataSet;

        /// <summary>
        /// Initializes a new instance of the <see cref="ObservableBooleanGate"/> class.
        /// </summary>
        /// <param name="gate">The <see cref="BooleanGate"/> to wrap.</param>
        public ObservableBooleanGate(BooleanGate gate)
        {
            if (gate == null)
                throw new ArgumentNullException("gate");
            Gate = gate;
        }

        /// <summary>
        /// Gets the boolean gate being manaaged by this instance.
        /// </summary>
        public BooleanGate Gate
        {
            get { return _Gate; }
            set
            {
                if (value == null)
                    throw new InvalidOperationException("gate is null");
                _Gate = value;
                // The parsed expression's text is preferred; the raw text is used only when the
                // expression did not parse.
                Logic = _Gate.Expression == null ? _Gate.ExpressionText : _Gate.Expression.ToString();
                UpdateLogicValidity();
                // Name and data set are read from the wrapped gate, so replacing the gate must
                // raise change notifications for them as well.
                OnChanged("DataSetRef");
                OnChanged("DataSetIndex");
                OnChanged("Name");
            }
        }

        /// <summary>
        /// Gets or sets the logic being used in the boolean gate.
        /// </summary>
        public string Logic
        {
            get { return _Logic; }
            set
            {
                // Notifications are raised only on a real change, so repeated validation does not
                // flood the bindings.
                if (_Logic != value)
                {
                    _Logic = value;
                    OnChanged("Logic");
                }
            }
        }

        /// <summary>
        /// Gets or sets the verification result for <see cref="Logic"/>.
        /// </summary>
        public string LogicMessage
        {
            get { return _LogicMessage; }
            set
            {
                if (_LogicMessage != value)
                {
                    _LogicMessage = value;
                    OnChanged("LogicMessage");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the gate's name is valid.
        /// </summary>
        public bool IsValidName
        {
            get { return _IsValidName; }
            set
            {
                if (_IsValidName != value)
                {
                    _IsValidName = value;
                    OnChanged("IsValidName");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the gate's logic is valid.
        /// </summary>
        public bool IsValidLogic
        {
            get { return _IsValidLogic; }
            set
            {
                if (_IsValidLogic != value)
                {
                    _IsValidLogic = value;
                    OnChanged("IsValidLogic");
                }
            }
        }

        /// <summary>
        /// Updates the <see cref="IsValidLogic"/> and <see cref="LogicMessage"/> properties to indicate whether the 
        /// logic is valid.
        /// </summary>
        public void UpdateLogicValidity()
        {
            string logic = _Gate.Expression == null ? _Gate.ExpressionText : _Gate.Expression.ToString();
            ModelMessage message = SetLogicValidity(logic);

            // When the expression is valid, the shown text is normalised to the parsed
            // expression's form, or empty when there is none; invalid text is kept so the user can
            // still see it.
            if (message == null)
                logic = _Gate.Expression == null ? string.Empty : _Gate.Expression.ToString();

            Logic = logic;
        }

        /// <summary>
        /// Sets the value of the <see cref="IsValidLogic"/> and <see cref="LogicMessage"/> properties based on whether 
        /// the specified logic expression is valid or invalid.
        /// </summary>
        /// <param name="logic">The logic expression to validate.</param>
        public ModelMessage SetLogicValidity(string logic)
        {
            ModelMessage message = null;
            try
            {
                message = _Gate.IsValidExpression(logic);
            }
            catch (ObjectDisposedException)
            {
                IsValidLogic = true;// The object got disposed, dont raise an exception just set the IsValidLogic to true
            }
            // Error codes 16017 and 16018 are reported in LogicMessage but still leave the logic
            // marked valid.
            if (message == null || message.ErrorCode == 16017 || message.ErrorCode == 16018)
                IsValidLogic = true;
            else
                IsValidLogic = false;

            LogicMessage = message == null ? null : string.Format(CultureInfo.CurrentCulture, Resources.Common_ErrorCode, message.Message, message.ErrorCode);
            return message;
        }

        /// <summary>
        /// Gets the data set reference for this gate.
        /// </summary>
        public DataSetRef DataSetRef
        {
            get { return _Gate.DataSetRef; }
        }

        /// <summary>
        /// Gets the data set index for this gate.
        /// </summary>
        public int DataSetIndex
        {
            get { return DataSetRef.Index; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the gate is the first in its data set.
        /// </summary>
        public bool IsFirstForDataSet
        {
            get { return _IsFirstForDataSet; }
            set
            {
                if (_IsFirstForDataSet != value)
                {
                    _IsFirstForDataSet = value;
                    OnChanged("IsFirstForDataSet");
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
        /// <param name="property">Name of property that has been changed.</param>
        private void OnChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        #endregion
    }
}
