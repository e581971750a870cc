/*
 * Holds the print-with-white-backgrounds option for the options dialog. It is loaded from user
 * settings on construction, reset from the Default_ setting by RestoreDefaults, and written back
 * to the user setting only when Apply runs.
 */
namespace SELRODEX.Kaluza.UI.Common
{
    public class PrintingOptionsPagePresenter : BaseOptionsPagePresenter
    {
        public PrintingOptionsPagePresenter()
            : base()
        {
            this._PrintWithWhiteBackgrounds = Properties.Settings.Default.User_Options_PrintWhiteBackground;
        }

        public override string CategoryName
        {
            get { return Properties.Resources.Common_Options_Printing; }
        }

        public override void Apply()
        {
            Properties.Settings.Default.User_Options_PrintWhiteBackground = this.PrintWithWhiteBackgrounds;
        }

        public override void RestoreDefaults()
        {
            this.PrintWithWhiteBackgrounds = Properties.Settings.Default.Default_Options_PrintWhiteBackground;
        }

        private bool _PrintWithWhiteBackgrounds;
        public bool PrintWithWhiteBackgrounds
        {
            get { return this._PrintWithWhiteBackgrounds; }
            set
            {
                // OnChanged is raised only when the value actually differs, so restoring an equal
                // default raises nothing.
                if (this._PrintWithWhiteBackgrounds != value)
                {
                    this._PrintWithWhiteBackgrounds = value;
                    this.OnChanged();
                }
            }
        }
    }
}
