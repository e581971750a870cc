/*
 * Bundles two callbacks: one changes a wizard button's command, the other its visibility. Both are
 * settable, so the actions can be replaced after construction.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace SELRODEX.Kaluza.UI.AnalysisLicense
{
    class WizardButtonBindingPropertiesChanger
    {
        public WizardButtonBindingPropertiesChanger(Action<ICommand> changeCommandAction,
            Action<Visibility> changeVisibilityAction)
        {
            ChangeCommandAction = changeCommandAction;
            ChangeVisibilityAction = changeVisibilityAction;
        }

        public Action<ICommand> ChangeCommandAction { get; set; }
        public Action<Visibility> ChangeVisibilityAction { get; set; }
    }
}
