using SELRODEX.Kaluza.Core;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Reader for one document layout, used through ISerializerLoad. Its only public method is
    /// Analysis, and the one piece of state it keeps is the serializer handed to that call, which
    /// every private reader then shares.
    /// </summary>
    internal class Load195 : ISerializerLoad
    {
        #region Members

        /// <summary>
        /// The reader shared by every private method. It is assigned at the start of Analysis, so
        /// none of the other methods can do anything useful before that call, and a second Analysis
        /// call on the same instance replaces it.
        /// </summary>
        private Serializer _Serializer;

        #endregion

        #region Public methods

        /// <summary>
        /// Expects the reader to be positioned on the Analysis element and leaves it just past that
        /// element's end tag, with the worklist and all nested entries filled into value.
        /// </summary>
        public void Analysis(Serializer serializer, Analysis value)
        {
            // The control number cache is static across loads, so it is cleared first. Otherwise
            // numbers from an earlier file would leak into this one.
            LoadUtilities.ClearControlNumberCache();
            _Serializer = serializer;
            // The "U" attribute is read before ReadStartElement, while the reader is still
            // positioned on the Analysis element.
            this.AnalysisEnum("U", value);
            _Serializer.ReadStartElement("Analysis");
            // Worklist is the one child read here. It reads its own flag attribute before
            // consuming its start tag, so nothing else may be read between consuming the Analysis
            // start tag and this call.
            this.Worklist("Worklist", value.Worklist);
            _Serializer.ReadEndElement();
        }

        #endregion

        #region Private methods (Read)

        private void AnalysisEnum(string tag, Analysis value)
        {
            var values = _Serializer.GetAttribute(tag);

            // A short or empty "U" value leaves CompensationMode unchanged. Letters that are not
            // recognised are ignored.
            if (values.Length >= 1)
                switch (values[0])
                {
                    case 'A':
                        {
                            value.CompensationMode = CompensationMode.Autocompensation;
                            break;
                        }

                    case 'N':
                        {
                            value.CompensationMode = CompensationMode.None;
                            break;
                        }

                    case 'Q':
                        {
                            value.CompensationMode = CompensationMode.QuickCompensation;
                            break;
                        }
                }
        }

        private void Annotation(string tag, AnnotationList value)
        {
            // The annotation is added to the list before any attribute is parsed, so when a parse
            // below throws, the partly filled item is already in the list as the exception leaves
            // this method.
            var item = value.Add();

            // "E" holds two points as "x0,y0;x1,y1" in invariant culture. For example, "1.5,2;3,4"
            // gives X0=1.5, Y0=2, X1=3, Y1=4.
            var coords = _Serializer.GetAttribute("E");
            // "F" is hexadecimal: "1A" gives 26. Convert.ToInt32 throws when the attribute is
            // missing or not hex.
            item.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            // All three attributes are read while the reader is still on the annotation's start
            // tag; String(tag) below consumes the element, after which they are no longer
            // reachable.
            item.TextFormat.Canonical = _Serializer.GetAttribute("M");

            // Exactly one ';' is accepted. For example "1,2;3,4;5,6" splits into three parts and
            // throws, and an empty string splits into one part and throws too.
            var split = coords.Split(';');
            if (split.Length != 2)
                throw new NotSupportedException("bad annotation");

            var p0 = split[0].Split(',');
            if (p0.Length != 2)
                throw new NotSupportedException("bad annotation");

            var p1 = split[1].Split(',');
            if (p1.Length != 2)
                throw new NotSupportedException("bad annotation");

            // X values come from the first field of each point and Y values from the second. Each
            // Parse throws FormatException on text such as an empty field or a number written with
            // a comma as decimal separator.
            item.X0 = double.Parse(p0[0], CultureInfo.InvariantCulture);
            item.X1 = double.Parse(p1[0], CultureInfo.InvariantCulture);
            item.Y0 = double.Parse(p0[1], CultureInfo.InvariantCulture);
            item.Y1 = double.Parse(p1[1], CultureInfo.InvariantCulture);
            // The annotation element's own text becomes the annotation text; a self-closing
            // annotation gives an empty string, since String only returns null when the element is
            // not there at all.
            item.Text = this.String(tag);

            // Without application state in the document, the selection flag is cleared even if the
            // item was saved as selected; the sheet items and overlay markers below apply the same
            // rule.
            if (_Serializer.IncludeAppState == false)
                item.IsSelected = false;
        }

        private void Autofluorescence(string tag, Autofluorescence item)
        {
            // The counter is captured by the lambda, so it survives across handler calls: three
            // Value elements write slots 0, 1 and 2. It starts at zero on every call, so each
            // Autofluorescence element fills from the first slot again.
            int index = 0;
            // Values fill the autofluorescence slots in file order, starting at index 0.
            this.Element(tag, Load195.TagHandler.Add("Value", a => item[index++] = this.Double(a)));
        }
        
        /// <summary>
        /// Maps the one-letter bin scale code used inside the "U" attribute strings of correlation,
        /// histogram, overlay and tree plot items.
        /// </summary>
        private static BinScale BinScaleEnum(char value)
        {
            switch (value)
            {
                case 'C':
                    {
                        return BinScale.Count;
                    }

                case 'P':
                    {
                        return BinScale.Percent;
                    }

                // A letter that is not recognised falls back to Count rather than failing.
                default:
                    {
                        return BinScale.Count;
                    }
            }
        }

        /// <summary>
        /// Reads a hexadecimal flag attribute, for example "1F" gives 31. A missing attribute stops
        /// the load with InvalidOperationException before any conversion is tried.
        /// </summary>
        private void BitField(string tag, BitField bits)
        {
            // A missing flag attribute is treated as a corrupt file.
            if (!_Serializer.HasAttribute(tag))
                throw new InvalidOperationException("unable to deserialize flags");

            bits.Value = Convert.ToInt32(_Serializer.GetAttribute(tag), 16);
        }

        /// <summary>
        /// bool.Parse accepts "True" or "False" in any letter case, with surrounding white space.
        /// Any other text throws FormatException, and a missing element, which String reports as
        /// null, throws ArgumentNullException.
        /// </summary>
        private bool Boolean(string tag)
        {
            return bool.Parse(this.String(tag));
        }

        /// <summary>
        /// Parses element text as an unsigned 8-bit value, so "255" is the largest accepted and
        /// "256" or "-1" throws OverflowException. The overlay alpha is read through it.
        /// </summary>
        private byte Byte(string tag)
        {
            return byte.Parse(this.String(tag), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A letter that is not recognised falls back to Line, the same result as 'L'.
        /// </summary>
        private static ChartType ChartTypeEnum(char value)
        {
            switch (value)
            {
                case 'B':
                    {
                        return ChartType.Bar;
                    }

                case 'L':
                    {
                        return ChartType.Line;
                    }

                default:
                    {
                        return ChartType.Line;
                    }
            }
        }

        /// <summary>
        /// Matches the whole attribute string case-sensitively: "Sub" and "S" are different codes,
        /// and "sub" or an empty string reaches the throw.
        /// </summary>
        private static ParticleSize ParticleSizeEnum(string value)
        {
            switch (value)
            {
                case "Sub": return ParticleSize.Submicron;
                case "S": return ParticleSize.Small;
                case "L": return ParticleSize.Large;
            }

            throw new NotSupportedException("unknown particle size");
        }

        /// <summary>
        /// Fills a color band list from a compact attribute on the plot's start tag. No child
        /// element is read, so the reader stays where it was.
        /// </summary>
        private void ColorBandList(string tag, ColorBandList value)
        {
            // Clearing first means a plot without the band attribute ends with no bands rather
            // than keeping bands already in the list.
            value.Clear();

            if (_Serializer.HasAttribute(tag))
            {
                var list = _Serializer.GetAttribute(tag);
                // Bands are separated by commas and kept in file order: "10:S00FF00,FF:SFF0000"
                // gives thresholds 16 and 255. An empty attribute splits into one empty part,
                // which fails the check below and throws.
                foreach (var item in list.Split(','))
                {
                    var split = item.Split(':');
                    // Each band is "threshold:color", with the threshold in hex, such as
                    // "FF:S00FF00". The color part needs at least a pattern letter plus one digit.
                    if (split.Length != 2 || split[1].Length < 2)
                        throw new NotSupportedException("bad color band");

                    // The color goes through ColorPattern, so an unknown pattern letter or non-hex
                    // digits in the color part also stop the load here.
                    value.Add(new ColorBand
                    {
                        Color = ColorPattern(split[1]),
                        Threshold = Convert.ToInt32(split[0], 16)
                    });
                }
            }
        }

        /// <summary>
        /// Used for histogram plots, where an unknown letter gives Solid. Scatter and radar plots
        /// decode the same letters in their own switches, where an unknown letter leaves the mode
        /// unchanged instead.
        /// </summary>
        private static ColorMode ColorModeEnum(char value)
        {
            switch (value)
            {
                case 'D':
                    {
                        return ColorMode.Density;
                    }

                case 'E':
                    {
                        return ColorMode.Event;
                    }

                case 'S':
                    {
                        return ColorMode.Solid;
                    }

                default:
                    {
                        return ColorMode.Solid;
                    }
            }
        }

        /// <summary>
        /// Non-nullable form of NullableColorPattern, for properties that always hold a color.
        /// </summary>
        private static ColorPattern ColorPattern(string value)
        {
            var pattern = Load195.NullableColorPattern(value);

            // An empty or null color gives a default ColorPattern. An unknown pattern letter still
            // throws.
            return pattern == null ? new ColorPattern() : pattern.GetValueOrDefault();
        }

        /// <summary>
        /// Item reader for classifier colors: each call consumes one element and appends one color,
        /// so the list order follows the file.
        /// </summary>
        private void ColorPattern(string tag, IList<ColorPattern> value)
        {
            value.Add(Load195.ColorPattern(this.String(tag)));
        }

        /// <summary>
        /// Reads the two children of a compensation element in a fixed order, autofluorescence
        /// values first and the spillover matrix second. DataSet uses it for both the converted
        /// compensation and the source compensation.
        /// </summary>
        private void Compensation(ListmodeCompensation value)
        {
            this.Autofluorescence("Autofluorescence", value.Autofluorescence);
            this.Spillover("Spillover", value.Spillover);
        }

        /// <summary>
        /// Reads one data set entry of a correlation item: the flag attribute comes from the start
        /// tag and the title from the one child element.
        /// </summary>
        private void CorrelationDataSet(string tag, CorrelationDataSetCollection value)
        {
            var item = value.Add();
            item.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            _Serializer.ReadStartElement(tag);
            item.Title = this.String("T");
            _Serializer.ReadEndElement();
        }

        /// <summary>
        /// Reads one correlation series. G is stored as a plain string and is not looked up as a
        /// gate here, and S must be one of the ScaleEnum codes or the load fails.
        /// </summary>
        private void CorrelationSeries(string tag, CorrelationSeriesCollection value)
        {
            var item = value.Add();
            item.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            item.InputGate = _Serializer.GetAttribute("G");
            // A missing "M" attribute leaves the series with no measurement.
            item.Measurement = (_Serializer.HasAttribute("M")) ? _Serializer.GetAttribute("M") : null;
            item.Scale = Load195.ScaleEnum(_Serializer.GetAttribute("S"));
            _Serializer.ReadStartElement(tag);
            item.Title = this.String("T");
            // An absent LineColor element gives a default ColorPattern rather than an error.
            item.LineColor = Load195.ColorPattern(this.String("LineColor"));
            _Serializer.ReadEndElement();
        }

        /// <summary>
        /// Reads geometry, flags and the "U" code string from attributes, then annotations,
        /// formats, title, data sets, series and axis values from child elements in this order.
        /// NormalizationReferenceIndex, YAxisMaximum and YAxisMinimum go through Int and Double, so
        /// each must be present.
        /// </summary>
        private void CorrelationSheetItem(string tag, CorrelationSheetItem value)
        {
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            this.CorrelationSheetItemEnum("U", value);
            _Serializer.ReadStartElement(tag);
            // The clear step runs before reading, so a self-closing A element leaves the item with
            // no annotations.
            this.Element("A", value.Annotations, "A", this.Annotation, a => { a.Clear(); });
            value.AxisFormat.Canonical = this.String("AM");
            value.Title = this.String("T");
            value.TitleFormat.Canonical = this.String("TM");
            value.TextFormat.Canonical = this.String("TextM");
            this.Element("CorrelationDataSets", value.CorrelationDataSets,
                "DataSet", this.CorrelationDataSet, a => a.Clear());
            this.Element("CorrelationSeries", value.CorrelationSeries,
                "Series", this.CorrelationSeries, a => a.Clear());
            value.NormalizationReferenceIndex = this.Int("NormalizationReferenceIndex");
            value.XAxisLabel = this.String("XAxisLabel");
            value.YAxisMaximum = this.Double("YAxisMaximum");
            value.YAxisMinimum = this.Double("YAxisMinimum");
            _Serializer.ReadEndElement();

            if (_Serializer.IncludeAppState == false)
                value.IsSelected = false;
        }

        /// <summary>
        /// For example "BVRP" gives Bar, CV, ReferenceDataSet and Percent, while "B" alone sets
        /// only the chart type.
        /// </summary>
        private void CorrelationSheetItemEnum(string tag, CorrelationSheetItem value)
        {
            var values = _Serializer.GetAttribute(tag);

            // Each character of "U" sets one property by position. A shorter string leaves the
            // trailing properties at their defaults.
            if (values.Length >= 1)
                value.ChartType = Load195.ChartTypeEnum(values[0]);

            if (values.Length >= 2)
                value.CorrelationStatistic = Load195.CorrelationStatisticEnum(values[1]);

            if (values.Length >= 3)
                value.NormalizationMethod = Load195.NormalizationMethodEnum(values[2]);

            if (values.Length >= 4)
                value.YAxisScale = BinScaleEnum(values[3]);
        }

        /// <summary>
        /// A letter that is not recognised falls back to ArithmeticMean, the same result as 'A'.
        /// </summary>
        private static CorrelationStatistic CorrelationStatisticEnum(char value)
        {
            switch (value)
            {
                case 'A':
                    {
                        return CorrelationStatistic.ArithmeticMean;
                    }

                case 'C':
                    {
                        return CorrelationStatistic.Count;
                    }

                case 'V':
                    {
                        return CorrelationStatistic.CV;
                    }

                case 'G':
                    {
                        return CorrelationStatistic.GeometricMean;
                    }

                case 'H':
                    {
                        return CorrelationStatistic.HPCV;
                    }

                case 'X':
                    {
                        return CorrelationStatistic.Maximum;
                    }

                case 'D':
                    {
                        return CorrelationStatistic.Median;
                    }

                case 'N':
                    {
                        return CorrelationStatistic.Minimum;
                    }

                case 'M':
                    {
                        return CorrelationStatistic.Mode;
                    }

                case 'E':
                    {
                        return CorrelationStatistic.PercentGated;
                    }

                case 'T':
                    {
                        return CorrelationStatistic.PercentTotal;
                    }

                case 'S':
                    {
                        return CorrelationStatistic.StdDev;
                    }

                default:
                    {
                        return CorrelationStatistic.ArithmeticMean;
                    }
            }
        }

        /// <summary>
        /// The name attribute N both creates the column and is the value it is added under. The "U"
        /// code string is read next, while the reader still sits on the column's start tag.
        /// </summary>
        private void DataColumn(string tag, DataColumnList value)
        {
            var item = value.Add(_Serializer.GetAttribute("N"));
            this.DataColumnEnum("U", item);
            _Serializer.ReadStartElement(tag);
            item.Description = this.String("Description");
            item.Detector = this.String("Detector");
            // Gain through Voltage are child elements read in file order; the numeric ones pass
            // through Double or Int, so each must be present and written in invariant format.
            item.SetGain(this.Double("Gain"));                        // set
            item.HighBits = this.Int("HighBits");
            item.SetLogBase(this.Double("LogBase"));                    // set
            item.SetLogDecades(this.Double("LogDecades"));               // set
            item.SetMaximumValue(this.Double("MaximumValue"));              // set
            item.SetOriginalName(this.String("OriginalName"));             // set
            item.SetRange(this.Double("Range"));                     // set
            // The source column index and data set index are read separately, then applied
            // together through SetSourceIndexes.
            var sourceIndex = this.Int("SourceColumnIndex");           // used with sourceDataSetIndex
            var sourceDataSetIndex = this.Int("SourceDataSetIndex");       // used with sourceIndex
            // The data set index goes first and the column index second, the reverse of the order
            // in which they are read.
            item.SetSourceIndexes(sourceDataSetIndex, sourceIndex);   // combined get indexes
            item.SetVoltage(this.Double("Voltage"));                   // set
            _Serializer.ReadEndElement();
        }

        /// <summary>
        /// Decodes up to four letters: scale, signal measurement, source type and state. For
        /// example "OAFV" gives Logarithmic, Area, Fluorescence and Visible, while "O" alone sets
        /// only the scale.
        /// </summary>
        private void DataColumnEnum(string tag, DataColumn value)
        {
            var values = _Serializer.GetAttribute(tag);

            // Each position of "U" is optional. An unknown letter leaves that property as it was.
            if (values.Length >= 1)
                switch (values[0])
                {
                    case 'I':
                        {
                            value.SetScale(Scale.Linear);
                            break;
                        }

                    case 'O':
                        {
                            value.SetScale(Scale.Logarithmic);
                            break;
                        }

                    case 'U':
                        {
                            value.SetScale(Scale.Unknown);
                            break;
                        }
                }

            if (values.Length >= 2)
                switch (values[1])
                {
                    case 'A':
                        {
                            value.SignalMeasurement = SignalMeasurement.Area;
                            break;
                        }

                    case 'H':
                        {
                            value.SignalMeasurement = SignalMeasurement.Height;
                            break;
                        }

                    case 'T':
                        {
                            value.SignalMeasurement = SignalMeasurement.Time;
                            break;
                        }

                    case 'U':
                        {
                            value.SignalMeasurement = SignalMeasurement.Unknown;
                            break;
                        }

                    case 'W':
                        {
                            value.SignalMeasurement = SignalMeasurement.Width;
                            break;
                        }
                }

            if (values.Length >= 3)
                switch (values[2])
                {
                    case 'F':
                        {
                            value.SourceType = SourceType.Fluorescence;
                            break;
                        }

                    case 'R':
                        {
                            value.SourceType = SourceType.Ratio;
                            break;
                        }

                    case 'S':
                        {
                            value.SourceType = SourceType.Scatter;
                            break;
                        }

                    case 'T':
                        {
                            value.SourceType = SourceType.Time;
                            break;
                        }

                    case 'U':
                        {
                            value.SourceType = SourceType.Unknown;
                            break;
                        }
                }

            if (values.Length >= 4)
                switch (values[3])
                {
                    case 'C':
                        {
                            value.State = DataColumnState.Compensation;
                            break;
                        }

                    // Disabled goes through SetDisabled rather than setting State directly.
                    case 'D':
                        {
                            value.SetDisabled();
                            break;
                        }

                    case 'H':
                        {
                            value.State = DataColumnState.Hidden;
                            break;
                        }

                    case 'V':
                        {
                            value.State = DataColumnState.Visible;
                            break;
                        }
                }
        }

        private void DataSegmentListItem(string tag, DataSegmentList value)
        {
            var startIndex = int.Parse(_Serializer.GetAttribute("I"), CultureInfo.InvariantCulture);
            var typeString = _Serializer.HasAttribute("T") ? _Serializer.GetAttribute("T") : null;
            // An empty Guid means the data comes from the file being loaded. A session Guid points
            // instead at an open cache from another session.
            var sessionGuid = System.Guid.Empty;

            if (_Serializer.HasAttribute("Session"))
                sessionGuid = new Guid(_Serializer.GetAttribute("Session"));

            // serializer cache represents original file
            var source = _Serializer.Cache;

            // find active original file cache for all other load scenarios
            if (sessionGuid != System.Guid.Empty)
            {
                source = FileCache.FindCache(sessionGuid);
                if (source == null)
                    throw new KaluzaException(ModelMessages.OriginalDataSetNotAvailable());
            }

            // acquire a copy of the original file cached item for new data model
            var fileCacheItem = _Serializer.Cache.AcquireCopy(source.Find(_Serializer.GetAttribute("N")));
            // Fails when the named data set is missing from the chosen cache.
            if (fileCacheItem == null)
                throw new KaluzaException(ModelMessages.OriginalDataSetNotAvailable());

            // save early as to not lose the original file when errors occur
            _Serializer.AddCacheItem(fileCacheItem);

            // create data segment with either file cache or active original file cache
            var segment = value.Add(typeString, fileCacheItem, startIndex);
            // Bounds from the cached item are cleared so that only the bounds in the file apply.
            segment.ClearLowerBounds();     // clear existing data
            segment.ClearUpperBounds();     // clear existing data

            // Read before ReadStartElement because the reader moves on; a self-closing segment has
            // no bounds and no end tag to consume.
            var element = _Serializer.IsEmptyElement;
            _Serializer.ReadStartElement(tag);
            if (!element)
            {
                // Lower bounds are read before upper bounds, and either list may be absent, since
                // IntDoublePairs does nothing when its element is missing.
                this.IntDoublePairs("Lower", segment.SetLowerBound);
                this.IntDoublePairs("Upper", segment.SetUpperBound);
                _Serializer.ReadEndElement();
            }
        }

        /// <summary>
        /// Reads a data set: K and N attributes, then columns, compensation, the optional engine
        /// id, metadata, pad, segments, the signal priority list and the source compensation, in
        /// this order.
        /// </summary>
        private void DataSet(string tag, DataSet value)
        {
            value.DisplayFormula = _Serializer.GetAttribute("K");
            value.Name = _Serializer.GetAttribute("N");

            _Serializer.ReadStartElement(tag);

            // Columns are cleared before reading, so columns already in the data set do not
            // survive the load.
            this.Element("Columns", value.Columns, "Column", this.DataColumn, a => { a.Clear(); });

            // this is a good time to convert any old compensations to detector based

            var compensation = new ListmodeCompensation(value);
            // The compensation matrix is sized to the columns just read, so Columns must load
            // first.
            compensation.Size = value.Columns.Count;

            // The compensation is filled in place by Compensation; with a self-closing
            // Compensation element nothing is read into it and it keeps the size set above.
            this.Element("Compensation", compensation, Compensation);

            // Compensation from older file versions is converted to detector-based form, keyed on
            // the serializer version.
            CompensationProcessor.ConvertToDetectorComp(_Serializer.Version, compensation);

            if (_Serializer.IncludeAppState)
                value.EngineID = NullableInt("EngineID");

            // Metadata is cleared first; each Entry element holds one key and value pair.
            this.Element("Metadata", value.Metadata, "Entry", this.MetadataCollectionItem, a => a.Clear());
            // A missing or empty Pad element leaves Pad null.
            value.Pad = NullableDouble("Pad");
            // Segments are cleared, then each Segment element is read by DataSegmentListItem,
            // which ends the load when its cached data cannot be found.
            this.Element("Segments", value.Segments, "Segment", this.DataSegmentListItem, a => a.Clear());

            //<Signal>W</Signal>
            //<Signal>H</Signal>
            //<Signal>A</Signal>
            List<SignalMeasurement> signalPriority = new List<SignalMeasurement>();

            // SignalPriority is required. Each Signal is one letter and keeps its order of
            // precedence.
            _Serializer.ReadStartElement("SignalPriority");
            // Each Signal element's text is one signal code; the loop stops at the first element
            // that is not a Signal, which must be the end of SignalPriority.
            while (_Serializer.IsStartElement("Signal"))
            {
                _Serializer.ReadStartElement("Signal");
                signalPriority.Add(Load195.SignalMeasurementEnum(_Serializer.ReadString()));
                _Serializer.ReadEndElement();
            }
            _Serializer.ReadEndElement();
            // For the letters shown above the array is Width, Height, Area. An empty
            // SignalPriority gives an empty array, and a code other than A, H, T, U or W throws.
            value.SetSignalPriority(signalPriority.ToArray());

            // SourceCompensation is filled in place through the same Compensation reader used
            // above, but it is not passed through the detector conversion.
            this.Element("SourceCompensation", value.SourceCompensation, Compensation);
            _Serializer.ReadEndElement();
        }

        /// <summary>
        /// Parses the index attribute named by tag; a missing or non-integer attribute throws from
        /// int.Parse before the lookup.
        /// </summary>
        private DataSetRef DataSetRef(string tag, Protocol protocol)
        {
            var index = int.Parse(_Serializer.GetAttribute(tag), CultureInfo.InvariantCulture);
            // The "D" attribute is an index into the protocol's data set refs. The result may be
            // null if the index is not found.
            return protocol.DataSetRefs.Find(index);
        }

        /// <summary>
        /// Parses element text in invariant format, independent of the machine's culture; a missing
        /// element throws ArgumentNullException and unparsable text throws FormatException.
        /// </summary>
        private DateTime DateTime(string tag)
        {
            return System.DateTime.Parse(this.String(tag), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// TextFormat is taken first from the M attribute and then set again from the TextM
        /// element, so the element is the value kept. When TextM is absent, String gives null and
        /// null is assigned.
        /// </summary>
        private void DateTimeSheetItem(string tag, DateTimeSheetItem value)
        {
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            value.TextFormat.Canonical = _Serializer.GetAttribute("M");
            this.DateTimeSheetItemEnum("U", value);
            _Serializer.ReadStartElement(tag);
            value.AxisFormat.Canonical = this.String("AM");
            value.Title = this.String("T");
            value.TitleFormat.Canonical = this.String("TM");
            value.TextFormat.Canonical = this.String("TextM");
            // LastUpdate goes through DateTime, so this element must be present.
            value.LastUpdate = this.DateTime("LastUpdate");
            _Serializer.ReadEndElement();

            if (_Serializer.IncludeAppState == false)
                value.IsSelected = false;
        }

        /// <summary>
        /// One letter picks the date and time format; any other letter, or an empty string, leaves
        /// the format as it was.
        /// </summary>
        private void DateTimeSheetItemEnum(string tag, DateTimeSheetItem value)
        {
            var values = _Serializer.GetAttribute(tag);

            if (values.Length >= 1)
                switch (values[0])
                {
                    case 'K':
                        {
                            value.DateTimeFormat = DateTimeFormat.LongDate;
                            break;
                        }

                    case 'L':
                        {
                            value.DateTimeFormat = DateTimeFormat.LongDateTime;
                            break;
                        }

                    case 'R':
                        {
                            value.DateTimeFormat = DateTimeFormat.ShortDate;
                            break;
                        }

                    case 'S':
                        {
                            value.DateTimeFormat = DateTimeFormat.ShortDateTime;
                            break;
                        }

                    case 'T':
                        {
                            value.DateTimeFormat = DateTimeFormat.Time;
                            break;
                        }
                }
        }

        /// <summary>
        /// Detector gain is read through this, so the text keeps decimal precision rather than
        /// passing through double.
        /// </summary>
        private decimal Decimal(string tag)
        {
            return System.Decimal.Parse(this.String(tag), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads one detector. N names it and ST gives its source type, which must be one of the
        /// SourceTypeEnum codes.
        /// </summary>
        private void Detector(string tag, Protocol value)
        {
            var name = _Serializer.GetAttribute("N");
            var type = Load195.SourceTypeEnum(_Serializer.GetAttribute("ST"));
            // A detector that already exists keeps its identity and only its source type is
            // updated. Otherwise a new one is added.
            var current = value.Detectors[name];
            if (current == null)
                current = value.AddDetector(name, type);
            else
                current.SourceType = type;

            _Serializer.ReadStartElement(tag);
            // Description, Gain and Voltage are read in this order; Gain and Voltage must be
            // present, and Voltage must be an integer.
            current.SetDescriptionCore(this.String("Description"));
            current.Gain = this.Decimal("Gain");
            current.Voltage = this.Int("Voltage");
            _Serializer.ReadEndElement();
        }

        /// <summary>
        /// Reads a floating-point element in invariant format: "1.5" gives 1.5, "1,5" throws
        /// FormatException, and a missing element throws ArgumentNullException.
        /// </summary>
        private double Double(string tag)
        {
            return double.Parse(this.String(tag), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Same parse, taken from an attribute on the current start tag instead of from child text.
        /// </summary>
        private double DoubleAttribute(string attributeName)
        {
            return double.Parse(_Serializer.GetAttribute(attributeName), CultureInfo.InvariantCulture);
        }


        /// <summary>
        /// Whole-string, case-sensitive match of the FR attribute; anything other than L, M or H
        /// reaches the throw.
        /// </summary>
        private static FlowRate FlowRateEnum(string value)
        {
            switch (value)
            {
                case "L": return FlowRate.Low;
                case "M": return FlowRate.Medium;
                case "H": return FlowRate.High;
            }

            throw new NotSupportedException("unknown flow rate");
        }

        /// <summary>
        /// Each corner is found from an index attribute and a name attribute, for example LLJ and
        /// LLG for the lower left gate. The "as T" cast turns a gate of the wrong kind into null,
        /// so it is reported the same way as a missing one.
        /// </summary>
        private void FourPartConstraint<T>(string tag, GateConstraintCollection value, Action<T, T, T, T> action)
            where T : Gate
        {
            // All four corner gates must resolve and be of type T, or the constraint fails. This
            // happens before the element is consumed.
            var gates = value.Owner.Gates;
            var refs = gates.Owner.DataSetRefs;

            var ll = this.FourPartMember("LLJ", "LLG", gates, refs) as T;
            var lr = this.FourPartMember("LRJ", "LRG", gates, refs) as T;
            var ul = this.FourPartMember("ULJ", "ULG", gates, refs) as T;
            var ur = this.FourPartMember("URJ", "URG", gates, refs) as T;

            if (ll == null)
                throw new NotSupportedException("cannot find a valid lower left gate");

            if (lr == null)
                throw new NotSupportedException("cannot find a valid lower right gate");

            if (ul == null)
                throw new NotSupportedException("cannot find a valid upper left gate");

            if (ur == null)
                throw new NotSupportedException("cannot find a valid upper right gate");

            // The action builds the constraint in the collection. If it throws, the reader is
            // still on the constraint's start tag.
            action.Invoke(ll, lr, ul, ur);
            // The constraint element is consumed only after the action has succeeded.
            _Serializer.ReadStartElement(tag);
        }

        /// <summary>
        /// ds names the data set index attribute and name the gate name attribute. A missing
        /// attribute, a non-integer index or an unknown data set gives null, and so may the final
        /// gate lookup.
        /// </summary>
        private Gate FourPartMember(string ds, string name, GateList gates, DataSetRefCollection refs)
        {
            // Returns null instead of throwing, so the caller can report which corner is missing.
            if (_Serializer.HasAttribute(ds) == false)
                return null;

            if (_Serializer.HasAttribute(name) == false)
                return null;

            var indexString = _Serializer.GetAttribute(ds);
            var nameString = _Serializer.GetAttribute(name);
            var indexValue = 0;

            if (Invariant.TryParse(indexString, out indexValue) == false)
                return null;

            var dataset = refs.Find(indexValue);
            if (dataset == null)
                return null;

            return gates.Find(dataset, nameString);
        }

        /// <summary>
        /// Reads acquisition settings into the protocol: PS, F and FR are attributes on the start
        /// tag, and DD, DV, EM, SC, SG and ST are child elements read in that order.
        /// </summary>
        private void GalliosAcquisitionSettings(string tag, Protocol protocol)
        {
            // If settings already exist they are reset, so no earlier values survive the load.
            if (protocol.CreateAcquisitionSettings() == false)
                protocol.AcquisitionSettings.Reset();

            var setting = protocol.AcquisitionSettings;

            // PS and FR must each match one of their codes exactly, or the load fails with
            // NotSupportedException.
            setting.ParticleSize = Load195.ParticleSizeEnum(_Serializer.GetAttribute("PS"));

            this.BitField("F", setting.BitField);
            setting.FlowRate = Load195.FlowRateEnum(_Serializer.GetAttribute("FR"));

            _Serializer.ReadStartElement(tag);
            setting.DiscriminatorDetectorName = this.String("DD");
            setting.DiscriminatorValue = this.Int("DV");

            // No clear step is passed, so enabled measurements are added to whatever the settings
            // hold after CreateAcquisitionSettings or Reset.
            this.Element("EM", setting, "M", MeasurementRef);
            setting.StopCount = this.Int("SC");
            // The stop gate is optional: without an SG element it is set to null.
            setting.StopGate = this.GateRef("SG", setting.Protocol);
            // StopTime uses the invariant TimeSpan format, such as "00:05:00".
            setting.StopTime = TimeSpan.Parse(this.String("ST"), CultureInfo.InvariantCulture);
            _Serializer.ReadEndElement();
        }

        /// <summary>
        /// Reads one gate axis from attributes: H is its length, L its angle, M a measurement name
        /// and S the scale. An absent S keeps the axis's existing scale.
        /// </summary>
        private void GateAxis(string tag, GateAxisList value)
        {
            var item = value.Add();
            // Length defaults to 1 and Angle to 0 when the attribute is absent.
            item.Length = 1.0;
            if (_Serializer.HasAttribute("H"))
                item.Length = double.Parse(_Serializer.GetAttribute("H"), CultureInfo.InvariantCulture);

            item.Angle = 0.0;
            if (_Serializer.HasAttribute("L"))
                item.Angle = double.Parse(_Serializer.GetAttribute("L"), CultureInfo.InvariantCulture);

            if (_Serializer.HasAttribute("M"))
            {
                var name = _Serializer.GetAttribute("M");
                // The measurement must already exist in the owning protocol, so measurements load
                // before gates.
                var measurement = value.Owner.DataSetRef.Protocol.Measurements[name];
                if (measurement == null)
                    throw new NotSupportedException("cannot find measurement");

                item.Measurement = measurement;
            }

            if (_Serializer.HasAttribute("S"))
                item.Scale = Load195.ScaleEnum(_Serializer.GetAttribute("S"));

            // The whole axis is held in attributes, so only ReadStartElement is called and no end
            // tag is read here.
            _Serializer.ReadStartElement(tag);
        }

        /// <summary>
        /// Reads one coefficient from the current element's text. The caller has already consumed
        /// the start tag and consumes the end tag after this returns.
        /// </summary>
        private void GateCoefficient(GateCoefficientList value)
        {
            value.Add(double.Parse(_Serializer.ReadString(), CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Each Coefficient element holds one number; a self-closing Coefficient is consumed and
        /// adds nothing.
        /// </summary>
        private void GateCoefficientListItem(string tag, GateCoefficientList value)
        {
            this.Element(tag, value, GateCoefficient);
        }

        /// <summary>
        /// Clears the collection and then reads constraints in file order, so Hinged, Linked and
        /// Quadrant elements may be mixed. Gates must already be loaded, since each kind looks its
        /// gates up by name and data set.
        /// </summary>
        private void GateConstraints(string tag, GateConstraintCollection value)
        {
            value.Clear();

            this.Element(tag,
                Load195.TagHandler.Add("Hinged", this.HingedGateConstraint, value),
                Load195.TagHandler.Add("Linked", this.LinkedGateConstraint, value),
                Load195.TagHandler.Add("Quadrant", this.QuadrantGateConstraint, value));
        }

        /// <summary>
        /// add creates the gate of the right kind in the list; input and order are the caller's
        /// pending-parent map and load-order list. The data set is the protocol's default data set
        /// ref unless D is given.
        /// </summary>
        private void Gate(string tag, GateList value, Func<DataSetRef, string, Gate> add,
            Dictionary<Gate, object[]> input, List<Gate> order)
        {
            var dataset = value.Owner.DataSetRefs.Default;
            if (_Serializer.HasAttribute("D"))
                dataset = this.DataSetRef("D", value.Owner);

            var name = _Serializer.GetAttribute("N");
            var item = add(dataset, name);

            var color_string = (string)null;

            if (_Serializer.HasAttribute("C"))
                color_string = _Serializer.GetAttribute("C");

            // A missing or empty "C" attribute marks the gate as using the default color rather
            // than setting one.
            var color = NullableColorPattern(color_string);
            if (color != null)
                item.Color = color.Value;
            else
                item.IsDefaultColor = true;

            item.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            // G and J name the parent gate and its data set index. They are only kept here and
            // resolved by Gates after every gate exists.
            var parentName = _Serializer.HasAttribute("G") ? _Serializer.GetAttribute("G") : null;
            var parentDataSetIndex = _Serializer.HasAttribute("J") ? _Serializer.GetAttribute("J") : null;

            // Angle and Zoom are reset to zero before their optional attributes are read, so
            // values from an earlier state of the gate do not carry over.
            item.Angle = 0.0;
            if (_Serializer.HasAttribute("L"))
                item.Angle = double.Parse(_Serializer.GetAttribute("L"), CultureInfo.InvariantCulture);

            this.GateEnum("U", item);

            item.Zoom = 0.0;
            if (_Serializer.HasAttribute("Z"))
                item.Zoom = double.Parse(_Serializer.GetAttribute("Z"), CultureInfo.InvariantCulture);

            _Serializer.ReadStartElement(tag);
            // Axes are cleared before reading, and so are points below, so a gate with
            // self-closing A or P elements ends with none.
            this.Element("A", item.Axes, "A", this.GateAxis, a => { a.Clear(); });
            item.Coefficients.Clear();
            // null check required for previous version Kaluza 2.0 Platinum support
            if (_Serializer.IsStartElement("Coefficients"))
            {
                this.Element("Coefficients", item.Coefficients, "Coefficient", GateCoefficientListItem);
            }

            if (_Serializer.IncludeAppState)
                item.EngineID = this.NullableInt("EngineID");
            // A missing expression is stored as an empty string rather than null.
            item.ExpressionText = this.String("ExpressionText") ?? string.Empty;
            // A missing LabelOffset or Offset element gives PointM.Default through GateOffset.
            item.LabelOffset = this.GateOffset("LabelOffset");
            item.Offset = this.GateOffset("Offset");

            item.Points.Clear();
            // The P container holds one P element per point, each read by GatePointList.
            this.Element("P", item.Points, this.GatePointList);

            // parent assignments are deferred

            if (parentName != null && parentDataSetIndex != null)
            {
                // A J value that is not an integer gives the gate no entry, so it ends without a
                // parent rather than failing the load.
                var index = 0;

                // The pair is stored as { name, index }. That is the order Gates casts them back
                // in.
                if (Invariant.TryParse(parentDataSetIndex, out index))
                    input[item] = new object[] { parentName, index };
            }

            // Every gate read is recorded here, with or without a parent, so Gates can reorder all
            // of them afterwards.
            order.Add(item);

            _Serializer.ReadEndElement();

            if (_Serializer.IncludeAppState == false)
                item.IsSelected = false;
        }

        /// <summary>
        /// One letter picks which statistic the gate shows; unknown letters or an empty string
        /// leave it unchanged.
        /// </summary>
        private void GateEnum(string tag, Gate value)
        {
            var values = _Serializer.GetAttribute(tag);

            if (values.Length >= 1)
                switch (values[0])
                {
                    case 'C':
                        {
                            value.GateStatistics = GateStatistics.Count;
                            break;
                        }

                    case 'N':
                        {
                            value.GateStatistics = GateStatistics.None;
                            break;
                        }

                    case 'G':
                        {
                            value.GateStatistics = GateStatistics.PercentGated;
                            break;
                        }

                    case 'T':
                        {
                            value.GateStatistics = GateStatistics.PercentTotal;
                            break;
                        }
                }
        }

        /// <summary>
        /// Reads one gate history entry from G, the gate name, and J, its data set index. AddAtEnd
        /// keeps the history in file order.
        /// </summary>
        private void GateHistoryListItem(string tag, GateHistoryList value)
        {
            Gate gate = null;

            if (_Serializer.HasAttribute("G") && _Serializer.HasAttribute("J"))
            {
                var name = _Serializer.GetAttribute("G");
                var index = _Serializer.GetAttribute("J");
                var dataSetIndex = 0;

                // The lookup and the read happen only when "J" parses and the data set exists. In
                // every other case the method throws without consuming the element.
                if (Invariant.TryParse(index, out dataSetIndex))
                {
                    var dataset = value.Owner.DataSetRefs.Find(dataSetIndex);
                    if (dataset != null)
                    {
                        gate = value.Owner.Gates.Find(dataset, name);
                        _Serializer.ReadStartElement(tag);
                    }
                }
            }

            if (gate == null)
                throw new NotSupportedException("cannot find a valid linked gate");

            value.AddAtEnd(gate);
        }

        /// <summary>
        /// Shares PointM's rule, so a present but malformed offset such as "1" also gives
        /// PointM.Default rather than failing.
        /// </summary>
        private PointM GateOffset(string tag)
        {
            var value = this.String(tag);

            // A missing offset gives PointM.Default.
            return value == null ? SELRODEX.Kaluza.Model.PointM.Default : Load195.PointM(value);
        }

        /// <summary>
        /// Reads each P element's O attribute as "x,y": "2.5,4" gives (2.5, 4). Points are added in
        /// file order, and each P is consumed with ReadStartElement alone.
        /// </summary>
        private void GatePointList(GatePointList value)
        {
            // empty string is valid
            while (_Serializer.IsStartElement("P"))
            {
                var label = _Serializer.GetAttribute("O");
                value.Add(Load195.PointM(label));
                _Serializer.ReadStartElement("P");
            }
        }

        /// <summary>
        /// Reads an optional gate reference element whose J and G attributes give the data set
        /// index and gate name. Both are read before ReadStartElement, while they are still on the
        /// current element.
        /// </summary>
        private Gate GateRef(string tag, Protocol protocol)
        {
            Gate value = null;
            if (_Serializer.IsStartElement(tag))
            {
                var indexString = _Serializer.GetAttribute("J");
                var nameString = _Serializer.GetAttribute("G");

                _Serializer.ReadStartElement(tag);

                var indexValue = 0;

                // A "J" value that is not an integer leaves the result null instead of failing. An
                // index that parses but points to no gate throws.
                if (Invariant.TryParse(indexString, out indexValue))
                {
                    // The data set ref lookup result is passed on as is; whatever Gates.Find does
                    // with it, a null gate throws here.
                    value = protocol.Gates.Find(protocol.DataSetRefs.Find(indexValue), nameString);
                    if (value == null)
                        throw new NotSupportedException("gate not found");
                }
            }

            return value;
        }

        /// <summary>
        /// remove parentIndex and parentName from the evaluation before adding,
        /// after all gates are loaded add the parents.
        /// </summary>
        private void Gates(string tag, GateList value)
        {
            // Maps a gate to its pending parent as { parent name, data set index }. Only gates
            // with both "G" and "J" attributes and an integer "J" get an entry.
            var gateInput = new Dictionary<Gate, object[]>();
            var gateOrder = new List<Gate>();
            // Clearing first means the parent lookups below only see gates added from this file.
            value.Clear();

            // Each child tag selects the kind of gate: B, E, L, P, F, Q, S and R call the matching
            // Add method, and all kinds share the Gate reader and the same pending-parent map.
            this.Element(tag,
                Load195.TagHandler.Add("B", a => this.Gate(a, value, (d, n) => value.AddBooleanGate(d, n), gateInput, gateOrder)),
                Load195.TagHandler.Add("E", a => this.Gate(a, value, (d, n) => value.AddEllipticalGate(d, n), gateInput, gateOrder)),
                Load195.TagHandler.Add("L", a => this.Gate(a, value, (d, n) => value.AddLinearGate(d, n), gateInput, gateOrder)),
                Load195.TagHandler.Add("P", a => this.Gate(a, value, (d, n) => value.AddPolygonalGate(d, n), gateInput, gateOrder)),
                Load195.TagHandler.Add("F", a => this.Gate(a, value, (d, n) => value.AddRadarEllipticalGate(d, n), gateInput, gateOrder)),
                Load195.TagHandler.Add("Q", a => this.Gate(a, value, (d, n) => value.AddRadarPolygonalGate(d, n), gateInput, gateOrder)),
                Load195.TagHandler.Add("S", a => this.Gate(a, value, (d, n) => value.AddRadarRectangularGate(d, n), gateInput, gateOrder)),
                Load195.TagHandler.Add("R", a => this.Gate(a, value, (d, n) => value.AddRectangularGate(d, n), gateInput, gateOrder)));

            foreach (var item in gateInput)
            {
                // For example, gate A with G="B" and J="0" is read before gate B; the first pass
                // stores { "B", 0 } for A, and this pass finds B once both exist.
                var gate = item.Key;
                var valueInput = item.Value;

                if (valueInput != null)
                {
                    var parentName = (string)valueInput[0];
                    var parentIndex = (int)valueInput[1];

                    // Parents resolve only after every gate in the list is loaded, so a gate may
                    // name a parent that appears later in the file. A parent that still cannot be
                    // found ends the load.
                    gate.InputGate = gate.Owner.Find(gate.Protocol.DataSetRefs.Find(parentIndex), parentName);
                    if (gate.InputGate == null)
                        throw new NotSupportedException("input gate not found in collection");
                }
            }

            // move to end workaround to support repeated legacy sorting
            foreach (var item in gateOrder)
                value.MoveToEnd(item.DataSetRef, value.IndexOf(item));
        }

        /// <summary>
        /// Parses a Guid element; the Guid constructor accepts the common hyphenated and braced
        /// forms and throws FormatException otherwise.
        /// </summary>
        private Guid Guid(string tag)
        {
            return new Guid(this.String(tag));
        }

        /// <summary>
        /// Hinged constraints take four polygonal gates; a gate of any other kind is rejected by
        /// the cast in FourPartConstraint.
        /// </summary>
        private void HingedGateConstraint(string tag, GateConstraintCollection value)
        {
            this.FourPartConstraint<PolygonalGate>(tag, value,
                (ll, lr, ul, ur) => value.AddHinged(ll, lr, ul, ur));
        }

        /// <summary>
        /// D must hold an integer data set index; J and G give an optional input gate; P holds the
        /// statistics flags in hex.
        /// </summary>
        private void HistogramPlotSheetItem(string tag, HistogramPlotSheetItem value)
        {
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            value.DataSetRef = this.DataSetRef("D", value.Protocol);
            value.InputGate = this.InputGate("J", "G", value.Protocol);
            value.Statistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("P"), 16);
            this.HistogramPlotSheetItemEnum("U", value);
            _Serializer.ReadStartElement(tag);
            this.Element("A", value.Annotations, "A", this.Annotation, a => { a.Clear(); });
            value.AxisFormat.Canonical = this.String("AM");
            // Visible gates are cleared and refilled; gates that cannot be found are skipped by
            // PlotGateListItem.
            this.Element("G", value.VisibleGates, "Gate", this.PlotGateListItem, a => { a.Clear(); });
            value.Title = this.String("T");
            value.TitleFormat.Canonical = this.String("TM");
            value.TextFormat.Canonical = this.String("TextM");
            // DataSetRef is set earlier so the X axis can look its measurement up in that data
            // set's protocol. When the index finds no data set ref, PlotAxis uses the owner's
            // protocol instead.
            this.PlotAxis("X", value.Axis, value.DataSetRef);
            value.YAxisMaximum = this.Double("YAxisMaximum");
            value.YAxisMinimum = this.Double("YAxisMinimum");
            _Serializer.ReadEndElement();

            if (_Serializer.IncludeAppState == false)
                value.IsSelected = false;
        }

        /// <summary>
        /// The first letter is the color mode and the second the Y axis bin scale: "DP" gives
        /// Density and Percent.
        /// </summary>
        private void HistogramPlotSheetItemEnum(string tag, HistogramPlotSheetItem value)
        {
            var values = _Serializer.GetAttribute(tag);

            if (values.Length >= 1)
                value.ColorMode = Load195.ColorModeEnum(values[0]);

            if (values.Length >= 2)
                value.YAxisScale = BinScaleEnum(values[1]);
        }

        /// <summary>
        /// Reads geometry, flags and fit style from attributes, then formats, title, the last
        /// import path and an optional Data element.
        /// </summary>
        private void ImageSheetItem(string tag, ImageSheetItem value)
        {
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            this.ImageSheetItemEnum("U", value);
            _Serializer.ReadStartElement(tag);
            value.AxisFormat.Canonical = this.String("AM");
            value.Title = this.String("T");
            value.TitleFormat.Canonical = this.String("TM");
            value.TextFormat.Canonical = this.String("TextM");

            value.LastImportPath = this.String("LastImportPath");
            // Data is optional; without it the image keeps whatever cache item it already had.
            if (_Serializer.IsStartElement("Data"))
                this.Element("Data", value, ImageSheetItemData);

            _Serializer.ReadEndElement();

            if (_Serializer.IncludeAppState == false)
                value.IsSelected = false;
        }

        /// <summary>
        /// The cache is chosen as for data segments: the serializer's own cache unless a Session
        /// Guid names another one.
        /// </summary>
        private void ImageSheetItemData(ImageSheetItem value)
        {
            var sessionGuid = System.Guid.Empty;

            // The session Guid is read as a child element here, unlike data segments, which take
            // it as an attribute.
            if (_Serializer.IsStartElement("Session"))
                sessionGuid = new Guid(this.String("Session"));

            // serializer cache represents original file
            var source = _Serializer.Cache;

            // find active original file cache for all other load scenarios
            if (sessionGuid != System.Guid.Empty)
            {
                source = FileCache.FindCache(sessionGuid);
                if (source == null)
                    throw new KaluzaException(ModelMessages.OriginalImageNotAvailable());
            }

            // With no Name element, the image keeps no cache item.
            if (_Serializer.IsStartElement("Name"))
            {
                // The copy is registered with the serializer as soon as it is acquired.
                value.CacheItem = _Serializer.Cache.AcquireCopy(source.Find(this.String("Name")));
                _Serializer.AddCacheItem(value.CacheItem);
            }
        }

        /// <summary>
        /// F and M pick the fit style; any other letter leaves it unchanged.
        /// </summary>
        private void ImageSheetItemEnum(string tag, ImageSheetItem value)
        {
            var values = _Serializer.GetAttribute(tag);

            if (values.Length >= 1)
                switch (values[0])
                {
                    case 'F':
                        {
                            value.FitStyle = FitStyle.Fit;
                            break;
                        }

                    case 'M':
                        {
                            value.FitStyle = FitStyle.MaintainAspectRatio;
                            break;
                        }
                }
        }

        /// <summary>
        /// EvenColor and OddColor fall back to a default ColorPattern when absent, and rows are
        /// cleared before the Rows element is read.
        /// </summary>
        private void InformationSheetItem(string tag, InformationSheetItem value)
        {
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            _Serializer.ReadStartElement(tag);
            value.AxisFormat.Canonical = this.String("AM");
            value.Title = this.String("T");
            value.TitleFormat.Canonical = this.String("TM");
            value.TextFormat.Canonical = this.String("TextM");

            value.EvenColor = Load195.ColorPattern(this.String("EvenColor"));
            value.OddColor = Load195.ColorPattern(this.String("OddColor"));

            this.Element("Rows", value, "Row", this.InformationSheetItemRow, a => { a.Clear(); });
            _Serializer.ReadEndElement();

            if (_Serializer.IncludeAppState == false)
                value.IsSelected = false;
        }

        /// <summary>
        /// Each row element holds a Label and a Value child, in that order. Either may be absent
        /// and is then passed to AddRow as null.
        /// </summary>
        private void InformationSheetItemRow(string tag, InformationSheetItem item)
        {
            _Serializer.ReadStartElement(tag);

            var label = this.String("Label");
            var cell = this.String("Value");

            _Serializer.ReadEndElement();

            item.AddRow(label, cell);
        }

        /// <summary>
        /// ds and name are attribute names, such as J and G. An integer index whose gate cannot be
        /// found throws, while a non-integer index gives no input gate.
        /// </summary>
        private Gate InputGate(string ds, string name, Protocol protocol)
        {
            Gate value = null;

            // Both attributes are needed. When either one is missing, or the index is not an
            // integer, no input gate is set.
            if (_Serializer.HasAttribute(ds) && _Serializer.HasAttribute(name))
            {
                var indexString = _Serializer.GetAttribute(ds);
                var nameString = _Serializer.GetAttribute(name);
                var indexValue = 0;

                if (Invariant.TryParse(indexString, out indexValue))
                {
                    value = protocol.Gates.Find(protocol.DataSetRefs.Find(indexValue), nameString);
                    if (value == null)
                        throw new NotSupportedException("cannot find input gate");
                }
            }

            return value;
        }

        /// <summary>
        /// Parses an integer element in invariant format: "12" gives 12, while "12.0", an empty
        /// element or a missing one throws.
        /// </summary>
        private int Int(string tag)
        {
            return int.Parse(this.String(tag), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads an optional list of integer-keyed numbers and passes each pair to set. For example
        /// &lt;Lower&gt;&lt;A B="3"&gt;1.5&lt;/A&gt;&lt;/Lower&gt; calls set(3, 1.5).
        /// </summary>
        private void IntDoublePairs(string tag, Action<int, double> set)
        {
            if (_Serializer.IsStartElement(tag))
            {
                // Each pair is an "A" element with integer attribute "B" as the key and its text
                // as the value.
                var element = _Serializer.IsEmptyElement;
                _Serializer.ReadStartElement(tag);

                if (element == false)
                {
                    // empty string pairs are valid
                    while (_Serializer.IsStartElement("A"))
                    {
                        // B is read before Double consumes the A element, since after that the
                        // attribute is no longer on the current element.
                        var name = _Serializer.GetIntAttribute("B");
                        set(name, this.Double("A"));
                    }

                    _Serializer.ReadEndElement();
                }
            }
        }

        /// <summary>
        /// Runs as a Transforms handler, so the current element is already the tag. DR and OFF are
        /// passed to LoadUtilities in that order.
        /// </summary>
        private void LinearScaleCoefficients(string tag, Measurement value)
        {
            if (_Serializer.IsStartElement(tag))
            {
                var decade = DoubleAttribute("DR");
                var offset = DoubleAttribute("OFF");
                LoadUtilities.LoadLinearCoefficients(value, decade, offset);
            }

            // The element is consumed whether or not it was present as the expected tag.
            this.AdvanceElement(tag);
        }

        /// <summary>
        /// Gates are collected in file order; for four Gate elements the first two seed the
        /// constraint and the third and fourth are linked in that order.
        /// </summary>
        private void LinkedGateConstraint(string tag, GateConstraintCollection value)
        {
            var destination = new List<Gate>();

            this.Element(tag,
                Load195.TagHandler.Add("Gate", a => destination.Add(this.LinkedGateMember(a, value))));

            // Two gates seed the constraint, and any further gates are linked to it in order.
            if (destination.Count < 2)
                throw new NotSupportedException("linked gate constraint must contain at least two gates");

            var constraint = value.AddLinkedGateConstraint(destination[0], destination[1]);
            for (int i = 2; i < destination.Count; ++i)
                constraint.Link(destination[i]);
        }

        /// <summary>
        /// Reads one member by G, its name, and J, its data set index; the element is consumed only
        /// once the data set has been found.
        /// </summary>
        private Gate LinkedGateMember(string tag, GateConstraintCollection value)
        {
            if (_Serializer.HasAttribute("G") && _Serializer.HasAttribute("J"))
            {
                var nameString = _Serializer.GetAttribute("G");
                var indexString = _Serializer.GetAttribute("J");
                var indexValue = 0;

                if (Invariant.TryParse(indexString, out indexValue))
                {
                    var dataset = value.Owner.DataSetRefs.Find(indexValue);
                    if (dataset != null)
                    {
                        var gate = value.Owner.Gates.Find(dataset, nameString);
                        _Serializer.ReadStartElement(tag);
                        // A gate that cannot be found still returns null here, and
                        // AddLinkedGateConstraint receives it as is.
                        return gate;
                    }
                }
            }

            throw new NotSupportedException("cannot find a valid linked gate");
        }

        /// <summary>
        /// Same pattern as linked gates, but over sheet items: each Node element holds a node
        /// identifier.
        /// </summary>
        private void LinkedSheetItemConstraint(string tag, SheetItemConstraintCollection value)
        {
            var destination = new List<SheetItem>();

            this.Element(tag,
                Load195.TagHandler.Add("Node", a => destination.Add(this.LinkedSheetItemMember(a, value))));

            if (destination.Count < 2)
                throw new NotSupportedException("linked sheet item constraint must contain at least two sheet items");

            var constraint = value.AddLinkedSheetItemConstraint(destination[0], destination[1]);
            for (int i = 2; i < destination.Count; ++i)
                constraint.Link(destination[i]);
        }

        private SheetItem LinkedSheetItemMember(string tag, SheetItemConstraintCollection value)
        {
            // The identifier is the element's text, looked up across the protocol's sheets, so
            // sheets must be loaded first, which Protocol does by reading them earlier.
            var node = value.Owner.Sheets.FindNode(this.Int(tag));
            if (node == null)
                throw new NotSupportedException("cannot find node");

            return node.Item;
        }

        /// <summary>
        /// D and DR are passed to LoadLogCoefficients in that order; both must be present and
        /// numeric.
        /// </summary>
        private void LogarithmicScaleCoefficients(string tag, Measurement value)
        {
            if (_Serializer.IsStartElement(tag))
            {
                var decades = DoubleAttribute("D");
                var decade = DoubleAttribute("DR");
                LoadUtilities.LoadLogCoefficients(value, decades, decade);
            }

            this.AdvanceElement(tag);
        }

        /// <summary>
        /// D, DR and W are passed to LoadLogicleCoefficients in that order; all three must be
        /// present and numeric.
        /// </summary>
        private void LogicleScaleCoefficients(string tag, Measurement value)
        {
            if (_Serializer.IsStartElement(tag))
            {
                var decades = DoubleAttribute("D");
                var decade = DoubleAttribute("DR");
                var width = DoubleAttribute("W");
                LoadUtilities.LoadLogicleCoefficients(value, decades, decade, width);
            }

            this.AdvanceElement(tag);
        }

        /// <summary>
        /// N names the measurement and T, a signal code, sets its type. Description, Detector, ID,
        /// Range and Transforms follow as child elements in that order.
        /// </summary>
        private void Measurement(string tag, Protocol value)
        {
            var name = _Serializer.GetAttribute("N");
            var type = Load195.SignalMeasurementEnum(_Serializer.GetAttribute("T"));
            // A measurement that already exists keeps its identity and only its type is updated.
            var current = value.Measurements[name];
            if (current == null)
                current = value._AddMeasurement(name, type);
            else
                current.MeasurementType = type;

            _Serializer.ReadStartElement(tag);

            current.SetDescriptionCore(this.String("Description"));

            current.DetectorName = this.String("Detector");
            current.ID = this.Int("ID");
            current.Range = this.Double("Range");

            // Transforms may hold linear, log and logicle elements in any order, and each passes
            // its attributes to LoadUtilities for this measurement.
            this.Element("Transforms",
                Load195.TagHandler.Add("LinearTransform", this.LinearScaleCoefficients, current),
                Load195.TagHandler.Add("LogTransform", this.LogarithmicScaleCoefficients, current),
                Load195.TagHandler.Add("LogicleTransform", this.LogicleScaleCoefficients, current));

            _Serializer.ReadEndElement();
        }

        /// <summary>
        /// The element is consumed before the check, so when the measurement is unknown the
        /// exception is raised with the reader already past it.
        /// </summary>
        private void MeasurementRef(string tag, GalliosAcquisitionSettings value)
        {
            var name = _Serializer.GetAttribute("N");
            var measurement = value.Protocol.Measurements[name];
            _Serializer.ReadStartElement(tag);

            if (measurement == null)
                // cannot find measurement in the serializer protocol
                throw new NotSupportedException("Enabled measurement not defined in the protocol.");

            // Every enabled measurement must be defined in the protocol. Measurements are read
            // earlier in Protocol.
            value.AddEnabledMeasurement(measurement);
        }

        /// <summary>
        /// Reads one entry's Key and Value children in that order and stores the text under the
        /// key; either child may be absent and is then passed as null.
        /// </summary>
        private void Metadata(MetadataCollection value)
        {
            var key = this.String("Key");
            var text = this.String("Value");
            value[key] = text;
        }

        /// <summary>
        /// Each Entry element wraps one Key and Value pair; a self-closing Entry adds nothing.
        /// </summary>
        private void MetadataCollectionItem(string tag, MetadataCollection value)
        {
            this.Element(tag, value, this.Metadata);
        }

        /// <summary>
        /// A letter that is not recognised falls back to None, the same result as 'N'.
        /// </summary>
        private static CorrelationNormalizationMethod NormalizationMethodEnum(char value)
        {
            switch (value)
            {
                case 'N':
                    {
                        return CorrelationNormalizationMethod.None;
                    }

                case 'R':
                    {
                        return CorrelationNormalizationMethod.ReferenceDataSet;
                    }

                case 'S':
                    {
                        return CorrelationNormalizationMethod.ReferenceSeries;
                    }

                default:
                    {
                        return CorrelationNormalizationMethod.None;
                    }
            }
        }

        /// <summary>
        /// Parses a color string such as "H" (Hatch, color 0) or "CFF0000" (Crosshatch, 0xFF0000).
        /// Null or empty gives null, so callers can tell no color from a color of zero.
        /// </summary>
        private static ColorPattern? NullableColorPattern(string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;

            Pattern pattern;

            // The first character is the pattern and the rest is hex RGB. For example, "S00FF00"
            // gives Solid with color 0x00FF00, and a bare "S" gives color 0.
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

            // A tail with non-hex characters throws FormatException, and more than eight hex
            // digits throw OverflowException.
            var color = (value.Length > 1) ? Convert.ToInt32(value.Substring(1), 16) : 0;

            return new ColorPattern
            {
                Color = color,
                Pattern = pattern
            };
        }

        /// <summary>
        /// Unlike Double, this accepts a missing or empty element.
        /// </summary>
        private double? NullableDouble(string tag)
        {
            var value = this.String(tag);

            // Both a missing element and an empty one give null.
            return (string.IsNullOrEmpty(value) == false) ?
                new double?(double.Parse(value, CultureInfo.InvariantCulture)) : null;
        }

        /// <summary>
        /// Same rule for integers: "7" gives 7, and a missing or empty element gives null.
        /// </summary>
        private int? NullableInt(string tag)
        {
            var value = this.String(tag);

            return (string.IsNullOrEmpty(value) == false) ?
                new int?(int.Parse(value, CultureInfo.InvariantCulture)) : null;
        }

        /// <summary>
        /// D must hold an integer; J and G give an optional input gate; M, when present, must name
        /// a measurement in the layer's data set protocol; S is a scale code.
        /// </summary>
        private void OverlayLayer(string tag, OverlayLayerCollection value)
        {
            var item = value.Add();
            item.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            item.DataSetRef = this.DataSetRef("D", item.Protocol);
            item.InputGate = this.InputGate("J", "G", value.Protocol);
            Measurement measurement = null;
            if (_Serializer.HasAttribute("M"))
            {
                var name = _Serializer.GetAttribute("M");
                measurement = item.DataSetRef.Protocol.Measurements[name];
                if (measurement == null)
                    throw new NotSupportedException("cannot find measurement");
            }

            // Measurement is assigned in every case, so a layer without M ends with a null
            // measurement.
            item.Measurement = measurement;
            item.Scale = Load195.ScaleEnum(_Serializer.GetAttribute("S"));

            _Serializer.ReadStartElement(tag);
            item.Title = this.String("T");
            item.FillColor = Load195.ColorPattern(this.String("FillColor"));
            _Serializer.ReadEndElement();
        }

        /// <summary>
        /// N becomes the marker's label and is passed to Add. LabelOffset goes through Point, and
        /// X0, X1 and Y must be present numbers.
        /// </summary>
        private void OverlayMarker(string tag, OverlayMarkerCollection value)
        {
            var label = _Serializer.GetAttribute("N");
            var item = value.Add(label);
            item.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            _Serializer.ReadStartElement(tag);
            item.LabelOffset = this.Point("LabelOffset");
            item.X0 = this.Double("X0");
            item.X1 = this.Double("X1");
            item.Y = this.Double("Y");
            _Serializer.ReadEndElement();

            if (_Serializer.IncludeAppState == false)
                item.IsSelected = false;
        }

        /// <summary>
        /// P and R hold the statistics and scale statistics flags in hex, both read from the start
        /// tag.
        /// </summary>
        private void OverlaySheetItem(string tag, OverlaySheetItem value)
        {
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            value.Statistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("P"), 16);
            value.ScaleStatistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("R"), 16);
            this.OverlaySheetItemEnum("U", value);
            _Serializer.ReadStartElement(tag);
            this.Element("A", value.Annotations, "A", this.Annotation, a => { a.Clear(); });
            value.AxisFormat.Canonical = this.String("AM");
            value.Title = this.String("T");
            value.TitleFormat.Canonical = this.String("TM");
            value.TextFormat.Canonical = this.String("TextM");

            // Alpha must be an integer from 0 to 255.
            value.Alpha = this.Byte("Alpha");

            // Markers and layers are each cleared before reading, so only those in the file
            // remain.
            this.Element("Markers", value.Markers, "Marker", this.OverlayMarker, a => { a.Clear(); });
            this.Element("OverlayLayers", value.OverlayLayers, "Layer", this.OverlayLayer, a => { a.Clear(); });
            value.XAxisLabel = this.String("XAxisLabel");
            value.YAxisMaximum = this.Double("YAxisMaximum");
            value.YAxisMinimum = this.Double("YAxisMinimum");
            _Serializer.ReadEndElement();

            if (_Serializer.IncludeAppState == false)
                value.IsSelected = false;
        }

        /// <summary>
        /// One letter is used here, the Y axis bin scale.
        /// </summary>
        private void OverlaySheetItemEnum(string tag, OverlaySheetItem value)
        {
            var values = _Serializer.GetAttribute(tag);

            if (values.Length >= 1)
                value.YAxisScale = BinScaleEnum(values[0]);
        }

        /// <summary>
        /// TextFormat is set from the M attribute and then again from the TextM element, so the
        /// element value is the one kept.
        /// </summary>
        private void PageNumberSheetItem(string tag, PageNumberSheetItem value)
        {
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            value.TextFormat.Canonical = _Serializer.GetAttribute("M");
            this.PageNumberSheetItemEnum("U", value);
            _Serializer.ReadStartElement(tag);
            value.AxisFormat.Canonical = this.String("AM");
            value.Title = this.String("T");
            value.TitleFormat.Canonical = this.String("TM");
            value.TextFormat.Canonical = this.String("TextM");
            _Serializer.ReadEndElement();

            if (_Serializer.IncludeAppState == false)
                value.IsSelected = false;
        }

        /// <summary>
        /// C, L and S pick the page number format; other letters leave it unchanged.
        /// </summary>
        private void PageNumberSheetItemEnum(string tag, PageNumberSheetItem value)
        {
            var values = _Serializer.GetAttribute(tag);

            if (values.Length >= 1)
                switch (values[0])
                {
                    case 'C':
                        {
                            value.PageNumberFormat = PageNumberFormat.CurrentPageOnly;
                            break;
                        }

                    case 'L':
                        {
                            value.PageNumberFormat = PageNumberFormat.Long;
                            break;
                        }

                    case 'S':
                        {
                            value.PageNumberFormat = PageNumberFormat.Short;
                            break;
                        }
                }
        }

        /// <summary>
        /// F and R are hex flag attributes, S a scale code, M an optional measurement name and W
        /// the range; all are read before String consumes the axis element.
        /// </summary>
        private void PlotAxis(string tag, IPlotAxis value, DataSetRef dataSet)
        {
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            value.Statistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("R"), 16);
            value.Scale = Load195.ScaleEnum(_Serializer.GetAttribute("S"));

            if (_Serializer.HasAttribute("M"))
            {
                var name = _Serializer.GetAttribute("M");
                Measurement measurement = null;

                // The measurement comes from the data set's protocol when a data set is given,
                // otherwise from the owner's protocol. It is checked for existence, but only its
                // name is stored.
                if (dataSet != null)
                    measurement = dataSet.Protocol.Measurements[name];
                else
                    measurement = value.Owner.Protocol.Measurements[name];

                if (measurement == null)
                    throw new NotSupportedException("cannot find measurement");

                // The axis stores only the name; the lookup above is made just to reject names
                // unknown to the protocol.
                value.MeasurementName = name;
            }

            // "W" is "min;max". A single value sets only the minimum.
            var range = _Serializer.GetAttribute("W");
            var split = range.Split(';');

            // For example "0;1024" sets Minimum 0 and Maximum 1024. An empty W splits into one
            // empty part, which double.Parse rejects.
            if (split.Length >= 1)
                value.Minimum = double.Parse(split[0], CultureInfo.InvariantCulture);

            if (split.Length >= 2)
                value.Maximum = double.Parse(split[1], CultureInfo.InvariantCulture);

            // The axis element's text becomes the label.
            value.Label = this.String(tag);
        }

        /// <summary>
        /// A gate that cannot be found, or an index that is not an integer, is skipped without
        /// error, and the element is consumed in every case.
        /// </summary>
        private void PlotGateListItem(string tag, IPlotGateList value)
        {
            Gate gate = null;

            if (_Serializer.HasAttribute("J") && _Serializer.HasAttribute("G"))
            {
                var indexString = _Serializer.GetAttribute("J");
                var nameString = _Serializer.GetAttribute("G");
                
                var indexValue = 0;
                if (Invariant.TryParse(indexString, out indexValue))
                {
                    gate = value.Protocol.Gates.Find(value.Protocol.DataSetRefs.Find(indexValue), nameString);
                    if (gate != null)
                        value.Add(gate);
                }
            }

            _Serializer.ReadStartElement(tag);
        }

        private void PlotSheet(string tag, SheetList value)
        {
            var identifier = _Serializer.GetIntAttribute("I");
            var name = _Serializer.GetAttribute("N");
            var sheet = value.AddNewPlotSheet(identifier, name);

            // Anchor and maximized node are kept only with app state. They resolve after all nodes
            // have loaded.
            var anchor = (_Serializer.IncludeAppState && _Serializer.HasAttribute("A")) ? _Serializer.GetIntAttribute("A") : -1;
            this.PlotSheetEnum("U", sheet);

            // Z is read whether or not app state is included.
            var zoom = _Serializer.GetIntAttribute("Z");

            var max = (_Serializer.IncludeAppState && _Serializer.HasAttribute("MaximizedNode")) ? _Serializer.GetIntAttribute("MaximizedNode") : -1;

            var element = _Serializer.IsEmptyElement;
            _Serializer.ReadStartElement(tag);

            // The stored zoom is clamped to the sheet's allowed range.
            Load195.Zoom(sheet, zoom);

            if (element == false)
            {
                // ScrollPosition goes through Point, then each Node element is read and appended
                // in file order.
                sheet.ScrollPosition = this.Point("ScrollPosition");
                this.Collection(Load195.TagHandler.Add("Node", a => this.SheetItemNode(a, sheet,
                    b => { sheet.AppendNode(b); })));

                _Serializer.ReadEndElement();
            }

            // The lookup runs after every Node is appended, so the anchor can name any node on the
            // sheet.
            if (anchor >= 0)
                sheet.AnchorPoint = sheet.FindNode(anchor);

            // Resolved the same way as the anchor, once all nodes exist.
            if (max >= 0)
                sheet.MaximizedNode = sheet.FindNode(max);
        }

        private void PlotSheetEnum(string tag, PlotSheet value)
        {
            var values = _Serializer.GetAttribute(tag);

            if (values.Length >= 1)
                switch (values[0])
                {
                    // 'E' and unknown letters keep the sheet's default grouping mode.
                    case 'E':
                        {
                            break;
                        }

                    case 'D':
                        {
                            value.GroupingMode = GroupingMode.DataSet;
                            break;
                        }

                    case 'F':
                        {
                            value.GroupingMode = GroupingMode.Freeform;
                            break;
                        }

                    default:
                        {
                            return;
                        }
                }
        }

        /// <summary>
        /// For example "3.5,-2" gives (3.5, -2); "1" and "1,2,3" give PointM.Default; "a,2" throws
        /// FormatException from double.Parse.
        /// </summary>
        private static PointM PointM(string value)
        {
            // Splitting stops at three parts, so any input without exactly two parts falls back to
            // PointM.Default.
            var split = value.Split(new[] { ',' }, 3);

            if (split.Length == 2)
                return new PointM(double.Parse(split[0], CultureInfo.InvariantCulture),
                    double.Parse(split[1], CultureInfo.InvariantCulture));

            return SELRODEX.Kaluza.Model.PointM.Default;
        }

        private PointM Point(string tag)
        {
            var list = this.String(tag);

            // The element's text goes through PointM, so a malformed point gives PointM.Default.
            return Load195.PointM(list);
        }

        private void Protocol(string tag, Protocol value)
        {
            // The version and the scale mode are set before the N attribute is read; the child
            // order below is fixed.
            value.Version = _Serializer.Version;
            // Files of this version are set to logarithmic scale mode before anything else is
            // read.
            LoadUtilities.SetProtocolMode(value, ScaleModeType.Legacy);
            value.Name = _Serializer.GetAttribute("N");
            _Serializer.ReadStartElement(tag);
            // Detectors come first and measurements second; neither list is cleared, so existing
            // items with matching names are updated in place.
            this.Element("Detectors",
                Load195.TagHandler.Add("Detector", this.Detector, value));
            this.Element("Measurements",
                Load195.TagHandler.Add("Measurement", this.Measurement, value));
            value.LinkIdentifier = this.String("LinkIdentifier");
            // An absent DefaultEventColor gives a default ColorPattern.
            value.DefaultEventColor = Load195.ColorPattern(this.String("DefaultEventColor"));
            // This element is read only to move past it. Its value is not used.
            this.String("IsCompensationLinked");
            // Gates load before constraints, history and sheets, since all of these look gates up
            // by name and data set.
            this.Gates("Gates", value.Gates);
            this.GateConstraints("GateConstraints", value.GateConstraints);
            this.Element("GateHistory", value.GateHistory, "Gate", this.GateHistoryListItem, a => { a.Clear(); });
            // Sheets load after gates and constraints, and sheet item constraints come last since
            // they refer to sheet nodes.
            this.SheetList("Sheets", value.Sheets);
            this.SheetItemConstraintCollection("SheetItemConstraints", value.SheetItemConstraints);

            // When there is no AcquisitionSettings element but the protocol already has settings,
            // every measurement of the protocol is enabled in them.
            if (_Serializer.IsStartElement("AcquisitionSettings"))
                this.GalliosAcquisitionSettings("AcquisitionSettings", value);

            else if (value.AcquisitionSettings != null)
            {
                foreach (var item in value.Measurements)
                    value.AcquisitionSettings.AddEnabledMeasurement(item);
            }

            _Serializer.ReadEndElement();

            // update measurements for compatibility with legacy serialization models

            value.UpdateMeasurements();
        }

        /// <summary>
        /// Quadrant constraints take four rectangular gates; any other kind is rejected by the cast
        /// in FourPartConstraint.
        /// </summary>
        private void QuadrantGateConstraint(string tag, GateConstraintCollection value)
        {
            this.FourPartConstraint<RectangularGate>(tag, value,
                (ll, lr, ul, ur) => value.AddQuadrant(ll, lr, ul, ur));
        }

        /// <summary>
        /// M must name a measurement in the plot's data set protocol. Unlike gate axes, H and L are
        /// not optional here.
        /// </summary>
        private void RadarPlotAxis(string tag, RadarPlotAxisCollection value)
        {
            var name = _Serializer.GetAttribute("M");
            var measurement = value.Owner.DataSetRef.Protocol.Measurements[name];
            if (measurement == null)
                throw new NotSupportedException("cannot find measurement");

            var scale = Load195.ScaleEnum(_Serializer.GetAttribute("S"));

            var item = value.Add(measurement, scale);
            item.Length = double.Parse(_Serializer.GetAttribute("H"), CultureInfo.InvariantCulture);
            item.Angle = double.Parse(_Serializer.GetAttribute("L"), CultureInfo.InvariantCulture);

            _Serializer.ReadStartElement(tag);
            // IsAnimating goes through bool.Parse, so its text must be True or False.
            item.IsAnimating = this.Boolean("IsAnimating");
            item.Label = this.String("Label");
            _Serializer.ReadEndElement();
        }

        /// <summary>
        /// D must hold an integer, J and G give an optional input gate, and Z is parsed as the
        /// item's zoom.
        /// </summary>
        private void RadarPlotSheetItem(string tag, RadarPlotSheetItem value)
        {
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            value.DataSetRef = this.DataSetRef("D", value.Protocol);
            value.InputGate = this.InputGate("J", "G", value.Protocol);
            value.Statistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("P"), 16);
            this.RadarPlotSheetItemEnum("U", value);
            value.Zoom = double.Parse(_Serializer.GetAttribute("Z"), CultureInfo.InvariantCulture);
            _Serializer.ReadStartElement(tag);
            this.Element("A", value.Annotations, "A", this.Annotation, a => { a.Clear(); });
            value.AxisFormat.Canonical = this.String("AM");
            this.Element("G", value.VisibleGates, "Gate", this.PlotGateListItem, a => { a.Clear(); });
            value.Title = this.String("T");
            value.TitleFormat.Canonical = this.String("TM");
            value.TextFormat.Canonical = this.String("TextM");
            value.AnimationRate = this.Double("AnimationRate");
            // Axes are cleared before reading, then each Axis element is added in file order.
            this.Element("Axes", value.Axes, "Axis", this.RadarPlotAxis, a => { a.Clear(); });
            value.Origin = this.Point("Origin");
            _Serializer.ReadEndElement();

            if (_Serializer.IncludeAppState == false)
                value.IsSelected = false;
        }

        /// <summary>
        /// The first letter is the color mode and the second the image size; 7, 8, 9, A and B pick
        /// the five sizes, and any other letter leaves the size unchanged.
        /// </summary>
        private void RadarPlotSheetItemEnum(string tag, RadarPlotSheetItem value)
        {
            var values = _Serializer.GetAttribute(tag);

            if (values.Length >= 1)
                switch (values[0])
                {
                    case 'D':
                        {
                            value.ColorMode = ColorMode.Density;
                            break;
                        }

                    case 'E':
                        {
                            value.ColorMode = ColorMode.Event;
                            break;
                        }

                    case 'S':
                        {
                            value.ColorMode = ColorMode.Solid;
                            break;
                        }
                }


            if (values.Length >= 2)
                switch (values[1])
                {
                    case '7':
                        {
                            value.ImageSize = ImageSize.Size128;
                            break;
                        }

                    case '8':
                        {
                            value.ImageSize = ImageSize.Size256;
                            break;
                        }

                    case '9':
                        {
                            value.ImageSize = ImageSize.Size512;
                            break;
                        }

                    case 'A':
                        {
                            value.ImageSize = ImageSize.Size1024;
                            break;
                        }

                    case 'B':
                        {
                            value.ImageSize = ImageSize.Size2048;
                            break;
                        }
                }
        }

        private void ReportSheet(string tag, SheetList value)
        {
            // Like a plot sheet, but with no maximized node; page settings follow as child
            // elements.
            var identifier = _Serializer.GetIntAttribute("I");
            var name = _Serializer.GetAttribute("N");
            var sheet = value.AddNewReportSheet(identifier, name);

            var anchor = (_Serializer.IncludeAppState && _Serializer.HasAttribute("A")) ? _Serializer.GetIntAttribute("A") : -1;
            this.ReportSheetEnum("U", sheet);

            var zoom = _Serializer.GetIntAttribute("Z");

            var element = _Serializer.IsEmptyElement;
            _Serializer.ReadStartElement(tag);

            Load195.Zoom(sheet, zoom);

            if (element == false)
            {
                // The margins, PageSize, ScrollPosition and ShowGrid are read in this fixed order;
                // margins and PageSize must be present.
                sheet.BottomMargin = this.Double("BottomMargin");
                sheet.LeftMargin = this.Double("LeftMargin");
                sheet.PageSize = this.SizeM("PageSize");
                sheet.RightMargin = this.Double("RightMargin");
                sheet.ScrollPosition = this.Point("ScrollPosition");
                sheet.ShowGrid = this.Boolean("ShowGrid");
                sheet.TopMargin = this.Double("TopMargin");
                // Node and MasterNode elements may be interleaved, and each kind is appended in
                // file order.
                this.Collection(
                    Load195.TagHandler.Add("Node", a => this.SheetItemNode(a, sheet,
                        b => { sheet.AppendNode(b); })),
                    Load195.TagHandler.Add("MasterNode", a => this.SheetItemNode(a, sheet,
                        b => { sheet.AppendMasterNode(b); })));
                _Serializer.ReadEndElement();
            }

            if (anchor >= 0)
                sheet.AnchorPoint = sheet.FindNode(anchor);
        }

        /// <summary>
        /// L and P pick the page orientation; other letters leave it unchanged.
        /// </summary>
        private void ReportSheetEnum(string tag, ReportSheet value)
        {
            var values = _Serializer.GetAttribute(tag);

            if (values.Length >= 1)
                switch (values[0])
                {
                    case 'L':
                        {
                            value.PageOrientation = PageOrientation.Landscape;
                            break;
                        }

                    case 'P':
                        {
                            value.PageOrientation = PageOrientation.Portrait;
                            break;
                        }
                }
        }

        /// <summary>
        /// Matches the whole string case-sensitively; a missing attribute or any other code reaches
        /// the throw.
        /// </summary>
        private static Scale ScaleEnum(string label)
        {
            switch (label)
            {
                case "I": return Scale.Linear;
                case "O": return Scale.Logarithmic;
                case "C": return Scale.Logicle;
                case "U": return Scale.Unknown;
            }

            throw new NotSupportedException("unknown scale");
        }

        private void ScatterPlotSheetItem(string tag, ScatterPlotSheetItem value)
        {
            // The B attribute is read from the start tag first; ColorBandList clears the bands
            // even when the attribute is absent.
            this.ColorBandList("B", value.ColorBands);
            value.DataSetRef = this.DataSetRef("D", value.Protocol);
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            value.InputGate = this.InputGate("J", "G", value.Protocol);
            value.Statistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("P"), 16);
            this.ScatterPlotSheetItemEnum("U", value);
            _Serializer.ReadStartElement(tag);
            this.Element("A", value.Annotations, "A", this.Annotation, a => { a.Clear(); });
            value.AxisFormat.Canonical = this.String("AM");
            this.Element("G", value.VisibleGates, "Gate", this.PlotGateListItem, a => { a.Clear(); });
            value.Title = this.String("T");
            value.TitleFormat.Canonical = this.String("TM");
            value.TextFormat.Canonical = this.String("TextM");
            // Both axes look their measurement up in the data set's protocol, so DataSetRef must
            // be set earlier.
            this.PlotAxis("X", value.XAxis, value.DataSetRef);
            this.PlotAxis("Y", value.YAxis, value.DataSetRef);
            _Serializer.ReadEndElement();

            if (_Serializer.IncludeAppState == false)
                value.IsSelected = false;
        }

        /// <summary>
        /// For example "SOA" gives Solid, Outliers and Size1024; a shorter string leaves the
        /// trailing properties unchanged.
        /// </summary>
        private void ScatterPlotSheetItemEnum(string tag, ScatterPlotSheetItem value)
        {
            var values = _Serializer.GetAttribute(tag);

            if (values.Length >= 1)
                switch (values[0])
                {
                    case 'D':
                        {
                            value.ColorMode = ColorMode.Density;
                            break;
                        }

                    case 'E':
                        {
                            value.ColorMode = ColorMode.Event;
                            break;
                        }

                    case 'S':
                        {
                            value.ColorMode = ColorMode.Solid;
                            break;
                        }
                }

            if (values.Length >= 2)
                switch (values[1])
                {
                    case 'A':
                        {
                            value.EventDisplayMode = EventDisplayMode.All;
                            break;
                        }

                    case 'N':
                        {
                            value.EventDisplayMode = EventDisplayMode.None;
                            break;
                        }

                    case 'O':
                        {
                            value.EventDisplayMode = EventDisplayMode.Outliers;
                            break;
                        }
                }

            if (values.Length >= 3)
                switch (values[2])
                {
                    case '7':
                        {
                            value.ImageSize = ImageSize.Size128;
                            break;
                        }

                    case '8':
                        {
                            value.ImageSize = ImageSize.Size256;
                            break;
                        }

                    case '9':
                        {
                            value.ImageSize = ImageSize.Size512;
                            break;
                        }

                    case 'A':
                        {
                            value.ImageSize = ImageSize.Size1024;
                            break;
                        }

                    case 'B':
                        {
                            value.ImageSize = ImageSize.Size2048;
                            break;
                        }
                }
        }

        /// <summary>
        /// Clears the collection, then reads Linked elements in file order.
        /// </summary>
        private void SheetItemConstraintCollection(string tag, SheetItemConstraintCollection value)
        {
            value.Clear();

            this.Element(tag,
                Load195.TagHandler.Add("Linked", this.LinkedSheetItemConstraint, value));
        }

        private void SheetItemNode(string tag, Sheet sheet, Action<SheetItemNode> append)
        {
            var identifier = _Serializer.GetIntAttribute("I");

            _Serializer.ReadStartElement(tag);
            // The node starts with a placeholder text item and is appended before its real item is
            // read. An unknown child element throws after the node has been appended.
            SheetItemNode value = new SheetItemNode(sheet, identifier, new TextSheetItem());

            // The caller chooses whether this is AppendNode or AppendMasterNode.
            append(value);

            // A new item of the matching type replaces the placeholder before its reader runs, so
            // the reader fills the object the node holds.
            if (_Serializer.IsStartElement("C"))
            {
                value.Item = new CorrelationSheetItem();
                this.CorrelationSheetItem("C", (CorrelationSheetItem)value.Item);
            }

            else if (_Serializer.IsStartElement("D"))
            {
                value.Item = new DateTimeSheetItem();
                this.DateTimeSheetItem("D", (DateTimeSheetItem)value.Item);
            }

            else if (_Serializer.IsStartElement("H"))
            {
                value.Item = new HistogramPlotSheetItem();
                this.HistogramPlotSheetItem("H", (HistogramPlotSheetItem)value.Item);
            }

            else if (_Serializer.IsStartElement("M"))
            {
                value.Item = new ImageSheetItem();
                this.ImageSheetItem("M", (ImageSheetItem)value.Item);
            }

            else if (_Serializer.IsStartElement("N"))
            {
                value.Item = new InformationSheetItem();
                this.InformationSheetItem("N", (InformationSheetItem)value.Item);
            }

            else if (_Serializer.IsStartElement("O"))
            {
                value.Item = new OverlaySheetItem();
                this.OverlaySheetItem("O", (OverlaySheetItem)value.Item);
            }

            else if (_Serializer.IsStartElement("P"))
            {
                value.Item = new PageNumberSheetItem();
                this.PageNumberSheetItem("P", (PageNumberSheetItem)value.Item);
            }

            else if (_Serializer.IsStartElement("R"))
            {
                value.Item = new RadarPlotSheetItem();
                this.RadarPlotSheetItem("R", (RadarPlotSheetItem)value.Item);
            }

            else if (_Serializer.IsStartElement("S"))
            {
                value.Item = new ScatterPlotSheetItem();
                this.ScatterPlotSheetItem("S", (ScatterPlotSheetItem)value.Item);
            }

            else if (_Serializer.IsStartElement("T"))
            {
                value.Item = new StatisticsSheetItem();
                this.StatisticsSheetItem("T", (StatisticsSheetItem)value.Item);
            }

            else if (_Serializer.IsStartElement("X"))
            {
                value.Item = new TextSheetItem();
                this.TextSheetItem("X", (TextSheetItem)value.Item);
            }

            else if (_Serializer.IsStartElement("E"))
            {
                value.Item = new TreePlotSheetItem();
                this.TreePlotSheetItem("E", (TreePlotSheetItem)value.Item);
            }

            else
                throw new NotSupportedException();

            // Consumes the node's end tag after the one item it reads.
            _Serializer.ReadEndElement();
        }

        private void SheetList(string tag, SheetList value)
        {
            // NextID is taken from the file as is.
            value._NextID = _Serializer.GetIntAttribute("NextID");
            // The selected sheet resolves only after all sheets have loaded.
            var index = _Serializer.HasAttribute("SelectedSheet") ? _Serializer.GetIntAttribute("SelectedSheet") : -1;
            // PlotSheet and ReportSheet elements may be interleaved and are added in file order.
            this.Element(tag,
                Load195.TagHandler.Add("PlotSheet", this.PlotSheet, value),
                Load195.TagHandler.Add("ReportSheet", this.ReportSheet, value));

            if (index >= 0)
                value.SelectedSheet = value.FindSheet(index);
        }

        /// <summary>
        /// Takes the text of a Signal element or the T attribute of a measurement; an exact,
        /// case-sensitive match, with anything else reaching the throw.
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
            }

            throw new NotSupportedException("unknown signal measurement");
        }

        /// <summary>
        /// The element holds Height and Width children in that order, and both must be present.
        /// </summary>
        private SizeM SizeM(string tag)
        {
            _Serializer.ReadStartElement(tag);
            var value = new SizeM { Height = this.Double("Height"), Width = this.Double("Width") };
            _Serializer.ReadEndElement();
            return value;
        }

        /// <summary>
        /// Matches the ST attribute exactly and case-sensitively; anything else reaches the throw.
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
            }

            throw new NotSupportedException("unknown source type");
        }

        /// <summary>
        /// The matrix is read as a list of Cell elements, and cells absent from the file are not
        /// written.
        /// </summary>
        private void Spillover(string tag, Spillover value)
        {
            this.Element(tag, Load195.TagHandler.Add("Cell", SpilloverCell, value));
        }

        /// <summary>
        /// For example &lt;Cell Row="1" Column="2"&gt;0.15&lt;/Cell&gt; sets value[1, 2] to 0.15;
        /// row and column are read before Double consumes the element.
        /// </summary>
        private void SpilloverCell(string tag, Spillover value)
        {
            var row = _Serializer.GetIntAttribute("Row");
            var column = _Serializer.GetIntAttribute("Column");
            // The row and column come from attributes, and the cell value is the element text.
            value[row, column] = Double(tag);
        }

        private void StatisticsSheetItem(string tag, StatisticsSheetItem value)
        {
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            value.DataSetRef = this.DataSetRef("D", value.Protocol);
            value.Statistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("P"), 16);
            _Serializer.ReadStartElement(tag);
            value.AxisFormat.Canonical = this.String("AM");
            this.Element("G", value.Gates, "Gate", this.PlotGateListItem, a => { a.Clear(); });
            // A missing O element gives null, which matches no case and leaves the order as it
            // was, as does any other code.
            switch (this.String("O"))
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
            _Serializer.ReadEndElement();

            if (_Serializer.IncludeAppState == false)
                value.IsSelected = false;
        }

        /// <summary>
        /// Returns null when the element is absent, an empty string when it is self-closing, and
        /// otherwise its text. Callers use the null to tell a missing element from an empty one.
        /// </summary>
        private string String(string tag)
        {
            string value = null;

            if (_Serializer.IsStartElement(tag))
            {
                value = string.Empty;

                var element = _Serializer.IsEmptyElement;
                _Serializer.ReadStartElement(tag);

                if (element == false)
                {
                    // ReadString takes the element's text, then the end tag is consumed.
                    value = _Serializer.ReadString();
                    _Serializer.ReadEndElement();
                }
            }

            return value;
        }

        private void TextSheetItem(string tag, TextSheetItem value)
        {
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            _Serializer.ReadStartElement(tag);
            value.AxisFormat.Canonical = this.String("AM");
            value.Title = this.String("T");
            value.TitleFormat.Canonical = this.String("TM");
            // Text is read between the title format and the text format, following the element
            // order of this item.
            value.Text = this.String("Text");
            value.TextFormat.Canonical = this.String("TextM");
            _Serializer.ReadEndElement();

            if (_Serializer.IncludeAppState == false)
                value.IsSelected = false;
        }

        private void TreePlotSheetItem(string tag, TreePlotSheetItem value)
        {
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            value.DataSetRef = this.DataSetRef("D", value.Protocol);
            value.InputGate = this.InputGate("J", "G", value.Protocol);
            value.Statistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("P"), 16);
            this.TreePlotSheetItemEnum("U", value);
            _Serializer.ReadStartElement(tag);
            this.Element("A", value.Annotations, "A", this.Annotation, a => { a.Clear(); });
            value.AxisFormat.Canonical = this.String("AM");
            value.Title = this.String("T");
            value.TitleFormat.Canonical = this.String("TM");
            value.TextFormat.Canonical = this.String("TextM");
            // Classifier colors are cleared and read in order through the ColorPattern overload.
            this.Element("ClassifierColors", value.ClassifierColors, "Classifier", this.ColorPattern, a => a.Clear());
            this.Element("BranchGates", value.BranchGates, "Gate", this.PlotGateListItem, a => { a.Clear(); });
            this.Element("LeafGates", value.LeafGates, "Gate", this.PlotGateListItem, a => { a.Clear(); });
            value.YAxisMaximum = this.Double("YAxisMaximum");
            value.YAxisMinimum = this.Double("YAxisMinimum");
            _Serializer.ReadEndElement();

            if (_Serializer.IncludeAppState == false)
                value.IsSelected = false;
        }

        private void TreePlotSheetItemEnum(string tag, TreePlotSheetItem value)
        {
            var values = _Serializer.GetAttribute(tag);

            if (values.Length >= 1)
                value.YAxisScale = BinScaleEnum(values[0]);
        }

        /// <summary>
        /// Reads a worklist and, through WorklistEntry, its nested children; F holds the worklist
        /// flags.
        /// </summary>
        private void Worklist(string tag, Worklist value)
        {
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);

            // Linking is suspended while entries load, because the linked data is only complete
            // once every entry and its children exist. The checks after the using blocks then run
            // on the fully loaded tree.
            using (LinkedCompensation.Suspend())
            using (LinkedDetectorSettings.Suspend())
            {
                _Serializer.ReadStartElement(tag);

                this.Element("Entries", value, "Entry", this.WorklistEntry);
                _Serializer.ReadEndElement();
            }

            // Runs after both suspension scopes are disposed, compensation links first and
            // detector settings second.
            LinkedCompensation.CheckLink(value);
            LinkedDetectorSettings.CheckLink(value);
        }

        private void WorklistEntry(string tag, Worklist value)
        {
            // L is the entry's location; the body is read inside a batch update scope, which is
            // disposed after the app-state flags below are reset.
            var item = value.AppendNew();
            item.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            item.Location = _Serializer.GetIntAttribute("L");
            this.WorklistEntryEnum("U", item);
            using (item.StartBatchUpdate(SyncReason.DisableUpdates))
            {
                _Serializer.ReadStartElement(tag);

                // The control number is read here but stored only after the protocol is loaded, so
                // StoreControlNumber sees the complete entry.
                var controlNumber = this.Int("ControlNumber");

                // files only saved for application state

                if (_Serializer.IncludeAppState)
                {
                    item.FileName = this.String("FileName");
                    item.OutputEventCount = this.Int("OutputEventCount");
                    item.OutputFileName = this.String("OutputFileName");
                    // UniqueId goes through Guid, so with app state this element must be present
                    // and well formed.
                    item.UniqueId = this.Guid("UniqueId");
                }

                // The data set is read before the children and the protocol.
                this.DataSet("DataSet", item.DataSet);
                // Children are read through Worklist, which suspends and checks links again at
                // each level of nesting.
                this.Worklist("Children", item.Children);
                // The protocol is read after DataSet and Children, because that is the element
                // order in the file.
                this.Protocol("Protocol", item.Protocol);

                // cache the control number

                LoadUtilities.StoreControlNumber(item, controlNumber);

                // update the control detector identity to the parent if able

                LoadUtilities.UpdateControlDetectors(item);

                // skip past control labels from old analysis files

                if (_Serializer.IsStartElement("LabelOverrides"))
                    _Serializer.SkipElement("LabelOverrides");

                // read any control sample labels

                while (_Serializer.IsStartElement("SampleID"))
                {
                    var cell = _Serializer.GetIntAttribute("I");

                    _Serializer.ReadStartElement("SampleID");
                    var sample = _Serializer.ReadString();
                    _Serializer.ReadEndElement();

                    // Only sample label cells 0 and 1 are kept. Other indices are read and
                    // discarded, so the reader still moves past them.
                    if (cell >= 0 && cell < 2)
                        item.SetSampleID(cell, sample);
                }

                _Serializer.ReadEndElement();

                // Without app state, the loaded entry is reset to unmodified, not opened and
                // unselected.
                if (_Serializer.IncludeAppState == false)
                    item.IsModified = false;

                if (_Serializer.IncludeAppState == false)
                    item.IsOutputOpenedInKaluza = false;

                if (_Serializer.IncludeAppState == false)
                    item.IsSelected = false;
            }
        }

        /// <summary>
        /// Decodes compensation algorithm, component type and container type; 'B' as the second
        /// letter is accepted but leaves the component type unchanged.
        /// </summary>
        private void WorklistEntryEnum(string tag, WorklistEntry value)
        {
            var values = _Serializer.GetAttribute(tag);

            if (values.Length >= 1)
                switch (values[0])
                {
                    case 'N':
                        {
                            value.CompensationAlgorithm = CompensationAlgorithm.None;
                            break;
                        }

                    case 'G':
                        {
                            value.CompensationAlgorithm = CompensationAlgorithm.PositiveNegative;
                            break;
                        }

                    case 'O':
                        {
                            value.CompensationAlgorithm = CompensationAlgorithm.PositiveOnly;
                            break;
                        }

                    case 'A':
                        {
                            value.CompensationAlgorithm = CompensationAlgorithm.PositiveWithAutofluorescence;
                            break;
                        }
                }

            if (values.Length >= 2)
                switch (values[1])
                {
                    case 'B':
                        {
                            break;
                        }

                    case 'A':
                        {
                            value.ComponentType = ComponentType.Autofluorescence;
                            break;
                        }

                    case 'C':
                        {
                            value.ComponentType = ComponentType.Control;
                            break;
                        }

                    case 'N':
                        {
                            value.ComponentType = ComponentType.None;
                            break;
                        }

                    case 'V':
                        {
                            value.ComponentType = ComponentType.Verification;
                            break;
                        }
                }

            if (values.Length >= 3)
                switch (values[2])
                {
                    case 'C':
                        {
                            value.ContainerType = ContainerType.Compensation;
                            break;
                        }

                    case 'O':
                        {
                            value.ContainerType = ContainerType.Composite;
                            break;
                        }

                    case 'P':
                        {
                            value.ContainerType = ContainerType.Protocol;
                            break;
                        }
                }
        }

        /// <summary>
        /// Clamps into the range from MinimumZoom to MaximumZoom: a stored value below it becomes
        /// MinimumZoom and one above it becomes MaximumZoom.
        /// </summary>
        private static void Zoom(Sheet sheet, int value)
        {
            if (value < Sheet.MinimumZoom)
                sheet.Zoom = Sheet.MinimumZoom;

            else if (value > Sheet.MaximumZoom)
                sheet.Zoom = Sheet.MaximumZoom;

            else
                sheet.Zoom = value;
        }

        #endregion

        #region Private methods (Read services)

        /// <summary>
        /// Consumes one element without reading its content; the transform readers use it after
        /// taking their values from attributes.
        /// </summary>
        private void AdvanceElement(string tag)
        {
            var empty = _Serializer.IsEmptyElement;
            _Serializer.ReadStartElement(tag);
            if (empty == false)
                _Serializer.ReadEndElement();
        }

        private void Collection(params Load195.TagHandler[] handlers)
        {
            // FirstOrDefault picks the first handler whose tag matches, so handler order only
            // matters if two handlers share a tag.
            Load195.TagHandler tag;

            // Keeps dispatching while the current element matches any handler tag. It stops at the
            // first element that no handler claims, which leaves that element for the caller.
            while ((tag = handlers.FirstOrDefault(a => _Serializer.IsStartElement(a.Tag))) != null)
                tag.Action(tag.Tag);
        }

        /// <summary>
        /// Reads a container whose children are dispatched by tag; children no handler claims end
        /// the loop and are left unread.
        /// </summary>
        private void Element(string tag, params Load195.TagHandler[] handlers)
        {
            // IsEmptyElement must be read before ReadStartElement. For a self-closing element
            // there is no end tag to consume.
            var empty = _Serializer.IsEmptyElement;
            _Serializer.ReadStartElement(tag);
            Collection(handlers);
            if (empty == false)
                _Serializer.ReadEndElement();
        }

        /// <summary>
        /// action runs only for a non-empty element and must leave the reader on the end tag, which
        /// is consumed here.
        /// </summary>
        private void Element<T>(string tag, T value, Action<T> action)
        {
            var empty = _Serializer.IsEmptyElement;
            _Serializer.ReadStartElement(tag);
            if (empty == false)
            {
                action(value);
                _Serializer.ReadEndElement();
            }
        }

        /// <summary>
        /// Form without clear or refresh steps, so items are added to whatever the target already
        /// holds.
        /// </summary>
        private void Element<T>(string tag, T value, string inner, Action<string, T> item)
        {
            this.Element(tag, value, inner, item, (Action<T>)null, (Action<T>)null);
        }

        /// <summary>
        /// Form with a clear step only; the clear runs before the element is read.
        /// </summary>
        private void Element<T>(string tag, T value, string inner, Action<string, T> item, Action<T> clear)
        {
            this.Element(tag, value, inner, item, clear, (Action<T>)null);
        }

        /// <summary>
        /// The clear step runs before reading, so an empty or self-closing element still leaves the
        /// target emptied. The refresh step runs even when the element is empty.
        /// </summary>
        private void Element<T>(string tag, T value, string inner, Action<string, T> item, Action<T> clear, Action<T> refresh)
        {
            if (clear != null)
                clear(value);

            var empty = _Serializer.IsEmptyElement;
            _Serializer.ReadStartElement(tag);

            if (empty == false)
            {
                // The item reader must consume its element, or the loop would see the same start
                // tag again.
                while (_Serializer.IsStartElement(inner))
                    item(inner, value);

                _Serializer.ReadEndElement();
            }

            if (refresh != null)
                refresh(value);
        }

        #endregion

        #region (Inner Type) TagHandler

        /// <summary>
        /// Pairs a child tag with an action that receives that tag, for use with Collection and the
        /// tag-dispatch Element overload.
        /// </summary>
        private class TagHandler
        {
            #region Public properties

            public Action<string> Action { get; private set; }

            public string Tag { get; private set; }

            #endregion

            #region Public methods

            public static TagHandler Add(string tag, Action<string> action)
            {
                return new TagHandler { Tag = tag, Action = action };
            }

            /// <summary>
            /// Binds value into the action, so readers that take a second argument fit the
            /// single-argument Action used by Collection.
            /// </summary>
            public static TagHandler Add<T>(string tag, Action<string, T> action, T value)
            {
                return new TagHandler { Tag = tag, Action = a => action(a, value) };
            }

            #endregion
        }

        #endregion
    }
}
