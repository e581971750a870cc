using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.ObjectModel;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using BMVVM = SELRODEX.MicroMvvm;
using SELRODEX.Kaluza.UI.Properties;
using System.Windows.Forms;
using System.Windows;

using DevComponents.WpfRibbon;

namespace SELRODEX.Kaluza.UI.Pane {
  public class ParameterPresenter : AttributesPresenter {
    public new ParameterView View { get { return (ParameterView)base.View; } }

    /// <summary>
    /// This must be overridden by a general Observable Dataset used by the presenter
    /// </summary>
    public override IList GenericDataSets {
      get { return _DataSets; }
    }

    private ObservableCollection<ParametersDataSet> _DataSets =
      new ObservableCollection<ParametersDataSet>();
    public ObservableCollection<ParametersDataSet> DataSets {
      get { return _DataSets; }
    }
    
    private List<ObservableParameter> _Parameters = 
      new List<ObservableParameter>();
    public ObservableCollection<ObservableParameter> Parameters {
     get { return _UpdateableParameters; }
    }

    /// <summary>
    /// The comparer treats two nulls as equal and otherwise defers to IsEqualTo; on a match the
    /// existing item is updated through CopyFrom instead of being replaced, so row objects held by
    /// the view survive a reload.
    /// </summary>
    private UpdateableCollection<ObservableParameter> _UpdateableParameters =
      new UpdateableCollection<ObservableParameter>(
        null,
        (a, b) => a != null ? a.IsEqualTo(b) : b != null ? b.IsEqualTo(a) : true,
        (collection, index, newItem) => { collection[index].CopyFrom(newItem); }
      );

    /// <summary>
    /// Holds the priority of the signal measurements not limited
    /// to the visible parameters. But in order of state
    /// 1. Loaded Row Measurement
    /// 2. Invalid Loaded Row Measurements
    /// 3. Invalid Non-Loaded Row Measurements
    /// 4. Valid Loaded Row Measurements
    /// 5. Valid Non-Loaded Row Measurements
    /// 6. Loaded Column Measurements
    /// 7. Non-Loaded Column Measurements
    /// </summary>
    private List<SignalMeasurement> SignalMeasurementPriority = new List<SignalMeasurement>();

    public SignalMeasurement FirstSignalMeasurement {
      get {
        // With fewer priorities than the slot asked for, Unknown is returned instead of throwing.
        if (SignalMeasurementPriority.Count == 0) {
          return SignalMeasurement.Unknown;
        } else {
          return SignalMeasurementPriority[0];
        }
      }
    }

    public SignalMeasurement SecondSignalMeasurement {
      get {
        if (SignalMeasurementPriority.Count < 2) {
          return SignalMeasurement.Unknown;
        } else {
          return SignalMeasurementPriority[1];
        }
      }
    }

    public SignalMeasurement ThirdSignalMeasurement {
      get {
        if (SignalMeasurementPriority.Count < 3) {
          return SignalMeasurement.Unknown;
        } else {
          return SignalMeasurementPriority[2];
        }
      }
    }

    /// <summary>
    /// Returns the the number of the dataset's loaded parameters vs the total number of parameters
    /// So it can be displayed on the form.
    /// </summary>
    public string LoadedCountString {
      get {
        if (!CanOperate) {
          return String.Empty;
        }

		// Shows loaded against total parameter counts of the current dataset.
		return String.Format(CultureInfo.CurrentCulture
          , Kaluza.UI.Properties.Resources.EditLoadedParameters_NumberLoadedFormat, _DataSets[CurrentDataSetIndex].LoadedParameters,  _DataSets[CurrentDataSetIndex].TotalParameters);
      }
    }

    /// <summary>
    /// Preforms a check if the current dataset's loaded parameters are the same as the total parameters
    /// </summary>
    public bool HasUnloadedParameters {
      get {
        if (!CanOperate) {
          return false;
        }
        return _DataSets[CurrentDataSetIndex].TotalParameters > _DataSets[CurrentDataSetIndex].LoadedParameters;
      }
    }

