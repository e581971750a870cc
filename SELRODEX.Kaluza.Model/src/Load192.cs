/*
 * Rebuilds an in-memory analysis from a forward-only, element-based reader held in `_Serializer`,
 * which every reader method moves forward. `Analysis` walks the worklist, and each entry reads in
 * turn its data set, its child entries and its protocol. The protocol reads transformations,
 * gates, gate constraints, gate history, sheets and sheet-item constraints, and sheets hold nodes
 * whose items are chosen by a one-letter element tag. Each reader reads its attributes first,
 * while the reader sits on its start element, and then consumes exactly its own element, so the
 * order of calls must follow the order of the stored elements. Later parts look up earlier ones by
 * name, index or id: gates by data set index and name, nodes by id, and measurements by name.
 */
namespace SELRODEX.Kaluza.Model
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using SELRODEX.Kaluza.Core;

    /// <summary>
    /// Loader for one stored layout, reached through the `ISerializerLoad` interface. `Analysis` is
    /// its only public entry point, and every other method is a private reader. Attributes use
    /// short letter codes: `F` is a hexadecimal bit field, `E` is canonical geometry, and `U` is a
    /// string whose characters each select an enum value by position.
    /// </summary>
    internal class Load192 : ISerializerLoad
    {
        #region Methods

        /// <summary>
        /// Entry point: it binds the serializer, then reads the compensation mode and the full
        /// worklist into `value`. Link checks run only after both suspension scopes are disposed,
        /// so they see the fully loaded worklist.
        /// </summary>
        public void Analysis(Serializer serializer, Analysis value)
        {
            // Starts from an empty control-number cache, so numbers stored by `StoreControlNumber`
            // during this load are the only ones present when detectors are updated.
            LoadUtilities.ClearControlNumberCache();
            // The nested `using` blocks keep linked compensation and linked detector settings
            // suspended while entries are created one by one. They resume in reverse order on
            // exit, even when a read throws.
            using (LinkedCompensation.Suspend())
            using (LinkedDetectorSettings.Suspend())
            {
                // Must come before any read, because every helper goes through `_Serializer`.
                _Serializer = serializer;
                // The `U` attribute belongs to the `Analysis` start element, so it is read before
                // `ReadStartElement` moves past that element.
                AnalysisEnum("U", value);
                _Serializer.ReadStartElement("Analysis");
                // The worklist is read as a sequence of `Entry` elements, each passed to
                // `WorklistEntry`, which recurses into child entries.
                Element("Worklist", value.Worklist, "Entry", WorklistEntry);
                _Serializer.ReadEndElement();
            }
            // Runs outside the suspension scopes, so linking is checked once against the whole
            // loaded worklist instead of after each entry.
            LinkedCompensation.CheckLink(value.Worklist);
            LinkedDetectorSettings.CheckLink(value.Worklist);
        }

        /// <summary>
        /// Reads only the first character of the attribute. For example, "A" gives
        /// `Autocompensation` and "Q" gives `QuickCompensation`. An empty string or an unknown
        /// letter returns early and leaves the current mode unchanged.
        /// </summary>
        private void AnalysisEnum(string tag, Analysis value)
        {
            var text = _Serializer.GetAttribute(tag);

            if (text.Length < 1)
            {
                return;
            }

            switch (text[0])
            {
                case 'A':
                    value.CompensationMode = CompensationMode.Autocompensation;
                    return;

                case 'N':
                    value.CompensationMode = CompensationMode.None;
                    return;

                case 'Q':
                    value.CompensationMode = CompensationMode.QuickCompensation;
                    return;
            }
        }

        /// <summary>
        /// Appends one annotation and fills it from the current `A` element. The geometry, bit
        /// field and format come from attributes, and the annotation text comes from the element's
        /// own content.
        /// </summary>
        private void Annotation(string tag, AnnotationList value)
        {
            var item = value.Add();

            // Every attribute is read before `String(tag)` consumes the element, because the
            // attributes cannot be reached after that.
            var encoded = _Serializer.GetAttribute("E");

            // The bit field is stored in hexadecimal; for example, "1A" is parsed as 26.
            item.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            item.TextFormat.Canonical = _Serializer.GetAttribute("M");

            // The expected form is "x0,y0;x1,y1", two points separated by a semicolon. Any other
            // count of parts at either level throws `NotSupportedException`.
            var chunks = encoded.Split(';');
            if (chunks.Length != 2)
            {
                throw new NotSupportedException("bad annotation");
            }

            var p0 = chunks[0].Split(',');
            if (p0.Length != 2)
            {
                throw new NotSupportedException("bad annotation");
            }

            var p1 = chunks[1].Split(',');
            if (p1.Length != 2)
            {
                throw new NotSupportedException("bad annotation");
            }

            // Each half supplies one point. For example, "1.5,2;3,4" gives X0=1.5, Y0=2, X1=3 and
            // Y1=4. Invariant culture keeps the decimal point fixed whatever the machine locale.
            item.X0 = double.Parse(p0[0], CultureInfo.InvariantCulture);
            item.X1 = double.Parse(p1[0], CultureInfo.InvariantCulture);
            item.Y0 = double.Parse(p0[1], CultureInfo.InvariantCulture);
            item.Y1 = double.Parse(p1[1], CultureInfo.InvariantCulture);

            // Reads the annotation's own element, `A`, as text, which also moves the reader past
            // it. An absent element would give null, and an empty one gives an empty string.
            item.Text = String(tag);

            // Selection is restored only when the stream carries application state; otherwise
            // annotations always load unselected.
            if (!_Serializer.IncludeAppState)
            {
                item.IsSelected = false;
            }
        }

        /// <summary>
        /// Fills the autofluorescence vector in document order. The lambda captures `index`, so the
        /// first `Value` element writes slot 0, the next slot 1, and so on.
        /// </summary>
        private void Autofluorescence(string tag, Autofluorescence item)
        {
            var index = 0;
            Element(
                tag,
                TagHandler.Add("Value", a => item[index++] = Double(a)));
        }

        /// <summary>
        /// Maps a one-character code to a bin scale; any letter other than 'P' falls back to
        /// `Count`.
        /// </summary>
        private static BinScale BinScaleEnum(char value)
        {
            switch (value)
            {
                case 'C':
                    return BinScale.Count;
                case 'P':
                    return BinScale.Percent;
            }

            return BinScale.Count;
        }

        /// <summary>
        /// Reads an element's text and parses it with `bool.Parse`, which accepts "True" or "False"
        /// in any letter case and throws on anything else, including an absent element.
        /// </summary>
        private bool Boolean(string tag)
        {
            return bool.Parse(String(tag));
        }

        /// <summary>
        /// Parses the element's text as a byte, so values outside 0 to 255 throw
        /// `OverflowException`.
        /// </summary>
        private byte Byte(string tag)
        {
            return byte.Parse(String(tag), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 'B' gives `Bar`; any other code, including 'L', gives `Line`.
        /// </summary>
        private static ChartType ChartTypeEnum(char value)
        {
            switch (value)
            {
                case 'B':
                    return ChartType.Bar;
                case 'L':
                    return ChartType.Line;
            }

            return ChartType.Line;
        }

        /// <summary>
        /// Rebuilds a scatter plot's color bands from a single attribute made of comma-separated
        /// "threshold:pattern" pairs.
        /// </summary>
        private void ColorBandList(string tag, ColorBandList value)
        {
            // The list is cleared before the presence check, so a missing attribute leaves no
            // bands rather than the old ones.
            value.Clear();

            if (!_Serializer.HasAttribute(tag))
            {
                return;
            }

            var text = _Serializer.GetAttribute(tag);
            foreach (var chunk in text.Split(','))
            {
                var chunks = chunk.Split(':');
                // The pattern part needs at least two characters, a pattern letter followed by
                // hexadecimal color digits, so "10:S" is rejected.
                if (chunks.Length != 2 || chunks[1].Length < 2)
                {
                    throw new NotSupportedException("bad color band");
                }

                // For example, "1F:S00FF00" adds a band with threshold 0x1F = 31 and a solid
                // pattern of color 0x00FF00. Bands keep the order they have in the attribute.
                value.Add(
                    new ColorBand()
                    {
                        Color = ColorPattern(chunks[1]),
                        Threshold = Convert.ToInt32(chunks[0], 16)
                    });
            }
        }

        /// <summary>
        /// 'D' gives `Density` and 'E' gives `Event`; any other code falls back to `Solid`.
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
            }

            return ColorMode.Solid;
        }

        /// <summary>
        /// Non-nullable wrapper: null or empty text gives `default(ColorPattern)`. A bad pattern
        /// letter still throws from `NullableColorPattern`.
        /// </summary>
        private static ColorPattern ColorPattern(string value)
        {
            var result = NullableColorPattern(value);

            return result.HasValue ? result.GetValueOrDefault() : default(ColorPattern);
        }

        /// <summary>
        /// List form used for classifier colors: it reads one element's text, decodes it and
        /// appends the result.
        /// </summary>
        private void ColorPattern(string tag, IList<ColorPattern> value)
        {
            value.Add(ColorPattern(String(tag)));
        }

        /// <summary>
        /// Registers a column-based measurement under the name in `N`. The element is expected to
        /// be empty, because only its start element is consumed.
        /// </summary>
        private void ColumnTransformation(string tag, Protocol value)
        {
            var constraint = _Serializer.GetAttribute("K");
            var reference = _Serializer.GetAttribute("N");

            _Serializer.ReadStartElement(tag);

            // The measurement is created or looked up from the protocol and the reference name. A
            // non-empty `K` then replaces its description.
            var measurement = LoadUtilities.MeasurementFromColumnTransformation(value, reference);

            if (!string.IsNullOrEmpty(constraint))
            {
                measurement.SetDescriptionCore(constraint);
            }
        }

        /// <summary>
        /// Reads a compensation body in a fixed order: the autofluorescence vector, then the
        /// spillover cells.
        /// </summary>
        private void Compensation(ListmodeCompensation value)
        {
            Autofluorescence("Autofluorescence", value.Autofluorescence);
            Spillover("Spillover", value.Spillover);
        }

        /// <summary>
        /// Appends a correlation data set, whose only content is its bit field and its title.
        /// </summary>
        private void CorrelationDataSet(string tag, CorrelationDataSetCollection value)
        {
            var item = value.Add();

            item.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);

            _Serializer.ReadStartElement(tag);

            item.Title = String("T");

            _Serializer.ReadEndElement();
        }

        /// <summary>
        /// Appends a correlation series. The optional `T` attribute is split by `LoadUtilities`
        /// into a measurement scale and a measurement name.
        /// </summary>
        private void CorrelationSeries(string tag, CorrelationSeriesCollection value)
        {
            string transform = null;
            // Without a `T` attribute, the series keeps a null measurement and `Scale.Unknown`.
            var scale = Scale.Unknown;

            if (_Serializer.HasAttribute("T"))
            {
                var temp = _Serializer.GetAttribute("T");
                if (temp != null)
                {
                    scale = LoadUtilities.FindMeasurementScale(temp);
                    transform = LoadUtilities.FindMeasurementName(temp);
                }
            }

            var item = value.Add();

            item.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            item.InputGate = _Serializer.GetAttribute("G");
            item.Measurement = transform;
            item.Scale = scale;

            _Serializer.ReadStartElement(tag);

            // `T` and `LineColor` are child elements here, separate from the `T` attribute read
            // earlier.
            item.Title = String("T");
            item.LineColor = ColorPattern(String("LineColor"));

            _Serializer.ReadEndElement();
        }

        /// <summary>
        /// Loads a correlation chart. Attributes are read first; the children then follow in a
        /// fixed order: annotations, formats, title, data sets, series, normalization index, axis
        /// label and Y limits.
        /// </summary>
        private void CorrelationSheetItem(string tag, CorrelationSheetItem value)
        {
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);

            CorrelationSheetItemEnum("U", value);

            _Serializer.ReadStartElement(tag);

            // Each collection is cleared before it is refilled, so the loaded item holds only what
            // the stream holds.
            Element(
                "A",
                value.Annotations,
                "A",
                Annotation,
                a => a.Clear());

            value.AxisFormat.Canonical = String("AM");
            value.Title = String("T");
            value.TitleFormat.Canonical = String("TM");
            value.TextFormat.Canonical = String("TextM");

            Element(
                "CorrelationDataSets",
                value.CorrelationDataSets,
                "DataSet",
                CorrelationDataSet,
                a => a.Clear());

            Element(
                "CorrelationSeries",
                value.CorrelationSeries,
                "Series",
                CorrelationSeries,
                a => a.Clear());

            // `Int` and `Double` parse the element text, so an absent element makes these reads
            // throw.
            value.NormalizationReferenceIndex = Int("NormalizationReferenceIndex");
            value.XAxisLabel = String("XAxisLabel");
            value.YAxisMaximum = Double("YAxisMaximum");
            value.YAxisMinimum = Double("YAxisMinimum");

            _Serializer.ReadEndElement();

            if (!_Serializer.IncludeAppState)
            {
                value.IsSelected = false;
            }
        }

        /// <summary>
        /// Each character position sets a separate property, and shorter strings leave the later
        /// properties unchanged. For example, "BVNP" gives `Bar`, `CV`, `None` and `Percent`.
        /// </summary>
        private void CorrelationSheetItemEnum(string tag, CorrelationSheetItem value)
        {
            var text = _Serializer.GetAttribute(tag);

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
        /// Decodes the statistic letter; unknown letters fall back to `ArithmeticMean`, the same
        /// result as 'A'.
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
            }

            return CorrelationStatistic.ArithmeticMean;
        }

        /// <summary>
        /// Adds a column by the name in `N`, then applies its `U` flags and its child values. `Add`
        /// runs before `DataColumnEnum`, because the flags are set on the new column.
        /// </summary>
        private void DataColumn(string tag, DataColumnList value)
        {
            var name = _Serializer.GetAttribute("N");
            var item = value.Add(name);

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

            // The column index is stored first, but `SetSourceIndexes` takes the data set index
            // first, so the arguments are swapped relative to the reading order.
            var sourceColumnIndex = Int("SourceColumnIndex");
            var sourceDataSetIndex = Int("SourceDataSetIndex");
            item.SetSourceIndexes(sourceDataSetIndex, sourceColumnIndex);
            item.SetVoltage(Double("Voltage"));

            _Serializer.ReadEndElement();
        }

        /// <summary>
        /// Decodes up to four flag characters: scale, signal measurement, source type and state.
        /// For example, "OHFV" gives `Logarithmic`, `Height`, `Fluorescence` and `Visible`. State
        /// 'D' calls `SetDisabled` instead of assigning `State`. Unknown letters leave the property
        /// unchanged.
        /// </summary>
        private void DataColumnEnum(string tag, DataColumn value)
        {
            var text = _Serializer.GetAttribute(tag);

            if (text.Length >= 1)
            {
                switch (text[0])
                {
                    case 'I':
                        value.SetScale(Scale.Linear);
                        break;
                    case 'O':
                        value.SetScale(Scale.Logarithmic);
                        break;
                    case 'U':
                        value.SetScale(Scale.Unknown);
                        break;
                }
            }

            if (text.Length >= 2)
            {
                switch (text[1])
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
                    case 'U':
                        value.SignalMeasurement = SignalMeasurement.Unknown;
                        break;
                }
            }

            if (text.Length >= 3)
            {
                switch (text[2])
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

            if (text.Length >= 4)
            {
                switch (text[3])
                {
                    case 'C':
                        value.State = DataColumnState.Compensation;
                        break;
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
        /// Adds one data segment that points to a cached data file. The attributes give the index,
        /// an optional title, an optional session and the file name, and the child elements give
        /// per-column bounds.
        /// </summary>
        private void DataSegmentListItem(string tag, DataSegmentList value)
        {
            var index = int.Parse(_Serializer.GetAttribute("I"), CultureInfo.InvariantCulture);
            var title = _Serializer.HasAttribute("T") ? _Serializer.GetAttribute("T") : null;

            var session = System.Guid.Empty;

            // A session id selects another file cache. Without it, the serializer's own cache is
            // searched.
            if (_Serializer.HasAttribute("Session"))
            {
                session = new Guid(_Serializer.GetAttribute("Session"));
            }

            var cache = _Serializer.Cache;

            if (session != System.Guid.Empty)
            {
                // A session that names no known cache stops the load with
                // `OriginalDataSetNotAvailable`.
                cache = FileCache.FindCache(session);

                if (cache == null)
                {
                    throw new KaluzaException(ModelMessages.OriginalDataSetNotAvailable());
                }
            }

            var name = _Serializer.GetAttribute("N");
            // The file is found in the chosen cache and copied into the serializer's cache. A null
            // result means the data behind the segment is gone, and the load is stopped.
            var file = _Serializer.Cache.AcquireCopy(cache.Find(name));
            if (file == null)
            {
                throw new KaluzaException(ModelMessages.OriginalDataSetNotAvailable());
            }

            // Registers the copy with the serializer before the segment is created.
            _Serializer.AddCacheItem(file);
            var segment = value.Add(title, file, index);
            // Bounds are cleared first, so only the bounds listed in the stream remain after
            // loading.
            segment.ClearLowerBounds();
            segment.ClearUpperBounds();

            // `IsEmptyElement` must be sampled before `ReadStartElement`, because afterwards it
            // describes the next node instead. An empty segment has no end tag to read, hence the
            // early return.
            var empty = _Serializer.IsEmptyElement;
            _Serializer.ReadStartElement(tag);

            if (empty)
            {
                return;
            }

            // Lower bounds must come before upper bounds, because `IntDoublePairs` skips a list
            // only when it is absent.
            IntDoublePairs("Lower", segment.SetLowerBound);
            IntDoublePairs("Upper", segment.SetUpperBound);

            _Serializer.ReadEndElement();
        }

        /// <summary>
        /// Loads a data set. The steps run in order: columns, measurements built from them,
        /// compensation, optional engine id, metadata, pad, segments, signal priority and source
        /// compensation, then a finalizing step.
        /// </summary>
        private void DataSet(string tag, DataSet value)
        {
            value.DisplayFormula = _Serializer.GetAttribute("K");
            value.Name = _Serializer.GetAttribute("N");

            _Serializer.ReadStartElement(tag);

            Element(
                "Columns",
                value.Columns,
                "Column",
                DataColumn,
                a => a.Clear());

            // Measurements are created right after the columns, because they are built from the
            // column list.
            LoadUtilities.CreateMeasurements(value.Columns);

            // The temporary compensation is sized to the column count before its spillover cells
            // are read.
            var outer = new ListmodeCompensation(value);
            outer.Size = value.Columns.Count;

            Element(
                "Compensation", outer, Compensation);
            // The legacy list-mode compensation is converted with the stream version. `outer` is
            // not used after this point.
            CompensationProcessor.ConvertToDetectorComp(_Serializer.Version, outer);

            // The engine id is stored only with application state.
            if (_Serializer.IncludeAppState)
            {
                value.EngineID = NullableInt("EngineID");
            }

            Element(
                "Metadata",
                value.Metadata,
                "Entry",
                MetadataCollectionItem,
                a => a.Clear());

            // An absent or empty `Pad` element gives null instead of throwing.
            value.Pad = NullableDouble("Pad");

            Element(
                "Segments",
                value.Segments,
                "Segment",
                DataSegmentListItem,
                a => a.Clear());

            // Collects the signal priority in document order. Unknown codes are skipped but the
            // element is still consumed, so the loop moves on.
            var sorted = new List<SignalMeasurement>();

            _Serializer.ReadStartElement("SignalPriority");

            while (_Serializer.IsStartElement("Signal"))
            {
                _Serializer.ReadStartElement("Signal");

                switch (_Serializer.ReadString())
                {
                    case "A":
                        sorted.Add(SignalMeasurement.Area);
                        break;
                    case "H":
                        sorted.Add(SignalMeasurement.Height);
                        break;
                    case "U":
                        sorted.Add(SignalMeasurement.Unknown);
                        break;
                    case "W":
                        sorted.Add(SignalMeasurement.Width);
                        break;
                }

                _Serializer.ReadEndElement();
            }

            _Serializer.ReadEndElement();

            // Exactly the first four priorities are passed on. The stream must hold at least four
            // recognized `Signal` entries, because indexing a shorter list throws
            // `ArgumentOutOfRangeException`.
            value.SetSignalPriority(new SignalMeasurement[]
                                                  {
                                                      sorted[0],
                                                      sorted[1],
                                                      sorted[2],
                                                      sorted[3]
                                                  });

            // Source compensation is read straight into the data set's own object, unlike the
            // converted list-mode compensation above.
            Element("SourceCompensation", value.SourceCompensation, Compensation);

            _Serializer.ReadEndElement();

            // Runs after the end element, once every part of the data set is loaded.
            LoadUtilities.FinalizeDataSet(value);
        }

        /// <summary>
        /// Resolves a data set reference from an integer index stored in an attribute. `Find`
        /// decides what happens for an unknown index; the parse throws on non-numeric text.
        /// </summary>
        private DataSetRef DataSetRef(string tag, Protocol protocol)
        {
            var value = _Serializer.GetAttribute(tag);
            return protocol.DataSetRefs.Find(int.Parse(value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Parses with invariant culture, so the stored date text does not depend on the machine
        /// locale.
        /// </summary>
        private DateTime DateTime(string tag)
        {
            return System.DateTime.Parse(String(tag), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Loads a date/time sheet item. `TextFormat` is first taken from the `M` attribute and
        /// then replaced by the value of the `TextM` element read later.
        /// </summary>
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
            }
        }

        /// <summary>
        /// 'K', 'L', 'R', 'S' and 'T' select long date, long date-time, short date, short date-time
        /// and time. Other letters keep the current format.
        /// </summary>
        private void DateTimeSheetItemEnum(string tag, DateTimeSheetItem value)
        {
            var text = _Serializer.GetAttribute(tag);

            if (text.Length >= 1)
            {
                switch (text[0])
                {
                    case 'K':
                        value.DateTimeFormat = DateTimeFormat.LongDate;
                        return;
                    case 'L':
                        value.DateTimeFormat = DateTimeFormat.LongDateTime;
                        return;
                    case 'R':
                        value.DateTimeFormat = DateTimeFormat.ShortDate;
                        return;
                    case 'S':
                        value.DateTimeFormat = DateTimeFormat.ShortDateTime;
                        return;
                    case 'T':
                        value.DateTimeFormat = DateTimeFormat.Time;
                        return;
                }
            }
        }

        /// <summary>
        /// Shared numeric reader: element text parsed with invariant culture. An absent element
        /// gives null text, which `double.Parse` rejects with an exception.
        /// </summary>
        private double Double(string tag)
        {
            return double.Parse(String(tag), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Builds a four-gate constraint. Four corner gates are looked up from paired attributes
        /// (data set index and gate name for lower-left, lower-right, upper-left and upper-right),
        /// cast to `T`, and passed to `action`.
        /// </summary>
        private void FourPartConstraint<T>(string tag, GateConstraintCollection value, Action<T, T, T, T> action)
            where T : Gate
        {
            var gates = value.Owner.Gates;
            var refs = value.Owner.DataSetRefs;

            // `as T` turns a gate of the wrong type into null. The null checks below therefore
            // reject missing gates and wrongly typed gates with the same corner-specific message.
            var ll = FourPartMember("LLJ", "LLG", gates, refs) as T;
            var lr = FourPartMember("LRJ", "LRG", gates, refs) as T;
            var ul = FourPartMember("ULJ", "ULG", gates, refs) as T;
            var ur = FourPartMember("URJ", "URG", gates, refs) as T;

            if (ll == null)
            {
                throw new NotSupportedException("cannot find a valid lower left gate");
            }

            if (lr == null)
            {
                throw new NotSupportedException("cannot find a valid lower right gate");
            }

            if (ul == null)
            {
                throw new NotSupportedException("cannot find a valid upper left gate");
            }

            if (ur == null)
            {
                throw new NotSupportedException("cannot find a valid upper right gate");
            }

            // The constraint is created while the reader is still on the start element. Only then
            // is the element consumed, and it is expected to be empty.
            action(ll, lr, ul, ur);

            _Serializer.ReadStartElement(tag);
        }

        /// <summary>
        /// Returns null when either attribute is missing, the index does not parse, or no data set
        /// reference has that index. Otherwise the result of the gate lookup is returned.
        /// </summary>
        private Gate FourPartMember(string ds, string name, GateList gates, DataSetRefCollection refs)
        {
            if (!_Serializer.HasAttribute(ds))
            {
                return null;
            }

            if (!_Serializer.HasAttribute(name))
            {
                return null;
            }

            var dataSetIndex = _Serializer.GetAttribute(ds);
            var gateName = _Serializer.GetAttribute(name);

            var index = 0;
            if (!Invariant.TryParse(dataSetIndex, out index))
            {
                return null;
            }

            var reference = refs.Find(index);
            if (reference == null)
            {
                return null;
            }

            return gates.Find(reference, gateName);
        }

        /// <summary>
        /// Appends a gate axis whose length defaults to 1 and whose angle defaults to 0 when `H` or
        /// `L` is absent.
        /// </summary>
        private void GateAxis(string tag, GateAxisList value)
        {
            var item = value.Add();

            item.Length = 1d;
            if (_Serializer.HasAttribute("H"))
            {
                item.Length = double.Parse(_Serializer.GetAttribute("H"), CultureInfo.InvariantCulture);
            }

            item.Angle = 0d;
            if (_Serializer.HasAttribute("L"))
            {
                item.Angle = double.Parse(_Serializer.GetAttribute("L"), CultureInfo.InvariantCulture);
            }

            if (_Serializer.HasAttribute("T"))
            {
                var text = _Serializer.GetAttribute("T");
                if (text != null)
                {
                    item.Scale = LoadUtilities.FindMeasurementScale(text);
                    var name = LoadUtilities.FindMeasurementName(text);

                    // The measurement named in `T` must already exist in the owning protocol, so
                    // transformations have to be loaded before gates.
                    item.Measurement = value.Owner.DataSetRef.Protocol.Measurements[name];
                    if (item.Measurement == null)
                    {
                        throw new NotSupportedException("cannot find measurement");
                    }
                }
            }

            // The axis element is expected to be empty; only its start is consumed.
            _Serializer.ReadStartElement(tag);
        }

        /// <summary>
        /// Reads one coefficient as invariant-culture text and appends it.
        /// </summary>
        private void GateCoefficient(GateCoefficientList value)
        {
            value.Add(double.Parse(_Serializer.ReadString(), CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Wraps a single `Coefficient` element: it enters the element, reads its value, and leaves
        /// unless the element is empty.
        /// </summary>
        private void GateCoefficientListItem(string tag, GateCoefficientList value)
        {
            Element(tag, value, GateCoefficient);
        }

        /// <summary>
        /// Clears all constraints, then reads `Hinged`, `Linked` and `Quadrant` children in any
        /// order and mix until an unknown element is reached.
        /// </summary>
        private void GateConstraints(string tag, GateConstraintCollection value)
        {
            value.Clear();

            Element(
                tag,
                TagHandler.Add<GateConstraintCollection>("Hinged", HingedGateConstraint, value),
                TagHandler.Add<GateConstraintCollection>("Linked", LinkedGateConstraint, value),
                TagHandler.Add<GateConstraintCollection>("Quadrant", QuadrantGateConstraint, value));
        }

        /// <summary>
        /// Reads one gate of the type chosen by `add`. The input-gate name and index are recorded
        /// in `input`, because the input gate may appear later in the stream. The gate is also
        /// appended to `order` so that `Gates` can restore the sequence.
        /// </summary>
        private void Gate(
            string tag,
            GateList value,
            Func<DataSetRef, string, Gate> add,
            Dictionary<Gate, object[]> input,
            List<Gate> order)
        {
            // The default data set reference is used unless a `D` attribute names another one by
            // index.
            var reference = value.Owner.DataSetRefs.Default;
            if (_Serializer.HasAttribute("D"))
            {
                reference = DataSetRef("D", value.Owner);
            }

            var name = _Serializer.GetAttribute("N");

            var item = add(reference, name);

            string color = null;

            if (_Serializer.HasAttribute("C"))
            {
                color = _Serializer.GetAttribute("C");
            }

            // A missing `C` attribute gives null here, and the gate is then flagged to use its
            // default color instead of receiving one.
            var pattern = NullableColorPattern(color);
            if (pattern.HasValue)
            {
                item.Color = pattern.Value;
            }
            else
            {
                item.IsDefaultColor = true;
            }

            item.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);

            // Both parts of the input-gate reference are kept as raw text until every gate is
            // loaded.
            var inputGateName = _Serializer.HasAttribute("G") ? _Serializer.GetAttribute("G") : null;
            var inputGateDataSetIndex = _Serializer.HasAttribute("J") ? _Serializer.GetAttribute("J") : null;

            item.Angle = 0d;
            if (_Serializer.HasAttribute("L"))
            {
                item.Angle = double.Parse(_Serializer.GetAttribute("L"), CultureInfo.InvariantCulture);
            }

            GateEnum("U", item);

            // Zoom and angle are reset to 0 before the optional attribute is applied, so values
            // left on the gate object do not survive.
            item.Zoom = 0d;
            if (_Serializer.HasAttribute("Z"))
            {
                item.Zoom = double.Parse(_Serializer.GetAttribute("Z"), CultureInfo.InvariantCulture);
            }

            _Serializer.ReadStartElement(tag);

            // Axes are read before coefficients, expression, offsets and points; that order
            // follows the stored child elements.
            Element("A", item.Axes, "A", GateAxis, a => a.Clear());

            // Coefficients are cleared even when the element is absent, because the optional
            // `Coefficients` element may be missing.
            item.Coefficients.Clear();
            if (_Serializer.IsStartElement("Coefficients"))
            {
                Element(
                    "Coefficients", item.Coefficients, "Coefficient", GateCoefficientListItem);
            }

            if (_Serializer.IncludeAppState)
            {
                item.EngineID = NullableInt("EngineID");
            }

            // A missing expression element is stored as an empty string, not null.
            item.ExpressionText = String("ExpressionText") ?? string.Empty;
            item.LabelOffset = GateOffset("LabelOffset");
            item.Offset = GateOffset("Offset");

            item.Points.Clear();
            // Points are cleared just above, so the gate holds exactly the points in the stream.
            Element("P", item.Points, GatePointList);

            // An input gate is recorded only when both attributes exist and the index parses;
            // otherwise the gate keeps no input gate.
            if (inputGateName != null && inputGateDataSetIndex != null)
            {
                var index = 0;
                if (Invariant.TryParse(inputGateDataSetIndex, out index))
                {
                    input[item] = new object[] { inputGateName, index };
                }
            }

            order.Add(item);

            _Serializer.ReadEndElement();

            if (!_Serializer.IncludeAppState)
            {
                item.IsSelected = false;
            }
        }

        /// <summary>
        /// 'C', 'N', 'G' and 'T' select count, none, percent gated and percent total. Other letters
        /// leave the statistic unchanged.
        /// </summary>
        private void GateEnum(string tag, Gate value)
        {
            var text = _Serializer.GetAttribute(tag);

            if (text.Length >= 1)
            {
                switch (text[0])
                {
                    case 'C':
                        value.GateStatistics = GateStatistics.Count;
                        return;
                    case 'N':
                        value.GateStatistics = GateStatistics.None;
                        return;
                    case 'G':
                        value.GateStatistics = GateStatistics.PercentGated;
                        return;
                    case 'T':
                        value.GateStatistics = GateStatistics.PercentTotal;
                        return;
                }
            }
        }

        /// <summary>
        /// Appends a previously loaded gate to the history, found by data set index `J` and name
        /// `G`. The element is consumed only on the lookup path, and anything unresolved throws.
        /// </summary>
        private void GateHistoryListItem(string tag, GateHistoryList value)
        {
            Gate item = null;

            if (_Serializer.HasAttribute("G") && _Serializer.HasAttribute("J"))
            {
                var gateName = _Serializer.GetAttribute("G");
                var dataSetIndex = _Serializer.GetAttribute("J");

                var index = 0;
                if (Invariant.TryParse(dataSetIndex, out index))
                {
                    var reference = value.Owner.DataSetRefs.Find(index);
                    if (reference != null)
                    {
                        item = value.Owner.Gates.Find(reference, gateName);
                        _Serializer.ReadStartElement(tag);
                    }
                }
            }

            if (item == null)
            {
                throw new NotSupportedException("cannot find a valid linked gate");
            }

            value.AddAtEnd(item);
        }

        /// <summary>
        /// An absent or empty offset element gives `PointM.Default`; otherwise the text is parsed
        /// as "x,y".
        /// </summary>
        private PointM GateOffset(string tag)
        {
            var text = String(tag);

            return string.IsNullOrEmpty(text) ? SELRODEX.Kaluza.Model.PointM.Default : PointM(text);
        }

        /// <summary>
        /// Each `P` child holds its point in the `O` attribute, read before the empty element is
        /// consumed.
        /// </summary>
        private void GatePointList(GatePointList value)
        {
            while (_Serializer.IsStartElement("P"))
            {
                var text = _Serializer.GetAttribute("O");
                value.Add(PointM(text));
                _Serializer.ReadStartElement("P");
            }
        }

        /// <summary>
        /// Loads every gate in three passes. The first creates each gate from its one-letter
        /// element (B, E, L, P, F, Q, S, R). The second links input gates, now that all gates
        /// exist. The third moves each gate to the end of its data set's list in read order.
        /// </summary>
        private void Gates(string tag, GateList value)
        {
            var input = new Dictionary<Gate, object[]>();
            var order = new List<Gate>();

            value.Clear();

            Element(
                tag,
                TagHandler.Add(
                    "B", a => Gate(a, value, (d, n) => value.AddBooleanGate(d, n), input, order)),
                TagHandler.Add(
                    "E", a => Gate(a, value, (d, n) => value.AddEllipticalGate(d, n), input, order)),
                TagHandler.Add(
                    "L", a => Gate(a, value, (d, n) => value.AddLinearGate(d, n), input, order)),
                TagHandler.Add(
                    "P", a => Gate(a, value, (d, n) => value.AddPolygonalGate(d, n), input, order)),
                TagHandler.Add(
                    "F", a => Gate(a, value, (d, n) => value.AddRadarEllipticalGate(d, n), input, order)),
                TagHandler.Add(
                    "Q", a => Gate(a, value, (d, n) => value.AddRadarPolygonalGate(d, n), input, order)),
                TagHandler.Add(
                    "S", a => Gate(a, value, (d, n) => value.AddRadarRectangularGate(d, n), input, order)),
                TagHandler.Add(
                    "R", a => Gate(a, value, (d, n) => value.AddRectangularGate(d, n), input, order)));

            // Input gates are resolved only after all gates are created, so a gate may name an
            // input gate that appears later in the stream. A reference that still cannot be found
            // throws.
            foreach (var i in input)
            {
                var item = i.Key;
                var coords = i.Value;
                if (coords != null)
                {
                    var name = (string)coords[0];
                    var index = (int)coords[1];
                    item.InputGate = item.Owner.Find(item.Protocol.DataSetRefs.Find(index), name);
                    if (item.InputGate == null)
                    {
                        throw new NotSupportedException("input gate not found in collection");
                    }
                }
            }

            // Moving each gate to the end in read order rebuilds the stored sequence within each
            // data set reference, whatever order `Add` produced.
            foreach (var item in order)
            {
                value.MoveToEnd(item.DataSetRef, value.IndexOf(item));
            }
        }

        /// <summary>
        /// Parses element text as a GUID; absent or malformed text makes the constructor throw.
        /// </summary>
        private Guid Guid(string tag)
        {
            return new Guid(String(tag));
        }

        /// <summary>
        /// A hinged constraint is made of four polygonal gates; a corner that resolves to any other
        /// gate type is rejected.
        /// </summary>
        private void HingedGateConstraint(string tag, GateConstraintCollection value)
        {
            FourPartConstraint<PolygonalGate>(
                tag,
                value,
                (ll, lr, ul, ur) => value.AddHinged(ll, lr, ul, ur));
        }

        /// <summary>
        /// Loads a histogram. The data set, input gate and statistics bit field come from
        /// attributes; annotations, visible gates, formats, the X axis and Y limits come from child
        /// elements in that order.
        /// </summary>
        private void HistogramPlotSheetItem(string tag, HistogramPlotSheetItem value)
        {
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            value.DataSetRef = DataSetRef("D", value.Protocol);
            value.InputGate = InputGate("J", "G", value.Protocol);
            // `P` holds the statistics bit field in hexadecimal, separate from the item's own `F`
            // bit field.
            value.Statistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("P"), 16);

            HistogramPlotSheetItemEnum("U", value);

            _Serializer.ReadStartElement(tag);

            Element(
                "A",
                value.Annotations,
                "A",
                Annotation,
                a => a.Clear());

            value.AxisFormat.Canonical = String("AM");

            Element(
                "G",
                value.VisibleGates,
                "Gate",
                PlotGateListItem,
                a => a.Clear());

            value.Title = String("T");
            value.TitleFormat.Canonical = String("TM");
            value.TextFormat.Canonical = String("TextM");

            // `PlotAxis` reads the `X` element's attributes and then consumes the element as the
            // axis label.
            PlotAxis("X", value.Axis);

            value.YAxisMaximum = Double("YAxisMaximum");
            value.YAxisMinimum = Double("YAxisMinimum");

            _Serializer.ReadEndElement();

            if (!_Serializer.IncludeAppState)
            {
                value.IsSelected = false;
            }
        }

        /// <summary>
        /// The first character selects the color mode and the second the Y-axis bin scale. For
        /// example, "DP" gives `Density` and `Percent`.
        /// </summary>
        private void HistogramPlotSheetItemEnum(string tag, HistogramPlotSheetItem value)
        {
            var text = _Serializer.GetAttribute(tag);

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
        /// Loads an image item. The optional `Data` element, when present, finds the cached image
        /// file.
        /// </summary>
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
            }
        }

        /// <summary>
        /// The session and name are child elements here, unlike the attributes that data segments
        /// use. Without a `Name` element, no cache item is attached.
        /// </summary>
        private void ImageSheetItemData(ImageSheetItem value)
        {
            var session = System.Guid.Empty;

            if (_Serializer.IsStartElement("Session"))
            {
                session = new Guid(String("Session"));
            }

            var cache = _Serializer.Cache;

            if (session != System.Guid.Empty)
            {
                // A session id whose cache cannot be found stops the load with
                // `OriginalImageNotAvailable`.
                cache = FileCache.FindCache(session);

                if (cache == null)
                {
                    throw new KaluzaException(ModelMessages.OriginalImageNotAvailable());
                }
            }

            if (_Serializer.IsStartElement("Name"))
            {
                // The image is found in the chosen cache, copied into the serializer's cache, and
                // registered with the serializer.
                value.CacheItem = _Serializer.Cache.AcquireCopy(cache.Find(String("Name")));
                _Serializer.AddCacheItem(value.CacheItem);
            }
        }

        /// <summary>
        /// 'F' selects fit and 'M' selects keeping the aspect ratio. Other letters keep the current
        /// style.
        /// </summary>
        private void ImageSheetItemEnum(string tag, ImageSheetItem value)
        {
            var text = _Serializer.GetAttribute(tag);

            if (text.Length >= 1)
            {
                switch (text[0])
                {
                    case 'F':
                        value.FitStyle = FitStyle.Fit;
                        return;
                    case 'M':
                        value.FitStyle = FitStyle.MaintainAspectRatio;
                        return;
                }
            }
        }

        /// <summary>
        /// Loads an information table item: formats, alternating row colors, then the rows.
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
            value.EvenColor = ColorPattern(String("EvenColor"));
            value.OddColor = ColorPattern(String("OddColor"));

            // The item itself serves as the collection: its rows are cleared, then each `Row`
            // element adds one row.
            Element(
                "Rows",
                value,
                "Row",
                InformationSheetItemRow,
                a => a.Clear());

            _Serializer.ReadEndElement();

            if (!_Serializer.IncludeAppState)
            {
                value.IsSelected = false;
            }
        }

        /// <summary>
        /// Reads a label and a value, then passes both through `ConvertFormula` before adding the
        /// row. Conversion happens after the end element, so the reader has already left the row.
        /// </summary>
        private void InformationSheetItemRow(string tag, InformationSheetItem item)
        {
            _Serializer.ReadStartElement(tag);
            var label = String("Label");
            var value = String("Value");
            _Serializer.ReadEndElement();

            label = _ConvertInformationItemContext.ConvertFormula(label);
            value = _ConvertInformationItemContext.ConvertFormula(value);
            
            item.AddRow(label, value);
        }

        /// <summary>
        /// Returns null when either attribute is missing or the index does not parse. Throws when
        /// the attributes are valid but no gate matches, so a stated input gate is never silently
        /// dropped.
        /// </summary>
        private Gate InputGate(string ds, string name, Protocol protocol)
        {
            Gate value = null;

            if (_Serializer.HasAttribute(ds) && _Serializer.HasAttribute(name))
            {
                var dataSetIndex = _Serializer.GetAttribute(ds);
                var gateName = _Serializer.GetAttribute(name);

                var index = 0;
                if (Invariant.TryParse(dataSetIndex, out index))
                {
                    value = protocol.Gates.Find(protocol.DataSetRefs.Find(index), gateName);
                    if (value == null)
                    {
                        throw new NotSupportedException("cannot find input gate");
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Element text as an invariant-culture integer; an absent element throws.
        /// </summary>
        private int Int(string tag)
        {
            return int.Parse(String(tag), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads an optional list of `A` entries, each giving a column index in attribute `B` and a
        /// value in its text. For example, &lt;A B="3"&gt;0.5&lt;/A&gt; calls `set(3, 0.5)`. Absent
        /// and empty lists call nothing.
        /// </summary>
        private void IntDoublePairs(string tag, Action<int, double> set)
        {
            if (!_Serializer.IsStartElement(tag))
            {
                return;
            }

            var isEmptyElement = _Serializer.IsEmptyElement;
            _Serializer.ReadStartElement(tag);

            if (isEmptyElement)
            {
                return;
            }

            while (_Serializer.IsStartElement("A"))
            {
                // The attribute must be read before `Double("A")` consumes the entry and moves the
                // reader to the next one.
                var index = _Serializer.GetIntAttribute("B");
                set(index, Double("A"));
            }

            _Serializer.ReadEndElement();
        }

        /// <summary>
        /// Creates a linear-scale measurement from the name, an optional unit, a display range and
        /// an offset. A non-empty `K` replaces the description.
        /// </summary>
        private void LinearScale(string tag, Protocol value)
        {
            var constraint = _Serializer.GetAttribute("K");
            var reference = _Serializer.GetAttribute("N");
            var unit = _Serializer.HasAttribute("S") ? _Serializer.GetAttribute("S") : null;

            _Serializer.ReadStartElement(tag);

            var displayRange = Double("DisplayRange");
            var offset = Double("Offset");

            _Serializer.ReadEndElement();

            var measurement =
                LoadUtilities.MeasurementFromLinearScale(
                    value, reference, unit, displayRange, offset);

            if (!string.IsNullOrEmpty(constraint))
            {
                measurement.SetDescriptionCore(constraint);
            }
        }

        /// <summary>
        /// Reads the gates of a linked constraint in order. The first two create the constraint and
        /// each later one is linked to it, so at least two gates are required.
        /// </summary>
        private void LinkedGateConstraint(string tag, GateConstraintCollection value)
        {
            var gates = new List<Gate>();

            Element(tag, TagHandler.Add("Gate", a => gates.Add(LinkedGateMember(a, value))));

            if (gates.Count < 2)
            {
                throw new NotSupportedException("linked gate constraint must contain at least two gates");
            }

            var item = value.AddLinkedGateConstraint(gates[0], gates[1]);

            for (var j = 2; j < gates.Count; j++)
            {
                item.Link(gates[j]);
            }
        }

        /// <summary>
        /// Finds a gate by data set index `J` and name `G`. It consumes the element only on the
        /// lookup path and throws when the attributes are missing, the index does not parse, or the
        /// reference is unknown.
        /// </summary>
        private Gate LinkedGateMember(string tag, GateConstraintCollection value)
        {
            if (_Serializer.HasAttribute("G") && _Serializer.HasAttribute("J"))
            {
                var gateName = _Serializer.GetAttribute("G");
                var dataSetIndex = _Serializer.GetAttribute("J");

                var index = 0;
                if (Invariant.TryParse(dataSetIndex, out index))
                {
                    var reference = value.Owner.DataSetRefs.Find(index);
                    if (reference != null)
                    {
                        var item = value.Owner.Gates.Find(reference, gateName);
                        _Serializer.ReadStartElement(tag);
                        return item;
                    }
                }
            }

            throw new NotSupportedException("cannot find a valid linked gate");
        }

        /// <summary>
        /// Same pattern as linked gate constraints, applied to sheet items, with at least two nodes
        /// required.
        /// </summary>
        private void LinkedSheetItemConstraint(string tag, SheetItemConstraintCollection value)
        {
            var sheets = new List<SheetItem>();

            Element(tag, TagHandler.Add("Node", a => sheets.Add(LinkedSheetItemMember(a, value))));

            if (sheets.Count < 2)
            {
                throw new NotSupportedException("linked sheet item constraint must contain at least two sheet items");
            }

            var item = value.AddLinkedSheetItemConstraint(sheets[0], sheets[1]);

            for (var j = 2; j < sheets.Count; j++)
            {
                item.Link(sheets[j]);
            }
        }

        /// <summary>
        /// The `Node` element's text is the node id, so sheets must already be loaded when
        /// sheet-item constraints are read.
        /// </summary>
        private SheetItem LinkedSheetItemMember(string tag, SheetItemConstraintCollection value)
        {
            var node = value.Owner.Sheets.FindNode(Int(tag));
            if (node == null)
            {
                throw new NotSupportedException("cannot find node");
            }
            return node.Item;
        }

        /// <summary>
        /// Like `LinearScale`, but the element carries the number of decades instead of an offset.
        /// </summary>
        private void LogScale(string tag, Protocol value)
        {
            var constraint = _Serializer.GetAttribute("K");
            var reference = _Serializer.GetAttribute("N");
            var unit = _Serializer.HasAttribute("S") ? _Serializer.GetAttribute("S") : null;

            _Serializer.ReadStartElement(tag);

            var decades = Double("Decades");
            var displayRange = Double("DisplayRange");

            _Serializer.ReadEndElement();

            var measurement =
                LoadUtilities.MeasurementFromLogScale(
                    value, reference, unit, displayRange, decades);

            if (!string.IsNullOrEmpty(constraint))
            {
                measurement.SetDescriptionCore(constraint);
            }
        }

        /// <summary>
        /// Logicle measurements add a width to the decades and display range.
        /// </summary>
        private void LogicleScale(string tag, Protocol value)
        {
            var constraint = _Serializer.GetAttribute("K");
            var reference = _Serializer.GetAttribute("N");
            var unit = _Serializer.HasAttribute("S") ? _Serializer.GetAttribute("S") : null;

            _Serializer.ReadStartElement(tag);

            var decades = Double("Decades");
            var displayRange = Double("DisplayRange");
            var width = Double("Width");

            _Serializer.ReadEndElement();

            var measurement =
                LoadUtilities.MeasurementFromLogicleScale(
                    value, reference, unit, displayRange, decades, width);

            if (!string.IsNullOrEmpty(constraint))
            {
                measurement.SetDescriptionCore(constraint);
            }
        }

        /// <summary>
        /// One metadata entry: `Key` then `Value`, stored through the collection's indexer.
        /// </summary>
        private void Metadata(MetadataCollection value)
        {
            var key = String("Key");
            var text = String("Value");
            value[key] = text;
        }

        /// <summary>
        /// Enters an `Entry` element, reads its key and value, and leaves it; an empty element adds
        /// nothing.
        /// </summary>
        private void MetadataCollectionItem(string tag, MetadataCollection value)
        {
            Element(tag, value, Metadata);
        }

        /// <summary>
        /// 'R' and 'S' select normalization by a reference data set or a reference series; anything
        /// else means none.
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
            }

            return CorrelationNormalizationMethod.None;
        }

        /// <summary>
        /// The first character is the pattern and the rest is a hexadecimal color. Null or empty
        /// input gives null, while an unknown pattern letter throws `NotSupportedException`.
        /// </summary>
        private static ColorPattern? NullableColorPattern(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            var pattern = default(Pattern);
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

            // A pattern letter with no digits gives color 0. For example, "H1A" gives a hatch
            // pattern with color 26, and "S" gives a solid pattern with color 0.
            var color = value.Length > 1 ? Convert.ToInt32(value.Substring(1), 16) : 0;

            return new ColorPattern
            {
                Color = color,
                Pattern = pattern
            };
        }

        /// <summary>
        /// Absent and empty elements both give null instead of throwing.
        /// </summary>
        private double? NullableDouble(string tag)
        {
            var text = String(tag);

            return string.IsNullOrEmpty(text) ? null : double.Parse(text, CultureInfo.InvariantCulture)
                       as double?;
        }

        private int? NullableInt(string tag)
        {
            var text = String(tag);

            return string.IsNullOrEmpty(text) ? null : int.Parse(text, CultureInfo.InvariantCulture)
                       as int?;
        }

        /// <summary>
        /// Appends an overlay layer whose measurement, named in `T`, is added to the protocol when
        /// the protocol lacks it.
        /// </summary>
        private void OverlayLayer(string tag, OverlayLayerCollection value)
        {
            string transform = null;
            var scale = Scale.Unknown;

            if (_Serializer.HasAttribute("T"))
            {
                var temp = _Serializer.GetAttribute("T");
                if (temp != null)
                {
                    transform = LoadUtilities.FindMeasurementName(temp);
                    scale = LoadUtilities.FindMeasurementScale(temp);
                }
            }

            var item = value.Add();

            item.Scale = scale;
            item.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            // The data set reference is resolved through the new layer's protocol, while the input
            // gate is looked up through the collection's protocol.
            item.DataSetRef = DataSetRef("D", item.Protocol);
            item.InputGate = InputGate("J", "G", value.Protocol);

            if (transform != null)
            {
                // A missing measurement is added to the protocol before the lookup, so the indexer
                // below finds it.
                if (!item.DataSetRef.Protocol.Measurements.Contains(transform))
                {
                    item.DataSetRef.Protocol.AddMeasurement(transform);
                }
                item.Measurement = item.DataSetRef.Protocol.Measurements[transform];
            }

            _Serializer.ReadStartElement(tag);

            item.Title = String("T");
            item.FillColor = ColorPattern(String("FillColor"));

            _Serializer.ReadEndElement();
        }

        /// <summary>
        /// Appends a named overlay marker and reads its label offset, X range and Y position.
        /// </summary>
        private void OverlayMarker(string tag, OverlayMarkerCollection value)
        {
            var name = _Serializer.GetAttribute("N");
            var item = value.Add(name);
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
        /// Loads an overlay plot. It reads three hexadecimal bit fields, then annotations, formats,
        /// alpha, markers, layers, axis label and Y limits.
        /// </summary>
        private void OverlaySheetItem(string tag, OverlaySheetItem value)
        {
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            value.Statistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("P"), 16);
            value.ScaleStatistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("R"), 16);

            OverlaySheetItemEnum("U", value);

            _Serializer.ReadStartElement(tag);

            Element(
                "A",
                value.Annotations,
                "A",
                Annotation,
                a => a.Clear());

            value.AxisFormat.Canonical = String("AM");
            value.Title = String("T");
            value.TitleFormat.Canonical = String("TM");
            value.TextFormat.Canonical = String("TextM");

            // Alpha is stored as a byte, so only 0 to 255 parse.
            value.Alpha = Byte("Alpha");
            Element(
                "Markers",
                value.Markers,
                "Marker",
                OverlayMarker,
                a => a.Clear());

            Element(
                "OverlayLayers",
                value.OverlayLayers,
                "Layer",
                OverlayLayer,
                a => a.Clear());

            value.XAxisLabel = String("XAxisLabel");
            value.YAxisMaximum = Double("YAxisMaximum");
            value.YAxisMinimum = Double("YAxisMinimum");

            _Serializer.ReadEndElement();

            if (!_Serializer.IncludeAppState)
            {
                value.IsSelected = false;
            }
        }

        /// <summary>
        /// Only the first character is used, as the Y-axis bin scale.
        /// </summary>
        private void OverlaySheetItemEnum(string tag, OverlaySheetItem value)
        {
            var text = _Serializer.GetAttribute(tag);

            if (text.Length >= 1)
            {
                value.YAxisScale = BinScaleEnum(text[0]);
            }
        }

        /// <summary>
        /// Page number item: the same formats as the other sheet items, plus a one-letter page
        /// number format.
        /// </summary>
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
            }
        }

        /// <summary>
        /// 'C', 'L' and 'S' select current page only, long and short. Other letters keep the
        /// current format.
        /// </summary>
        private void PageNumberSheetItemEnum(string tag, PageNumberSheetItem value)
        {
            var text = _Serializer.GetAttribute(tag);

            if (text.Length >= 1)
            {
                switch (text[0])
                {
                    case 'C':
                        value.PageNumberFormat = PageNumberFormat.CurrentPageOnly;
                        return;
                    case 'L':
                        value.PageNumberFormat = PageNumberFormat.Long;
                        return;
                    case 'S':
                        value.PageNumberFormat = PageNumberFormat.Short;
                        return;
                }
            }
        }

        /// <summary>
        /// Fills an axis from the current element's attributes, then consumes that element as the
        /// axis label.
        /// </summary>
        private void PlotAxis(string tag, IPlotAxis value)
        {
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            value.Statistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("R"), 16);

            if (_Serializer.HasAttribute("T"))
            {
                var temp = _Serializer.GetAttribute("T");
                if (temp != null)
                {
                    value.Scale = LoadUtilities.FindMeasurementScale(temp);
                    value.MeasurementName = LoadUtilities.FindMeasurementName(temp);
                }
            }

            // `W` holds "min;max", so "0;1024" gives a minimum of 0 and a maximum of 1024. A value
            // without a semicolon sets only the minimum.
            var chunks = _Serializer.GetAttribute("W").Split(';');
            if (chunks.Length >= 1)
            {
                value.Minimum = double.Parse(chunks[0], CultureInfo.InvariantCulture);
            }

            if (chunks.Length >= 2)
            {
                value.Maximum = double.Parse(chunks[1], CultureInfo.InvariantCulture);
            }

            value.Label = String(tag);
        }

        /// <summary>
        /// Adds a visible gate found by index `J` and name `G`. Unlike `InputGate`, it skips an
        /// unresolved gate without throwing, and it always consumes the element.
        /// </summary>
        private void PlotGateListItem(string tag, IPlotGateList value)
        {
            if (_Serializer.HasAttribute("J") && _Serializer.HasAttribute("G"))
            {
                var dataSetIndex = _Serializer.GetAttribute("J");
                var gateName = _Serializer.GetAttribute("G");

                var index = 0;
                if (Invariant.TryParse(dataSetIndex, out index))
                {
                    var item = value.Protocol.Gates.Find(value.Protocol.DataSetRefs.Find(index), gateName);
                    if (item != null)
                    {
                        value.Add(item);
                    }
                }
            }

            _Serializer.ReadStartElement(tag);
        }

        /// <summary>
        /// Creates a plot sheet with its stored id and name, then reads its zoom, scroll position
        /// and nodes. Anchor and maximized node are set last, because they are looked up among the
        /// loaded nodes.
        /// </summary>
        private void PlotSheet(string tag, SheetList value)
        {
            var sheetId = _Serializer.GetIntAttribute("I");
            var sheetName = _Serializer.GetAttribute("N");
            var item = value.AddNewPlotSheet(sheetId, sheetName);

            // -1 marks "no anchor". The anchor is kept only when the stream carries application
            // state.
            var anchor = _Serializer.IncludeAppState && _Serializer.HasAttribute("A")
                             ? _Serializer.GetIntAttribute("A")
                             : -1;

            PlotSheetEnum("U", item);

            var zoom = _Serializer.GetIntAttribute("Z");
            var maximize = _Serializer.IncludeAppState && _Serializer.HasAttribute("MaximizedNode")
                               ? _Serializer.GetIntAttribute("MaximizedNode")
                               : -1;

            // Sampled before `ReadStartElement`; an empty sheet has no children and no end tag.
            var empty = _Serializer.IsEmptyElement;

            _Serializer.ReadStartElement(tag);

            // The zoom is clamped to the sheet limits before it is applied, and even an empty
            // sheet gets it.
            Zoom(item, zoom);

            if (!empty)
            {
                item.ScrollPosition = Point("ScrollPosition");

                // Reads consecutive `Node` elements, each appended to the sheet as it is read.
                Collection(
                    TagHandler.Add("Node", a => SheetItemNode(a, item, b => item.AppendNode(b))));

                _Serializer.ReadEndElement();
            }

            if (anchor >= 0)
            {
                item.AnchorPoint = item.FindNode(anchor);
            }

            if (maximize >= 0)
            {
                item.MaximizedNode = item.FindNode(maximize);
            }
        }

        /// <summary>
        /// 'F' groups freeform and 'D' groups by data set. Other letters keep the current mode.
        /// </summary>
        private void PlotSheetEnum(string tag, PlotSheet value)
        {
            var text = _Serializer.GetAttribute(tag);

            if (text.Length >= 1)
            {
                switch (text[0])
                {
                    case 'F':
                        value.GroupingMode = GroupingMode.Freeform;
                        return;
                    case 'D':
                        value.GroupingMode = GroupingMode.DataSet;
                        return;
                }
            }
        }

        /// <summary>
        /// Splits on at most three parts, so "2.5,-1" gives (2.5, -1), while "1,2,3" or text
        /// without a comma gives `PointM.Default`. Null text makes `Split` throw.
        /// </summary>
        private static PointM PointM(string value)
        {
            var chunks = value.Split(new[] { ',' }, 3);
            if (chunks.Length == 2)
            {
                return new PointM(
                    double.Parse(chunks[0], CultureInfo.InvariantCulture),
                    double.Parse(chunks[1], CultureInfo.InvariantCulture));
            }

            return SELRODEX.Kaluza.Model.PointM.Default;
        }

        /// <summary>
        /// `Point` reads the element text and parses it with `PointM`.
        /// </summary>
        private PointM Point(string tag)
        {
            var text = String(tag);

            return PointM(text);
        }

        /// <summary>
        /// Loads a protocol. The legacy scale mode is set and the measurement cache cleared first.
        /// Transformations are loaded before the gates that refer to them, gates before constraints
        /// and history, and sheets before sheet-item constraints.
        /// </summary>
        private void Protocol(string tag, Protocol value)
        {
            value.Version = _Serializer.Version;
            LoadUtilities.SetProtocolMode(value, ScaleModeType.Legacy);
            // The measurement cache is cleared before and after the protocol, so no lookup is
            // shared between protocols.
            LoadUtilities.ClearMeasurementCache();

            value.Name = _Serializer.GetAttribute("N");

            _Serializer.ReadStartElement(tag);

            value.DefaultEventColor = ColorPattern(String("DefaultEventColor"));

            // Advances the reader past this element so that `Transformations` comes next.
            String("IsCompensationLinked");

            Transformations("Transformations", value);

            // Gates, constraints, history and sheets are read only when the owner three levels up
            // is null. Otherwise the same five elements are skipped, so the reader still reaches
            // the protocol end.
            if (value.Owner.Owner.Owner == null)
            {
                Gates("Gates", value.Gates);
                GateConstraints("GateConstraints", value.GateConstraints);

                Element(
                    "GateHistory",
                    value.GateHistory,
                    "Gate",
                    GateHistoryListItem,
                    a => a.Clear());

                SheetList("Sheets", value.Sheets);
                SheetItemConstraintCollection(
                    "SheetItemConstraints", value.SheetItemConstraints);
            }
            else
            {
                _Serializer.SkipElement("Gates");
                _Serializer.SkipElement("GateConstraints");
                _Serializer.SkipElement("GateHistory");
                _Serializer.SkipElement("Sheets");
                _Serializer.SkipElement("SheetItemConstraints");
            }

            _Serializer.ReadEndElement();

            LoadUtilities.ClearMeasurementCache();
        }

        /// <summary>
        /// A quadrant is made of four rectangular gates and is checked the same way as a hinged
        /// constraint.
        /// </summary>
        private void QuadrantGateConstraint(string tag, GateConstraintCollection value)
        {
            FourPartConstraint<RectangularGate>(
                tag,
                value,
                (ll, lr, ul, ur) => value.AddQuadrant(ll, lr, ul, ur));
        }

        /// <summary>
        /// Adds a radar axis. Its `T` attribute is required and names a measurement and scale, and
        /// `H` and `L` are required numbers: length and angle.
        /// </summary>
        private void RadarPlotAxis(string tag, RadarPlotAxisCollection value)
        {
            var temp = _Serializer.GetAttribute("T");
            if (temp == null)
            {
                throw new NotSupportedException("Radar plot axes must specify transformation");
            }
            var transform = LoadUtilities.FindMeasurementName(temp);
            var scale = LoadUtilities.FindMeasurementScale(temp);
            // The measurement is taken from the protocol by name, so transformations must already
            // be loaded.
            var item = value.Add(value.Protocol.Measurements[transform], scale);

            item.Length = double.Parse(
                _Serializer.GetAttribute("H"), CultureInfo.InvariantCulture);
            item.Angle = double.Parse(_Serializer.GetAttribute("L"), CultureInfo.InvariantCulture);

            _Serializer.ReadStartElement(tag);

            item.IsAnimating = Boolean("IsAnimating");
            item.Label = String("Label");

            _Serializer.ReadEndElement();
        }

        /// <summary>
        /// Loads a radar plot. It reads attributes, including a required `Z` zoom, then
        /// annotations, visible gates, formats, animation rate, axes and origin.
        /// </summary>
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

            Element(
                "A",
                value.Annotations,
                "A",
                Annotation,
                a => a.Clear());

            value.AxisFormat.Canonical = String("AM");

            Element(
                "G",
                value.VisibleGates,
                "Gate",
                PlotGateListItem,
                a => a.Clear());

            value.Title = String("T");
            value.TitleFormat.Canonical = String("TM");
            value.TextFormat.Canonical = String("TextM");

            value.AnimationRate = Double("AnimationRate");

            Element(
                "Axes",
                value.Axes,
                "Axis",
                RadarPlotAxis,
                a => a.Clear());

            value.Origin = Point("Origin");

            _Serializer.ReadEndElement();

            if (!_Serializer.IncludeAppState)
            {
                value.IsSelected = false;
            }
        }

        /// <summary>
        /// The first character is the color mode and the second the image size, '7' to 'B' for 128
        /// to 2048. For example, "E9" gives `Event` and `Size512`.
        /// </summary>
        private void RadarPlotSheetItemEnum(string tag, RadarPlotSheetItem value)
        {
            var text = _Serializer.GetAttribute(tag);

            if (text.Length >= 1)
            {
                switch (text[0])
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

            if (text.Length >= 2)
            {
                switch (text[1])
                {
                    case '7':
                        value.ImageSize = ImageSize.Size128;
                        return;
                    case '8':
                        value.ImageSize = ImageSize.Size256;
                        return;
                    case '9':
                        value.ImageSize = ImageSize.Size512;
                        return;
                    case 'A':
                        value.ImageSize = ImageSize.Size1024;
                        return;
                    case 'B':
                        value.ImageSize = ImageSize.Size2048;
                        return;
                }
            }
        }

        /// <summary>
        /// Like `PlotSheet`, but it also reads margins, page size and grid, has no maximized node,
        /// and accepts both `Node` and `MasterNode` children.
        /// </summary>
        private void ReportSheet(string tag, SheetList value)
        {
            var sheetId = _Serializer.GetIntAttribute("I");
            var sheetName = _Serializer.GetAttribute("N");
            var item = value.AddNewReportSheet(sheetId, sheetName);

            var anchor = _Serializer.IncludeAppState && _Serializer.HasAttribute("A")
                             ? _Serializer.GetIntAttribute("A")
                             : -1;

            ReportSheetEnum("U", item);

            var zoom = _Serializer.GetIntAttribute("Z");

            var empty = _Serializer.IsEmptyElement;

            _Serializer.ReadStartElement(tag);

            Zoom(item, zoom);

            if (!empty)
            {
                item.BottomMargin = Double("BottomMargin");
                item.LeftMargin = Double("LeftMargin");
                item.PageSize = SizeM("PageSize");
                item.RightMargin = Double("RightMargin");
                item.ScrollPosition = Point("ScrollPosition");
                item.ShowGrid = Boolean("ShowGrid");
                item.TopMargin = Double("TopMargin");

                // Regular and master nodes may be interleaved; each is appended to its own list as
                // it is read.
                Collection(
                    TagHandler.Add(
                        "Node", a => SheetItemNode(a, item, b => item.AppendNode(b))),
                    TagHandler.Add(
                        "MasterNode",
                        a => SheetItemNode(a, item, b => item.AppendMasterNode(b))));

                _Serializer.ReadEndElement();
            }

            if (anchor >= 0)
            {
                item.AnchorPoint = item.FindNode(anchor);
            }
        }

        /// <summary>
        /// 'L' selects landscape and 'P' portrait. Other letters keep the current orientation.
        /// </summary>
        private void ReportSheetEnum(string tag, ReportSheet value)
        {
            var text = _Serializer.GetAttribute(tag);

            if (text.Length >= 1)
            {
                switch (text[0])
                {
                    case 'L':
                        value.PageOrientation = PageOrientation.Landscape;
                        return;
                    case 'P':
                        value.PageOrientation = PageOrientation.Portrait;
                        return;
                }
            }
        }

        /// <summary>
        /// Loads a scatter plot. Color bands from `B` and the data set from `D` are read first,
        /// then the remaining attributes, and then the children in a fixed order ending with the X
        /// and Y axes.
        /// </summary>
        private void ScatterPlotSheetItem(string tag, ScatterPlotSheetItem value)
        {
            ColorBandList("B", value.ColorBands);

            value.DataSetRef = DataSetRef("D", value.Protocol);

            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            value.InputGate = InputGate("J", "G", value.Protocol);
            value.Statistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("P"), 16);

            ScatterPlotSheetItemEnum("U", value);

            _Serializer.ReadStartElement(tag);

            Element(
                "A",
                value.Annotations,
                "A",
                Annotation,
                a => a.Clear());

            value.AxisFormat.Canonical = String("AM");

            Element(
                "G",
                value.VisibleGates,
                "Gate",
                PlotGateListItem,
                a => a.Clear());

            value.Title = String("T");
            value.TitleFormat.Canonical = String("TM");
            value.TextFormat.Canonical = String("TextM");

            PlotAxis("X", value.XAxis);
            PlotAxis("Y", value.YAxis);

            _Serializer.ReadEndElement();

            if (!_Serializer.IncludeAppState)
            {
                value.IsSelected = false;
            }
        }

        /// <summary>
        /// The three characters are color mode, event display mode and image size. For example,
        /// "DOA" gives `Density`, `Outliers` and `Size1024`.
        /// </summary>
        private void ScatterPlotSheetItemEnum(string tag, ScatterPlotSheetItem value)
        {
            var text = _Serializer.GetAttribute(tag);

            if (text.Length >= 1)
            {
                switch (text[0])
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

            if (text.Length >= 2)
            {
                switch (text[1])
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

            if (text.Length >= 3)
            {
                switch (text[2])
                {
                    case '7':
                        value.ImageSize = ImageSize.Size128;
                        return;
                    case '8':
                        value.ImageSize = ImageSize.Size256;
                        return;
                    case '9':
                        value.ImageSize = ImageSize.Size512;
                        return;
                    case 'A':
                        value.ImageSize = ImageSize.Size1024;
                        return;
                    case 'B':
                        value.ImageSize = ImageSize.Size2048;
                        return;
                }
            }
        }

        /// <summary>
        /// Clears the constraints, then reads consecutive `Linked` children.
        /// </summary>
        private void SheetItemConstraintCollection(string tag, SheetItemConstraintCollection value)
        {
            value.Clear();

            Element(
                tag,
                TagHandler.Add<SheetItemConstraintCollection>(
                    "Linked", LinkedSheetItemConstraint, value));
        }

        /// <summary>
        /// Creates a node with the stored id, holding a placeholder text item, and appends it
        /// before its content is read. The child's one-letter tag then picks the real item type,
        /// which replaces the placeholder.
        /// </summary>
        private void SheetItemNode(string tag, Sheet sheet, Action<SheetItemNode> append)
        {
            var nodeId = _Serializer.GetIntAttribute("I");

            _Serializer.ReadStartElement(tag);

            var item = new SheetItemNode(sheet, nodeId, new TextSheetItem());
            append(item);

            // The letters are C correlation, D date/time, H histogram, M image, N information, O
            // overlay, P page number, R radar, S scatter, T statistics, X text and E tree plot.
            // Any other child throws `NotSupportedException`.
            if (_Serializer.IsStartElement("C"))
            {
                item.Item = new CorrelationSheetItem();
                CorrelationSheetItem("C", (CorrelationSheetItem)item.Item);
            }
            else if (_Serializer.IsStartElement("D"))
            {
                item.Item = new DateTimeSheetItem();
                DateTimeSheetItem("D", (DateTimeSheetItem)item.Item);
            }
            else if (_Serializer.IsStartElement("H"))
            {
                item.Item = new HistogramPlotSheetItem();
                HistogramPlotSheetItem("H", (HistogramPlotSheetItem)item.Item);
            }
            else if (_Serializer.IsStartElement("M"))
            {
                item.Item = new ImageSheetItem();
                ImageSheetItem("M", (ImageSheetItem)item.Item);
            }
            else if (_Serializer.IsStartElement("N"))
            {
                item.Item = new InformationSheetItem();
                InformationSheetItem("N", (InformationSheetItem)item.Item);
            }
            else if (_Serializer.IsStartElement("O"))
            {
                item.Item = new OverlaySheetItem();
                OverlaySheetItem("O", (OverlaySheetItem)item.Item);
            }
            else if (_Serializer.IsStartElement("P"))
            {
                item.Item = new PageNumberSheetItem();
                PageNumberSheetItem("P", (PageNumberSheetItem)item.Item);
            }
            else if (_Serializer.IsStartElement("R"))
            {
                item.Item = new RadarPlotSheetItem();
                RadarPlotSheetItem("R", (RadarPlotSheetItem)item.Item);
            }
            else if (_Serializer.IsStartElement("S"))
            {
                item.Item = new ScatterPlotSheetItem();
                ScatterPlotSheetItem("S", (ScatterPlotSheetItem)item.Item);
            }
            else if (_Serializer.IsStartElement("T"))
            {
                item.Item = new StatisticsSheetItem();
                StatisticsSheetItem("T", (StatisticsSheetItem)item.Item);
            }
            else if (_Serializer.IsStartElement("X"))
            {
                item.Item = new TextSheetItem();
                TextSheetItem("X", (TextSheetItem)item.Item);
            }
            else if (_Serializer.IsStartElement("E"))
            {
                item.Item = new TreePlotSheetItem();
                TreePlotSheetItem("E", (TreePlotSheetItem)item.Item);
            }
            else
            {
                throw new NotSupportedException();
            }

            // Closes the `Node` element after its single item element has been consumed.
            _Serializer.ReadEndElement();
        }

        /// <summary>
        /// Restores the next-id counter, reads plot and report sheets in any order, then selects a
        /// sheet by id once all sheets exist.
        /// </summary>
        private void SheetList(string tag, SheetList value)
        {
            value._NextID = _Serializer.GetIntAttribute("NextID");

            var selected = _Serializer.HasAttribute("SelectedSheet")
                               ? _Serializer.GetIntAttribute("SelectedSheet")
                               : -1;

            Element(
                tag,
                TagHandler.Add<SheetList>("PlotSheet", PlotSheet, value),
                TagHandler.Add<SheetList>("ReportSheet", ReportSheet, value));

            if (selected >= 0)
            {
                value.SelectedSheet = value.FindSheet(selected);
            }
        }

        /// <summary>
        /// `Height` must precede `Width` in the stream, because each read consumes one element.
        /// </summary>
        private SizeM SizeM(string tag)
        {
            _Serializer.ReadStartElement(tag);

            var height = Double("Height");
            var width = Double("Width");

            _Serializer.ReadEndElement();

            return new SizeM { Width = width, Height = height };
        }

        /// <summary>
        /// Reads `Cell` children in any order until an unknown element is reached.
        /// </summary>
        private void Spillover(string tag, Spillover value)
        {
            Element(tag, TagHandler.Add<Spillover>("Cell", SpilloverCell, value));
        }

        /// <summary>
        /// The row and column attributes are read before `Double(tag)` consumes the cell. For
        /// example, &lt;Cell Row="1" Column="2"&gt;0.05&lt;/Cell&gt; sets [1, 2] to 0.05.
        /// </summary>
        private void SpilloverCell(string tag, Spillover value)
        {
            var row = _Serializer.GetIntAttribute("Row");
            var column = _Serializer.GetIntAttribute("Column");

            value[row, column] = Double(tag);
        }

        /// <summary>
        /// Loads a statistics table: its data set and statistics bit field, its gates, its gate
        /// order code and its formats.
        /// </summary>
        private void StatisticsSheetItem(string tag, StatisticsSheetItem value)
        {
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            value.DataSetRef = DataSetRef("D", value.Protocol);
            value.Statistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("P"), 16);

            _Serializer.ReadStartElement(tag);

            value.AxisFormat.Canonical = String("AM");

            Element(
                "G",
                value.Gates,
                "Gate",
                PlotGateListItem,
                a => a.Clear());

            // "A", "C" and "H" select alphabetical, color precedence and hierarchical order. Any
            // other value, or a missing element, leaves the order unchanged.
            var text = String("O");
            switch (text)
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

            if (!_Serializer.IncludeAppState)
            {
                value.IsSelected = false;
            }
        }

        /// <summary>
        /// Returns null when the next element is not `tag`, an empty string for an empty element,
        /// and otherwise its text. Callers use the null case to detect absent elements.
        /// </summary>
        private string String(string tag)
        {
            string result = null;

            if (_Serializer.IsStartElement(tag))
            {
                result = string.Empty;
                // Must be read before `ReadStartElement`; an empty element has no end tag to
                // consume.
                var isEmptyElement = _Serializer.IsEmptyElement;
                _Serializer.ReadStartElement(tag);
                if (!isEmptyElement)
                {
                    result = _Serializer.ReadString();
                    _Serializer.ReadEndElement();
                }
            }

            return result;
        }

        /// <summary>
        /// Text item: the formats plus its own `Text` element.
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
            }
        }

        /// <summary>
        /// Registers measurements from column, linear, log and logicle entries in any order. When
        /// the owner has children, coefficients are then copied from this protocol into each
        /// child's protocol.
        /// </summary>
        private void Transformations(string tag, Protocol value)
        {
            Element(
                tag,
                TagHandler.Add<Protocol>("Column", ColumnTransformation, value),
                TagHandler.Add<Protocol>("Linear", LinearScale, value),
                TagHandler.Add<Protocol>("Log", LogScale, value),
                TagHandler.Add<Protocol>("Logicle", LogicleScale, value));

            // Children are read before their parent's protocol, so their protocols already exist
            // when this copy runs.
            if (value.Owner.Children.Count > 0)
            {
                var parent = value.Owner;
                foreach (var item in parent.Children)
                {
                    LoadUtilities.CopyMeasurementsCoefficientsOnly(value, item.Protocol);
                }
            }
        }

        /// <summary>
        /// Loads a tree plot. It reads attributes, then annotations, formats, classifier colors,
        /// branch gates, leaf gates and Y limits.
        /// </summary>
        private void TreePlotSheetItem(string tag, TreePlotSheetItem value)
        {
            value.CanonicalGeometry = _Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
            value.DataSetRef = DataSetRef("D", value.Protocol);
            value.InputGate = InputGate("J", "G", value.Protocol);
            value.Statistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("P"), 16);

            TreePlotSheetItemEnum("U", value);

            _Serializer.ReadStartElement(tag);

            Element(
                "A",
                value.Annotations,
                "A",
                Annotation,
                a => a.Clear());

            value.AxisFormat.Canonical = String("AM");
            value.Title = String("T");
            value.TitleFormat.Canonical = String("TM");
            value.TextFormat.Canonical = String("TextM");

            Element(
                "ClassifierColors",
                value.ClassifierColors,
                "Classifier",
                ColorPattern,
                a => a.Clear());

            Element(
                "BranchGates",
                value.BranchGates,
                "Gate",
                PlotGateListItem,
                a => a.Clear());

            Element(
                "LeafGates",
                value.LeafGates,
                "Gate",
                PlotGateListItem,
                a => a.Clear());

            value.YAxisMaximum = Double("YAxisMaximum");
            value.YAxisMinimum = Double("YAxisMinimum");

            _Serializer.ReadEndElement();

            if (!_Serializer.IncludeAppState)
            {
                value.IsSelected = false;
            }
        }

        /// <summary>
        /// Only the first character is used, as the Y-axis bin scale.
        /// </summary>
        private void TreePlotSheetItemEnum(string tag, TreePlotSheetItem value)
        {
            var text = _Serializer.GetAttribute(tag);

            if (text.Length >= 1)
            {
                value.YAxisScale = BinScaleEnum(text[0]);
            }
        }

        /// <summary>
        /// Appends a worklist entry and loads it inside one batch update. The steps run in order:
        /// flags, control number, optional file name and id, data set, child entries (recursively),
        /// protocol. The control number is stored only after the protocol.
        /// </summary>
        private void WorklistEntry(string tag, Worklist value)
        {
            var item = value.AppendNew();

            // The batch scope gathers the entry's changes under one sync reason and ends before
            // the control detectors are updated.
            using (item.StartBatchUpdate(SyncReason.WorklistEntryChanged))
            {
                item.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);

                WorklistEntryEnum("U", item);

                _Serializer.ReadStartElement(tag);

                // Read early, because of its place in the stream, but stored only after the
                // protocol exists.
                var controlNumber = Int("ControlNumber");

                if (_Serializer.IncludeAppState)
                {
                    item.FileName = String("FileName");
                }

                if (_Serializer.IncludeAppState)
                {
                    item.UniqueId = Guid("UniqueId");
                }

                // The data set comes before children and protocol, so the protocol's measurements
                // and gates can use its columns.
                DataSet("DataSet", item.DataSet);
                
                Element(
                    "Children",
                    item.Children,
                    "Entry",
                    WorklistEntry,
                    a => a.Clear());
                
                // Read after the children, so that `Transformations` can copy coefficients into
                // their protocols.
                Protocol("Protocol", item.Protocol);

                LoadUtilities.StoreControlNumber(item, controlNumber);

                _Serializer.ReadEndElement();
            }

            // Runs after the batch update has ended, once the stored control number is in place.
            LoadUtilities.UpdateControlDetectors(item);

            // Without application state, a freshly loaded entry is marked unmodified and
            // unselected.
            if (!_Serializer.IncludeAppState)
            {
                item.IsModified = false;
            }

            if (!_Serializer.IncludeAppState)
            {
                item.IsSelected = false;
            }
        }

        /// <summary>
        /// The three characters are compensation algorithm, component type and container type. For
        /// example, "GCP" gives `PositiveNegative`, `Control` and `Protocol`.
        /// </summary>
        private void WorklistEntryEnum(string tag, WorklistEntry value)
        {
            var text = _Serializer.GetAttribute(tag);

            if (text.Length >= 1)
            {
                switch (text[0])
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

            if (text.Length >= 2)
            {
                switch (text[1])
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

            if (text.Length >= 3)
            {
                switch (text[2])
                {
                    case 'C':
                        value.ContainerType = ContainerType.Compensation;
                        return;
                    case 'O':
                        value.ContainerType = ContainerType.Composite;
                        return;
                    case 'P':
                        value.ContainerType = ContainerType.Protocol;
                        return;
                }
            }
        }

        /// <summary>
        /// Clamps a stored zoom to the sheet's limits. A value below the minimum becomes
        /// `MinimumZoom`, and a value above the maximum becomes `MaximumZoom`.
        /// </summary>
        private static void Zoom(Sheet sheet, int value)
        {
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

        /// <summary>
        /// Reader shared by every method. It is set only in `Analysis`, so the helpers work only
        /// during that call.
        /// </summary>
        private Serializer _Serializer;

        /// <summary>
        /// Repeatedly runs the first handler whose tag matches the next element and stops at the
        /// first element no handler matches. Each action must consume its element, or the loop
        /// never ends.
        /// </summary>
        private void Collection(params TagHandler[] handlers)
        {
            TagHandler item;
            while (true)
            {
                item = handlers.FirstOrDefault(a => _Serializer.IsStartElement(a.Tag));
                if (item == null)
                {
                    break;
                }

                item.Action(item.Tag);
            }
        }

        /// <summary>
        /// Enters `tag` and hands its children to `Collection`; the end tag is read only when the
        /// element was not empty.
        /// </summary>
        private void Element(string tag, params TagHandler[] handlers)
        {
            var isEmptyElement = _Serializer.IsEmptyElement;
            _Serializer.ReadStartElement(tag);
            Collection(handlers);

            if (isEmptyElement)
            {
                return;
            }

            _Serializer.ReadEndElement();
        }

        /// <summary>
        /// Runs `action` inside a non-empty element and skips it for an empty one, reading the end
        /// tag only in the non-empty case.
        /// </summary>
        private void Element<T>(string tag, T value, Action<T> action)
        {
            var isEmptyElement = _Serializer.IsEmptyElement;
            _Serializer.ReadStartElement(tag);

            if (isEmptyElement)
            {
                return;
            }

            action(value);

            _Serializer.ReadEndElement();
        }

        /// <summary>
        /// Shorthand overloads that forward with no clear and no refresh callback, or with only a
        /// clear callback.
        /// </summary>
        private void Element<T>(string tag, T value, string inner, Action<string, T> item)
        {
            Element(tag, value, inner, item, null, null);
        }

        private void Element<T>(string tag, T value, string inner, Action<string, T> item, Action<T> clear)
        {
            Element(tag, value, inner, item, clear, null);
        }

        /// <summary>
        /// Core list reader: it clears the target, enters `tag`, and calls `item` for each
        /// consecutive `inner` child. The clear runs even for an empty element, so stale entries
        /// never survive.
        /// </summary>
        private void Element<T>(
            string tag,
            T value,
            string inner,
            Action<string, T> item,
            Action<T> clear,
            Action<T> refresh)
        {
            if (clear != null)
            {
                clear(value);
            }

            var isEmptyElement = _Serializer.IsEmptyElement;
            _Serializer.ReadStartElement(tag);

            if (!isEmptyElement)
            {
                // `item` must consume the inner element each time; otherwise `IsStartElement`
                // stays true and the loop does not end.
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

        /// <summary>
        /// Pairs an element tag with the action that reads it, for use by `Collection`.
        /// </summary>
        private class TagHandler
        {
            public Action<string> Action { get; private set; }

            public string Tag { get; private set; }

            public static TagHandler Add(string tag, Action<string> action)
            {
                return new TagHandler { Tag = tag, Action = action };
            }

            /// <summary>
            /// Binds a two-argument reader to a fixed target, so readers for different targets can
            /// share one handler list.
            /// </summary>
            public static TagHandler Add<T>(string tag, Action<string, T> action, T value)
            {
                return new TagHandler { Tag = tag, Action = a => action(a, value) };
            }
        }

        /// <summary>
        /// Converts the label and value formulas of information rows as they are loaded.
        /// </summary>
        Load192InformationSheetItemContext _ConvertInformationItemContext = new Load192InformationSheetItemContext();

        #endregion Methods
    }
}
