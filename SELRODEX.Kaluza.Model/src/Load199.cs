/*
 * Rebuilds an in-memory analysis from an XML document read through a Serializer: a worklist of
 * entries, each with its data set, child worklist and protocol, whose parts include detectors,
 * measurements, gates, constraints, sheets and compensation. Analysis is the entry point; it
 * stores the serializer in a field that every other method reads, then descends element by element
 * in the exact order the document is laid out. The generic Element and Collection helpers run the
 * loops, handing each child element to a method or TagHandler chosen by its tag. Each element's
 * attributes are taken before ReadStartElement moves past its start tag. Cross-references such as
 * input gates, anchors and selected sheets are resolved after the things they point to have been
 * read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Linq;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
    //---------------------------------------------------------------------------

    internal class Load199 : ISerializerLoad
    {
        /// <summary>
        /// Set by Analysis and read by every other method, so Analysis must run before any of them;
        /// a later Analysis call replaces it.
        /// </summary>
        private Serializer _Serializer;

        //-----------------------------------------------------------------------

        private class TagHandler
        {
            /// <summary>
            /// Receives the tag that matched, so one callback can serve several tags and still know
            /// which element it is positioned on.
            /// </summary>
            public Action<string> Action { get; private set; }

            public string Tag { get; private set; }

            /// <summary>
            /// Pairs an element tag with a callback that takes only that tag; Collection compares
            /// Tag with the current element to pick the callback.
            /// </summary>
            public static TagHandler Add(string tag, Action<string> action)
            {
                return new TagHandler()
                {
                    Tag = tag,
                    Action = action
                };
            }

            /// <summary>
            /// Binds an extra argument by closure, so a method shaped (string tag, T value), such
            /// as Detector(tag, Protocol), can be registered directly; the value is fixed when the
            /// handler is built, not when it runs.
            /// </summary>
            public static TagHandler Add<T>(string tag, Action<string, T> action, T value)
            {
                return new TagHandler()
                {
                    Tag = tag,
                    Action = (a) => action(a, value)
                };
            }
        }
        //-----------------------------------------------------------------------

        public void Analysis(Serializer serializer, Analysis value)
        {
            // Must come first: AnalysisEnum and every later step read through this field.
            _Serializer = serializer;
            // The "U" attribute is read while the reader is still on the Analysis start tag,
            // before ReadStartElement moves into its content.
            AnalysisEnum("U", value);

            _Serializer.ReadStartElement("Analysis");
            // The Analysis element holds exactly one Worklist child, which carries the entire tree
            // of entries.
            Worklist("Worklist", value.Worklist);
            _Serializer.ReadEndElement();
        }

        //-----------------------------------------------------------------------

        private void AnalysisEnum(string tag, Analysis value)
        {
            // The first character of the attribute selects the mode; an empty string or an
            // unlisted character leaves CompensationMode as it was.
            var enums = _Serializer.GetAttribute(tag);

            if (enums.Length >= 1)
            {
                switch (enums[0])
                {
                    case 'A': value.CompensationMode = CompensationMode.Autocompensation;   break;
                    case 'N': value.CompensationMode = CompensationMode.None;               break;
                    case 'Q': value.CompensationMode = CompensationMode.QuickCompensation;  break;
                }
            }
        }

        //-----------------------------------------------------------------------

        private void Annotation(string tag, AnnotationList value)
        {
            // The annotation is obtained from the list first and then filled field by field from
            // the current element's attributes and text.
            var annotation = value.Add();
            // Attribute E holds two points as "x0,y0;x1,y1"; for example "1.5,2;3,4" gives X0 =
            // 1.5, Y0 = 2, X1 = 3, Y1 = 4.
            var p = _Serializer.GetAttribute("E");
            // F is a hexadecimal bit mask; "1A" becomes 26, and "FFFFFFFF" becomes -1 because
            // Convert.ToInt32 with base 16 reads the full 32-bit pattern.
            annotation.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            annotation.TextFormat.Canonical = _Serializer.GetAttribute("M");

            // Anything other than exactly one ";" separating two points, each with exactly one
            // ",", is rejected with NotSupportedException before any coordinate is stored.
            var coordsArray = p.Split(';');
            if (coordsArray.Length != 2)
            {
                throw new NotSupportedException("bad annotation");
            }

            var points0Array = coordsArray[0].Split(',');
            if (points0Array.Length != 2)
            {
                throw new NotSupportedException("bad annotation");
            }

            var points1Array = coordsArray[1].Split(',');
            if (points1Array.Length != 2)
            {
                throw new NotSupportedException("bad annotation");
            }
            // Invariant culture fixes "." as the decimal separator, so a file loads the same
            // whatever the machine's regional settings.
            annotation.X0 = double.Parse(points0Array[0], CultureInfo.InvariantCulture);
            annotation.X1 = double.Parse(points1Array[0], CultureInfo.InvariantCulture);
            annotation.Y0 = double.Parse(points0Array[1], CultureInfo.InvariantCulture);
            annotation.Y1 = double.Parse(points1Array[1], CultureInfo.InvariantCulture);
            // There is no separate ReadStartElement here: String(tag) consumes the whole
            // annotation element itself and returns its text content, "" for a self-closing
            // element.
            annotation.Text = String(tag);
            // Without application state the selection is cleared, so a loaded document never opens
            // with annotations already selected.
            if (!_Serializer.IncludeAppState) annotation.IsSelected = false;
        }

        //-----------------------------------------------------------------------

        private void Autofluorescence(string tag, Autofluorescence item)
        {
            // The counter is captured by the lambda, so each successive "Value" child writes the
            // next slot: the first to item[0], the second to item[1], and so on.
            var index = 0;

            Element(tag,
                TagHandler.Add("Value", (a) => item[index++] = Double(a)));
        }

        //-----------------------------------------------------------------------

        private static BinScale BinScaleEnum(char value)
        {
            // The character comes from a position in a "U" attribute; 'C' and 'P' are recognised
            // and any other character falls back to Count.
            switch (value)
            {
                case 'C': return BinScale.Count;
                case 'P': return BinScale.Percent;
            }

            return BinScale.Count;
        }

        //-----------------------------------------------------------------------
        private void BitField(string tag, BitField bits)
        {
            // Unlike the many direct reads of "F" in this class, this path checks the attribute
            // first and throws InvalidOperationException when it is absent.
            if (!_Serializer.HasAttribute(tag))
                throw new InvalidOperationException("unable to deserialize flags");

            // The hex text becomes the bit mask; "0C" gives 12, setting bits 2 and 3.
            bits.Value = Convert.ToInt32(_Serializer.GetAttribute(tag), 16);
        }

        //-----------------------------------------------------------------------

        private bool Boolean(string tag)
        {
            // bool.Parse accepts "True" or "false" in any letter case; a missing element makes
            // String return null and bool.Parse then throws ArgumentNullException.
            return bool.Parse(String(tag));
        }

        //-----------------------------------------------------------------------

        private byte Byte(string tag)
        {
            // Byte values run 0 to 255; "256" makes byte.Parse throw OverflowException.
            return byte.Parse(String(tag), CultureInfo.InvariantCulture);
        }

        //-----------------------------------------------------------------------

        private static ChartType ChartTypeEnum(char value)
        {
            // 'B' gives Bar; any other character, including unlisted ones, gives Line.
            switch (value)
            {
                case 'B': return ChartType.Bar;
                case 'L': return ChartType.Line;
            }

            return ChartType.Line;
        }

        //-----------------------------------------------------------------------

        private static ParticleSize ParticleSizeEnum(string value)
        {
            // Matches the whole attribute string, so "Sub" and "S" are different sizes; any other
            // text, null included, throws.
            switch (value)
            {
                case "Sub": return ParticleSize.Submicron;
                case "S": return ParticleSize.Small;
                case "L": return ParticleSize.Large;
            }

            throw new NotSupportedException("unknown particle size");
        }

        //-----------------------------------------------------------------------

        private void ColorBandList(string tag, ColorBandList value)
        {
            // Cleared first so the result holds only the bands in the attribute; without the
            // attribute the list stays empty.
            value.Clear();
            if (_Serializer.HasAttribute(tag))
            {
                var enums = _Serializer.GetAttribute(tag);

                // The attribute is a comma-separated list of "threshold:pattern" pairs; for
                // example "FF:S00FF00" gives threshold 255 with a Solid pattern whose colour value
                // is 0x00FF00.
                foreach (var bandString in enums.Split(','))
                {
                    var bandArray = bandString.Split(':');
                    // The pattern part needs at least two characters: the pattern letter and at
                    // least one hex digit of colour.
                    if (bandArray.Length != 2 || bandArray[1].Length < 2)
                    {
                        throw new NotSupportedException("bad color band");
                    }

                    // The threshold is parsed as hexadecimal, so "10" means 16, not 10.
                    value.Add(new ColorBand()
                    {
                        Color = ColorPattern(bandArray[1]),
                        Threshold = Convert.ToInt32(bandArray[0], 16)
                    });
                }
            }
        }

        //-----------------------------------------------------------------------

        private static ColorMode ColorModeEnum(char value)
        {
            switch (value)
            {
                case 'D': return ColorMode.Density;
                case 'E': return ColorMode.Event;
                case 'S': return ColorMode.Solid;
            }

            return ColorMode.Solid;
        }

        //-----------------------------------------------------------------------

        private static ColorPattern ColorPattern(string value)
        {
            // A null or empty string gives a default ColorPattern instead of null, so callers such
            // as LineColor and FillColor always receive a value; an unknown pattern letter still
            // throws inside NullableColorPattern.
            var pattern = NullableColorPattern(value);

            return pattern != null
                 ? pattern.GetValueOrDefault()
                 : new ColorPattern();
        }

        //-----------------------------------------------------------------------

        private void ColorPattern(string tag, IList<ColorPattern> value)
        {
            // String(tag) consumes the whole child element, such as one "Classifier", and its text
            // is parsed as a colour pattern and appended in document order.
            value.Add(ColorPattern(String(tag)));
        }

        //-----------------------------------------------------------------------

        private void Compensation(ListmodeCompensation value)
        {
            // Autofluorescence must come before Spillover because the reader only moves forward
            // and the document stores them in that order.
            Autofluorescence("Autofluorescence", value.Autofluorescence);
            Spillover("Spillover", value.Spillover);
        }

        //-----------------------------------------------------------------------


        private void CorrelationDataSet(string tag, CorrelationDataSetCollection value)
        {
            // The data set is added first, then its bit mask is taken from F while the reader
            // still sits on the start tag.
            CorrelationDataSet item = value.Add();
            item.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);

            // Inside the element only the title T is read; the end tag must follow it directly.
            _Serializer.ReadStartElement(tag);
            item.Title = String("T");
            _Serializer.ReadEndElement();
        }

        //-----------------------------------------------------------------------


        private void CorrelationSeries(string tag, CorrelationSeriesCollection value)
        {
            CorrelationSeries item = value.Add();
            item.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            // G is stored as a plain string here, not resolved to a gate object as InputGate does
            // elsewhere.
            item.InputGate = _Serializer.GetAttribute("G");

            // M is optional; when absent the series has a null Measurement.
            item.Measurement = _Serializer.HasAttribute("M") 
                            ? _Serializer.GetAttribute("M") 
                            : null;
            // S is required; ScaleEnum throws on a missing or unknown scale letter.
            item.Scale = ScaleEnum(_Serializer.GetAttribute("S"));

            _Serializer.ReadStartElement(tag);
            item.Title = String("T");
            // A missing LineColor element gives the default colour pattern, not an error.
            item.LineColor = ColorPattern(String("LineColor"));
            _Serializer.ReadEndElement();
        }

        //-----------------------------------------------------------------------


        private void CorrelationSheetItem(string tag, CorrelationSheetItem value)
        {
            // All four attribute-based fields are set before ReadStartElement, since attributes
            // belong to the start tag.
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            CorrelationSheetItemEnum("U", value);

            _Serializer.ReadStartElement(tag);

            // The clear delegate runs before reading, so existing annotations are dropped even
            // when the "A" container is self-closing; the container itself must be present because
            // Element reads its start tag unconditionally.
            Element("A", value.Annotations, "A", Annotation, (a) => a.Clear());
            // Simple text fields read through String may be omitted and come back null, but their
            // relative order must match the document because the reader never moves backward.
            value.AxisFormat.Canonical = String("AM");
            value.Title = String("T");
            value.TitleFormat.Canonical = String("TM");
            value.TextFormat.Canonical = String("TextM");
            // Data sets and series each sit under their own container with "DataSet" and "Series"
            // children.
            Element("CorrelationDataSets", value.CorrelationDataSets, "DataSet", CorrelationDataSet, (a) => a.Clear());
            Element("CorrelationSeries", value.CorrelationSeries, "Series", CorrelationSeries, (a) => a.Clear());
            // Int on a missing element passes null to int.Parse and throws, so
            // NormalizationReferenceIndex is required.
            value.NormalizationReferenceIndex = Int("NormalizationReferenceIndex");
            value.XAxisLabel = String("XAxisLabel");
            value.YAxisMaximum = Double("YAxisMaximum");
            value.YAxisMinimum = Double("YAxisMinimum");

            _Serializer.ReadEndElement();
            // Applied after the end tag so nothing read above can set the selection back.
            if (!_Serializer.IncludeAppState) value.IsSelected = false;
        }

        //-----------------------------------------------------------------------

        private void CorrelationSheetItemEnum(string tag, CorrelationSheetItem value)
        {
            // Each position of the "U" string encodes one property; for example "BVRP" gives Bar,
            // CV, ReferenceDataSet and Percent, while a two-character string sets only the first
            // two and leaves the rest unchanged.
            var enums = _Serializer.GetAttribute(tag);

            if (enums.Length >= 1)
            {
                value.ChartType = ChartTypeEnum(enums[0]);
            }

            if (enums.Length >= 2)
            {
                value.CorrelationStatistic = CorrelationStatisticEnum(enums[1]);
            }

            if (enums.Length >= 3)
            {
                value.NormalizationMethod = NormalizationMethodEnum(enums[2]);
            }

            if (enums.Length >= 4)
            { 
                value.YAxisScale = BinScaleEnum(enums[3]);
            }
        }

        //-----------------------------------------------------------------------

        private static CorrelationStatistic CorrelationStatisticEnum(char value)
        {
            // Letters are not always initials: 'V' is CV, 'X' Maximum, 'N' Minimum, 'D' Median and
            // 'E' PercentGated; anything unlisted gives ArithmeticMean.
            switch (value)
            {
                case 'A': return CorrelationStatistic.ArithmeticMean;
                case 'C': return CorrelationStatistic.Count;
                case 'V': return CorrelationStatistic.CV;
                case 'G': return CorrelationStatistic.GeometricMean;
                case 'H': return CorrelationStatistic.HPCV;
                case 'X': return CorrelationStatistic.Maximum; 
                case 'D': return CorrelationStatistic.Median;
                case 'N': return CorrelationStatistic.Minimum; 
                case 'M': return CorrelationStatistic.Mode;
                case 'E': return CorrelationStatistic.PercentGated;
                case 'T': return CorrelationStatistic.PercentTotal; 
                case 'S': return CorrelationStatistic.StdDev;
            }

            return CorrelationStatistic.ArithmeticMean;
        }

        //-----------------------------------------------------------------------

        private void DataColumn(string tag, DataColumnList value)
        {
            // The column is created under its name from attribute N, then its encoded flags from U
            // are applied before entering the element.
            var column = value.Add(_Serializer.GetAttribute("N"));
            DataColumnEnum("U", column);

            _Serializer.ReadStartElement(tag);
            column.Description = String("Description");
            column.Detector = String("Detector");
            // Most properties go through setter methods rather than property assignment; every
            // numeric field here is required, since Double and Int throw on a missing element.
            column.SetGain(Double("Gain"));
            column.HighBits = Int("HighBits");
            column.SetLogBase(Double("LogBase"));
            column.SetLogDecades(Double("LogDecades"));
            column.SetMaximumValue(Double("MaximumValue"));
            column.SetOriginalName(String("OriginalName"));
            column.SetRange(Double("Range"));
            // The document stores the column index before the data set index, so both are read in
            // that order and then passed to SetSourceIndexes as (dataSet, column).
            var sourceColumnIndex = Int("SourceColumnIndex");
            var sourceDataSetIndex = Int("SourceDataSetIndex");
            column.SetSourceIndexes(sourceDataSetIndex, sourceColumnIndex);
            column.SetVoltage(Double("Voltage"));
            _Serializer.ReadEndElement();
        }

        //-----------------------------------------------------------------------

        private void DataColumnEnum(string tag, DataColumn value)
        {
            // Four positions: scale, signal measurement, source type and state; for example "OAFV"
            // gives Logarithmic, Area, Fluorescence and Visible.
            var enums = _Serializer.GetAttribute(tag);

            if (enums.Length >= 1)
            {
                switch (enums[0])
                {
                    case 'I': value.SetScale(Core.Scale.Linear);    break;
                    case 'O': value.SetScale(Core.Scale.Logarithmic); break;
                    case 'U': value.SetScale(Core.Scale.Unknown); break;
                }
            }

            if (enums.Length >= 2)
            {
                switch (enums[1])
                {
                    case 'A': value.SignalMeasurement = Core.SignalMeasurement.Area;     break;
                    case 'H': value.SignalMeasurement = Core.SignalMeasurement.Height;   break;
                    case 'T': value.SignalMeasurement = Core.SignalMeasurement.Time;     break;
                    case 'U': value.SignalMeasurement = Core.SignalMeasurement.Unknown;  break;
                    case 'W': value.SignalMeasurement = Core.SignalMeasurement.Width;    break;
                }
            }

            if (enums.Length >= 3)
            {
                switch (enums[2])
                {
                    case 'F': value.SourceType = Core.SourceType.Fluorescence;        break;
                    case 'R': value.SourceType = Core.SourceType.Ratio;           break;
                    case 'S': value.SourceType = Core.SourceType.Scatter;             break;
                    case 'T': value.SourceType = Core.SourceType.Time;           break;
                    case 'U': value.SourceType = Core.SourceType.Unknown;           break;
                }
            }

            // State 'D' calls SetDisabled instead of assigning State; unlisted characters leave
            // the state unchanged.
            if (enums.Length >= 4)
            {
                switch (enums[3])
                {
                    case 'C': value.State = DataColumnState.Compensation; break;
                    case 'D': value.SetDisabled();                        break;
                    case 'H': value.State = DataColumnState.Hidden;       break;
                    case 'V': value.State = DataColumnState.Visible;      break;
                }
            }
        }

        //-----------------------------------------------------------------------

        private void DataSegmentListItem(string tag, DataSegmentList value)
        {
            // Guid.Empty means no session attribute was given and the serializer's own cache is
            // used.
            System.Guid cacheSession = System.Guid.Empty;
            var segmentIndex = int.Parse(_Serializer.GetAttribute("I"), CultureInfo.InvariantCulture);
            var title = _Serializer.HasAttribute("T")
                      ? _Serializer.GetAttribute("T")
                      : null;

            if (_Serializer.HasAttribute("Session"))
            {
                // The Guid constructor throws FormatException when the text is not a recognised
                // Guid format.
                cacheSession = new System.Guid(_Serializer.GetAttribute("Session"));
            }

            var callsCache = _Serializer.Cache;

            // With a session, the stored data is looked up in that session's file cache, and a
            // missing cache stops the load with the data-set-not-available message.
            if (cacheSession != System.Guid.Empty)
            {
                callsCache = FileCache.FindCache(cacheSession);

                if (callsCache == null)
                    throw new KaluzaException(ModelMessages.OriginalDataSetNotAvailable());
            }

            // Whatever cache the item was found in, a copy is acquired into the serializer's own
            // cache, and that copy is what the segment uses.
            var callsItem = _Serializer.Cache.AcquireCopy(
                callsCache.Find(_Serializer.GetAttribute("N")));
            if (callsItem == null)
                throw new KaluzaException(ModelMessages.OriginalDataSetNotAvailable());

            // Registers the acquired copy with the serializer so it is tracked along with the
            // other cache items of this load.
            _Serializer.AddCacheItem(callsItem);
            var newSegment = value.Add(title, callsItem, segmentIndex);
            // Bounds are cleared so that only the bounds listed in the document remain on the new
            // segment.
            newSegment.ClearLowerBounds();
            newSegment.ClearUpperBounds();

            // IsEmptyElement must be sampled before ReadStartElement, which moves off the start
            // tag; a self-closing element has no end tag to read, so the flag decides whether
            // ReadEndElement runs.
            var isEmpty = _Serializer.IsEmptyElement;
            _Serializer.ReadStartElement(tag);

            if (!isEmpty)
            {
                // Lower bounds precede upper bounds; each is an optional list of index and value
                // pairs.
                IntDoublePairs("Lower", newSegment.SetLowerBound);
                IntDoublePairs("Upper", newSegment.SetUpperBound);

                _Serializer.ReadEndElement();
            }
        }

        //-----------------------------------------------------------------------

        private void DataSet(string tag, DataSet value)
        {
            // K and N are taken from the start tag before entering the element.
            value.DisplayFormula = _Serializer.GetAttribute("K");
            value.Name = _Serializer.GetAttribute("N");

            _Serializer.ReadStartElement(tag);
            // Columns are cleared and then rebuilt from the "Column" children.
            Element("Columns",     value.Columns,     "Column",   DataColumn,             (a) => a.Clear());

            // EngineID is read only when the serializer includes application state.
            if (_Serializer.IncludeAppState)
            { 
                value.EngineID = NullableInt("EngineID");
            }
            Element("Metadata",    value.Metadata,    "Entry",    MetadataCollectionItem, (a) => a.Clear());
            // A missing or empty Pad element gives null rather than zero.
            value.Pad = NullableDouble("Pad");
            Element("Segments",    value.Segments,    "Segment",  DataSegmentListItem,    (a) => a.Clear());
            // SignalPriority is a required container of "Signal" children, each holding one
            // letter; for example A then H gives the priority array [Area, Height]. An unknown
            // letter throws.
            var temp = new List<Core.SignalMeasurement>();
            _Serializer.ReadStartElement("SignalPriority");

            while (_Serializer.IsStartElement("Signal"))
            {
                _Serializer.ReadStartElement("Signal");
                temp.Add(SignalMeasurementEnum(_Serializer.ReadString()));
                _Serializer.ReadEndElement();
            }

            _Serializer.ReadEndElement();
            value.SetSignalPriority(temp.ToArray());

            // Compensation runs only when SourceCompensation is not self-closing.
            Element("SourceCompensation", value.SourceCompensation, Compensation);
            _Serializer.ReadEndElement();
        }

        //-----------------------------------------------------------------------

        private DataSetRef DataSetRef(string tag, Protocol protocol)
        {
            // The attribute holds an integer index into the protocol's data set references;
            // whatever Find returns for it is returned, and a missing attribute makes int.Parse
            // throw.
            var value = _Serializer.GetAttribute(tag);
            var temp = int.Parse(value, CultureInfo.InvariantCulture);
            return protocol.DataSetRefs.Find(temp);
        }

        //-----------------------------------------------------------------------

        private DateTime DateTime(string tag)
        {
            // Parsed with invariant culture, so the date text does not depend on the machine's
            // regional format.
            return System.DateTime.Parse(String(tag), CultureInfo.InvariantCulture);
        }

        //-----------------------------------------------------------------------

        private void DateTimeSheetItem(string tag, DateTimeSheetItem value)
        {
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            // TextFormat is assigned twice: from attribute M here and from element TextM below;
            // the later assignment wins, even when TextM is absent and String returns null.
            value.TextFormat.Canonical = _Serializer.GetAttribute("M");

            DateTimeSheetItemEnum("U", value);

            _Serializer.ReadStartElement(tag);

            value.AxisFormat.Canonical = String("AM");
            value.Title = String("T");
            value.TitleFormat.Canonical = String("TM");
            value.TextFormat.Canonical = String("TextM");
            value.LastUpdate = DateTime("LastUpdate");

            _Serializer.ReadEndElement();
            if (!_Serializer.IncludeAppState) value.IsSelected = false;
        }

        //-----------------------------------------------------------------------

        private void DateTimeSheetItemEnum(string tag, DateTimeSheetItem value)
        {
            // Only the first character is used; K, L, R, S and T select the five formats and any
            // other leaves the format unchanged.
            var enums = _Serializer.GetAttribute(tag);

            if (enums.Length >= 1)
            {
                switch (enums[0])
                {
                    case 'K': value.DateTimeFormat = DateTimeFormat.LongDate;     break;
                    case 'L': value.DateTimeFormat = DateTimeFormat.LongDateTime; break;
                    case 'R': value.DateTimeFormat = DateTimeFormat.ShortDate;    break;
                    case 'S': value.DateTimeFormat = DateTimeFormat.ShortDateTime; break;
                    case 'T': value.DateTimeFormat = DateTimeFormat.Time;          break;
                }
            }
        }

        //-----------------------------------------------------------------------

        private decimal Decimal(string tag)
        {
            // Invariant culture; a missing element throws because decimal.Parse receives null.
            return decimal.Parse(String(tag), CultureInfo.InvariantCulture);
        }

        //-----------------------------------------------------------------------

        private void Detector(string tag, Protocol value)
        {
            // Name and source type come from attributes N and ST; ST must be one of the letters
            // SourceTypeEnum knows or the load stops.
            var name = _Serializer.GetAttribute("N");
            var sourceType = SourceTypeEnum(_Serializer.GetAttribute("ST"));
            // An existing detector of the same name is updated rather than duplicated; otherwise a
            // new one is added.
            var item = value.Detectors[name];

            if (item != null)
            {
                item.SourceType = sourceType;
            }
            else
            {
                item = value.AddDetector(name, sourceType);
            }

            _Serializer.ReadStartElement(tag);
            // Description, Gain and Voltage must appear in this order; Gain is parsed as decimal
            // and Voltage as int, both required.
            item.SetDescriptionCore(String("Description"));
            item.Gain = Decimal("Gain");
            item.Voltage = Int("Voltage");
            _Serializer.ReadEndElement();
        }

        //-----------------------------------------------------------------------

        private void DetectorCompensation(string tag, DetectorCompensation value)
        {
            // Unlike most loaders here, this one enters the element first, so everything below is
            // read from child elements.
            _Serializer.ReadStartElement(tag);

            // Frozen is a required boolean child; when true the compensation is frozen before the
            // detector list and values are applied.
            if (Boolean("Frozen"))
            {
                value.Freeze();
            }

            // Optional list whose "size" attribute gives the number of "D" children; for example
            // size 3 reads three detector names into the array in order.
            if (_Serializer.IsStartElement("CompensatedDetectors"))
            {
                var size = IntAttribute("size");
                var defaults = new string[size];
                _Serializer.ReadStartElement("CompensatedDetectors");

                for (int index = 0; index < size; ++index)
                {
                    defaults[index] = String("D");
                }

                // The end tag is read only when size is above zero, so the element is expected to
                // be self-closing exactly when it lists no detectors.
                if (size > 0) _Serializer.ReadEndElement();
                value.UpdateDetectors(defaults);
            }

            // The "AF" container holds an optional default "DA" value and any number of "AV"
            // entries whose detector name and value come from attributes D and V.
            Element("AF", 
                TagHandler.Add("DA", (defaultAF) => value.DefaultAutofluorescence = Double(defaultAF)),
                TagHandler.Add("AV", (autofluorescence) =>
            {
                var name = _Serializer.GetAttribute("D");
                var item = DoubleAttribute("V");
                // Each AV entry is consumed by a single ReadStartElement after its attributes are
                // read, so AV entries are expected to be self-closing.
                _Serializer.ReadStartElement("AV");
                value.Autofluorescence[name] = item;
            }));

            // The "S" container lists spillover cells, each "SV" keyed by source S and compensated
            // detector C, with its value in V.
            Element("S", 
                TagHandler.Add("SV", (spillover) =>
            {
                var from = _Serializer.GetAttribute("S");
                var to = _Serializer.GetAttribute("C");
                var item = DoubleAttribute("V");
                _Serializer.ReadStartElement("SV");
                value.Spillover[from, to] = item;
            }));

            // The runtime state defaults to revision 0 and no arrays; each part below is optional.
            var revision = 0;
            double[] afVector = null;
            double[,] spillover = null;
            int[,] map = null;

            if (_Serializer.IsStartElement("Revision"))
            {
                revision = Int("Revision");
            }

            // The vector has "size" entries; size 3 reads three "AV" values into afVector[0..2].
            if (_Serializer.IsStartElement("AFVector"))
            {
                var size = IntAttribute("size");
                afVector = new double[size];
                _Serializer.ReadStartElement("AFVector");
                for(int index = 0; index < size; index ++)
                {
                    afVector[index] = Double("AV");
                }
                if (size > 0) _Serializer.ReadEndElement();
            }

            // Values are stored row by row: with size 2 the four SV values a, b, c, d fill
            // [0,0]=a, [0,1]=b, [1,0]=c, [1,1]=d.
            if (_Serializer.IsStartElement("SpilloverMatrix"))
            {
                var size = IntAttribute("size");
                spillover = new double[size, size];
                _Serializer.ReadStartElement("SpilloverMatrix");
                for (int row = 0; row < size; row++)
                {
                    for (int col = 0; col < size; col ++)
                    {
                        spillover[row, col] = Double("SV");
                    }
                }
                if (size > 0) _Serializer.ReadEndElement();
            }

            // The map uses the same row-by-row layout as the matrix, with integer "SM" values.
            if (_Serializer.IsStartElement("SpilloverMap"))
            {
                var size = IntAttribute("size");
                map = new int[size, size];
                _Serializer.ReadStartElement("SpilloverMap");
                for (int row = 0; row < size; row++)
                {
                    for (int col = 0; col < size; col++)
                    {
                        map[row, col] = Int("SM");
                    }
                }
                if (size > 0) _Serializer.ReadEndElement();
            }

            // The runtime state is applied only when vector, matrix and map are all present; a
            // Revision alone has no effect.
            if (afVector != null && spillover != null && map != null)
            {
                value.UpdateRuntimeState(revision, afVector, spillover, map);
            }

            // Invalidate is called whether or not runtime state was applied.
            value.Invalidate();
            _Serializer.ReadEndElement();
        }

        //-----------------------------------------------------------------------

        private double Double(string tag)
        {
            // Element text with invariant culture; a missing element passes null to double.Parse,
            // which throws.
            return double.Parse(String(tag), CultureInfo.InvariantCulture);
        }

        //-----------------------------------------------------------------------

        private double DoubleAttribute(string attributeName)
        {
            // Attribute counterpart of Double, again with invariant culture.
            return double.Parse(_Serializer.GetAttribute(attributeName), CultureInfo.InvariantCulture);
        }

        //-----------------------------------------------------------------------

        static private FlowRate FlowRateEnum(string value)
        {
            // Whole-string match of L, M or H; any other value throws.
            switch (value)
            {
                case "L": return FlowRate.Low;
                case "M": return FlowRate.Medium;
                case "H": return FlowRate.High;
            }

            throw new NotSupportedException("unknown flow rate");
        }

        //-----------------------------------------------------------------------

        private void FourPartConstraint<T>(string tag, GateConstraintCollection value, Action<T,T,T,T> action) where T : Gate
        {
            // Gates and data set references both come from the protocol that owns the constraint
            // collection.
            var gates = value.Owner.Gates;
            var refs = gates.Owner.DataSetRefs;

            // Each corner is named by a pair of attributes, data set index (for example LLJ) and
            // gate name (LLG); the "as T" cast makes a gate of the wrong type count as missing, so
            // it also throws.
            var ll = FourPartMember("LLJ", "LLG", gates, refs) as T; if (ll == null) throw new NotSupportedException("cannot find a valid lower left gate");
            var lr = FourPartMember("LRJ", "LRG", gates, refs) as T; if (lr == null) throw new NotSupportedException("cannot find a valid lower right gate");
            var ul = FourPartMember("ULJ", "ULG", gates, refs) as T; if (ul == null) throw new NotSupportedException("cannot find a valid upper left gate");
            var ur = FourPartMember("URJ", "URG", gates, refs) as T; if (ur == null) throw new NotSupportedException("cannot find a valid upper right gate");
            // The constraint is created from the four gates before the element is consumed; the
            // element is read with one ReadStartElement, so it is expected to be self-closing.
            action(ll, lr, ul, ur);

            _Serializer.ReadStartElement(tag);
        }

        //-----------------------------------------------------------------------

        private Gate FourPartMember(string ds, string name, GateList gates, DataSetRefCollection refs)
        {
            // Returns null instead of throwing for a missing attribute, an unparsable index or an
            // unknown data set reference; FourPartConstraint turns that null into an error for the
            // corner concerned.
            if (!_Serializer.HasAttribute(ds)) return null;
            if (!_Serializer.HasAttribute(name)) return null;
            var refIndex = _Serializer.GetAttribute(ds);
            var memberName = _Serializer.GetAttribute(name);
            int index = 0;

            if (!Invariant.TryParse(refIndex, out index)) return null;

            DataSetRef dataSetRef = refs.Find(index);

            return dataSetRef != null ? gates.Find(dataSetRef, memberName) : null;
        }

        //-----------------------------------------------------------------------

        private void GalliosAcquisitionSettings(string tag, Protocol protocol)
        {
            // When CreateAcquisitionSettings returns false the existing settings object is kept
            // and Reset is called on it before it is refilled.
            if (!protocol.CreateAcquisitionSettings())
                protocol.AcquisitionSettings.Reset();

            var setting = protocol.AcquisitionSettings;
            // PS and FR are whole-string codes; unknown values throw from ParticleSizeEnum and
            // FlowRateEnum.
            setting.ParticleSize = ParticleSizeEnum(_Serializer.GetAttribute("PS"));
            // The flags attribute is required here, unlike the unchecked F reads elsewhere.
            BitField("F", setting.BitField);
            setting.FlowRate = FlowRateEnum(_Serializer.GetAttribute("FR"));

            _Serializer.ReadStartElement(tag);
            setting.DiscriminatorDetectorName = String("DD");
            setting.DiscriminatorValue = Int("DV");

            // "EM" lists enabled measurements as "M" children naming protocol measurements; there
            // is no clear delegate, so they are added to the reset settings.
            Element("EM", setting, "M", MeasurementRef);

            setting.StopCount = Int("SC");
            // SG is optional and gives a null stop gate when absent.
            setting.StopGate = GateRef("SG", setting.Protocol);
            // TimeSpan in invariant form; "00:05:00" is five minutes, and a missing ST element
            // throws.
            setting.StopTime = TimeSpan.Parse(String("ST"), CultureInfo.InvariantCulture);

            _Serializer.ReadEndElement();
        }

        //-----------------------------------------------------------------------
        private void GateAxis(string tag, GateAxisList value)
        {
            var item = value.Add();

            // Length defaults to 1 and Angle to 0 when the H and L attributes are absent.
            item.Length = 1;
            if (_Serializer.HasAttribute("H"))
            {
                item.Length = double.Parse(_Serializer.GetAttribute("H"), CultureInfo.InvariantCulture);
            }

            item.Angle = 0;
            if (_Serializer.HasAttribute("L"))
            {
                item.Angle = double.Parse(_Serializer.GetAttribute("L"), CultureInfo.InvariantCulture);
            }

            if (_Serializer.HasAttribute("M"))
            {
                var name = _Serializer.GetAttribute("M");
                // The measurement name is resolved through the protocol of the gate's data set; an
                // unknown name stops the load.
                var measurement = value.Owner.DataSetRef.Protocol.Measurements[name];
                if (measurement == null) throw new NotSupportedException("cannot find measurement");
                item.Measurement = measurement;
            }

            // Without S the axis keeps its existing scale.
            if (_Serializer.HasAttribute("S"))
            {
                item.Scale = ScaleEnum(_Serializer.GetAttribute("S"));
            }

            // A single ReadStartElement consumes the axis, so axis elements are expected to be
            // self-closing.
            _Serializer.ReadStartElement(tag);
        }

        //-----------------------------------------------------------------------

        private void GateCoefficient(GateCoefficientList value)
        {
            // Reads the text at the current position; the caller has already entered the
            // Coefficient element.
            var temp = _Serializer.ReadString();
            var item = double.Parse(temp, CultureInfo.InvariantCulture);

            value.Add(item);
        }

        //-----------------------------------------------------------------------

        private void GateCoefficientListItem(string tag, GateCoefficientList value)
        {
            // Each "Coefficient" element wraps one number; a self-closing one adds nothing because
            // the action is skipped for empty elements.
            Element(tag, value, GateCoefficient);
        }

        //-----------------------------------------------------------------------

        private void GateConstraints(string tag, GateConstraintCollection value)
        {
            // Cleared first; Hinged, Linked and Quadrant children may then appear in any order and
            // mix.
            value.Clear();

            Element(tag,
                TagHandler.Add("Hinged", HingedGateConstraint, value),
                TagHandler.Add("Linked", LinkedGateConstraint, value),
                TagHandler.Add("Quadrant", QuadrantGateConstraint, value));
        }

        //-----------------------------------------------------------------------

        private void Gate(string tag, GateList value, Func<DataSetRef, string, Gate> add, Dictionary<Gate, object[]> input, List<Gate> order)
        {
            // Gates use the protocol's default data set unless attribute D names another by index.
            var dataSetRef = value.Owner.DataSetRefs.Default;

            if (_Serializer.HasAttribute("D"))
            {
                dataSetRef = DataSetRef("D", value.Owner);
            }

            var name = _Serializer.GetAttribute("N");
            // The add delegate creates the gate of the kind chosen by the element tag in Gates.
            var gate = add(dataSetRef, name);
            var color = _Serializer.HasAttribute("C")
                      ? _Serializer.GetAttribute("C")
                      : null;

            // A missing or empty C attribute marks the gate as using the default colour; an
            // unknown pattern letter throws.
            var pattern = NullableColorPattern(color);
            if(pattern != null)
            {
                gate.Color = pattern.Value;
            }
            else
            {
                gate.IsDefaultColor = true;
            }

            // The flags attribute F is required; Convert.ToInt32 throws on null or non-hex text.
            gate.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);

            // The input gate is captured as raw text only, because it may appear later in the
            // document; Gates resolves it once every gate exists.
            var inputGateName   = _Serializer.HasAttribute("G") ? _Serializer.GetAttribute("G") : null;
            var inputGateDataSetIndex  = _Serializer.HasAttribute("J") ? _Serializer.GetAttribute("J") : null;

            // Angle and Zoom default to 0 when their attributes are absent.
            gate.Angle = 0;
            if (_Serializer.HasAttribute("L"))
            {
                gate.Angle = double.Parse(_Serializer.GetAttribute("L"), CultureInfo.InvariantCulture);
            }

            // The first character of U selects the gate statistics.
            GateEnum("U", gate);

            gate.Zoom = 0;
            if (_Serializer.HasAttribute("Z"))
            {
                gate.Zoom = double.Parse(_Serializer.GetAttribute("Z"), CultureInfo.InvariantCulture);
            }

            _Serializer.ReadStartElement(tag);

            Element("A", gate.Axes, "A", GateAxis, (a) => a.Clear());

            // Coefficients are always cleared, and refilled only when the optional container is
            // present.
            gate.Coefficients.Clear();
            if (_Serializer.IsStartElement("Coefficients"))
            {
                Element("Coefficients", gate.Coefficients, "Coefficient", GateCoefficientListItem);
            }

            if (_Serializer.IncludeAppState)
            { 
                gate.EngineID = NullableInt("EngineID");
            }

            // A missing ExpressionText element becomes an empty string, not null.
            gate.ExpressionText = String("ExpressionText") ?? string.Empty;
            // Missing offset elements give PointM.Default.
            gate.LabelOffset = GateOffset("LabelOffset");
            gate.Offset = GateOffset("Offset");

            gate.Points.Clear();
            // The required "P" container holds "P" point children; points are cleared before it is
            // read.
            Element("P", gate.Points, GatePointList);

            // A link is recorded only when both G and J are present and J parses as an integer;
            // otherwise the gate keeps no input gate.
            if (inputGateName != null && inputGateDataSetIndex != null)
            {
                int index = 0;
                if (Invariant.TryParse(inputGateDataSetIndex, out index))
                {
                    input[gate] = new object[] { inputGateName, index };
                }
            }

            // Every gate is recorded in document order so Gates can restore that order afterwards.
            order.Add(gate);

            _Serializer.ReadEndElement();
            if (!_Serializer.IncludeAppState) gate.IsSelected = false;
        }

        //-----------------------------------------------------------------------

        private void GateEnum(string tag, Gate value)
        {
            // C, N, G and T select the statistics; other characters leave them unchanged.
            var enums = _Serializer.GetAttribute(tag);

            if (enums.Length >= 1)
            {
                switch (enums[0])
                {
                    case 'C': value.GateStatistics = GateStatistics.Count;        break;
                    case 'N': value.GateStatistics = GateStatistics.None;         break;
                    case 'G': value.GateStatistics = GateStatistics.PercentGated; break;
                    case 'T': value.GateStatistics = GateStatistics.PercentTotal; break;
                }
            }
        }

        //-----------------------------------------------------------------------

        private void GateHistoryListItem(string tag, GateHistoryList value)
        {
            // History entries name existing gates by G and J, so the protocol's gates must already
            // be loaded.
            Gate gate = null;

            if (_Serializer.HasAttribute("G") && _Serializer.HasAttribute("J"))
            {
                var name = _Serializer.GetAttribute("G");
                var refIndex = _Serializer.GetAttribute("J");
                int index = 0;

                if (Invariant.TryParse(refIndex, out index))
                {
                    DataSetRef reference =  value.Owner.DataSetRefs.Find(index);

                    if (reference != null)
                    {
                        gate = value.Owner.Gates.Find(reference, name);
                        // The entry element is consumed only after a successful lookup, and it is
                        // expected to be self-closing.
                        _Serializer.ReadStartElement(tag);
                    }
                }
            }

            // Any missing attribute, unparsable index, unknown data set or unknown gate ends up
            // here as an error.
            if (gate == null) throw new NotSupportedException("cannot find a valid linked gate");
            value.AddAtEnd(gate);
        }

        //-----------------------------------------------------------------------

        private PointM GateOffset(string tag)
        {
            // The offset text is "x,y"; when the element is absent the default point is used
            // instead of calling PointM with null.
            var temp = String(tag);

            return temp == null
                 ? Model.PointM.Default
                 : PointM(temp);
        }

        //-----------------------------------------------------------------------

        private void GatePointList(GatePointList value)
        {
            // Each point sits in the O attribute of a self-closing "P" child and is consumed with
            // one ReadStartElement; for example O="10.5,20" adds (10.5, 20).
            while (_Serializer.IsStartElement("P"))
            {
                var temp = _Serializer.GetAttribute("O");
                value.Add(PointM(temp));
                _Serializer.ReadStartElement("P");
            }
        }

        //-----------------------------------------------------------------------

        private Gate GateRef(string tag, Protocol protocol)
        {
            // Returns null when the element is absent or J does not parse; J and G are read before
            // the element is consumed.
            Gate item = null;

            if (_Serializer.IsStartElement(tag))
            {
                var ds = _Serializer.GetAttribute("J");
                var name = _Serializer.GetAttribute("G");
                _Serializer.ReadStartElement(tag);
                int index = 0;

                if (Invariant.TryParse(ds, out index))
                {
                    // A parsed index whose gate cannot be found is an error, unlike the null
                    // returned for an absent element.
                    item = protocol.Gates.Find(protocol.DataSetRefs.Find(index), name);

                    if (item == null)
                        throw new NotSupportedException("gate not found");
                }
            }

            return item;
        }

        //-----------------------------------------------------------------------

        private void Gates(string tag, GateList value)
        {
            // Shared by every Gate call below: input collects pending input links and order
            // records the sequence in which gates were read.
            var input = new Dictionary<Gate, object[]>();
            var order = new List<Gate>();

            // The list is cleared so the result holds only the gates from the document.
            value.Clear();

            // Each child tag selects the gate kind: B Boolean, E elliptical, L linear, P
            // polygonal, F radar elliptical, Q radar polygonal, S radar rectangular, R
            // rectangular; children may appear in any mix.
            Element(tag,
                TagHandler.Add("B", (a) => Gate(a, value, (d,n) => value.AddBooleanGate    (d,n), input, order)),
                TagHandler.Add("E", (a) => Gate(a, value, (d,n) => value.AddEllipticalGate (d,n), input, order)),
                TagHandler.Add("L", (a) => Gate(a, value, (d,n) => value.AddLinearGate     (d,n), input, order)),
                TagHandler.Add("P", (a) => Gate(a, value, (d,n) => value.AddPolygonalGate  (d,n), input, order)),
                TagHandler.Add("F", (a) => Gate(a, value, (d,n) => value.AddRadarEllipticalGate (d,n), input, order)),
                TagHandler.Add("Q", (a) => Gate(a, value, (d,n) => value.AddRadarPolygonalGate  (d,n), input, order)),
                TagHandler.Add("S", (a) => Gate(a, value, (d,n) => value.AddRadarRectangularGate(d,n), input, order)),
                TagHandler.Add("R", (a) => Gate(a, value, (d,n) => value.AddRectangularGate    (d,n), input, order)));

            // Second pass: every gate now exists, so each recorded link can be resolved by data
            // set index and name.
            foreach (var item in input)
            {
                var gate = item.Key;
                var link = item.Value;

                if (link != null)
                {
                    var name    = (String) link[0];
                    var index   = (int) link[1];

                    // input may not have been constructed yet, look it up instead

                    gate.InputGate 
                        = gate.Owner.Find(
                            gate.Protocol.DataSetRefs.Find(index), name);

                    // A link naming a gate that does not exist in the collection stops the load.
                    if (gate.InputGate == null)
                        throw new NotSupportedException("input gate not found in collection");
                }
            }

            // Each gate is moved to the end in the order it was read, so within each data set the
            // final sequence follows the document.
            foreach(var item in order)
            {
                value.MoveToEnd(item.DataSetRef, value.IndexOf(item));
            }
        }

        //-----------------------------------------------------------------------

        private Guid Guid(string tag)
        {
            // The text must be a valid Guid string; a missing element gives null and the
            // constructor throws.
            return new Guid(String(tag));
        }

        //-----------------------------------------------------------------------

        private void HingedGateConstraint(string tag, GateConstraintCollection value)
        {
            // Hinged constraints need four polygonal gates; any other gate type fails
            // FourPartConstraint's cast and throws.
            FourPartConstraint<PolygonalGate>(tag, value,
                (ll, lr, ul, ur) => value.AddHinged(ll, lr, ul, ur));
        }

        //-----------------------------------------------------------------------

        private void HistogramPlotSheetItem(string tag, HistogramPlotSheetItem value)
        {
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            // D is required: DataSetRef parses it as an integer index. J and G are optional and
            // give a null input gate when absent.
            value.DataSetRef = DataSetRef("D", value.Protocol);
            value.InputGate = InputGate("J", "G", value.Protocol);
            // P is the statistics bit mask in hexadecimal, separate from the item's own F flags.
            value.Statistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("P"), 16);

            HistogramPlotSheetItemEnum("U", value);

            _Serializer.ReadStartElement(tag);

            // The children must follow in this order: annotations, axis format, visible gates,
            // title and formats, the X axis, then the Y-axis limits.
            Element("A", value.Annotations, "A", Annotation, (a) => a.Clear());
            value.AxisFormat.Canonical = String("AM");
            Element("G", value.VisibleGates, "Gate", PlotGateListItem, (a) => a.Clear());
            value.Title = String("T");
            value.TitleFormat.Canonical = String("TM");
            value.TextFormat.Canonical = String("TextM");
            // PlotAxis reads the X element's attributes and then consumes it as the axis label.
            PlotAxis("X", value.Axis, value.DataSetRef);
            // Both Y-axis limits are required numbers.
            value.YAxisMaximum = Double("YAxisMaximum");
            value.YAxisMinimum = Double("YAxisMinimum");

            _Serializer.ReadEndElement();
            if (!_Serializer.IncludeAppState) value.IsSelected = false;
        }

        //-----------------------------------------------------------------------

        private void HistogramPlotSheetItemEnum(string tag, HistogramPlotSheetItem value)
        {
            // Position 0 is the colour mode and position 1 the Y-axis bin scale.
            var enums = _Serializer.GetAttribute(tag);

            if (enums.Length >= 1)
            {
                value.ColorMode = ColorModeEnum(enums[0]);
            }

            if (enums.Length >= 2)
            {
                value.YAxisScale = BinScaleEnum(enums[1]);
            }
        }

        //-----------------------------------------------------------------------

        private void ImageSheetItem(string tag, ImageSheetItem value)
        {
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);

            ImageSheetItemEnum("U", value);

            _Serializer.ReadStartElement(tag);

            value.AxisFormat.Canonical = String("AM");
            value.Title = String("T");
            value.TitleFormat.Canonical = String("TM");
            value.TextFormat.Canonical = String("TextM");
            value.LastImportPath = String("LastImportPath");

            // The image data is optional; without it the item keeps whatever cache item it already
            // has.
            if (_Serializer.IsStartElement("Data"))
            {
                Element("Data", value, ImageSheetItemData);
            }

            _Serializer.ReadEndElement();
            if (!_Serializer.IncludeAppState) value.IsSelected = false;
        }

        //-----------------------------------------------------------------------
        private void ImageSheetItemData(ImageSheetItem value)
        {
            // Here the session arrives as a child element, not as an attribute as in
            // DataSegmentListItem.
            System.Guid cacheSession = System.Guid.Empty;

            if (_Serializer.IsStartElement("Session"))
            {
                cacheSession = new System.Guid(String("Session"));
            }

            var cache = _Serializer.Cache;

            // A session that names an unknown cache stops the load with the image-not-available
            // message.
            if (cacheSession != System.Guid.Empty)
            {
                cache = FileCache.FindCache(cacheSession);

                if (cache == null)
                    throw new KaluzaException(ModelMessages.OriginalImageNotAvailable());
            }

            // Without a Name element no cache item is assigned.
            if (_Serializer.IsStartElement("Name"))
            {
                // The copy is always acquired into the serializer's own cache, even when the
                // source item came from another session's cache.
                value.CacheItem = _Serializer.Cache.AcquireCopy(cache.Find(String("Name")));
                _Serializer.AddCacheItem(value.CacheItem);
            }
        }

        //-----------------------------------------------------------------------

        private void ImageSheetItemEnum(string tag, ImageSheetItem value)
        {
            // 'F' stretches to fit and 'M' keeps the aspect ratio; other characters leave FitStyle
            // unchanged.
            var enums = _Serializer.GetAttribute(tag);

            if (enums.Length >= 1)
            {
                switch (enums[0])
                {
                    case 'F': value.FitStyle = FitStyle.Fit;                   break;
                    case 'M': value.FitStyle = FitStyle.MaintainAspectRatio;   break;
                }
            }
        }

        //-----------------------------------------------------------------------

        private void InformationSheetItem(string tag, InformationSheetItem value)
        {
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);

            _Serializer.ReadStartElement(tag);

            value.AxisFormat.Canonical = String("AM");
            value.Title = String("T");
            value.TitleFormat.Canonical = String("TM");
            value.TextFormat.Canonical = String("TextM");
            // Missing colour elements give the default pattern.
            value.EvenColor = ColorPattern(String("EvenColor"));
            value.OddColor = ColorPattern(String("OddColor"));

            // The clear delegate receives the sheet item itself, and each "Row" child adds one
            // label and value pair.
            Element("Rows", value, "Row", InformationSheetItemRow, (a) => a.Clear());

            _Serializer.ReadEndElement();
            if (!_Serializer.IncludeAppState) value.IsSelected = false;
        }

        //-----------------------------------------------------------------------

        private void InformationSheetItemRow(string tag, InformationSheetItem item)
        {
            // Both texts are read before AddRow; a missing Label or Value element gives null for
            // that part.
            _Serializer.ReadStartElement(tag);
            var label = String("Label");
            var text  = String("Value");
            _Serializer.ReadEndElement();
            item.AddRow(label, text);
        }

        //-----------------------------------------------------------------------

        private Gate InputGate(string ds, string name, Protocol protocol)
        {
            // Returns null when either attribute is missing or the index does not parse; throws
            // when they parse but name no existing gate.
            Gate item = null;

            if (_Serializer.HasAttribute(ds) && _Serializer.HasAttribute(name))
            {
                var temp = _Serializer.GetAttribute(ds);
                var gateName = _Serializer.GetAttribute(name);
                int index = 0;
                if (Invariant.TryParse(temp, out index))
                {
                    item = protocol.Gates.Find(protocol.DataSetRefs.Find(index), gateName);

                    if (item == null)
                        throw new NotSupportedException("cannot find input gate");
                }
            }

            return item;
        }

        //-----------------------------------------------------------------------

        private int Int(string tag)
        {
            // Element text parsed as int with invariant culture; a missing element throws.
            return int.Parse(String(tag), CultureInfo.InvariantCulture);
        }

        //-----------------------------------------------------------------------

        private int IntAttribute(string attributeName)
        {
            // Attribute counterpart of Int.
            return int.Parse(_Serializer.GetAttribute(attributeName), CultureInfo.InvariantCulture);
        }
        
        //-----------------------------------------------------------------------

        private void IntDoublePairs(string tag, Action<int, double> set)
        {
            // The optional container lists "A" children carrying an int attribute B and a double
            // text; for example an A element with B="3" and text 0.5 calls set(3, 0.5).
            if (_Serializer.IsStartElement(tag))
            {
                var isEmpty = _Serializer.IsEmptyElement;
                _Serializer.ReadStartElement(tag);
                
                if (!isEmpty)
                {
                    while (_Serializer.IsStartElement("A"))
                    {
                        // B is read before Double("A") consumes the element, since attributes are
                        // only available on the start tag.
                        var at = _Serializer.GetIntAttribute("B");
                        var to = Double("A");
                        set(at, to);
                    }

                    _Serializer.ReadEndElement();
                }
            }
        }

        //-----------------------------------------------------------------------

        private void LinearScaleCoefficients(string tag, Measurement value)
        {
            // DR is the decade range and OFF the offset; both attributes are taken before the
            // element is consumed.
            if (_Serializer.IsStartElement(tag))
            {
                var decadeRange = DoubleAttribute("DR");
                var offset      = DoubleAttribute("OFF");
                LoadUtilities.LoadLinearCoefficients(value, decadeRange, offset);
            }

            // Consumes the element whether or not the coefficients were read; Measurement only
            // invokes this handler when the tag matched.
            AdvanceElement(tag);
        }

        //-----------------------------------------------------------------------

        private void LinkedGateConstraint(string tag, GateConstraintCollection value)
        {
            // Gates are collected from all "Gate" children before the constraint is built.
            var gates = new List<Gate>();

            Element(tag,
                TagHandler.Add("Gate", (a) => gates.Add(LinkedGateMember(a, value))));

            if (gates.Count < 2)
                throw new NotSupportedException("linked gate constraint must contain at least two gates");

            // The first two gates create the constraint and the rest are linked to it; with four
            // gates that is AddLinkedGateConstraint(g0, g1), Link(g2), Link(g3).
            var constraint = value.AddLinkedGateConstraint(gates[0], gates[1]);

            for (int index = 2; index < gates.Count; index++)
            {
                constraint.Link(gates[index]);
            }
        }

        //-----------------------------------------------------------------------

        private Gate LinkedGateMember(string tag, GateConstraintCollection value)
        {
            // The gate is named by G and located by data set index J; the element is consumed only
            // on success and is expected to be self-closing.
            if (_Serializer.HasAttribute("G") && _Serializer.HasAttribute("J"))
            {
                var gateName = _Serializer.GetAttribute("G");
                var refIndex = _Serializer.GetAttribute("J");
                int index = 0;

                if (Invariant.TryParse(refIndex, out index))
                {
                    DataSetRef dataSetRef = value.Owner.DataSetRefs.Find(index);

                    if (dataSetRef != null)
                    {
                        var result = value.Owner.Gates.Find(dataSetRef, gateName);
                        _Serializer.ReadStartElement(tag);
                        return result;
                    }
                }
            }

            // Missing attributes, an unparsable index or an unknown data set all end here.
            throw new NotSupportedException("cannot find a valid linked gate");
        }

        //-----------------------------------------------------------------------

        private void LinkedSheetItemConstraint(string tag, SheetItemConstraintCollection value)
        {
            // Same pattern as LinkedGateConstraint, but members are sheet items named by node ID.
            var items = new List<SheetItem>();

            Element(tag,
                TagHandler.Add("Node", (a) => items.Add(LinkedSheetItemMember(a, value))));

            if (items.Count < 2)
                throw new NotSupportedException("linked sheet item constraint must contain at least two sheet items");

            var constraint = value.AddLinkedSheetItemConstraint(items[0], items[1]);

            for (int index = 2; index < items.Count; index++)
            {
                constraint.Link(items[index]);
            }
        }

        //-----------------------------------------------------------------------

        private SheetItem LinkedSheetItemMember(string tag, SheetItemConstraintCollection value)
        {
            // The "Node" element's text is an integer node ID, searched across the protocol's
            // sheets; sheets are loaded before sheet item constraints, so the nodes already exist.
            var node = value.Owner.Sheets.FindNode(Int(tag));

            if (node == null) throw new NotSupportedException("cannot find node");
            return node.Item;
        }

        //-----------------------------------------------------------------------

        private void LogarithmicScaleCoefficients(string tag, Measurement value)
        {
            if (_Serializer.IsStartElement(tag))
            {
                // D is read as the intensity and DR as the decade range.
                var intensity   = DoubleAttribute("D");
                var decadeRange = DoubleAttribute("DR");
                LoadUtilities.LoadLogCoefficients(value, intensity, decadeRange);
            }

            AdvanceElement(tag);
        }

        //-----------------------------------------------------------------------

        private void LogicleScaleCoefficients(string tag, Measurement value)
        {
            if (_Serializer.IsStartElement(tag))
            {
                // The Logicle entry of ScaleCoefficients is read and the result discarded before
                // the attributes are parsed.
                var _       = value.ScaleCoefficients[Core.Scale.Logicle];
                // Attribute D goes to width, DR to range and W to neg, and they are passed in that
                // order.
                var width   = DoubleAttribute("D");
                var range   = DoubleAttribute("DR");
                var neg     = DoubleAttribute("W");

                LoadUtilities.LoadLogicleCoefficients(value, width, range, neg);
            }

            AdvanceElement(tag);
        }

        //-----------------------------------------------------------------------

        internal void Measurement(string tag, Protocol value)
        {
            // Name and type come from N and T; T must be a single letter known to
            // SignalMeasurementEnum.
            var name = _Serializer.GetAttribute("N");
            var type = SignalMeasurementEnum(_Serializer.GetAttribute("T"));
            // An existing measurement of the same name has its type updated; otherwise a new one
            // is added.
            var measurement = value.Measurements[name];

            if (measurement != null)
            {
                measurement.MeasurementType = type;
            }
            else
            {
                measurement = value._AddMeasurement(name, type);
            }

            _Serializer.ReadStartElement(tag);
            // Description, Detector, ID and Range are read in this order; ID and Range are
            // required.
            measurement.SetDescriptionCore(String("Description"));
            measurement.DetectorName = String("Detector");
            measurement.ID = Int("ID");
            measurement.Range = Double("Range");

            // The "Scales" container may hold linear, log and logicle entries in any mix; each
            // handler parses its coefficients from attributes.
            Element("Scales",
                TagHandler.Add("LinearScale",       LinearScaleCoefficients,    measurement),
                TagHandler.Add("LogScale",          LogarithmicScaleCoefficients, measurement),
                TagHandler.Add("LogicleScale",      LogicleScaleCoefficients,   measurement));

            _Serializer.ReadEndElement();
        }

        //-----------------------------------------------------------------------

        private void MeasurementRef(string tag, GalliosAcquisitionSettings value)
        {
            // The measurement is looked up before the element is consumed, and the error is raised
            // only after consuming it.
            var name = _Serializer.GetAttribute("N");
            var item = value.Protocol.Measurements[name];
            _Serializer.ReadStartElement(tag);

            // Every enabled measurement must already be defined in the protocol.
            if (item == null)
                throw new NotSupportedException("Enabled measurement not defined in the protocol.");

            value.AddEnabledMeasurement(item);
        }

        //-----------------------------------------------------------------------

        private void Metadata(MetadataCollection value)
        {
            // Key and Value must appear in that order; either may be null when its element is
            // absent.
            var key     = String("Key");
            var text    = String("Value");

            value[key] = text;
        }

        //-----------------------------------------------------------------------

        private void MetadataCollectionItem(string tag, MetadataCollection value)
        {
            // Each "Entry" wraps one Key and Value pair; a self-closing Entry adds nothing.
            Element(tag, value, Metadata);
        }

        //-----------------------------------------------------------------------

        private static CorrelationNormalizationMethod NormalizationMethodEnum(char value)
        {
            // N, R and S are recognised; any other character gives None.
            switch (value)
            {
                case 'N': return CorrelationNormalizationMethod.None;
                case 'R': return CorrelationNormalizationMethod.ReferenceDataSet;
                case 'S': return CorrelationNormalizationMethod.ReferenceSeries;
            }

            return CorrelationNormalizationMethod.None;
        }

        //-----------------------------------------------------------------------

        private static ColorPattern? NullableColorPattern(string value)
        {
            // Null or empty text gives null, and callers choose their own fallback.
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            
            Pattern pattern;
            // The first character picks the pattern; an unknown letter throws rather than falling
            // back.
            switch(value[0])
            {
                case 'C': pattern = Pattern.Crosshatch; break;
                case 'D': pattern = Pattern.Dot; break;
                case 'H': pattern = Pattern.Hatch; break;
                case 'S': pattern = Pattern.Solid; break;
                default: throw new NotSupportedException("bad pattern");
            }

            // The remaining characters are one hexadecimal number; "S00FF00" gives Solid with
            // value 65280, and a bare "S" gives 0.
            int alpha = value.Length > 1 ? Convert.ToInt32(value.Substring(1), 16) : 0;

            return new ColorPattern()
            {
                Color = alpha,
                Pattern = pattern
            };
        }

        //-----------------------------------------------------------------------

        private double? NullableDouble(string tag)
        {
            // An absent or self-closing element gives null; otherwise the text must parse as a
            // number.
            var text = String(tag);

            return !string.IsNullOrEmpty(text)
                 ? (double?)double.Parse(text, CultureInfo.InvariantCulture)
                 : null;
        }

        //-----------------------------------------------------------------------

        private int? NullableInt(string tag)
        {
            // Same rule as NullableDouble, for integers.
            var text = String(tag);

            return !string.IsNullOrEmpty(text)
                 ? (int?)int.Parse(text, CultureInfo.InvariantCulture)
                 : null;
        }

        //-----------------------------------------------------------------------

        private void OverlayLayer(string tag, OverlayLayerCollection value)
        {
            var item = value.Add();
            item.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            // The data set reference comes from D through the item's own protocol, while the input
            // gate is resolved through the collection's protocol.
            item.DataSetRef = DataSetRef("D", item.Protocol);
            item.InputGate = InputGate("J", "G", value.Protocol);

            Measurement measurement = null;

            // M is optional, but when present it must name a measurement in the protocol of the
            // data set just assigned, or the load stops.
            if (_Serializer.HasAttribute("M"))
            {
                var name = _Serializer.GetAttribute("M");
                measurement = item.DataSetRef.Protocol.Measurements[name];
                if (measurement == null) throw new NotSupportedException("cannot find measurement");
            }

            item.Measurement = measurement;
            // S is required and uses the same letters as ScaleEnum.
            item.Scale = ScaleEnum(_Serializer.GetAttribute("S"));

            _Serializer.ReadStartElement(tag);
            item.Title = String("T");
            // A missing FillColor gives the default pattern.
            item.FillColor = ColorPattern(String("FillColor"));

            _Serializer.ReadEndElement();
        }

        //-----------------------------------------------------------------------

        private void OverlayMarker(string tag, OverlayMarkerCollection value)
        {
            var name = _Serializer.GetAttribute("N");
            // The marker is created under its N name before its F flags are applied.
            var item = value.Add(name);
            item.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            
            _Serializer.ReadStartElement(tag);
            // LabelOffset, X0, X1 and Y must appear in this order.
            item.LabelOffset = Point("LabelOffset");
            item.X0 = Double("X0");
            item.X1 = Double("X1");
            item.Y  = Double("Y");
            _Serializer.ReadEndElement();
            if (!_Serializer.IncludeAppState) item.IsSelected = false;
        }

        //-----------------------------------------------------------------------

        private void OverlaySheetItem(string tag, OverlaySheetItem value)
        {
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            // Three separate hex masks: F for the item, P for its statistics and R for its scale
            // statistics.
            value.Statistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("P"), 16);
            value.ScaleStatistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("R"), 16);

            OverlaySheetItemEnum("U", value);

            _Serializer.ReadStartElement(tag);

            Element("A", value.Annotations, "A", Annotation, (a) => a.Clear());
            value.AxisFormat.Canonical = String("AM");
            value.Title = String("T");
            value.TitleFormat.Canonical = String("TM");
            value.TextFormat.Canonical = String("TextM");
            // Alpha is required and must be 0 to 255.
            value.Alpha = Byte("Alpha");
            // Markers come before layers; both containers are cleared and then refilled.
            Element("Markers", value.Markers, "Marker", OverlayMarker, (a) => a.Clear());
            Element("OverlayLayers", value.OverlayLayers, "Layer", OverlayLayer, (a) => a.Clear());
            value.XAxisLabel = String("XAxisLabel");
            value.YAxisMaximum = Double("YAxisMaximum");
            value.YAxisMinimum = Double("YAxisMinimum");

            _Serializer.ReadEndElement();
            if (!_Serializer.IncludeAppState) value.IsSelected = false;
        }

        //-----------------------------------------------------------------------

        private void OverlaySheetItemEnum(string tag, OverlaySheetItem value)
        {
            // Only the Y-axis bin scale is encoded, in position 0.
            var enums = _Serializer.GetAttribute(tag);

            if (enums.Length >= 1)
            {
                value.YAxisScale = BinScaleEnum(enums[0]);
            }
        }

        //-----------------------------------------------------------------------

        private void PageNumberSheetItem(string tag, PageNumberSheetItem value)
        {
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            // As for date items, the M attribute is overwritten by the TextM element read below.
            value.TextFormat.Canonical = _Serializer.GetAttribute("M");

            PageNumberSheetItemEnum("U", value);

            _Serializer.ReadStartElement(tag);

            value.AxisFormat.Canonical = String("AM");
            value.Title = String("T");
            value.TitleFormat.Canonical = String("TM");
            value.TextFormat.Canonical = String("TextM");

            _Serializer.ReadEndElement();
            if (!_Serializer.IncludeAppState) value.IsSelected = false;
        }

        //-----------------------------------------------------------------------

        private void PageNumberSheetItemEnum(string tag, PageNumberSheetItem value)
        {
            // C, L and S select the page number format; other characters leave it unchanged.
            var enums = _Serializer.GetAttribute(tag);

            if (enums.Length >= 1)
            {
                switch (enums[0])
                {
                    case 'C': value.PageNumberFormat = PageNumberFormat.CurrentPageOnly; break;
                    case 'L': value.PageNumberFormat = PageNumberFormat.Long;            break;
                    case 'S': value.PageNumberFormat = PageNumberFormat.Short;           break;
                }
            }
        }

        //-----------------------------------------------------------------------

        private void PlotAxis(string tag, IPlotAxis value, DataSetRef dataSet)
        {
            // F, R and S are required attributes on the axis element; S must be a known scale
            // letter.
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            value.Statistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("R"), 16);
            value.Scale = ScaleEnum(_Serializer.GetAttribute("S"));

            if (_Serializer.HasAttribute("M"))
            {
                var name = _Serializer.GetAttribute("M");
                Measurement measurement = null;
                
                // The name is validated against the data set's protocol, or the owner's protocol
                // when there is no data set; only the name is stored.
                if (dataSet != null)
                {
                    measurement = dataSet.Protocol.Measurements[name];
                }
                else
                {
                    measurement = value.Owner.Protocol.Measurements[name];
                }

                if (measurement == null) throw new NotSupportedException("cannot find measurement");

                value.MeasurementName = name;
            }

            // W holds "minimum;maximum"; "0;1024" sets both, and "5" sets only Minimum because
            // Split then returns one part.
            var limits = _Serializer.GetAttribute("W");
            var limitsplit = limits.Split(';');
            if (limitsplit.Length >= 1)
            {
                value.Minimum = double.Parse(limitsplit[0], CultureInfo.InvariantCulture);
            }
            if (limitsplit.Length >= 2)
            {
                value.Maximum = double.Parse(limitsplit[1], CultureInfo.InvariantCulture);
            }
            // The axis element itself is consumed here, its text becoming the label.
            value.Label = String(tag);
        }

        //-----------------------------------------------------------------------

        private void PlotGateListItem(string tag, IPlotGateList value)
        {
            // Unlike InputGate, a gate that cannot be resolved is skipped without error.
            Gate item = null;
            
            if (_Serializer.HasAttribute("J") && _Serializer.HasAttribute("G"))
            {
                var refIndex = _Serializer.GetAttribute("J");
                var name = _Serializer.GetAttribute("G");
                int index = 0;
                if (Invariant.TryParse(refIndex, out index))
                {
                    item = value.Protocol.Gates.Find(
                        value.Protocol.DataSetRefs.Find(index), name);

                    if (item != null)
                    {
                        value.Add(item);
                    }
                }
            }

            // The element is consumed whether or not a gate was added, so it is expected to be
            // self-closing.
            _Serializer.ReadStartElement(tag);
        }

        //-----------------------------------------------------------------------

        private void PlotSheet(string tag, SheetList value)
        {
            var index = _Serializer.GetIntAttribute("I");
            var name = _Serializer.GetAttribute("N");
            var sheet = value.AddNewPlotSheet(index, name);

            // The anchor is used only when application state is included; -1 marks that there is
            // none.
            var anchorID = _Serializer.IncludeAppState && _Serializer.HasAttribute("A")
                         ? _Serializer.GetIntAttribute("A")
                         : -1;

            PlotSheetEnum("U", sheet);

            // Z is required; Zoom below clamps it to the sheet's allowed range.
            var zoomFactor = _Serializer.GetIntAttribute("Z");

            var maximizedID = _Serializer.IncludeAppState && _Serializer.HasAttribute("MaximizedNode")
                            ? _Serializer.GetIntAttribute("MaximizedNode")
                            : -1;

            var isEmpty = _Serializer.IsEmptyElement;
            _Serializer.ReadStartElement(tag);

            // Zoom is applied whether or not the sheet element is empty.
            Zoom(sheet, zoomFactor);

            if (!isEmpty)
            {
                sheet.ScrollPosition = Point("ScrollPosition");
                // Nodes sit directly under the sheet element, with no container, and are appended
                // in document order.
                Collection(
                    TagHandler.Add("Node", (a) => SheetItemNode(a, sheet, (b) => sheet.AppendNode(b))));
            }

            if (!isEmpty)
            {
                _Serializer.ReadEndElement();
            }

            // Anchor and maximized node are resolved only after every node has been appended,
            // since FindNode can only find nodes already on the sheet.
            if (anchorID >= 0)
            {
                sheet.AnchorPoint = sheet.FindNode(anchorID);
            }

            if (maximizedID >= 0)
            {
                sheet.MaximizedNode = sheet.FindNode(maximizedID);
            }
        }

        //-----------------------------------------------------------------------

        private void PlotSheetEnum(string tag, PlotSheet value)
        {
            var enums = _Serializer.GetAttribute(tag);

            if (enums.Length >= 1)
            {
                switch (enums[0])
                {
                    // 'E' is recognised but leaves the grouping mode unchanged, as does any
                    // unlisted character.
                    case 'E': break;
                    case 'D': value.GroupingMode = GroupingMode.DataSet; break;

                    case 'F':
                        value.GroupingMode = GroupingMode.Freeform;
                        break;
                }
            }
        }

        //-----------------------------------------------------------------------

        private static PointM PointM(string value)
        {
            // Text must be "x,y"; "3,4" gives (3, 4). A different number of parts gives
            // PointM.Default, but a non-numeric part throws.
            var target = value.Split(',');

            if (target.Length == 2)
            {
                return new PointM(
                    double.Parse(target[0], CultureInfo.InvariantCulture),
                    double.Parse(target[1], CultureInfo.InvariantCulture));
            }

            return Model.PointM.Default;
        }

        //-----------------------------------------------------------------------

        private PointM Point(string tag)
        {
            // Unlike GateOffset, there is no fallback when the element is absent: PointM receives
            // null.
            var temp = String(tag);

            return PointM(temp);
        }

        //-----------------------------------------------------------------------

        private void Protocol(string tag, Protocol value)
        {
            // The protocol is stamped with the serializer's version and set to the legacy scale
            // mode before any content is read.
            value.Version = _Serializer.Version;
            LoadUtilities.SetProtocolMode(value, Core.ScaleModeType.Legacy);
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            value.Name = _Serializer.GetAttribute("N");

            _Serializer.ReadStartElement(tag);
            // The order matters: gates are read before gate constraints, gate history and sheets,
            // which resolve gates by name, and sheets before sheet item constraints, which resolve
            // nodes by ID.
            Element("Detectors", TagHandler.Add("Detector", Detector, value));
            Element("Measurements", TagHandler.Add("Measurement", Measurement, value));

            value.LinkIdentifier = String("LinkIdentifier");
            value.DefaultEventColor = ColorPattern(String("DefaultEventColor"));
            Gates("Gates", value.Gates);
            GateConstraints("GateConstraints", value.GateConstraints);
            Element("GateHistory", value.GateHistory, "Gate", GateHistoryListItem, (a) => a.Clear());
            SheetList("Sheets", value.Sheets);
            SheetItemConstraintCollection("SheetItemConstraints", value.SheetItemConstraints);
            DetectorCompensation("Compensation", value.Compensation);

            // With an AcquisitionSettings element the settings are loaded from it; without one, an
            // existing settings object gets every protocol measurement enabled.
            if (_Serializer.IsStartElement("AcquisitionSettings"))
            {
                GalliosAcquisitionSettings("AcquisitionSettings", value);
            }
            else if (value.AcquisitionSettings != null)
            {
                foreach (var item in value.Measurements)
                {
                    value.AcquisitionSettings.AddEnabledMeasurement(item);
                }
            }

            _Serializer.ReadEndElement();
            // UpdateMeasurements runs only after the whole protocol element has been consumed.
            value.UpdateMeasurements();
        }

        //-----------------------------------------------------------------------

        private void QuadrantGateConstraint(string tag, GateConstraintCollection value)
        {
            FourPartConstraint<RectangularGate>(tag, value,
                (ll, lr, ul, ur) => value.AddQuadrant(ll, lr, ul, ur));
        }

        //-----------------------------------------------------------------------

        private void RadarPlotAxis(string tag, RadarPlotAxisCollection value)
        {
            // M is required and must name a measurement in the protocol of the owning item's data
            // set.
            var name = _Serializer.GetAttribute("M");
            var measurement = value.Owner.DataSetRef.Protocol.Measurements[name];

            if (measurement == null)
                throw new NotSupportedException("cannot find measurement");

            var scale = ScaleEnum(_Serializer.GetAttribute("S"));
            var item = value.Add(measurement, scale);
            // H and L are required here, unlike GateAxis, which gives defaults.
            item.Length = double.Parse(_Serializer.GetAttribute("H"), CultureInfo.InvariantCulture);
            item.Angle = double.Parse(_Serializer.GetAttribute("L"), CultureInfo.InvariantCulture);

            _Serializer.ReadStartElement(tag);
            // IsAnimating and Label must follow in that order inside the axis element.
            item.IsAnimating = Boolean("IsAnimating");
            item.Label = String("Label");
            _Serializer.ReadEndElement();
        }

        //-----------------------------------------------------------------------

        private void RadarPlotSheetItem(string tag, RadarPlotSheetItem value)
        {
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            value.DataSetRef = DataSetRef("D", value.Protocol);
            value.InputGate = InputGate("J", "G", value.Protocol);
            value.Statistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("P"), 16);

            RadarPlotSheetItemEnum("U", value);

            // Z is a required attribute, parsed with invariant culture.
            value.Zoom = double.Parse(_Serializer.GetAttribute("Z"), CultureInfo.InvariantCulture);

            _Serializer.ReadStartElement(tag);

            Element("A", value.Annotations, "A", Annotation, (a) => a.Clear());
            value.AxisFormat.Canonical = String("AM");
            Element("G", value.VisibleGates, "Gate", PlotGateListItem, (a) => a.Clear());
            value.Title = String("T");
            value.TitleFormat.Canonical = String("TM");
            value.TextFormat.Canonical = String("TextM");
            value.AnimationRate = Double("AnimationRate");
            // Axes are cleared and rebuilt from "Axis" children in document order.
            Element("Axes", value.Axes, "Axis", RadarPlotAxis, (a) => a.Clear());
            // The Origin element is required, since Point has no fallback for a missing element.
            value.Origin = Point("Origin");

            _Serializer.ReadEndElement();
            if (!_Serializer.IncludeAppState) value.IsSelected = false;
        }

        //-----------------------------------------------------------------------

        private void RadarPlotSheetItemEnum(string tag, RadarPlotSheetItem value)
        {
            var enums = _Serializer.GetAttribute(tag);

            if (enums.Length >= 1)
            {
                // Position 0 is the colour mode and position 1 the image size.
                switch (enums[0])
                {
                    case 'D': value.ColorMode = Model.ColorMode.Density;    break;
                    case 'E': value.ColorMode = Model.ColorMode.Event;      break;
                    case 'S': value.ColorMode = Model.ColorMode.Solid;      break;
                }
            }

            if (enums.Length >= 2)
            { 
                // The size character is a hex digit giving the power of two: '7' is 2^7 = 128, 'A'
                // is 2^10 = 1024, 'B' is 2^11 = 2048.
                switch (enums[1])
                {
                    case '7': value.ImageSize = ImageSize.Size128;  break;
                    case '8': value.ImageSize = ImageSize.Size256;  break;
                    case '9': value.ImageSize = ImageSize.Size512;  break;
                    case 'A': value.ImageSize = ImageSize.Size1024; break;
                    case 'B': value.ImageSize = ImageSize.Size2048; break;
                }
            }
        }

        //-----------------------------------------------------------------------

        private void ReportSheet(string tag, SheetList value)
        {
            // Same start as PlotSheet, but this sheet has no maximized node.
            var index = _Serializer.GetIntAttribute("I");
            var name = _Serializer.GetAttribute("N");
            var sheet = value.AddNewReportSheet(index, name);

            var anchorID = _Serializer.IncludeAppState && _Serializer.HasAttribute("A")
                         ? _Serializer.GetIntAttribute("A")
                         : -1;

            ReportSheetEnum("U", sheet);

            var zoomFactor = _Serializer.GetIntAttribute("Z");

            var isEmpty = _Serializer.IsEmptyElement;
            _Serializer.ReadStartElement(tag);

            Zoom(sheet, zoomFactor);

            if (!isEmpty)
            {
                // Margins, page size, scroll position and grid flag are all required and must
                // appear in this order.
                sheet.BottomMargin = Double("BottomMargin");
                sheet.LeftMargin = Double("LeftMargin");
                sheet.PageSize = SizeM("PageSize");
                sheet.RightMargin = Double("RightMargin");
                sheet.ScrollPosition = Point("ScrollPosition");
                sheet.ShowGrid = Boolean("ShowGrid");
                sheet.TopMargin = Double("TopMargin");

                // "Node" and "MasterNode" children may be interleaved; each goes to its own append
                // method.
                Collection(
                    TagHandler.Add("Node", (a) => SheetItemNode(a, sheet, (b) => sheet.AppendNode(b))),
                    TagHandler.Add("MasterNode", (a) => SheetItemNode(a, sheet, (b) => sheet.AppendMasterNode(b))));

                _Serializer.ReadEndElement();
            }

            // Resolved after all nodes exist so FindNode can locate the anchor.
            if (anchorID >= 0)
            {
                sheet.AnchorPoint = sheet.FindNode(anchorID);
            }
        }

        //-----------------------------------------------------------------------
        private void ReportSheetEnum(string tag, ReportSheet value)
        {
            // L and P set the orientation; other characters leave it unchanged.
            var enums = _Serializer.GetAttribute(tag);

            if (enums.Length >= 1)
            {
                switch (enums[0])
                {
                    case 'L': value.PageOrientation = PageOrientation.Landscape; break;
                    case 'P': value.PageOrientation = PageOrientation.Portrait; break;
                }
            }
        }

        //-----------------------------------------------------------------------

        private static Core.Scale ScaleEnum(string label)
        {
            switch (label)
            {
                case "I": return Core.Scale.Linear;
                case "O": return Core.Scale.Logarithmic;
                case "C": return Core.Scale.Logicle;
                case "U": return Core.Scale.Unknown;
            }

            throw new NotSupportedException("unknown scale");
        }

        //-----------------------------------------------------------------------

        private void ScatterPlotSheetItem(string tag, ScatterPlotSheetItem value)
        {
            // The colour bands are read first from attribute B, followed by the remaining
            // attributes, all before ReadStartElement.
            ColorBandList("B", value.ColorBands);
            value.DataSetRef = DataSetRef("D", value.Protocol);
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            value.InputGate = InputGate("J", "G", value.Protocol);
            value.Statistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("P"), 16);

            ScatterPlotSheetItemEnum("U", value);

            _Serializer.ReadStartElement(tag);

            Element("A", value.Annotations, "A", Annotation, (a) => a.Clear());
            value.AxisFormat.Canonical = String("AM");
            Element("G", value.VisibleGates, "Gate", PlotGateListItem, (a) => a.Clear());
            value.Title = String("T");
            value.TitleFormat.Canonical = String("TM");
            value.TextFormat.Canonical = String("TextM");
            // X is read before Y, and each axis element is consumed as its label.
            PlotAxis("X", value.XAxis, value.DataSetRef);
            PlotAxis("Y", value.YAxis, value.DataSetRef);

            _Serializer.ReadEndElement();
            if (!_Serializer.IncludeAppState) value.IsSelected = false;
        }

        //-----------------------------------------------------------------------

        private void ScatterPlotSheetItemEnum(string tag, ScatterPlotSheetItem value)
        {
            // Three positions: colour mode, event display mode and image size, the last using the
            // same power-of-two digits as radar plots.
            var enums = _Serializer.GetAttribute(tag);

            if (enums.Length >= 1)
            {
                switch (enums[0])
                {
                    case 'D': value.ColorMode = ColorMode.Density; break;
                    case 'E': value.ColorMode = ColorMode.Event;   break;
                    case 'S': value.ColorMode = ColorMode.Solid;   break;
                }
            }

            if (enums.Length >= 2)
            { 
                switch (enums[1])
                {
                    case 'A': value.EventDisplayMode = EventDisplayMode.All;      break;
                    case 'N': value.EventDisplayMode = EventDisplayMode.None;     break;
                    case 'O': value.EventDisplayMode = EventDisplayMode.Outliers; break;
                }
            }

            if (enums.Length >= 3)
            {
                switch (enums[2])
                {
                    case '7': value.ImageSize = ImageSize.Size128;  break;
                    case '8': value.ImageSize = ImageSize.Size256;  break;
                    case '9': value.ImageSize = ImageSize.Size512;  break;
                    case 'A': value.ImageSize = ImageSize.Size1024; break;
                    case 'B': value.ImageSize = ImageSize.Size2048; break;
                }
            }
        }

        //-----------------------------------------------------------------------

        private void SheetItemConstraintCollection(string tag, SheetItemConstraintCollection value)
        {
            // Cleared first; only "Linked" children are recognised.
            value.Clear();

            Element(tag,
                TagHandler.Add("Linked", LinkedSheetItemConstraint, value));
        }

        //-----------------------------------------------------------------------

        private void SheetItemNode(string tag, Sheet sheet, Action<SheetItemNode> append)
        {
            var index = _Serializer.GetIntAttribute("I");
            _Serializer.ReadStartElement(tag);

            // The node is created with a placeholder text item and appended before its real item
            // is known.
            var node = new SheetItemNode(sheet, index, new TextSheetItem());
            append(node);

            // The single child's tag selects the item type, which is attached to the node before
            // its loader runs, so loaders that read value.Protocol see an item already placed in
            // the sheet.
            if (_Serializer.IsStartElement("C"))
            {
                node.Item = new CorrelationSheetItem();
                CorrelationSheetItem("C", (CorrelationSheetItem) node.Item);
            }
            else if (_Serializer.IsStartElement("D"))
            {
                node.Item = new DateTimeSheetItem();
                DateTimeSheetItem("D", (DateTimeSheetItem) node.Item);
            }
            else if (_Serializer.IsStartElement("H"))
            {
                node.Item = new HistogramPlotSheetItem();
                HistogramPlotSheetItem("H", (HistogramPlotSheetItem) node.Item);
            }
            else if (_Serializer.IsStartElement("M"))
            {
                node.Item = new ImageSheetItem();
                ImageSheetItem("M", (ImageSheetItem) node.Item);
            }
            else if (_Serializer.IsStartElement("N"))
            {
                node.Item = new InformationSheetItem();
                InformationSheetItem("N", (InformationSheetItem) node.Item);
            }
            else if (_Serializer.IsStartElement("O"))
            {
                node.Item = new OverlaySheetItem();
                OverlaySheetItem("O", (OverlaySheetItem) node.Item);
            }
            else if (_Serializer.IsStartElement("P"))
            {
                node.Item = new PageNumberSheetItem();
                PageNumberSheetItem("P", (PageNumberSheetItem) node.Item);
            }
            else if (_Serializer.IsStartElement("R"))
            {
                node.Item = new RadarPlotSheetItem();
                RadarPlotSheetItem("R", (RadarPlotSheetItem) node.Item);
            }
            else if (_Serializer.IsStartElement("S"))
            {
                node.Item = new ScatterPlotSheetItem();
                ScatterPlotSheetItem("S", (ScatterPlotSheetItem) node.Item);
            }
            else if (_Serializer.IsStartElement("T"))
            {
                node.Item = new StatisticsSheetItem();
                StatisticsSheetItem("T", (StatisticsSheetItem) node.Item);
            }
            else if (_Serializer.IsStartElement("X"))
            {
                node.Item = new TextSheetItem();
                TextSheetItem("X", (TextSheetItem) node.Item);
            }
            else if (_Serializer.IsStartElement("E"))
            {
                node.Item = new TreePlotSheetItem();
                TreePlotSheetItem("E", (TreePlotSheetItem) node.Item);
            }
            else
            {
                // A node whose child matches none of the known tags stops the load.
                throw new NotSupportedException();
            }

            // Closes the node element after its one item.
            _Serializer.ReadEndElement();
        }

        //-----------------------------------------------------------------------
        private void SheetList(string tag, SheetList value)
        {
            // _NextID is required; SelectedSheet is optional and -1 marks its absence.
            value._NextID = _Serializer.GetIntAttribute("NextID");
            int visibleSheet = _Serializer.HasAttribute("SelectedSheet")
                    ? _Serializer.GetIntAttribute("SelectedSheet")
                    : -1;

            // Plot and report sheets may appear in any mix, each added through its own handler.
            Element(tag,
                TagHandler.Add("PlotSheet", (a) => PlotSheet(a, value)),
                TagHandler.Add("ReportSheet", (a) => ReportSheet(a, value)));

            // The selected sheet is resolved only after all sheets have been added.
            if (visibleSheet >= 0)
            {
                value.SelectedSheet = value.FindSheet(visibleSheet);
            }
        }

        //-----------------------------------------------------------------------

        private static Core.SignalMeasurement SignalMeasurementEnum(string text)
        {
            // Whole-string letters: A, H, T, U and W; anything else throws.
            switch (text)
            {
                case "A": return Core.SignalMeasurement.Area;
                case "H": return Core.SignalMeasurement.Height;
                case "T": return Core.SignalMeasurement.Time;
                case "U": return Core.SignalMeasurement.Unknown;
                case "W": return Core.SignalMeasurement.Width;
            }

            throw new NotSupportedException("unknown signal measurement");
        }

        //-----------------------------------------------------------------------

        private SizeM SizeM(string tag)
        {
            // The container element is required and holds Height then Width.
            _Serializer.ReadStartElement(tag);

            var result = new SizeM()
            {
                Height = Double("Height"),
                Width = Double("Width")
            };

            _Serializer.ReadEndElement();
            return result;
        }

        //-----------------------------------------------------------------------

        private static Core.SourceType SourceTypeEnum(string label)
        {
            // Whole-string letters: F, R, S, T and U; anything else throws.
            switch (label)
            {
                case "F": return Core.SourceType.Fluorescence;
                case "R": return Core.SourceType.Ratio;
                case "S": return Core.SourceType.Scatter;
                case "T": return Core.SourceType.Time;
                case "U": return Core.SourceType.Unknown;
            }

            throw new NotSupportedException("unknown source type");
        }

        //-----------------------------------------------------------------------

        private void Spillover(string tag, Spillover value)
        {
            // Each "Cell" child supplies one matrix entry.
            Element(tag, 
                TagHandler.Add("Cell", SpilloverCell, value));
        }

        //-----------------------------------------------------------------------

        private void SpilloverCell(string tag, Spillover value)
        {
            // Row and Column are read before Double consumes the cell; a Cell with Row="0" and
            // Column="1" and text 0.12 sets value[0,1] = 0.12.
            var row    = _Serializer.GetIntAttribute("Row");
            var column = _Serializer.GetIntAttribute("Column");
            var data   = Double(tag);

            value[row, column] = data;
        }

        //-----------------------------------------------------------------------
        private void StatisticsSheetItem(string tag, StatisticsSheetItem value)
        {
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            value.DataSetRef = DataSetRef("D", value.Protocol);
            // D and P are required: DataSetRef parses D, and P is the statistics mask in hex.
            value.Statistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("P"), 16);

            _Serializer.ReadStartElement(tag);

            value.AxisFormat.Canonical = String("AM");
            Element("G", value.Gates, "Gate", PlotGateListItem, (a) => a.Clear());
            // O selects alphabetical, colour-precedence or hierarchical order; a missing or
            // unknown value leaves GateOrder unchanged.
            var gateOrder = String("O");
            switch (gateOrder)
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
            value.Title = String("T");
            value.TitleFormat.Canonical = String("TM");
            value.TextFormat.Canonical = String("TextM");

            _Serializer.ReadEndElement();
            if (!_Serializer.IncludeAppState) value.IsSelected = false;
        }

        //-----------------------------------------------------------------------

        private string String(string tag)
        {
            // Three outcomes: an absent element gives null, a self-closing one gives "", and
            // otherwise its text; for example a T element containing Abc gives "Abc".
            string result = null;

            if (_Serializer.IsStartElement(tag))
            {
                result = string.Empty;
                // Sampled before ReadStartElement, which moves off the start tag; a self-closing
                // element has no text and no end tag to read.
                var isEmpty = _Serializer.IsEmptyElement;

                _Serializer.ReadStartElement(tag);

                if (!isEmpty)
                {
                    result = _Serializer.ReadString();
                    _Serializer.ReadEndElement();
                }
            }

            return result;
        }

        //-----------------------------------------------------------------------

        private void TextSheetItem(string tag, TextSheetItem value)
        {
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);

            _Serializer.ReadStartElement(tag);

            value.AxisFormat.Canonical = String("AM");
            value.Title = String("T");
            value.TitleFormat.Canonical = String("TM");
            // Text is read between Title and TextM, so its element sits between TM and TextM in
            // the document.
            value.Text = String("Text");
            value.TextFormat.Canonical = String("TextM");

            _Serializer.ReadEndElement();
            if (!_Serializer.IncludeAppState) value.IsSelected = false;
        }

        //-----------------------------------------------------------------------

        private void TreePlotSheetItem(string tag, TreePlotSheetItem value)
        {
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            value.DataSetRef = DataSetRef("D", value.Protocol);
            // The item's own attributes are all read before entering it; J and G are optional.
            value.InputGate = InputGate("J", "G", value.Protocol);
            value.Statistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("P"), 16);

            TreePlotSheetItemEnum("U", value);

            
            _Serializer.ReadStartElement(tag);
            Element("A", value.Annotations, "A", Annotation, (a) => a.Clear());
            value.AxisFormat.Canonical = String("AM");
            value.Title = String("T");
            value.TitleFormat.Canonical = String("TM");
            value.TextFormat.Canonical = String("TextM");
            // Classifier colours use the ColorPattern overload that consumes each "Classifier"
            // element and appends its pattern.
            Element("ClassifierColors", value.ClassifierColors, "Classifier", ColorPattern, (a) => a.Clear());
            // Branch and leaf gates are separate lists, each cleared and refilled with gates that
            // can be resolved.
            Element("BranchGates", value.BranchGates, "Gate", PlotGateListItem, (a) => a.Clear());
            Element("LeafGates", value.LeafGates, "Gate", PlotGateListItem, (a) => a.Clear());
            value.YAxisMaximum = Double("YAxisMaximum");
            value.YAxisMinimum = Double("YAxisMinimum");

            _Serializer.ReadEndElement();
            if (!_Serializer.IncludeAppState) value.IsSelected = false;
        }

        //-----------------------------------------------------------------------

        private void TreePlotSheetItemEnum(string tag, TreePlotSheetItem value)
        {
            // Only the Y-axis bin scale is encoded, in position 0.
            var enums = _Serializer.GetAttribute(tag);

            if (enums.Length >= 1)
            {
                value.YAxisScale = BinScaleEnum(enums[0]);
            }
        }

        //-----------------------------------------------------------------------

        private void Worklist(string tag, Worklist value)
        {
            // The flags are read from the start tag before the entries are loaded.
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);

            // Both links stay suspended while entries load; nested child worklists open nested
            // suspensions through the recursive calls.
            using (LinkedCompensation.Suspend())
            using (LinkedDetectorSettings.Suspend())
            {
                _Serializer.ReadStartElement(tag);
                // There is no clear delegate, so each "Entry" appends a new entry to the worklist.
                Element("Entries", value, "Entry", WorklistEntry);

                _Serializer.ReadEndElement();
            }

            // The links are checked only after both suspensions have been disposed and every entry
            // is in place.
            LinkedCompensation.CheckLink(value);
            LinkedDetectorSettings.CheckLink(value);
        }

        //-----------------------------------------------------------------------

        private void WorklistEntry(string tag, Worklist worklist)
        {
            // The entry is appended first, then filled from its F and L attributes.
            var value = worklist.AppendNew();
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            value.Location = _Serializer.GetIntAttribute("L");

            // The U string encodes algorithm, component type and container type by position.
            WorklistEntryEnum("U", value);

            // Updates are disabled for the whole read, so property changes during loading are
            // batched until the entry is complete.
            using (value.StartBatchUpdate(SyncReason.DisableUpdates))
            {
                _Serializer.ReadStartElement(tag);
                value.ControlDetector = String("ControlDetector");

                // File names, output count and UniqueId are read only when application state is
                // included.
                if (_Serializer.IncludeAppState)
                {
                    value.FileName = String("FileName");
                    value.OutputEventCount = Int("OutputEventCount");
                    value.OutputFileName = String("OutputFileName");
                    value.UniqueId = Guid("UniqueId");
                }

                // Data set, child worklist and protocol must appear in this order; Children
                // recurses into Worklist.
                DataSet("DataSet", value.DataSet);
                Worklist("Children", value.Children);
                Protocol("Protocol", value.Protocol);

                // Label overrides are skipped without being read.
                if (_Serializer.IsStartElement("LabelOverrides"))
                {
                    _Serializer.SkipElement("LabelOverrides");
                }

                // Any number of SampleID elements may follow, but only indices 0 and 1 are stored;
                // others are read and dropped.
                while (_Serializer.IsStartElement("SampleID"))
                {
                    var index = _Serializer.GetIntAttribute("I");
                    _Serializer.ReadStartElement("SampleID");
                    var sampleID = _Serializer.ReadString();
                    _Serializer.ReadEndElement();
                    if (index >= 0 && index < 2)
                    {
                        value.SetSampleID(index, sampleID);
                    }
                }

                _Serializer.ReadEndElement();

                // Without application state the modified, opened-output and selected flags are
                // cleared, so a freshly loaded entry starts clean.
                if (!_Serializer.IncludeAppState) value.IsModified = false;
                if (!_Serializer.IncludeAppState) value.IsOutputOpenedInKaluza = false;
                if (!_Serializer.IncludeAppState) value.IsSelected = false;
            }
        }

        //-----------------------------------------------------------------------

        private void WorklistEntryEnum(string tag, WorklistEntry value)
        {
            // Three positions: compensation algorithm, component type and container type; for
            // example "GCP" gives PositiveNegative, Control and Protocol.
            var enums = _Serializer.GetAttribute(tag);

            if (enums.Length >= 1)
            {
                switch (enums[0])
                {
                    case 'N': value.CompensationAlgorithm = CompensationAlgorithm.None;                     break;
                    case 'G': value.CompensationAlgorithm = CompensationAlgorithm.PositiveNegative;         break;
                    case 'O': value.CompensationAlgorithm = CompensationAlgorithm.PositiveOnly;             break;
                    case 'A': value.CompensationAlgorithm = CompensationAlgorithm.PositiveWithAutofluorescence;   break;
                }
            }

            if (enums.Length >= 2)
            {
                switch (enums[1])
                {
                    case 'A': value.ComponentType = ComponentType.Autofluorescence;     break;
                    case 'C': value.ComponentType = ComponentType.Control;              break;
                    case 'N': value.ComponentType = ComponentType.None;                 break;
                    case 'V': value.ComponentType = ComponentType.Verification;         break;
                }
            }

            if (enums.Length >= 3)
            {
                switch (enums[2])
                {
                    case 'C': value.ContainerType = ContainerType.Compensation; break;
                    case 'O': value.ContainerType = ContainerType.Composite;    break;
                    case 'P': value.ContainerType = ContainerType.Protocol;     break;
                }
            }
        }

        //-----------------------------------------------------------------------

        private static void Zoom(Sheet sheet, int value)
        {
            // Clamps into the sheet's allowed range: a value below MinimumZoom is stored as
            // MinimumZoom, a value above MaximumZoom as MaximumZoom, and anything else as given.
            if (value < Sheet.MinimumZoom)
            {
                sheet.Zoom = Sheet.MinimumZoom;
                return;
            }

            if (value > Sheet.MaximumZoom)
            {
                sheet.Zoom = Sheet.MaximumZoom;
                return;
            }

            sheet.Zoom = value;
        }

        //-----------------------------------------------------------------------

        private void AdvanceElement(string tag)
        {
            // Consumes an element whose attributes have already been read, taking its end tag only
            // when it is not self-closing.
            bool isEmpty = _Serializer.IsEmptyElement;

            _Serializer.ReadStartElement(tag);

            if (!isEmpty)
            {
                _Serializer.ReadEndElement();
            }
        }

        //-----------------------------------------------------------------------
        
        private void Collection(params TagHandler[] handlers)
        {
            // Each pass picks the first handler whose tag matches the current element; the loop
            // stops at the first element no handler claims, normally the parent's end tag.
            while (true)
            {
                var current = handlers
                    .FirstOrDefault((a) => _Serializer.IsStartElement(a.Tag));

                if (current == null) break;
                // Every handler must move past its element; one that left the reader on the same
                // start tag would make this loop repeat forever.
                current.Action(current.Tag);
            }
        }

        //-----------------------------------------------------------------------

        private void Element(string tag, params TagHandler[] handlers)
        {
            // Sampled before ReadStartElement, which moves off the start tag; for a self-closing
            // element there is no end tag to read.
            bool isEmpty = _Serializer.IsEmptyElement;

            _Serializer.ReadStartElement(tag);
            // Children may appear in any order and mix, as matched by Collection.
            Collection(handlers);

            if (!isEmpty)
            {
                _Serializer.ReadEndElement();
            }
        }

        //-----------------------------------------------------------------------

        private void Element<T>(string tag, T value, Action<T> action)
        {
            // The action runs only for a non-empty element, so a self-closing element leaves value
            // untouched.
            bool isEmpty = _Serializer.IsEmptyElement;

            _Serializer.ReadStartElement(tag);

            if (!isEmpty)
            {
                action(value);
                _Serializer.ReadEndElement();
            }
        }

        //-----------------------------------------------------------------------

        private void Element<T>(string tag, T value, string inner, Action<string, T> item)
        {
            // Shorthand with no clear and no refresh step.
            Element(tag, value, inner, item, null, null);
        }

        //-----------------------------------------------------------------------

        private void Element<T>(string tag, T value, string inner, Action<string, T> item, Action<T> clear)
        {
            // Shorthand with a clear step but no refresh.
            Element(tag, value, inner, item, clear, null);
        }

        //-----------------------------------------------------------------------

        private void Element<T>(string tag, T value, string inner, Action<string, T> item, Action<T> clear, Action<T> refresh)
        {
            // The clear step runs before anything is read, so the target is emptied even when the
            // container element turns out to be self-closing.
            if (clear != null)
            {
                clear(value);
            }

            bool isEmpty = _Serializer.IsEmptyElement;

            _Serializer.ReadStartElement(tag);

            if (!isEmpty)
            {
                // Reads consecutive children with the inner tag; the item callback must consume
                // each one, or this loop would not advance.
                while (_Serializer.IsStartElement(inner))
                {
                    item(inner, value);
                }

                _Serializer.ReadEndElement();
            }

            // Runs after the container, and its end tag, have been fully consumed.
            if (refresh != null)
            {
                refresh(value);
            }
        }

    //End of class
    }

//End of namespace
}
