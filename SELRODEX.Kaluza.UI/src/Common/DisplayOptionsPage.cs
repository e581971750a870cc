/*
 * Holds the large-font and language choices for the display options page. The language is kept as
 * an index into LanguagePackUtilities.LanguageOptions, found by matching culture LCIDs, with -1
 * meaning the setting matches no offered culture. Apply writes both choices back to the user
 * settings, skipping the language while the index is -1, and then refreshes the font theme.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Common
{
    public class DisplayOptionsPagePresenter : BaseOptionsPagePresenter
    {
        public DisplayOptionsPagePresenter() : base()
        {
            // Fields are set directly so that a stored language missing from the options can leave
            // the index at -1, which the public setter would refuse.
            this._UseLargeFonts = Settings.Default.User_Options_Display_UseLargeFonts;
            this._LanguageIndex = FindLanguageIndex(Settings.Default.User_Options_Display_Language);
            this.OnChanged();
        }

        public override string CategoryName
        {
            get
            {
                return Properties.Resources.Common_Options_Display;
            }
        }

        private bool _UseLargeFonts = false;

        public bool UseLargeFonts
        {
            get
            {
                return this._UseLargeFonts;
            }

            set
            {
                if (this._UseLargeFonts != value)
                {
                    this._UseLargeFonts = value;
                    this.OnChanged();
                }
            }
        }

        private int _LanguageIndex = 0;

        public int LanguageIndex
        {
            get
            {
                return this._LanguageIndex;
            }

            set
            {
                // -1 is ignored here, so RestoreDefaults keeps the previous selection when the
                // default language is not among the options.
                if (value == -1)
                {
                    return;
                }
                if (this._LanguageIndex != value)
                {
                    this._LanguageIndex = value;
                    this.OnChanged();
                }
            }
        }

        public bool ShowLanguageRestartInfo
        {
            get
            {
                // True when a real culture is selected whose LCID differs from the running UI
                // culture; for example, with the UI in en-US and the index pointing at de-DE, this
                // returns true.
                return (this.LanguageIndex != -1) && (Thread.CurrentThread.CurrentUICulture.LCID != DisplayOptionsPagePresenter.LanguageOptions[this.LanguageIndex].LCID);
            }
        }

        public static IList<CultureInfo> LanguageOptions
        {
            get
            {
                return LanguagePackUtilities.LanguageOptions;
            }
        }

        public static bool ShowLanguageOptions
        {
            get
            {
                return LanguagePackUtilities.LanguageOptions.Count > 1;
            }
        }

        public override void Apply()
        {
            Settings.Default.User_Options_Display_UseLargeFonts = this.UseLargeFonts;
            if (this.LanguageIndex != -1)
            {
                Settings.Default.User_Options_Display_Language = DisplayOptionsPagePresenter.LanguageOptions[this.LanguageIndex];
            }

            Themes.UpdateFontTheme();
        }

        public override void RestoreDefaults()
        {
            this.UseLargeFonts = Settings.Default.Default_Options_Display_UseLargeFonts;
            this.LanguageIndex = DisplayOptionsPagePresenter.FindLanguageIndex(Settings.Default.Default_Options_Display_Language);
        }

        private static int FindLanguageIndex(CultureInfo ci)
        {
            // A linear scan comparing LCIDs, so two cultures with the same LCID resolve to the
            // first one listed.
            for (int i = 0; i < DisplayOptionsPagePresenter.LanguageOptions.Count; i++)
            {
                if (DisplayOptionsPagePresenter.LanguageOptions[i].LCID == ci.LCID)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
