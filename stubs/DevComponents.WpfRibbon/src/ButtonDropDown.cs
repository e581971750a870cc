// Stand-in for the DevComponents WPF ribbon library's ButtonDropDown and ApplicationMenu: a WPF
// MenuItem, which gives the header, image, command, click, check state and drop-down items.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace DevComponents.WpfRibbon
{
    public class ButtonDropDown : MenuItem
    {
        /// <summary>
        /// The button's image, shown where a menu item shows its icon.
        /// </summary>
        public object Image
        {
            get { return Icon; }
            set { Icon = value; }
        }

        public bool UseSmallImage { get; set; }

        public eDropDownType PopupType { get; set; }

        public eExpandVisibility ExpandVisibility { get; set; }

        public eExpandPosition ExpandPosition { get; set; }

        public bool ContentExpands { get; set; }

        /// <summary>
        /// The button's role in its container; a Drop button is an entry of another button's
        /// drop-down.
        /// </summary>
        public new eButtonRole Role { get; set; }

        /// <summary>
        /// Whether the drop-down is open.
        /// </summary>
        public bool IsPopupOpen
        {
            get { return IsSubmenuOpen; }
            set { IsSubmenuOpen = value; }
        }

        /// <summary>
        /// The popup that shows the drop-down, once the template is applied.
        /// </summary>
        public Popup Popup
        {
            get { return GetTemplateChild("PART_Popup") as Popup; }
        }

        /// <summary>
        /// The width, at the right end of a split button, that opens its drop-down.
        /// </summary>
        private const double DropDownArrowWidth = 16;

        /// <summary>
        /// A button with both a command and a drop-down is a split button: a click runs its
        /// command, and a click on its right end opens the drop-down, as the arrow of a split
        /// button does. A menu item with items would only open them.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (HasItems && Command != null && e.GetPosition(this).X < ActualWidth - DropDownArrowWidth)
            {
                OnClick();
                e.Handled = true;
                return;
            }
            base.OnMouseLeftButtonDown(e);
        }
    }

    /// <summary>
    /// The application button's menu.
    /// </summary>
    public class ApplicationMenu : ButtonDropDown
    {
    }

    public enum eDropDownType
    {
        Menu,
        RibbonGallery
    }

    public enum eExpandVisibility
    {
        Visible
    }

    public enum eExpandPosition
    {
        Bottom
    }

    public enum eButtonRole
    {
        Drop
    }
}