    #region Methods
    protected override void LoadFromModel() {
      // The source list is attached once, on the first load; later loads only refill _Parameters
      // and call Update.
      if (_UpdateableParameters.SourceCollection == null)
        _UpdateableParameters.SourceCollection = _Parameters;

      //check if we can (can we adapt all the changes)
      if (!CanOperate) {
        // Without an entry to operate on, every cached list is emptied so the pane shows nothing.
        _DataSets.Clear();
        _Parameters.Clear();
        _UpdateableParameters.Update();
        SignalMeasurementPriority.Clear();
        return;
      }

      // One dataset per child for a container, otherwise a single one; when that count changes the
      // list is rebuilt, otherwise existing items are refreshed in place so bindings keep their
      // objects.
      if ((IsContainer? SelectedEntry.Children.Count : 1) != _DataSets.Count) {
        //the number of visible datasets has changed, we have to reload DataSets and Parameters
        _DataSets.Clear();
        if (!IsContainer) {
          _DataSets.Add(new ParametersDataSet(SelectedEntry, 0, true));
        } else {
          for (int i = 0; i < SelectedEntry.Children.Count; i++) {
            // Only the current dataset is built with its parameters loaded; the others carry just
            // the base dataset data.
            _DataSets.Add(new ParametersDataSet(SelectedEntry, i, i == CurrentDataSetIndex));
          }
        }
      } else {
        //as of my knowledge, we just have to update the data by copying form..
        for (int i = 0; i < _DataSets.Count; i++) {
          _DataSets[i].CopyFrom(new ParametersDataSet(SelectedEntry, i, i == CurrentDataSetIndex));
        }
      }
			// Must run after the datasets are built, because it reads the parameters of the
			// current dataset.
			UpdateParameters();

    SignalMeasurementPriority.Clear();
    SignalMeasurementPriority.AddRange(SelectedEntry.FindDataSet(CurrentDataSetIndex).SignalPriority);
      // An empty property name signals that every property changed, so all bindings refresh at
      // once.
      OnPropertyChanged(string.Empty);
		}

    private void UpdateParameters(){
			//we should preserve all data where it is possible
			_Parameters.Clear();
			if (CurrentDataSetIndex == -1)
				return;

			foreach (ObservableParameter m in _DataSets[CurrentDataSetIndex].Parameters) {
				_Parameters.Add(m);
			}

			// Update must run after _Parameters is refilled, since it syncs the exposed collection
			// from that list.
			_UpdateableParameters.Update();
			
			//reevaluate all names
			foreach (ObservableParameter m in this.Parameters) {
				// Validation runs against the exposed Parameters, so each name is checked for
				// uniqueness against the others in the current dataset.
				m.ValidationState = ValidateName(m, m.Name);
			}
    }

    /// <summary>
    /// Helper function which picks a selection from a parameter.
    /// </summary>
    private MeasurementSelection SelectionFromParameter(ObservableParameter param) {
      if (!CanOperate)
        throw new InvalidOperationException("No selected entry to operate on or not linked in MVP");
      // Only valid, loaded parameters map to a protocol measurement; other rows cannot be edited
      // through this path.
      if (!param.IsValid || !param.IsLoaded)
        throw new InvalidOperationException("Cannot change name of invalid or hidden parameters");

      Protocol prot = null;
      if (SelectedEntry.Children.Count != 0) {
        prot = SelectedEntry.Children[CurrentDataSetIndex].Protocol;
      } else {
        prot = SelectedEntry.Protocol;
      }
      // A measurement is matched on name, signal type and detector name together, because the name
      // alone may not be unique.
      var measurement = prot.Measurements.FirstOrDefault(
        M => Measurement.NameComparer.Equals(M.Name, param.Name) &&
        M.MeasurementType == param.SignalMeasurement &&
        String.Equals(M.Detector.Name, param.Detector));
      if (measurement == null)
        throw new InvalidOperationException("No matching measurement found for parameter");

      return new MeasurementSelection(measurement);
		}
    #endregion

    #region TextBox Functions

		#region NameLostFocus
		internal bool NameLostFocus(object param, string name) {
			ObservableParameter parameter = param as ObservableParameter;

			// A warning does not block the rename; only an error or an unchanged name returns
			// false.
			if (String.Equals(name, parameter.Name) || ValidateName(parameter, name).InputState == InputState.Error)
				return false;
      SetName set = new SetName(SelectionFromParameter(parameter), name);
      Model.Execute(set);
      return true;
    }

    internal ValidationState ValidateName(object param, string name) {
      ObservableParameter parameter = param as ObservableParameter;
      return ValidateName(parameter, name);
    }

