using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.ViewModels;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.Pages
{
    /// <summary>
    /// Interaction logic for PageOnLineActivatonInputProductKey.xaml
    /// </summary>
    internal partial class PageOnLineActivatonInputProductKey : PageBase
    {
        public PageOnLineActivatonInputProductKey()
        {
            InitializeComponent();
            PageId = WizardPageId.PageInputProductKey;
        }

        /// <summary>
        /// Focus is deferred to Render priority because the textbox may not be loaded or visible
        /// yet when Enter runs.
        /// </summary>
        public override void Enter()
        {
            base.Enter();

            //NOTE: set focus to product key textbox after view load
            Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => { _TextBoxProductKey.Focus(); }));
        }

        protected override PageViewModelBase CreatePageViewModel()
        {
            // The view model gets a callback so it can ask the view whether the typed key passes
            // the binding's validation rule.
            return new PageOnlineActivatonInputProductKeyViewModel(IsValidInputProductKey);
        }

        /// <summary>
        /// Forcing UpdateSource runs the validation rule now, even if the binding has not pushed
        /// the text yet; the result is then read from the textbox error state.
        /// </summary>
        private bool IsValidInputProductKey()
        {
            //NOTE: manually trigger "TwoWay" TextBox Text binding update, so that or else its' Validation Rule will not be triggered.
            var bindingExpression = _TextBoxProductKey.GetBindingExpression(TextBox.TextProperty);
            if (null != bindingExpression)
            {
                bindingExpression.UpdateSource();
            }

            return !Validation.GetHasError(_TextBoxProductKey);
        }

        private void TextBoxProductKey_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Spaces are swallowed so they never reach the key text.
            if (Key.Space == e.Key)
            {
                e.Handled = true;
                return;
            }

            //NOTE: clear the textbox error state for newly typed string.
            var bindingExpression = _TextBoxProductKey.GetBindingExpression(TextBox.TextProperty);
            // Any shown error is cleared on the next key press so a stale message does not stay
            // while the user edits.
            if (Validation.GetHasError(_TextBoxProductKey))
            {
                if (null != bindingExpression)
                {
                    Validation.ClearInvalid(bindingExpression);
                }
            }
        }
    }
}
