/*
 * Backs the options page for naming the four quadrants of a quadrant gate, plus a one-way
 * converter that inverts a boolean for bindings. The presenter keeps a base name, an increment
 * style and four quadrant names in backing fields. Each setter ignores an unchanged value, copies
 * a change into CurrentCyto.QuadrantGateName when a cytometer is current, and raises OnChanged.
 * Picking one of three postfix styles fills all four quadrant names at once, and a set of names
 * that matches a style selects that style back. UpdateDisplay refreshes the fields from a
 * cytometer's data without writing back, and CheckSyntax decides HasErrors.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model.Utility;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.Model;
using Res = SELRODEX.Kaluza.UI.Properties.Resources;

namespace SELRODEX.Kaluza.UI.Common
{
    internal class QuaGateNameOptionsPagePresenter : CytBaseOptionsPagePresenter
    {
        /// <summary>
        /// Backing field for LeftUp, empty until InitPage loads a name; UpdateDisplay writes it
        /// directly, bypassing the setter.
        /// </summary>
        private string _leftUp = string.Empty;

        /// <summary>
        /// The three postfix style labels filled by InitPage; their order matters because InitPage
        /// builds the style map from the first three entries by index.
        /// </summary>
        public List<string> PostfixNameList
        {
            get { return _postfixNameList; }

            set { _postfixNameList = value; }
        }

        /// <summary>
        /// Selecting a style overwrites all four quadrant names from _dicPostfixNameMap, so a new
        /// key must be one of the three labels or the dictionary lookup in UpdatePostfixName
        /// throws. Setting the same key again does nothing, so names edited by hand after a
        /// selection stay until a different style is chosen.
        /// </summary>
        public string CurrentPostfixNameKey
        {
            get { return _currentPostfixNameKey; }

            set
            {
                if (_currentPostfixNameKey != value)
                {
                    _currentPostfixNameKey = value;

                    UpdatePostfixName(_currentPostfixNameKey);
                }
            }
        }

        /// <summary>
        /// Same pattern as the other four name properties: an equal value returns early without
        /// OnChanged; otherwise the name is stored, mirrored to CurrentCyto.QuadrantGateName when
        /// there is one, and OnChanged is raised.
        /// </summary>
        public string LeftUp
        {
            get { return _leftUp; }
            set
            {
                if (_leftUp == value) return;
                _leftUp = value;
                if (CurrentCyto != null)
                {
                    CurrentCyto.QuadrantGateName.LeftUpName = value;
                }
                OnChanged();
            }
        }

        private string _rightUp = string.Empty;
        public string RightUp
        {
            get { return _rightUp; }
            set
            {
                if (_rightUp == value) return;
                _rightUp = value;
                if (CurrentCyto != null)
                {
                    CurrentCyto.QuadrantGateName.RightUpName = value;
                }
                OnChanged();
            }
        }

        private string _leftDown = string.Empty;
        public string LeftDown
        {
            get { return _leftDown; }
            set
            {
                if (_leftDown == value) return;
                _leftDown = value;
                if (CurrentCyto != null)
                {
                    CurrentCyto.QuadrantGateName.LeftDownName = value;
                }
                OnChanged();
            }
        }

        private string _rightDown = string.Empty;
        public string RightDown
        {
            get { return _rightDown; }
            set
            {
                if (_rightDown == value) return;
                _rightDown = value;
                if (CurrentCyto != null)
                {
                    CurrentCyto.QuadrantGateName.RightDownName = value;
                }
                OnChanged();
            }
        }

        private string _baseName = string.Empty;
        public string BaseName
        {
            get { return _baseName; }
            set
            {
                if (_baseName == value) return;
                _baseName = value;
                if (CurrentCyto != null)
                {
                    CurrentCyto.QuadrantGateName.BaseName = value;
                }
                OnChanged();
            }
        }

        /// <summary>
        /// Display labels for the two increment styles, alphabetic then numeric, filled by
        /// InitPage; CurrentIncrementKey holds the chosen label.
        /// </summary>
        private List<string> _incrementWay = new List<string>();
        public List<string> IncrementWay
        {
            get { return _incrementWay; }

            set { _incrementWay = value; }
        }

        private bool _isDefaultMode = false;
        /// <summary>
        /// Turning default mode on reloads the base name, increment style and all four quadrant
        /// names from the default settings through their setters, so each also reaches CurrentCyto.
        /// Turning it off only records the flag and keeps the current names.
        /// </summary>
        public bool IsDefaultMode
        {
            get { return _isDefaultMode; }
            set
            {
                if (_isDefaultMode != value)
                {
                    _isDefaultMode = value;
                    if (CurrentCyto != null)
                    {
                        CurrentCyto.QuadrantGateName.IsDefault = value;

                    }
                    if (value)
                    {
                        UpdateToKaluzaMode();
                    }
                    OnChanged();
                }
            }
        }

        /// <summary>
        /// Assigns through the public setters so every change is mirrored to the model and
        /// announced, then reselects the postfix style that the restored names match, if any.
        /// </summary>
        private void UpdateToKaluzaMode()
        {
            BaseName = Settings.Default.Default_Options_Quadrant_BaseName;
            CurrentIncrementKey = Settings.Default.Default_Options_Quadrant_IncrementWay;
            LeftUp = Settings.Default.Default_Options_Quadrant_LeftUp;
            LeftDown = Settings.Default.Default_Options_Quadrant_LeftDown;
            RightUp = Settings.Default.Default_Options_Quadrant_RightUp;
            RightDown = Settings.Default.Default_Options_Quadrant_RightDown;

            UpdatePostfixKeyName();
        }

        private string _currentIncrementKey = string.Empty;

        /// <summary>
        /// Holds the label text; the model stores an IncrementWay value, converted from the label
        /// by the model's own ConvertToIncrementModeFromText.
        /// </summary>
        public string CurrentIncrementKey
        {
            get { return _currentIncrementKey; }

            set
            {
                if (_currentIncrementKey != value)
                {
                    _currentIncrementKey = value;
                    if (CurrentCyto != null)
                    {
                        CurrentCyto.QuadrantGateName.IncrementWay = CurrentCyto.QuadrantGateName.ConvertToIncrementModeFromText(value);
                    }
                    OnChanged();
                }
            }
        }

        private string _currentPostfixNameKey = string.Empty;
        private List<string> _postfixNameList = new List<string>();

        /// <summary>
        /// Maps each postfix style label to its four names in the order LeftDown, RightDown,
        /// LeftUp, RightUp; UpdatePostfixName and UpdatePostfixKeyName both index the lists by that
        /// order.
        /// </summary>
        private readonly Dictionary<string, List<string>> _dicPostfixNameMap = new Dictionary<string, List<string>>();

        /// <summary>
        /// Used in this class only to turn an IncrementWay value into label text in UpdateDisplay.
        /// </summary>
        private readonly QuaGateNameInfo _gateNameInfo = new QuaGateNameInfo();
        public QuaGateNameOptionsPagePresenter()
        {
            InitPage();
        }

        /// <summary>
        /// The style map is built before any names are assigned, because setting IsDefaultMode to
        /// true runs UpdateToKaluzaMode, which reads the map to pick a style. Names then come from
        /// the current cytometer's gate naming when there is one, otherwise from the default
        /// settings.
        /// </summary>
        private void InitPage()
        {
            _incrementWay.Add(Res.Common_QuadrantGateAlphabetIncrement);
            _incrementWay.Add(Res.Common_QuadrantGateNumberIncrement);

            _postfixNameList.Add(@"-+");
            _postfixNameList.Add(@"1-4");
            _postfixNameList.Add(@"I-IV");

            // GeneratePostfixNames throws for any label it has no case for, so a label added to
            // PostfixNameList also needs a case there.
            for (int i = 0; i < 3; i++)
            {
                _dicPostfixNameMap.Add(_postfixNameList[i], GeneratePostfixNames(_postfixNameList[i]));
            }

            if (CurrentCyto != null && CurrentCyto.QuadrantGateName != null)
            {
                // IsDefaultMode is set first; if the cytometer has it on, UpdateToKaluzaMode loads
                // the default names, and the assignments below then overwrite them with the
                // cytometer's own values.
                IsDefaultMode = CurrentCyto.QuadrantGateName.IsDefault;

                BaseName = CurrentCyto.QuadrantGateName.BaseName;

                CurrentIncrementKey = CurrentCyto.QuadrantGateName.ConvertToTextFromIncrementMode(CurrentCyto.QuadrantGateName.IncrementWay);


                LeftDown = CurrentCyto.QuadrantGateName.LeftDownName;
                RightDown = CurrentCyto.QuadrantGateName.RightDownName;

                LeftUp = CurrentCyto.QuadrantGateName.LeftUpName;
                RightUp = CurrentCyto.QuadrantGateName.RightUpName;
            }
            else
            {
                // Same order as above: default mode may load the default names first, and the
                // explicit assignments that follow set the same settings values again.
                IsDefaultMode = Settings.Default.Default_Options_Quadrant_IsDefault;

                BaseName = Settings.Default.Default_Options_Quadrant_BaseName;

                CurrentIncrementKey = Settings.Default.Default_Options_Quadrant_IncrementWay;


                LeftDown = Settings.Default.Default_Options_Quadrant_LeftDown;
                RightDown = Settings.Default.Default_Options_Quadrant_RightDown;

                LeftUp = Settings.Default.Default_Options_Quadrant_LeftUp;
                RightUp = Settings.Default.Default_Options_Quadrant_RightUp;
            }

            // With custom names that match no style, nothing is selected and the postfix key keeps
            // its previous value.
            UpdatePostfixKeyName();
        }

        /// <summary>
        /// Compares the four current names, in the map's order, with each style and selects the
        /// first full match. Example: LeftDown "3", RightDown "4", LeftUp "1", RightUp "2" selects
        /// "1-4". Because the match already equals the current names, the resulting
        /// UpdatePostfixName call sets each name to its own value, which the setters skip.
        /// </summary>
        private void UpdatePostfixKeyName()
        {
            foreach (string key in _dicPostfixNameMap.Keys)
            {
                List<string> pair = _dicPostfixNameMap[key];

                if (string.Equals(LeftDown, pair[0]) &&
                    string.Equals(RightDown, pair[1]) &&
                    string.Equals(LeftUp, pair[2]) &&
                    string.Equals(RightUp, pair[3]))
                {
                    CurrentPostfixNameKey = key;
                    break;
                }
            }
        }

        public override string CategoryName
        {
            get { return Res.Common_QuadrantGateConfig; }
        }


        /// <summary>
        /// Resets through the model rather than through the setters; UpdateToDefaultValues then
        /// refreshes the page from the model.
        /// </summary>
        public override void RestoreDefaults()
        {
            UpdateToDefaultValues();
        }

        public override bool HasErrors
        {
            get
            { return !CheckSyntax(); }
        }

        /// <summary>
        /// Validates the base name and the four quadrant names together. Every name must be
        /// non-empty and not start with a space, the base name may have at most 235 characters and
        /// each quadrant name at most 16, and no two of the five may be equal. Example: base "Q"
        /// with quadrants "1", "2", "3", "1" fails because "1" is counted twice.
        /// </summary>
        public bool CheckSyntax()
        {
            List<string> nameList = new List<string>();
            bool isValid = true;

            // TrimEnd with an empty array removes trailing white space, so trailing spaces are
            // ignored while a leading space still fails the check below.
            string baseName = _baseName.TrimEnd(new char[0]);
            string sDown = _leftDown.TrimEnd(new char[0]);
            string sDown2 = _rightDown.TrimEnd(new char[0]);
            string sUp1 = _leftUp.TrimEnd(new char[0]);
            string sUp2 = _rightUp.TrimEnd(new char[0]);

            nameList.Add(baseName);
            nameList.Add(sDown);
            nameList.Add(sDown2);
            nameList.Add(sUp1);
            nameList.Add(sUp2);

            foreach (var sName in nameList)
            {
                // The length limits do not depend on sName, so they take effect on the first pass;
                // later passes add only the empty, leading-space and duplicate tests.
                if (string.IsNullOrEmpty(sName) ||
                    sName.StartsWith(" ") ||
                    baseName.Length > 235 ||
                    sDown.Length > 16 ||
                    sDown2.Length > 16 ||
                    sUp1.Length > 16 ||
                    sUp2.Length > 16)
                {
                    isValid = false;
                    break;
                }

                // Counts exact, case-sensitive matches, so "Q" and "q" are accepted as different
                // names.
                int count = nameList.Count(s => s == sName);

                if (count > 1)
                {
                    isValid = false;
                    break;
                }
            }
            return isValid;
        }

        /// <summary>
        /// Returns the four names of a style in the order LeftDown, RightDown, LeftUp, RightUp.
        /// With "-+" the first sign reads left to right and the second bottom to top, so the
        /// top-right quadrant is "++"; the numbered styles run 1 and 2 across the top, 3 and 4
        /// across the bottom.
        /// </summary>
        private List<string> GeneratePostfixNames(string sBasename)
        {
            var fullNames = new List<string>();

            switch (sBasename)
            {
                case "-+":
                    fullNames.Add("--");
                    fullNames.Add("+-");
                    fullNames.Add("-+");
                    fullNames.Add("++");
                    break;
                case "1-4":
                    fullNames.Add("3");
                    fullNames.Add("4");
                    fullNames.Add("1");
                    fullNames.Add("2");
                    break;
                case "I-IV":
                    fullNames.Add("III");
                    fullNames.Add("IV");
                    fullNames.Add("I");
                    fullNames.Add("II");
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException("sBasename");
            }

            return fullNames;

        }

        /// <summary>
        /// Assigns through the setters, so each name that differs is mirrored to CurrentCyto and
        /// raises OnChanged.
        /// </summary>
        private void UpdatePostfixName(string sIndex)
        {
            List<string> pair = _dicPostfixNameMap[sIndex];
            LeftDown = pair[0];
            RightDown = pair[1];
            LeftUp = pair[2];
            RightUp = pair[3];
        }

        /// <summary>
        /// Does nothing without a current cytometer. Otherwise it writes the default settings
        /// straight into the model, with the increment style fixed to ByLetters instead of read
        /// from settings, and lets UpdateDisplay copy the model back into the page fields.
        /// </summary>
        private void UpdateToDefaultValues()
        {
            if (CurrentCyto == null)
            {
                return;
            }

            CurrentCyto.QuadrantGateName.IsDefault = Settings.Default.Default_Options_Quadrant_IsDefault;

            CurrentCyto.QuadrantGateName.BaseName = Settings.Default.Default_Options_Quadrant_BaseName;
            CurrentCyto.QuadrantGateName.LeftUpName = Settings.Default.Default_Options_Quadrant_LeftUp;
            CurrentCyto.QuadrantGateName.LeftDownName = Settings.Default.Default_Options_Quadrant_LeftDown;

            CurrentCyto.QuadrantGateName.RightUpName = Settings.Default.Default_Options_Quadrant_RightUp;
            CurrentCyto.QuadrantGateName.RightDownName = Settings.Default.Default_Options_Quadrant_RightDown;

            CurrentCyto.QuadrantGateName.IncrementWay = IncrementMode.ByLetters;

            UpdateDisplay(CurrentCyto);
        }

        /// <summary>
        /// Loads the fields directly instead of through the setters, so nothing is written back
        /// into the model, and raises OnChanged once at the end. The postfix style is matched
        /// before _isDefaultMode is loaded; a match may still run the quadrant setters, but they
        /// return early because the names already agree.
        /// </summary>
        protected override void UpdateDisplay(CytInformation cytPara)
        {
            if (cytPara == null || cytPara.QuadrantGateName == null)
            {
                return;
            }

            _baseName = cytPara.QuadrantGateName.BaseName;

            _leftUp = cytPara.QuadrantGateName.LeftUpName;
            _leftDown = cytPara.QuadrantGateName.LeftDownName;
            _rightUp = cytPara.QuadrantGateName.RightUpName;
            _rightDown = cytPara.QuadrantGateName.RightDownName;

            _currentIncrementKey = _gateNameInfo.ConvertToTextFromIncrementMode(cytPara.QuadrantGateName.IncrementWay);

            UpdatePostfixKeyName();

            _isDefaultMode = cytPara.QuadrantGateName.IsDefault;

            OnChanged();
        }
    }


    /// <summary>
    /// One-way inverter for bindings: it returns true only for a non-null false value, so null
    /// gives false. It throws unless the target type is bool, and ConvertBack is not supported.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(bool))]
    class BoolToOppositeBoolConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(bool))
                throw new System.InvalidOperationException("The target must be a boolean.");

            return value != null && !(bool)value;
        }

        public object ConvertBack(object value, System.Type targeType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }

        #endregion
    }
}
