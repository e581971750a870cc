/*
 * Shows hardware parameters in a grid bound to an ObservableCollection of ParameterHardwareInfo
 * rows, which HardwareParameterPresenter clears and refills. Each row takes its name and
 * description from a Measurement. Gain and voltage come from the data set's metadata: the code
 * finds the key that matches $P<digits>N and whose value equals the measurement name, then swaps
 * the trailing N for G or V.
 */
namespace SELRODEX.Kaluza.UI.Pane.Hardware
{
    using System;
    using System.Windows;
    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model;
    using SELRODEX.Kaluza.UI.Common;
    using System.Windows.Controls;
    using System.Collections.ObjectModel;
    public partial class HardwareParameterView : BaseView
    {
        public HardwareParameterView()
        {
            InitializeComponent();
            // The binding is made once, to the instance the field holds at construction. The
            // presenter only clears and adds, which keeps that same instance.
            ParameterHardwareGrid.ItemsSource = _ParameterHardwareInfoList;
        }

        public ObservableCollection<ParameterHardwareInfo> ParameterHardwareInfoList { 
            get { return _ParameterHardwareInfoList; }
            set { _ParameterHardwareInfoList = value; }
        }
        private ObservableCollection<ParameterHardwareInfo> _ParameterHardwareInfoList = new ObservableCollection<ParameterHardwareInfo>();

        #region Read-only

        public new AnalysisModel Model
        {
            get { return (AnalysisModel)base.Model; }
        }

        public new HardwareParameterPresenter Presenter
        {
            get { return (HardwareParameterPresenter)base.Presenter; }
        }

        #endregion

        #region Overrides

        protected override void OnLinked(EventArgs e)
        {
            base.OnLinked(e);
            // This runs after base.OnLinked, so the box receives Presenter as it stands once
            // linking has finished.
            DataSetBox.AttributesPresenter = Presenter;
        }

        protected override void ModelChanged(ModelChangedEventArgs e)
        {
            base.ModelChanged(e);
        }

        #endregion

        /// <summary>
        /// Disable all controls
        /// </summary>
        public void DisableControls()
        {
            // Only these two controls are switched off, and nothing here re-enables them.
            DataSetBox.IsEnabled = false;
            ParameterHardwareGrid.IsEnabled = false;
        }
    }//class

    public class ParameterHardwareInfo : System.ComponentModel.INotifyPropertyChanged
    {
        private SELRODEX.Kaluza.Model.Measurement _measurement;
        private SELRODEX.Kaluza.Model.DataSet _ds;
        public string ParameterName { get; set; }
        public string ParameterDescription { get; set; }
        public string ParameterGain { get; set; }
        public string ParameterVoltage { get; set; }
        /// <summary>
        /// Gain and voltage stay null when the data set's metadata has no matching key.
        /// </summary>
        public ParameterHardwareInfo(SELRODEX.Kaluza.Model.Measurement meas, SELRODEX.Kaluza.Model.DataSet ds)
        {
            this._measurement = meas;
            this._ds = ds;
            this.ParameterName = meas.Name;
            this.ParameterDescription = meas.Description;

            string gainKeywords, voltageKeywords;
            GetFcsGVKeywords(out gainKeywords, out voltageKeywords);

            if (_ds.Metadata.ContainsKey(gainKeywords))
            {
                this.ParameterGain = _ds.Metadata[gainKeywords];
            }

            if (_ds.Metadata.ContainsKey(voltageKeywords))
            {
                this.ParameterVoltage = _ds.Metadata[voltageKeywords];
            }
        }

        private string GetFcsParameterPerfix()
        {
            var ds = _ds;
            string fcsParaPerfix = string.Empty;
            // \d{1,} needs one or more digits, and Regex.IsMatch is unanchored, so the pattern may
            // occur anywhere in the key.
            var regexStr = @"\$P\d{1,}N";
            foreach (var key in ds.Metadata.Keys)
            {
                // The first key whose value matches the parameter name, compared through
                // Invariant.Compare with its flag set to true, and whose key matches the pattern
                // wins; the loop stops there.
                if (Invariant.Compare(ParameterName, ds.Metadata[key], true) == 0
                    && System.Text.RegularExpressions.Regex.IsMatch(key, regexStr))
                {
                    fcsParaPerfix = key;
                    break;
                }
            }
            if (string.IsNullOrEmpty(fcsParaPerfix))
            {
                return string.Empty;
            }
            // substring
            var fcsMeasKeyWords = fcsParaPerfix.Substring(0, fcsParaPerfix.Length - 1) + "{0}";
            return fcsMeasKeyWords;
        }

        private void GetFcsGVKeywords(out string gainKeywords, out string voltageKeywords)
        {
            var fcsMeasKeyWords = GetFcsParameterPerfix();

            // Filling the template, "$P3{0}" gives "$P3G" for gain and "$P3V" for voltage.
            gainKeywords = Invariant.Format(fcsMeasKeyWords, new object[] { "G" });
            voltageKeywords = Invariant.Format(fcsMeasKeyWords, new object[] { "V" });
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}//namespace
