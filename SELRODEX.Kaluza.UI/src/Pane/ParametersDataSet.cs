/*
 * Extends ObservableDataSet with one data set's parameter list and its total and loaded parameter
 * counts. The constructor takes the data set and protocol from the entry itself when it has no
 * children, otherwise from the indexed child. It builds the parameters only when asked. CopyFrom
 * adopts another instance's collection and counts, notifying only for values that differ.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Pane {
	public class ParametersDataSet : ObservableDataSet {
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="loadParameters">If true takes the parameters from the DataSet, otherwise not. 
		/// For performance reasons, as this makes for example lots of copies</param>
		public ParametersDataSet(WorklistEntry we, int dataSetIndex, bool loadParameters) :
			base(we, dataSetIndex) {
			// When false, Parameters stays null and both counts stay zero.
			if (loadParameters) {

				// A childless entry has one data set, so any given index is reset to 0.
				if (we.Children.Count == 0)
					dataSetIndex = 0;
				DataSet ds = we.Children.Count == 0 ? we.DataSet : we.Children[dataSetIndex].DataSet;
				Protocol protocol = we.Children.Count == 0 ? we.Protocol : we.Children[dataSetIndex].Protocol;

				_Parameters = new ObservableCollection<ObservableParameter>();

				// Invalid measurements come first: protocol [A valid, B invalid, C valid] yields
				// [B, A, C].
				foreach (Measurement m in protocol.Measurements.Where(M => !M.IsValid)) {
					_Parameters.Add(new ObservableParameter(m));
				}

				foreach (Measurement m in protocol.Measurements.Where(M => M.IsValid)) {
					_Parameters.Add(new ObservableParameter(m));
				}
				// Total counts available parameters; loaded counts enabled columns among all
				// columns.
				_TotalParameters = ds.Columns.AvailableParameters.Count();
				_LoadedParameters = ds.Columns.Count(C => C.IsEnabled);
			}
		}

		public override void CopyFrom(ObservableDataSet other) {
			base.CopyFrom(other);

			ParametersDataSet otherDataSet = other as ParametersDataSet;
			if (otherDataSet != null) {
				// The collection is taken by reference, so an instance built without parameters
				// turns this one's list to null.
				this.Parameters = otherDataSet.Parameters;
				this.TotalParameters = otherDataSet.TotalParameters;
				this.LoadedParameters = otherDataSet.LoadedParameters;
			}
		}

		
		private ObservableCollection<ObservableParameter> _Parameters;
		public ObservableCollection<ObservableParameter> Parameters {
			get { return _Parameters; }
			private set {
				if (_Parameters != value) {
					_Parameters = value;
					OnPropertyChanged("Parameters");
				}
			}
		}

		private int _TotalParameters = 0;
		public int TotalParameters {
			get { return _TotalParameters; }
			set {
				if (_TotalParameters != value) {
					_TotalParameters = value;
					this.OnPropertyChanged("TotalParameters");
				}
			}			
		}


		private int _LoadedParameters = 0;
		public int LoadedParameters {
			get { return _LoadedParameters; }
			set {
				if (_LoadedParameters != value) {
					_LoadedParameters = value;
					this.OnPropertyChanged("LoadedParameters");

				}
			}			
		}

	}
}
