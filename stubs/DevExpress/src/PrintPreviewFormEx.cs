// Stand-in for the DevExpress print preview window, its bar manager and skins, which no registry
// serves: only the settings that the audit report sets. No window is shown here.
namespace DevExpress.LookAndFeel
{
    public class UserLookAndFeel
    {
        /// <summary>
        /// This property starts false here, while in DevExpress a new look-and-feel starts out
        /// following the default one until UseDefaultLookAndFeel is set to false.
        /// </summary>
        public bool UseDefaultLookAndFeel { get; set; }

        public string SkinName { get; set; }
    }
}

namespace DevExpress.XtraBars
{
    public class BarOptions
    {
        public bool UseWholeRow { get; set; }

        public bool DisableCustomization { get; set; }

        public bool DrawDragBorder { get; set; }

        public bool AllowQuickCustomization { get; set; }
    }

    public class Bar
    {
        public Bar()
        {
            Visible = true;
            OptionsBar = new BarOptions();
        }

        public bool Visible { get; set; }

        public BarOptions OptionsBar { get; private set; }
    }
}

namespace DevExpress.XtraPrinting.Preview
{
    using System.Windows.Forms;
    using DevExpress.LookAndFeel;
    using DevExpress.XtraBars;

    public class PrintBarManager
    {
        public PrintBarManager()
        {
            MainMenu = new Bar();
            PreviewBar = new Bar();
        }

        public bool AllowCustomization { get; set; }

        public bool AllowMoveBarOnToolbar { get; set; }

        public bool AllowShowToolbarsPopup { get; set; }

        public bool AllowQuickCustomization { get; set; }

        public bool DockingEnabled { get; set; }

        public Bar MainMenu { get; private set; }

        public Bar PreviewBar { get; private set; }
    }

    public class PrintPreviewFormEx
    {
        public PrintPreviewFormEx()
        {
            LookAndFeel = new UserLookAndFeel();
            PrintBarManager = new PrintBarManager();
        }

        public bool SaveState { get; set; }

        public FormStartPosition StartPosition { get; set; }

        public FormWindowState WindowState { get; set; }

        public UserLookAndFeel LookAndFeel { get; private set; }

        public PrintBarManager PrintBarManager { get; private set; }
    }
}
