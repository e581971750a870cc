// Stand-in for the DevComponents WPF ribbon library's ButtonDropDown and ApplicationMenu: a WPF
// MenuItem, which gives the header, image, command, click, check state and drop-down items.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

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
