/*
 * Code-behind of the options dialog. It creates one instance of each page view with the window and
 * exposes them so OptionsPresenter.ConstructPages can pair them with page presenters, and it
 * forwards button clicks to the linked OptionsPresenter. On load every tab's content gets the same
 * height, and Ctrl+Delete in the cytometer list removes the selected cytometer from the
 * presenter's title list and from the first cytometer page's information list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// Interaction logic for OptionsView.xaml
    /// </summary>
    public partial class OptionsView
    {
        /// <summary>
        /// Created once with the window and readonly, so the same view instances stay linked to
        /// their presenters for the dialog's lifetime.
        /// </summary>
        readonly DisplayOptionsPageView _DisplayPageView = new DisplayOptionsPageView();
        readonly StatisticsOptionsPageView _StatisticsPageView = new StatisticsOptionsPageView();
        readonly CompensationOptionsPageView _CompensationPageView = new CompensationOptionsPageView();
        readonly PrintingOptionsPageView _PrintingPageView = new PrintingOptionsPageView();
        readonly ColoringOptionsPageView _ColoringPageView = new ColoringOptionsPageView();
        readonly FileNameOptionsPageView _FileNamePageView = new FileNameOptionsPageView();
        readonly KeywordsOptionsPageView _KeywordsPageView = new KeywordsOptionsPageView();
        readonly FontsOptionsPageView _FontsPageView = new FontsOptionsPageView();
        readonly ParameterOptionsPageView _ParameterPageView = new ParameterOptionsPageView();
        readonly DataSetIdentifierOptionsPageView _DataSetIdentifierView = new DataSetIdentifierOptionsPageView();
        readonly ScaleModeOptionsPageView _ScaleModePageView = new ScaleModeOptionsPageView();
        readonly SheetOptionsPageView _SheetPageView = new SheetOptionsPageView();
        readonly QuaGateNameOptionsPageView _QuaGateNamePageView = new QuaGateNameOptionsPageView();
        readonly CytometryOptionsPageView _CytPageView = new CytometryOptionsPageView();
        readonly AxisSettingOptionsPageView _AxisSettingView = new AxisSettingOptionsPageView();
        readonly AutoGateOptionsPageView _AutoGateView = new AutoGateOptionsPageView();
        readonly StatisticsCytOptionsPageView _StatisticsCytView = new StatisticsCytOptionsPageView();
        readonly LISCytOptionsPageView _LisCytView = new LISCytOptionsPageView();

        public OptionsView()
        {
            InitializeComponent();
        }

        public DisplayOptionsPageView DisplayPageView { get { return _DisplayPageView; } }
        public StatisticsOptionsPageView StatisticsPageView { get { return _StatisticsPageView; } }
        public CompensationOptionsPageView CompensationPageView { get { return _CompensationPageView; } }
        public PrintingOptionsPageView PrintingPageView { get { return _PrintingPageView; } }
        public ColoringOptionsPageView ColoringPageView { get { return _ColoringPageView; } }
        public FileNameOptionsPageView FileNamePageView { get { return _FileNamePageView; } }
        public KeywordsOptionsPageView KeywordsPageView { get { return _KeywordsPageView; } }
        public FontsOptionsPageView FontsPageView { get { return _FontsPageView; } }
        public ParameterOptionsPageView ParameterPageView { get { return _ParameterPageView; } }
        public DataSetIdentifierOptionsPageView DataSetIdentifierPageView { get { return _DataSetIdentifierView; } }
        public ScaleModeOptionsPageView ScaleModePageView { get { return _ScaleModePageView; } }
        public SheetOptionsPageView SheetPageView { get { return _SheetPageView; } }
        public QuaGateNameOptionsPageView QuaGateNamePageView { get { return _QuaGateNamePageView; } }
        public CytometryOptionsPageView CytPageView { get { return _CytPageView; } }
        public AxisSettingOptionsPageView AxisSettingView { get { return _AxisSettingView; } }
        public AutoGateOptionsPageView AutoGateView { get { return _AutoGateView; } }

        public StatisticsCytOptionsPageView StatisticsCytView { get { return _StatisticsCytView; } }
        public LISCytOptionsPageView LisCytView { get { return _LisCytView; } }

        /// <summary>
        /// Null until an OptionsPresenter is linked; the click and key handlers below assume one
        /// is.
        /// </summary>
        public OptionsPresenter Presenter
        {
            get { return base.Presenter as OptionsPresenter; }
        }

        private void OkClicked(object sender, RoutedEventArgs e)
        {
            Presenter.Ok();
        }

        private void CancelClicked(object sender, RoutedEventArgs e)
        {
            Presenter.Cancel();
        }

        private void ApplyClicked(object sender, RoutedEventArgs e)
        {
            Presenter.Apply();
        }

        private void RestoreAllDefaultsClicked(object sender, RoutedEventArgs e)
        {
            Presenter.RestoreAllDefaults();
        }

        /// <summary>
        /// Every tab's content gets the same fixed height of 470 device-independent units.
        /// </summary>
        private void tcOptionsTabControl_Loaded(object sender, RoutedEventArgs e)
        {
            double height = 470;
            foreach (TabItem item in tcOptionsTabControl.Items)
            {
                ((FrameworkElement)item.Content).Height = height;
            }
        }

        /// <summary>
        /// Acts only on Delete with either Ctrl key held. An empty selection, the default cytometer
        /// (name compared ignoring case) and names missing from the title list are left alone.
        /// </summary>
        private void lbCytoList_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete &&
                (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl)))
            {
                string cyto = lbCytoList.SelectedItem as string;
                if (string.IsNullOrEmpty(cyto))
                {
                    return;
                }
                if (cyto.Equals(Constants.DefaultCytoName, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Don't allow delete the "default" cytometer
                    return;
                }
                bool bContained = Presenter.CytometerTitleStrings.Contains(cyto);
                if(!bContained)
                {
                    return;
                }
                // A copy is edited and assigned back because only the CytometerTitleStrings setter
                // raises a notification; changing the existing list in place raises nothing.
                // Remove drops only the first exact match.
                var cytoTitleStrings = new List<string>();
                cytoTitleStrings.AddRange(Presenter.CytometerTitleStrings);
                cytoTitleStrings.Remove(cyto);
                Presenter.CytometerTitleStrings = cytoTitleStrings;
                // Moves the selection to the first remaining entry, since the removed one is gone
                // from the list.
                lbCytoList.SelectedIndex = 0;
                // The information list is reached through the first cytometer page's view; if its
                // presenter is not a CytBaseOptionsPagePresenter, only the title is removed.
                var cytPagePresenter = Presenter.CytometerPages[0].View.Presenter as CytBaseOptionsPagePresenter;
                if (cytPagePresenter == null)
                {
                    return;
                }
                SELRODEX.Kaluza.Model.Utility.CytInformation cytInfoFound = null;
                // Entries are matched ignoring case, unlike the title removal above, and only the
                // first match is removed.
                foreach (var cytInfo in cytPagePresenter.CytInformationList)
                {
                    if (cytInfo.CytometerType.Equals(cyto, StringComparison.InvariantCultureIgnoreCase))
                    {
                        cytInfoFound = cytInfo;
                        break;
                    }
                }
                if(cytInfoFound != null)
                {
                    cytPagePresenter.CytInformationList.Remove(cytInfoFound);
                }
            }
        }

   }
}
