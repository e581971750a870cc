using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// Translator class to translate Enums into corresponding String and verse.
    /// </summary>
    public sealed class EnumTranslator
    {
        /// <summary>
        /// Each enum has a pair of maps, one per direction, filled once in the static constructor.
        /// The keys are resource strings, so two resources with the same text throw from Add while
        /// the type is initialised.
        /// </summary>
        private static Dictionary<string, SourceType> StringToSourceTypeDictionary = new Dictionary<string, SourceType>();
        private static Dictionary<SourceType, string> SourceTypeToStringDictionary = new Dictionary<SourceType, string>();
        private static Dictionary<string, SignalMeasurement> StringToSignalMeasurementDictionary = new Dictionary<string, SignalMeasurement>();
        private static Dictionary<SignalMeasurement, string> SignalMeasurementToStringDictionary = new Dictionary<SignalMeasurement, string>();
        private static Dictionary<string, GateType> StringToGateTypesDictionary = new Dictionary<string, GateType>();
        private static Dictionary<GateType, string> GateTypesToStringDictionary = new Dictionary<GateType, string>();
        private static Dictionary<string, CompensationAlgorithm> StringToCompensationAlgorithmDictionary = new Dictionary<string, CompensationAlgorithm>();
        private static Dictionary<CompensationAlgorithm, string> CompensationAlgorithmToStringDictionary = new Dictionary<CompensationAlgorithm, string>();
        private static List<string> CytometerList = new List<string>();
        /// <summary>
        /// Both directions of a pair are filled from the same resource names, so a display string
        /// shown in a list parses back to the value it came from.
        /// </summary>
        static EnumTranslator()
        {
            // Initialize SourceType Stuff  
            StringToSourceTypeDictionary.Add(Properties.Resources.SourceType_Unknown, SourceType.Unknown);
            StringToSourceTypeDictionary.Add(Properties.Resources.SourceType_Scatter, SourceType.Scatter);
            StringToSourceTypeDictionary.Add(Properties.Resources.SourceType_Fluorescence, SourceType.Fluorescence);
            StringToSourceTypeDictionary.Add(Properties.Resources.SourceType_Ratio, SourceType.Ratio);
            StringToSourceTypeDictionary.Add(Properties.Resources.SourceType_Time, SourceType.Time);
            StringToSourceTypeDictionary.Add(Properties.Resources.SourceType_Customized, SourceType.Customized);

            // Initialize SignalMeasurement Stuff

            StringToSignalMeasurementDictionary.Add(Properties.Resources.SignalMeasurement_Unknown, SignalMeasurement.Unknown);
            StringToSignalMeasurementDictionary.Add(Properties.Resources.SignalMeasurement_Area, SignalMeasurement.Area);
            StringToSignalMeasurementDictionary.Add(Properties.Resources.SignalMeasurement_Height, SignalMeasurement.Height);
            StringToSignalMeasurementDictionary.Add(Properties.Resources.SignalMeasurement_Width, SignalMeasurement.Width);

            // Initialize GateTypes Stuff

            StringToGateTypesDictionary.Add(Properties.Resources.Common_CommonGate, GateType.Common);
            StringToGateTypesDictionary.Add(Properties.Resources.Common_BooleanGate, GateType.Boolean);
            StringToGateTypesDictionary.Add(Properties.Resources.Common_TreeGate, GateType.Tree);
            StringToGateTypesDictionary.Add(Properties.Resources.Common_QuadrantGate, GateType.Quadrant);

            // Initialize SourceType Stuff
            SourceTypeToStringDictionary.Add(SourceType.Unknown, Properties.Resources.SourceType_Unknown);
            SourceTypeToStringDictionary.Add(SourceType.Scatter, Properties.Resources.SourceType_Scatter);
            SourceTypeToStringDictionary.Add(SourceType.Fluorescence, Properties.Resources.SourceType_Fluorescence);
            SourceTypeToStringDictionary.Add(SourceType.Ratio, Properties.Resources.SourceType_Ratio);
            SourceTypeToStringDictionary.Add(SourceType.Time, Properties.Resources.SourceType_Time);
            SourceTypeToStringDictionary.Add(SourceType.Customized, Properties.Resources.SourceType_Customized);

            // Initialize SignalMeasurement Stuff

            SignalMeasurementToStringDictionary.Add(SignalMeasurement.Unknown, Properties.Resources.SignalMeasurement_Unknown);
            SignalMeasurementToStringDictionary.Add(SignalMeasurement.Area, Properties.Resources.SignalMeasurement_Area);
            SignalMeasurementToStringDictionary.Add(SignalMeasurement.Height, Properties.Resources.SignalMeasurement_Height);
            SignalMeasurementToStringDictionary.Add(SignalMeasurement.Width, Properties.Resources.SignalMeasurement_Width);
            SignalMeasurementToStringDictionary.Add(SignalMeasurement.Customized, Properties.Resources.SignalMeasurement_Customized);

            // Initialize GateTypes Stuff
            GateTypesToStringDictionary.Add(GateType.Common, Properties.Resources.Common_CommonGate);
            GateTypesToStringDictionary.Add(GateType.Boolean, Properties.Resources.Common_BooleanGate);
            GateTypesToStringDictionary.Add(GateType.Quadrant, Properties.Resources.Common_QuadrantGate);
            GateTypesToStringDictionary.Add(GateType.Tree, Properties.Resources.Common_TreeGate);

            // Initialize CompensationAlgorithm Stuff

            StringToCompensationAlgorithmDictionary.Add(Properties.Resources.CompensationAlgorithm_PositiveOnly, CompensationAlgorithm.PositiveOnly);
            StringToCompensationAlgorithmDictionary.Add(Properties.Resources.CompensationAlgorithm_PositiveWithAutofluorescence, CompensationAlgorithm.PositiveWithAutofluorescence);
            StringToCompensationAlgorithmDictionary.Add(Properties.Resources.CompensationAlgorithm_PositiveNegative, CompensationAlgorithm.PositiveNegative);

            // Initialize CompensationAlgorithm Stuff
            CompensationAlgorithmToStringDictionary.Add(CompensationAlgorithm.PositiveOnly, Properties.Resources.CompensationAlgorithm_PositiveOnly);
            CompensationAlgorithmToStringDictionary.Add(CompensationAlgorithm.PositiveWithAutofluorescence, Properties.Resources.CompensationAlgorithm_PositiveWithAutofluorescence);
            CompensationAlgorithmToStringDictionary.Add(CompensationAlgorithm.PositiveNegative, Properties.Resources.CompensationAlgorithm_PositiveNegative);
        }

        /// <summary>
        /// A private constructor, because all members are static and instances have no use.
        /// </summary>
        private EnumTranslator()
        {
        }

        #region Properties

        /// <summary>
        /// Gets the display strings of all source types.
        /// </summary>
        public static IEnumerable<string> SourceTypeStrings
        {
            // Returns the live key collection, not a copy. Casting it back and changing it is not
            // possible because KeyCollection is read-only, but its order follows insertion.
            get { return StringToSourceTypeDictionary.Keys; }
        }

        /// <summary>
        /// Gets the display strings of all signal measurements.
        /// </summary>
        public static IEnumerable<string> SignalMeasurementStrings
        {
            get { return StringToSignalMeasurementDictionary.Keys; }
        }

        /// <summary>
        /// Report gate types strings.
        /// </summary>
        public static IEnumerable<string> GateTypesStrings
        {
            get { return StringToGateTypesDictionary.Keys; }
        }

        /// <summary>
        /// Gets the name of all compensation algorithms.
        /// </summary>
        public static IEnumerable<string> CompensationAlgorithmStrings
        {
            get { return StringToCompensationAlgorithmDictionary.Keys; }
        }

        /// <summary>
        /// Gets the name of all Cytometer types supported by Kaluza.
        /// </summary>
        public static IEnumerable<string> CytometerStrings
        {
            // Nothing in this class adds to CytometerList, so this sequence stays empty unless
            // filled from elsewhere.
            get { return CytometerList; }
        }

        #endregion Properties

        /// <summary>
        /// Gets a display string given a CompensationAlgorithm instance.
        /// </summary>
        /// <param name="algorithm">A CompensationAlgorithm instance.</param>
        /// <returns>A display string.</returns>
        public static string GetString(CompensationAlgorithm algorithm)
        {
            // A value with no entry throws ArgumentException instead of returning null or an empty
            // string. Callers that show arbitrary values must catch this or check first.
            if (CompensationAlgorithmToStringDictionary.ContainsKey(algorithm))
            {
                return CompensationAlgorithmToStringDictionary[algorithm];
            }

            throw new ArgumentException("CompensationAlgorithm not found", "algorithm");
        }

        /// <summary>
        /// Get a display string given a SignalMeasurement instance.
        /// </summary>
        /// <param name="signalMeasurement">A SignalMeasurement instance.</param>
        /// <returns>A display string</returns>
        public static string GetString(SELRODEX.Kaluza.Core.SignalMeasurement signalMeasurement)
        {
            if (SignalMeasurementToStringDictionary.ContainsKey(signalMeasurement))
            {
                return SignalMeasurementToStringDictionary[signalMeasurement];
            }

            throw new ArgumentException("SignalMeasurement not found", "signalMeasurement");
        }

        /// <summary>
        /// Gets a display string given a SourceType instance.
        /// </summary>
        /// <param name="sourceType">A SourceType instance.</param>
        /// <returns>A display string.</returns>
        public static string GetString(SourceType sourceType)
        {
            if (SourceTypeToStringDictionary.ContainsKey(sourceType))
            {
                return SourceTypeToStringDictionary[sourceType];
            }

            throw new ArgumentException("SourceType not found", "sourceType");
        }

        /// <summary>
        /// Gets a display string given a GateType instance.
        /// </summary>
        /// <param name="gateType">A GateType instance.</param>
        /// <returns>A display string.</returns>
        public static string GetString(GateType gateType)
        {
            if (GateTypesToStringDictionary.ContainsKey(gateType))
            {
                return GateTypesToStringDictionary[gateType];
            }

            throw new ArgumentException("GateType not found", "gateType");
        }

        /// <summary>
        /// Get the corresponding CompensationAlgorithm value for a given string.
        /// </summary>
        /// <param name="input">A string.</param>
        /// <returns>A CompensationAlgorithm value.</returns>
        public static CompensationAlgorithm GetCompensationAlgorithm(string input)
        {
            // Matching is an exact, case-sensitive ordinal comparison against the localised text.
            // A null input makes ContainsKey throw ArgumentNullException, not the
            // ArgumentException below.
            if (StringToCompensationAlgorithmDictionary.ContainsKey(input))
            {
                return StringToCompensationAlgorithmDictionary[input];
            }
            throw new ArgumentException("No corresponding CompensationAlgorithm found", "input");
        }

        /// <summary>
        /// Get the corresponding SignalMeasurement value for a given string.
        /// </summary>
        /// <param name="input">A String instance.</param>
        /// <returns>A SignalMeasurement value.</returns>
        public static SELRODEX.Kaluza.Core.SignalMeasurement GetSignalMeasurement(string input)
        {
            // Passing the Customized display string lands here and throws, because only the
            // reverse map knows it.
            if (StringToSignalMeasurementDictionary.ContainsKey(input))
            {
                return StringToSignalMeasurementDictionary[input];
            }

            throw new ArgumentException("No corresponding SignalMeasurement found", "input");
        }

        /// <summary>
        /// Gets the corresponding SourceType value for a given string.
        /// </summary>
        /// <param name="input">A string value.</param>
        /// <returns>A SourceType value.</returns>
        public static SourceType GetSourceType(string input)
        {
            // The parsers are meant for strings taken from the matching *Strings property, such as
            // a combo box item. Free text will usually throw.
            if (StringToSourceTypeDictionary.ContainsKey(input))
            {
                return StringToSourceTypeDictionary[input];
            }

            throw new ArgumentException("No corresponding SourceType found", "input");
        }

        /// <summary>
        /// Gets the corresponding GateType value for a given string.
        /// </summary>
        /// <param name="input">A string value.</param>
        /// <returns>A GateType value.</returns>
        public static GateType GetGateType(string input)
        {
            if (StringToGateTypesDictionary.ContainsKey(input))
            {
                return StringToGateTypesDictionary[input];
            }
            throw new ArgumentException("No corresponding GateTypes found", "input");
        }
    }
}
