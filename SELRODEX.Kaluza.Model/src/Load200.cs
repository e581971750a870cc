/*
 * Rebuilds an analysis object graph from a serialized element stream, through the Serializer
 * passed to Analysis and kept in _Serializer for every later call. Analysis descends into the
 * worklist, then into each entry's data set, child worklist and protocol, and from the protocol
 * into detectors, measurements, gates, constraints, sheets and sheet items, with one reader method
 * per element kind. Each reader takes attributes while positioned on the start tag, calls
 * ReadStartElement, then reads children strictly in the order they are written, because the
 * helpers only test the current element. Repeated children are looped through the Element
 * overloads or dispatched by tag through TagHandler lists. Cross references such as gate names,
 * data set indexes and node indexes are resolved against objects already loaded, which fixes the
 * order in which the protocol reads its parts, and when IncludeAppState is false, selection, focus
 * and similar flags are reset after each object.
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
    /// Loader registered as an ISerializerLoad. Its only state is the serializer reference, so one
    /// instance reads one stream at a time, and every private reader depends on Analysis having
    /// stored that reference first.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Alex, Sam, and Robin")]
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Alex, Sam, and Robin")]
    internal class Load200 : ISerializerLoad
    {
        /// <summary>
        /// Set by Analysis and read by every other method; nothing else assigns it, so the private
        /// readers and the internal Measurement method need Analysis to have run for the current
        /// load.
        /// </summary>
        private Serializer _Serializer;

        /// <summary>
        /// Entry point for a whole analysis. The compensation mode is taken from the U attribute
        /// while the reader still sits on the Analysis start tag, and only then does
        /// ReadStartElement move into the content, where the single Worklist child is read before
        /// the closing tag.
        /// </summary>
        public void Analysis(Serializer serializer, Analysis value)
        {
            _Serializer = serializer;

            AnalysisEnum("U", value);

            _Serializer.ReadStartElement("Analysis");
            Worklist("Worklist", value.Worklist);
            _Serializer.ReadEndElement();
        }

        /// <summary>
        /// Only the first character counts: A, N and Q map to the three compensation modes, and any
        /// other letter or an empty string leaves the current mode untouched. For example "A" and
        /// "Ax" both give Autocompensation.
        /// </summary>
        private void AnalysisEnum(string tag, Analysis value)
        {
            string text = _Serializer.GetAttribute(tag);
            if (text.Length >= 1)
            {
                switch (text[0])
                {
                    case 'A':
                        value.CompensationMode = CompensationMode.Autocompensation; break;
                    case 'N':
                        value.CompensationMode = CompensationMode.None; break;
                    case 'Q':
                        value.CompensationMode = CompensationMode.QuickCompensation; break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Appends a new annotation before parsing, then fills it from the start tag: F holds the
        /// flags, M the text format and E the two corner points. String(tag) then consumes the
        /// annotation element itself and takes its text content as the annotation text.
        /// </summary>
        private void Annotation(string tag, AnnotationList value)
        {
            Annotation item = value.Add();

            string point = _Serializer.GetAttribute("E");

            // Bit fields are written as hexadecimal text, so F="1A" yields 26; the same base-16
            // conversion is used for every F, P, R and RY attribute in this class.
            item.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            item.TextFormat.Canonical = _Serializer.GetAttribute("M");

            // E must be exactly two semicolon-separated points, each exactly two comma-separated
            // numbers in invariant format, or NotSupportedException is thrown. Example:
            // "1.5,2;3,4.25" gives X0=1.5, Y0=2, X1=3, Y1=4.25, so the left point supplies X0 and
            // Y0 and the right point X1 and Y1.
            string[] pair = point.Split(';');
            if (pair.Length != 2) throw new NotSupportedException("bad annotation");

            string[] left = pair[0].Split(',');
            if (left.Length != 2) throw new NotSupportedException("bad annotation");

            string[] right = pair[1].Split(',');
            if (right.Length != 2) throw new NotSupportedException("bad annotation");

            item.X0 = double.Parse(left[0], CultureInfo.InvariantCulture);
            item.X1 = double.Parse(right[0], CultureInfo.InvariantCulture);
            item.Y0 = double.Parse(left[1], CultureInfo.InvariantCulture);
            item.Y1 = double.Parse(right[1], CultureInfo.InvariantCulture);

            item.Text = String(tag);

            // Selection is session state: when the stream carries no application state, a loaded
            // annotation starts unselected. The item loaders below end with the same kind of
            // reset, adding IsAlignFocus where the item has it.
            if (!_Serializer.IncludeAppState)
            {
                item.IsSelected = false;
            }
        }

        /// <summary>
        /// Reads the Value children in document order into consecutive indexes of the item. The
        /// closure's counter starts at 0 and increments after each write, so three Value elements
        /// fill indexes 0, 1 and 2; the element itself is required because Element opens it
        /// unconditionally.
        /// </summary>
        private void Autofluorescence(string tag, Autofluorescence item)
        {
            int index = 0;

            Element(tag, new[]
                {
                    TagHandler.Add("Value", a => { item[index++] = Double(a); })
                });
        }

        /// <summary>
        /// The one-character decoders fall back to a default for unknown codes, while the
        /// whole-string decoders further down throw. Here 'P' means Percent, and 'C' or any other
        /// character gives Count.
        /// </summary>
        private static BinScale BinScaleEnum(char value)
        {
            switch (value)
            {
                case 'C': return BinScale.Count;
                case 'P': return BinScale.Percent;
                default: return BinScale.Count;
            }
        }

        /// <summary>
        /// Unlike the inline F parsing elsewhere, this helper checks that the attribute exists and
        /// throws InvalidOperationException when it is missing; a present value is parsed as
        /// hexadecimal, so "FF" gives 255.
        /// </summary>
        private void BitField(string tag, BitField bits)
        {
            if (!_Serializer.HasAttribute(tag))
            {
                throw new InvalidOperationException("unable to deserialize flags");
            }

            bits.Value = Convert.ToInt32(_Serializer.GetAttribute(tag), 16);
        }

        /// <summary>
        /// Parses the text of a required child with bool.Parse, which accepts "True" or "false" in
        /// any letter case; an absent element makes String return null, which bool.Parse rejects.
        /// </summary>
        private bool Boolean(string tag)
        {
            return bool.Parse(String(tag));
        }

        /// <summary>
        /// Invariant-culture parse of a required child; byte.Parse throws OverflowException for
        /// values outside 0 to 255, so "256" fails rather than wrapping.
        /// </summary>
        private byte Byte(string tag)
        {
            return byte.Parse(String(tag), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Pairs an element name with the action that reads it, so Collection can pick a reader by
        /// whichever tag is current. The action receives the tag name and must consume that
        /// element, otherwise the dispatch loop would find the same element again.
        /// </summary>
        class TagHandler
        {
            public string Tag { get; private set; }
            public Action<string> Action { get; private set; }

            public static TagHandler Add(string tag, Action<string> action)
            {
                return new TagHandler() { Tag = tag, Action = action };
            }

            /// <summary>
            /// Binds an extra argument into the closure so that two-argument readers such as
            /// Detector(tag, protocol) fit the one-argument Action&lt;string&gt; that the dispatch
            /// loop calls.
            /// </summary>
            public static TagHandler Add<T>(string tag, Action<string, T> action, T value)
            {
                return new TagHandler() { Tag = tag, Action = a => action(a, value) };
            }
        }

        /// <summary>
        /// 'B' gives Bar; 'L' and every unknown character give Line.
        /// </summary>
        private static ChartType ChartTypeEnum(char value)
        {
            switch (value)
            {
                case 'B': return ChartType.Bar;
                case 'L': return ChartType.Line;
                default: return ChartType.Line;
            }
        }

        /// <summary>
        /// Whole-string match: "Sub", "S" and "L" are the only accepted codes, and anything else,
        /// null from a missing attribute included, throws NotSupportedException rather than falling
        /// back.
        /// </summary>
        private static ParticleSize ParticleSizeEnum(string value)
        {
            switch (value)
            {
                case "Sub": return ParticleSize.Submicron;
                case "S": return ParticleSize.Small;
                case "L": return ParticleSize.Large;
                default: break;
            }

            throw new NotSupportedException("unknown particle size");
        }

        /// <summary>
        /// The bands are cleared first, so a missing attribute leaves an empty list rather than the
        /// previous bands. The attribute is a comma-separated list of threshold:pattern pairs with
        /// a hexadecimal threshold and a pattern of at least two characters. Example:
        /// "1A:SFF,FF:C00" gives threshold 26 with solid color 255, then threshold 255 with
        /// crosshatch color 0.
        /// </summary>
        private void ColorBandList(string tag, ColorBandList value)
        {
            value.Clear();

            if (_Serializer.HasAttribute(tag))
            {
                string fields = _Serializer.GetAttribute(tag);
                foreach (string field in fields.Split(','))
                {
                    string[] pair = field.Split(':');
                    if (pair.Length != 2 || pair[1].Length < 2) throw new NotSupportedException("bad color band");

                    value.Add(new ColorBand()
                    {
                        Color = ColorPattern(pair[1]),
                        Threshold = Convert.ToInt32(pair[0], 16)
                    });
                }
            }
        }

        /// <summary>
        /// 'D' gives Density and 'E' Event; 'S' and any unknown character give Solid.
        /// </summary>
        private static ColorMode ColorModeEnum(char value)
        {
            switch (value)
            {
                case 'D': return ColorMode.Density;
                case 'E': return ColorMode.Event;
                case 'S': return ColorMode.Solid;
                default: return ColorMode.Solid;
            }
        }

        /// <summary>
        /// Wrapper for values that may be absent: a null or empty string yields
        /// default(ColorPattern), while a non-empty string with an unknown first letter still
        /// throws from NullableColorPattern.
        /// </summary>
        private static ColorPattern ColorPattern(string value)
        {
            ColorPattern? result = NullableColorPattern(value);
            return result ?? default(ColorPattern);
        }
        
        /// <summary>
        /// Item reader for lists of colors, such as a tree plot's classifier colors: parses the
        /// current element's text as one pattern and appends it, with String consuming the element.
        /// </summary>
        private void ColorPattern(string tag, IList<ColorPattern > value)
        {
            value.Add(ColorPattern(String(tag)));
        }

        /// <summary>
        /// The source compensation element holds its autofluorescence block before its spillover
        /// block, and both are required, since each reader opens its element unconditionally.
        /// </summary>
        private void Compensation(ListmodeCompensation value)
        {
            Autofluorescence("Autofluorescence", value.Autofluorescence);
            Spillover("Spillover", value.Spillover);
        }

        /// <summary>
        /// Appends a data set entry, reads its hexadecimal F flags from the start tag and its title
        /// from the T child. The closing tag is read unconditionally, so the element must have
        /// content rather than being self-closing.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void CorrelationDataSet(string tag, CorrelationDataSetCollection value)
        {
            CorrelationDataSet item = value.Add();

            item.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);

            _Serializer.ReadStartElement(tag);

            item.Title = String("T");

            _Serializer.ReadEndElement();
        }

        /// <summary>
        /// Appends a series and fills it from the start tag: G is the input gate name kept as text,
        /// M is optional and stays null when absent, and S must be a code accepted by ScaleEnum or
        /// the load throws. Title and line color follow as T and LineColor children; a missing
        /// LineColor gives the default pattern.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void CorrelationSeries(string tag, CorrelationSeriesCollection value)
        {
            CorrelationSeries item = value.Add();

            item.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            item.InputGate = _Serializer.GetAttribute("G");
            item.Measurement = _Serializer.HasAttribute("M") ? _Serializer.GetAttribute("M") : null;
            item.Scale = ScaleEnum(_Serializer.GetAttribute("S"));

            _Serializer.ReadStartElement(tag);

            item.Title = String("T");
            item.LineColor = ColorPattern(String("LineColor"));

            _Serializer.ReadEndElement();
        }

        /// <summary>
        /// Geometry, flags and the packed U codes come from the start tag before descending.
        /// Children are then read in a fixed order ending with normalization index, X label and Y
        /// range; NormalizationReferenceIndex, YAxisMaximum and YAxisMinimum are required, since
        /// Int and Double cannot parse the null String returns for a missing element.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void CorrelationSheetItem(string tag, CorrelationSheetItem value)
        {
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            CorrelationSheetItemEnum("U", value);

            _Serializer.ReadStartElement(tag);

            // Each list is cleared before its elements are read, so loading into an existing item
            // replaces its annotations, data sets and series rather than appending to them.
            Element("A", value.Annotations, "A", Annotation, list => list.Clear());

            value.AxisFormat.Canonical = String("AM");
            value.Title = String("T");
            value.TitleFormat.Canonical = String("TM");
            value.TextFormat.Canonical = String("TextM");
            value.StatisticsFormat.Canonical = String("TSF");

            Element("CorrelationDataSets", value.CorrelationDataSets, "DataSet", CorrelationDataSet, collection => collection.Clear());

            Element("CorrelationSeries", value.CorrelationSeries, "Series", CorrelationSeries, collection => collection.Clear());

            value.NormalizationReferenceIndex = Int("NormalizationReferenceIndex");
            value.XAxisLabel = String("XAxisLabel");
            value.YAxisMaximum = Double("YAxisMaximum");
            value.YAxisMinimum = Double("YAxisMinimum");
            
            _Serializer.ReadEndElement();

            if (!_Serializer.IncludeAppState)
            {
                value.IsSelected = false;
                value.IsAlignFocus = false;
            }
        }

        /// <summary>
        /// U packs up to four one-character codes by position, and a shorter string sets only the
        /// leading fields, leaving the rest unchanged. Example: "BVNC" gives a Bar chart, the CV
        /// statistic, no normalization and a Count Y axis; "BV" sets only chart type and statistic.
        /// </summary>
        private void CorrelationSheetItemEnum(string tag, CorrelationSheetItem value)
        {
            string text = _Serializer.GetAttribute(tag);

            if (text.Length >= 1)
            {
                value.ChartType = ChartTypeEnum(text[0]);
            }

            if (text.Length >= 2)
            {
                value.CorrelationStatistic = CorrelationStatisticEnum(text[1]);
            }

            if (text.Length >= 3)
            {
                value.NormalizationMethod = NormalizationMethodEnum(text[2]);
            }

            if (text.Length >= 4)
            {
                value.YAxisScale = BinScaleEnum(text[3]);
            }
        }

        /// <summary>
        /// The letters are not all initials: 'V' is CV, 'H' HPCV, 'X' Maximum, 'D' Median, 'N'
        /// Minimum, 'E' PercentGated and 'T' PercentTotal. An unknown letter gives ArithmeticMean,
        /// the same as 'A'.
        /// </summary>
        private static CorrelationStatistic CorrelationStatisticEnum(char value)
        {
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
                default: return CorrelationStatistic.ArithmeticMean;
            }
        }

        /// <summary>
        /// Adds a column named by the N attribute, applies the packed U codes, then reads twelve
        /// children in fixed order from Description to Voltage. The numeric ones are required;
        /// Description, Detector and OriginalName become null when absent.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void DataColumn(string tag, DataColumnList value)
        {
            DataColumn item = value.Add(_Serializer.GetAttribute("N"));

            DataColumnEnum("U", item);

            _Serializer.ReadStartElement(tag);

            item.Description = String("Description");
            item.Detector = String("Detector");
            item.SetGain(Double("Gain"));
            item.HighBits = Int("HighBits");
            item.SetLogBase(Double("LogBase"));
            item.SetLogDecades(Double("LogDecades"));
            item.SetMaximumValue(Double("MaximumValue"));
            item.SetOriginalName(String("OriginalName"));
            item.SetRange(Double("Range"));
            // SourceColumnIndex comes before SourceDataSetIndex in the stream, but
            // SetSourceIndexes takes the data set index first, so the two locals are passed in the
            // opposite order to how they were read.
            int columnIndex = Int("SourceColumnIndex");
            int dataSetIndex = Int("SourceDataSetIndex");
            item.SetSourceIndexes(dataSetIndex, columnIndex);
            item.SetVoltage(Double("Voltage"));

            _Serializer.ReadEndElement();
        }

        /// <summary>
        /// Four positional codes: scale, signal measurement, source type and state. Example: "OHFV"
        /// gives Log scale, Height, Fluorescence and Visible. In the second position 'V' is
        /// accepted but changes nothing, and in the fourth 'D' goes through SetDisabled instead of
        /// assigning State; unknown characters leave their field as it was.
        /// </summary>
        private void DataColumnEnum(string tag, DataColumn value)
        {
            string text = _Serializer.GetAttribute(tag);

            if (text.Length >= 1)
            {
                switch (text[0])
                {
                    case 'I': value.SetScale(Scale.Linear); break;
                    case 'O': value.SetScale(Scale.Log); break;
                    case 'U': value.SetScale(Scale.Unknown); break;
                    default: break;
                }
            }

            if (text.Length >= 2)
            {
                switch (text[1])
                {
                    case 'V': break;
                    case 'A': value.SignalMeasurement = SignalMeasurement.Area; break;
                    case 'H': value.SignalMeasurement = SignalMeasurement.Height; break;
                    case 'T': value.SignalMeasurement = SignalMeasurement.Time; break;
                    case 'U': value.SignalMeasurement = SignalMeasurement.Unknown; break;
                    case 'W': value.SignalMeasurement = SignalMeasurement.Width; break;
                    default: break;
                }
            }

            if (text.Length >= 3)
            {
                switch (text[2])
                {
                    case 'F': value.SourceType = SourceType.Fluorescence; break;
                    case 'R': value.SourceType = SourceType.Ratio; break;
                    case 'S': value.SourceType = SourceType.Scatter; break;
                    case 'T': value.SourceType = SourceType.Time; break;
                    case 'U': value.SourceType = SourceType.Unknown; break;
                    default: break;
                }
            }

            if (text.Length >= 4)
            {
                switch (text[3])
                {
                    case 'C': value.State = DataColumnState.Compensation; break;
                    case 'D': value.SetDisabled(); break;
                    case 'H': value.State = DataColumnState.Hidden; break;
                    case 'V': value.State = DataColumnState.Visible; break;
                    default: break;
                }

            }
        }

        /// <summary>
        /// Chooses where the segment's source file is looked up: the optional Session attribute
        /// names another file cache by GUID, and without it the serializer's own cache is searched.
        /// A Session whose cache cannot be found aborts the load with the data-set-not-available
        /// message.
        /// </summary>
        private void DataSegmentListItem(string tag, DataSegmentList value)
        {
            int index = int.Parse(_Serializer.GetAttribute("I"), CultureInfo.InvariantCulture);
            string name = _Serializer.HasAttribute("T") ? _Serializer.GetAttribute("T") : null;
            Guid session = System.Guid.Empty;
            if (_Serializer.HasAttribute("Session"))
            {
                session = new Guid(_Serializer.GetAttribute("Session"));
            }

            FileCache cache = _Serializer.Cache;
            if (session != System.Guid.Empty)
            {
                cache = FileCache.FindCache(session);
                if (cache == null)
                {
                    throw new KaluzaException(ModelMessages.OriginalDataSetNotAvailable());
                }
        }

            // The entry found under the N name goes through AcquireCopy on the serializer's cache;
            // the returned item, not the one found, is registered with AddCacheItem and used for
            // the segment, and a null result throws the same not-available message.
            FileCacheItem item = _Serializer.Cache.AcquireCopy(cache.Find(_Serializer.GetAttribute("N")));
            if (item == null)
            {
                throw new KaluzaException(ModelMessages.OriginalDataSetNotAvailable());
            }

            _Serializer.AddCacheItem(item);

            DataSegment dataSegment = value.Add(name, item, index);

            // Bounds are cleared before reading so that only the indexes listed in the Lower and
            // Upper children end up set; a self-closing segment keeps both sets cleared.
            dataSegment.ClearLowerBounds();
            dataSegment.ClearUpperBounds();

            // IsEmptyElement has to be sampled before ReadStartElement moves off the tag. A
            // self-closing element has no children and no end tag, so ReadEndElement is skipped
            // for it; the same pattern recurs in the helpers below.
            bool isEmpty = _Serializer.IsEmptyElement;
            _Serializer.ReadStartElement(tag);

            if (!isEmpty)
            {
                IntDoublePairs("Lower", dataSegment.SetLowerBound);
                IntDoublePairs("Upper", dataSegment.SetUpperBound);

                _Serializer.ReadEndElement();
            }
        }

        /// <summary>
        /// Formula K and name N come from the start tag; children follow in fixed order: columns,
        /// EngineID only with app state, metadata, Pad, segments, signal priority and source
        /// compensation. Pad is nullable, so an absent or empty Pad element gives null instead of
        /// failing.
        /// </summary>
        private void DataSet(string tag, DataSet value)
        {
            value.DisplayFormula = _Serializer.GetAttribute("K");
            value.Name = _Serializer.GetAttribute("N");

            _Serializer.ReadStartElement(tag);

            Element("Columns", value.Columns, "Column", DataColumn, list => list.Clear());

            if (_Serializer.IncludeAppState)
            {
                value.EngineID = NullableInt("EngineID");
            }

            Element("Metadata", value.Metadata, "Entry", MetadataCollectionItem, collection => collection.Clear());
            value.Pad = NullableDouble("Pad");

            Element("Segments", value.Segments, "Segment", DataSegmentListItem, list => list.Clear());

            // SignalPriority is required and read with an unconditional closing tag. Each Signal
            // child's text is decoded in document order, so the array order is the priority order:
            // Signal elements A then H give Area, Height. An unknown code throws.
            List<SignalMeasurement> priorities = new List<SignalMeasurement>();
            _Serializer.ReadStartElement("SignalPriority");
            while (_Serializer.IsStartElement("Signal"))
            {
                _Serializer.ReadStartElement("Signal");
                priorities.Add(SignalMeasurementEnum(_Serializer.ReadString()));
                _Serializer.ReadEndElement();
            }
            _Serializer.ReadEndElement();
            value.SetSignalPriority(priorities.ToArray());

            Element("SourceCompensation", value.SourceCompensation, Compensation);

            _Serializer.ReadEndElement();
        }

        /// <summary>
        /// The attribute holds an integer index, parsed in invariant format and looked up in the
        /// protocol's DataSetRefs; a missing or non-numeric attribute makes int.Parse throw, while
        /// an unknown index yields whatever Find returns.
        /// </summary>
        private DataSetRef DataSetRef(string tag, Protocol protocol)
        {
            string text = _Serializer.GetAttribute(tag);
            return protocol.DataSetRefs.Find(int.Parse(text, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Parses with the invariant culture, so the date's field order does not depend on the
        /// machine's locale; a missing element fails the parse.
        /// </summary>
        private DateTime DateTime(string tag)
        {
            return System.DateTime.Parse(String(tag), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The text format is set from the M attribute and then set again from the TextM child, so
        /// the child's result is the one kept. LastUpdate is a required child.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void DateTimeSheetItem(string tag, DateTimeSheetItem value)
        {
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            value.TextFormat.Canonical = _Serializer.GetAttribute("M");
            DateTimeSheetItemEnum("U", value);

            _Serializer.ReadStartElement(tag);

            value.AxisFormat.Canonical = String("AM");
            value.Title = String("T");
            value.TitleFormat.Canonical = String("TM");
            value.TextFormat.Canonical = String("TextM");
            value.LastUpdate = DateTime("LastUpdate");

            _Serializer.ReadEndElement();

            if (!_Serializer.IncludeAppState)
            {
                value.IsSelected = false;
                value.IsAlignFocus = false;
            }
        }

        /// <summary>
        /// Only the first character is used: K LongDate, L LongDateTime, R ShortDate, S
        /// ShortDateTime, T Time; anything else leaves the format unchanged.
        /// </summary>
        private void DateTimeSheetItemEnum(string tag, DateTimeSheetItem value)
        {
            string text = _Serializer.GetAttribute(tag);

            if (text.Length >= 1)
            {
                switch (text[0])
                {
                    case 'K': value.DateTimeFormat = DateTimeFormat.LongDate; break;
                    case 'L': value.DateTimeFormat = DateTimeFormat.LongDateTime; break;
                    case 'R': value.DateTimeFormat = DateTimeFormat.ShortDate; break;
                    case 'S': value.DateTimeFormat = DateTimeFormat.ShortDateTime; break;
                    case 'T': value.DateTimeFormat = DateTimeFormat.Time; break;
                    default: break;
                }

            }
        }

        #region ---------------------------Load Protocol Scale Mode---------------------

        /// <summary>
        /// Only the exact strings "Legacy" and "FullRange" change CurrentMode; null, empty or any
        /// other text keeps the protocol's existing mode.
        /// </summary>
        private static void ProtocolScaleModeEnum(string scaletext, Protocol value)
        {
            if (!(string.IsNullOrEmpty(scaletext)))
            {
                switch (scaletext)
                {
                    case "Legacy":
                        {
                            value.CurrentMode = ScaleModeType.Legacy;

                            break;
                        }
                    case "FullRange":
                        {
                            value.CurrentMode = ScaleModeType.FullRange;

                            break;
                        }
                }
            }
        }
        #endregion ---------------------------Load Protocol Scale Mode---------------------

        /// <summary>
        /// decimal.Parse keeps the written digits exactly, so "0.1" is held as 0.1 without binary
        /// rounding; the element is required.
        /// </summary>
        private decimal Decimal(string tag)
        {
            return decimal.Parse(String(tag), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Looks the detector up by the N name and reuses it when found, changing only its source
        /// type; otherwise a detector with that name and type is added. ST must be a known source
        /// type code. Description, Gain and Voltage children follow in that order, the last two
        /// required.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void Detector(string tag, Protocol value)
        {
            string name = _Serializer.GetAttribute("N");
            SourceType sourceType = SourceTypeEnum(_Serializer.GetAttribute("ST"));
            Detector item = value.Detectors[name];
            if (item == null)
            {
                item = value.AddDetector(name, sourceType);
            }
            else
            {
                item.SourceType = sourceType;
            }

            _Serializer.ReadStartElement(tag);

            item.SetDescriptionCore(String("Description"));
            item.Gain = Decimal("Gain");
            item.Voltage = Int("Voltage");

            _Serializer.ReadEndElement();
        }

        /// <summary>
        /// Reads the block in a fixed sequence: the required Frozen flag, an optional list of
        /// compensated detector names, the AF and S sections, then the optional Revision, AFVector,
        /// SpilloverMatrix and SpilloverMap. Freeze is called only when Frozen parses as true; a
        /// false value calls nothing.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void DetectorCompensation(string tag, DetectorCompensation value)
        {
            _Serializer.ReadStartElement(tag);

            if (Boolean("Frozen"))
            {
                value.Freeze();
            }

            // The size attribute fixes how many D children are read, so it must match the stream.
            // With size 0 the element is expected to be self-closing, which is why no closing tag
            // is read then; UpdateDetectors still receives the empty array.
            if (_Serializer.IsStartElement("CompensatedDetectors"))
            {
                int detectorCount = IntAttribute("size");
                string[] compensatedDetectors = new string[detectorCount];
                _Serializer.ReadStartElement("CompensatedDetectors");
                for (int ix = 0; ix < detectorCount; ix++)
                {
                    compensatedDetectors[ix] = String("D");
                }

                if (detectorCount > 0)
                {
                    _Serializer.ReadEndElement();
                }

                value.UpdateDetectors(compensatedDetectors);
            }

            // DA sets the default autofluorescence. Each AV entry carries detector name D and
            // value V as attributes, read before ReadStartElement consumes the self-closing entry,
            // and the value is stored under that detector name.
            Element("AF", new[]
                {
                    TagHandler.Add("DA", defaultAF => value.DefaultAutofluorescence = Double(defaultAF)),
                    TagHandler.Add("AV", autofluorescence =>
                    {
                        string detectorName = _Serializer.GetAttribute("D");
                        double autofluorescenceValue = DoubleAttribute("V");
                        _Serializer.ReadStartElement("AV");

                        value.Autofluorescence[detectorName] = autofluorescenceValue;
                    })
                });

            // Each SV entry stores value V at the cell addressed by signal S and contributor C,
            // and is consumed only after its attributes are read.
            Element("S", new[]
                {
                    TagHandler.Add("SV", spillover =>
                    {
                        string signal = _Serializer.GetAttribute("S");
                        string spilloverContributor = _Serializer.GetAttribute("C");
                        double spilloverValue = DoubleAttribute("V");
                        _Serializer.ReadStartElement("SV");

                        value.Spillover[signal, spilloverContributor] = spilloverValue;
                    })
                });

            // These runtime arrays stay null unless their optional elements are present;
            // UpdateRuntimeState is applied only when all three were loaded, with revision 0 if
            // Revision was absent.
            int revision = 0;
            double[] autofluorescenceVector = null;
            double[,] spilloverMatrix = null;
            int[,] spilloverMap = null;

            if (_Serializer.IsStartElement("Revision"))
            {
                revision = Int("Revision");
            }

            if (_Serializer.IsStartElement("AFVector"))
            {
                int size = IntAttribute("size");
                autofluorescenceVector = new double[size];
                _Serializer.ReadStartElement("AFVector");
                for (int ix = 0; ix < size; ix++)
                {
                    autofluorescenceVector[ix] = Double("AV");
                }

                if (size > 0)
                {
                    _Serializer.ReadEndElement();
                }
            }

            // The matrix is read row by row: for size 2 the four SV children fill [0,0], [0,1],
            // [1,0], [1,1] in that order. A size of 0 again assumes a self-closing element; the
            // integer map below is read the same way.
            if (_Serializer.IsStartElement("SpilloverMatrix"))
            {
                int size = IntAttribute("size");
                spilloverMatrix = new double[size, size];
                _Serializer.ReadStartElement("SpilloverMatrix");
                for (int rx = 0; rx < size; rx++)
                {
                    for (int cx = 0; cx < size; cx++)
                    {
                        spilloverMatrix[rx, cx] = Double("SV");
                    }
                }

                if (size > 0)
                {
                    _Serializer.ReadEndElement();
                }
            }

            if (_Serializer.IsStartElement("SpilloverMap"))
            {
                int size = IntAttribute("size");
                spilloverMap = new int[size, size];
                _Serializer.ReadStartElement("SpilloverMap");
                for (int rx = 0; rx < size; rx++)
                {
                    for (int cx = 0; cx < size; cx++)
                    {
                        spilloverMap[rx, cx] = Int("SM");
                    }
                }

                if (size > 0)
                {
                    _Serializer.ReadEndElement();
                }
            }

            if (autofluorescenceVector != null && spilloverMatrix != null && spilloverMap != null)
            {
                value.UpdateRuntimeState(revision, autofluorescenceVector, spilloverMatrix, spilloverMap);
            }

            // Invalidate runs on every path, whether or not the runtime state was restored.
            value.Invalidate();

            _Serializer.ReadEndElement();
        }

        /// <summary>
        /// Required numeric child parsed with the invariant culture, so "1.5" reads the same on
        /// every locale; a missing element throws.
        /// </summary>
        private double Double(string tag)
        {
            return double.Parse(String(tag), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Attribute counterpart of Double, also invariant; the attribute must exist.
        /// </summary>
        private double DoubleAttribute(string attributeName)
        {
            return double.Parse(_Serializer.GetAttribute(attributeName), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Whole-string codes L, M and H; any other value, null included, throws.
        /// </summary>
        private static FlowRate FlowRateEnum(string value)
        {
            switch (value)
            {
                case "L": return FlowRate.Low;
                case "M": return FlowRate.Medium;
                case "H": return FlowRate.High;
                default: break;
            }

            throw new NotSupportedException("unknown flow rate");
        }

        /// <summary>
        /// Resolves the lower-left, lower-right, upper-left and upper-right gates from attribute
        /// pairs, each a data set index ending in J and a gate name ending in G. A missing,
        /// unresolved or wrong-typed gate becomes null through FourPartMember and the as T cast,
        /// and each corner throws its own exception. The action runs before ReadStartElement, and
        /// the element is consumed without an end read, so it must be self-closing.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void FourPartConstraint<T>(string tag, GateConstraintCollection value, Action<T, T, T, T> action)
            where T : Gate
        {
            GateList gates = value.Owner.Gates;
            DataSetRefCollection refs = gates.Owner.DataSetRefs;

            T ll = FourPartMember("LLJ", "LLG", gates, refs) as T;
            T lr = FourPartMember("LRJ", "LRG", gates, refs) as T;
            T ul = FourPartMember("ULJ", "ULG", gates, refs) as T;
            T ur = FourPartMember("URJ", "URG", gates, refs) as T;
            if (ll == null) throw new NotSupportedException("cannot find a valid lower left gate");
            if (lr == null) throw new NotSupportedException("cannot find a valid lower right gate");
            if (ul == null) throw new NotSupportedException("cannot find a valid upper left gate");
            if (ur == null) throw new NotSupportedException("cannot find a valid upper right gate");

            action(ll, lr, ul, ur);

            _Serializer.ReadStartElement(tag);
        }

        /// <summary>
        /// Returns null instead of throwing in every failure case: either attribute missing, an
        /// index that is not an integer, or no data set at that index. Only a resolved data set
        /// reaches gates.Find, whose result is returned as it is.
        /// </summary>
        private Gate FourPartMember(string ds, string name, GateList gates, DataSetRefCollection refs)
        {
            if (!_Serializer.HasAttribute(ds)) return null;
            if (!_Serializer.HasAttribute(name)) return null;

            string dataSetIndex = _Serializer.GetAttribute(ds);
            string gateName = _Serializer.GetAttribute(name);

            int index = 0;
            if (!Invariant.TryParse(dataSetIndex, out index)) return null;

            DataSetRef dataSetRef = refs.Find(index);
            if (dataSetRef == null) return null;

            return gates.Find(dataSetRef, gateName);
        }

        /// <summary>
        /// When CreateAcquisitionSettings returns false, the existing settings are reset before
        /// being filled. PS, F and FR are required attributes, and particle size and flow rate
        /// throw on unknown codes. Children follow in fixed order; the stop gate is optional, and
        /// the stop time is parsed by TimeSpan.Parse, so "00:01:30" means ninety seconds.
        /// </summary>
        private void GalliosAcquisitionSettings(string tag, Protocol protocol)
        {
            if (!protocol.CreateAcquisitionSettings())
            {
                protocol.AcquisitionSettings.Reset();
            }

            GalliosAcquisitionSettings value = protocol.AcquisitionSettings;
            value.ParticleSize = ParticleSizeEnum(_Serializer.GetAttribute("PS"));
            BitField("F", value.BitField);
            value.FlowRate = FlowRateEnum(_Serializer.GetAttribute("FR"));

            _Serializer.ReadStartElement(tag);

            value.DiscriminatorDetectorName = String("DD");
            value.DiscriminatorValue = Int("DV");
            Element("EM", value, "M", MeasurementRef);
            value.StopCount = Int("SC");
            value.StopGate = GateRef("SG", value.Protocol);
            value.StopTime = TimeSpan.Parse(String("ST"), CultureInfo.InvariantCulture);

            _Serializer.ReadEndElement();
        }

        /// <summary>
        /// Appends an axis with length 1.0 and angle 0.0, which the optional H and L attributes
        /// override. M names a measurement in the protocol reached through the owner's data set and
        /// must exist; S is applied only when present. The element is consumed without an end read,
        /// so it must be self-closing.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void GateAxis(string tag, GateAxisList value)
        {
            GateAxis item = value.Add();

            item.Length = 1.0;
            if (_Serializer.HasAttribute("H"))
            {
                string text = _Serializer.GetAttribute("H");
                item.Length = double.Parse(text, CultureInfo.InvariantCulture);
            }

            item.Angle = 0.0;
            if (_Serializer.HasAttribute("L"))
            {
                string text = _Serializer.GetAttribute("L");
                item.Angle = double.Parse(text, CultureInfo.InvariantCulture);
            }

            if (_Serializer.HasAttribute("M"))
            {
                string text = _Serializer.GetAttribute("M");
                Measurement measurement = value.Owner.DataSetRef.Protocol.Measurements[text];
                if (measurement == null) throw new NotSupportedException("cannot find measurement");
                item.Measurement = measurement;
            }

            if (_Serializer.HasAttribute("S"))
            {
                item.Scale = ScaleEnum(_Serializer.GetAttribute("S"));
            }

            _Serializer.ReadStartElement(tag);
        }

        /// <summary>
        /// Parses the text content of one Coefficient element as an invariant double and appends it
        /// to the list.
        /// </summary>
        private void GateCoefficient(GateCoefficientList value)
        {
            value.Add(double.Parse(_Serializer.ReadString(), CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Wraps GateCoefficient in Element so the Coefficient tag is opened and closed around the
        /// text read.
        /// </summary>
        private void GateCoefficientListItem(string tag, GateCoefficientList value)
        {
            Element(tag, value, GateCoefficient);
        }

        /// <summary>
        /// Clears the collection, then dispatches each child by tag to its constraint reader until
        /// a tag no handler claims ends the loop; HistogramDivider elements are read as vertical
        /// constraints. Gates must already be loaded, because every reader resolves them by data
        /// set index and name.
        /// </summary>
        private void GateConstraints(string tag, GateConstraintCollection value)
        {
            value.Clear();

            Element(tag, new[]
                {
                    TagHandler.Add("Hinged", HingedGateConstraint, value),
                    TagHandler.Add("Linked", LinkedGateConstraint, value),
                    TagHandler.Add("Quadrant", QuadrantGateConstraint, value),
                    TagHandler.Add("Staggered", StaggeredGateConstraint, value),
                    TagHandler.Add("LinkedQuadrant", LinkedQuadrantGateConstraint, value),
                    TagHandler.Add("LinkedQuadrantAndDivider", LinkedQuadrantAndDividerConstraint, value),
                    TagHandler.Add("HistogramDivider", VerticalConstraint, value)
                });
        }

        /// <summary>
        /// Collects the member gates, then takes from each gate the first constraint that is
        /// neither kind of link constraint and is not already collected, so each gate contributes
        /// at most one. Fewer than two collected constraints throws.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void LinkedQuadrantGateConstraint(string tag, GateConstraintCollection value)
        {
            List<Gate> gates = new List<Gate>();
            Element(tag, new[] { TagHandler.Add("Gate", a => { gates.Add(LinkedGateMember(a, value)); }) });

            // Use the first non link constraint Gate's constraint types to determine
            // which GateConstraint type need to use for linked quadrant gates

            List<GateConstraint> gateConstraints = new List<GateConstraint>();

            foreach (Gate gate in gates)
            {
                foreach (GateConstraint constraint in gate.Constraints)
                {
                    if (!(constraint is LinkMultiQuadrantGatesConstraint) &&
                        !(constraint is LinkedGateConstraint) && !gateConstraints.Contains(constraint))
                    {
                        gateConstraints.Add(constraint);
                        break;
                    }
                }
            }

            if (gateConstraints.Count < 2)
                throw new NotSupportedException("linked quadrant gate constraint must contain at least two constraint");

            // The flag becomes true as soon as any collected constraint's runtime type differs
            // from the first one's: a quadrant constraint followed by a staggered one sets it, two
            // quadrant constraints leave it false. The first two constraints create the link with
            // this flag, and every further one is added through Link.
            bool sameConstraintType = false;
            Type refType = gateConstraints[0].GetType();

            for (int index = 1; index < gateConstraints.Count; index++)
            {
                Type otherType = gateConstraints[index].GetType();

                if (!otherType.Equals(refType))
                {
                    sameConstraintType = true;
                    break;
                }
            }

            LinkMultiQuadrantGatesConstraint linkedConstraint = value.AddLinkedGateQuadrantConstraint(
                gateConstraints[0], gateConstraints[1], sameConstraintType);

            for (int index = 2; index < gateConstraints.Count; index++)
            {
                linkedConstraint.Link(gateConstraints[index]);
            }
        }

        /// <summary>
        /// Builds a map from each key gate to its value gates out of the ConstraintKeyValuePair
        /// children, then takes the first key's non-link constraint as the shared divider
        /// constraint. An element without pairs has no first key, so indexing the empty key array
        /// throws before anything is added.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void LinkedQuadrantAndDividerConstraint(string tag, GateConstraintCollection value)
        {
            LinkConstraintHash<Gate, List<Gate>> gateLinkRelation = new LinkConstraintHash<Gate, List<Gate>>();

            Element(tag, new[]
                {
                    TagHandler.Add("ConstraintKeyValuePair", a =>
                    {
                        CreateLinkedGateRelation(a, value, gateLinkRelation);
                    })
                });

            Gate keyGate = gateLinkRelation.Keys.ToArray()[0];
            GateConstraint vertialGateConstrait = keyGate.FindNonLinkGateConstraint() ;

            if (gateLinkRelation.ContainsKey(keyGate))
            {
                List<Gate> valueGates = gateLinkRelation[keyGate];
                List<GateConstraint> valueConstraints = new List<GateConstraint>();
                foreach (Gate valueGate in valueGates)
                {
                    var constraint = valueGate.FindNonLinkGateConstraint();
                    valueConstraints.Add(constraint);
                }

                // The first key's constraint is linked to its first value constraint with the flag
                // true; its remaining value constraints are then added through Link with false.
                LinkMultiQuadrantGatesConstraint linkQuadrantsGateConstraint = 
                    value.AddLinkedGateQuadrantConstraint(
                    vertialGateConstrait, valueConstraints[0], true);

                // linkQuadrantsGateConstraint should be type of LinkVerticalAndStaggeredGatesConstraint
                LinkVerticalAndStaggeredGatesConstraint linkQuadrantsDividerConstraint =
                    linkQuadrantsGateConstraint as LinkVerticalAndStaggeredGatesConstraint;
                
                if (valueConstraints.Count > 1)
                {
                    for (int index = 1; index < valueConstraints.Count; index++)
                    {
                        linkQuadrantsDividerConstraint.Link(vertialGateConstrait, 
                            valueConstraints[index], false); 
                    }
                }

                // Every key, the first one included, then has its constraint linked to each of its
                // value gates' constraints. Any exception in this pass is rethrown as
                // NotSupportedException with the same message as the missing-key case, and the
                // original exception is not attached.
                try
                {
                    for (int gateIndex = 0; gateIndex < gateLinkRelation.Keys.Count; gateIndex++)
                    {
                        Gate key = gateLinkRelation.Keys.ToArray()[gateIndex];
                        var keyConstraint = key.FindNonLinkGateConstraint();
                        List<Gate> valueGatesInList = gateLinkRelation[key];
                        List<GateConstraint> constraints = new List<GateConstraint>();
                        foreach (Gate gate in valueGatesInList)
                        {
                            var constraint = gate.FindNonLinkGateConstraint();
                            constraints.Add(constraint);
                        }


                        if (valueConstraints.Count > 0)
                        {
                            for (int index = 0; index < constraints.Count; index++)
                            {
                                linkQuadrantsDividerConstraint.Link(keyConstraint, constraints[index], false); 
                            }
                        }
                    }
                }
                catch
                {
                    throw new NotSupportedException("can not create link");
                }
            }
            else
            {
                throw new NotSupportedException("can not create link");
            }
        }

        /// <summary>
        /// Reads the KeyGate and ValueGate children of one pair element. A key seen for the first
        /// time stores this value list itself, and a repeated key merges in only the value gates it
        /// does not already hold, so duplicates across pairs collapse into one list.
        /// </summary>
        private void CreateLinkedGateRelation(string tag, GateConstraintCollection value, 
            LinkConstraintHash<Gate , List<Gate>> gateLinkRelation)
        {
            List<Gate> keyGates = new List<Gate>();
            List<Gate> valueGates = new List<Gate>();

            Element(tag, new[]
                {
                    TagHandler.Add("KeyGate", a => { keyGates.Add(LinkedGateMember(a, value)); }),
                    TagHandler.Add("ValueGate", a => { valueGates.Add(LinkedGateMember(a, value)); }),
                });

            // in this case keyGates should be the vertical/staggered gates;
            // valueGates should be the quadrants gates
            // the keyGates.Count == 1
            Gate keyGate = keyGates[0];

            if (!gateLinkRelation.ContainsKey(keyGate))
            {
                gateLinkRelation.Add(keyGate, valueGates);
            }
            else
            {
                List<Gate> gates = gateLinkRelation[keyGate];
                foreach (Gate gate in valueGates)
                {
                    if (!gates.Contains(gate))
                    {
                        gates.Add(gate);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the left and right gates from the LJ and LG, and RJ and RG, attribute pairs;
        /// each must be a linear gate or the load throws. The vertical constraint is added before
        /// the self-closing element is consumed.
        /// </summary>
        private void VerticalConstraint(string tag, GateConstraintCollection constraintList)
        {
            GateList gates = constraintList.Owner.Gates;
            DataSetRefCollection refs = gates.Owner.DataSetRefs;

            LinearGate left = FourPartMember("LJ", "LG", gates, refs) as LinearGate;
            LinearGate right = FourPartMember("RJ", "RG", gates, refs) as LinearGate;

            if (left == null) throw new NotSupportedException("cannot find a valid left linear gate");
            if (right == null) throw new NotSupportedException("cannot find a valid right linear gate");

            constraintList.AddVertical(left, right);

            _Serializer.ReadStartElement(tag);
        }

        /// <summary>
        /// Creates the gate through the add delegate that Gates picked for the element's tag, in
        /// the data set named by attribute D or else the default one. A missing C marks the gate as
        /// using its default color. The input gate is not resolved here: with both G and J present
        /// and J an integer, the pair is stored in input for Gates to resolve once every gate
        /// exists.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void Gate(string tag, GateList value, Func<DataSetRef, string, Gate> add, Dictionary<Gate, object[]> input, List<Gate> order)
        {
            DataSetRef dataSetRef = value.Owner.DataSetRefs.Default;
            if (_Serializer.HasAttribute("D"))
            {
                dataSetRef = DataSetRef("D", value.Owner);
            }

            string name = _Serializer.GetAttribute("N");

            Gate item = add(dataSetRef, name);

            string color = null;
            if (_Serializer.HasAttribute("C"))
            {
                color = _Serializer.GetAttribute("C");
            }

            ColorPattern? nullableColor = NullableColorPattern(color);
            if (nullableColor != null)
            {
                item.Color = nullableColor.Value;
            }
            else
            {
                item.IsDefaultColor = true;
            }

            item.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);

            string inputGate = _Serializer.HasAttribute("G") ? _Serializer.GetAttribute("G") : null;
            string inputDataSet = _Serializer.HasAttribute("J") ? _Serializer.GetAttribute("J") : null;

            // Angle and Zoom are reset to 0.0 before their optional attributes are applied, while
            // CenterX and CenterY keep whatever the new gate had when CX or CY is absent.
            item.Angle = 0.0;
            if (_Serializer.HasAttribute("L"))
            {
                string text = _Serializer.GetAttribute("L");
                item.Angle = double.Parse(text, CultureInfo.InvariantCulture);
            }

            GateEnum("U", item);
            item.Zoom = 0.0;

            if (_Serializer.HasAttribute("Z"))
            {
                string text = _Serializer.GetAttribute("Z");
                item.Zoom = double.Parse(text, CultureInfo.InvariantCulture);
            }

            if (_Serializer.HasAttribute("CX"))
            {
                string text = _Serializer.GetAttribute("CX");
                item.CenterX = double.Parse(text, CultureInfo.InvariantCulture);
            }

            if (_Serializer.HasAttribute("CY"))
            {
                string text = _Serializer.GetAttribute("CY");
                item.CenterY = double.Parse(text, CultureInfo.InvariantCulture);
            }

            _Serializer.ReadStartElement(tag);

            // Children are read in fixed order: axes, optional coefficients, EngineID only with
            // app state, expression text, label offset, offset and points. A missing
            // ExpressionText becomes an empty string, and missing offsets become PointM.Default.
            Element("A", item.Axes, "A", GateAxis, list => list.Clear());

            item.Coefficients.Clear();
            if (_Serializer.IsStartElement("Coefficients"))
            {
                Element("Coefficients", item.Coefficients, "Coefficient", GateCoefficientListItem);
            }

            if (_Serializer.IncludeAppState)
            {
                item.EngineID = NullableInt("EngineID");
            }

            item.ExpressionText = String("ExpressionText") ?? string.Empty;

            item.LabelOffset = GateOffset("LabelOffset");
            item.Offset = GateOffset("Offset");

            item.Points.Clear();
            Element("P", item.Points, GatePointList);

            if (inputGate != null && inputDataSet != null)
            {
                int n;
                if (Invariant.TryParse(inputDataSet, out n))
                {
                    input[item] = new object[]{ inputGate, n };
                }
            }

            // order records the gates in document order, which Gates replays afterwards.
            order.Add(item);
            _Serializer.ReadEndElement();

            if (!_Serializer.IncludeAppState)
            {
                item.IsSelected = false;
            }
        }

        /// <summary>
        /// The first character selects the statistics shown: C Count, N None, G PercentGated, T
        /// PercentTotal; others leave the setting unchanged.
        /// </summary>
        private void GateEnum(string tag, Gate value)
        {
            string text = _Serializer.GetAttribute(tag);
            if (text.Length >= 1)
            {
                switch (text[0])
                {
                    case 'C': value.GateStatistics = GateStatistics.Count; break;
                    case 'N': value.GateStatistics = GateStatistics.None; break;
                    case 'G': value.GateStatistics = GateStatistics.PercentGated; break;
                    case 'T': value.GateStatistics = GateStatistics.PercentTotal; break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Requires both G and J, an integer J and an existing data set, and consumes the element
        /// only then. If any step fails or the gate is not found, the load throws; a found gate is
        /// appended at the end, so the history keeps document order.
        /// </summary>
        private void GateHistoryListItem(string tag, GateHistoryList value)
        {
            Gate gate = null;

            if (_Serializer.HasAttribute("G") && _Serializer.HasAttribute("J"))
            {
                string gateName = _Serializer.GetAttribute("G");
                string dataSetIndex = _Serializer.GetAttribute("J");
                int index = 0;
                if (Invariant.TryParse(dataSetIndex, out index))
                {
                    DataSetRef dataSetRef = value.Owner.DataSetRefs.Find(index);
                    if (dataSetRef != null)
                    {
                        gate = value.Owner.Gates.Find(dataSetRef, gateName);
                        _Serializer.ReadStartElement(tag);
                    }
                }
            }

            if (gate == null) throw new NotSupportedException("cannot find a valid linked gate");

            value.AddAtEnd(gate);
        }

        /// <summary>
        /// An absent element gives PointM.Default. Present text goes through PointM, which also
        /// gives the default for anything other than exactly two comma-separated numbers, an empty
        /// self-closing element included.
        /// </summary>
        private PointM GateOffset(string tag)
        {
            string text = String(tag);
            return text == null ? SELRODEX.Kaluza.Model.PointM.Default : PointM(text);
        }

        /// <summary>
        /// Reads consecutive P elements, each holding its point in attribute O as x,y, so O set to
        /// 10,20.5 adds the point (10, 20.5). Each P is consumed with ReadStartElement alone, so
        /// points must be self-closing.
        /// </summary>
        private void GatePointList(GatePointList value)
        {
            while (_Serializer.IsStartElement("P"))
            {
                string offset = _Serializer.GetAttribute("O");
                value.Add(PointM(offset));
                _Serializer.ReadStartElement("P");
            }
        }

        /// <summary>
        /// Optional reference: with no element of this name the result is null and nothing is
        /// consumed. A present element is consumed first; a non-integer J then also yields null,
        /// while an integer J whose gate cannot be found throws.
        /// </summary>
        private Gate GateRef(string tag, Protocol protocol)
        {
            Gate result = null;
            if (_Serializer.IsStartElement(tag))
            {
                string dataSetIndex = _Serializer.GetAttribute("J");
                string name = _Serializer.GetAttribute("G");
                _Serializer.ReadStartElement(tag);
                int n;
                if (Invariant.TryParse(dataSetIndex, out n))
                {
                    result = protocol.Gates.Find(protocol.DataSetRefs.Find(n), name);
                    if (result == null) throw new NotSupportedException("gate not found");
                }
            }

            return result;
        }

        /// <summary>
        /// Clears the list, then reads gate elements dispatched by one letter to the matching add
        /// method, such as E for elliptical or R for rectangular. Input gates are resolved in a
        /// second pass, so a gate may refer to one written after it; a reference that still cannot
        /// be found throws.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void Gates(string tag, GateList value)
        {
            Dictionary<Gate, object[]> input = new Dictionary<Gate, object[]>();
            List<Gate> order = new List<Gate>();

            value.Clear();

            Element(tag, new[]
                {
                    TagHandler.Add("B", a => { Gate(a, value, (d, n) => value.AddBooleanGate(d, n), input, order); }),
                    TagHandler.Add("E", a => { Gate(a, value, (d, n) => value.AddEllipticalGate(d, n), input, order); }),
                    TagHandler.Add("L", a => { Gate(a, value, (d, n) => value.AddLinearGate(d, n), input, order); }),
                    TagHandler.Add("P", a => { Gate(a, value, (d, n) => value.AddPolygonalGate(d, n), input, order); }),
                    TagHandler.Add("F", a => { Gate(a, value, (d, n) => value.AddRadarEllipticalGate(d, n), input, order); }),
                    TagHandler.Add("Q", a => { Gate(a, value, (d, n) => value.AddRadarPolygonalGate(d, n), input, order); }),
                    TagHandler.Add("S", a => { Gate(a, value, (d, n) => value.AddRadarRectangularGate(d, n), input, order); }),
                    TagHandler.Add("R", a => { Gate(a, value, (d, n) => value.AddRectangularGate(d, n), input, order); }),
                });

            foreach (KeyValuePair<Gate, object[]> pair in input)
            {
                Gate gate = pair.Key;
                object[] reference = pair.Value;
                if (reference != null)
                {
                    string name = (string)reference[0];
                    int index = (int)reference[1];
                    gate.InputGate = gate.Owner.Find(gate.Protocol.DataSetRefs.Find(index), name);
                    if (gate.InputGate == null) throw new NotSupportedException("input gate not found in collection");
                }
            }

            // MoveToEnd is called for each gate in document order, with IndexOf evaluated afresh
            // on every pass, since earlier moves may have shifted the gate's position.
            foreach (Gate gate in order)
            {
                value.MoveToEnd(gate.DataSetRef, value.IndexOf(gate));
            }
        }
        
        /// <summary>
        /// Parses the element text with the Guid constructor, which throws on a missing or
        /// malformed value.
        /// </summary>
        private Guid Guid(string tag)
        {
            return new Guid(String(tag));
        }

        /// <summary>
        /// Uses the same corner attribute pairs as FourPartConstraint but requires polygonal gates.
        /// After the constraint is added, its four bounds and five intersection and center points
        /// are set from attributes between BeginUpdate and EndUpdate, and only then is the
        /// self-closing element consumed.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void HingedGateConstraint(string tag, GateConstraintCollection value)
        {
            GateList gates = value.Owner.Gates;
            DataSetRefCollection refs = gates.Owner.DataSetRefs;

            PolygonalGate ll = FourPartMember("LLJ", "LLG", gates, refs) as PolygonalGate;
            PolygonalGate lr = FourPartMember("LRJ", "LRG", gates, refs) as PolygonalGate;
            PolygonalGate ul = FourPartMember("ULJ", "ULG", gates, refs) as PolygonalGate;
            PolygonalGate ur = FourPartMember("URJ", "URG", gates, refs) as PolygonalGate;
            if (ll == null) throw new NotSupportedException("cannot find a valid lower left gate");
            if (lr == null) throw new NotSupportedException("cannot find a valid lower right gate");
            if (ul == null) throw new NotSupportedException("cannot find a valid upper left gate");
            if (ur == null) throw new NotSupportedException("cannot find a valid upper right gate");

            HingedGateConstraint item = value.AddHinged(ll, lr, ul, ur);

            item.BeginUpdate();
            item.MinX = Convert.ToDouble(_Serializer.GetAttribute("MINX"), CultureInfo.InvariantCulture);
            item.MaxX = Convert.ToDouble(_Serializer.GetAttribute("MAXX"), CultureInfo.InvariantCulture);
            item.MinY = Convert.ToDouble(_Serializer.GetAttribute("MINY"), CultureInfo.InvariantCulture);
            item.MaxY = Convert.ToDouble(_Serializer.GetAttribute("MAXY"), CultureInfo.InvariantCulture);
            item.LeftIntersection = PointM(_Serializer.GetAttribute("LT"));
            item.RightIntersection = PointM(_Serializer.GetAttribute("RT"));
            item.LowerIntersection = PointM(_Serializer.GetAttribute("LR"));
            item.UpperIntersection = PointM(_Serializer.GetAttribute("UR"));
            item.Center = PointM(_Serializer.GetAttribute("CT"));
            item.EndUpdate();

            _Serializer.ReadStartElement(tag);
        }

        /// <summary>
        /// Corner resolution and the four length attributes are handled by
        /// FourPartStaggeredConstraint, which passes them into this lambda; the lengths are
        /// assigned after AddStaggered creates the constraint.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void StaggeredGateConstraint(string tag, GateConstraintCollection value)
        {
            FourPartStaggeredConstraint<PolygonalGate>(tag, value, (ll, lr, ul, ur, left, right, lower, upper) =>
            {
                StaggeredGateConstraint item = value.AddStaggered(ll, lr, ul, ur);
                item.LeftLength = left;
                item.RightLength = right;
                item.LowerLength = lower;
                item.UpperLength = upper;
            });
        }

        /// <summary>
        /// The plot's references come from the start tag: data set D, optional input gate J and G,
        /// and flags F and P. SL and OPA are optional, so an item written without them gets
        /// smoothing level 3 and opacity 180.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void HistogramPlotSheetItem(string tag, HistogramPlotSheetItem value)
        {
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            value.DataSetRef = DataSetRef("D", value.Protocol);
            value.InputGate = InputGate("J", "G", value.Protocol);
            value.Statistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("P"), 16);
            HistogramPlotSheetItemEnum("U", value);
            value.SmoothLevel = _Serializer.HasAttribute("SL") ? int.Parse(_Serializer.GetAttribute("SL"), CultureInfo.InvariantCulture) : 3;
            value.Opacity = _Serializer.HasAttribute("OPA") ? byte.Parse(_Serializer.GetAttribute("OPA"), CultureInfo.InvariantCulture) : (byte)180;

            _Serializer.ReadStartElement(tag);

            Element("A", value.Annotations, "A", Annotation, list => list.Clear());

            value.AxisFormat.Canonical = String("AM");

            Element("G", value.VisibleGates, "Gate", PlotGateListItem, list => list.Clear());

            value.Title = String("T");
            value.TitleFormat.Canonical = String("TM");
            value.TextFormat.Canonical = String("TextM");
            value.StatisticsFormat.Canonical = String("TSF");

            // The X child supplies the single axis: PlotAxis reads its attributes and then its
            // text as the label. The zoom marker list is cleared and read last.
            PlotAxis("X", value.Axis, value.DataSetRef);

            value.YAxisMaximum = Double("YAxisMaximum");
            value.YAxisMinimum = Double("YAxisMinimum");
            Element("ZML", value.ZoomMarkers, "ZML", LoadZoomInMarkers, collection => collection.Clear());

            _Serializer.ReadEndElement();

            if (!_Serializer.IncludeAppState)
            {
                value.IsSelected = false;
                value.IsAlignFocus = false;
            }
        }

        #region --------------------------------------------- Zoom In Markers ---------------------------

        /// <summary>
        /// "Linear" and "Rectangle" select those types; any other string, null included, gives
        /// Default.
        /// </summary>
        private static ZoomInMarkerType GetZoomInMarkerType(string sTypeName)
        {
            ZoomInMarkerType zoomInMarkerType  = ZoomInMarkerType.Default;
            switch (sTypeName)
            {
                case "Linear":
                    {
                        zoomInMarkerType = ZoomInMarkerType.Linear;
                        
                        break;
                    }
                case "Rectangle":
                    {
                        zoomInMarkerType = ZoomInMarkerType.Rectangle;
                        
                        break;
                    }
                default:
                    {
                        zoomInMarkerType = ZoomInMarkerType.Default;
                        
                        break;
                    }

            }
            return zoomInMarkerType;
        }

        /// <summary>
        /// Loads the serialized zoom in markers associated with the plot.
        /// </summary>
        private void LoadZoomInMarkers(string tag, ZoomInMarkerCollection value)
        {
            int zoomInLevel = int.Parse(_Serializer.GetAttribute("I"));

            ZoomInMarkerType zoomInMarkerType  = ZoomInMarkerType.Default;
            zoomInMarkerType = GetZoomInMarkerType(_Serializer.GetAttribute("T"));

            // If we already have loaded one of the loaded zoom markers we can bail
            if (value.GetZoomMarker(zoomInLevel) != null)
            {
                // The element is still consumed so the reading loop advances; the first marker for
                // a level is kept and later ones with the same level are dropped.
                _Serializer.ReadStartElement(tag);
                return;
            }

            // Add may return null, in which case no attributes are read and the element is only
            // consumed.
            ZoomInMarker zm = value.Add(zoomInLevel, zoomInMarkerType);

            if (zm != null)
            {
                // Default markers store one axis range, previous and world X bounds, and are
                // linked to the current axis only when the owner is a histogram plot.
                if (zoomInMarkerType == ZoomInMarkerType.Default)
                {
                    zm.MeasurementName = _Serializer.GetAttribute("M");
                    zm.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
                    zm.PreviousX0 = double.Parse(_Serializer.GetAttribute("PX0"), CultureInfo.InvariantCulture);
                    zm.PreviousX1 = double.Parse(_Serializer.GetAttribute("PX1"), CultureInfo.InvariantCulture);
                    zm.WorldX0 = double.Parse(_Serializer.GetAttribute("WX0"), CultureInfo.InvariantCulture);
                    zm.WorldX1 = double.Parse(_Serializer.GetAttribute("WX1"), CultureInfo.InvariantCulture);

                    // Set Current Axes
                    if (value.Owner is HistogramPlotSheetItem)
                    {
                        HistogramPlotSheetItem hpsi = value.Owner as HistogramPlotSheetItem;
                        zm.CurrentAxis = hpsi.Axis;
                    }
                }
                else if (zoomInMarkerType == ZoomInMarkerType.Rectangle)
                {
                    // Rectangle markers add a Y measurement and Y bounds, and link both axes only
                    // when the owner is a scatter plot. A Linear marker reads nothing beyond its
                    // level and type.
                    RectangleZoomInMarker rzm = zm as RectangleZoomInMarker;
                    rzm.MeasurementName = _Serializer.GetAttribute("M");
                    rzm.YAxisMeasurementName = _Serializer.GetAttribute("MY");
                    rzm.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
                    rzm.PreviousX0 = double.Parse(_Serializer.GetAttribute("PX0"), CultureInfo.InvariantCulture);
                    rzm.PreviousX1 = double.Parse(_Serializer.GetAttribute("PX1"), CultureInfo.InvariantCulture);
                    rzm.WorldX0 = double.Parse(_Serializer.GetAttribute("WX0"), CultureInfo.InvariantCulture);
                    rzm.WorldX1 = double.Parse(_Serializer.GetAttribute("WX1"), CultureInfo.InvariantCulture);
                    rzm.PreviousY0 = double.Parse(_Serializer.GetAttribute("PY0"), CultureInfo.InvariantCulture);
                    rzm.PreviousY1 = double.Parse(_Serializer.GetAttribute("PY1"), CultureInfo.InvariantCulture);
                    rzm.WorldY0 = double.Parse(_Serializer.GetAttribute("WY0"), CultureInfo.InvariantCulture);
                    rzm.WorldY1 = double.Parse(_Serializer.GetAttribute("WY1"), CultureInfo.InvariantCulture);

                    //Set Current Axises
                    if (value.Owner is ScatterPlotSheetItem)
                    {
                        ScatterPlotSheetItem splotsi = value.Owner as ScatterPlotSheetItem;
                        rzm.CurrentAxis = splotsi.XAxis;
                        rzm.CurrentYAxis = splotsi.YAxis;
                    }
                }

                if (!_Serializer.IncludeAppState)
                {
                    zm.IsSelected = false;
                }
            }

            _Serializer.ReadStartElement(tag);
        }

        #endregion ----------------------------------- Zoom In Markers ---------------------------

        /// <summary>
        /// Two positions: color mode, then Y axis bin scale; for example "DP" gives Density with a
        /// Percent axis.
        /// </summary>
        private void HistogramPlotSheetItemEnum(string tag, HistogramPlotSheetItem value)
        {
            string text = _Serializer.GetAttribute(tag);

            if (text.Length >= 1)
            {
                value.ColorMode = ColorModeEnum(text[0]);
            }

            if (text.Length >= 2)
            {
                value.YAxisScale = BinScaleEnum(text[1]);
            }
        }
        
        /// <summary>
        /// Reads the common text children and the last import path, then the optional Data block
        /// that points at the cached image.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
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

            if (_Serializer.IsStartElement("Data"))
            {
                Element("Data", value, ImageSheetItemData);
            }

            _Serializer.ReadEndElement();

            if (!_Serializer.IncludeAppState)
            {
                value.IsSelected = false;
                value.IsAlignFocus = false;
            }
        }

        /// <summary>
        /// Cache selection works as for data segments: a Session GUID child picks another file
        /// cache and fails with the image-not-available message if it cannot be found. With a Name
        /// child the named entry passes through AcquireCopy on the serializer's cache and the
        /// result is registered; without one, CacheItem is left as it was.
        /// </summary>
        private void ImageSheetItemData(ImageSheetItem value)
        {
            Guid session = System.Guid.Empty;

            if (_Serializer.IsStartElement("Session"))
            {
                session = new Guid(String("Session"));
            }

            FileCache cache = _Serializer.Cache;
            if (session != System.Guid.Empty)
            {
                cache = FileCache.FindCache(session);
                if (cache == null)
                {
                    throw new KaluzaException(ModelMessages.OriginalImageNotAvailable());
                }
        }

            if (_Serializer.IsStartElement("Name"))
            {
                value.CacheItem = _Serializer.Cache.AcquireCopy(cache.Find(String("Name")));
                _Serializer.AddCacheItem(value.CacheItem);
            }
        }

        /// <summary>
        /// F gives Fit and M MaintainAspectRatio; any other first character leaves FitStyle
        /// unchanged.
        /// </summary>
        private void ImageSheetItemEnum(string tag, ImageSheetItem value)
        {
            string text = _Serializer.GetAttribute(tag);
            if (text.Length >= 1)
            {
                switch (text[0])
                {
                    case 'F': value.FitStyle = FitStyle.Fit; break;
                    case 'M': value.FitStyle = FitStyle.MaintainAspectRatio; break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Besides the common text children it reads the even and odd row colors, each the default
        /// pattern when absent, and then the rows, which are cleared first.
        /// </summary>
        private void InformationSheetItem(string tag, InformationSheetItem value)
        {
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);

            _Serializer.ReadStartElement(tag);

            value.AxisFormat.Canonical = String("AM");
            value.Title = String("T");
            value.TitleFormat.Canonical = String("TM");
            value.TextFormat.Canonical = String("TextM");
            value.StatisticsFormat.Canonical = String("TSF");
            value.EvenColor = ColorPattern(String("EvenColor"));
            value.OddColor = ColorPattern(String("OddColor"));

            Element("Rows", value, "Row", InformationSheetItemRow, a => a.Clear());

            _Serializer.ReadEndElement();

            if (!_Serializer.IncludeAppState)
            {
                value.IsSelected = false;
                value.IsAlignFocus = false;
            }
        }

        /// <summary>
        /// Each Row holds Label then Value; the row is added only after its closing tag is read, so
        /// a row whose reading throws is never added.
        /// </summary>
        private void InformationSheetItemRow(string tag, InformationSheetItem item)
        {
            _Serializer.ReadStartElement(tag);

            string leftText = String("Label");
            string rightText = String("Value");

            _Serializer.ReadEndElement();

            item.AddRow(leftText, rightText);
        }

        /// <summary>
        /// Returns null when either attribute is missing or the index is not an integer. Once both
        /// are present with a numeric index, the gate must exist or the load throws.
        /// </summary>
        private Gate InputGate(string ds, string name, Protocol protocol)
        {
            Gate result = null;

            if (_Serializer.HasAttribute(ds) && _Serializer.HasAttribute(name))
            {
                string dataSetIndex = _Serializer.GetAttribute(ds);
                string gateName = _Serializer.GetAttribute(name);
                int n;
                if (Invariant.TryParse(dataSetIndex, out n))
                {
                    result = protocol.Gates.Find(protocol.DataSetRefs.Find(n), gateName);
                    if (result == null) throw new NotSupportedException("cannot find input gate");
                }
            }

            return result;
        }

        /// <summary>
        /// Required integer child parsed with the invariant culture; an absent element gives null
        /// text and the parse throws.
        /// </summary>
        private int Int(string tag)
        {
            return int.Parse(String(tag), CultureInfo.InvariantCulture);
        }

        private int IntAttribute(string attributeName)
        {
            return int.Parse(_Serializer.GetAttribute(attributeName), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Optional block: if the named element is absent nothing is read. Each A child carries an
        /// integer index in attribute B and a double as its text, so an A with B=3 and text 1.5
        /// calls set(3, 1.5).
        /// </summary>
        private void IntDoublePairs(string tag, Action<int, double> set)
        {
            if (_Serializer.IsStartElement(tag))
            {
                bool isEmpty = _Serializer.IsEmptyElement;
                _Serializer.ReadStartElement(tag);
                if (!isEmpty)
                {
                    while (_Serializer.IsStartElement("A"))
                    {
                        int index = _Serializer.GetIntAttribute("B");
                        set(index, Double("A"));
                    }

                    _Serializer.ReadEndElement();
                }
            }
        }

        /// <summary>
        /// Called only from the Scales handlers in Measurement, which run when this element is
        /// current, so the check passes on that path. The four values are attributes, and
        /// AdvanceElement consumes the element whether or not it has content.
        /// </summary>
        private void LinearScaleCoefficients(string tag, Measurement value)
        {
            if (_Serializer.IsStartElement(tag))
            {
                LinearScaleCoefficients c = value.ScaleCoefficients[Scale.Linear] as LinearScaleCoefficients;

                c.DisplayRange = DoubleAttribute("DR");
                c.Offset = DoubleAttribute("OFF");
                c.Max = DoubleAttribute("X");
                c.Min = DoubleAttribute("M");
            }

            AdvanceElement(tag);
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void LinkedGateConstraint(string tag, GateConstraintCollection value)
        {
            List<Gate> gates = new List<Gate>();
            Element(tag, new[] { TagHandler.Add("Gate", a => { gates.Add(LinkedGateMember(a, value)); }) });

            if (gates.Count < 2) throw new NotSupportedException("linked gate constraint must contain at least two gates");

            LinkedGateConstraint item = value.AddLinkedGateConstraint(gates[0], gates[1]);
            for (int index = 2; index < gates.Count; index++)
            {
                item.Link(gates[index]);
            }
        }

        private Gate LinkedGateMember(string tag, GateConstraintCollection value)
        {
            if (_Serializer.HasAttribute("G") && _Serializer.HasAttribute("J"))
            {
                string gateName = _Serializer.GetAttribute("G");
                string dataSetIndex = _Serializer.GetAttribute("J");
                
                int index = 0;
                if (Invariant.TryParse(dataSetIndex, out index))
                {
                    DataSetRef dataSetRef = value.Owner.DataSetRefs.Find(index);
                    if (dataSetRef != null)
                    {
                        Gate gate = value.Owner.Gates.Find(dataSetRef, gateName);
                        _Serializer.ReadStartElement(tag);
                        return gate;
                    }
                }
            }

            throw new NotSupportedException("cannot find a valid linked gate");
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void LinkedSheetItemConstraint(string tag, SheetItemConstraintCollection value)
        {
            List<SheetItem> items = new List<SheetItem>();
            Element(tag, new[] { TagHandler.Add("Node", a => { items.Add(LinkedSheetItemMember(a, value)); }) });

            if (items.Count < 2) throw new NotSupportedException("linked sheet item constraint must contain at least two sheet items");

            LinkedSheetItemConstraint item = value.AddLinkedSheetItemConstraint(items[0], items[1]);
            for (int index = 2; index < items.Count; index++)
            {
                item.Link(items[index]);
            }
        }

        private SheetItem LinkedSheetItemMember(string tag, SheetItemConstraintCollection value)
        {
            var node = value.Owner.Sheets.FindNode(Int(tag));
            if (node == null) throw new NotSupportedException("cannot find node");
            return node.Item;
        }

        /// <summary>
        /// Decades are clamped to the range from Constants.MinimumLogDecades to MaximumLogDecades
        /// before use. The minimum is raised to at least Range divided by ten to the power of the
        /// decades, and if that minimum exceeds the stored maximum, Max is set to Range.
        /// </summary>
        private void LogarithmicScaleCoefficients(string tag, Measurement value)
        {
            if (_Serializer.IsStartElement(tag))
            {
                LogarithmicScaleCoefficients c = value.ScaleCoefficients[Scale.Log] as LogarithmicScaleCoefficients;

                double decades = DoubleAttribute("D");
                if (decades < Constants.MinimumLogDecades)
                {
                    decades = Constants.MinimumLogDecades;
                }
                else if (decades > Constants.MaximumLogDecades)
                {
                    decades = Constants.MaximumLogDecades;
                }

                c.Decades = decades;
                c.DisplayRange = DoubleAttribute("DR");

                double max = DoubleAttribute("X");
                double min = DoubleAttribute("M");
                // Example: Range 1024 with 4 decades gives a floor of 0.1024; a stored minimum of
                // 0.05 becomes 0.1024, and a stored maximum of 0.1 is below that, so Max becomes
                // 1024.
                double minimum = value.Range / Math.Pow(10, c.Decades);

                c.Min = min < minimum ? minimum : min;
                c.Max = c.Min > max ? value.Range : max;
            }

            AdvanceElement(tag);
        }

        /// <summary>
        /// Unlike the logarithmic case, all five values are assigned exactly as stored, with no
        /// clamping.
        /// </summary>
        private void LogicleScaleCoefficients(string tag, Measurement value)
        {
            if (_Serializer.IsStartElement(tag))
            {
                LogicleScaleCoefficients c = value.ScaleCoefficients[Scale.Logicle] as LogicleScaleCoefficients;

                c.Decades = DoubleAttribute("D");
                c.DisplayRange = DoubleAttribute("DR");
                c.Width = DoubleAttribute("W");
                c.Max = DoubleAttribute("X");
                c.Min = DoubleAttribute("M");
            }

            AdvanceElement(tag);
        }

        /// <summary>
        /// Internal, so it can be called from elsewhere in the assembly, yet it still needs
        /// _Serializer set by Analysis. An existing measurement with the N name is reused and only
        /// its type updated, otherwise a new one is added; T must be a known code. Scale children
        /// are dispatched by tag, so the three scale elements may come in any order or be missing.
        /// </summary>
        internal void Measurement(string tag, Protocol value)
        {
            string name = _Serializer.GetAttribute("N");
            SignalMeasurement measurementType = SignalMeasurementEnum(_Serializer.GetAttribute("T"));
            Measurement item = value.Measurements[name];

            if (item == null)
            {
                item = value._AddMeasurement(name, measurementType);
            }
            else
            {
                item.MeasurementType = measurementType;
            }

            _Serializer.ReadStartElement(tag);

            item.SetDescriptionCore(String("Description"));
            item.DetectorName = String("Detector");
            item.ID = Int("ID");
            item.Range = Double("Range");

            Element("Scales", new[]
                {
                    TagHandler.Add("LinearScale", LinearScaleCoefficients, item),
                    TagHandler.Add("LogScale", LogarithmicScaleCoefficients, item),
                    TagHandler.Add("LogicleScale", LogicleScaleCoefficients, item)
                });

            _Serializer.ReadEndElement();
        }
        
        /// <summary>
        /// The measurement is looked up by its N name before the self-closing element is consumed,
        /// and the load throws if the protocol has none, so measurements must be loaded before
        /// acquisition settings.
        /// </summary>
        private void MeasurementRef(string tag, GalliosAcquisitionSettings value)
        {
            string name = _Serializer.GetAttribute("N");
            Measurement measurement = value.Protocol.Measurements[name];
            _Serializer.ReadStartElement(tag);
            if (measurement == null) throw new NotSupportedException("Enabled measurement not defined in the protocol.");
            value.AddEnabledMeasurement(measurement);
        }

        /// <summary>
        /// Each Entry holds Key then Value; the pair is stored through the collection's indexer.
        /// </summary>
        private void Metadata(MetadataCollection value)
        {
            string key = String("Key");
            string metadataValue = String("Value");
            value[key] = metadataValue;
        }

        private void MetadataCollectionItem(string tag, MetadataCollection value)
        {
            Element(tag, value, Metadata);
        }

        /// <summary>
        /// N gives None, R ReferenceDataSet and S ReferenceSeries; anything else gives None.
        /// </summary>
        private static CorrelationNormalizationMethod NormalizationMethodEnum(char value)
        {
            switch (value)
            {
                case 'N': return CorrelationNormalizationMethod.None;
                case 'R': return CorrelationNormalizationMethod.ReferenceDataSet;
                case 'S': return CorrelationNormalizationMethod.ReferenceSeries;
                default: return CorrelationNormalizationMethod.None;
            }
        }

        /// <summary>
        /// The first character selects the pattern, C, D, H or S, and the rest is the color in
        /// hexadecimal; an unknown letter throws. Example: "SFF0000" gives Solid with color
        /// 16711680, and a lone "D" gives Dot with color 0. Null or empty returns null, which Gate
        /// treats as no stored color.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1304:SpecifyCultureInfo", MessageId = "System.Convert.ToInt32(System.String,System.Int32)", Justification = "Deserialization of a numerical value.")]
        private static ColorPattern? NullableColorPattern(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            Pattern pattern;
            switch (value[0])
            {
                case 'C': pattern = Pattern.Crosshatch; break;
                case 'D': pattern = Pattern.Dot; break;
                case 'H': pattern = Pattern.Hatch; break;
                case 'S': pattern = Pattern.Solid; break;
                default: throw new NotSupportedException("bad pattern");
            }

            int color = value.Length > 1 ? Convert.ToInt32(value.Substring(1), 16) : 0;
             return new ColorPattern() { Color = color, Pattern = pattern };
        }

        /// <summary>
        /// An absent element and empty text both give null; any other text must parse as an
        /// invariant double.
        /// </summary>
        private double? NullableDouble(string tag)
        {
            string text = String(tag);
            return string.IsNullOrEmpty(text) ? (double?)null : double.Parse(text, CultureInfo.InvariantCulture);
        }

        private int? NullableInt(string tag)
        {
            string text = String(tag);
            return string.IsNullOrEmpty(text) ? (int?)null : int.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Data set D and optional input gate J and G come first, then two measurement lookups: M
        /// must exist when present, while an unknown MY leaves MeasurementY null. S and SY are
        /// required scale codes; Alpha, LS, SL and LT are optional and keep the layer's values when
        /// absent, with LS cast straight from its integer to LineStyle.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void OverlayLayer(string tag, OverlayLayerCollection value)
        {
            OverlayLayer item = value.Add();

            item.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            item.DataSetRef = DataSetRef("D", item.Protocol);
            item.InputGate = InputGate("J", "G", value.Protocol);

            Measurement measurement = null;
            if (_Serializer.HasAttribute("M"))
            {
                string text = _Serializer.GetAttribute("M");
                measurement = item.DataSetRef.Protocol.Measurements[text];
                if (measurement == null) throw new NotSupportedException("cannot find measurement");
            }
            item.Measurement = measurement;

            measurement = null;
            if (_Serializer.HasAttribute("MY"))
            {
                string text = _Serializer.GetAttribute("MY");
                measurement = item.DataSetRef.Protocol.Measurements[text];
            }
            item.MeasurementY = measurement;

            item.Scale = ScaleEnum(_Serializer.GetAttribute("S"));
            item.ScaleY = ScaleEnum(_Serializer.GetAttribute("SY"));

            if (_Serializer.HasAttribute("Alpha"))
            {
                item.Alpha = byte.Parse(_Serializer.GetAttribute("Alpha"), CultureInfo.InvariantCulture);
            }

            // Line style, line thickness and smoothing level are stored to make importing the AngledHistogramSheet smoothly, since they are not available in other types of Sheet.
            if (_Serializer.HasAttribute("LS"))
            {
                item.LineStyle = (LineStyle)(_Serializer.GetIntAttribute("LS"));
            }

            if (_Serializer.HasAttribute("SL"))
            {
                item.SmoothLevel = int.Parse(_Serializer.GetAttribute("SL"), CultureInfo.InvariantCulture); 
            }

            if (_Serializer.HasAttribute("LT"))
            {
                item.LineThickness = double.Parse(_Serializer.GetAttribute("LT"), CultureInfo.InvariantCulture); ;
            }

            // Title, Y title and fill color children follow; a missing fill color gives the
            // default pattern.
            _Serializer.ReadStartElement(tag);

            item.Title = String("T");
            item.TitleY = String("TY");
            item.FillColor = ColorPattern(String("FillColor"));

            _Serializer.ReadEndElement();
        }

        /// <summary>
        /// Adds a marker named by N, then reads the label offset, X range and Y in that order.
        /// Point passes the text to PointM without a null check, so the LabelOffset element must be
        /// present, while a malformed value gives PointM.Default.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void OverlayMarker(string tag, OverlayMarkerCollection value)
        {
            string name = _Serializer.GetAttribute("N");

            OverlayMarker item = value.Add(name);

            item.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);

            _Serializer.ReadStartElement(tag);

            item.LabelOffset = Point("LabelOffset");
            item.X0 = Double("X0");
            item.X1 = Double("X1");
            item.Y = Double("Y");

            _Serializer.ReadEndElement();
            
            if (!_Serializer.IncludeAppState)
            {
                item.IsSelected = false;
            }
        }

        /// <summary>
        /// Four flag words come from F, P, R and RY. Children are read in fixed order, with Alpha a
        /// required byte, markers and layers each cleared before reading, and graphic type,
        /// histogram type and the two thumb offset ratios last; the ratios become the X and Y of
        /// one point.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void OverlaySheetItem(string tag, OverlaySheetItem value)
        {
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            value.Statistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("P"), 16);
            value.ScaleStatistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("R"), 16);
            value.ScaleStatisticsY.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("RY"), 16);
            OverlaySheetItemEnum("U", value);

            _Serializer.ReadStartElement(tag);

            Element("A", value.Annotations, "A", Annotation, list => list.Clear());

            value.AxisFormat.Canonical = String("AM");
            value.Title = String("T");
            value.TitleFormat.Canonical = String("TM");
            value.TextFormat.Canonical = String("TextM");
            value.StatisticsFormat.Canonical = String("TSF");
            value.Alpha = Byte("Alpha");

            Element("Markers", value.Markers, "Marker", OverlayMarker, collection => collection.Clear());

            Element("OverlayLayers", value.OverlayLayers, "Layer", OverlayLayer, collection => collection.Clear());

            value.XAxisLabel = String("XAxisLabel");
            value.YAxisMaximum = Double("YAxisMaximum");
            value.YAxisMinimum = Double("YAxisMinimum");
            OverlayGraphicTypeEnum(String("GraphicType"), value);
            OverlayHistogramTypeEnum(String("HistogramType"), value);
            value.AngledThumbOffsetRatio = LoadAngledThumbOffsetPoint(Double("ThumbXOffsetRatio"), Double("ThumbYOffsetRatio"));

            _Serializer.ReadEndElement();

            if (!_Serializer.IncludeAppState)
            {
                value.IsSelected = false;
                value.IsAlignFocus = false;
            }
        }

        private static PointM LoadAngledThumbOffsetPoint(double thumbXOffsetRatio, double thumbYOffsetRatio)
        {
            PointM point = new PointM(thumbXOffsetRatio, thumbYOffsetRatio);
            return point;
        }

        /// <summary>
        /// Whole-word match on Dot, Histogram or Density; other non-empty text keeps the current
        /// graphic type.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1311:SpecifyCultureInfoForOpNotOnString", MessageId = "System.String.Compare(System.String,System.String)")]
        private static void OverlayGraphicTypeEnum(string valuestring, OverlaySheetItem value)
        {
            if (valuestring.Length >= 1)
            {
                switch (valuestring)
                {
                    case "Dot": value.OverlayGraphicType = OverlayGraphicType.Dot; break;
                    case "Histogram": value.OverlayGraphicType = OverlayGraphicType.Histogram; break;
                    case "Density": value.OverlayGraphicType = OverlayGraphicType.Density; break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Whole-word match on HalfOffset, Offset, Overlaid or Stagger; other non-empty text keeps
        /// the current histogram type.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1311:SpecifyCultureInfoForOpNotOnString", MessageId = "System.String.Compare(System.String,System.String)")]
        private static void OverlayHistogramTypeEnum(string valuestring, OverlaySheetItem value)
        {
            if (valuestring.Length >= 1)
            {
                switch (valuestring)
                {
                    case "HalfOffset": value.OverlayHistogramType = OverlayHistogramType.HalfOffset; break;
                    case "Offset": value.OverlayHistogramType = OverlayHistogramType.Offset; break;
                    case "Overlaid": value.OverlayHistogramType = OverlayHistogramType.Overlaid; break;
                    case "Stagger": value.OverlayHistogramType = OverlayHistogramType.Stagger; break;
                    default: break;
                }
            }
        }
        
        /// <summary>
        /// The first character is the Y axis bin scale. The second is the image size, where '1',
        /// '2' and '5' give 128, 256 and 512, 'L' 1024 and 'X' 2048, while '3', '4' and unknown
        /// characters leave it unchanged. Example: "P2" gives a Percent axis and Size256.
        /// </summary>
        private void OverlaySheetItemEnum(string tag, OverlaySheetItem value)
        {
            string text = _Serializer.GetAttribute(tag);
            if (text.Length >= 1)
            {
                value.YAxisScale = BinScaleEnum(text[0]);
            }

            if (text.Length >= 2)
            {
                switch (text[1])
                {
                    case '1': value.ImageSize = ImageSize.Size128; break;
                    case '2': value.ImageSize = ImageSize.Size256; break;
                    case '5': value.ImageSize = ImageSize.Size512; break;
                    case '3': break;
                    case '4': break;
                    case 'L': value.ImageSize = ImageSize.Size1024; break;
                    case 'X': value.ImageSize = ImageSize.Size2048; break;
                    default: break;
                }

            }

        }

        /// <summary>
        /// As with the date-time item, the M attribute sets the text format and the TextM child
        /// read later replaces it.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void PageNumberSheetItem(string tag, PageNumberSheetItem value)
        {
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            value.TextFormat.Canonical = _Serializer.GetAttribute("M");
            PageNumberSheetItemEnum("U", value);

            _Serializer.ReadStartElement(tag);

            value.AxisFormat.Canonical = String("AM");
            value.Title = String("T");
            value.TitleFormat.Canonical = String("TM");
            value.TextFormat.Canonical = String("TextM");

            _Serializer.ReadEndElement();

            if (!_Serializer.IncludeAppState)
            {
                value.IsSelected = false;
                value.IsAlignFocus = false;
            }
        }

        /// <summary>
        /// C gives CurrentPageOnly, L Long and S Short; other characters leave the format
        /// unchanged.
        /// </summary>
        private void PageNumberSheetItemEnum(string tag, PageNumberSheetItem value)
        {
            string text = _Serializer.GetAttribute(tag);
            if (text.Length >= 1)
            {
                switch (text[0])
                {
                    case 'C': value.PageNumberFormat = PageNumberFormat.CurrentPageOnly; break;
                    case 'L': value.PageNumberFormat = PageNumberFormat.Long; break;
                    case 'S': value.PageNumberFormat = PageNumberFormat.Short; break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// F and R hold the flags and S is a required scale code. When M is present the measurement
        /// is checked in the data set's protocol, or the axis owner's protocol when no data set is
        /// given, and a missing one throws; only the name is stored on the axis.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void PlotAxis(string tag, IPlotAxis value, DataSetRef dataSet)
        {
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            value.Statistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("R"), 16);
            value.Scale = ScaleEnum(_Serializer.GetAttribute("S"));
            
            if (_Serializer.HasAttribute("M"))
            {
                string text = _Serializer.GetAttribute("M");
                Measurement measurement = null;
                if (dataSet != null)
                {
                    measurement = dataSet.Protocol.Measurements[text];
                }
                else
                {
                    measurement = value.Owner.Protocol.Measurements[text];
                }
                
                if (measurement == null) throw new NotSupportedException("cannot find measurement");
                
                value.MeasurementName = text;
            }

            // W holds the range as minimum;maximum in invariant format, so "0;1024" sets 0 and
            // 1024 while "5" sets only the minimum. The element's text, consumed last, becomes the
            // axis label.
            string minimumMaximum = _Serializer.GetAttribute("W");
            string[] pair = minimumMaximum.Split(';');
            if (pair.Length >= 1)
            {
                value.Minimum = double.Parse(pair[0], CultureInfo.InvariantCulture);
            }

            if (pair.Length >= 2)
            {
                value.Maximum = double.Parse(pair[1], CultureInfo.InvariantCulture);
            }

            value.Label = String(tag);
        }

        /// <summary>
        /// Unlike the other gate readers, an unresolvable reference is skipped here: the gate is
        /// added only when J and G are present, J is numeric and the gate exists. The element is
        /// consumed in every case.
        /// </summary>
        private void PlotGateListItem(string tag, IPlotGateList value)
        {
            Gate gate = null;

            if (_Serializer.HasAttribute("J") && _Serializer.HasAttribute("G"))
            {
                string dataSetIndex = _Serializer.GetAttribute("J");
                string gateName = _Serializer.GetAttribute("G");
                int index = 0;
                if (Invariant.TryParse(dataSetIndex, out index))
                {
                    gate = value.Protocol.Gates.Find(value.Protocol.DataSetRefs.Find(index), gateName);
                    if (gate != null)
                    {
                        value.Add(gate);
                    }
                }
            }

            _Serializer.ReadStartElement(tag);
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void PlotSheet(string tag, SheetList value)
        {
            int index = _Serializer.GetIntAttribute("I");
            string name = _Serializer.GetAttribute("N");
                PlotSheet sheet = value.AddNewPlotSheet(index, name);
            int anchor = _Serializer.IncludeAppState && _Serializer.HasAttribute("A") ? _Serializer.GetIntAttribute("A") : -1;

            PlotSheetEnum("U", sheet);

            int zoom = _Serializer.GetIntAttribute("Z");
            int maximizedNodeIndex = _Serializer.IncludeAppState && _Serializer.HasAttribute("MaximizedNode") ? _Serializer.GetIntAttribute("MaximizedNode") : -1;


            bool isEmpty = _Serializer.IsEmptyElement;
                _Serializer.ReadStartElement(tag);

                Zoom(sheet, zoom);

                if (!isEmpty)
                {
                    sheet.ScrollPosition = Point("ScrollPosition");
                    Collection(TagHandler.Add("Node", a => SheetItemNode(a, sheet, b => sheet.AppendNode(b))));
                    _Serializer.ReadEndElement();
                }

                if (anchor >= 0)
                {
                    sheet.AnchorPoint = sheet.FindNode(anchor);
                }
                if (maximizedNodeIndex >= 0)
                {
                    sheet.MaximizedNode = sheet.FindNode(maximizedNodeIndex);
            }
        }

        /// <summary>
        /// D gives DataSet grouping and F Freeform; other characters leave the mode unchanged.
        /// </summary>
        private void PlotSheetEnum(string tag, PlotSheet value)
        {
            string text = _Serializer.GetAttribute(tag);
            if (text.Length >= 1)
            {
                switch (text[0])
                {
                    case 'D': value.GroupingMode = GroupingMode.DataSet; break;
                    case 'F': value.GroupingMode = GroupingMode.Freeform; break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Splitting into at most three parts means exactly two comma-separated numbers are
        /// required: "3,4" gives (3, 4), while "3" or "1,2,3" gives PointM.Default. Non-numeric
        /// parts throw from double.Parse.
        /// </summary>
        private static PointM PointM(string value)
        {
            string[] coordinates = value.Split(new char[]{','}, 3);

            if (coordinates.Length == 2)
            {
                return new PointM(double.Parse(coordinates[0], CultureInfo.InvariantCulture), double.Parse(coordinates[1], CultureInfo.InvariantCulture));
            }

            return SELRODEX.Kaluza.Model.PointM.Default;
        }

        /// <summary>
        /// Required text child converted by PointM.
        /// </summary>
        private PointM Point(string tag)
        {
            string text = String(tag);
            return PointM(text);
        }

        /// <summary>
        /// Takes the serializer's version, then flags, name and scale mode C from the start tag.
        /// Children are read in dependency order: detectors and measurements before gates, whose
        /// axes find measurements by name; gates before constraints and gate history, which find
        /// gates; sheets after gates, since plot items resolve gates; sheet item constraints after
        /// sheets, since they find nodes.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void Protocol(string tag, Protocol value)
        {          
           value.Version = _Serializer.Version;
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            value.Name = _Serializer.GetAttribute("N");
            ProtocolScaleModeEnum(_Serializer.GetAttribute("C"), value);

            _Serializer.ReadStartElement(tag);
            
            Element("Detectors", new[] { TagHandler.Add("Detector", Detector, value) });
            Element("Measurements", new[] { TagHandler.Add("Measurement", Measurement, value) });
            value.LinkIdentifier = String("LinkIdentifier");
            value.DefaultEventColor = ColorPattern(String("DefaultEventColor"));
            Gates("Gates", value.Gates);
            GateConstraints("GateConstraints", value.GateConstraints);
            Element("GateHistory", value.GateHistory, "Gate", GateHistoryListItem, list => list.Clear());
            SheetList("Sheets", value.Sheets);
            SheetItemConstraintCollection("SheetItemConstraints", value.SheetItemConstraints);
            
            // Compensation is required. Acquisition settings are read when present; otherwise, if
            // the protocol already has settings, every measurement is enabled in them.
            DetectorCompensation("Compensation", value.Compensation);

            if (_Serializer.IsStartElement("AcquisitionSettings"))
            {
                GalliosAcquisitionSettings("AcquisitionSettings", value);
            }
            else if (value.AcquisitionSettings != null)
            {
                foreach (Measurement measurement in value.Measurements)
                {
                    value.AcquisitionSettings.AddEnabledMeasurement(measurement);
                }
            }      

            _Serializer.ReadEndElement();

            // UpdateMeasurements runs only after the whole protocol, closing tag included, has
            // been read.
            value.UpdateMeasurements();
        }

        /// <summary>
        /// Quadrant constraints need four rectangular gates; FourPartConstraint resolves and checks
        /// them before AddQuadrant runs.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void QuadrantGateConstraint(string tag, GateConstraintCollection value)
        {
            FourPartConstraint<RectangularGate>(tag, value, (ll, lr, ul, ur) =>
            {
                value.AddQuadrant(ll, lr, ul, ur);
            });
        }

        /// <summary>
        /// Same corner resolution as FourPartConstraint, plus four required lengths from LT, RT, LR
        /// and UR, parsed in invariant format and passed as left, right, lower and upper.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void FourPartStaggeredConstraint<T>(string tag, GateConstraintCollection value, Action<T, T, T, T, double, double, double, double> action)
            where T : Gate
        {
            GateList gates = value.Owner.Gates;
            DataSetRefCollection refs = gates.Owner.DataSetRefs;

            T ll = FourPartMember("LLJ", "LLG", gates, refs) as T;
            T lr = FourPartMember("LRJ", "LRG", gates, refs) as T;
            T ul = FourPartMember("ULJ", "ULG", gates, refs) as T;
            T ur = FourPartMember("URJ", "URG", gates, refs) as T;
            if (ll == null) throw new NotSupportedException("cannot find a valid lower left gate");
            if (lr == null) throw new NotSupportedException("cannot find a valid lower right gate");
            if (ul == null) throw new NotSupportedException("cannot find a valid upper left gate");
            if (ur == null) throw new NotSupportedException("cannot find a valid upper right gate");

            double left = double.Parse(_Serializer.GetAttribute("LT"), CultureInfo.InvariantCulture);
            double right = double.Parse(_Serializer.GetAttribute("RT"), CultureInfo.InvariantCulture);
            double lower = double.Parse(_Serializer.GetAttribute("LR"), CultureInfo.InvariantCulture);
            double upper = double.Parse(_Serializer.GetAttribute("UR"), CultureInfo.InvariantCulture);

            action(ll, lr, ul, ur, left, right, lower, upper);

            _Serializer.ReadStartElement(tag);
        }

        /// <summary>
        /// The M measurement must exist in the protocol of the plot's data set and S must be a
        /// known scale; H and L are required length and angle. IsAnimating and Label children
        /// follow in that order.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void RadarPlotAxis(string tag, RadarPlotAxisCollection value)
        {
            string name = _Serializer.GetAttribute("M");

            Measurement measurement = value.Owner.DataSetRef.Protocol.Measurements[name];
            if (measurement == null) throw new NotSupportedException("cannot find measurement");

            Scale scale = ScaleEnum(_Serializer.GetAttribute("S"));

            RadarPlotAxis item = value.Add(measurement, scale);

            item.Length = double.Parse(_Serializer.GetAttribute("H"), CultureInfo.InvariantCulture);
            item.Angle = double.Parse(_Serializer.GetAttribute("L"), CultureInfo.InvariantCulture);

            _Serializer.ReadStartElement(tag);

            item.IsAnimating = Boolean("IsAnimating");
            item.Label = String("Label");

            _Serializer.ReadEndElement();
        }

        /// <summary>
        /// Z is a required zoom attribute. The axes list is cleared and reloaded before the Origin
        /// point, which must be present because Point does not check for null.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void RadarPlotSheetItem(string tag, RadarPlotSheetItem value)
        {
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            value.DataSetRef = DataSetRef("D", value.Protocol);
            value.InputGate = InputGate("J", "G", value.Protocol);
            value.Statistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("P"), 16);
            RadarPlotSheetItemEnum("U", value);
            value.Zoom = double.Parse(_Serializer.GetAttribute("Z"), CultureInfo.InvariantCulture);

            _Serializer.ReadStartElement(tag);

            Element("A", value.Annotations, "A", Annotation, list => list.Clear());

            value.AxisFormat.Canonical = String("AM");

            Element("G", value.VisibleGates, "Gate", PlotGateListItem, list => list.Clear());

            value.Title = String("T");
            value.TitleFormat.Canonical = String("TM");
            value.TextFormat.Canonical = String("TextM");
            value.StatisticsFormat.Canonical = String("TSF");
            value.AnimationRate = Double("AnimationRate");

            Element("Axes", value.Axes, "Axis", RadarPlotAxis, collection => collection.Clear());

            value.Origin = Point("Origin");

            _Serializer.ReadEndElement();

            if (!_Serializer.IncludeAppState)
            {
                value.IsSelected = false;
                value.IsAlignFocus = false;
            }
        }

        /// <summary>
        /// The first character is the color mode, keeping the current mode for unknown codes; the
        /// second is the image size, '7' to '9' giving 128 to 512 and 'A' and 'B' giving 1024 and
        /// 2048. Example: "E9" gives Event with Size512.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void RadarPlotSheetItemEnum(string tag, RadarPlotSheetItem value)
        {
            string text = _Serializer.GetAttribute(tag);

            if (text.Length >= 1)
            {
                switch (text[0])
                {
                    case 'D': value.ColorMode = ColorMode.Density; break;
                    case 'E': value.ColorMode = ColorMode.Event; break;
                    case 'S': value.ColorMode = ColorMode.Solid; break;
                    default: break;
                }
            }

            if (text.Length >= 2)
            {
                switch (text[1])
                {
                    case '7': value.ImageSize = ImageSize.Size128; break;
                    case '8': value.ImageSize = ImageSize.Size256; break;
                    case '9': value.ImageSize = ImageSize.Size512; break;
                    case 'A': value.ImageSize = ImageSize.Size1024; break;
                    case 'B': value.ImageSize = ImageSize.Size2048; break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Creation, anchor and zoom work as in PlotSheet, with no maximized node. A non-empty
        /// sheet reads margins, page size, scroll position and grid flag in fixed order, then Node
        /// and MasterNode children in any mix, each appended to its own list.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void ReportSheet(string tag, SheetList value)
        {
            int index = _Serializer.GetIntAttribute("I");
            string name = _Serializer.GetAttribute("N");
                ReportSheet sheet = value.AddNewReportSheet(index, name);
            int anchor = _Serializer.IncludeAppState && _Serializer.HasAttribute("A") ? _Serializer.GetIntAttribute("A") : -1;
            ReportSheetEnum("U", sheet);

            int zoom = _Serializer.GetIntAttribute("Z");

            bool isEmpty = _Serializer.IsEmptyElement;
                _Serializer.ReadStartElement(tag);

                Zoom(sheet, zoom);

                if (!isEmpty)
                {
                    sheet.BottomMargin = Double("BottomMargin");
                    sheet.LeftMargin = Double("LeftMargin");
                    sheet.PageSize = SizeM("PageSize");
                    sheet.RightMargin = Double("RightMargin");
                    sheet.ScrollPosition = Point("ScrollPosition");
                    sheet.ShowGrid = Boolean("ShowGrid");
                    sheet.TopMargin = Double("TopMargin");

                    Collection(
                        TagHandler.Add("Node", a => SheetItemNode(a, sheet, b => sheet.AppendNode(b))),
                        TagHandler.Add("MasterNode", a => SheetItemNode(a, sheet, b => sheet.AppendMasterNode(b))));

                    _Serializer.ReadEndElement();
                }

                if (anchor >= 0)
                {
                    sheet.AnchorPoint = sheet.FindNode(anchor);
                }
        }

        /// <summary>
        /// L gives Landscape and P Portrait; other characters leave the orientation unchanged.
        /// </summary>
        private void ReportSheetEnum(string tag, ReportSheet value)
        {
            string text = _Serializer.GetAttribute(tag);
            if (text.Length >= 1)
            {
                switch (text[0])
                {
                    case 'L': value.PageOrientation = PageOrientation.Landscape; break;
                    case 'P': value.PageOrientation = PageOrientation.Portrait; break;
                    default: break;
                }
            }
        }

        #region ------------------------------------ ScaleType ----------------------------

        /// <summary>
        /// Whole-string codes I Linear, O Log, C Logicle and U Unknown; any other value, null from
        /// a missing attribute included, throws.
        /// </summary>
        private static Scale ScaleEnum(string label)
        {
            switch (label)
            {
                case "I": return Scale.Linear;
                case "O": return Scale.Log;
                case "C": return Scale.Logicle;
                case "U": return Scale.Unknown;
                default: break;
            }

            throw new NotSupportedException("unknown scale");
        }
        #endregion ------------------------------------ ScaleType ----------------------------


        /// <summary>
        /// Color bands come from attribute B, replacing any existing ones. CBN is parsed with
        /// Convert.ToInt32, and CS and CE give the custom band start and end colors, the default
        /// pattern when absent. Children mirror the histogram item, with X and Y axes read in that
        /// order.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void ScatterPlotSheetItem(string tag, ScatterPlotSheetItem value)
        {
            ColorBandList("B", value.ColorBands);
            value.DataSetRef = DataSetRef("D", value.Protocol);
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            value.InputGate = InputGate("J", "G", value.Protocol);
            value.Statistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("P"), 16);
            value.ColorBandNum = Convert.ToInt32(_Serializer.GetAttribute("CBN"));
            value.CustomColorBandStart = ColorPattern(_Serializer.GetAttribute("CS"));
            value.CustomColorBandEnd = ColorPattern(_Serializer.GetAttribute("CE"));
            ScatterPlotSheetItemEnum("U", value);

            _Serializer.ReadStartElement(tag);

            Element("A", value.Annotations, "A", Annotation, list => list.Clear());

            value.AxisFormat.Canonical = String("AM");

            Element("G", value.VisibleGates, "Gate", PlotGateListItem, list => list.Clear());

            value.Title = String("T");
            value.TitleFormat.Canonical = String("TM");
            value.TextFormat.Canonical = String("TextM");
            value.StatisticsFormat.Canonical = String("TSF");

            PlotAxis("X", value.XAxis, value.DataSetRef);
            PlotAxis("Y", value.YAxis, value.DataSetRef);

            Element("ZML", value.ZoomMarkers, "ZML", LoadZoomInMarkers, collection => collection.Clear());

            _Serializer.ReadEndElement();

            if (!_Serializer.IncludeAppState)
            {
                value.IsSelected = false;
                value.IsAlignFocus = false;
            }
        }

        /// <summary>
        /// Three positions: color mode, event display mode (A All, N None, O Outliers) and image
        /// size with the same codes as the radar plot. Example: "DOB" gives Density, Outliers and
        /// Size2048.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void ScatterPlotSheetItemEnum(string tag, ScatterPlotSheetItem value)
        {
            string text = _Serializer.GetAttribute(tag);

            if (text.Length >= 1)
            {
                switch (text[0])
                {
                    case 'D': value.ColorMode = ColorMode.Density; break;
                    case 'E': value.ColorMode = ColorMode.Event; break;
                    case 'S': value.ColorMode = ColorMode.Solid; break;
                    default: break;
                }
            }

            if (text.Length >= 2)
            {
                switch (text[1])
                {
                    case 'A': value.EventDisplayMode = EventDisplayMode.All; break;
                    case 'N': value.EventDisplayMode = EventDisplayMode.None; break;
                    case 'O': value.EventDisplayMode = EventDisplayMode.Outliers; break;
                    default: break;
                }
            }

            if (text.Length >= 3)
            {
                switch (text[2])
                {
                    case '7': value.ImageSize = ImageSize.Size128; break;
                    case '8': value.ImageSize = ImageSize.Size256; break;
                    case '9': value.ImageSize = ImageSize.Size512; break;
                    case 'A': value.ImageSize = ImageSize.Size1024; break;
                    case 'B': value.ImageSize = ImageSize.Size2048; break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Clears the collection and reads Linked elements; Protocol calls it after the sheets, so
        /// node indexes can be found.
        /// </summary>
        private void SheetItemConstraintCollection(string tag, SheetItemConstraintCollection value)
        {
            value.Clear();

            Element(tag, new[]
                {
                    TagHandler.Add("Linked", LinkedSheetItemConstraint, value)
                });
        }

        /// <summary>
        /// Creates the node with a placeholder text item and appends it through the caller's
        /// delegate before the content is read. The first child's tag then picks the item type, a
        /// new item of that type replaces the placeholder, and the matching reader fills it; an
        /// unknown tag throws NotSupportedException.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void SheetItemNode(string tag, Sheet sheet, Action<SheetItemNode> append)
        {
            int index = _Serializer.GetIntAttribute("I");

            _Serializer.ReadStartElement(tag);

            SheetItemNode node = new SheetItemNode(sheet, index, new TextSheetItem());

            append(node);

            if (_Serializer.IsStartElement("C"))
            {
                node.Item = new CorrelationSheetItem();
                CorrelationSheetItem("C", (CorrelationSheetItem)node.Item);
            }
            else if (_Serializer.IsStartElement("D"))
            {
                node.Item = new DateTimeSheetItem();
                DateTimeSheetItem("D", (DateTimeSheetItem)node.Item);
            }
            else if (_Serializer.IsStartElement("H"))
            {
                node.Item = new HistogramPlotSheetItem();
                HistogramPlotSheetItem("H", (HistogramPlotSheetItem)node.Item);
            }
            else if (_Serializer.IsStartElement("M"))
            {
                node.Item = new ImageSheetItem();
                ImageSheetItem("M", (ImageSheetItem)node.Item);
            }
            else if (_Serializer.IsStartElement("N"))
            {
                node.Item = new InformationSheetItem();
                InformationSheetItem("N", (InformationSheetItem)node.Item);
            }
            else if (_Serializer.IsStartElement("O"))
            {
                node.Item = new OverlaySheetItem();
                OverlaySheetItem("O", (OverlaySheetItem)node.Item);
            }
            else if (_Serializer.IsStartElement("P"))
            {
                node.Item = new PageNumberSheetItem();
                PageNumberSheetItem("P", (PageNumberSheetItem)node.Item);
            }
            else if (_Serializer.IsStartElement("R"))
            {
                node.Item = new RadarPlotSheetItem();
                RadarPlotSheetItem("R", (RadarPlotSheetItem)node.Item);
            }
            else if (_Serializer.IsStartElement("S"))
            {
                node.Item = new ScatterPlotSheetItem();
                ScatterPlotSheetItem("S", (ScatterPlotSheetItem)node.Item);
            }
            else if (_Serializer.IsStartElement("T"))
            {
                node.Item = new StatisticsSheetItem();
                StatisticsSheetItem("T", (StatisticsSheetItem)node.Item);
            }
            else if (_Serializer.IsStartElement("X"))
            {
                node.Item = new TextSheetItem();
                TextSheetItem("X", (TextSheetItem)node.Item);
            }
            else if (_Serializer.IsStartElement("E"))
            {
                node.Item = new TreePlotSheetItem();
                TreePlotSheetItem("E", (TreePlotSheetItem)node.Item);
            }
            else
            {
                throw new NotSupportedException();
            }

            _Serializer.ReadEndElement();
        }

        /// <summary>
        /// NextID is required. The selected sheet index is optional and is resolved only after
        /// every PlotSheet and ReportSheet child has been read.
        /// </summary>
        private void SheetList(string tag, SheetList value)
        {
            value._NextID = _Serializer.GetIntAttribute("NextID");

            int selection = _Serializer.HasAttribute("SelectedSheet") ? _Serializer.GetIntAttribute("SelectedSheet") : -1;

            Element(tag, new[]
                {
                    TagHandler.Add("PlotSheet", PlotSheet, value),
                    TagHandler.Add("ReportSheet", ReportSheet, value)
                });

            if (selection >= 0)
            {
                value.SelectedSheet = value.FindSheet(selection);
            }
        }

        #region ------------------------------------ SignalMeasurementType ----------------------------

        /// <summary>
        /// Whole-string codes A, H, T, U and W; any other value throws.
        /// </summary>
        private static SignalMeasurement SignalMeasurementEnum(string text)
        {
            switch (text)
            {
                case "A": return SignalMeasurement.Area;
                case "H": return SignalMeasurement.Height;
                case "T": return SignalMeasurement.Time;
                case "U": return SignalMeasurement.Unknown;
                case "W": return SignalMeasurement.Width;
                default: break;
            }

            throw new NotSupportedException("unknown signal measurement");
        }

        #endregion ------------------------------------ SignalMeasurementType ----------------------------


        /// <summary>
        /// Reads a required element containing Height then Width, both required doubles.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Double.TryParse(System.String,System.IFormatProvider,System.Double@)", Justification = "Alex")]
        [SuppressMessage("Microsoft.Performance", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Int32.TryParse(System.String,System.Double@)", Justification = "Alex")]

        private SizeM SizeM(string tag)
        {
            _Serializer.ReadStartElement(tag);
            SizeM value = new SizeM()
            {
                Height = Double("Height"),
                Width = Double("Width")
            };
            _Serializer.ReadEndElement();
            return value;
        }

        #region ------------------------------------ SourceType ----------------------------

        /// <summary>
        /// Whole-string codes F, R, S, T and U; any other value throws.
        /// </summary>
        private static SourceType SourceTypeEnum(string label)
        {
            switch (label)
            {
                case "F": return SourceType.Fluorescence;
                case "R": return SourceType.Ratio;
                case "S": return SourceType.Scatter;
                case "T": return SourceType.Time;
                case "U": return SourceType.Unknown;
                default: break;
            }

            throw new NotSupportedException("unknown source type");
        }
        #endregion ------------------------------------ SourceType ----------------------------

        /// <summary>
        /// Reads every Cell child; each supplies its row and column as integer attributes and its
        /// value as text.
        /// </summary>
        private void Spillover(string tag, Spillover value)
        {
            Element(tag, new[]
                {
                    TagHandler.Add("Cell", SpilloverCell, value)
                });
        }

        /// <summary>
        /// Row and Column are taken from the start tag before Double consumes the element and its
        /// text.
        /// </summary>
        private void SpilloverCell(string tag, Spillover value)
        {
            int rowIndex = _Serializer.GetIntAttribute("Row");
            int colIndex = _Serializer.GetIntAttribute("Column");
            value[rowIndex, colIndex] = Double(tag);
        }

        /// <summary>
        /// The O child selects the gate order: A Alphabetical, C ColorPrecedence, H Hierarchical;
        /// an absent or unknown value keeps the current order.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void StatisticsSheetItem(string tag, StatisticsSheetItem value)
        {
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            value.DataSetRef = DataSetRef("D", value.Protocol);
            value.Statistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("P"), 16);

            _Serializer.ReadStartElement(tag);

            value.AxisFormat.Canonical = String("AM");

            Element("G", value.Gates, "Gate", PlotGateListItem, list => list.Clear());

            string text = String("O");
            switch (text)
            {
                case "A": value.GateOrder = GateOrder.Alphabetical; break;
                case "C": value.GateOrder = GateOrder.ColorPrecedence; break;
                case "H": value.GateOrder = GateOrder.Hierarchical; break;
                default: break;
            }

            value.Title = String("T");
            value.TitleFormat.Canonical = String("TM");
            value.TextFormat.Canonical = String("TextM");
            value.StatisticsFormat.Canonical = String("TSF");

            _Serializer.ReadEndElement();

            if (!_Serializer.IncludeAppState)
            {
                value.IsSelected = false;
                value.IsAlignFocus = false;
            }
        }

        /// <summary>
        /// Returns null when the current element is not named tag, an empty string for a
        /// self-closing element, and the text content otherwise. Because it only tests the current
        /// element, optional children must sit exactly where the caller expects them; one in
        /// another position reads as absent.
        /// </summary>
        private string String(string tag)
        {
            string result = null;
            if (_Serializer.IsStartElement(tag))
            {
                result = string.Empty;
                bool isEmpty = _Serializer.IsEmptyElement;
                _Serializer.ReadStartElement(tag);
                if (!isEmpty)
                {
                    result = _Serializer.ReadString();
                    _Serializer.ReadEndElement();
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the common text item children, with the Text body between the title format and the
        /// text format.
        /// </summary>
        private void TextSheetItem(string tag, TextSheetItem value)
        {
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);

            _Serializer.ReadStartElement(tag);

            value.AxisFormat.Canonical = String("AM");
            value.Title = String("T");
            value.TitleFormat.Canonical = String("TM");
            value.Text = String("Text");
            value.TextFormat.Canonical = String("TextM");

            _Serializer.ReadEndElement();

            if (!_Serializer.IncludeAppState)
            {
                value.IsSelected = false;
                value.IsAlignFocus = false;
            }
        }

        /// <summary>
        /// Classifier colors, branch gates and leaf gates are separate lists, each cleared and
        /// reloaded; the Y range children are required.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void TreePlotSheetItem(string tag, TreePlotSheetItem value)
        {
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            value.DataSetRef = DataSetRef("D", value.Protocol);
            value.InputGate = InputGate("J", "G", value.Protocol);
            value.Statistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("P"), 16);
            TreePlotSheetItemEnum("U", value);

            _Serializer.ReadStartElement(tag);

            Element("A", value.Annotations, "A", Annotation, list => list.Clear());

            value.AxisFormat.Canonical = String("AM");
            value.Title = String("T");
            value.TitleFormat.Canonical = String("TM");
            value.TextFormat.Canonical = String("TextM");
            value.StatisticsFormat.Canonical = String("TSF");
            Element("ClassifierColors", value.ClassifierColors, "Classifier", ColorPattern, list => list.Clear());
            Element("BranchGates", value.BranchGates, "Gate", PlotGateListItem, list => list.Clear());
            Element("LeafGates", value.LeafGates, "Gate", PlotGateListItem, list => list.Clear());
            value.YAxisMaximum = Double("YAxisMaximum");
            value.YAxisMinimum = Double("YAxisMinimum");

            _Serializer.ReadEndElement();

            if (!_Serializer.IncludeAppState)
            {
                value.IsSelected = false;
                value.IsAlignFocus = false;
            }
        }

        /// <summary>
        /// The first character is the Y axis bin scale, as decoded by BinScaleEnum.
        /// </summary>
        private void TreePlotSheetItemEnum(string tag, TreePlotSheetItem value)
        {
            string text = _Serializer.GetAttribute(tag);
            if (text.Length >= 1)
            {
                value.YAxisScale = BinScaleEnum(text[0]);
            }
        }

        /// <summary>
        /// Linked compensation and linked detector settings are suspended while entries are read,
        /// and the suspension scopes end when the using block exits, before CheckLink runs on the
        /// whole worklist. Worklists nest through each entry's Children, so inner calls open
        /// further scopes inside the outer ones.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void Worklist(string tag, Worklist value)
        {
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);

            using (LinkedCompensation.Suspend())
            using (LinkedDetectorSettings.Suspend())
            {
                _Serializer.ReadStartElement(tag);

                Element("Entries", value, "Entry", WorklistEntry);

                _Serializer.ReadEndElement();
            }

            LinkedCompensation.CheckLink(value);
            LinkedDetectorSettings.CheckLink(value);
        }

        /// <summary>
        /// Appends the entry, reads flags F, location L and packed codes U, then reads the body
        /// inside a batch update started with DisableUpdates. File names, output count and unique
        /// id are read only with app state; data set, nested worklist and protocol follow in that
        /// order.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void WorklistEntry(string tag, Worklist value)
        {
            WorklistEntry item = value.AppendNew();
            item.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            item.Location = _Serializer.GetIntAttribute("L");

            WorklistEntryEnum("U", item);

            using (item.StartBatchUpdate(SyncReason.DisableUpdates))
            {
                _Serializer.ReadStartElement(tag);

                item.ControlDetector = String("ControlDetector");

                if (_Serializer.IncludeAppState)
                {
                    item.FileName = String("FileName");
                    item.OutputEventCount = Int("OutputEventCount");
                    item.OutputFileName = String("OutputFileName");

                    item.UniqueId = Guid("UniqueId");
                }

                DataSet("DataSet", item.DataSet);
                Worklist("Children", item.Children);
                Protocol("Protocol", item.Protocol);

                // LabelOverrides is skipped whole when present.
                if (_Serializer.IsStartElement("LabelOverrides"))
                {
                    _Serializer.SkipElement("LabelOverrides");
                }

                while (_Serializer.IsStartElement("SampleID"))
                {
                    int index = _Serializer.GetIntAttribute("I");
                    _Serializer.ReadStartElement("SampleID");
                    string sampleId = _Serializer.ReadString();
                    _Serializer.ReadEndElement();
                    if (index >= 0 && index < 2) item.SetSampleID(index, sampleId);
                }

                _Serializer.ReadEndElement();

                // Without app state the modified, output-opened and selected flags are all cleared
                // after the entry is read.
                if (!_Serializer.IncludeAppState)
                {
                    item.IsModified = false;
                }

                if (!_Serializer.IncludeAppState)
                {
                    item.IsOutputOpenedInKaluza = false;
                }

                if (!_Serializer.IncludeAppState)
                {
                    item.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Three positions: compensation algorithm (N, G, O, A), component type (A, C, N, V, with B
        /// accepted but ignored) and container type (C, O, P). Example: "ACP" gives
        /// PositiveWithAutofluorescence, Control and Protocol.
        /// </summary>
        private void WorklistEntryEnum(string tag, WorklistEntry value)
        {
            string text = _Serializer.GetAttribute(tag);
            if (text.Length >= 1)
            {
                switch (text[0])
                {
                    case 'N': value.CompensationAlgorithm = CompensationAlgorithm.None; break;
                    case 'G': value.CompensationAlgorithm = CompensationAlgorithm.PositiveNegative; break;
                    case 'O': value.CompensationAlgorithm = CompensationAlgorithm.PositiveOnly; break;
                    case 'A': value.CompensationAlgorithm = CompensationAlgorithm.PositiveWithAutofluorescence; break;
                    default: break;

                }
            }

            if (text.Length >= 2)
            {
                switch (text[1])
                {
                    case 'A': value.ComponentType = ComponentType.Autofluorescence; break;
                    case 'B': break;
                    case 'C': value.ComponentType = ComponentType.Control; break;
                    case 'N': value.ComponentType = ComponentType.None; break;
                    case 'V': value.ComponentType = ComponentType.Verification; break;
                    default: break;

                }
            }

            if (text.Length >= 3)
            {
                switch (text[2])
                {
                    case 'C': value.ContainerType = ContainerType.Compensation; break;
                    case 'O': value.ContainerType = ContainerType.Composite; break;
                    case 'P': value.ContainerType = ContainerType.Protocol; break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Clamps into the range from Sheet.MinimumZoom to Sheet.MaximumZoom: a stored value below
        /// the minimum becomes the minimum, one above the maximum becomes the maximum.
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
        /// Consumes the current element whether it is self-closing or has an end tag.
        /// </summary>
        private void AdvanceElement(string tag)
        {
            bool isEmpty = _Serializer.IsEmptyElement;
            _Serializer.ReadStartElement(tag);
            if (!isEmpty)
            {
                _Serializer.ReadEndElement();
            }
        }

        /// <summary>
        /// Repeatedly picks the first handler whose tag matches the current start element and runs
        /// it; the loop ends at the first element no handler claims. Each handler must consume its
        /// element, or the same handler would match again without end.
        /// </summary>
        private void Collection(params TagHandler[] handlers)
        {
            while (true)
            {
                TagHandler handler = handlers.FirstOrDefault(a => _Serializer.IsStartElement(a.Tag));
                if (handler == null) break;
                handler.Action(handler.Tag);
            }
        }

        /// <summary>
        /// Reads a required container element whose children are dispatched by tag through
        /// Collection.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void Element(string tag, params TagHandler[] handlers)
        {
            bool isEmpty = _Serializer.IsEmptyElement;
            _Serializer.ReadStartElement(tag);

            Collection(handlers);

            if (!isEmpty)
            {
                _Serializer.ReadEndElement();
            }
        }

        /// <summary>
        /// Required element whose content is read by action; for a self-closing element the action
        /// is not called at all.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void Element<T>(string tag, T value, Action<T> action)
        {
            bool isEmpty = _Serializer.IsEmptyElement;
            _Serializer.ReadStartElement(tag);

            if (!isEmpty)
            {
                action(value);
                _Serializer.ReadEndElement();
            }
        }

        /// <summary>
        /// Shorthand for a list element with no clear or refresh step.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void Element<T>(string tag, T value, string inner, Action<string, T> item)
        {
            Element(tag, value, inner, item, null, null);
        }

        /// <summary>
        /// Shorthand for a list element with a clear step and no refresh.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void Element<T>(string tag, T value, string inner, Action<string, T> item, Action<T> clear)
        {
            Element(tag, value, inner, item, clear, null);
        }

        /// <summary>
        /// clear runs before the element is opened, so the target is emptied even when the element
        /// is self-closing. Every consecutive child named inner is then passed to item, which must
        /// consume it; refresh, when given, runs after the closing tag.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void Element<T>(string tag, T value, string inner, Action<string, T> item, Action<T> clear, Action<T> refresh)
        {
            if (clear != null)
            {
                clear(value);
            }

            bool isEmpty = _Serializer.IsEmptyElement;
            _Serializer.ReadStartElement(tag);
            if (!isEmpty)
            {
                while (_Serializer.IsStartElement(inner))
                {
                    item(inner, value);
                }

                _Serializer.ReadEndElement();
            }

            if (refresh != null)
            {
                refresh(value);
            }
        }
    }
}
