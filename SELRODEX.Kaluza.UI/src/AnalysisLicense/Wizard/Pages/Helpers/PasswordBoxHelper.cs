using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Wizard.Pages.Helpers
{
    /// <summary>
    /// The PasswordBox.Password property cannot be bound, so BoundPassword mirrors it. The mirror
    /// works only while BindPassword is true.
    /// </summary>
    static class PasswordBoxHelper
    {
        // an attached behavior which accounts the limit of PasswordBox
        // could not be bound directly to its password property
        public static readonly DependencyProperty BoundPassword = DependencyProperty.RegisterAttached("BoundPassword",
            typeof(string), typeof(PasswordBoxHelper),
            new PropertyMetadata(string.Empty, OnBoundPasswordChanged));

        // indicates if bind to property Password, so that other bindings could be avoided
        public static readonly DependencyProperty BindPassword = DependencyProperty.RegisterAttached("BindPassword",
            typeof(bool), typeof(PasswordBoxHelper), new PropertyMetadata(false, OnBindPasswordChanged));

        // Flag used to indiciated that value of Password property and value of BoundPassword property is being synchonized
        private static readonly DependencyProperty UpdatingPassword = DependencyProperty.RegisterAttached("UpdatingPassword",
            typeof(bool), typeof(PasswordBoxHelper), new PropertyMetadata(false));

        /// <summary>
        /// if Attached Property BoundPassword is set, update it
        /// </summary>
        /// <param name="dependencyObject"></param>
        /// <param name="args"></param>
        private static void OnBoundPasswordChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var passwordBox = dependencyObject as PasswordBox;
            if (passwordBox == null || !GetBindPassword(dependencyObject))
            {
                return;
            }
            // Preventing cyclic calls, won't really do anything
            passwordBox.PasswordChanged -= HandlePasswordChanged;
            var newPassword = (string)args.NewValue;
            // When this change came from the user typing, the box already holds the value, and
            // writing it again would move the caret.
            if (!GetUpdatingPassword(passwordBox))
            {
                // care the flag 'UpdatingPassword'
                passwordBox.Password = newPassword;
            }

            passwordBox.PasswordChanged += HandlePasswordChanged;
        }

        private static void OnBindPasswordChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var passwordBox = dependencyObject as PasswordBox;

            if (passwordBox == null)
            {
                return;
            }

            var oldValue = (bool)args.OldValue;
            var newValue = (bool)args.NewValue;
            // The handler is detached before it is attached, so toggling the flag never leaves two
            // handlers on the box.
            if (oldValue)
            {
                passwordBox.PasswordChanged -= HandlePasswordChanged;
            }

            if (newValue)
            {
                passwordBox.PasswordChanged += HandlePasswordChanged;
            }
        }

        /// <summary>
        /// pushes the password of the control to the attached property
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void HandlePasswordChanged(object sender, RoutedEventArgs e)
        {
            var passwordBox = sender as PasswordBox;

            // Set a flag to indicate that we're updating the data being passed through the attached property
            SetUpdatingPassword(passwordBox, true);

            // fill data to model (PasswordBoxHelper)
            SetBoundPassword(passwordBox, passwordBox.Password);

            // Clear the 'set' flag (new value has been retrieved)
            SetUpdatingPassword(passwordBox, false);
        }

        // set if bind password
        public static void SetBindPassword(DependencyObject dependencyObject, bool value)
        {
            dependencyObject.SetValue(BindPassword, value);
        }

        // read if bind to model
        public static bool GetBindPassword(DependencyObject dependencyObject)
        {
            return (bool)dependencyObject.GetValue(BindPassword);
        }

        // read password from property
        public static string GetBoundPassword(DependencyObject dependencyObject)
        {
            return (string)dependencyObject.GetValue(BoundPassword);
        }

        public static void SetBoundPassword(DependencyObject dependencyObject, string value)
        {
            dependencyObject.SetValue(BoundPassword, value);
        }

        private static bool GetUpdatingPassword(DependencyObject dependencyObject)
        {
            return (bool)dependencyObject.GetValue(UpdatingPassword);
        }

        private static void SetUpdatingPassword(DependencyObject dependencyObject, bool value)
        {
            dependencyObject.SetValue(UpdatingPassword, value);
        }
    }
}
