/*
 * Runs the options dialog. The constructor loads the stored cytometer entries, creating a default
 * one when there are none, fills the list-box titles and restores the last selected index.
 * ConstructPages pairs each page view with a new page presenter, files it into one of three groups
 * and leaves out pages that don't apply in the current acquisition or online state. Each page
 * notification marks the dialog modified and recomputes one error flag per group; Apply and Ok
 * push page values out, notify the model and save settings, while Ok and Cancel close the hosting
 * window.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model.Utility;
using SELRODEX.Kaluza.UI.Common.Options;
using SELRODEX.Kaluza.UI.Properties;
using System;
using System.Collections.Generic;

namespace SELRODEX.Kaluza.UI.Common
{
    public class OptionsPresenter : BaseOptionsPresenter, INotifyPropertyChanged
    {
        readonly ObservableCollection<BaseOptionsPagePresenter> _OptionPages = new ObservableCollection<BaseOptionsPagePresenter>();
        readonly ObservableCollection<BaseOptionsPagePresenter> _DefaultPages = new ObservableCollection<BaseOptionsPagePresenter>();
        readonly ObservableCollection<BaseOptionsPagePresenter> _CytometerPages = new ObservableCollection<BaseOptionsPagePresenter>();

        bool _IsModified;
        IModel _Model;

        /// <summary>
        /// Reads and creates the stored cytometer entries; used by the constructor and
        /// CreateDefaultCytInfo.
        /// </summary>
        readonly CytInfoList _cytInfoListManager;

        bool _OptionHasErrors;
        bool _DefaultHasErrors;
        bool _CYTHasErrors;

        double _parameterRange = Constants.DefaultMeasurementRange;
        string _SelectedCyt = string.Empty;
        List<string> _CytomerterTitleStrings = new List<string>();

        public OptionsPresenter(IModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model"); 
            }

            _Model = model;
            _cytInfoListManager = new CytInfoList();
            var infoLists = _cytInfoListManager.RetrieveAllCytoInfos();
            var displayText = new List<string>();

            // With no stored entries a default one is created and the list is read again, so that
            // displayText has an entry for index 0.
            if (infoLists.Count == 0)
            {
                CreateDefaultCytInfo();
                infoLists = _cytInfoListManager.RetrieveAllCytoInfos();
            }

            foreach (var cytoInfo in infoLists)
            {
                displayText.Add(cytoInfo.CytometerType);
            }
            CytometerTitleStrings = displayText;
            // A stored index outside the current list, e.g. 4 when only 3 cytometers are stored,
            // falls back to 0.
            SelectedCytIndex = Settings.Default.User_Options_LastSelectedCytIndex;
            if (SelectedCytIndex < 0 || SelectedCytIndex >= infoLists.Count)
            {
                SelectedCytIndex = 0;
            }
            // The list box's selected item is bound too, so it has to name the same cytometer.
            _SelectedCyt = displayText[SelectedCytIndex];
        }

        /// <summary>
        /// Builds the fallback cytometer from the Default_Options settings and stores it. Priority
        /// slots 0 to 2 come from settings; slot 3 gets the first SignalMeasurement value, in enum
        /// order, that is neither Unknown nor already in slots 0 to 2, and keeps its constructed
        /// value if none is left.
        /// </summary>
        private void CreateDefaultCytInfo()
        {
            var defaltCytInfo = new CytInformation(Constants.DefaultCytoName);
            defaltCytInfo.Priority[0] = Settings.Default.Default_Options_FirstSignalMeasurement;
            defaltCytInfo.Priority[1] = Settings.Default.Default_Options_SecondSignalMeasurement;
            defaltCytInfo.Priority[2] = Settings.Default.Default_Options_ThirdSignalMeasurement;
            foreach (SignalMeasurement signal in Enum.GetValues(typeof(SignalMeasurement)))
            {
                if (signal != SignalMeasurement.Unknown && signal != defaltCytInfo.Priority[0]
                    && signal != defaltCytInfo.Priority[1] && signal != defaltCytInfo.Priority[2])
                {
                    defaltCytInfo.Priority[3] = signal;
                    break;
                }
            }

            defaltCytInfo.DataSetIdentifier = Settings.Default.Default_Options_DataSetFormula;
            defaltCytInfo.CytScaleMode = ScaleModeOptionsPagePresenter.ConvertToScaleModeFromText(Settings.Default.Default_Options_ScaleMode);
            defaltCytInfo.QuadrantGateName.IsDefault = Settings.Default.Default_Options_Quadrant_IsDefault;
            defaltCytInfo.QuadrantGateName.BaseName = Settings.Default.Default_Options_Quadrant_BaseName;
            defaltCytInfo.QuadrantGateName.IncrementWay = defaltCytInfo.QuadrantGateName.ConvertToIncrementModeFromText(Settings.Default.Default_Options_Quadrant_IncrementWay);
            defaltCytInfo.QuadrantGateName.LeftDownName = Settings.Default.Default_Options_Quadrant_LeftDown;
            defaltCytInfo.QuadrantGateName.RightDownName = Settings.Default.Default_Options_Quadrant_RightDown;
            defaltCytInfo.QuadrantGateName.LeftUpName = Settings.Default.Default_Options_Quadrant_LeftUp;
            defaltCytInfo.QuadrantGateName.RightUpName = Settings.Default.Default_Options_Quadrant_RightUp;

            defaltCytInfo.CytoAbsCntCalibrationFactor = Settings.Default.Default_Options_AbsCntFactorKeyword;

            defaltCytInfo.SampleID = Settings.Default.Default_Options_LISSampleID;
  
            _cytInfoListManager.CreateCytInfo(defaltCytInfo);
        }
        #region presenters

        public IModel Model
        {
            get { return _Model; }
        }

        public ObservableCollection<BaseOptionsPagePresenter> OptionPages
        {
            get { return _OptionPages; }
        }

        public ObservableCollection<BaseOptionsPagePresenter> DefaultPages
        {
            get { return _DefaultPages; }
        }
        public ObservableCollection<BaseOptionsPagePresenter> CytometerPages
        {
            get { return _CytometerPages; }
        }
        #endregion

        public OptionsView View
        {
            get { return base.View as OptionsView; }
        }

        public bool IsModified
        {
            get { return _IsModified; }
            set
            {
                if (_IsModified != value)
                {
                    _IsModified = value;
                    OnChanged();
                }
            }
        }

        public string SelectedCyt
        {
            get { return _SelectedCyt; }
            // There is no equality check, so assigning the current value again still pushes it to
            // every cytometer page and raises a notification; ConstructPages relies on this.
            set
            {
                _SelectedCyt = value;
                foreach (BaseOptionsPagePresenter page in _CytometerPages)
                {
                    var tmp = page as CytBaseOptionsPagePresenter;
                    if (null != tmp)
                    {
                        tmp.CurrentCytValue = _SelectedCyt;
                    }
                }

                OnChanged();
            }
        }

        /// <summary>
        /// Plain property with no notification; read in the constructor and saved by ApplyChanges.
        /// </summary>
        public int SelectedCytIndex { get; set; }

        public List<string> CytometerTitleStrings
        {
            get { return _CytomerterTitleStrings; }
            // The whole list is replaced rather than edited, so a caller that drops an entry
            // passes a new list and the notification lets bound controls reload it.
            set
            {
                _CytomerterTitleStrings = value;
                OnChanged();
            }
        }

        public bool OptionHasErrors
        {
            get { return _OptionHasErrors; }
            set
            {
                if (_OptionHasErrors != value)
                {
                    _OptionHasErrors = value;
                    OnChanged();
                }
            }
        }

        public bool DefaultHasErrors
        {
            get { return _DefaultHasErrors; }
            set
            {
                if (_DefaultHasErrors != value)
                {
                    _DefaultHasErrors = value;
                    OnChanged();
                }
            }
        }

        public bool CYTHasErrors
        {
            get { return _CYTHasErrors; }
            set
            {
                if (_CYTHasErrors != value)
                {
                    _CYTHasErrors = value;
                    OnChanged();
                }
            }
        }

        /// <summary>
        /// Raises no notification of its own; it still refreshes because OnChanged sends an empty
        /// property name, which WPF treats as every property changed.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                return OptionHasErrors || DefaultHasErrors || CYTHasErrors;
            }
        }

        private Window Window
        {
            get
            {
                return VisualTreeUtilities.FindVisualParent<Window>(View);
            }
        }

        /// <summary>
        /// Reads View, so the view must be linked first. Order inside CytometerPages matters: its
        /// first page is the only one ApplyChanges applies and the one OptionsView reads the
        /// cytometer list from. Most pages are added only outside acquisition, file name and
        /// keywords only while acquiring online, and the rest always.
        /// </summary>
        public void ConstructPages()
        {
            var isAcquisition = ApplicationState.CurrentState.IsAcquisition;
            var isAcquisitionOnline = ApplicationState.CurrentState.IsAcquisition && ApplicationState.CurrentState.IsOnline;
            AddPage(View.DisplayPageView, new DisplayOptionsPagePresenter(), OptionPages, !isAcquisition);
            AddPage(View.StatisticsPageView, new StatisticsOptionsPagePresenter(), OptionPages, true);
            AddPage(View.CompensationPageView, new CompensationOptionsPagePresenter(), OptionPages, true);
            AddPage(View.PrintingPageView, new PrintingOptionsPagePresenter(), OptionPages, !isAcquisition);
            AddPage(View.SheetPageView, new SheetOptionsPagePresenter(), OptionPages, !isAcquisition);
            AddPage(View.ColoringPageView, new ColoringOptionsPagePresenter(), DefaultPages, true);
            AddPage(View.FileNamePageView, new FileNameOptionsPagePresenter(), DefaultPages, isAcquisitionOnline);
            AddPage(View.KeywordsPageView, new KeywordsOptionsPagePresenter(), DefaultPages, isAcquisitionOnline);
            AddPage(View.FontsPageView, new FontsOptionsPagePresenter(), DefaultPages, !isAcquisition);
            AddPage(View.AutoGateView, new AutoGateOptionsPagePresenter(), DefaultPages, !isAcquisition);

            var cByCytometerPagePresenter = new CytometryOptionsPagePresenter();
            AddPage(View.CytPageView, cByCytometerPagePresenter, CytometerPages, !isAcquisition);
            AddPage(View.ParameterPageView, new ParameterOptionsPagePresenter(), CytometerPages, !isAcquisition);
            AddPage(View.DataSetIdentifierPageView, new DataSetIdentifierPagePresenter(), CytometerPages, !isAcquisition);
            var scaleModePresenter = new ScaleModeOptionsPagePresenter();
            // The scale-mode page gets a reference to the cytometry page presenter created above.
            scaleModePresenter.CytoPresenterInstance = cByCytometerPagePresenter;
            AddPage(View.ScaleModePageView, scaleModePresenter, CytometerPages, true);
            AddPage(View.QuaGateNamePageView, new QuaGateNameOptionsPagePresenter(), CytometerPages, true);
            AddPage(View.StatisticsCytView, new StatisticsCytOptionsPagePresenter(), CytometerPages, true);

            AddPage(View.LisCytView, new LISCytOptionsPagePresenter(), CytometerPages, !isAcquisition);

            // The list box handed over its selection at the link, before any page existed, so the
            // pages get the selected cytometer now.
            SelectedCyt = _SelectedCyt;
        }

        /// <summary>
        /// A skipped page is never linked, subscribed or collected, so Apply, RestoreAllDefaults
        /// and the error checks never see it.
        /// </summary>
        private void AddPage(BaseOptionsView view, BaseOptionsPagePresenter presenter, ObservableCollection<BaseOptionsPagePresenter> collection, bool actuallyAdd)
        {
            if (!actuallyAdd)
                return;
            view.Link(presenter);
            presenter.Link(view);
            presenter.PropertyChanged += PagePropertyChanged;
            collection.Add(presenter);
        }


        /// <summary>
        /// Any notification from any page sets IsModified, whatever it reports. Each group is
        /// scanned only until its first page with errors, and the flag setters notify only when the
        /// result changes.
        /// </summary>
        private void PagePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsModified = true;
            bool hasErrors = false;
            foreach (BaseOptionsPagePresenter page in OptionPages)
            {
                if (page.HasErrors)
                {
                    hasErrors = true;
                    break;
                }
            }
            OptionHasErrors = hasErrors;

            hasErrors = false;
            foreach (BaseOptionsPagePresenter page in DefaultPages)
            {
                if (page.HasErrors)
                {
                    hasErrors = true;
                    break;
                }
            }
            DefaultHasErrors = hasErrors;

            hasErrors = false;
            foreach (BaseOptionsPagePresenter page in CytometerPages)
            {
                if (page.HasErrors)
                {
                    hasErrors = true;
                    break;
                }
            }
            CYTHasErrors = hasErrors;
        }

        /// <summary>
        /// Applies without closing, so the dialog stays open with IsModified cleared.
        /// </summary>
        public void Apply()
        {
            ApplyChanges();
        }

        /// <summary>
        /// Window is found by walking up the visual tree from View.
        /// </summary>
        public void Ok()
        {
            ApplyChanges();
            Window.Close();
        }

        /// <summary>
        /// Closes without calling ApplyChanges, so pending page values are neither applied nor
        /// saved here.
        /// </summary>
        public void Cancel()
        {
            Window.Close();
        }

        /// <summary>
        /// Only resets page values; nothing is applied or saved until Apply or Ok.
        /// </summary>
        public void RestoreAllDefaults()
        {
            foreach (BaseOptionsPagePresenter page in OptionPages)
            {
                page.RestoreDefaults();
            }
            foreach (BaseOptionsPagePresenter page in DefaultPages)
            {
                page.RestoreDefaults();
            }
            foreach (BaseOptionsPagePresenter page in CytometerPages)
            {
                page.RestoreDefaults();
            }
        }

        /// <summary>
        /// Option and default pages each apply themselves, but only the first cytometer page's
        /// Apply is called, so CytometerPages must not be empty. The selected index is stored
        /// before Settings.Default.Save so the same save writes it, and the model is told to
        /// PerformChange only after every page has applied.
        /// </summary>
        private void ApplyChanges()
        {
            foreach (BaseOptionsPagePresenter page in OptionPages)
            {
                page.Apply();
            }
            foreach (BaseOptionsPagePresenter page in DefaultPages)
            {
                page.Apply();
            }

            CytometerPages[0].Apply();
            IsModified = false;
            Settings.Default.User_Options_LastSelectedCytIndex = SelectedCytIndex;

            this.Model.PerformChange();
            Settings.Default.Save();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// An empty property name tells WPF bindings that every property of the presenter may have
        /// changed.
        /// </summary>
        public void OnChanged()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(String.Empty));
            }
        }
    }
}
