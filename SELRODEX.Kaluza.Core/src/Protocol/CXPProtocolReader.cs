/*
 * Reads a CXP protocol, an INI-style text file, into the gates, parameters, plots, precedence
 * entries, regions, compensation and acquisition settings exposed through the ProtocolReader
 * overrides. The stream is copied to a temporary file, and Open(String) loads the sections once
 * into a dictionary keyed by section name. Each Load method then turns its section into objects,
 * with numbered keywords such as $G3N grouped by number through the shared LoadSection helper. The
 * hardware is identified and the hex cyto string decoded into CrsCytoSettings before parameters
 * are built, because parameters and compensation read both. CXPRegion parses its text fields as
 * they are assigned, deriving label position, axes, points and region type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace SELRODEX.Kaluza.Core.Protocol
{
    // --------------------------------------------------------------------------------------------

    public class CXPProtocolReader : ProtocolReader
    {
        // ----------------------------------------------------------------------------------------

        private Int32? _CollectionAngle;
        /// <summary>
        /// Built from this reader and the decoded settings once all lists are loaded.
        /// </summary>
        private CxpCompensation _Compensation;
        /// <summary>
        /// Defaults to zero until Open(String) runs, then to 100 unless the trigger indexes a
        /// discriminator.
        /// </summary>
        private Int32 _Discriminator;
        /// <summary>
        /// Set only when a CRSSettings section exists; otherwise it stays zero.
        /// </summary>
        private Int32 _FlowRate;
        private List<IGate> _Gates;
        private Boolean _NeutralDensity;
        private List<IParameter> _Parameters;
        private List<IPlot> _Plots;
        private List<IPrecedence> _Precedence;
        private List<IRegion> _Regions;
        /// <summary>
        /// Every loaded section keyed by its exact name (ordinal comparison). Each value is either
        /// a keyword dictionary or, for the two long-string sections, a single "Value" entry.
        /// </summary>
        private Dictionary<String, IDictionary<String, String>> _Sections;
        /// <summary>
        /// Replaced with a fresh default instance at the start of LoadSettingsFromCytoString, so it
        /// is never null after Open(String) has run.
        /// </summary>
        private CrsCytoSettings _Settings;
        private TimeSpan? _StopTime;
        private HardwarePlatform _TargetHardware;
        /// <summary>
        /// Stays -1 until a protocol has loaded; -1 also keeps the discriminator lookup in
        /// Open(String) from indexing.
        /// </summary>
        private Int32 _Trigger = -1;

        // ----------------------------------------------------------------------------------------

        public override int? CollectionAngle
        {
            get { return _CollectionAngle; }
        }

        public override ICompensation Compensation
        {
            get { return _Compensation; }
        }

        public override int Discriminator
        {
            get { return _Discriminator; }
        }

        public override int FlowRate
        {
            get { return _FlowRate; }
        }

        public override bool NeutralDensity
        {
            get { return _NeutralDensity; }
        }

        public override IList<IGate> Gates
        {
            get { return _Gates; }
        }

        public override IList<IParameter> Parameters
        {
            get { return _Parameters; }
        }

        public override IList<IPlot> Plots
        {
            get { return _Plots; }
        }

        public override IList<IPrecedence> Precedence
        {
            get { return _Precedence; }
        }

        public override IList<IRegion> Regions
        {
            get { return _Regions; }
        }

        public override TimeSpan? StopTime
        {
            get { return _StopTime; }
        }

        public override HardwarePlatform TargetHardware
        {
            get { return _TargetHardware; }
        }

        public override Int32 Trigger
        {
            get { return _Trigger; }
        }

        // ----------------------------------------------------------------------------------------

        protected override void Open(Stream stream)
        {
            // Rewinds so the whole stream is read even if the caller has already moved the
            // position.
            stream.Position = 0;

            var bytes = new byte[stream.Length];
            // A single Read call that returns fewer bytes than the stream length counts as a
            // failure: a warning is logged and every field keeps its default value.
            if (stream.Read(bytes, 0, bytes.Length) != bytes.Length)
            {
                ExceptionLoggerUtilities.AppendWarningToLogFile(
                    "The CXP protocol could not be read.");

                return;
            }

            // The section loading works from a file path, so the bytes are written to a temporary
            // file first.
            using (var file = TemporaryFile.Open())
            {
                file.Stream.Write(bytes, 0, bytes.Length);
                // Closes the stream so the bytes are written out before the file is read by name.
                file.Stream.Close();

                Open(file.Name);
            }
        }

        // ----------------------------------------------------------------------------------------

        private void Open(String file)
        {
            // The order below matters. TargetHardware must be set before LoadParameters switches
            // on it, and _Settings must be decoded before LoadParameters and
            // CxpCompensation.Create use it.
            _Sections = LoadSections(file);

            _TargetHardware = IdentifyTargetPlatform(_Sections);

            LoadSettingsFromCytoString(_Sections);

            _Gates = LoadGates(_Sections);

            _Parameters = LoadParameters(_Sections);

            _Plots = LoadPlots(_Sections);

            _Precedence = LoadPrecedence(_Sections);

            _Regions = LoadRegions(_Sections);

            _Compensation = CxpCompensation.Create(this, _Settings);

            _NeutralDensity = _Settings.SSNDEnable;

            _Trigger = _Settings.SignalTrigger;
            // Fallback used when the trigger index is negative, there is no discriminator array,
            // or the index is past its end. For example, a trigger of 2 with a four-entry array
            // takes Discriminators[2].
            _Discriminator = 100;
            if (_Trigger >= 0 && _Settings.Discriminators != null
                    && _Trigger < _Settings.Discriminators.Length)
            {
                _Discriminator = _Settings.Discriminators[_Trigger];
            }

            IDictionary<String, String> section;
            if (_Sections.TryGetValue("CRSSettings", out section))
            {
                String value;
                // FSCollectionAngle takes precedence. FSCollectionAngleIsNarrow is read only when
                // that key is absent, and a value that does not parse leaves CollectionAngle null.
                if (section.TryGetValue("FSCollectionAngle", out value))
                {
                    Int32 collectionAngle;
                    if (Invariant.TryParse(value, out collectionAngle))
                        _CollectionAngle = collectionAngle;
                }
                else if (section.TryGetValue("FSCollectionAngleIsNarrow", out value))
                {
                    Int32 collectionAngle;
                    if (Invariant.TryParse(value, out collectionAngle))
                        _CollectionAngle = collectionAngle;
                }

                _FlowRate = _Settings.FlowRate;
            }
        }

        // ----------------------------------------------------------------------------------------

        private static HardwarePlatform IdentifyTargetPlatform(
            Dictionary<String, IDictionary<String, String>> sections)
        {
            // Both indexers throw KeyNotFoundException if the file-number section or the setup
            // section it names is missing. LoadSections has already required a non-empty cal file
            // name.
            var calFile = sections["File Number : 1"]["Cal File"];
            var setup = sections[calFile];

            String cyt;
            // Substrings of the $CYT keyword are tested in a fixed order, and the first match
            // decides the platform.
            if (setup.TryGetValue("$CYT", out cyt))
            {
                if (cyt.Contains("Gallios") || cyt.Contains("Navios"))
                    return HardwarePlatform.Gallios;

                if (cyt.Contains("FC 500"))
                    return HardwarePlatform.FC500;

                if (cyt.Contains("NextGen")
                        || cyt.Contains("Prototype"))
                {
                    return HardwarePlatform.CRSPrototype;
                }
            }

            // Check for a user-edited file which may not contain a $CYT keyword.
            if (sections.Keys.Contains("InstrumentSetup"))
            {
                var instrumentSetup = sections["InstrumentSetup"];
                String instrumentType;
                if (instrumentSetup.TryGetValue("InstrumentType", out instrumentType))
                {
                    if (Invariant.Equals(instrumentType, "SELRODEX", true))
                        return HardwarePlatform.Gallios;

                    if (instrumentType.Contains("CRS PROTOTYPE"))
                        return HardwarePlatform.CRSPrototype;

                    if (instrumentType.Contains("FC 500"))
                        return HardwarePlatform.FC500;
                }
            }

            // Check for a user-edited file which may not contain an InstrumentType entry.
            if (sections.Keys.Contains("CRSSettings"))
            {
                var crsSettings = sections["CRSSettings"];
                // As a last resort, a CRSSettings section alone decides: the FSCollectionAngle key
                // picks one platform, and its absence picks the prototype.
                if (crsSettings.ContainsKey("FSCollectionAngle"))
                    return HardwarePlatform.Gallios;

                return HardwarePlatform.CRSPrototype;
            }

            // Reached only when none of the three sources matches.
            return HardwarePlatform.Unknown;
        }

        // ----------------------------------------------------------------------------------------

        private void LoadSettingsFromCytoString(
            Dictionary<String, IDictionary<String, String>> sections)
        {
            // Every early return below leaves this default instance in place, so a missing or
            // malformed cyto string gives default settings rather than null.
            _Settings = new CrsCytoSettings();

            IDictionary<String, String> section;
            if (!sections.TryGetValue("CYTOSTRING", out section))
                return;

            String value;
            if (!section.TryGetValue("Value", out value))
                return;

            // The value is '*'-separated: field 0 is the hex-encoded settings block and field 1,
            // if present, is the stop time in whole seconds.
            var cytoInfo = value.Split('*');
            if (cytoInfo.Length < 1)
                return;

            double stopTimeSeconds;
            // NumberStyles.Integer accepts only an integer such as "300", which becomes a
            // five-minute TimeSpan. A decimal value fails to parse and leaves StopTime null.
            if (cytoInfo.Length > 1 && Double.TryParse(cytoInfo[1], NumberStyles.Integer,
                    CultureInfo.InvariantCulture, out stopTimeSeconds))
            {
                _StopTime = TimeSpan.FromSeconds(stopTimeSeconds);
            }

            var text = cytoInfo[0];
            // Two hex characters make one byte, so eight characters give four bytes.
            var length = (text.Length + 1) / 2;
            // The buffer is at least the marshalled size of CrsCytoSettings, so PtrToStructure
            // never reads past it. Bytes past the decoded text stay zero, leaving the trailing
            // fields zero.
            var bytes = new Byte[Math.Max(length, Marshal.SizeOf(typeof(CrsCytoSettings)))];
            for (int charIndex = 0, byteIndex = 0; byteIndex < length; byteIndex++)
            {
                Byte byte1;
                // Only the digits 0-9 and the upper-case letters A-F are accepted. Any other
                // character, lower-case hex included, abandons decoding before anything is
                // marshalled.
                if ('0' <= text[charIndex] && text[charIndex] <= '9')
                    byte1 = (Byte)(text[charIndex] - '0');
                else if ('A' <= text[charIndex] && text[charIndex] <= 'F')
                    byte1 = (Byte)(text[charIndex] - 'A' + 10);
                else
                    return;

                // The first character is the high nibble. For "1A", byte1 = 1 * 16 = 16 and byte2
                // = 10, so the stored byte is 26.
                byte1 *= 16;
                charIndex++;

                Byte byte2;
                if ('0' <= text[charIndex] && text[charIndex] <= '9')
                    byte2 = (Byte)(text[charIndex] - '0');
                else if ('A' <= text[charIndex] && text[charIndex] <= 'F')
                    byte2 = (Byte)(text[charIndex] - 'A' + 10);
                else
                    return;

                bytes[byteIndex] = (Byte)(byte1 + byte2);
                charIndex++;
            }

            // The decoded bytes are copied to unmanaged memory so Marshal.PtrToStructure can lay
            // them out as CrsCytoSettings. The finally block frees the memory even if the
            // conversion throws.
            var buffer = Marshal.AllocHGlobal(bytes.Length);
            try
            {
                Marshal.Copy(bytes, 0, buffer, bytes.Length);

                _Settings = (CrsCytoSettings)Marshal.PtrToStructure(buffer,
                    typeof(CrsCytoSettings));
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        // ----------------------------------------------------------------------------------------

        private static List<IGate> LoadGates(Dictionary<String, IDictionary<String, String>> sections)
        {
            var gates = new List<IGate>();

            // Keywords are grouped by gate number. With $G2N and $G2M present, slot 2 gets both
            // values.
            var section = LoadSection(sections, "Gates", _GatesRegex);

            foreach (var pair in section)
            {
                var index = pair.Key;

                // The list is padded so the gate number can be used directly as its index. Slots
                // that no keyword names, including slot 0 when numbering starts at 1, stay blank
                // CXPGate objects.
                while (gates.Count <= index)
                    gates.Add(new CXPGate());

                var gate = (CXPGate)gates[index];
                // GetValue returns null for absent keywords, so each text property is either the
                // raw keyword value or null.
                gate.ColorText = GetValue(pair.Value, "$C");
                gate.FormulaText = GetValue(pair.Value, "$M");
                gate.LogicText = GetValue(pair.Value, "$L");
                gate.NameText = GetValue(pair.Value, "$N");
            }

            return gates;
        }

        // ----------------------------------------------------------------------------------------

        private static readonly Regex _GatesRegex = new Regex(
            @"^([$@])G(\d+)(.*)",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        // ----------------------------------------------------------------------------------------

        private List<IParameter> LoadParameters(
            Dictionary<String, IDictionary<String, String>> sections)
        {
            var parameters = new List<IParameter>();

            // Parameters are read from the setup section named by the cal file entry, the same one
            // used for hardware identification.
            var calFile = sections["File Number : 1"]["Cal File"];
            var section = LoadSection(sections, calFile, _ParametersRegex);

            foreach (var pair in section)
            {
                var index = pair.Key;

                while (parameters.Count <= index)
                {
                    // A number left out, and the unused slot 0, get a parameter with no values.
                    var parameter = new CXPParameter(parameters.Count == index
                        ? pair.Value : new Dictionary<String, String>());

                    // Only the prototype and the newer platform take values from the decoded cyto
                    // settings; parameters for any other platform keep just their keyword values.
                    switch (TargetHardware)
                    {
                        case HardwarePlatform.CRSPrototype:
                        case HardwarePlatform.Gallios:
                            parameter.UpdateFromGalliosCytoString(_Settings);
                            break;
                    }

                    parameters.Add(parameter);
                }
            }

            return parameters;
        }

        // ----------------------------------------------------------------------------------------

        private static readonly Regex _ParametersRegex = new Regex(
            @"^([$@])P(\d+)(.*)",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        // ----------------------------------------------------------------------------------------

        private static List<IPlot> LoadPlots(Dictionary<String, IDictionary<String, String>> sections)
        {
            var plots = new List<IPlot>();

            IDictionary<String, String> section;
            if (!sections.TryGetValue("Plots Section", out section))
                return plots;

            String value;
            if (!section.TryGetValue("NoofPlots", out value))
                return plots;

            // A missing or non-numeric count parses as 0, which gives an empty list.
            var count = ParseInt(value, 0);

            for (var index = 1; index <= count; index++)
            {
                // Plot sections are named "Plot :1" through "Plot :N". A missing one is skipped,
                // so the returned list has no gaps and a plot's list position can differ from its
                // number.
                var sectionName = Invariant.Format("Plot :{0}", index);
                if (!sections.TryGetValue(sectionName, out section))
                    continue;

                plots.Add(new CXPPlot()
                {
                    AttrXText = GetValue(section, "AttrX"),
                    AttrYText = GetValue(section, "AttrY"),
                    GateNumberText = GetValue(section, "Gate Number"),
                    GateStatisticsText = GetValue(section, "ShowPercentInRegion"),
                    IndexText = GetValue(section, "Index"),
                    PlotTypeText = GetValue(section, "Plot Type"),
                    StopCountText = GetValue(section, "Stop Count"),
                    UseAsStopText = GetValue(section, "Use As Stop"),
                    XLabelCaptionText = GetValue(section, "XLabelCaption"),
                    XParameterText = GetValue(section, "X Parameter"),
                    YLabelCaptionText = GetValue(section, "YLabelCaption"),
                    YParameterText = GetValue(section, "Y Parameter"),
                    ShowRegionsText = GetValue(section, "Show Regions")
                });
            }

            return plots;
        }

        // ----------------------------------------------------------------------------------------

        private static List<IPrecedence> LoadPrecedence(
            Dictionary<String, IDictionary<String, String>> sections)
        {
            var precedence = new List<IPrecedence>();

            // Precedence entries come from the "Color8 info" section's $C-numbered keywords and
            // are padded and indexed the same way as gates.
            var section = LoadSection(sections, "Color8 info", _PrecedenceRegex);

            foreach (var pair in section)
            {
                var index = pair.Key;

                while (precedence.Count <= index)
                    precedence.Add(new CXPPrecedence());

                var item = (CXPPrecedence)precedence[index];
                item.ColorText = GetValue(pair.Value, "$C");
                item.NameText = GetValue(pair.Value, "$N");
                item.PointerText = GetValue(pair.Value, "$P");
            }

            return precedence;
        }

        // ----------------------------------------------------------------------------------------

        private static readonly Regex _PrecedenceRegex = new Regex(
            @"^([$@])C(\d+)(.*)",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        // ----------------------------------------------------------------------------------------

        private static List<IRegion> LoadRegions(Dictionary<String, IDictionary<String, String>> sections)
        {
            var regions = new List<IRegion>();

            var section = LoadSection(sections, "Regions", _RegionsRegex);

            foreach (var pair in section)
            {
                // Region numbers are 1-based, unlike gates and precedence: R1 goes to index 0 and
                // R3 to index 2.
                var index = pair.Key - 1;

                while (regions.Count <= index)
                    regions.Add(new CXPRegion());

                // The setters parse as they are assigned, so the order matters: ParameterText sets
                // the axes before PointText, whose setter adjusts the points according to the
                // region type those axes give.
                var region = (CXPRegion)regions[index];
                region.LabelPositionText = GetValue(pair.Value, "$P");
                region.NameText = GetValue(pair.Value, "$N");
                region.ParameterText = GetValue(pair.Value, "$I");
                region.PointText = GetValue(pair.Value, "$W");
                region.QuadrantText = GetValue(pair.Value, "$T");
                region.AutoGateType = GetValue(pair.Value, "@AUTOGATETYPE");
            }

            return regions;
        }

        // ----------------------------------------------------------------------------------------

        private static readonly Regex _RegionsRegex = new Regex(
            @"^([$@])R(\d+)(.*)",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        // ----------------------------------------------------------------------------------------

        private static Dictionary<String, IDictionary<String, String>> LoadSections(String file)
        {
            // Section names are matched case-sensitively.
            var sections = new Dictionary<String, IDictionary<String, String>>(StringComparer.Ordinal);

            // The names listed below are dropped here so the general loop at the end does not load
            // them.
            var sectionNames = new HashSet<String>(IniFile.GetSectionNames(file));
            sectionNames.Remove("ACQ PREFERENCES");
            sectionNames.Remove("File Section");
            sectionNames.RemoveWhere(n => Invariant.StartsWith(n, "FlowPage", true));
            sectionNames.Remove("InstrumentSetup");
            sectionNames.Remove("USER PREFERENCES");

            // Validate the protocol file format.
            if (!sectionNames.Contains("BuildInformation"))
                throw new KaluzaException(FcsMessages.InvalidCxpProtocol());

            // Exactly one file entry is supported; zero, a missing value or more than one throws.
            var fileCount = IniFile.GetInt(file, "File Section", "NoofFiles", 0);
            if (fileCount != 1)
                throw new KaluzaException(FcsMessages.UnexpectedValue("NoofFiles", fileCount));

            var calFile = IniFile.GetString(file, "File Number : 1", "Cal File", "");
            if (calFile.Length <= 0)
                throw new KaluzaException(FcsMessages.MissingCxpSetupSection());

            // These sections are stored as long strings; each is parsed as an FCS text block into
            // a keyword dictionary.
            var otherSectionNames = new[]
            {
                calFile,
                "Statistics",
                "Gates",
                "Regions",
                "Color8 info"
            };

            foreach (var name in otherSectionNames)
            {
                var value = IniFile.GetCxpLongString(file, name);
                // Empty or absent long strings are skipped and their names are left in
                // sectionNames, so the final loop reads them as ordinary INI sections.
                if (String.IsNullOrEmpty(value))
                    continue;

                var block = new FcsTextBlock(Encoding.ASCII.GetBytes(value), false, false);

                sections[name] = block.Dictionary;

                // Removed so the final loop does not overwrite the parsed dictionary with a raw
                // INI read.
                sectionNames.Remove(name);
            }

            // The PARAMETERSTRING and CYTOSTRING sections are special because their
            // values have extended length and are not simple ANSII strings.
            foreach (var name in new[] { "PARAMETERSTRING", "CYTOSTRING" })
            {
                var value = IniFile.GetCxpLongString(file, name);
                if (String.IsNullOrEmpty(value))
                    continue;

                // The raw text is kept whole under a single "Value" key, looked up
                // case-insensitively, for LoadSettingsFromCytoString and the parameter code to
                // decode.
                sections[name] = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);
                sections[name]["Value"] = value;

                sectionNames.Remove(name);
            }

            // The remaining sections are normal INI file sections.
            foreach (var name in sectionNames)
                sections[name] = IniFile.GetSection(file, name);

            return sections;
        }

        // ----------------------------------------------------------------------------------------

        private static IDictionary<Int32, IDictionary<String, String>> LoadSection(
            IDictionary<String, String> section, Regex re)
        {
            // Regroups flat keywords by the number the regex captures. For example, $R1N and $R1W
            // become result[1] with keys $N and $W; keys that do not match are ignored.
            var result = new Dictionary<Int32, IDictionary<String, String>>();
            foreach (var pair in section)
            {
                var match = re.Match(pair.Key);
                if (!match.Success)
                    continue;

                // Group 2 contains only digits because of \d+, so a matched key always has a
                // number to parse.
                var index = Invariant.ParseInt(match.Groups[2].Value);
                var name = match.Groups[1].Value + match.Groups[3].Value;

                IDictionary<String, String> item;
                if (!result.TryGetValue(index, out item))
                {
                    item = new Dictionary<String, String>(StringComparer.Ordinal);
                    result[index] = item;
                }

                // A later key with the same number and name overwrites the earlier value.
                item[name] = pair.Value;
            }

            return result;
        }

        // ----------------------------------------------------------------------------------------

        private static IDictionary<Int32, IDictionary<String, String>> LoadSection(
            Dictionary<String, IDictionary<String, String>> sections, String name, Regex regex)
        {
            IDictionary<String, String> section;
            if (sections.TryGetValue(name, out section))
                return LoadSection(section, regex);

            // A missing section yields an empty map, so the callers return empty lists.
            return new Dictionary<Int32, IDictionary<String, String>>();
        }

        // ----------------------------------------------------------------------------------------

        private static String GetValue(IDictionary<String, String> d, String keyword)
        {
            // Returns null when the keyword is absent, and callers store that null as-is.
            String value = null;
            d.TryGetValue(keyword, out value);
            return value;
        }

        // ----------------------------------------------------------------------------------------

        private static Int32 ParseInt(String text, Int32 def)
        {
            Int32 value;
            // Returns def when the text does not parse, including when it is null.
            if (Invariant.TryParse(text, out value))
                return value;

            return def;
        }

        // ----------------------------------------------------------------------------------------
    }

    // --------------------------------------------------------------------------------------------

    public class CXPRegion : IRegion
    {
        // ----------------------------------------------------------------------------------------

        private String _LabelPositionText;
        /// <summary>
        /// LabelX and LabelY are reset to 0 and filled from LabelPositionText whenever it is
        /// assigned.
        /// </summary>
        private Double _LabelX;
        private Double _LabelY;
        private String _Name;
        private String _NameText;
        private String _ParameterText;
        private String _PointText;
        /// <summary>
        /// Keeps its previous value when a newly assigned QuadrantText does not parse.
        /// </summary>
        private Int32? _QuadrantID;
        private String _QuadrantText;
        private String _AutoGateType; 
        private RegionType _RegionType;
        private Int32? _XParameter;
        private Int32? _YParameter;

        /// <summary>
        /// The list is read-only as a field but cleared and refilled in place by UpdatePoints;
        /// Points hands out this same list.
        /// </summary>
        private readonly List<Point> _Points = new List<Point>();

        // ----------------------------------------------------------------------------------------

        public String LabelPositionText
        {
            get { return _LabelPositionText; }
            set
            {
                _LabelPositionText = value;
                UpdateLabelPosition();
            }
        }

        public Double LabelX
        {
            get { return _LabelX; }
        }

        public Double LabelY
        {
            get { return _LabelY; }
        }

        public String Name
        {
            get { return _Name; }
        }

        public String NameText
        {
            get { return _NameText; }
            set
            {
                _NameText = value;
                UpdateName();
            }
        }

        public String ParameterText
        {
            get { return _ParameterText; }
            set
            {
                _ParameterText = value;
                UpdateParameters();
                UpdateRegionType();
            }
        }

        public IEnumerable<Point> Points
        {
            get { return _Points; }
        }

        public String PointText
        {
            get { return _PointText; }
            set
            {
                _PointText = value;
                UpdatePoints();
                UpdateRegionType();

                // The offset is applied whenever exactly two points are present, whatever their
                // values. For example, a rectangle at (0,0),(0,0) becomes (0,0),(1,1), and a
                // linear region at (5,0),(5,0) becomes (5,0),(6,0).
                if (_Points.Count == 2)
                {
                    var p0 = new Point() { X = _Points[0].X, Y = _Points[0].Y };
                    var p1 = new Point() { X = _Points[1].X, Y = _Points[1].Y };

                    const Double SmallOffset = 1.0;

                    // For some DataExplorer-created gates (early 2009) the coordinates are all
                    // zero which leaves them invisible.
                    switch (_RegionType)
                    {
                        case RegionType.Linear:
                            p1 = new Point() { X = _Points[1].X + SmallOffset, Y = _Points[1].Y };
                            break;

                        case RegionType.Rectangular:
                            p1 = new Point()
                            {
                                X = _Points[1].X + SmallOffset,
                                Y = _Points[1].Y + SmallOffset
                            };
                            break;
                    }

                    // The first point is written back unchanged; only the second moves.
                    _Points[0] = p0;
                    _Points[1] = p1;
                }
            }
        }

        public Int32? QuadrantID
        {
            get { return _QuadrantID; }
        }

        public String QuadrantText
        {
            get { return _QuadrantText; }
            set
            {
                _QuadrantText = value;
                UpdateQuadrant();
                UpdateRegionType();
            }
        }

        public RegionType RegionType
        {
            get { return _RegionType; }
        }

        public Int32? XParameter
        {
            get { return _XParameter; }
        }

        public Int32? YParameter
        {
            get { return _YParameter; }
        }

        public String AutoGateType
        {
            get { return _AutoGateType; }
            set { _AutoGateType = value; }
        }

        // ----------------------------------------------------------------------------------------

        public override String ToString()
        {
            // Produces text such as "R1: Polygonal (5 points)". The name part is omitted when
            // empty, and the point count is added only for polygons.
            var text = new StringBuilder();

            if (!String.IsNullOrEmpty(_Name))
                text.AppendFormat("{0}: ", _Name);

            text.Append(_RegionType);

            switch (_RegionType)
            {
                case RegionType.Polygonal:
                    text.AppendFormat(" ({0} points)", _Points.Count);
                    break;
            }

            return text.ToString();
        }

        // ----------------------------------------------------------------------------------------

        private void UpdateLabelPosition()
        {
            // Reset first, so a null or malformed position leaves the label at (0,0) rather than
            // at an earlier value.
            _LabelX = 0;
            _LabelY = 0;

            if (_LabelPositionText == null)
                return;

            // Exactly two comma-separated numbers are expected. For example, "10.5,20" gives
            // LabelX 10.5 and LabelY 20, and a value that fails to parse leaves both at 0.
            var coordinates = _LabelPositionText.Split(',');
            if (coordinates.Length != 2)
                return;

            Double x;
            Double y;
            if (Invariant.TryParse(coordinates[0], out x) && Invariant.TryParse(coordinates[1], out y))
            {
                _LabelX = x;
                _LabelY = y;
            }
        }

        // ----------------------------------------------------------------------------------------

        private void UpdateName()
        {
            // A null NameText gives a null Name; otherwise surrounding whitespace is trimmed.
            _Name = null;

            if (_NameText == null)
                return;

            _Name = _NameText.Trim();
        }

        // ----------------------------------------------------------------------------------------

        private void UpdateParameters()
        {
            _XParameter = null;
            _YParameter = null;

            var parameterNumbers = new List<Int32>();
            // Entries that do not parse are dropped, so "3,x" yields just one number.
            foreach (var item in (_ParameterText ?? "").Split(','))
            {
                Int32 number;
                if (Invariant.TryParse(item, out number))
                    parameterNumbers.Add(number);
            }

            // More than two parameter numbers leave both axes null, which makes UpdateRegionType
            // report Unknown.
            if (parameterNumbers.Count > 2)
                return;

            // File numbers are 1-based and are stored 0-based: "3,4" gives XParameter 2 and
            // YParameter 3.
            if (parameterNumbers.Count >= 1)
                _XParameter = parameterNumbers[0] - 1;

            if (parameterNumbers.Count >= 2)
                _YParameter = parameterNumbers[1] - 1;
        }

        // ----------------------------------------------------------------------------------------

        private void UpdatePoints()
        {
            _Points.Clear();

            // Points are ';'-separated "x,y" pairs. For example, "1,2;3,4" gives two points, and a
            // segment that does not yield exactly two numbers, such as "1,2,3", is skipped.
            foreach (var text in (_PointText ?? "").Split(';'))
            {
                var numbers = new List<Double>();
                foreach (var number in (text ?? "").Split(','))
                {
                    Double d;
                    if (Invariant.TryParse(number, out d))
                        numbers.Add(d);
                }

                if (numbers.Count != 2)
                    continue;

                _Points.Add(new Point() { X = numbers[0], Y = numbers[1] });
            }
        }

        // ----------------------------------------------------------------------------------------

        private void UpdateQuadrant()
        {
            Int32 value;
            // A value that does not parse, null included, leaves any previous QuadrantID in place.
            if (Invariant.TryParse(_QuadrantText, out value))
                _QuadrantID = value;
        }

        // ----------------------------------------------------------------------------------------

        private void UpdateRegionType()
        {
            // It is recomputed after each of the three setters because it depends on both the axes
            // and the points. One axis with two points of equal Y is Linear. Two axes with two
            // points is Rectangular, and with three or more it is Polygonal. Every other
            // combination stays Unknown.
            _RegionType = RegionType.Unknown;
            if (_XParameter.HasValue && !_YParameter.HasValue)
            {
                if (_Points.Count == 2 && _Points[0].Y == _Points[1].Y)
                {
                    _RegionType = RegionType.Linear;
                    return;
                }
            }
            else if (_XParameter.HasValue && _YParameter.HasValue)
            {
                if (_Points.Count == 2)
                {
                    _RegionType = RegionType.Rectangular;
                    return;
                }

                if (_Points.Count > 2)
                {
                    _RegionType = RegionType.Polygonal;
                    return;
                }
            }
        }

        // ----------------------------------------------------------------------------------------
    }

    // --------------------------------------------------------------------------------------------
}