    private ValidationState ValidateName(ObservableParameter parameter, string name) {
      var result = Measurement.IsValidName(name);
      ErrorCase errorCase = ErrorCase.None;
      if (result != null) {
        errorCase = CommonUtilities.GetErrorCase(result);
        return new ValidationState(InputState.Error, errorCase);
      }

      // Format is checked on the untrimmed text; uniqueness is checked on the trimmed name,
      // case-insensitively in the current culture.
      name = name.Trim();

      //second check if its unquie
      bool match = false;
      foreach (ObservableParameter other in Parameters) {
        if (other == parameter)
          continue;
        string otherName = other.Name.Trim();
        if (String.Equals(otherName, name, StringComparison.CurrentCultureIgnoreCase)) {
          return new ValidationState(InputState.Error, ErrorCase.Unique);
        }

        //this is used to check if the user renames it to something
        //we alreay have, except that we have exchanged spaces with a x spaces. Which should be caught as well.
        string otherNameNoSpaces = Regex.Replace(name, @"\s+", " ");
        string nameNoSpaces = Regex.Replace(otherName, @"\s+", " ");

        if (String.Equals(nameNoSpaces, otherNameNoSpaces, StringComparison.CurrentCultureIgnoreCase)) {
          match = true;
        }
      }

      // Names equal only after whitespace collapsing give a warning, not an error, so the rename
      // is still allowed.
      if (match) {
        //duplicate, but not 100% equal
        return new ValidationState(InputState.Warning, ErrorCase.Warning);
      }

      return new ValidationState(InputState.Okay, ErrorCase.None);
    }
    #endregion

    #region DescriptionLostFocus
    internal bool DescriptionLostFocus(object param, string description) {
      ObservableParameter parameter = param as ObservableParameter;
      if (String.Equals(description, parameter.Description) ||
        ValidateDescription(parameter, description) != ErrorCase.None)
        return false;
      SetDescription set = new SetDescription(SelectionFromParameter(parameter), description);
      Model.Execute(set);
      return true;
    }

    internal static ErrorCase ValidateDescription(object param, string description) {
      ObservableParameter parameter = param as ObservableParameter;
      // An unchanged description counts as valid even if it would fail the description rules.
      if (String.Equals(parameter.Description, description)) {
        return ErrorCase.None;
      }
      var result = Measurement.IsValidDescription(description);
      return CommonUtilities.GetErrorCase(result);
    }
    #endregion

    #region DetectorLostFocus
    internal static ErrorCase ValidateDetector(string detector) {
      //simple validation
      var result = SELRODEX.Kaluza.Model.Detector.IsValidName(detector);
      return CommonUtilities.GetErrorCase(result);
    }

    internal bool DetectorLostFocus(object param, string detector) {
      ObservableParameter parameter = param as ObservableParameter;
      if (String.Equals(detector, parameter.Detector) ||
        ValidateDetector(detector) != ErrorCase.None)
        return false;

      SetDetector set = new SetDetector(SelectionFromParameter(parameter), detector);
			Model.Execute(set);
      return true;
    }
    #endregion

    #region SourceTypeLostFocus
    internal bool SourceTypeLostFocus(object param, SourceType sourceType) {
      ObservableParameter parameter = param as ObservableParameter;
      if (sourceType == parameter.SourceType) {
        return false;
      }
      
      SetDetectorSourceType set =
        new SetDetectorSourceType(
          new DetectorSelection(SelectionFromParameter(parameter).Measurement.Detector), sourceType);

			Model.Execute(set);
      return true;
    }
    #endregion

    #region SignalMeasurementLostFocus
    internal bool SignalMeasurementLostFocus(object param, SignalMeasurement signalMeasurement) {
      ObservableParameter parameter = param as ObservableParameter;
      if (signalMeasurement == parameter.SignalMeasurement) {
        return false;
      }
      
      SetSignalType set = new SetSignalType(SelectionFromParameter(parameter), signalMeasurement);
			Model.Execute(set);
      return true;
    }
    #endregion

    #endregion

    #region Parameter Functions
    internal void ReplaceParameter(ObservableParameter pOld, ObservableParameter pNew) {
	    // Only an invalid parameter can be replaced, and both must belong to the current list.
	    if (!Parameters.Contains(pNew) || !Parameters.Contains(pOld) || pOld.IsValid)
		    return;

	    var replaceAction = new ReplaceParameterAction(new WorklistModelSelection(SelectedEntry),
		      CurrentDataSetIndex, pOld.Name, pNew.Name);
	    Model.Execute(replaceAction);
    }
    #endregion

