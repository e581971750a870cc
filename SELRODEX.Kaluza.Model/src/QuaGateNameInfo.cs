/*
 * Holds the quadrant-gate naming options: whether defaults apply, a base name, an increment mode
 * and a name for each of the four quadrants. The constructor seeds every property from the stored
 * user settings, and CopyTo transfers all seven to another instance. The two conversion methods
 * map the increment mode to and from the text the settings store, where Alpha is written as
 * "Alphabet" rather than its enum name.
 */
using System;
using System.Runtime.Serialization;
using SELRODEX.Kaluza.Core;
using CoreSettings = SELRODEX.Kaluza.Core.Properties.Settings;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// How new quadrant gates are named: a base name with an increment, followed by the name of
    /// each quadrant. Starts from the user options.
    /// </summary>
    [DataContract]
    public class QuaGateNameInfo
    {
        /// <summary>
        /// The text that the options store for <see cref="IncrementMode.Alpha"/>.
        /// </summary>
        private const string AlphabetText = "Alphabet";

        public QuaGateNameInfo()
        {
            IsDefault = CoreSettings.Default.User_Options_Quadrant_IsDefault;
            BaseName = CoreSettings.Default.User_Options_Quadrant_Base;
            LeftUpName = CoreSettings.Default.User_Options_Quadrant_LeftUp;
            LeftDownName = CoreSettings.Default.User_Options_Quadrant_LeftDown;
            RightUpName = CoreSettings.Default.User_Options_Quadrant_RightUp;
            RightDownName = CoreSettings.Default.User_Options_Quadrant_RightDown;
            // The stored text goes through ConvertToIncrementModeFromText, so a missing or
            // unrecognized value yields Alpha rather than an exception.
            IncrementWay = ConvertToIncrementModeFromText(CoreSettings.Default.User_Options_Quadrant_IncrementWay);
        }

        [DataMember]
        public bool IsDefault { get; set; }

        [DataMember]
        public string BaseName { get; set; }

        [DataMember]
        public IncrementMode IncrementWay { get; set; }

        [DataMember]
        public string LeftUpName { get; set; }

        [DataMember]
        public string LeftDownName { get; set; }

        [DataMember]
        public string RightUpName { get; set; }

        [DataMember]
        public string RightDownName { get; set; }

        /// <summary>
        /// Overwrites every data member of other with this instance's values; other must not be
        /// null.
        /// </summary>
        public void CopyTo(QuaGateNameInfo other)
        {
            other.IsDefault = IsDefault;
            other.BaseName = BaseName;
            other.IncrementWay = IncrementWay;
            other.LeftUpName = LeftUpName;
            other.LeftDownName = LeftDownName;
            other.RightUpName = RightUpName;
            other.RightDownName = RightDownName;
        }

        public IncrementMode ConvertToIncrementModeFromText(string text)
        {
            IncrementMode mode;
            // "Alphabet" is matched first, case-insensitively, because it is not an enum member
            // name; null or unparsable text also falls to Alpha, while Enum.TryParse accepts any
            // member name in any case, and numeric text too.
            if (string.Equals(text, AlphabetText, StringComparison.OrdinalIgnoreCase) || !Enum.TryParse(text, true, out mode))
            {
                return IncrementMode.Alpha;
            }
            return mode;
        }

        public string ConvertToTextFromIncrementMode(IncrementMode mode)
        {
            // Inverse of ConvertToIncrementModeFromText: Alpha becomes "Alphabet" and any other
            // mode its enum name, so the text parses back to the same mode.
            return mode == IncrementMode.Alpha ? AlphabetText : mode.ToString();
        }
    }
}
