/*
 * Keeps the absolute-count panel's controls and the current data set's AbsoluteCountSetting in
 * step, in both directions. When the view is linked or the model changes, UpdateACSettingView
 * copies the presenter's setting into the mode buttons, the beads gate box, and the factor and
 * volume boxes. It does this with the Updating flag raised, so the change handlers it triggers do
 * not write back. Every user edit funnels into PostACSettingUpdate, which rebuilds a whole new
 * setting from the controls and hands it to the presenter. That includes a gate picked in the
 * GateSelectionMenu, a typed factor or volume, and a mode switch. Factor and volume values found
 * in the data set's FCS metadata are offered as buttons that copy the rounded value into the text
 * boxes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using SELRODEX.Kaluza.Model;using SELRODEX.Kaluza.Model.Utility;using SELRODEX.Kaluza.UI.Common;using SELRODEX.Kaluza.UI.Common.Controls;using SELRODEX.Kaluza.UI.Sheet.SheetItems;
namespace SELRODEX.Kaluza.UI.Pane
{
    /// <summary>
    /// ProtocolOptionView.xaml 的交互逻辑
    /// </summary>
    public partial class ProtocolOptionView : BaseView, INotifyPropertyChanged
    {

        /// <summary>
        /// One menu instance is reused for every gate pick; the constructor limits it to single
        /// selection and routes its result to GateSelectionChanged.
        /// </summary>
        private GateSelectionMenu _GateMenu = new GateSelectionMenu();
        public ProtocolOptionView()
        {
            InitializeComponent();

            _GateMenu.SupportsMultipleGateSelection = false;
            _GateMenu.GateSelectionChanged = new GateSelectionChanged(GateSelectionChanged);
        }

        /// <summary>
        /// Takes only the first gate, matching the single-selection menu. The gate object goes into
        /// the text box Tag, which PostACSettingUpdate reads for the data set index, name and
        /// engine id; Text is only for display.
        /// </summary>
        private void GateSelectionChanged(IList<Gate> selectedGates)
        {
            Gate selectedGate = selectedGates[0];
            this.beadsGateTextBox.Text = selectedGate.Name;
            this.beadsGateTextBox.Tag = selectedGate;
            // Setting Text raises beadsGateTextBox_TextChanged while Tag still holds the previous
            // gate, and raises nothing if the name is unchanged. This post, after Tag is assigned,
            // is the one that carries the new gate.
            PostACSettingUpdate();
        }

        public AnalysisModel Model
        {
            get
            {
                return (AnalysisModel)base.Model;
            }
        }

        public ProtocolOptionPresenter Presenter
        {
            get
            {
                return (ProtocolOptionPresenter)base.Presenter;
            }
        }
        protected override void OnLinked(EventArgs e)
        {
            base.OnLinked(e);

            // Makes the view its own DataContext so bindings resolve against its properties, such
            // as the FCS keyword values; the presenter is then handed to the data set box.
            this.DataContext = this;
            this.DataSetBox.AttributesPresenter = this.Presenter;
            try
            {
                // Controls are filled from the model with Updating raised, so their change events
                // do not post the half-loaded values back; finally clears the flag even if loading
                // throws.
                this.Updating = true;
                UpdateACSettingView();
            }
            finally
            {
                this.Updating = false;
            }
        }

        /// <summary>
        /// A null setting means the current data set has none, and the view then falls back to
        /// fluorescence mode with an empty gate, factor and volume. Only the chosen mode's controls
        /// are enabled: fluorescence enables gate picking and the factor, while volumetric enables
        /// the volume.
        /// </summary>
        public void UpdateACSettingView()
        {
            AbsoluteCountSetting acSetting = Presenter.GetCurrentDataSetAbsoluteCountSetting();
            if (acSetting != null)
            {
                if (acSetting.CalMode == ABSCalMode.Fluorescence)
                {
                    this.UseCalFactorBtn.IsChecked = true;
                    this.SetFactorSettingEnable(true);
                    this.SetVolSettingEnable(false);
                }
                else
                {
                    this.UseVolumnBtn.IsChecked = true;
                    this.SetFactorSettingEnable(false);
                    this.SetVolSettingEnable(true);
                }
                // The beads gate is found by the stored data set index and then by name. If either
                // is missing, the box is cleared and Tag set to null, so PostACSettingUpdate
                // treats it as no gate.
                DataSetRef dataSetRef = this.Presenter.SelectedEntry.Protocol.DataSetRefs.Find(acSetting.FactorSetting.DataSetIndex);
                if (null == dataSetRef)
                {
                    this.beadsGateTextBox.Text = string.Empty;
                    this.beadsGateTextBox.Tag = null;
                }
                else
                {
                    List<Gate> gatesInDataSet = this.Presenter.SelectedEntry.Protocol.Gates.GetGatesIn(dataSetRef).ToList();
                    // The DataSetRef test stops a same-named gate from another data set from
                    // matching.
                    Gate gate = gatesInDataSet.Find(g => (g.Name == acSetting.FactorSetting.BeadsGateName && g.DataSetRef == dataSetRef));
                    if (null == gate)
                    {
                        this.beadsGateTextBox.Text = string.Empty;
                        this.beadsGateTextBox.Tag = null;
                    }
                    else
                    {
                        this.beadsGateTextBox.Text = acSetting.FactorSetting.BeadsGateName;
                        this.beadsGateTextBox.Tag = gate;
                    }
                }

                // A factor that IsInvalidFactor rejects is shown as an empty box rather than a
                // number; PostACSettingUpdate stores -1 when the box is empty.
                if (acSetting.IsInvalidFactor(acSetting.FactorSetting.ACFactor))
                {
                    this.FactorTextBox.Value = null;
                }
                else
                {
                    this.FactorTextBox.Value = (double)acSetting.FactorSetting.ACFactor;
                }
                this.VolumnFactorTextBox.Value = acSetting.VolumnSetting.Volumn != null ? (double?)acSetting.VolumnSetting.Volumn : null;

            }
            else
            {
                this.beadsGateTextBox.Text = string.Empty;
                this.beadsGateTextBox.Tag = null;
                this.FactorTextBox.Value = null;
                this.VolumnFactorTextBox.Value = null;

                this.UseCalFactorBtn.IsChecked = true;
                this.SetFactorSettingEnable(true);
                this.SetVolSettingEnable(false);
            }

            // Each FCS button appears only when its keyword value exists. Its label is the value
            // rounded by Math.Round's default round-half-to-even, so 2.5 shows as 2. The click
            // handlers parse that label back, so only the rounded value reaches the text box.
            if (!this.ReadFcsKeywordFactorValue.HasValue)
            {
                this.ReadFactorFromFcsBtn.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.ReadFactorFromFcsBtn.Visibility = Visibility.Visible;
                this.ReadFactorFromFcsBtn.Content = string.Format(CultureInfo.CurrentCulture, "{0}", Math.Round(this.ReadFcsKeywordFactorValue.Value));
            }

            if (!this.ReadFcsKeywordVolumnValue.HasValue)
            {
                this.ReadVolFromFcsBtn.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.ReadVolFromFcsBtn.Visibility = Visibility.Visible;
                this.ReadVolFromFcsBtn.Content = string.Format(CultureInfo.CurrentCulture, "{0}", Math.Round(this.ReadFcsKeywordVolumnValue.Value));
            }

        }

        protected override void OnUnlinked(EventArgs e)
        {
            base.OnUnlinked(e);
        }


        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion


        #region Gate Selection
        /// <summary>
        /// open up the gate select window
        /// </summary>
        private void SelectGatesClick(object sender, RoutedEventArgs e)
        {
            // The menu opens only with a selected entry and a current data set. It lists that data
            // set's gates, shows the protocol's gate history as recent gates, and preselects
            // whatever is in the box Tag.
            if (null != this.Presenter.SelectedEntry)
            {
                DataSetRef dataSetRef = this.Presenter.CurrentDataSetRef;
                if (null != dataSetRef)
                {
                    _GateMenu.RecentGates = this.Presenter.SelectedEntry.Protocol.GateHistory;
                    _GateMenu.AvailableGates = new List<Gate>(this.Presenter.SelectedEntry.Protocol.Gates.GetGatesIn(dataSetRef));

                    Gate selectGate = this.beadsGateTextBox.Tag as Gate;
                    ObservableCollection<Gate> selectedGates = new ObservableCollection<Gate>(new List<Gate>() { selectGate });
                    _GateMenu.SelectedGates = selectedGates;
                    this._GateMenu.SelectedDataSet = dataSetRef;
                    _GateMenu.Display(this._SelectGatesButton, PlacementMode.Bottom);
                }
            }
        }
        #endregion


        /// <summary>
        /// Set only while OnLinked or ModelChanged run UpdateACSettingView; PostACSettingUpdate
        /// returns early while it is true.
        /// </summary>
        public bool Updating
        {
            get;
            private set;
        }

        protected override void ModelChanged(Core.ModelChangedEventArgs e)
        {
            try
            {
                this.Updating = true;
                // Both panels depend on the current data set's metadata, so they are re-evaluated
                // on every model change before the controls are refilled.
                this.UseFcsKeywordPanel.IsEnabled = (this.ReadFcsKeywordFactorValue != null);
                this.UseVolumnKeywordPanel.IsEnabled = (this.ReadFcsKeywordVolumnValue != null);
                UpdateACSettingView();
            }
            finally
            {
                this.Updating = false;
            }

        }

        /// <summary>
        /// Text is also set by GateSelectionChanged and by UpdateACSettingView; in the latter case
        /// the Updating guard stops the post.
        /// </summary>
        private void beadsGateTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            PostACSettingUpdate();
        }


        /// <summary>
        /// Builds a fresh setting from the controls and replaces the model's one through the
        /// presenter; it does nothing while Updating or with no current data set. The mode comes
        /// from the fluorescence radio button alone, and the volume is sent in either mode. The
        /// four branches cover every combination of factor present and gate present, so acSetting
        /// is never null at the call. A missing factor is sent as -1, a missing gate as index 0
        /// with an empty name, and a gate without an engine id as -1.
        /// </summary>
        private void PostACSettingUpdate()
        {
            if (this.Updating)
                return;

            DataSetRef dataSetRef = this.Presenter.CurrentDataSetRef;
            if (dataSetRef == null)
                return;

            // Narrows the nullable double to float, so null stays null and 12.345 becomes the
            // nearest float.
            float? volumn = this.VolumnFactorTextBox.Value != null ? (float?)this.VolumnFactorTextBox.Value : null;
            AbsoluteCountSetting acSetting = null;
            ABSCalMode calMode = this.UseCalFactorBtn.IsChecked.Value ? ABSCalMode.Fluorescence : ABSCalMode.Volumetric;
            if (this.FactorTextBox.Value.HasValue && this.beadsGateTextBox.Tag is Gate)
            {
                float acFactor = (float)this.FactorTextBox.Value.Value;
                Gate beadsGate = this.beadsGateTextBox.Tag as Gate;
                acSetting = new AbsoluteCountSetting(dataSetRef.DataSet, calMode, beadsGate.DataSetRef.Index, beadsGate.Name, (float)acFactor, volumn, true);
                acSetting.FactorSetting.BeadsGateEngineId = beadsGate.EngineID.HasValue ? beadsGate.EngineID.Value : -1;
            }
            else if(!this.FactorTextBox.Value.HasValue && !(this.beadsGateTextBox.Tag is Gate))
            {
                acSetting = new AbsoluteCountSetting(dataSetRef.DataSet, calMode, 0, string.Empty, -1, volumn, true);
                acSetting.FactorSetting.BeadsGateEngineId = -1;
            }
            else if(!(this.beadsGateTextBox.Tag is Gate))
            {
                float acFactor = (float)this.FactorTextBox.Value.Value;
                acSetting = new AbsoluteCountSetting(dataSetRef.DataSet, calMode, 0, string.Empty, (float)acFactor, volumn, true);
                acSetting.FactorSetting.BeadsGateEngineId = -1;
            }
            else if(!this.FactorTextBox.Value.HasValue)
            {
                Gate beadsGate = this.beadsGateTextBox.Tag as Gate;
                acSetting = new AbsoluteCountSetting(dataSetRef.DataSet, calMode, beadsGate.DataSetRef.Index, beadsGate.Name, -1, volumn, true);
                acSetting.FactorSetting.BeadsGateEngineId = beadsGate.EngineID.HasValue ? beadsGate.EngineID.Value : -1;
            }

            Presenter.UpdateModelAbsoluteCountSetting(acSetting);
        }

        /// <summary>
        /// The volume keyword name is fixed, while the factor keyword name is looked up per
        /// cytometer on each read of ReadFcsKeywordFactorValue.
        /// </summary>
        private const string fcsVolumnKeywordName = "$VOL";
        private string fcsKeywordName = string.Empty;
        /// <summary>
        /// Each read reloads the cytometer list and overwrites the protocol's CytInfoInstance with
        /// the entry for its CYT name, or for the default cytometer name when CYT is empty. It
        /// returns null with no data set, no cytometer entry, a null keyword name, or the keyword
        /// absent from metadata. Metadata text is parsed with invariant culture, and text that
        /// fails to parse yields 0 rather than null.
        /// </summary>
        public double? ReadFcsKeywordFactorValue
        {
            get
            {
                double? result = null;
                DataSetRef dataSetRef = this.Presenter.CurrentDataSetRef;

                if (dataSetRef == null)
                    return result;


                CytInfoList CytoList = new CytInfoList();
                CytoList.Reload();
                if (string.IsNullOrEmpty(dataSetRef.Protocol.CYT))
                {
                    dataSetRef.Protocol.CytInfoInstance = CytoList.RetrieveCytoInfoByCyt(Kaluza.Core.Constants.DefaultCytoName);
                }
                else
                {
                    dataSetRef.Protocol.CytInfoInstance = CytoList.RetrieveCytoInfoByCyt(dataSetRef.Protocol.CYT);
                }

                if (null == dataSetRef.Protocol.CytInfoInstance)
                {
                    return result;

                }


                this.fcsKeywordName = dataSetRef.Protocol.CytInfoInstance.CytoAbsCntCalibrationFactor;

                DataSet dataSet = dataSetRef.DataSet;

                if (this.fcsKeywordName != null && dataSet.Metadata.ContainsKey(this.fcsKeywordName))
                {
                    double value;
                    double.TryParse(dataSet.Metadata[this.fcsKeywordName], NumberStyles.Float, CultureInfo.InvariantCulture, out value);
                    result = value;
                }

                return result;
            }
        }


        /// <summary>
        /// Returns null without a data set or without the keyword; text that fails to parse yields
        /// 0. For example, a $VOL of 50000 is returned as 50.
        /// </summary>
        public double? ReadFcsKeywordVolumnValue
        {
            get
            {

                double? result = null;
                DataSetRef dataSetRef = this.Presenter.CurrentDataSetRef;

                if (dataSetRef == null)
                    return result;

                DataSet dataSet = dataSetRef.DataSet;

                if (dataSet.Metadata.ContainsKey(fcsVolumnKeywordName))
                {
                    double value;
                    double.TryParse(dataSet.Metadata[fcsVolumnKeywordName], NumberStyles.Float, CultureInfo.InvariantCulture, out value);
                    result = value;
                }

                // The keyword value unit in FCS file is 'nl', but KALUZA UI show 'ul'.
                // It will cause a --1000 error when calculating ac = count / eventCount *factor / volume.
                return result != null ? (double?)(result.GetValueOrDefault() / 1000) : null;
            }
        }


        /// <summary>
        /// Every editor and both mode buttons end in PostACSettingUpdate. When UpdateACSettingView
        /// sets these boxes, the Updating guard blocks the write-back.
        /// </summary>
        private void FactorTextBox_TextChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {

            PostACSettingUpdate();

        }

        private void VolumnFactorTextBox_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            PostACSettingUpdate();
        }

        /// <summary>
        /// The mode buttons set enablement themselves because PostACSettingUpdate only reads
        /// IsChecked and never touches enablement.
        /// </summary>
        private void UseCalFactorBtn_Click(object sender, RoutedEventArgs e)
        {
            this.SetFactorSettingEnable(true);
            this.SetVolSettingEnable(false);
            PostACSettingUpdate();
        }

        private void UseVolumnBtn_Click(object sender, RoutedEventArgs e)
        {
            this.SetFactorSettingEnable(false);
            this.SetVolSettingEnable(true);
            PostACSettingUpdate();
        }

        private void UseFcsFactorKeyword_Click(object sender, RoutedEventArgs e)
        {

            Button button = sender as Button;
            // The label is parsed with the current culture, the same culture UpdateACSettingView
            // used to format it.
            this.FactorTextBox.Value = double.Parse(button.Content.ToString());
        }

        private void UseFcsVolKeyword_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            this.VolumnFactorTextBox.Value = double.Parse(button.Content.ToString());


        }
        /// <summary>
        /// Callers always pair this with SetFactorSettingEnable of the opposite value, so exactly
        /// one input group is active.
        /// </summary>
        private void SetVolSettingEnable(bool isEnabled)
        {
            this.VolumnFactorTextBox.IsEnabled = isEnabled;
            this.ReadVolFromFcsBtn.IsEnabled = isEnabled;
        }

        private void SetFactorSettingEnable(bool isEnabled)
        {
            this._SelectGatesButton.IsEnabled = isEnabled;
            this.FactorTextBox.IsEnabled = isEnabled;
            this.ReadFactorFromFcsBtn.IsEnabled = isEnabled;
        }

    }

}