    #region SignalPriority Functions
    internal bool ChangeSignalMeasurement(int priority, SignalMeasurement newValue) {
      // Changes made while the presenter is updating are ignored, so binding echoes during a
      // reload do not issue actions.
      if ( !CanOperate || Updating )
        return false;

      if ( priority < 0 || priority >= SignalMeasurementPriority.Count )
        throw new ArgumentOutOfRangeException("priority");

      var oldValue = SignalMeasurementPriority[priority];
      if ( oldValue == newValue )
        return false;

      var signalMeasurementPriorityActions = new List<SignalMeasurement>();
      signalMeasurementPriorityActions.AddRange(SignalMeasurementPriority);

      // Swap semantics: whichever slot already held the new value receives the old value, so each
      // measurement stays in the list once. For example [A,B,C,D] with priority 2 set to A gives
      // [C,B,A,D].
      for ( var i = 0; i < signalMeasurementPriorityActions.Count; i++ ) {
        if ( signalMeasurementPriorityActions[i] == newValue )
          signalMeasurementPriorityActions[i] = oldValue;
      }

      signalMeasurementPriorityActions[priority] = newValue;
      
      // Exactly four priorities are passed, so this needs at least four entries; fewer throw an
      // index exception after the range check has passed.
      var action = new SetSignalMeasurementPriorityAction(new WorklistModelSelection(Model.Worklist[Model.Worklist.SelectedEntryIndex]),
          CurrentDataSetIndex, signalMeasurementPriorityActions[0], signalMeasurementPriorityActions[1],
          signalMeasurementPriorityActions[2], signalMeasurementPriorityActions[3] );

			Model.Execute(action);

      return true;
    }
    #endregion

    internal void UpdateLoadedStates(ObservableCollection<ObservableParameter> parameters) {
      DataSet ds = SelectedEntry.FindDataSet(CurrentDataSetIndex);
      List<DataColumn> colList = new List<DataColumn>();

      // Relies on the parameters being in the same order as AvailableParameters, since the index i
      // is used to pick the column.
      for (int i = 0; i < parameters.Count; i++) {
        if (parameters[i].IsLoaded)
          colList.Add(ds.Columns.AvailableParameters.ElementAt(i));
      }

      LoadDataColumns load = new LoadDataColumns(new DataSetSelection(ds), colList);
			Model.Execute(load);
	  }

    /// <summary>
    /// Adds the given customizedParameter to all the datasets in the list. It already checks for unloaded parameters.
    /// If a customized parameter is added it's automatically added to all available parameters.
    /// Expected to be called from the Parameter Editing Dialog Box. 
    /// </summary>
    internal void AddCustomizedParameter(IList<DataSet> dataSets, CustomizedParameter customizedParameter) {
      // One action per dataset, each receiving the columns enabled in that dataset at this moment.
      foreach (DataSet ds in dataSets) {
        var availableParameters = ds.Columns.AvailableParameters.Where(a => a.IsEnabled).ToList();
        AddCustomizedParameterAction addParam = new AddCustomizedParameterAction(new DataSetSelection(ds), customizedParameter, availableParameters);
      	Model.Execute(addParam);
      }
    }

    /// <summary>
    /// Deletes a list of customized parameters from the given dataset.
    /// </summary>
    internal void DeleteCustomizedParameter(DataSet dataSet, List<CustomizedParameter> customizedParameters) {
      var deleteAction = new DeleteCustomizedParameterAction(new DataSetSelection(dataSet), customizedParameters);
      Model.Execute(deleteAction);
    }
    /// <summary>
    /// Creates a new edit the loaded parameters dialog box and assings this as an owner
    /// </summary>
    /// <returns>An instance of the edit loaded parameters dialog box</returns>
    internal EditLoadedParametersDialog CreateLoadedParametersDialog() {
      return new EditLoadedParametersDialog(SelectedEntry.FindDataSet(CurrentDataSetIndex));
    }
    /// <summary>
    /// Creates a new edit the customized parameters dialog box and assings this as an owner
    /// </summary>
    /// <returns>An instance of the edit customized parameters dialog box</returns>
    internal EditCustomizedParametersDialog CreateCustomizedParametersDialog() {
      return new EditCustomizedParametersDialog(this,
        SelectedEntry.GetAllDataSets(),
        CurrentDataSetIndex, SelectedEntry.Protocol);
    }
  }
}
