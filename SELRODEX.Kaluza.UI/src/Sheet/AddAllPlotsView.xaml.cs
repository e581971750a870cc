/*
 * Code-behind that binds the view to its presenter once linked and forwards the defaults button
 * and emptied detector boxes to the presenter's restore methods. It closes the surrounding
 * container when asked and saves user settings whenever it becomes hidden.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// Interaction logic for AddAllPlotsView.xaml
    /// </summary>
    public partial class AddAllPlotsView : BaseView
    {
        public AddAllPlotsView()
            : base()
        {
            InitializeComponent();
        }

        public AddAllPlotsPresenter Presenter
        {
            get
            {
                // Throws InvalidCastException if the linked presenter is not an
                // AddAllPlotsPresenter.
                return (AddAllPlotsPresenter)base.Presenter;
            }
        }

        protected override void OnLinked(EventArgs e)
        {
            base.OnLinked(e);
            // The DataContext is assigned only after linking, so bindings resolve against the
            // presenter once it is attached.
            DataContext = this.Presenter;
        }

        internal void Close()
        {
            // The result is used without a null check, so this requires the view to sit inside a
            // ResizableContainer.
            ResizableContainer window = VisualTreeUtilities.FindVisualParent<ResizableContainer>(this);
            window.Close();
        }

        // Events

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Presenter.RestoreAllDefaults();
        }

        private void XDetectorBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // A detector box left empty on focus loss is reset to the default detector rather than
            // left blank.
            if (string.IsNullOrEmpty(XDetectorBox.Text))
            {
                Presenter.RestoreXDetector();
            }
        }

        private void YDetectorBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(YDetectorBox.Text))
            {
                Presenter.RestoreYDetector();
            }
        }

        private void BaseView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var newVal = (bool)e.NewValue;
            if (!newVal)
            {
                // Hiding the view is the point where the option values written into the settings
                // by the presenter are saved, including those set by RestoreAllDefaults.
                Properties.Settings.Default.Save();
            }
        }
    }
}
