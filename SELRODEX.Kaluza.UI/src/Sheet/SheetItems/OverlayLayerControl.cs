/*
 * View models and a swatch control for editing the dot layers of an overlay sheet item.
 * OverlayDotLayerConfigVM builds one OverlayDotLayerDataWrapper for each OverlayLayer of the first
 * selected OverlaySheetItem, and rebuilds that list after a layer is added or deleted. Each
 * wrapper copies one layer's data set, input gate, X/Y parameters, scales and color into bindable
 * properties. Setting one of those properties from the UI runs an action on the model. The Set*
 * methods and UpdateFromModel change values without running actions, by clearing
 * _withActionExecute or by setting _updating. LayerSwatch paints a 16x16 square in a layer's
 * colors.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.RadialMenu;
using DevComponents.WpfRibbon;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
	/// <summary>
	/// Bindable state for one OverlayLayer; the model layer is held directly, and a fresh
	/// OverlayLayerSelection is built from it whenever an action needs one.
	/// </summary>
	public class OverlayDotLayerDataWrapper : BaseViewModel
	{
		/// <summary>
		/// _sourceEntry and _state must be assigned before UpdateFromModel, which reads the model
		/// through _state and the gates and data sets through _sourceEntry.
		/// </summary>
		public OverlayDotLayerDataWrapper(SelectionState state, OverlayLayer layerInModel, OverlayDotLayerConfigVM overlayDotVm)
		{
			_sourceEntry = state.Host.WorklistEntry;
			_state = state;
			_overlayLayerInModel = layerInModel;
			_overlayDotVm = overlayDotVm;
			
			InitDataSetList();
			UpdateFromModel();
		}

		/// <summary>
		/// Targets the selection cached by the last UpdateFromModel; the cast fails if Color holds
		/// a value of another type, and the action is dropped while _updating is set.
		/// </summary>
		public void ChangeOverlayLayerColor()
		{
			var action = new SetOverlayLayerColorAction(_layerSelection, (ColorPattern) _color, false);
			ExecuteAction(action);
		}

		/// <summary>
		/// _updating makes ExecuteAction drop every action raised by the setters below; the finally
		/// block clears it even if reading the model throws.
		/// </summary>
		private void UpdateFromModel()
		{
			_updating = true;
			try
			{
				// The layer's data sets are taken without duplicates and ordered by Index, and the
				// lowest one is selected; with none, SelectedDataSet keeps its value and the gate
				// and parameter lists are not refreshed.
				var dataSets = SelectedLayer.GetIDisplaysEventsItems(Model).Select(item => item.DataSetRef).Distinct().OrderBy(item => item.Index).ToList();
				if (dataSets.Count > 0)
				{
					SetSelectDataSetRef(dataSets[0]);
				}

				// Written to the backing field, so no notification is raised; the Y scale field is
				// not reset this way.
				_selectedXScale = Scale.Unknown;
				if (_overlayLayerInModel.Measurement != null)
				{
					SetXParameter(_overlayLayerInModel.Measurement.Name);
					SetXScale(_overlayLayerInModel.Measurement.DefaultScale);
				}

				if (_overlayLayerInModel.MeasurementY != null)
				{
					SetYParameter(_overlayLayerInModel.MeasurementY.Name);
					SetYScale(_overlayLayerInModel.MeasurementY.DefaultScale);
				}

				// Whichever branch runs, the X scale ends as the layer's own Scale, replacing the
				// measurement default set above.
				if (_overlayLayerInModel.Scale == Scale.Unknown)
				{
					SetXScale(Scale.Unknown);
				}
				else
				{
					SetXScale(_overlayLayerInModel.Scale);
				}

				if (_overlayLayerInModel.ScaleY == Scale.Unknown)
				{
					SetYScale(Scale.Unknown);
				}
				else
				{
					SetYScale(_overlayLayerInModel.ScaleY);
				}

				var layer = _overlayLayerInModel;
				var item = layer.Owner.Owner;
				_color = layer.FillColor;
				// A deferred query, so the colors are read from the item's layers each time it is
				// enumerated, not once here.
				_usedColors  = from OverlayLayer ly in item.OverlayLayers select ly.FillColor;

				// This entry comes from the owning item's protocol, while _sourceEntry comes from
				// the host.
				_currentWorklistEntry = (item as SheetItem).Protocol.Owner;
				// Compensation or composite entries show the data set column at relative width
				// 2.5*; otherwise it is hidden at a fixed 15. These are backing fields, so no
				// change notification is raised.
				if (CurrentEntryAllowsMultipleDataSets())
				{
					_showDataSet = Visibility.Visible;
					_dataSetColumnWitdh = "2.5*";
				}
				else
				{
					_showDataSet = Visibility.Hidden;
					_dataSetColumnWitdh = "15";
				}
				
				// Cached for ChangeOverlayLayerColor.
				_layerSelection = OverlayLayerSelection.CreateOverlayLayerSelection(_overlayLayerInModel);
			}
			finally
			{
				_updating = false;
			}
		}

		/// <summary>
		/// Each Set* method updates and notifies without running an action; if the setter throws,
		/// _withActionExecute stays false.
		/// </summary>
		public void SetYParameter(string value)
		{
			_withActionExecute = false;
			SelectedYParam = value;
			_withActionExecute = true;
		}

		public void SetXParameter(string value)
		{
			_withActionExecute = false;
			SelectedXParam = value;
			_withActionExecute = true;
		}

		public void SetXScale(Scale value)
		{
			_withActionExecute = false;
			SelectedXScale = value;
			_withActionExecute = true;
		}

		public void SetYScale(Scale value)
		{
			_withActionExecute = false;
			SelectedYScale = value;
			_withActionExecute = true;
		}

		public void SetSelectedGateName(string value)
		{
			_withActionExecute = false;
			SelectedGateName = value;
			_withActionExecute = true;
		}

		public void SetSelectDataSetRef(DataSetRef value)
		{
			_withActionExecute = false;
			SelectedDataSet = value;
			_withActionExecute = true;
		}

		private IModel Model
		{
			get { return _state.Host.Model; }
		}

		/// <summary>
		/// Builds a new selection on every access.
		/// </summary>
		private OverlayLayerSelection SelectedLayer
		{
			get
			{
				return OverlayLayerSelection.CreateOverlayLayerSelection(_overlayLayerInModel);
			}
		}

		private void InitDataSetList()
		{
			DataSetList.Clear();
			foreach (var dataSet in _sourceEntry.Protocol.DataSetRefs)
			{
				DataSetList.Add(dataSet);
			}
		}

		/// <summary>
		/// Both axis lists get the same Pair instances, pairing a description (built with
		/// Scale.Unknown) with the measurement name; with no data set selected, both lists stay
		/// empty.
		/// </summary>
		private void RefreshParametersList()
		{
			XParametersList.Clear();
			YParametersList.Clear();
			if (SelectedDataSet != null)
			{
				foreach (var paraName in SelectedDataSet.Protocol.GetAllMeasurementNames())
				{
					var pair = new Pair<string,string>(AxisParameterSelectionMenu.GenerateParameterDescription(
						new AxisSettings(SelectedDataSet.Protocol.Measurements[paraName], Scale.Unknown)), paraName);
					XParametersList.Add(pair);
					YParametersList.Add(pair);
				}
			}
		}

		/// <summary>
		/// Suppresses actions only during UpdateFromModel; _withActionExecute suppresses them
		/// separately in the setters.
		/// </summary>
		private void ExecuteAction(BaseAction action)
		{
			if (_updating)
			{
				return;
			}
			Model.Execute(action);
		}

		private static bool CanDelete()
		{
			return true;
		}

		/// <summary>
		/// RefreshLayers replaces every wrapper, this one included, so nothing should use this
		/// instance afterwards.
		/// </summary>
		private void DeleteLayer()
		{
			ExecuteAction(new DeleteOverlayLayerAction(SelectedLayer));
			_overlayDotVm.RefreshLayers();
		}

		private bool CurrentEntryAllowsMultipleDataSets()
		{
			return _currentWorklistEntry != null &&
			       (_currentWorklistEntry.IsCompensation() || _currentWorklistEntry.IsComposite());
		}
		
		/// <summary>
		/// The layer's current gate name comes from its first gated item; DefaultIfEmpty yields
		/// null when there is none, so the name becomes "". Two gates with the same ActualName make
		/// Dictionary.Add throw.
		/// </summary>
		private void RefreshInputGates()
		{
			InputGateList.Clear();
			var layerGates = SelectedLayer.GetIDisplaysGatedEventsItems(Model).Select(item => item.InputGate).DefaultIfEmpty();
			var firstGate = layerGates.First();
			var name = firstGate != null ? firstGate.Name : "";
			var dictionary = new Dictionary<string, GateDisplayInformation>();
			var informationList = 
				from gate in _sourceEntry.Protocol.Gates.GetGatesIn(SelectedDataSet) select new GateDisplayInformation(gate);
			foreach (var information in informationList)
			{
				dictionary.Add(information.ActualName,information);
			}

			// A GateDisplayInformation built from null always heads the list. Example: gates shown
			// as "B" and "A" give [null entry, A, B].
			InputGateList.Add(new GateDisplayInformation(null));
			foreach (var info in dictionary.Values.OrderBy(info => info.DisplayName))
			{
				InputGateList.Add(info);
			}
			// Whether this raises an action depends on the caller's _withActionExecute; the
			// SelectedDataSet setter clears it first.
			SelectedGateName = name;
		}

		public string SelectedGateName
		{
			get { return _selectedGateName; }
			set
			{
				if (_selectedGateName != value)
				{
					_selectedGateName = value;
					if (_withActionExecute)
					{
						// Sends the new name; the model is not asked to confirm it.
						ExecuteAction(new SelectInputGateAction(SelectedLayer, SelectedGateName));
					}
					OnPropertyChanged("SelectedGateName");
				}
			}
		}
		

		/// <summary>
		/// The value must not be null while actions are enabled, because its Index is read. The
		/// action runs before the refresh, so the gate lookup reads the model after the layer's
		/// data set has changed. The gate and parameter refresh never runs actions, and
		/// _withActionExecute is left true afterwards.
		/// </summary>
		public DataSetRef SelectedDataSet
		{
			get { return _selectedDataSet; }
			set
			{
				if (_selectedDataSet != value)
				{
					_selectedDataSet = value;
					if (_withActionExecute)
					{
						ExecuteAction(new SelectDataSetAction(SelectedLayer, _selectedDataSet.Index));
					}
					_withActionExecute = false;
					RefreshInputGates();
					RefreshParametersList();
					_withActionExecute = true;
					OnPropertyChanged("SelectedDataSet");
				}
			}
		}

		/// <summary>
		/// Sends the current X parameter together with the new scale.
		/// </summary>
		public Scale SelectedXScale
		{
			get
			{
				return _selectedXScale;
			}
			set
			{
				if (_selectedXScale != value)
				{
					_selectedXScale = value;
					if (_withActionExecute)
					{
						ExecuteAction(new SetAxisParameterAction(SelectedLayer, BivariateAxis.X, _selectedXParam, value));
					}
					OnPropertyChanged("SelectedXScale");
				}
			}
		}

		/// <summary>
		/// After the parameter changes, the X scale resets to the model measurement's default. That
		/// nested setter runs its own action when enabled. Example: choosing a parameter whose
		/// default is Logarithmic while Linear is selected sends two actions, the parameter with
		/// Linear and then with Logarithmic.
		/// </summary>
		public string SelectedXParam
		{
			get { return _selectedXParam; }
			set
			{
				if (_selectedXParam != value)
				{
					_selectedXParam = value;
					if (_withActionExecute)
					{
						ExecuteAction(new SetAxisParameterAction(SelectedLayer, BivariateAxis.X, value, SelectedXScale));
					}
					if (_overlayLayerInModel.Measurement != null)
					{
						SelectedXScale = _overlayLayerInModel.Measurement.DefaultScale;
					}
					OnPropertyChanged("SelectedXParam");
				}
			}
		}

		/// <summary>
		/// Sends the current Y parameter together with the new scale.
		/// </summary>
		public Scale SelectedYScale
		{
			get { return _selectedYScale; }
			set
			{
				if (_selectedYScale != value)
				{
					_selectedYScale = value;
					if (_withActionExecute)
					{
						ExecuteAction(new SetAxisParameterAction(SelectedLayer, BivariateAxis.Y, SelectedYParam, value));
					}
					OnPropertyChanged("SelectedYScale");
				}
			}
		}

		/// <summary>
		/// The Y parameter is handled the same way as X, with the Y scale reset to MeasurementY's
		/// default.
		/// </summary>
		public string SelectedYParam
		{
			get { return _selectedYParam; }
			set
			{
				if (_selectedYParam != value)
				{
					_selectedYParam = value;
					if (_withActionExecute)
					{
						ExecuteAction(new SetAxisParameterAction(SelectedLayer, BivariateAxis.Y, value, SelectedYScale));
					}
					if (_overlayLayerInModel.MeasurementY != null)
					{
						SelectedYScale = _overlayLayerInModel.MeasurementY.DefaultScale;
					}
					OnPropertyChanged("SelectedYParam");
				}
			}
		}

		public Visibility ShowDataSet
		{
			get { return _showDataSet; }
			set
			{
				if (_showDataSet != value)
				{
					_showDataSet = value;
					OnPropertyChanged("ShowDataSet");
				}
			}
		}

		/// <summary>
		/// Holds a grid length string such as "2.5*" or "15".
		/// </summary>
		public string DatasetColumnWitdh
		{
			get { return _dataSetColumnWitdh; }
			set
			{
				if (_dataSetColumnWitdh != value)
				{
					_dataSetColumnWitdh = value;
					OnPropertyChanged("DatasetColumnWitdh");
				}
			}
		}

		public ObservableCollection<DataSetRef> DataSetList
		{
			get { return _dataSetList; }
		}

		public ObservableCollection<GateDisplayInformation> InputGateList
		{
			get { return _inputGateList; }
		}

		public ObservableCollection<Pair<string, string>> XParametersList
		{
			get { return _xParametersList; }
		}

		public ObservableCollection<Pair<string, string>> YParametersList
		{
			get { return _yParametersList; }
		}

		/// <summary>
		/// Built on first access with three entries in the order Unknown, Logarithmic, Linear;
		/// YScaleList builds its own separate instance.
		/// </summary>
		public ObservableCollection<Pair<Scale, string>> XScaleList
		{
			get
			{
				if (_xScaleList == null)
				{
					_xScaleList = new ObservableCollection<Pair<Scale, string>>();
					var aScalePair = new Pair<Scale, string>(Scale.Unknown, Scale.Unknown.Description());
					_xScaleList.Add(aScalePair);
					var aTLogPair = new Pair<Scale, string>(Scale.Logarithmic, Scale.Logarithmic.Description());
					_xScaleList.Add(aTLogPair);
					var aLinearPair = new Pair<Scale, string>(Scale.Linear, Scale.Linear.Description());
					_xScaleList.Add(aLinearPair);
				}
				return _xScaleList;
			}
		}

		public ObservableCollection<Pair<Scale, string>> YScaleList
		{
			get
			{
				if (_yScaleList == null)
				{
					_yScaleList = new ObservableCollection<Pair<Scale, string>>();
					var aScalePair = new Pair<Scale, string>(Scale.Unknown, Scale.Unknown.Description());
					_yScaleList.Add(aScalePair);
					var aTLogPair = new Pair<Scale, string>(Scale.Logarithmic, Scale.Logarithmic.Description());
					_yScaleList.Add(aTLogPair);
					var aLinearPair = new Pair<Scale, string>(Scale.Linear, Scale.Linear.Description());
					_yScaleList.Add(aLinearPair);
				}
				return _yScaleList;
			}
		}

		/// <summary>
		/// CanDelete always returns true, so the command is always enabled.
		/// </summary>
		public RelayCommand DeleteCommand
		{
			get
			{
				if (_deleteCmd == null)
				{
					_deleteCmd = new RelayCommand(x => DeleteLayer(), x => CanDelete());
				}
				return _deleteCmd;
			}
		}

		/// <summary>
		/// Setting Color only notifies; the model changes only when ChangeOverlayLayerColor is
		/// called.
		/// </summary>
		public object Color
		{
			get { return _color; }
			set
			{
				if (_color != value)
				{
					_color = value;
					OnPropertyChanged("Color");
				}
			}
		}

		public object UsedColors
		{
			get { return _usedColors; }
			set
			{
				if (_usedColors != value)
				{
					_usedColors = value;
					OnPropertyChanged("UsedColors");
				}
			}
		}

		/// <summary>
		/// Starts true, so property changes from bindings run actions unless a Set* method or a
		/// refresh clears it.
		/// </summary>
		private bool _withActionExecute = true;
		private readonly ObservableCollection<DataSetRef> _dataSetList = new ObservableCollection<DataSetRef>();
		private readonly ObservableCollection<GateDisplayInformation> _inputGateList = new ObservableCollection<GateDisplayInformation>();
		private readonly ObservableCollection<Pair<string, string>> _xParametersList = new ObservableCollection<Pair<string, string>>();
		private readonly ObservableCollection<Pair<string, string>> _yParametersList = new ObservableCollection<Pair<string, string>>();
		private readonly WorklistEntry _sourceEntry;
		private readonly OverlayDotLayerConfigVM _overlayDotVm;
		private readonly SelectionState _state;
		private readonly OverlayLayer _overlayLayerInModel;
		private OverlayLayerSelection _layerSelection;
		private WorklistEntry _currentWorklistEntry;
		private bool _updating;
		private string _selectedGateName;
		private DataSetRef _selectedDataSet;
		private Scale _selectedXScale;
		private string _selectedXParam;
		private Scale _selectedYScale;
		private string _selectedYParam;
		private Visibility _showDataSet;
		private string _dataSetColumnWitdh;
		private ObservableCollection<Pair<Scale, string>> _xScaleList;
		private ObservableCollection<Pair<Scale, string>> _yScaleList;
		private RelayCommand _deleteCmd;
		private object _color;
		private object _usedColors;
		
	}
	
	/// <summary>
	/// The presenter is required and checked; the display is used by RefreshLayers for its
	/// add-layer button.
	/// </summary>
	public class OverlayDotLayerConfigVM : BaseViewModel
	{
		public OverlayDotLayerConfigVM(PlotSheetItemPresenter presenter, OverlayDotLayerConfigDisplay overlayDotLayerConfigDisplay)
		{
			if (presenter == null)
			{
				throw new KaluzaException("presenter should not be null.");
			}
			_Presenter = presenter;
			_CurrentState = new SelectionState(presenter.Host);
			_Selection = new SheetItemSelection(presenter);
			_OverlayDotLayerConfigDisplay = overlayDotLayerConfigDisplay;

			RefreshLayers();
		}

		public void UpdateBaseOnModel()
		{
			RefreshLayers();
		}

		/// <summary>
		/// Requires at least one selected sheet item, and the first one must be an OverlaySheetItem
		/// or the cast throws. Every wrapper is rebuilt and re-reads the model.
		/// </summary>
		public void RefreshLayers()
		{
            Layers.Clear();
			
			var sheetItem = (OverlaySheetItem)_CurrentState.SheetItems[0].Item;
			foreach (var layer in sheetItem.OverlayLayers)
			{
				var data = new OverlayDotLayerDataWrapper(_CurrentState, layer, this);
				Layers.Add(data);
			}

			// The button stays enabled only while the layer count is below MaximumLayerCount.
			_OverlayDotLayerConfigDisplay._AddLayerButton.IsEnabled = Layers.Count < OverlayLayerCollection.MaximumLayerCount;
		}
		
		private void AddLayer()
		{
			// Repeats the button's limit so the command does nothing at the maximum.
			if (Layers.Count < OverlayLayerCollection.MaximumLayerCount)
			{
                // The new layer uses the protocol's default data set, a null third argument and an
                // axis with no measurement and Scale.Unknown.
                var action = new AddOverlayLayerAction(_Selection, _Presenter.Protocol.DataSetRefs.Default, null, new AxisSettings(null, Scale.Unknown));
                _Presenter.Model.Execute(action);
				RefreshLayers();
			}
		}

		public ObservableCollection<OverlayDotLayerDataWrapper> Layers
		{
			get { return layers; }
		}
		
		public RelayCommand AddLayerCommand
		{
			get
			{
				if (addLayerCmd == null)
				{
					addLayerCmd = new RelayCommand(x => AddLayer());
				}
				return addLayerCmd;
			}
		}

		/// <summary>
		/// Builds a new list on each call, one entry per layer in layer order, with duplicates
		/// kept.
		/// </summary>
		public IList<DataSetRef> AffectedDataSets
		{
			get
			{
				IList<DataSetRef> affect = new List<DataSetRef>();
				var layer = (OverlaySheetItem) _CurrentState.SheetItems[0].Item;
				foreach (OverlayLayer overlayLayer in layer.OverlayLayers)
				{
					affect.Add(overlayLayer.DataSetRef);
				}
				return affect;
			}
		}

		private SelectionState _CurrentState;
		private SheetItemSelection _Selection;
		private ObservableCollection<OverlayDotLayerDataWrapper> layers = new ObservableCollection<OverlayDotLayerDataWrapper>();
		private PlotSheetItemPresenter _Presenter;
		private OverlayDotLayerConfigDisplay _OverlayDotLayerConfigDisplay;
		private RelayCommand addLayerCmd;
		
	}
	
	/// <summary>
	/// A 16x16 white border whose rectangle takes its fill and outline from the layer color, the
	/// owning item's Alpha and its IsHighContrast flag.
	/// </summary>
	public class LayerSwatch : Border
	{
		public LayerSwatch(OverlayLayer layer)
		{
			Background = Brushes.White;
			SnapsToDevicePixels = true;
			this.Width = 16;
			this.Height = 16;
			Child = new Rectangle
			{
				HorizontalAlignment = HorizontalAlignment.Stretch
				, VerticalAlignment = VerticalAlignment.Stretch
				, Fill = OverlayLayerSettings.CreateFillBrush(layer.FillColor, layer.Owner.Owner.Alpha)
				, Stroke = OverlayLayerSettings.CreateOutlineBrush(layer.FillColor, layer.Owner.Owner.Alpha, layer.Owner.Owner.IsHighContrast)
			};
		}

		/// <summary>
		/// Requires Child to still be the Rectangle made in the constructor; only the brushes are
		/// replaced.
		/// </summary>
		public void SetLayer(OverlayLayer layer)
		{
			var rect = (Rectangle)Child;
			rect.Fill =OverlayLayerSettings.CreateFillBrush(layer.FillColor, layer.Owner.Owner.Alpha);
			rect.Stroke = OverlayLayerSettings.CreateOutlineBrush(layer.FillColor, layer.Owner.Owner.Alpha, layer.Owner.Owner.IsHighContrast);
		}
	}
	
}
