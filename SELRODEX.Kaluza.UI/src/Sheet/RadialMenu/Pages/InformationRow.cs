/*
 * List-box item holding one information row's name and value text plus a validity flag for each,
 * kept as dependency properties so bindings pick up the in-place changes InformationDataPage makes
 * when it refreshes existing rows.
 */
using System.Windows;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    public class InformationRow : DependencyObject
    {
        /// <summary>
        /// Registered with no default value, so Name reads null until set; the constructor always
        /// sets it.
        /// </summary>
        public static readonly DependencyProperty NameProperty =
            DependencyProperty.Register
            (
                "Name",
                typeof(string),
                typeof(InformationRow),
                new FrameworkPropertyMetadata((PropertyChangedCallback)null)
            );

        /// <summary>
        /// Defaults to true, so a new row shows as valid until the page runs its syntax check.
        /// </summary>
        public static readonly DependencyProperty IsNameValidProperty =
            DependencyProperty.Register
            (
                "IsNameValid",
                typeof(bool),
                typeof(InformationRow),
                new FrameworkPropertyMetadata(true)
            );

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register
            (
                "Value",
                typeof(string),
                typeof(InformationRow),
                new FrameworkPropertyMetadata((PropertyChangedCallback)null)
            );

        /// <summary>
        /// Also defaults to true, and the page sets it from the same syntax check as IsNameValid.
        /// </summary>
        public static readonly DependencyProperty IsValueValidProperty =
            DependencyProperty.Register
            (
                "IsValueValid",
                typeof(bool),
                typeof(InformationRow),
                new FrameworkPropertyMetadata(true)
            );

        public InformationRow(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        public bool IsNameValid
        {
            get { return (bool)GetValue(IsNameValidProperty); }
            set { SetValue(IsNameValidProperty, value); }
        }

        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public bool IsValueValid
        {
            get { return (bool)GetValue(IsValueValidProperty); }
            set { SetValue(IsValueValidProperty, value); }
        }
    }
}
