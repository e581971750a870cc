/*
 * Backs the options page that picks a cytometer's scale mode among Legacy, Full Range and Astrios,
 * plus the converter that shows a mode as its label text. Label-to-mode lookups and the list of
 * offered labels live in static fields that each constructor clears and refills, so all instances
 * share them. When no per-user config file exists, the constructor seeds the user scale mode
 * setting by application type before reading it. UpdateDisplay offers the Astrios label only for
 * MoFlo cytometers and selects that cytometer's mode. Setting ScaleMode notifies
 * CytometryOptionsPagePresenter and writes the mode into the current cytometer.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using SELRODEX.Kaluza.UI.Properties;
using CytUtility = SELRODEX.Kaluza.Core.Utilities.CytKeyWords;
using Res = SELRODEX.Kaluza.UI.Properties.Resources;
using EnumType = SELRODEX.Kaluza.Core.ScaleModeType;

namespace SELRODEX.Kaluza.UI.Common
{
    using SELRODEX.Kaluza.Model;
    using SELRODEX.Kaluza.Model.Utility;

    internal class ScaleModeOptionsPagePresenter : CytBaseOptionsPagePresenter
    {
        /// <summary>
        /// Both lookups are filled in the constructor from the resource labels and are read by
        /// GetString and GetScaleMode, which throw on a missing entry.
        /// </summary>
        private static Dictionary<string, EnumType> StringToScaleModeDictionary = new Dictionary<string, EnumType>();
        private static Dictionary<EnumType, string> ScaleModeToStringDictionary = new Dictionary<EnumType, string>();

        /// <summary>
        /// Labels offered in the list; static, so replacing it through ScaleModeStrings in one
        /// instance changes it for all.
        /// </summary>
        private static List<string> _scaleModeList = new List<string>();

        public List<string> ScaleModeStrings
        {
            get { return _scaleModeList; }
            set { _scaleModeList = value; OnChanged(); }
        }

        /// <summary>
        /// Optional; when set, it is told about a scale mode change before the change is stored
        /// here.
        /// </summary>
        public CytometryOptionsPagePresenter CytoPresenterInstance { get; set; }

        private EnumType _ScaleMode = EnumType.FullRange;

        /// <summary>
        /// The cytometry presenter is notified only for a real change, only when it is set and
        /// CurrentCytValue is non-empty, and before _ScaleMode is overwritten because the
        /// comparison needs the old value. The new mode is then stored, copied to CurrentCyto and
        /// announced with OnChanged even when unchanged.
        /// </summary>
        public EnumType ScaleMode
        {
            get { return _ScaleMode; }
            set
            {
                if (_ScaleMode != value && CytoPresenterInstance != null && !string.IsNullOrEmpty(CurrentCytValue))
                {
                    CytoPresenterInstance.UpdateScaleSettings(value);
                }

                _ScaleMode = value;

                if (CurrentCyto != null)
                {
                    CurrentCyto.CytScaleMode = value;
                }

                OnChanged();
            }
        }

        /// <summary>
        /// Clearing first keeps the static lookups from throwing on duplicate keys when another
        /// instance is built. The offered list starts with Legacy and Full Range only;
        /// UpdateDisplay adds the Astrios label later.
        /// </summary>
        public ScaleModeOptionsPagePresenter()
        {
            //Create scale mode type description
            ScaleModeToStringDictionary.Clear();
            StringToScaleModeDictionary.Clear();
            ScaleModeStrings.Clear();

            ScaleModeToStringDictionary.Add(EnumType.Legacy, Res.ScaleModeType_Legacy);
            ScaleModeToStringDictionary.Add(EnumType.FullRange, Res.ScaleModeType_FullRange);
            ScaleModeToStringDictionary.Add(EnumType.Astrios, Res.ScaleModeType_AstriosMode);

            StringToScaleModeDictionary.Add(Res.ScaleModeType_Legacy, EnumType.Legacy);
            StringToScaleModeDictionary.Add(Res.ScaleModeType_FullRange, EnumType.FullRange);
            StringToScaleModeDictionary.Add(Res.ScaleModeType_AstriosMode, EnumType.Astrios);

            _scaleModeList.Add(Res.ScaleModeType_Legacy);
            _scaleModeList.Add(Res.ScaleModeType_FullRange);

            // When the per-user config file does not exist yet, the user scale mode is seeded with
            // "Legacy" for the overlay application and "Full Range" otherwise.
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);

            if (config != null && !File.Exists(config.FilePath))
            {
                if (SELRODEX.Kaluza.Model.AnalysisModel.ApplicationType == ApplicationType.Overlay)
                    Settings.Default.User_Options_ScaleMode = "Legacy";
                else
                    Settings.Default.User_Options_ScaleMode = "Full Range";
            }

            // Text that matches none of the three labels falls back to FullRange here rather than
            // throwing.
            _ScaleMode = ConvertToScaleModeFromText(Settings.Default.User_Options_ScaleMode);
        }

        public override string CategoryName
        {
            get { return Res.Common_Options_ScaleMode; }
        }

        /// <summary>
        /// Assumes CurrentCyto is set, since it is used without a null check. The overlay
        /// application restores Legacy; otherwise MoFlo cytometers get Astrios and others the
        /// default setting, where GetScaleMode throws if that text is not one of the three labels.
        /// The cytometer is then marked as using its default scale mode.
        /// </summary>
        public override void RestoreDefaults()
        {
            if (SELRODEX.Kaluza.Model.AnalysisModel.ApplicationType == ApplicationType.Overlay)
            {
                ScaleMode = ConvertToScaleModeFromText("Legacy");
            }
            else
            {
                ScaleMode = (CytUtility.IsMoFloCyt(CurrentCyto.CytometerType)) ?
                                   EnumType.Astrios :
                                   GetScaleMode(Settings.Default.Default_Options_ScaleMode);
            }

            CurrentCyto.CytScaleMode = ScaleMode;
            CurrentCyto.IsDefaultScaleMode = true;
        }

        /// <summary>
        /// Converts the current mode to its label and checks it against the three labels;
        /// ConvertToTextFromScaleMode gives the Full Range label for an unknown value.
        /// </summary>
        public override bool HasErrors
        {
            get { return !CheckSyntax(ConvertToTextFromScaleMode(_ScaleMode)); }
        }

        /// <summary>
        /// Exact, case-sensitive comparison against the three resource labels; null or any other
        /// text is invalid.
        /// </summary>
        public static bool CheckSyntax(string sMode)
        {
            bool isValid = true;

            if (!string.Equals(sMode, Res.ScaleModeType_Legacy) &&
                !string.Equals(sMode, Res.ScaleModeType_FullRange) &&
                !string.Equals(sMode, Res.ScaleModeType_AstriosMode))
            {
                isValid = false;
            }



            return isValid;
        }

        /// <summary>
        /// Strict lookup: unlike the ConvertTo methods below, an unknown mode throws
        /// ArgumentException instead of falling back to FullRange.
        /// </summary>
        public static string GetString(EnumType scaleType)
        {
            if (ScaleModeToStringDictionary.ContainsKey(scaleType))
            {
                return ScaleModeToStringDictionary[scaleType];
            }
            else
            {
                throw new ArgumentException("ScaleModeType not found", "scaleType");
            }
        }

        /// <summary>
        /// Strict in the same way; RestoreDefaults relies on it for the default setting text.
        /// </summary>
        public static EnumType GetScaleMode(string input)
        {
            if (StringToScaleModeDictionary.ContainsKey(input))
            {
                return StringToScaleModeDictionary[input];
            }
            else
            {
                throw new ArgumentException("No corresponding ScaleModeTypes found", "input");
            }
        }

        /// <summary>
        /// Lenient conversion: null or unmatched text yields FullRange.
        /// </summary>
        public static EnumType ConvertToScaleModeFromText(string sScaleMode)
        {
            EnumType mode = EnumType.FullRange;

            if (string.Equals(sScaleMode, Res.ScaleModeType_Legacy))
            {
                mode = EnumType.Legacy;
            }
            else if (string.Equals(sScaleMode, Res.ScaleModeType_FullRange))
            {
                mode = EnumType.FullRange;
            }
            else if (string.Equals(sScaleMode, Res.ScaleModeType_AstriosMode))
            {
                mode = EnumType.Astrios;
            }

            return mode;
        }

        /// <summary>
        /// Inverse of ConvertToScaleModeFromText; an enum value outside the three known ones gives
        /// the Full Range label.
        /// </summary>
        public static string ConvertToTextFromScaleMode(EnumType smScaleMode)
        {
            string sScaleMode = Res.ScaleModeType_FullRange;

            if (smScaleMode == EnumType.Legacy)
            {
                sScaleMode = Res.ScaleModeType_Legacy;
            }
            else if (smScaleMode == EnumType.FullRange)
            {
                sScaleMode = Res.ScaleModeType_FullRange;
            }
            else if (smScaleMode == EnumType.Astrios)
            {
                sScaleMode = Res.ScaleModeType_AstriosMode;
            }

            return sScaleMode;
        }

        /// <summary>
        /// For a MoFlo cytometer the Astrios label is added before the mode is selected, so the
        /// list already holds the label the mode converts to; for other cytometers the mode is set
        /// first and the label removed afterwards. The list is replaced by a new copy and assigned
        /// through ScaleModeStrings, which raises OnChanged, instead of being edited in place.
        /// </summary>
        protected override void UpdateDisplay(CytInformation cytPara)
        {
            if (cytPara == null)
            {
                return;
            }

            if (CytUtility.IsMoFloCyt(cytPara.CytometerType))
            {
                if (!ScaleModeStrings.Contains(Res.ScaleModeType_AstriosMode))
                {
                    var list = new List<string>(ScaleModeStrings);
                    list.Add(Res.ScaleModeType_AstriosMode);
                    ScaleModeStrings = list;
                }

                ScaleMode = cytPara.CytScaleMode;
            }
            else
            {
                ScaleMode = cytPara.CytScaleMode;
                if (ScaleModeStrings.Contains(Res.ScaleModeType_AstriosMode))
                {
                    var list = new List<string>(ScaleModeStrings);
                    list.Remove(Res.ScaleModeType_AstriosMode);
                    ScaleModeStrings = list;
                }
            }
        }
    }

    /// <summary>
    /// Shows a scale mode as the text the page lists, and reads the chosen text back; a cleared
    /// selection, as while the list is rebuilt, changes nothing.
    /// </summary>
    [ValueConversion(typeof(EnumType), typeof(string))]
    class ScaleModeToTextConverter : IValueConverter
    {
        /// <summary>
        /// Uses the lenient text conversion, so a mode outside the three known ones shows as the
        /// Full Range label.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ScaleModeOptionsPagePresenter.ConvertToTextFromScaleMode((EnumType)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? Binding.DoNothing : ScaleModeOptionsPagePresenter.ConvertToScaleModeFromText((string)value);
        }
    }
}
