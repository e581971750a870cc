/*
 * Rebuilds an Analysis model, down to worklist entries with their data sets, protocols, gates,
 * sheets and compensation, from a serialized element stream read through the shared Serializer.
 * Analysis stores the serializer in a field and then descends through Worklist, WorklistEntry,
 * DataSet and Protocol. Each reader takes its element's attributes before ReadStartElement and
 * reads its children afterwards in one fixed order. The generic Element and Collection helpers
 * drive the loops over repeated children, dispatching through TagHandler entries. Lookups go by
 * name or index into parts already loaded, so reading order matters: detectors and measurements
 * come before gates, and gates come before constraints and sheets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Implements ISerializerLoad with one public entry point, Analysis. Every other member is a
    /// private reader working on the serializer held in _Serializer, and maps single-letter element
    /// names, attribute names and positional letter codes onto model types.
    /// </summary>
    internal class Load197 : ISerializerLoad
    {
        /// <summary>
        /// Set by Analysis before any other reader runs. Every private method reads through it, so
        /// the readers only work during a call to Analysis.
        /// </summary>
        private Serializer _Serializer;

        /// <summary>
        /// Clears the control-number cache first, because WorklistEntry fills it through
        /// LoadUtilities.StoreControlNumber during this load. The "U" attribute is taken before
        /// ReadStartElement, the pattern every reader here follows, because that call consumes the
        /// start tag that carries the attributes.
        /// </summary>
        public void Analysis(Serializer serializer, Analysis value)
        {
            LoadUtilities.ClearControlNumberCache();

            this._Serializer = serializer;

            this.AnalysisEnum("U", value);

            this._Serializer.ReadStartElement("Analysis");

            // The root holds a single Worklist element. Its entries recurse into nested worklists
            // through WorklistEntry.
            this.Worklist("Worklist", value.Worklist);

            this._Serializer.ReadEndElement();
        }

        /// <summary>
        /// The first character of the "U" code selects the compensation mode: 'A', 'N' or 'Q'. An
        /// empty code or any other letter leaves CompensationMode unchanged.
        /// </summary>
        private void AnalysisEnum(string tag, Analysis value)
        {
            string attributeValue = this._Serializer.GetAttribute(tag);

            if (attributeValue.Length >= 1)
            {
                switch (attributeValue[0])
                {
                    case 'A':
                        value.CompensationMode = CompensationMode.Autocompensation;
                        break;

                    case 'N':
                        value.CompensationMode = CompensationMode.None;
                        break;

                    case 'Q':
                        value.CompensationMode = CompensationMode.QuickCompensation;
                        break;
                }
            }
        }

        /// <summary>
        /// The annotation is appended before any parsing, so a failure below leaves a partly filled
        /// annotation in the list. Attribute "E" carries two corner points as "x0,y0;x1,y1":
        /// "10,20;30,40" sets X0=10, Y0=20, X1=30 and Y1=40. A locus without exactly one ';', or a
        /// point without exactly one ',', throws NotSupportedException.
        /// </summary>
        private void Annotation(string tag, AnnotationList value)
        {
            Annotation item = value.Add();

            string locus = this._Serializer.GetAttribute("E");

            // Flags are hexadecimal text, so "1A" gives 26.
            item.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
            item.TextFormat.Canonical = this._Serializer.GetAttribute("M");

            string[] parts = locus.Split(';');

            if (parts.Length != 2)
            {
                throw new NotSupportedException("bad annotation");
            }

            string[] point0 = parts[0].Split(',');

            if (point0.Length != 2)
            {
                throw new NotSupportedException("bad annotation");
            }

            string[] point1 = parts[1].Split(',');

            if (point1.Length != 2)
            {
                throw new NotSupportedException("bad annotation");
            }

            // Numbers are parsed with the invariant culture, so '.' is the decimal separator
            // whatever the machine's locale is.
            item.X0 = double.Parse(point0[0], CultureInfo.InvariantCulture);
            item.X1 = double.Parse(point1[0], CultureInfo.InvariantCulture);
            item.Y0 = double.Parse(point0[1], CultureInfo.InvariantCulture);
            item.Y1 = double.Parse(point1[1], CultureInfo.InvariantCulture);

            // The annotation text is the element's own content. It is read last because String
            // consumes the element whose attributes were read above.
            item.Text = this.String(tag);

            // When the stream has no application state, selection is cleared, so a loaded
            // annotation does not start out selected.
            if (!this._Serializer.IncludeAppState)
            {
                item.IsSelected = false;
            }
        }

        /// <summary>
        /// Each "Value" child goes into the next slot of the Autofluorescence item, starting at 0,
        /// so three values fill indexes 0, 1 and 2. Every call of the handler within this element
        /// shares the captured index.
        /// </summary>
        private void Autofluorescence(string tag, Autofluorescence item)
        {
            int index = 0;

            this.Element(tag, TagHandler.Add("Value", (a) => item[index++] = this.Double(a)));
        }

        /// <summary>
        /// Maps a one-letter bin scale code. Any letter other than 'C' or 'P' falls back to Count
        /// instead of throwing.
        /// </summary>
        private static BinScale BinScaleEnum(char value)
        {
            switch (value)
            {
                case 'C':
                    return BinScale.Count;

                case 'P':
                    return BinScale.Percent;

                default:
                    return BinScale.Count;
            }
        }

        /// <summary>
        /// Unlike the inline flag reads elsewhere, a missing flags attribute is an error here:
        /// InvalidOperationException is thrown before any parsing. The value is hexadecimal.
        /// </summary>
        private void BitField(string tag, BitField bits)
        {
            if (!this._Serializer.HasAttribute(tag))
            {
                throw new InvalidOperationException("unable to deserialize flags");
            }

            bits.Value = Convert.ToInt32(this._Serializer.GetAttribute(tag), 16);
        }

        /// <summary>
        /// bool.Parse accepts "True" or "false" in any letter case. A missing element gives null
        /// from String, which then raises ArgumentNullException.
        /// </summary>
        private bool Boolean(string tag)
        {
            return bool.Parse(this.String(tag));
        }

        /// <summary>
        /// Values outside 0 to 255 make byte.Parse throw OverflowException.
        /// </summary>
        private byte Byte(string tag)
        {
            return byte.Parse(this.String(tag), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Unknown chart codes fall back to Line.
        /// </summary>
        private static ChartType ChartTypeEnum(char value)
        {
            switch (value)
            {
                case 'B':
                    return ChartType.Bar;

                case 'L':
                    return ChartType.Line;

                default:
                    return ChartType.Line;
            }
        }

        /// <summary>
        /// Matches the whole attribute text, not just its first letter. "Sub", "S" and "L" are
        /// accepted; anything else, null included, throws NotSupportedException.
        /// </summary>
        private static ParticleSize ParticleSizeEnum(string value)
        {
            switch (value)
            {
                case "Sub":
                    return ParticleSize.Submicron;

                case "S":
                    return ParticleSize.Small;

                case "L":
                    return ParticleSize.Large;
            }

            throw new NotSupportedException("unknown particle size");
        }

        /// <summary>
        /// The list is cleared first, so a missing "B" attribute leaves it empty. The attribute is
        /// a comma-separated list of "threshold:pattern" pairs with a hexadecimal threshold:
        /// "FF:S00FF00" adds threshold 255 with a solid pattern of colour 0x00FF00. A pair whose
        /// pattern part is shorter than two characters, and so carries no colour digits, throws
        /// NotSupportedException.
        /// </summary>
        private void ColorBandList(string tag, ColorBandList value)
        {
            value.Clear();

            if (this._Serializer.HasAttribute(tag))
            {
                string bands = this._Serializer.GetAttribute(tag);

                foreach (string item in bands.Split(','))
                {
                    string[] parts = item.Split(':');

                    if (parts.Length != 2 || parts[1].Length < 2)
                    {
                        throw new NotSupportedException("bad color band");
                    }

                    value.Add(new ColorBand() { Color = ColorPattern(parts[1]), Threshold = Convert.ToInt32(parts[0], 16) });
                }
            }
        }

        /// <summary>
        /// Unknown colour mode letters fall back to Solid.
        /// </summary>
        private static ColorMode ColorModeEnum(char value)
        {
            switch (value)
            {
                case 'D':
                    return ColorMode.Density;

                case 'E':
                    return ColorMode.Event;

                case 'S':
                    return ColorMode.Solid;

                default:
                    return ColorMode.Solid;
            }
        }

        /// <summary>
        /// An absent or empty pattern string gives a default ColorPattern rather than null.
        /// </summary>
        private static ColorPattern ColorPattern(string value)
        {
            return NullableColorPattern(value) ?? new ColorPattern();
        }

        /// <summary>
        /// Element handler for repeated pattern children: each child's text becomes one appended
        /// pattern.
        /// </summary>
        private void ColorPattern(string tag, IList<ColorPattern> value)
        {
            value.Add(ColorPattern(this.String(tag)));
        }

        /// <summary>
        /// Autofluorescence and Spillover must appear in this order inside the compensation
        /// element.
        /// </summary>
        private void Compensation(ListmodeCompensation value)
        {
            this.Autofluorescence("Autofluorescence", value.Autofluorescence);
            this.Spillover("Spillover", value.Spillover);
        }

        /// <summary>
        /// Appends the data set entry, takes its hexadecimal flags from "F", then reads the title
        /// from child "T".
        /// </summary>
        private void CorrelationDataSet(string tag, CorrelationDataSetCollection value)
        {
            CorrelationDataSet item = value.Add();

            item.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);

            this._Serializer.ReadStartElement(tag);

            item.Title = this.String("T");

            this._Serializer.ReadEndElement();
        }

        /// <summary>
        /// Before the start tag is consumed, this reads attribute "G" (the input gate name, kept as
        /// text), the optional "M" (the measurement name, null when absent) and the required "S"
        /// (the scale code, which throws when missing or unknown).
        /// </summary>
        private void CorrelationSeries(string tag, CorrelationSeriesCollection value)
        {
            CorrelationSeries item = value.Add();

            item.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
            item.InputGate = this._Serializer.GetAttribute("G");
            item.Measurement = this._Serializer.HasAttribute("M") ? this._Serializer.GetAttribute("M") : null;
            item.Scale = Load197.ScaleEnum(this._Serializer.GetAttribute("S"));

            this._Serializer.ReadStartElement(tag);

            item.Title = this.String("T");
            item.LineColor = ColorPattern(this.String("LineColor"));

            this._Serializer.ReadEndElement();
        }

        /// <summary>
        /// Fills an existing correlation sheet item. Geometry and flags come from attributes. The
        /// children are then read in a fixed order: annotations, axis format, title, formats, data
        /// sets, series, normalization reference, axis label and Y bounds. Each list is cleared
        /// before its children are appended.
        /// </summary>
        private void CorrelationSheetItem(string tag, CorrelationSheetItem value)
        {
            value.CanonicalGeometry = this._Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);

            this.CorrelationSheetItemEnum("U", value);

            this._Serializer.ReadStartElement(tag);

            this.Element("A", value.Annotations, "A", this.Annotation, (a) => a.Clear());
            value.AxisFormat.Canonical = this.String("AM");
            value.Title = this.String("T");
            value.TitleFormat.Canonical = this.String("TM");
            value.TextFormat.Canonical = this.String("TextM");
            this.Element("CorrelationDataSets", value.CorrelationDataSets, "DataSet", this.CorrelationDataSet, (a) => a.Clear());
            this.Element("CorrelationSeries", value.CorrelationSeries, "Series", this.CorrelationSeries, (a) => a.Clear());
            // Int, like the Double calls below, throws when its element is missing, so these four
            // children are required.
            value.NormalizationReferenceIndex = this.Int("NormalizationReferenceIndex");
            value.XAxisLabel = this.String("XAxisLabel");
            value.YAxisMaximum = this.Double("YAxisMaximum");
            value.YAxisMinimum = this.Double("YAxisMinimum");

            this._Serializer.ReadEndElement();

            if (!this._Serializer.IncludeAppState)
            {
                value.IsSelected = false;
            }
        }

        /// <summary>
        /// The "U" code is positional: character 0 is the chart type, 1 the statistic, 2 the
        /// normalization method and 3 the Y axis scale. "BVRP" gives Bar, CV, ReferenceDataSet and
        /// Percent. A shorter code leaves the later properties unchanged.
        /// </summary>
        private void CorrelationSheetItemEnum(string tag, CorrelationSheetItem value)
        {
            string attributeValue = this._Serializer.GetAttribute(tag);

            if (attributeValue.Length >= 1)
            {
                value.ChartType = ChartTypeEnum(attributeValue[0]);
            }

            if (attributeValue.Length >= 2)
            {
                value.CorrelationStatistic = Load197.CorrelationStatisticEnum(attributeValue[1]);
            }

            if (attributeValue.Length >= 3)
            {
                value.NormalizationMethod = Load197.NormalizationMethodEnum(attributeValue[2]);
            }

            if (attributeValue.Length >= 4)
            {
                value.YAxisScale = Load197.BinScaleEnum(attributeValue[3]);
            }
        }

        /// <summary>
        /// Letters map to statistics as listed. Any letter not listed becomes ArithmeticMean.
        /// </summary>
        private static CorrelationStatistic CorrelationStatisticEnum(char value)
        {
            switch (value)
            {
                case 'A':
                    return CorrelationStatistic.ArithmeticMean;

                case 'C':
                    return CorrelationStatistic.Count;

                case 'V':
                    return CorrelationStatistic.CV;

                case 'G':
                    return CorrelationStatistic.GeometricMean;

                case 'H':
                    return CorrelationStatistic.HPCV;

                case 'X':
                    return CorrelationStatistic.Maximum;

                case 'D':
                    return CorrelationStatistic.Median;

                case 'N':
                    return CorrelationStatistic.Minimum;

                case 'M':
                    return CorrelationStatistic.Mode;

                case 'E':
                    return CorrelationStatistic.PercentGated;

                case 'T':
                    return CorrelationStatistic.PercentTotal;

                case 'S':
                    return CorrelationStatistic.StdDev;

                default:
                    return CorrelationStatistic.ArithmeticMean;
            }
        }

        /// <summary>
        /// The column is created from the name in attribute "N", and its "U" code is applied before
        /// the children are read. SetSourceIndexes takes the data set index first, even though the
        /// column index is read first.
        /// </summary>
        private void DataColumn(string tag, DataColumnList value)
        {
            DataColumn item = value.Add(this._Serializer.GetAttribute("N"));

            this.DataColumnEnum("U", item);

            this._Serializer.ReadStartElement(tag);

            item.Description = this.String("Description");
            item.Detector = this.String("Detector");
            item.SetGain(this.Double("Gain"));
            item.HighBits = this.Int("HighBits");
            item.SetLogBase(this.Double("LogBase"));
            item.SetLogDecades(this.Double("LogDecades"));
            item.SetMaximumValue(this.Double("MaximumValue"));
            item.SetOriginalName(this.String("OriginalName"));
            item.SetRange(this.Double("Range"));

            int sourceColumn = this.Int("SourceColumnIndex");
            int sourceSet = this.Int("SourceDataSetIndex");
            item.SetSourceIndexes(sourceSet, sourceColumn);

            item.SetVoltage(this.Double("Voltage"));

            this._Serializer.ReadEndElement();
        }

        /// <summary>
        /// Positional "U" code: character 0 is the scale, 1 the signal measurement, 2 the source
        /// type and 3 the column state. "OAFV" gives Logarithmic, Area, Fluorescence and Visible.
        /// An unrecognised letter leaves the matching property unchanged.
        /// </summary>
        private void DataColumnEnum(string tag, DataColumn value)
        {
            string attributeValue = this._Serializer.GetAttribute(tag);

            if (attributeValue.Length >= 1)
            {
                switch (attributeValue[0])
                {
                    case 'I':
                        value.SetScale(Scale.Linear);
                        break;

                    case 'O':
                        value.SetScale(Scale.Logarithmic);
                        break;

                    case 'U':
                        value.SetScale(Scale.Logicle);
                        break;
                }
            }

            if (attributeValue.Length >= 2)
            {
                switch (attributeValue[1])
                {
                    case 'A':
                        value.SignalMeasurement = SignalMeasurement.Area;

                        break;

                    case 'H':
                        value.SignalMeasurement = SignalMeasurement.Height;

                        break;

                    case 'W':
                        value.SignalMeasurement = SignalMeasurement.Width;

                        break;

                    case 'T':
                        value.SignalMeasurement = SignalMeasurement.Time;

                        break;

                    case 'U':
                        value.SignalMeasurement = SignalMeasurement.Unknown;

                        break;
                }
            }

            if (attributeValue.Length >= 3)
            {
                switch (attributeValue[2])
                {
                    case 'F':
                        value.SourceType = SourceType.Fluorescence;

                        break;

                    case 'R':
                        value.SourceType = SourceType.Ratio;

                        break;

                    case 'S':
                        value.SourceType = SourceType.Scatter;

                        break;

                    case 'T':
                        value.SourceType = SourceType.Time;

                        break;

                    case 'U':
                        value.SourceType = SourceType.Unknown;

                        break;
                }
            }

            if (attributeValue.Length >= 4)
            {
                switch (attributeValue[3])
                {
                    case 'C':
                        value.State = DataColumnState.Compensation;

                        break;

                    // A disabled column goes through SetDisabled rather than an assignment to
                    // State, unlike the other three states.
                    case 'D':
                        value.SetDisabled();

                        break;

                    case 'H':
                        value.State = DataColumnState.Hidden;

                        break;

                    case 'V':
                        value.State = DataColumnState.Visible;

                        break;
                }
            }
        }

        /// <summary>
        /// Reads one segment entry: index "I", optional title "T", and "N" naming the cached source
        /// data. When a "Session" GUID is present, the source is looked up in that session's
        /// FileCache; otherwise the serializer's own cache is searched. Either way a copy is
        /// acquired into the serializer's cache and registered with AddCacheItem. A missing session
        /// cache, or a null copy, throws KaluzaException.
        /// </summary>
        private void DataSegmentListItem(string tag, DataSegmentList value)
        {
            int index = int.Parse(this._Serializer.GetAttribute("I"), CultureInfo.InvariantCulture);

            string title = this._Serializer.HasAttribute("T") ? this._Serializer.GetAttribute("T") : null;

            Guid session = System.Guid.Empty;

            if (this._Serializer.HasAttribute("Session"))
            {
                session = new Guid(this._Serializer.GetAttribute("Session"));
            }

            var cache = this._Serializer.Cache;
            if (session != System.Guid.Empty)
            {
                cache = FileCache.FindCache(session);

                if (cache == null)
                {
                    throw new KaluzaException(ModelMessages.OriginalDataSetNotAvailable());
                }
            }

            var source = this._Serializer.Cache.AcquireCopy(cache.Find(this._Serializer.GetAttribute("N")));

            if (source == null)
            {
                throw new KaluzaException(ModelMessages.OriginalDataSetNotAvailable());
            }

            this._Serializer.AddCacheItem(source);

            var item = value.Add(title, source, index);

            // Bounds left from earlier state are cleared, so only the "Lower" and "Upper" pairs
            // read below apply.
            item.ClearLowerBounds();
            item.ClearUpperBounds();

            // Captured before ReadStartElement, because once the start tag is consumed the flag no
            // longer describes this element. An empty element has no end tag, so ReadEndElement is
            // skipped for it.
            bool isEmptyElement = this._Serializer.IsEmptyElement;

            this._Serializer.ReadStartElement(tag);

            if (!isEmptyElement)
            {
                this.IntDoublePairs("Lower", item.SetLowerBound);
                this.IntDoublePairs("Upper", item.SetUpperBound);

                this._Serializer.ReadEndElement();
            }
        }

        /// <summary>
        /// Reads the data set in this order: display formula "K" and name "N" from attributes, then
        /// Columns, optional EngineID, Metadata, Pad, Segments, SignalPriority and
        /// SourceCompensation. Columns, metadata and segments are cleared before their children are
        /// added.
        /// </summary>
        private void DataSet(string tag, DataSet value)
        {
            value.DisplayFormula = this._Serializer.GetAttribute("K");
            value.Name = this._Serializer.GetAttribute("N");

            this._Serializer.ReadStartElement(tag);

            this.Element("Columns", value.Columns, "Column", this.DataColumn, (a) => a.Clear());

            // EngineID is present only when application state was written. Without it, the
            // property keeps its current value.
            if (this._Serializer.IncludeAppState)
            {
                value.EngineID = this.NullableInt("EngineID");
            }

            this.Element("Metadata", value.Metadata, "Entry", this.MetadataCollectionItem, (a) => a.Clear());

            // Pad is null when its element is missing or empty.
            value.Pad = this.NullableDouble("Pad");

            this.Element("Segments", value.Segments, "Segment", this.DataSegmentListItem, (a) => a.Clear());

            // SignalPriority is required, since its start tag is read unconditionally. Each
            // "Signal" child holds one letter code such as "A" or "H", and the collected order is
            // handed over as an array.
            var priority = new List<SignalMeasurement>();
            this._Serializer.ReadStartElement("SignalPriority");
            while (this._Serializer.IsStartElement("Signal"))
            {
                this._Serializer.ReadStartElement("Signal");
                priority.Add(Load197.SignalMeasurementEnum(this._Serializer.ReadString()));
                this._Serializer.ReadEndElement();
            }

            this._Serializer.ReadEndElement();

            value.SetSignalPriority(priority.ToArray());

            this.Element("SourceCompensation", value.SourceCompensation, this.Compensation);

            this._Serializer.ReadEndElement();
        }

        /// <summary>
        /// The attribute text is an integer index into the protocol's DataSetRefs. Non-numeric text
        /// makes int.Parse throw.
        /// </summary>
        private DataSetRef DataSetRef(string tag, Protocol protocol)
        {
            string text = this._Serializer.GetAttribute(tag);

            return protocol.DataSetRefs.Find(int.Parse(text, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Parsed with the invariant culture, so the stored text must follow that culture's date
        /// layout.
        /// </summary>
        private DateTime DateTime(string tag)
        {
            return System.DateTime.Parse(this.String(tag), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Besides geometry and flags, this item carries its text format in attribute "M". The
        /// children are read in a fixed order ending with LastUpdate, which is required.
        /// </summary>
        private void DateTimeSheetItem(string tag, DateTimeSheetItem value)
        {
            value.CanonicalGeometry = this._Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
            value.TextFormat.Canonical = this._Serializer.GetAttribute("M");

            this.DateTimeSheetItemEnum("U", value);

            this._Serializer.ReadStartElement(tag);

            value.AxisFormat.Canonical = this.String("AM");
            value.Title = this.String("T");
            value.TitleFormat.Canonical = this.String("TM");
            value.TextFormat.Canonical = this.String("TextM");
            value.LastUpdate = this.DateTime("LastUpdate");

            this._Serializer.ReadEndElement();

            if (!this._Serializer.IncludeAppState)
            {
                value.IsSelected = false;
            }
        }

        /// <summary>
        /// Only the first character of "U" is used. 'K', 'L', 'R', 'S' or 'T' selects the date-time
        /// format; anything else leaves it unchanged.
        /// </summary>
        private void DateTimeSheetItemEnum(string tag, DateTimeSheetItem value)
        {
            string attributeValue = this._Serializer.GetAttribute(tag);

            if (attributeValue.Length >= 1)
            {
                switch (attributeValue[0])
                {
                    case 'K':
                        value.DateTimeFormat = DateTimeFormat.LongDate;
                        break;

                    case 'L':
                        value.DateTimeFormat = DateTimeFormat.LongDateTime;
                        break;

                    case 'R':
                        value.DateTimeFormat = DateTimeFormat.ShortDate;
                        break;

                    case 'S':
                        value.DateTimeFormat = DateTimeFormat.ShortDateTime;
                        break;

                    case 'T':
                        value.DateTimeFormat = DateTimeFormat.Time;
                        break;
                }
            }
        }

        private decimal Decimal(string tag)
        {
            return decimal.Parse(this.String(tag), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Detectors are keyed by the name in "N". An existing detector is reused and only its
        /// source type is updated; otherwise a new detector is added with the "ST" source type,
        /// which throws when missing or unknown. Gain and Voltage are required children.
        /// </summary>
        private void Detector(string tag, Protocol value)
        {
            string name = this._Serializer.GetAttribute("N");
            SourceType sourceType = Load197.SourceTypeEnum(this._Serializer.GetAttribute("ST"));

            Detector item = value.Detectors[name];

            if (item == null)
            {
                item = value.AddDetector(name, sourceType);
            }
            else
            {
                item.SourceType = sourceType;
            }

            this._Serializer.ReadStartElement(tag);

            item.SetDescriptionCore(this.String("Description"));
            item.Gain = this.Decimal("Gain");
            item.Voltage = this.Int("Voltage");

            this._Serializer.ReadEndElement();
        }

        /// <summary>
        /// Reads compensation state in a fixed sequence: the required Frozen flag, an optional
        /// compensated-detector list, the AF and S sections, then optional Revision, AFVector,
        /// SpilloverMatrix and SpilloverMap. Invalidate is always called at the end, whether or not
        /// runtime state was restored.
        /// </summary>
        private void DetectorCompensation(string tag, DetectorCompensation value)
        {
            this._Serializer.ReadStartElement(tag);

            if (this.Boolean("Frozen"))
            {
                value.Freeze();
            }

            // The "size" attribute caps how many "D" children are read, and reading also stops
            // early when the next element is not "D". A size of 0 is taken to mean an empty
            // element, so no end tag is read for it.
            if (this._Serializer.IsStartElement("CompensatedDetectors"))
            {
                int count = this.IntAttribute("size");
                var detectorList = new List<string>();

                this._Serializer.ReadStartElement("CompensatedDetectors");
                for (int i = 0; i < count && this._Serializer.IsStartElement("D"); i++)
                {
                    detectorList.Add(this.String("D"));
                }

                if (count > 0)
                {
                    this._Serializer.ReadEndElement();
                }

                string[] detectors = detectorList.ToArray();

                value.UpdateDetectors(detectors);
            }

            // AF holds a "DA" default value and "AV" entries whose detector name and value sit in
            // attributes "D" and "V". Each AV is consumed with ReadStartElement alone, so it must
            // be an empty element.
            this.Element(
                "AF",

                TagHandler.Add("DA", (defaultAF) => value.DefaultAutofluorescence = this.Double(defaultAF)),

                TagHandler.Add(
                    "AV",

                    (autofluorescence) =>
                    {
                        string detector = this._Serializer.GetAttribute("D");
                        double afValue = this.DoubleAttribute("V");

                        this._Serializer.ReadStartElement("AV");

                        value.Autofluorescence[detector] = afValue;
                    })
                        );

            // Spillover entries "SV" are keyed by source detector "S" and component "C", with the
            // coefficient in "V". Like AV, each SV must be an empty element.
            this.Element(
                "S",

                TagHandler.Add(
                    "SV",

                    (spillover) =>
                    {
                        string source = this._Serializer.GetAttribute("S");
                        string component = this._Serializer.GetAttribute("C");
                        double spilloverValue = this.DoubleAttribute("V");

                        this._Serializer.ReadStartElement("SV");

                        value.Spillover[source, component] = spilloverValue;
                    })
                    );

            // These stay null when their elements are absent, and revision stays 0.
            int revision = 0;
            double[] afVector = null;
            double[,] spilloverMatrix = null;
            int[,] spilloverMap = null;

            if (this._Serializer.IsStartElement("Revision"))
            {
                revision = this.Int("Revision");
            }

            // Exactly "size" AV children are read, so a stream with fewer children than declared
            // makes Double throw on the missing element.
            if (this._Serializer.IsStartElement("AFVector"))
            {
                int count = this.IntAttribute("size");

                var afValues = new List<double>();

                this._Serializer.ReadStartElement("AFVector");

                for (int i = 0; i < count; i++)
                {
                    afValues.Add(this.Double("AV"));
                }

                if (count > 0)
                {
                    this._Serializer.ReadEndElement();
                }

                afVector = new double[count];
                afValues.CopyTo(afVector);
            }

            if (this._Serializer.IsStartElement("SpilloverMatrix"))
            {
                int count = this.IntAttribute("size");

                var matrixValues = new List<double>();

                this._Serializer.ReadStartElement("SpilloverMatrix");

                // The matrix is stored flattened row by row. With size 2, the four SV values fill
                // [0,0], [0,1], [1,0] and [1,1] in that order.
                for (int j = 0; j < count; j++)
                {
                    for (int i = 0; i < count; i++)
                    {
                        matrixValues.Add(this.Double("SV"));
                    }
                }

                if (count > 0)
                {
                    this._Serializer.ReadEndElement();
                }

                spilloverMatrix = new double[count, count];

                int k = 0;
                for (int j = 0; j < count; j++)
                {
                    for (int i = 0; i < count; i++)
                    {
                        spilloverMatrix[j, i] = matrixValues[k++];
                    }
                }
            }

            // The map uses the same row-by-row layout as the matrix, holding integer SM values.
            if (this._Serializer.IsStartElement("SpilloverMap"))
            {
                int count = this.IntAttribute("size");

                var mapValues = new List<int>();

                this._Serializer.ReadStartElement("SpilloverMap");

                for (int j = 0; j < count; j++)
                {
                    for (int i = 0; i < count; i++)
                    {
                        mapValues.Add(this.Int("SM"));
                    }
                }

                if (count > 0)
                {
                    this._Serializer.ReadEndElement();
                }

                spilloverMap = new int[count, count];

                int k = 0;
                for (int j = 0; j < count; j++)
                {
                    for (int i = 0; i < count; i++)
                    {
                        spilloverMap[j, i] = mapValues[k++];
                    }
                }
            }

            // Runtime state is restored only when the vector, the matrix and the map were all
            // present. Any partial set is ignored.
            if (afVector != null && spilloverMatrix != null && spilloverMap != null)
            {
                value.UpdateRuntimeState(revision, afVector, spilloverMatrix, spilloverMap);
            }

            value.Invalidate();

            this._Serializer.ReadEndElement();
        }

        /// <summary>
        /// Parses a required child element as a double. A missing element gives null from String
        /// and then an ArgumentNullException.
        /// </summary>
        private double Double(string tag)
        {
            return double.Parse(this.String(tag), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads a double directly from an attribute of the current start tag, so it must run
        /// before that tag is consumed.
        /// </summary>
        private double DoubleAttribute(string attributeName)
        {
            return double.Parse(this._Serializer.GetAttribute(attributeName), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Whole-text match like ParticleSizeEnum: "L", "M" or "H" are accepted and anything else
        /// throws.
        /// </summary>
        private static FlowRate FlowRateEnum(string value)
        {
            switch (value)
            {
                case "L":
                    return FlowRate.Low;

                case "M":
                    return FlowRate.Medium;

                case "H":
                    return FlowRate.High;
            }

            throw new NotSupportedException("unknown flow rate");
        }

        /// <summary>
        /// Resolves four corner gates from attribute pairs, a data set index and a gate name such
        /// as "LLJ" and "LLG", and casts each to T. A missing attribute, an unknown data set or
        /// gate, or a gate of another type gives null and throws naming that corner. The action
        /// runs before the start tag is consumed and no end tag is read, so the constraint element
        /// must be empty.
        /// </summary>
        private void FourPartConstraint<T>(string tag, GateConstraintCollection value, Action<T, T, T, T> action)
            where T : Gate
        {
            GateList gates = value.Owner.Gates;
            DataSetRefCollection sets = gates.Owner.DataSetRefs;

            T lowerLeft = this.FourPartMember("LLJ", "LLG", gates, sets) as T;
            T lowerRight = this.FourPartMember("LRJ", "LRG", gates, sets) as T;
            T upperLeft = this.FourPartMember("ULJ", "ULG", gates, sets) as T;
            T upperRight = this.FourPartMember("URJ", "URG", gates, sets) as T;

            if (lowerLeft == null)
            {
                throw new NotSupportedException("cannot find a valid lower left gate");
            }

            if (lowerRight == null)
            {
                throw new NotSupportedException("cannot find a valid lower right gate");
            }

            if (upperLeft == null)
            {
                throw new NotSupportedException("cannot find a valid upper left gate");
            }

            if (upperRight == null)
            {
                throw new NotSupportedException("cannot find a valid upper right gate");
            }

            action(lowerLeft, lowerRight, upperLeft, upperRight);

            this._Serializer.ReadStartElement(tag);
        }

        /// <summary>
        /// Returns null instead of throwing when either attribute is missing, the index is not an
        /// integer or the data set is unknown. The caller turns null into an error.
        /// </summary>
        private Gate FourPartMember(string ds, string name, GateList gates, DataSetRefCollection refs)
        {
            if (!this._Serializer.HasAttribute(ds))
            {
                return null;
            }

            if (!this._Serializer.HasAttribute(name))
            {
                return null;
            }

            var textDS = this._Serializer.GetAttribute(ds);
            var textName = this._Serializer.GetAttribute(name);

            int index = 0;

            if (!Invariant.TryParse(textDS, out index))
            {
                return null;
            }

            var currentSet = refs.Find(index);
            if (currentSet == null)
            {
                return null;
            }

            return gates.Find(currentSet, textName);
        }

        /// <summary>
        /// Makes sure the protocol has acquisition settings; when CreateAcquisitionSettings returns
        /// false, the existing settings are reset before being filled. Particle size, flags and
        /// flow rate come from attributes, and each throws when missing or unknown. The children
        /// follow after that.
        /// </summary>
        private void GalliosAcquisitionSettings(string tag, Protocol protocol)
        {
            if (!protocol.CreateAcquisitionSettings())
            {
                protocol.AcquisitionSettings.Reset();
            }

            GalliosAcquisitionSettings item = protocol.AcquisitionSettings;

            item.ParticleSize = Load197.ParticleSizeEnum(this._Serializer.GetAttribute("PS"));

            this.BitField("F", item.BitField);

            item.FlowRate = Load197.FlowRateEnum(this._Serializer.GetAttribute("FR"));

            this._Serializer.ReadStartElement(tag);

            item.DiscriminatorDetectorName = this.String("DD");
            item.DiscriminatorValue = this.Int("DV");
            // EM lists enabled measurements by name. Each one must already exist in the protocol.
            this.Element("EM", item, "M", this.MeasurementRef);
            item.StopCount = this.Int("SC");
            // StopGate is null when the SG element is absent.
            item.StopGate = this.GateRef("SG", item.Protocol);
            // The TimeSpan text uses the invariant culture, for example "00:05:00" for five
            // minutes.
            item.StopTime = TimeSpan.Parse(this.String("ST"), CultureInfo.InvariantCulture);

            this._Serializer.ReadEndElement();
        }

        /// <summary>
        /// Length defaults to 1.0 and Angle to 0.0 when "H" or "L" is absent. A measurement named
        /// in "M" must exist in the protocol of the list owner's data set; otherwise
        /// NotSupportedException is thrown. ReadStartElement alone consumes the axis element, so
        /// the element must be empty.
        /// </summary>
        private void GateAxis(string tag, GateAxisList value)
        {
            GateAxis item = value.Add();

            item.Length = 1.0;

            if (this._Serializer.HasAttribute("H"))
            {
                item.Length = double.Parse(this._Serializer.GetAttribute("H"), CultureInfo.InvariantCulture);
            }

            item.Angle = 0.0;

            if (this._Serializer.HasAttribute("L"))
            {
                item.Angle = double.Parse(this._Serializer.GetAttribute("L"), CultureInfo.InvariantCulture);
            }

            if (this._Serializer.HasAttribute("M"))
            {
                string name = this._Serializer.GetAttribute("M");
                Measurement measurement = value.Owner.DataSetRef.Protocol.Measurements[name];

                if (measurement == null)
                {
                    throw new NotSupportedException("cannot find measurement");
                }

                item.Measurement = measurement;
            }

            if (this._Serializer.HasAttribute("S"))
            {
                item.Scale = Load197.ScaleEnum(this._Serializer.GetAttribute("S"));
            }

            this._Serializer.ReadStartElement(tag);
        }

        /// <summary>
        /// Appends the current element's text content as one coefficient.
        /// </summary>
        private void GateCoefficient(GateCoefficientList value)
        {
            value.Add(double.Parse(this._Serializer.ReadString(), CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Each Coefficient child is a wrapper element read through Element, and GateCoefficient
        /// parses its content.
        /// </summary>
        private void GateCoefficientListItem(string tag, GateCoefficientList value)
        {
            this.Element(tag, value, this.GateCoefficient);
        }

        /// <summary>
        /// Clears existing constraints, then reads Hinged, Linked and Quadrant children in any
        /// order. Gates must already be loaded, because every constraint looks them up.
        /// </summary>
        private void GateConstraints(string tag, GateConstraintCollection value)
        {
            value.Clear();

            this.Element(
                tag,
                TagHandler.Add("Hinged", this.HingedGateConstraint, value),
                TagHandler.Add("Linked", this.LinkedGateConstraint, value),
                TagHandler.Add("Quadrant", this.QuadrantGateConstraint, value)
                );
        }

        /// <summary>
        /// Creates a gate through the add callback, which picks the concrete gate type, on the data
        /// set from "D" or on the protocol's default data set. Scalar attributes are applied, with
        /// defaults for the optional ones. Axes, coefficients, EngineID, expression, offsets and
        /// points are read next. An input gate named by "G" and "J" is not resolved here but stored
        /// in input, since it may appear later in the list. order records the reading sequence for
        /// Gates.
        /// </summary>
        private void Gate(string tag, GateList value, Func<DataSetRef, string, Gate> add, Dictionary<Gate, object[]> input, List<Gate> order)
        {
            DataSetRef dataSet = value.Owner.DataSetRefs.Default;

            if (this._Serializer.HasAttribute("D"))
            {
                dataSet = this.DataSetRef("D", value.Owner);
            }

            var name = this._Serializer.GetAttribute("N");
            var item = add(dataSet, name);

            string colorText = null;

            if (this._Serializer.HasAttribute("C"))
            {
                colorText = this._Serializer.GetAttribute("C");
            }

            // An absent or empty "C" attribute marks the gate as using its default colour instead
            // of setting one. "S00FF00" sets a solid pattern of colour 0x00FF00.
            ColorPattern? color = NullableColorPattern(colorText);

            if (color != null)
            {
                item.Color = color.Value;
            }
            else
            {
                item.IsDefaultColor = true;
            }

            item.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);

            var theInput = this._Serializer.HasAttribute("G") ? this._Serializer.GetAttribute("G") : null;
            var theInputDataSet = this._Serializer.HasAttribute("J") ? this._Serializer.GetAttribute("J") : null;

            item.Angle = 0.0;

            if (this._Serializer.HasAttribute("L"))
            {
                item.Angle = double.Parse(this._Serializer.GetAttribute("L"), CultureInfo.InvariantCulture);
            }

            this.GateEnum("U", item);

            item.Zoom = 0.0;

            if (this._Serializer.HasAttribute("Z"))
            {
                item.Zoom = double.Parse(this._Serializer.GetAttribute("Z"), CultureInfo.InvariantCulture);
            }

            this._Serializer.ReadStartElement(tag);

            this.Element("A", item.Axes, "A", this.GateAxis, (a) => a.Clear());

            item.Coefficients.Clear();

            // Coefficients is optional, but the list is cleared in either case.
            if (this._Serializer.IsStartElement("Coefficients"))
            {
                this.Element("Coefficients", item.Coefficients, "Coefficient", this.GateCoefficientListItem);
            }

            if (this._Serializer.IncludeAppState)
            {
                item.EngineID = this.NullableInt("EngineID");
            }

            // A missing ExpressionText element becomes an empty string, never null.
            item.ExpressionText = this.String("ExpressionText") ?? string.Empty;
            item.LabelOffset = this.GateOffset("LabelOffset");
            item.Offset = this.GateOffset("Offset");
            item.Points.Clear();

            this.Element("P", item.Points, this.GatePointList);

            // Both attributes are needed and "J" must be an integer. Otherwise no input is
            // recorded and this method leaves InputGate unassigned.
            if (theInput != null && theInputDataSet != null)
            {
                int index = 0;
                if (Invariant.TryParse(theInputDataSet, out index))
                {
                    object[] store = new object[] { theInput, index };
                    input[item] = store;
                }
            }

            order.Add(item);

            this._Serializer.ReadEndElement();

            if (!this._Serializer.IncludeAppState)
            {
                item.IsSelected = false;
            }
        }

        /// <summary>
        /// The first character of "U" selects the statistics shown: 'C', 'N', 'G' or 'T'. Any other
        /// letter leaves the setting unchanged.
        /// </summary>
        private void GateEnum(string tag, Gate value)
        {
            string attributeValue = this._Serializer.GetAttribute(tag);

            if (attributeValue.Length >= 1)
            {
                switch (attributeValue[0])
                {
                    case 'C':
                        value.GateStatistics = GateStatistics.Count;

                        break;

                    case 'N':
                        value.GateStatistics = GateStatistics.None;

                        break;

                    case 'G':
                        value.GateStatistics = GateStatistics.PercentGated;

                        break;

                    case 'T':
                        value.GateStatistics = GateStatistics.PercentTotal;

                        break;
                }
            }
        }

        /// <summary>
        /// Appends an existing gate to the history, found by the name in "G" within the data set at
        /// index "J". The element is consumed, as an empty one, once that data set is found.
        /// Missing attributes, a non-integer index, an unknown data set or an unknown gate all end
        /// in NotSupportedException.
        /// </summary>
        private void GateHistoryListItem(string tag, GateHistoryList value)
        {
            Gate linked = null;

            if (this._Serializer.HasAttribute("G") && this._Serializer.HasAttribute("J"))
            {
                string gateName = this._Serializer.GetAttribute("G");
                string dataSetIndex = this._Serializer.GetAttribute("J");

                var index = 0;
                if (Invariant.TryParse(dataSetIndex, out index))
                {
                    var currentSet = value.Owner.DataSetRefs.Find(index);
                    if (currentSet != null)
                    {
                        linked = value.Owner.Gates.Find(currentSet, gateName);
                        this._Serializer.ReadStartElement(tag);
                    }
                }
            }

            if (linked == null)
            {
                throw new NotSupportedException("cannot find a valid linked gate");
            }

            value.AddAtEnd(linked);
        }

        /// <summary>
        /// A missing element maps to PointM.Default. Otherwise the text is parsed as "x,y".
        /// </summary>
        private PointM GateOffset(string tag)
        {
            string text = this.String(tag);

            if (text == null)
            {
                return SELRODEX.Kaluza.Model.PointM.Default;
            }

            return Load197.PointM(text);
        }

        /// <summary>
        /// Each "P" child carries its point in attribute "O", for example "1.5,2". The children are
        /// consumed as empty elements.
        /// </summary>
        private void GatePointList(GatePointList value)
        {
            while (this._Serializer.IsStartElement("P"))
            {
                string text = this._Serializer.GetAttribute("O");

                value.Add(Load197.PointM(text));

                this._Serializer.ReadStartElement("P");
            }
        }

        /// <summary>
        /// Returns null when the element is absent or its "J" index is not an integer. A valid
        /// index that names no gate throws. The element is read as empty.
        /// </summary>
        private Gate GateRef(string tag, Protocol protocol)
        {
            Gate gate = null;

            if (this._Serializer.IsStartElement(tag))
            {
                string dataSetIndex = this._Serializer.GetAttribute("J");
                string name = this._Serializer.GetAttribute("G");

                this._Serializer.ReadStartElement(tag);

                int index;
                if (Invariant.TryParse(dataSetIndex, out index))
                {
                    gate = protocol.Gates.Find(protocol.DataSetRefs.Find(index), name);

                    if (gate == null)
                    {
                        throw new NotSupportedException("gate not found");
                    }
                }
            }

            return gate;
        }

        /// <summary>
        /// Clears the list and reads gates of eight kinds, each tag selecting the Add method for
        /// its concrete type. Input gates are resolved only after every gate exists, so a gate may
        /// refer to one written after it. Finally each gate is moved to the end of its data set in
        /// reading order, which leaves them in file order: gates read as A, B, C end up as A, B, C.
        /// </summary>
        private void Gates(string tag, GateList value)
        {
            var input = new Dictionary<Gate, object[]>();
            var order = new List<Gate>();

            value.Clear();

            this.Element(
                tag,
                TagHandler.Add("B", (a) => Gate(a, value, (d, n) => value.AddBooleanGate(d, n), input, order)),
                TagHandler.Add("E", (a) => Gate(a, value, (d, n) => value.AddEllipticalGate(d, n), input, order)),
                TagHandler.Add("L", (a) => Gate(a, value, (d, n) => value.AddLinearGate(d, n), input, order)),
                TagHandler.Add("P", (a) => Gate(a, value, (d, n) => value.AddPolygonalGate(d, n), input, order)),
                TagHandler.Add("F", (a) => Gate(a, value, (d, n) => value.AddRadarEllipticalGate(d, n), input, order)),
                TagHandler.Add("Q", (a) => Gate(a, value, (d, n) => value.AddRadarPolygonalGate(d, n), input, order)),
                TagHandler.Add("S", (a) => Gate(a, value, (d, n) => value.AddRadarRectangularGate(d, n), input, order)),
                TagHandler.Add("R", (a) => Gate(a, value, (d, n) => value.AddRectangularGate(d, n), input, order))
            );

            foreach (var step in input)
            {
                var source = step.Key;
                var values = step.Value;

                if (values != null)
                {
                    var theInput = (string)values[0];
                    var theInputDataSet = (int)values[1];

                    // The input is looked up in the gate's own list, within the data set at the
                    // stored index. If it is not found, NotSupportedException is thrown.
                    source.InputGate = source.Owner.Find(source.Protocol.DataSetRefs.Find(theInputDataSet), theInput);

                    if (source.InputGate == null)
                    {
                        throw new NotSupportedException("input gate not found in collection");
                    }
                }
            }

            foreach (var step in order)
            {
                value.MoveToEnd(step.DataSetRef, value.IndexOf(step));
            }
        }

        /// <summary>
        /// Parses a required child element as a GUID. new Guid throws for null or badly formatted
        /// text.
        /// </summary>
        private Guid Guid(string tag)
        {
            return new Guid(this.String(tag));
        }

        /// <summary>
        /// Hinged constraints need four polygonal gates, so a corner gate of any other type is
        /// rejected.
        /// </summary>
        private void HingedGateConstraint(string tag, GateConstraintCollection value)
        {
            this.FourPartConstraint<PolygonalGate>(tag, value, (ll, lr, ul, ur) => value.AddHinged(ll, lr, ul, ur));
        }

        /// <summary>
        /// Besides the common geometry and flags, reads the data set index "D", an optional input
        /// gate from "J" and "G", and statistics flags "P", all as attributes. The single axis is
        /// read from child "X" through PlotAxis, after the visible gates.
        /// </summary>
        private void HistogramPlotSheetItem(string tag, HistogramPlotSheetItem value)
        {
            value.CanonicalGeometry = this._Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
            value.DataSetRef = this.DataSetRef("D", value.Protocol);
            value.InputGate = this.InputGate("J", "G", value.Protocol);
            value.Statistics.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("P"), 16);

            this.HistogramPlotSheetItemEnum("U", value);

            this._Serializer.ReadStartElement(tag);

            this.Element("A", value.Annotations, "A", this.Annotation, (a) => a.Clear());
            value.AxisFormat.Canonical = this.String("AM");
            this.Element("G", value.VisibleGates, "Gate", this.PlotGateListItem, (a) => a.Clear());
            value.Title = this.String("T");
            value.TitleFormat.Canonical = this.String("TM");
            value.TextFormat.Canonical = this.String("TextM");
            this.PlotAxis("X", value.Axis, value.DataSetRef);
            value.YAxisMaximum = this.Double("YAxisMaximum");
            value.YAxisMinimum = this.Double("YAxisMinimum");

            this._Serializer.ReadEndElement();

            if (!this._Serializer.IncludeAppState)
            {
                value.IsSelected = false;
            }
        }

        /// <summary>
        /// Character 0 of "U" is the colour mode and character 1 the Y axis bin scale, so "DP"
        /// gives Density and Percent.
        /// </summary>
        private void HistogramPlotSheetItemEnum(string tag, HistogramPlotSheetItem value)
        {
            string attributeValue = this._Serializer.GetAttribute(tag);

            if (attributeValue.Length >= 1)
            {
                value.ColorMode = Load197.ColorModeEnum(attributeValue[0]);
            }

            if (attributeValue.Length >= 2)
            {
                value.YAxisScale = Load197.BinScaleEnum(attributeValue[1]);
            }
        }

        /// <summary>
        /// The Data child is optional. Without it, no cached image is attached.
        /// </summary>
        private void ImageSheetItem(string tag, ImageSheetItem value)
        {
            value.CanonicalGeometry = this._Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);

            this.ImageSheetItemEnum("U", value);

            this._Serializer.ReadStartElement(tag);

            value.AxisFormat.Canonical = this.String("AM");
            value.Title = this.String("T");
            value.TitleFormat.Canonical = this.String("TM");
            value.TextFormat.Canonical = this.String("TextM");
            value.LastImportPath = this.String("LastImportPath");

            if (this._Serializer.IsStartElement("Data"))
            {
                this.Element("Data", value, this.ImageSheetItemData);
            }

            this._Serializer.ReadEndElement();

            if (!this._Serializer.IncludeAppState)
            {
                value.IsSelected = false;
            }
        }

        /// <summary>
        /// An optional Session GUID selects another session's cache, as in DataSegmentListItem, and
        /// a missing session cache throws. The image named by "Name" is copied into the
        /// serializer's cache and registered with AddCacheItem.
        /// </summary>
        private void ImageSheetItemData(ImageSheetItem value)
        {
            Guid session = System.Guid.Empty;

            if (this._Serializer.IsStartElement("Session"))
            {
                session = new Guid(this.String("Session"));
            }

            var cache = this._Serializer.Cache;
            if (session != System.Guid.Empty)
            {
                cache = FileCache.FindCache(session);

                if (cache == null)
                {
                    throw new KaluzaException(ModelMessages.OriginalImageNotAvailable());
                }
            }

            if (this._Serializer.IsStartElement("Name"))
            {
                value.CacheItem = this._Serializer.Cache.AcquireCopy(cache.Find(this.String("Name")));
                this._Serializer.AddCacheItem(value.CacheItem);
            }
        }

        /// <summary>
        /// 'F' gives Fit and 'M' gives MaintainAspectRatio. Any other first character leaves
        /// FitStyle unchanged.
        /// </summary>
        private void ImageSheetItemEnum(string tag, ImageSheetItem value)
        {
            string attributeValue = this._Serializer.GetAttribute(tag);

            if (attributeValue.Length >= 1)
            {
                switch (attributeValue[0])
                {
                    case 'F':
                        value.FitStyle = FitStyle.Fit;

                        break;

                    case 'M':
                        value.FitStyle = FitStyle.MaintainAspectRatio;

                        break;
                }
            }
        }

        /// <summary>
        /// Reads the even and odd row colours, then the Rows list, which is cleared first.
        /// </summary>
        private void InformationSheetItem(string tag, InformationSheetItem value)
        {
            value.CanonicalGeometry = this._Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);

            this._Serializer.ReadStartElement(tag);

            value.AxisFormat.Canonical = this.String("AM");
            value.Title = this.String("T");
            value.TitleFormat.Canonical = this.String("TM");
            value.TextFormat.Canonical = this.String("TextM");
            value.EvenColor = ColorPattern(this.String("EvenColor"));
            value.OddColor = ColorPattern(this.String("OddColor"));

            this.Element("Rows", value, "Row", this.InformationSheetItemRow, (a) => a.Clear());

            this._Serializer.ReadEndElement();

            if (!this._Serializer.IncludeAppState)
            {
                value.IsSelected = false;
            }
        }

        /// <summary>
        /// Each row element wraps a Label and a Value child. AddRow is called only after the end
        /// tag, with null for any missing child.
        /// </summary>
        private void InformationSheetItemRow(string tag, InformationSheetItem item)
        {
            this._Serializer.ReadStartElement(tag);

            string label = this.String("Label");
            string labelValue = this.String("Value");

            this._Serializer.ReadEndElement();

            item.AddRow(label, labelValue);
        }

        /// <summary>
        /// Returns null when either attribute is missing or the data set index is not an integer.
        /// When the index parses but no gate of that name exists in that data set,
        /// NotSupportedException is thrown.
        /// </summary>
        private Gate InputGate(string ds, string name, Protocol protocol)
        {
            Gate result = null;

            if (this._Serializer.HasAttribute(ds) && this._Serializer.HasAttribute(name))
            {
                string jd = this._Serializer.GetAttribute(ds);
                string gName = this._Serializer.GetAttribute(name);

                int j;
                if (Invariant.TryParse(jd, out j))
                {
                    result = protocol.Gates.Find(protocol.DataSetRefs.Find(j), gName);

                    if (result == null)
                    {
                        throw new NotSupportedException("cannot find input gate");
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Parses a required child element as an int with the invariant culture. A missing element
        /// throws.
        /// </summary>
        private int Int(string tag)
        {
            return int.Parse(this.String(tag), CultureInfo.InvariantCulture);
        }

        private int IntAttribute(string attributeName)
        {
            return int.Parse(this._Serializer.GetAttribute(attributeName), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads an optional list of "A" children. Each carries its integer key in attribute "B"
        /// and a double as its content, so an A child with B of 2 and content 0.5 calls set(2,
        /// 0.5).
        /// </summary>
        private void IntDoublePairs(string tag, Action<int, double> set)
        {
            if (this._Serializer.IsStartElement(tag))
            {
                bool isEmptyElement = this._Serializer.IsEmptyElement;

                this._Serializer.ReadStartElement(tag);

                if (!isEmptyElement)
                {
                    while (this._Serializer.IsStartElement("A"))
                    {
                        int index = this._Serializer.GetIntAttribute("B");

                        set(index, this.Double("A"));
                    }

                    this._Serializer.ReadEndElement();
                }
            }
        }

        /// <summary>
        /// When the transform element is present, its "DR" and "OFF" attributes go to
        /// LoadLinearCoefficients. AdvanceElement then consumes the element.
        /// </summary>
        private void LinearScaleCoefficients(string tag, Measurement value)
        {
            if (this._Serializer.IsStartElement(tag))
            {
                double dynamicRange = this.DoubleAttribute("DR");
                double offset = this.DoubleAttribute("OFF");
                LoadUtilities.LoadLinearCoefficients(value, dynamicRange, offset);
            }

            this.AdvanceElement(tag);
        }

        /// <summary>
        /// Collects the "Gate" children in order. The first two create the linked constraint and
        /// every further gate is linked to it, so three gates give one constraint linking all
        /// three. Fewer than two gates throws.
        /// </summary>
        private void LinkedGateConstraint(string tag, GateConstraintCollection value)
        {
            List<Gate> gates = new List<Gate>();

            this.Element(tag, TagHandler.Add("Gate", (a) => gates.Add(LinkedGateMember(a, value))));

            if (gates.Count < 2)
            {
                throw new NotSupportedException("linked gate constraint must contain at least two gates");
            }

            var constraint = value.AddLinkedGateConstraint(gates[0], gates[1]);

            for (int i = 2; i < gates.Count; i++)
            {
                constraint.Link(gates[i]);
            }
        }

        /// <summary>
        /// Finds a gate by the name in "G" within the data set at index "J", and consumes the
        /// element as empty. Missing attributes, a non-integer index or an unknown data set throw
        /// NotSupportedException.
        /// </summary>
        private Gate LinkedGateMember(string tag, GateConstraintCollection value)
        {
            if (this._Serializer.HasAttribute("G") && this._Serializer.HasAttribute("J"))
            {
                string gateName = this._Serializer.GetAttribute("G");
                string dataSetIndex = this._Serializer.GetAttribute("J");

                var index = 0;
                if (Invariant.TryParse(dataSetIndex, out index))
                {
                    var currentSet = value.Owner.DataSetRefs.Find(index);
                    if (currentSet != null)
                    {
                        var gate = value.Owner.Gates.Find(currentSet, gateName);
                        this._Serializer.ReadStartElement(tag);
                        return gate;
                    }
                }
            }

            throw new NotSupportedException("cannot find a valid linked gate");
        }

        /// <summary>
        /// Works like LinkedGateConstraint, but with "Node" children naming sheet items. At least
        /// two are required.
        /// </summary>
        private void LinkedSheetItemConstraint(string tag, SheetItemConstraintCollection value)
        {
            List<SheetItem> sheets = new List<SheetItem>();

            this.Element(tag, TagHandler.Add("Node", (a) => sheets.Add(LinkedSheetItemMember(a, value))));

            if (sheets.Count < 2)
            {
                throw new NotSupportedException("linked sheet item constraint must contain at least two sheet items");
            }

            var constraint = value.AddLinkedSheetItemConstraint(sheets[0], sheets[1]);

            for (int i = 2; i < sheets.Count; i++)
            {
                constraint.Link(sheets[i]);
            }
        }

        /// <summary>
        /// The element's content is a node index looked up across all sheets, so sheets must be
        /// loaded before sheet item constraints.
        /// </summary>
        private SheetItem LinkedSheetItemMember(string tag, SheetItemConstraintCollection value)
        {
            var node = value.Owner.Sheets.FindNode(this.Int(tag));

            if (node == null)
            {
                throw new NotSupportedException("cannot find node");
            }

            return node.Item;
        }

        /// <summary>
        /// Passes decades "D" and dynamic range "DR" to LoadLogCoefficients.
        /// </summary>
        private void LogarithmicScaleCoefficients(string tag, Measurement value)
        {
            if (this._Serializer.IsStartElement(tag))
            {
                double decades = this.DoubleAttribute("D");
                double range = this.DoubleAttribute("DR");

                LoadUtilities.LoadLogCoefficients(value, decades, range);
            }

            this.AdvanceElement(tag);
        }

        /// <summary>
        /// Passes decades "D", dynamic range "DR" and width "W" to LoadLogicleCoefficients.
        /// </summary>
        private void LogicleScaleCoefficients(string tag, Measurement value)
        {
            if (this._Serializer.IsStartElement(tag))
            {
                double decades = this.DoubleAttribute("D");
                double dynamicRange = this.DoubleAttribute("DR");
                double width = this.DoubleAttribute("W");

                LoadUtilities.LoadLogicleCoefficients(value, decades, dynamicRange, width);
            }

            this.AdvanceElement(tag);
        }

        /// <summary>
        /// Measurements are keyed by the name in "N". An existing one is reused and only its type
        /// from "T" is updated; otherwise a new one is added. ID and Range are required children,
        /// and the Transforms element may hold linear, log and logicle entries in any order.
        /// </summary>
        private void Measurement(string tag, Protocol value)
        {
            string name = this._Serializer.GetAttribute("N");
            SignalMeasurement measurement = SignalMeasurementEnum(this._Serializer.GetAttribute("T"));

            var item = value.Measurements[name];

            if (item == null)
            {
                item = value._AddMeasurement(name, measurement);
            }
            else
            {
                item.MeasurementType = measurement;
            }

            this._Serializer.ReadStartElement(tag);

            item.SetDescriptionCore(this.String("Description"));
            item.DetectorName = this.String("Detector");
            item.ID = this.Int("ID");
            item.Range = this.Double("Range");

            this.Element(
                "Transforms",

                TagHandler.Add("LinearTransform", this.LinearScaleCoefficients, item),
                TagHandler.Add("LogTransform", this.LogarithmicScaleCoefficients, item),
                TagHandler.Add("LogicleTransform", this.LogicleScaleCoefficients, item)
                );

            this._Serializer.ReadEndElement();
        }

        /// <summary>
        /// The name in "N" is read before the element is consumed, and the measurement must already
        /// exist in the protocol.
        /// </summary>
        private void MeasurementRef(string tag, GalliosAcquisitionSettings value)
        {
            string name = this._Serializer.GetAttribute("N");
            Measurement measurement = value.Protocol.Measurements[name];
            this._Serializer.ReadStartElement(tag);

            if (measurement == null)
            {
                throw new NotSupportedException("Enabled measurement not defined in the protocol.");
            }

            value.AddEnabledMeasurement(measurement);
        }

        /// <summary>
        /// Each entry holds a Key child and then a Value child, and the pair is stored through the
        /// collection's indexer.
        /// </summary>
        private void Metadata(MetadataCollection value)
        {
            string keyText = this.String("Key");
            string valueText = this.String("Value");

            value[keyText] = valueText;
        }

        private void MetadataCollectionItem(string tag, MetadataCollection value)
        {
            this.Element(tag, value, this.Metadata);
        }

        /// <summary>
        /// Unknown normalization letters fall back to None.
        /// </summary>
        private static CorrelationNormalizationMethod NormalizationMethodEnum(char value)
        {
            switch (value)
            {
                case 'N':
                    return CorrelationNormalizationMethod.None;

                case 'R':
                    return CorrelationNormalizationMethod.ReferenceDataSet;

                case 'S':
                    return CorrelationNormalizationMethod.ReferenceSeries;

                default:
                    return CorrelationNormalizationMethod.None;
            }
        }

        /// <summary>
        /// The first character is the pattern and the rest is a hexadecimal colour. "H0000FF" gives
        /// Hatch with colour 255, and a single letter such as "D" gives colour 0. Null or empty
        /// input returns null, and an unknown pattern letter throws.
        /// </summary>
        private static ColorPattern? NullableColorPattern(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            Pattern pattern;

            switch (value[0])
            {
                case 'C':
                    pattern = Pattern.Crosshatch;

                    break;

                case 'D':
                    pattern = Pattern.Dot;

                    break;

                case 'H':
                    pattern = Pattern.Hatch;

                    break;

                case 'S':
                    pattern = Pattern.Solid;

                    break;

                default:
                    throw new NotSupportedException("bad pattern");
            }

            int color = value.Length > 1 ? Convert.ToInt32(value.Substring(1), 16) : 0;

            return new ColorPattern() { Color = color, Pattern = pattern };
        }

        /// <summary>
        /// Returns null for a missing or empty element instead of throwing, unlike Double.
        /// </summary>
        private double? NullableDouble(string tag)
        {
            string text = this.String(tag);

            if (!string.IsNullOrEmpty(text))
            {
                return double.Parse(text, CultureInfo.InvariantCulture);
            }

            return null;
        }

        /// <summary>
        /// Works like NullableDouble, but for int values.
        /// </summary>
        private int? NullableInt(string tag)
        {
            string text = this.String(tag);

            if (!string.IsNullOrEmpty(text))
            {
                return int.Parse(text, CultureInfo.InvariantCulture);
            }

            return null;
        }

        /// <summary>
        /// Reads data set "D", an optional input gate, an optional measurement "M" and the required
        /// scale "S" from attributes. The measurement is checked against the protocol of the
        /// layer's own data set. When "M" is absent, Measurement is set to null.
        /// </summary>
        private void OverlayLayer(string tag, OverlayLayerCollection value)
        {
            OverlayLayer item = value.Add();

            item.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
            item.DataSetRef = this.DataSetRef("D", item.Protocol);
            item.InputGate = InputGate("J", "G", value.Protocol);

            Measurement measurement = null;
            if (this._Serializer.HasAttribute("M"))
            {
                string name = this._Serializer.GetAttribute("M");
                measurement = item.DataSetRef.Protocol.Measurements[name];
                if (measurement == null)
                {
                    throw new NotSupportedException("cannot find measurement");
                }
            }

            item.Measurement = measurement;

            item.Scale = Load197.ScaleEnum(this._Serializer.GetAttribute("S"));

            this._Serializer.ReadStartElement(tag);

            item.Title = this.String("T");
            item.FillColor = ColorPattern(this.String("FillColor"));

            this._Serializer.ReadEndElement();
        }

        /// <summary>
        /// Markers are added under the name in "N". LabelOffset, X0, X1 and Y follow, and the three
        /// numbers are required.
        /// </summary>
        private void OverlayMarker(string tag, OverlayMarkerCollection value)
        {
            string name = this._Serializer.GetAttribute("N");
            OverlayMarker item = value.Add(name);

            item.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);

            this._Serializer.ReadStartElement(tag);

            item.LabelOffset = this.Point("LabelOffset");
            item.X0 = this.Double("X0");
            item.X1 = this.Double("X1");
            item.Y = this.Double("Y");

            this._Serializer.ReadEndElement();

            if (!this._Serializer.IncludeAppState)
            {
                item.IsSelected = false;
            }
        }

        /// <summary>
        /// Three flag words come from attributes: "F" for the item, "P" for statistics and "R" for
        /// scale statistics. Alpha must fit in a byte.
        /// </summary>
        private void OverlaySheetItem(string tag, OverlaySheetItem value)
        {
            value.CanonicalGeometry = this._Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
            value.Statistics.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("P"), 16);
            value.ScaleStatistics.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("R"), 16);

            this.OverlaySheetItemEnum("U", value);

            this._Serializer.ReadStartElement(tag);

            this.Element("A", value.Annotations, "A", this.Annotation, (a) => a.Clear());
            value.AxisFormat.Canonical = this.String("AM");
            value.Title = this.String("T");
            value.TitleFormat.Canonical = this.String("TM");
            value.TextFormat.Canonical = this.String("TextM");
            value.Alpha = this.Byte("Alpha");
            this.Element("Markers", value.Markers, "Marker", this.OverlayMarker, (a) => a.Clear());
            this.Element("OverlayLayers", value.OverlayLayers, "Layer", this.OverlayLayer, (a) => a.Clear());
            value.XAxisLabel = this.String("XAxisLabel");
            value.YAxisMaximum = this.Double("YAxisMaximum");
            value.YAxisMinimum = this.Double("YAxisMinimum");

            this._Serializer.ReadEndElement();

            if (!this._Serializer.IncludeAppState)
            {
                value.IsSelected = false;
            }
        }

        /// <summary>
        /// Only character 0 of "U" is used, as the Y axis bin scale.
        /// </summary>
        private void OverlaySheetItemEnum(string tag, OverlaySheetItem value)
        {
            string attributeValue = this._Serializer.GetAttribute(tag);

            if (attributeValue.Length >= 1)
            {
                value.YAxisScale = Load197.BinScaleEnum(attributeValue[0]);
            }
        }

        /// <summary>
        /// As in DateTimeSheetItem, the text format also arrives in attribute "M". Beyond that,
        /// only the common children are read.
        /// </summary>
        private void PageNumberSheetItem(string tag, PageNumberSheetItem value)
        {
            value.CanonicalGeometry = this._Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
            value.TextFormat.Canonical = this._Serializer.GetAttribute("M");

            this.PageNumberSheetItemEnum("U", value);

            this._Serializer.ReadStartElement(tag);

            value.AxisFormat.Canonical = this.String("AM");
            value.Title = this.String("T");
            value.TitleFormat.Canonical = this.String("TM");
            value.TextFormat.Canonical = this.String("TextM");

            this._Serializer.ReadEndElement();

            if (!this._Serializer.IncludeAppState)
            {
                value.IsSelected = false;
            }
        }

        /// <summary>
        /// 'C', 'L' or 'S' selects the page number format. Any other letter leaves it unchanged.
        /// </summary>
        private void PageNumberSheetItemEnum(string tag, PageNumberSheetItem value)
        {
            string attributeValue = this._Serializer.GetAttribute(tag);

            if (attributeValue.Length >= 1)
            {
                switch (attributeValue[0])
                {
                    case 'C':
                        value.PageNumberFormat = PageNumberFormat.CurrentPageOnly;
                        break;

                    case 'L':
                        value.PageNumberFormat = PageNumberFormat.Long;
                        break;

                    case 'S':
                        value.PageNumberFormat = PageNumberFormat.Short;
                        break;
                }
            }
        }

        /// <summary>
        /// Reads one plot axis. Its attributes hold flags "F", statistics flags "R", scale "S", an
        /// optional measurement "M" and bounds "W". The measurement is checked against the plot's
        /// data set protocol, or the axis owner's protocol when no data set is given, but only its
        /// name is stored. The axis label is the element's own content, read last because String
        /// consumes the element.
        /// </summary>
        private void PlotAxis(string tag, IPlotAxis value, DataSetRef dataSet)
        {
            value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
            value.Statistics.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("R"), 16);

            value.Scale = Load197.ScaleEnum(this._Serializer.GetAttribute("S"));

            if (this._Serializer.HasAttribute("M"))
            {
                string name = this._Serializer.GetAttribute("M");

                Measurement measurement = null;
                if (dataSet != null)
                {
                    measurement = dataSet.Protocol.Measurements[name];
                }
                else
                {
                    measurement = value.Owner.Protocol.Measurements[name];
                }

                if (measurement == null)
                {
                    throw new NotSupportedException("cannot find measurement");
                }

                value.MeasurementName = name;
            }

            // "W" is "min;max": "0;1024" sets Minimum 0 and Maximum 1024, while "5" sets only
            // Minimum. Split returns at least one part, so the first branch always runs.
            string bounds = this._Serializer.GetAttribute("W");

            string[] extents = bounds.Split(';');

            if (extents.Length >= 1)
            {
                value.Minimum = double.Parse(extents[0], CultureInfo.InvariantCulture);
            }

            if (extents.Length >= 2)
            {
                value.Maximum = double.Parse(extents[1], CultureInfo.InvariantCulture);
            }

            value.Label = this.String(tag);
        }

        /// <summary>
        /// Adds a visible gate named by "G" within the data set at index "J". Unlike InputGate, a
        /// missing attribute, a non-integer index or an unknown gate is skipped without error. The
        /// element is consumed in every case.
        /// </summary>
        private void PlotGateListItem(string tag, IPlotGateList value)
        {
            if (this._Serializer.HasAttribute("J") && this._Serializer.HasAttribute("G"))
            {
                string dataSetIndex = this._Serializer.GetAttribute("J");
                string gateName = this._Serializer.GetAttribute("G");

                int index;
                if (Invariant.TryParse(dataSetIndex, out index))
                {
                    var gate = value.Protocol.Gates.Find(value.Protocol.DataSetRefs.Find(index), gateName);

                    if (gate != null)
                    {
                        value.Add(gate);
                    }
                }
            }

            this._Serializer.ReadStartElement(tag);
        }

        /// <summary>
        /// Creates the plot sheet from index "I" and name "N". The anchor and maximized node
        /// indexes are read only with application state, and -1 means none. Both are resolved with
        /// FindNode after the nodes are loaded, because the nodes do not exist before then.
        /// </summary>
        private void PlotSheet(string tag, SheetList value)
        {
            int index = this._Serializer.GetIntAttribute("I");
            string name = this._Serializer.GetAttribute("N");

            var sheet = value.AddNewPlotSheet(index, name);

            var anchor = this._Serializer.IncludeAppState && this._Serializer.HasAttribute("A") ? this._Serializer.GetIntAttribute("A") : -1;

            this.PlotSheetEnum("U", sheet);

            int zoom = this._Serializer.GetIntAttribute("Z");
            var maximized = this._Serializer.IncludeAppState && this._Serializer.HasAttribute("MaximizedNode") ? this._Serializer.GetIntAttribute("MaximizedNode") : -1;

            bool isEmptyElement = this._Serializer.IsEmptyElement;

            this._Serializer.ReadStartElement(tag);

            // Zoom is clamped into the range the sheet allows.
            Zoom(sheet, zoom);

            if (!isEmptyElement)
            {
                sheet.ScrollPosition = this.Point("ScrollPosition");

                this.Collection(
                    TagHandler.Add(
                        "Node",

                        (a) => this.SheetItemNode(
                            a,
                            sheet,
                            (b) => sheet.AppendNode(b)
                            )
                        )
                    );

                this._Serializer.ReadEndElement();
            }

            if (anchor >= 0)
            {
                sheet.AnchorPoint = sheet.FindNode(anchor);
            }

            if (maximized >= 0)
            {
                sheet.MaximizedNode = sheet.FindNode(maximized);
            }
        }

        /// <summary>
        /// 'D' and 'F' set the grouping mode. 'E', or any other letter, leaves it unchanged.
        /// </summary>
        private void PlotSheetEnum(string tag, PlotSheet value)
        {
            string attributeValue = this._Serializer.GetAttribute(tag);

            if (attributeValue.Length >= 1)
            {
                switch (attributeValue[0])
                {
                    case 'E':
                        break;

                    case 'D':
                        value.GroupingMode = GroupingMode.DataSet;
                        break;

                    case 'F':
                        value.GroupingMode = GroupingMode.Freeform;
                        break;
                }
            }
        }

        /// <summary>
        /// Splits on ',' into at most three parts, so exactly two parts means a valid point.
        /// "1.5,2" gives (1.5, 2), while "1,2,3" or "7" gives PointM.Default.
        /// </summary>
        private static PointM PointM(string value)
        {
            string[] parts = value.Split(new[] { ',' }, 3);

            if (parts.Length == 2)
            {
                return new PointM(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
            }
            else
            {
                return SELRODEX.Kaluza.Model.PointM.Default;
            }
        }

        /// <summary>
        /// Reads a child element's text and parses it as "x,y".
        /// </summary>
        private PointM Point(string tag)
        {
            string text = this.String(tag);

            return Load197.PointM(text);
        }

        /// <summary>
        /// Stamps the serializer's version and the legacy scale mode onto the protocol before
        /// reading. The children follow a strict order that the lookups depend on: detectors and
        /// measurements; then gates, gate constraints and gate history, which reference gates; then
        /// sheets; then sheet item constraints, which reference sheet nodes; then compensation and
        /// the optional acquisition settings. UpdateMeasurements runs after the end tag.
        /// </summary>
        private void Protocol(string tag, Protocol value)
        {
            value.Version = this._Serializer.Version;
            LoadUtilities.SetProtocolMode(value, ScaleModeType.Legacy);

            value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
            value.Name = this._Serializer.GetAttribute("N");

            this._Serializer.ReadStartElement(tag);

            this.Element("Detectors", TagHandler.Add("Detector", this.Detector, value));
            this.Element("Measurements", TagHandler.Add("Measurement", this.Measurement, value));

            value.LinkIdentifier = this.String("LinkIdentifier");

            value.DefaultEventColor = ColorPattern(this.String("DefaultEventColor"));

            this.Gates("Gates", value.Gates);

            this.GateConstraints("GateConstraints", value.GateConstraints);

            this.Element("GateHistory", value.GateHistory, "Gate", this.GateHistoryListItem, (a) => a.Clear());

            this.SheetList("Sheets", value.Sheets);

            this.SheetItemConstraintCollection("SheetItemConstraints", value.SheetItemConstraints);

            this.DetectorCompensation("Compensation", value.Compensation);

            // When there is no AcquisitionSettings element, existing settings get every protocol
            // measurement enabled.
            if (this._Serializer.IsStartElement("AcquisitionSettings"))
            {
                this.GalliosAcquisitionSettings("AcquisitionSettings", value);
            }
            else if (value.AcquisitionSettings != null)
            {
                //// 9505: to reduce the number of changes, adding all parameters enabled in a version 197
                foreach (var measurement in value.Measurements)
                {
                    value.AcquisitionSettings.AddEnabledMeasurement(measurement);
                }
            }

            this._Serializer.ReadEndElement();

            value.UpdateMeasurements();
        }

        /// <summary>
        /// Quadrant constraints need four rectangular gates.
        /// </summary>
        private void QuadrantGateConstraint(string tag, GateConstraintCollection value)
        {
            this.FourPartConstraint<RectangularGate>(tag, value, (ll, lr, ul, ur) => value.AddQuadrant(ll, lr, ul, ur));
        }

        /// <summary>
        /// Radar axes require measurement "M", scale "S", length "H" and angle "L". Unlike
        /// GateAxis, none of these has a default, and an unknown measurement throws.
        /// </summary>
        private void RadarPlotAxis(string tag, RadarPlotAxisCollection value)
        {
            string name = this._Serializer.GetAttribute("M");
            Measurement measurement = value.Owner.DataSetRef.Protocol.Measurements[name];

            if (measurement == null)
            {
                throw new NotSupportedException("cannot find measurement");
            }

            Scale scale = Load197.ScaleEnum(this._Serializer.GetAttribute("S"));

            var item = value.Add(measurement, scale);

            item.Length = double.Parse(this._Serializer.GetAttribute("H"), CultureInfo.InvariantCulture);
            item.Angle = double.Parse(this._Serializer.GetAttribute("L"), CultureInfo.InvariantCulture);

            this._Serializer.ReadStartElement(tag);

            item.IsAnimating = this.Boolean("IsAnimating");
            item.Label = this.String("Label");

            this._Serializer.ReadEndElement();
        }

        /// <summary>
        /// Reads zoom "Z" as a required attribute. The children are annotations, visible gates,
        /// animation rate, the axes list and the origin, in that order.
        /// </summary>
        private void RadarPlotSheetItem(string tag, RadarPlotSheetItem value)
        {
            value.CanonicalGeometry = this._Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
            value.DataSetRef = this.DataSetRef("D", value.Protocol);
            value.InputGate = this.InputGate("J", "G", value.Protocol);
            value.Statistics.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("P"), 16);

            this.RadarPlotSheetItemEnum("U", value);

            value.Zoom = double.Parse(this._Serializer.GetAttribute("Z"), CultureInfo.InvariantCulture);

            this._Serializer.ReadStartElement(tag);

            this.Element("A", value.Annotations, "A", this.Annotation, (a) => a.Clear());
            value.AxisFormat.Canonical = this.String("AM");
            this.Element("G", value.VisibleGates, "Gate", this.PlotGateListItem, (a) => a.Clear());
            value.Title = this.String("T");
            value.TitleFormat.Canonical = this.String("TM");
            value.TextFormat.Canonical = this.String("TextM");
            value.AnimationRate = this.Double("AnimationRate");
            this.Element("Axes", value.Axes, "Axis", this.RadarPlotAxis, (a) => a.Clear());
            value.Origin = this.Point("Origin");

            this._Serializer.ReadEndElement();

            if (!this._Serializer.IncludeAppState)
            {
                value.IsSelected = false;
            }
        }

        /// <summary>
        /// Character 0 of "U" is the colour mode and character 1 the image size, with '7' through
        /// 'B' mapping to Size128 through Size2048. "E9" gives Event and Size512.
        /// </summary>
        private void RadarPlotSheetItemEnum(string tag, RadarPlotSheetItem value)
        {
            string attributeValue = this._Serializer.GetAttribute(tag);

            if (attributeValue.Length >= 1)
            {
                switch (attributeValue[0])
                {
                    case 'D':
                        value.ColorMode = ColorMode.Density;

                        break;

                    case 'E':
                        value.ColorMode = ColorMode.Event;

                        break;

                    case 'S':
                        value.ColorMode = ColorMode.Solid;

                        break;
                }
            }

            if (attributeValue.Length >= 2)
            {
                switch (attributeValue[1])
                {
                    case '7':
                        value.ImageSize = ImageSize.Size128;

                        break;

                    case '8':
                        value.ImageSize = ImageSize.Size256;

                        break;

                    case '9':
                        value.ImageSize = ImageSize.Size512;

                        break;

                    case 'A':
                        value.ImageSize = ImageSize.Size1024;

                        break;

                    case 'B':
                        value.ImageSize = ImageSize.Size2048;

                        break;
                }
            }
        }

        /// <summary>
        /// Works like PlotSheet, but for report pages. Margins, page size and the grid flag are
        /// required children. Node and MasterNode children may follow in any interleaving and are
        /// appended to the normal or the master node list. Only the anchor is restored here.
        /// </summary>
        private void ReportSheet(string tag, SheetList value)
        {
            int index = this._Serializer.GetIntAttribute("I");
            string name = this._Serializer.GetAttribute("N");

            var sheet = value.AddNewReportSheet(index, name);

            var anchor = this._Serializer.IncludeAppState && this._Serializer.HasAttribute("A") ? this._Serializer.GetIntAttribute("A") : -1;

            this.ReportSheetEnum("U", sheet);

            int zoom = this._Serializer.GetIntAttribute("Z");

            bool isEmptyElement = this._Serializer.IsEmptyElement;

            this._Serializer.ReadStartElement(tag);

            Zoom(sheet, zoom);

            if (!isEmptyElement)
            {
                sheet.BottomMargin = this.Double("BottomMargin");
                sheet.LeftMargin = this.Double("LeftMargin");
                sheet.PageSize = this.SizeM("PageSize");
                sheet.RightMargin = this.Double("RightMargin");
                sheet.ScrollPosition = this.Point("ScrollPosition");
                sheet.ShowGrid = this.Boolean("ShowGrid");
                sheet.TopMargin = this.Double("TopMargin");

                this.Collection(
                    TagHandler.Add(
                        "Node",

                        (a) => this.SheetItemNode(
                            a,
                            sheet,
                            (b) => sheet.AppendNode(b)
                            )
                        ),

                    TagHandler.Add(
                        "MasterNode",

                        (a) => this.SheetItemNode(
                            a,
                            sheet,
                            (b) => sheet.AppendMasterNode(b)
                            )
                        )
                    );

                this._Serializer.ReadEndElement();
            }

            if (anchor >= 0)
            {
                sheet.AnchorPoint = sheet.FindNode(anchor);
            }
        }

        /// <summary>
        /// 'L' or 'P' sets the orientation. Any other letter leaves it unchanged.
        /// </summary>
        private void ReportSheetEnum(string tag, ReportSheet value)
        {
            string attributeValue = this._Serializer.GetAttribute(tag);

            if (attributeValue.Length >= 1)
            {
                switch (attributeValue[0])
                {
                    case 'L':
                        value.PageOrientation = PageOrientation.Landscape;
                        break;

                    case 'P':
                        value.PageOrientation = PageOrientation.Portrait;
                        break;
                }
            }
        }

        /// <summary>
        /// Whole-text match in which "C" and "U" both give Logicle. Any other value throws
        /// NotSupportedException.
        /// </summary>
        private static Scale ScaleEnum(string label)
        {
            switch (label)
            {
                case "I":
                    return Scale.Linear;

                case "O":
                    return Scale.Logarithmic;

                case "C":
                    return Scale.Logicle;

                case "U":
                    return Scale.Logicle;
            }

            throw new NotSupportedException("unknown scale");
        }

        /// <summary>
        /// Colour bands come first, from attribute "B", followed by the common attributes. Both the
        /// X and Y axes are read through PlotAxis after the visible gates.
        /// </summary>
        private void ScatterPlotSheetItem(string tag, ScatterPlotSheetItem value)
        {
            this.ColorBandList("B", value.ColorBands);
            value.DataSetRef = this.DataSetRef("D", value.Protocol);
            value.CanonicalGeometry = this._Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
            value.InputGate = this.InputGate("J", "G", value.Protocol);
            value.Statistics.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("P"), 16);

            this.ScatterPlotSheetItemEnum("U", value);

            this._Serializer.ReadStartElement(tag);

            this.Element("A", value.Annotations, "A", this.Annotation, (a) => a.Clear());
            value.AxisFormat.Canonical = this.String("AM");
            this.Element("G", value.VisibleGates, "Gate", this.PlotGateListItem, (a) => a.Clear());
            value.Title = this.String("T");
            value.TitleFormat.Canonical = this.String("TM");
            value.TextFormat.Canonical = this.String("TextM");
            this.PlotAxis("X", value.XAxis, value.DataSetRef);
            this.PlotAxis("Y", value.YAxis, value.DataSetRef);

            this._Serializer.ReadEndElement();

            if (!this._Serializer.IncludeAppState)
            {
                value.IsSelected = false;
            }
        }

        /// <summary>
        /// Positional code: character 0 is the colour mode, 1 the event display mode and 2 the
        /// image size. "SOA" gives Solid, Outliers and Size1024.
        /// </summary>
        private void ScatterPlotSheetItemEnum(string tag, ScatterPlotSheetItem value)
        {
            string attributeValue = this._Serializer.GetAttribute(tag);

            if (attributeValue.Length >= 1)
            {
                switch (attributeValue[0])
                {
                    case 'D':
                        value.ColorMode = ColorMode.Density;

                        break;

                    case 'E':
                        value.ColorMode = ColorMode.Event;

                        break;

                    case 'S':
                        value.ColorMode = ColorMode.Solid;

                        break;
                }
            }

            if (attributeValue.Length >= 2)
            {
                switch (attributeValue[1])
                {
                    case 'A':
                        value.EventDisplayMode = EventDisplayMode.All;

                        break;

                    case 'N':
                        value.EventDisplayMode = EventDisplayMode.None;

                        break;

                    case 'O':
                        value.EventDisplayMode = EventDisplayMode.Outliers;

                        break;
                }
            }

            if (attributeValue.Length >= 3)
            {
                switch (attributeValue[2])
                {
                    case '7':
                        value.ImageSize = ImageSize.Size128;

                        break;

                    case '8':
                        value.ImageSize = ImageSize.Size256;

                        break;

                    case '9':
                        value.ImageSize = ImageSize.Size512;

                        break;

                    case 'A':
                        value.ImageSize = ImageSize.Size1024;

                        break;

                    case 'B':
                        value.ImageSize = ImageSize.Size2048;

                        break;
                }
            }
        }

        /// <summary>
        /// Clears the constraints, then reads only Linked children.
        /// </summary>
        private void SheetItemConstraintCollection(string tag, SheetItemConstraintCollection value)
        {
            value.Clear();

            this.Element(tag, TagHandler.Add("Linked", this.LinkedSheetItemConstraint, value));
        }

        /// <summary>
        /// Creates the node with index "I" and a TextSheetItem placeholder, and appends it to the
        /// sheet. The item is then replaced according to the tag of the single child, from "C" for
        /// correlation to "E" for tree plot. A child with any other tag throws
        /// NotSupportedException.
        /// </summary>
        private void SheetItemNode(string tag, Sheet sheet, Action<SheetItemNode> append)
        {
            int index = this._Serializer.GetIntAttribute("I");

            this._Serializer.ReadStartElement(tag);

            var node = new SheetItemNode(sheet, index, new TextSheetItem());

            append(node);

            if (this._Serializer.IsStartElement("C"))
            {
                node.Item = new CorrelationSheetItem();
                this.CorrelationSheetItem("C", (CorrelationSheetItem)node.Item);
            }
            else if (this._Serializer.IsStartElement("D"))
            {
                node.Item = new DateTimeSheetItem();
                this.DateTimeSheetItem("D", (DateTimeSheetItem)node.Item);
            }
            else if (this._Serializer.IsStartElement("H"))
            {
                node.Item = new HistogramPlotSheetItem();
                this.HistogramPlotSheetItem("H", (HistogramPlotSheetItem)node.Item);
            }
            else if (this._Serializer.IsStartElement("M"))
            {
                node.Item = new ImageSheetItem();
                this.ImageSheetItem("M", (ImageSheetItem)node.Item);
            }
            else if (this._Serializer.IsStartElement("N"))
            {
                node.Item = new InformationSheetItem();
                this.InformationSheetItem("N", (InformationSheetItem)node.Item);
            }
            else if (this._Serializer.IsStartElement("O"))
            {
                node.Item = new OverlaySheetItem();
                this.OverlaySheetItem("O", (OverlaySheetItem)node.Item);
            }
            else if (this._Serializer.IsStartElement("P"))
            {
                node.Item = new PageNumberSheetItem();
                this.PageNumberSheetItem("P", (PageNumberSheetItem)node.Item);
            }
            else if (this._Serializer.IsStartElement("R"))
            {
                node.Item = new RadarPlotSheetItem();
                this.RadarPlotSheetItem("R", (RadarPlotSheetItem)node.Item);
            }
            else if (this._Serializer.IsStartElement("S"))
            {
                node.Item = new ScatterPlotSheetItem();
                this.ScatterPlotSheetItem("S", (ScatterPlotSheetItem)node.Item);
            }
            else if (this._Serializer.IsStartElement("T"))
            {
                node.Item = new StatisticsSheetItem();
                this.StatisticsSheetItem("T", (StatisticsSheetItem)node.Item);
            }
            else if (this._Serializer.IsStartElement("X"))
            {
                node.Item = new TextSheetItem();
                this.TextSheetItem("X", (TextSheetItem)node.Item);
            }
            else if (this._Serializer.IsStartElement("E"))
            {
                node.Item = new TreePlotSheetItem();
                this.TreePlotSheetItem("E", (TreePlotSheetItem)node.Item);
            }
            else
            {
                throw new NotSupportedException();
            }

            this._Serializer.ReadEndElement();
        }

        /// <summary>
        /// Sets the next ID counter from "NextID" and reads plot and report sheets in any order.
        /// Afterwards it selects the sheet whose ID was given in "SelectedSheet", where -1 means
        /// none.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "complexity level is good enough")]
        private void SheetList(string tag, SheetList value)
        {
            value._NextID = this._Serializer.GetIntAttribute("NextID");

            int sheetID = this._Serializer.HasAttribute("SelectedSheet") ? this._Serializer.GetIntAttribute("SelectedSheet") : -1;

            this.Element(
                tag,

                TagHandler.Add("PlotSheet", this.PlotSheet, value),
                TagHandler.Add("ReportSheet", this.ReportSheet, value)
                );

            if (sheetID >= 0)
            {
                value.SelectedSheet = value.FindSheet(sheetID);
            }
        }

        /// <summary>
        /// Whole-text match on "A", "H", "T", "U" or "W". Anything else throws.
        /// </summary>
        private static SignalMeasurement SignalMeasurementEnum(string text)
        {
            switch (text)
            {
                case "A":
                    return SignalMeasurement.Area;

                case "H":
                    return SignalMeasurement.Height;

                case "T":
                    return SignalMeasurement.Time;

                case "U":
                    return SignalMeasurement.Unknown;

                case "W":
                    return SignalMeasurement.Width;
            }

            throw new NotSupportedException("unknown signal measurement");
        }

        /// <summary>
        /// Reads a required wrapper element whose Height and Width children come in that order.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "complexity level is good enough")]
        private SizeM SizeM(string tag)
        {
            this._Serializer.ReadStartElement(tag);

            SizeM value = new SizeM()
            {
                Height = this.Double("Height"),
                Width = this.Double("Width"),
            };

            this._Serializer.ReadEndElement();

            return value;
        }

        /// <summary>
        /// Whole-text match like SignalMeasurementEnum, used for detector source types.
        /// </summary>
        private static SourceType SourceTypeEnum(string label)
        {
            switch (label)
            {
                case "F":
                    return SourceType.Fluorescence;

                case "R":
                    return SourceType.Ratio;

                case "S":
                    return SourceType.Scatter;

                case "T":
                    return SourceType.Time;

                case "U":
                    return SourceType.Unknown;
            }

            throw new NotSupportedException("unknown source type");
        }

        /// <summary>
        /// Each "Cell" child sets one coefficient at its row and column.
        /// </summary>
        private void Spillover(string tag, Spillover value)
        {
            this.Element(tag, TagHandler.Add("Cell", this.SpilloverCell, value));
        }

        /// <summary>
        /// Row and Column are read from attributes before Double consumes the element. A cell with
        /// Row 1, Column 2 and content 0.05 sets value[1, 2] to 0.05.
        /// </summary>
        private void SpilloverCell(string tag, Spillover value)
        {
            int row = this._Serializer.GetIntAttribute("Row");
            int column = this._Serializer.GetIntAttribute("Column");
            double coefficient = this.Double(tag);

            value[row, column] = coefficient;
        }

        /// <summary>
        /// Reads a statistics table: data set "D", statistics flags "P", the gates, then gate order
        /// "O". "A", "C" or "H" selects alphabetical, colour precedence or hierarchical order;
        /// anything else, including a missing element, leaves the order unchanged.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "complexity level is good enough")]
        private void StatisticsSheetItem(string tag, StatisticsSheetItem value)
        {
            value.CanonicalGeometry = this._Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
            value.DataSetRef = this.DataSetRef("D", value.Protocol);
            value.Statistics.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("P"), 16);

            this._Serializer.ReadStartElement(tag);

            value.AxisFormat.Canonical = this.String("AM");
            this.Element("G", value.Gates, "Gate", this.PlotGateListItem, (a) => a.Clear());

            string order = this.String("O");

            switch (order)
            {
                case "A":
                    value.GateOrder = GateOrder.Alphabetical;
                    break;

                case "C":
                    value.GateOrder = GateOrder.ColorPrecedence;
                    break;

                case "H":
                    value.GateOrder = GateOrder.Hierarchical;
                    break;
            }

            value.Title = this.String("T");
            value.TitleFormat.Canonical = this.String("TM");
            value.TextFormat.Canonical = this.String("TextM");

            this._Serializer.ReadEndElement();

            if (!this._Serializer.IncludeAppState)
            {
                value.IsSelected = false;
            }
        }

        /// <summary>
        /// Reads an optional text child. It returns null when the next element is not tag, an empty
        /// string for an empty element, and otherwise the text content. Every numeric and boolean
        /// reader builds on this, so each one sees null for a missing element.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "string", Justification = "Can not change names in obsolte load code")]
        private string String(string tag)
        {
            string value = null;

            if (this._Serializer.IsStartElement(tag))
            {
                value = string.Empty;

                bool isEmptyElement = this._Serializer.IsEmptyElement;

                this._Serializer.ReadStartElement(tag);

                if (!isEmptyElement)
                {
                    value = this._Serializer.ReadString();

                    this._Serializer.ReadEndElement();
                }
            }

            return value;
        }

        /// <summary>
        /// Plain text item: the common children plus Text, which is read between TitleFormat and
        /// TextFormat.
        /// </summary>
        private void TextSheetItem(string tag, TextSheetItem value)
        {
            value.CanonicalGeometry = this._Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);

            this._Serializer.ReadStartElement(tag);

            value.AxisFormat.Canonical = this.String("AM");
            value.Title = this.String("T");
            value.TitleFormat.Canonical = this.String("TM");
            value.Text = this.String("Text");
            value.TextFormat.Canonical = this.String("TextM");

            this._Serializer.ReadEndElement();

            if (!this._Serializer.IncludeAppState)
            {
                value.IsSelected = false;
            }
        }

        /// <summary>
        /// Tree plots add classifier colours and separate lists for branch and leaf gates, each
        /// cleared before reading.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "complexity level is good enough")]
        private void TreePlotSheetItem(string tag, TreePlotSheetItem value)
        {
            value.CanonicalGeometry = this._Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
            value.DataSetRef = this.DataSetRef("D", value.Protocol);
            value.InputGate = this.InputGate("J", "G", value.Protocol);
            value.Statistics.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("P"), 16);

            this.TreePlotSheetItemEnum("U", value);

            this._Serializer.ReadStartElement(tag);

            this.Element("A", value.Annotations, "A", this.Annotation, (a) => a.Clear());
            value.AxisFormat.Canonical = this.String("AM");
            value.Title = this.String("T");
            value.TitleFormat.Canonical = this.String("TM");
            value.TextFormat.Canonical = this.String("TextM");
            this.Element("ClassifierColors", value.ClassifierColors, "Classifier", this.ColorPattern, (a) => a.Clear());
            this.Element("BranchGates", value.BranchGates, "Gate", this.PlotGateListItem, (a) => a.Clear());
            this.Element("LeafGates", value.LeafGates, "Gate", this.PlotGateListItem, (a) => a.Clear());
            value.YAxisMaximum = this.Double("YAxisMaximum");
            value.YAxisMinimum = this.Double("YAxisMinimum");

            this._Serializer.ReadEndElement();

            if (!this._Serializer.IncludeAppState)
            {
                value.IsSelected = false;
            }
        }

        /// <summary>
        /// Only character 0 of "U" is used, as the Y axis bin scale.
        /// </summary>
        private void TreePlotSheetItemEnum(string tag, TreePlotSheetItem value)
        {
            string attributeValue = this._Serializer.GetAttribute(tag);

            if (attributeValue.Length >= 1)
            {
                value.YAxisScale = Load197.BinScaleEnum(attributeValue[0]);
            }
        }

        /// <summary>
        /// Linked compensation and linked detector settings are suspended for the whole read. Their
        /// links are checked only after both scopes are disposed, when every entry of this worklist
        /// has loaded. Nested child worklists come back through this method, so each level suspends
        /// and checks in turn.
        /// </summary>
        private void Worklist(string tag, Worklist value)
        {
            value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);

            using (LinkedCompensation.Suspend())
            {
                using (LinkedDetectorSettings.Suspend())
                {
                    this._Serializer.ReadStartElement(tag);

                    this.Element("Entries", value, "Entry", this.WorklistEntry);

                    this._Serializer.ReadEndElement();
                }
            }

            LinkedCompensation.CheckLink(value);
            LinkedDetectorSettings.CheckLink(value);
        }

        /// <summary>
        /// Appends a new entry and applies flags "F", location "L" and the "U" code before reading.
        /// The element itself is read inside a batch update opened with DisableUpdates.
        /// </summary>
        private void WorklistEntry(string tag, Worklist value)
        {
            var item = value.AppendNew();

            item.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
            item.Location = this._Serializer.GetIntAttribute("L");

            this.WorklistEntryEnum("U", item);

            using (item.StartBatchUpdate(SyncReason.DisableUpdates))
            {
                this._Serializer.ReadStartElement(tag);

                // The control number is read first but stored only after DataSet, the child
                // worklist and Protocol have loaded, and UpdateControlDetectors runs right after
                // it.
                int controlNumber = this.Int("ControlNumber");

                // File names, event count and UniqueId are present only when application state was
                // written.
                if (this._Serializer.IncludeAppState)
                {
                    item.FileName = this.String("FileName");
                    item.OutputEventCount = this.Int("OutputEventCount");
                    item.OutputFileName = this.String("OutputFileName");
                    item.UniqueId = this.Guid("UniqueId");
                }

                this.DataSet("DataSet", item.DataSet);
                this.Worklist("Children", item.Children);
                this.Protocol("Protocol", item.Protocol);

                LoadUtilities.StoreControlNumber(item, controlNumber);
                LoadUtilities.UpdateControlDetectors(item);

                // LabelOverrides is skipped without being read.
                if (this._Serializer.IsStartElement("LabelOverrides"))
                {
                    this._Serializer.SkipElement("LabelOverrides");
                }

                // Only sample ID indexes 0 and 1 are stored. Any other index is read and dropped.
                while (this._Serializer.IsStartElement("SampleID"))
                {
                    int index = this._Serializer.GetIntAttribute("I");

                    this._Serializer.ReadStartElement("SampleID");

                    string sampleID = this._Serializer.ReadString();

                    this._Serializer.ReadEndElement();

                    if (index >= 0 && index < 2)
                    {
                        item.SetSampleID(index, sampleID);
                    }
                }

                this._Serializer.ReadEndElement();

                // Without application state, the modified, opened-output and selected flags are
                // reset, while the batch update is still open.
                if (!this._Serializer.IncludeAppState)
                {
                    item.IsModified = false;
                }

                if (!this._Serializer.IncludeAppState)
                {
                    item.IsOutputOpenedInKaluza = false;
                }

                if (!this._Serializer.IncludeAppState)
                {
                    item.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Positional code: character 0 is the compensation algorithm, 1 the component type and 2
        /// the container type. "GCP" gives PositiveNegative, Control and Protocol.
        /// </summary>
        private void WorklistEntryEnum(string tag, WorklistEntry value)
        {
            string attributeValue = this._Serializer.GetAttribute(tag);

            if (attributeValue.Length >= 1)
            {
                switch (attributeValue[0])
                {
                    case 'N':
                        value.CompensationAlgorithm = CompensationAlgorithm.None;

                        break;

                    case 'G':
                        value.CompensationAlgorithm = CompensationAlgorithm.PositiveNegative;

                        break;

                    case 'O':
                        value.CompensationAlgorithm = CompensationAlgorithm.PositiveOnly;

                        break;

                    case 'A':
                        value.CompensationAlgorithm = CompensationAlgorithm.PositiveWithAutofluorescence;

                        break;
                }
            }

            if (attributeValue.Length >= 2)
            {
                switch (attributeValue[1])
                {
                    case 'A':
                        value.ComponentType = ComponentType.Autofluorescence;

                        break;

                    case 'C':
                        value.ComponentType = ComponentType.Control;

                        break;

                    case 'N':
                        value.ComponentType = ComponentType.None;

                        break;

                    case 'V':
                        value.ComponentType = ComponentType.Verification;

                        break;
                }
            }

            if (attributeValue.Length >= 3)
            {
                switch (attributeValue[2])
                {
                    case 'C':
                        value.ContainerType = ContainerType.Compensation;

                        break;

                    case 'O':
                        value.ContainerType = ContainerType.Composite;

                        break;

                    case 'P':
                        value.ContainerType = ContainerType.Protocol;

                        break;
                }
            }
        }

        /// <summary>
        /// Clamps the value into Sheet.MinimumZoom to Sheet.MaximumZoom. A value below the minimum
        /// becomes the minimum, and one above the maximum becomes the maximum.
        /// </summary>
        private static void Zoom(Sheet sheet, int value)
        {
            if (value < Sheet.MinimumZoom)
            {
                sheet.Zoom = Sheet.MinimumZoom;
            }
            else if (value > Sheet.MaximumZoom)
            {
                sheet.Zoom = Sheet.MaximumZoom;
            }
            else
            {
                sheet.Zoom = value;
            }
        }

        /// <summary>
        /// Consumes the current element whole, reading the end tag only when the element is not
        /// empty. It expects no child content.
        /// </summary>
        private void AdvanceElement(string tag)
        {
            bool isEmptyElement = this._Serializer.IsEmptyElement;

            this._Serializer.ReadStartElement(tag);

            if (!isEmptyElement)
            {
                this._Serializer.ReadEndElement();
            }
        }

        /// <summary>
        /// Repeats while the next element matches any handler's tag, choosing the first match in
        /// array order. Each handler must consume its element; otherwise the same element matches
        /// again and the loop never ends. It stops at the first element no handler knows and leaves
        /// that element to the caller.
        /// </summary>
        private void Collection(params TagHandler[] handlers)
        {
            while (true)
            {
                var item = handlers.FirstOrDefault((a) => this._Serializer.IsStartElement(a.Tag));
                if (item == null)
                {
                    break;
                }

                item.Action(item.Tag);
            }
        }

        /// <summary>
        /// Wraps Collection in the start and end tags of tag, and skips the end tag for an empty
        /// element.
        /// </summary>
        private void Element(string tag, params TagHandler[] handlers)
        {
            bool isEmptyElement = this._Serializer.IsEmptyElement;

            this._Serializer.ReadStartElement(tag);

            this.Collection(handlers);

            if (!isEmptyElement)
            {
                this._Serializer.ReadEndElement();
            }
        }

        /// <summary>
        /// Runs action only for a non-empty element. An empty one is just consumed.
        /// </summary>
        private void Element<T>(string tag, T value, Action<T> action)
        {
            bool isEmptyElement = this._Serializer.IsEmptyElement;

            this._Serializer.ReadStartElement(tag);

            if (!isEmptyElement)
            {
                action(value);

                this._Serializer.ReadEndElement();
            }
        }

        private void Element<T>(string tag, T value, string inner, Action<string, T> item)
        {
            this.Element(tag, value, inner, item, null, null);
        }

        private void Element<T>(string tag, T value, string inner, Action<string, T> item, Action<T> clear)
        {
            this.Element(tag, value, inner, item, clear, null);
        }

        /// <summary>
        /// Clears the target before reading, even when the element is empty, so an empty element
        /// leaves an empty collection. item is then called while the next element is inner, and
        /// each call must consume that element. refresh, when given, runs after the end tag.
        /// </summary>
        private void Element<T>(string tag, T value, string inner, Action<string, T> item, Action<T> clear, Action<T> refresh)
        {
            if (clear != null)
            {
                clear(value);
            }

            bool isEmptyElement = this._Serializer.IsEmptyElement;

            this._Serializer.ReadStartElement(tag);

            if (!isEmptyElement)
            {
                while (this._Serializer.IsStartElement(inner))
                {
                    item(inner, value);
                }

                this._Serializer.ReadEndElement();
            }

            if (refresh != null)
            {
                refresh(value);
            }
        }

        /// <summary>
        /// Pairs an element tag with the action that reads it, so that Collection can dispatch to
        /// it.
        /// </summary>
        private class TagHandler
        {
            public Action<string> Action { get; private set; }

            public string Tag { get; private set; }

            public static TagHandler Add(string tag, Action<string> action)
            {
                return new TagHandler()
                {
                    Tag = tag,
                    Action = action,
                };
            }

            /// <summary>
            /// Binds value into the action, so handlers that take an extra target argument fit the
            /// single-argument Action&lt;string&gt;.
            /// </summary>
            public static TagHandler Add<T>(string tag, Action<string, T> action, T value)
            {
                return new TagHandler()
                {
                    Tag = tag,
                    Action = (a) => action(a, value),
                };
            }
        }
    }
}
