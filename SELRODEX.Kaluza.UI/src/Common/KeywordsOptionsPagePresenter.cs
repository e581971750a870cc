/*
 * Edits the institution keyword for the options dialog. The value is read from the user setting at
 * construction, written back by Apply and reset from the default setting by RestoreDefaults.
 */
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Common
{
    public class KeywordsOptionsPagePresenter : BaseOptionsPagePresenter
    {
        public KeywordsOptionsPagePresenter() : base()
        {
            this.Institution = Settings.Default.User_Options_Keywords_Institution;
        }

        public override string CategoryName
        {
            get
            {
                return Properties.Resources.Common_Options_Keywords;
            }
        }

        private string _Institution;

        public string Institution
        {
            get { return this._Institution; }
            // There is no equality check, so every assignment, including the one in the
            // constructor, raises OnChanged.
            set
            {
                this._Institution = value;
                this.OnChanged();
            }
        }

        public override void Apply()
        {
            Settings.Default.User_Options_Keywords_Institution = this.Institution;
        }

        public override void RestoreDefaults()
        {
            this.Institution = Settings.Default.Default_Options_Keywords_Institution;
        }
    }
}
