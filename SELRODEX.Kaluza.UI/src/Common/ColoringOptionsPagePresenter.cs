/*
 * Holds the editable state of the coloring options page: whether sheets use black backgrounds and
 * which default gate color to use. The constructor loads the saved user settings. The setters
 * raise OnChanged only when the value really changes. Apply writes the values back and also sets
 * SheetItem.DefaultIsHighContrast. RestoreDefaults reloads from the default settings through the
 * setters. Each background has its own stored gate color, so only the color for the current
 * background is read or written.
 */
using SELRODEX.Kaluza.Model;
using System.Windows;

namespace SELRODEX.Kaluza.UI.Common
{
    public class ColoringOptionsPagePresenter : BaseOptionsPagePresenter
    {
        private bool _UseBlackBackgrounds;
        /// <summary>
        /// Every ColorPattern this class creates has Pattern.None; only Color varies.
        /// </summary>
        private ColorPattern _DefaultGateColor;

        public bool UseBlackBackgrounds
        {
            get
            {
                return _UseBlackBackgrounds;
            }
            set
            {
                if (_UseBlackBackgrounds != value)
                {
                    _UseBlackBackgrounds = value;
                    OnChanged();
                }
            }
        }

        public ColorPattern DefaultGateColor
        {
            get
            {
                return _DefaultGateColor;
            }
            set
            {
                // The check uses the != operator, so assigning an equal pattern does not raise
                // OnChanged.
                if (_DefaultGateColor != value)
                {
                    _DefaultGateColor = value;
                    OnChanged();
                }
            }
        }

        public ColoringOptionsPagePresenter()
        {
            _UseBlackBackgrounds = SELRODEX.Kaluza.UI.Properties.Settings.Default.User_Options_UseBlackBackgrounds;
            _DefaultGateColor = new ColorPattern() { Pattern = Pattern.None };

            if (_UseBlackBackgrounds)
            {
                _DefaultGateColor.Color = SELRODEX.Kaluza.UI.Properties.Settings.Default.User_Options_DefaultGateColorInBlackBackground;
            }
            else
            {
                _DefaultGateColor.Color = SELRODEX.Kaluza.UI.Properties.Settings.Default.User_Options_DefaultGateColorInWhiteBackground;
            }
        }

        public override string CategoryName
        {
            get
            {
                return SELRODEX.Kaluza.UI.Properties.Resources.Common_Options_Coloring;
            }
        }

        public override void Apply()
        {
            SELRODEX.Kaluza.UI.Properties.Settings.Default.User_Options_UseBlackBackgrounds = UseBlackBackgrounds;
            // Apply does more than store settings: it also pushes the background choice into
            // SheetItem.DefaultIsHighContrast.
            SheetItem.DefaultIsHighContrast = UseBlackBackgrounds;

            // Only the color for the current background is written, so the color saved for the
            // other background is left unchanged.
            if (UseBlackBackgrounds)
            {
                SELRODEX.Kaluza.UI.Properties.Settings.Default.User_Options_DefaultGateColorInBlackBackground = DefaultGateColor.Color;
            }
            else
            {
                SELRODEX.Kaluza.UI.Properties.Settings.Default.User_Options_DefaultGateColorInWhiteBackground = DefaultGateColor.Color;
            }
        }

        public override void RestoreDefaults()
        {
            // The background is assigned through the setter first, because the branch below reads
            // it to pick the matching default color; both assignments may raise OnChanged.
            UseBlackBackgrounds = SELRODEX.Kaluza.UI.Properties.Settings.Default.Default_Options_UseBlackBackgrounds;
            
            if (UseBlackBackgrounds)
            {
                DefaultGateColor = new ColorPattern() { Color = SELRODEX.Kaluza.UI.Properties.Settings.Default.Default_Options_DefaultGateColorInBlackBackground, Pattern = Pattern.None };
            }
            else
            {
                DefaultGateColor = new ColorPattern() { Color = SELRODEX.Kaluza.UI.Properties.Settings.Default.Default_Options_DefaultGateColorInWhiteBackground, Pattern = Pattern.None };
            }
        }
    }
}
