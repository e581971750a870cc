/*
 * Rebuilds an analysis object tree from a reader positioned on a saved analysis document, filling
 * model objects that already exist or that it adds to their collections. Analysis is the entry
 * point. It stores the serializer in a field that every other member reads, then descends through
 * the worklist and, for each entry, its data set, nested child worklist and protocol. From the
 * protocol it reads detectors, measurements, gates, gate constraints, sheets and compensation.
 * Attributes are always taken from the current start element before that element is consumed, and
 * child elements must appear in the exact order these readers expect, because each reader only
 * checks for the tag it needs next. Shared helpers at the end handle optional elements, repeated
 * children and dispatch by tag, while small static mappers turn one-letter or short word codes,
 * hexadecimal bit fields and invariant-culture numbers into model values.
 */
namespace SELRODEX.Kaluza.Model
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using SELRODEX.Kaluza.Core;

    /// <summary>
    /// Deserialize for data set version 2.0.1
    /// </summary>
    internal class Load201 : ISerializerLoad
    {
        /// <summary>
        /// The reader shared by every member of this class. Analysis assigns it, so Analysis must
        /// run before any other member, because until then the field is null. Each reader then
        /// moves this one cursor forward through the document, so two readers can never run at
        /// once, and their call order must follow the element order of the file.
        /// </summary>
        private Serializer _Serializer;

        #region Core classes

        /// <summary>
        /// Entry point of the load. It stores the serializer for all later calls, applies the
        /// compensation mode from the U attribute while the Analysis element is still current, then
        /// enters that element, reads its Worklist child and closes it. Everything else in the
        /// document is reached from the worklist.
        /// </summary>
        public void Analysis(Serializer serializer, Analysis value)
        {
            this._Serializer = serializer;

            // Analysis attributes are read before ReadStartElement, because they belong to the
            // current start element.
            this.AnalysisEnum("U", value);

            this._Serializer.ReadStartElement("Analysis");

            // The worklist reader calls itself again for each entry's Children element, so nesting
            // is handled by recursion. Its link checks run once for every worklist it reads, each
            // time after that level's entries are complete.
            this.Worklist("Worklist", value.Worklist);

            this._Serializer.ReadEndElement();
        }

        /// <summary>
        /// Only the first character matters. An empty or unknown value leaves the compensation mode
        /// unchanged.
        /// </summary>
        private void AnalysisEnum(string tag, Analysis value)
        {
            var text = this._Serializer.GetAttribute(tag);

            if (text.Length < 1)
            {
                return;
            }

            // For example U="A" gives Autocompensation and U="N" gives None. Only the letter at
            // index 0 is examined, so a longer value such as "QX" still gives QuickCompensation.
            switch (text[0])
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

        #endregion

        #region Annotation
        /// <summary>
        /// Adds a new annotation to the list first, then fills it from the attributes of the
        /// current A element: E holds the two corner points, F the bit field in hexadecimal and M
        /// the text format. Last, the element's body is read as the annotation text. Because the
        /// item is added before anything is parsed, an exception during parsing leaves the partly
        /// filled annotation in the list.
        /// </summary>
        private void Annotation(string tag, AnnotationList value)
        {
            Annotation annotation = value.Add();

            var position = this._Serializer.GetAttribute("E");

            // F is read in base 16, so "1A" gives 26 and "FF" gives 255. Text that is not
            // hexadecimal makes Convert.ToInt32 throw.
            annotation.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);

            annotation.TextFormat.Canonical = this._Serializer.GetAttribute("M");

            // The position is "x0,y0;x1,y1". The first pair gives X0/Y0 and the second gives
            // X1/Y1.
            string[] parts = position.Split(';');
            if (parts.Length != 2)
            {
                throw new NotSupportedException("bad annotation");
            }

            string[] parts0 = parts[0].Split(',');
            if (parts0.Length != 2)
            {
                throw new NotSupportedException("bad annotation");
            }

            string[] parts1 = parts[1].Split(',');
            if (parts1.Length != 2)
            {
                throw new NotSupportedException("bad annotation");
            }

            // For example E="10.5,20;30,40.25" gives X0 10.5, Y0 20, X1 30 and Y1 40.25. The
            // invariant culture keeps the dot as the decimal separator whatever the locale of the
            // machine that loads the file.
            annotation.X0 = double.Parse(parts0[0], System.Globalization.CultureInfo.InvariantCulture);
            annotation.X1 = double.Parse(parts1[0], System.Globalization.CultureInfo.InvariantCulture);
            annotation.Y0 = double.Parse(parts0[1], System.Globalization.CultureInfo.InvariantCulture);
            annotation.Y1 = double.Parse(parts1[1], System.Globalization.CultureInfo.InvariantCulture);

            // String reads the A element itself. It is still the current start element, because
            // attributes were read without consuming it, so its text becomes the annotation text
            // and a self-closing element gives an empty string.
            annotation.Text = this.String(tag);

            // Selection is treated as application state. Without app state every loaded annotation
            // starts deselected. With app state the flag keeps whatever value the item already
            // holds after loading.
            if (!this._Serializer.IncludeAppState)
            {
                annotation.IsSelected = false;
            }
        }
        #endregion

        #region Line
        /// <summary>
        /// Reads one line item with the same layout as Annotation. The line is added as a basic
        /// line, then geometry E, bit field F, line type T, style LS, thickness LT and fill color
        /// CP are taken from attributes before the element is consumed. The type passed to Add is
        /// replaced by the integer T attribute further down.
        /// </summary>
        private void Line(string tag, LineItemList value)
        {
            LineItem line = value.Add(LineItemType.BasicLine);

            string geometry = this._Serializer.GetAttribute("E");

            line.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);

            string positionType = this._Serializer.GetAttribute("T");

            // The geometry uses the same "x0,y0;x1,y1" layout as annotations.
            string[] parts = geometry.Split(';');
            if (parts.Length != 2)
            {
                throw new NotSupportedException("bad line");
            }

            string[] parts0 = parts[0].Split(',');
            if (parts0.Length != 2)
            {
                throw new NotSupportedException("bad line");
            }

            string[] parts1 = parts[1].Split(',');
            if (parts1.Length != 2)
            {
                throw new NotSupportedException("bad line");
            }

            line.X0 = double.Parse(parts0[0], CultureInfo.InvariantCulture);
            line.X1 = double.Parse(parts1[0], CultureInfo.InvariantCulture);
            line.Y0 = double.Parse(parts0[1], CultureInfo.InvariantCulture);
            line.Y1 = double.Parse(parts1[1], CultureInfo.InvariantCulture);

            // T is cast straight to the enum, so the stored number must match a LineItemType
            // value. The cast itself does not reject a number that the enum does not define.
            line.LineType = (LineItemType)this._Serializer.GetIntAttribute("T");

            line.LineStyle = (LineStyle)this._Serializer.GetIntAttribute("LS");

            // LT must hold a number. double.Parse throws for null or non-numeric text and uses the
            // invariant culture, so "1.5" is read as one and a half.
            line.LineThickness = double.Parse(this._Serializer.GetAttribute("LT"), System.Globalization.CultureInfo.InvariantCulture);

            // CP uses the pattern letter followed by hexadecimal color. An empty or absent
            // attribute falls back to the default ColorPattern through the non-nullable wrapper.
            line.FillColor = Load201.ColorPattern(this._Serializer.GetAttribute("CP"));

            // The element body is read only to move the reader past it. Lines keep no text.
            this.String(tag);

            if (!this._Serializer.IncludeAppState)
            {
                line.IsSelected = false;
            }
        }
        #endregion

        #region Autofluorescence

        /// <summary>
        /// Reads an element whose Value children fill the autofluorescence item by index. The
        /// handler loop stops at the first child that is not Value, and the closing tag of the
        /// outer element is expected right after.
        /// </summary>
        private void Autofluorescence(string tag, Autofluorescence item)
        {
            {
                // Values are stored at consecutive indexes from 0, in document order.
                int index = 0;
                // The counter lives in the closure created on each call, so it starts again at 0
                // for every Autofluorescence element. For example three Value children 0.1, 0.2
                // and 0.3 set indexes 0, 1 and 2.
                this.Element(
                    tag,
                    TagHandler.Add(
                        "Value",
                        (string a) => item[index++] = this.Double(a)));
            }
        }
        #endregion

        #region Bin

        /// <summary>
        /// Maps a one-letter bin scale code: C gives Count, P Percent and M PercentMax. Any other
        /// character, including lower case letters, falls back to Count, so this mapper never
        /// throws.
        /// </summary>
        private static BinScale BinScaleEnum(char value)
        {
            switch (value)
            {
                case 'C': return BinScale.Count;
                case 'P': return BinScale.Percent;
                case 'M': return BinScale.PercentMax;
            }

            return BinScale.Count;
        }

        #endregion

        #region CellCycle
        private static ConstraintsType ConstraintsTypeEnum(char value)
        {
            switch (value)
            {
                case 'I': return ConstraintsType.ratio;
                case 'G': return ConstraintsType.range;
                case 'H':
                case 'U':
                default: return ConstraintsType.unconstraints;
            }
        }
        #endregion

        #region Flags

        /// <summary>
        /// Unlike most readers here, which parse F directly, this helper first requires the named
        /// attribute to exist and throws InvalidOperationException when it is missing. The value is
        /// then read as hexadecimal, so "10" gives 16.
        /// </summary>
        private void BitField(string tag, BitField bits)
        {
            if (!this._Serializer.HasAttribute(tag))
            {
                throw new InvalidOperationException("unable to deserialize flags");
            }

            bits.Value = Convert.ToInt32(this._Serializer.GetAttribute(tag), 16);
        }
        #endregion

        #region Boolean

        /// <summary>
        /// Reads a required boolean element. bool.Parse accepts "True" or "False" in any letter
        /// case, with surrounding white space. An absent element makes String return null, which
        /// bool.Parse rejects with an exception, so every caller of this helper treats the element
        /// as mandatory.
        /// </summary>
        private bool Boolean(string tag)
        {
            return bool.Parse(this.String(tag));
        }

        #endregion

        #region Byte
        /// <summary>
        /// Reads a required element as a value from 0 to 255 with the invariant culture. A larger
        /// number such as 256 overflows and throws, as does an absent element.
        /// </summary>
        private byte Byte(string tag)
        {
            return byte.Parse(this.String(tag), CultureInfo.InvariantCulture);
        }
        #endregion

        #region ChartType

        /// <summary>
        /// B selects Bar. L and every other character select Line, so an unknown code never aborts
        /// the load.
        /// </summary>
        private static ChartType ChartTypeEnum(char value)
        {
            switch (value)
            {
                case 'B': return ChartType.Bar;

                case 'L':
                default: return ChartType.Line;
            }
        }

        #endregion

        #region ParticleSize

        /// <summary>
        /// Matches the whole string, case-sensitively. "Sub", "S" and "L" are the only accepted
        /// codes. Anything else, including null, reaches the throw, so a bad PS attribute stops the
        /// load of the acquisition settings.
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

        #endregion

        #region ColorBand

        /// <summary>
        /// Rebuilds the band list from a comma-separated attribute on the current start element.
        /// The list is cleared even when the attribute is absent, so a missing attribute means the
        /// plot ends with no bands rather than keeping earlier ones.
        /// </summary>
        private void ColorBandList(string tag, ColorBandList value)
        {
            value.Clear();
            if (this._Serializer.HasAttribute(tag))
            {
                // Each band is "threshold:pattern". The threshold is hex and the pattern follows
                // the NullableColorPattern rules, so "1F:SFF" gives threshold 31 with a Solid
                // pattern of color 0xFF.
                string[] bands = this._Serializer.GetAttribute(tag).Split(',');
                foreach (string band in bands)
                {
                    string[] parts = band.Split(':');
                    // The pattern part must hold at least a pattern letter and one color digit.
                    if (parts.Length != 2 || parts[1].Length < 2)
                    {
                        throw new NotSupportedException("bad color band");
                    }

                    // Bands are appended in attribute order, and nothing here sorts them by
                    // threshold. For example "0A:S0,1F:SFF" gives thresholds 10 and then 31.
                    value.Add(
                        new ColorBand()
                        {
                            Color = Load201.ColorPattern(parts[1]),
                            Threshold = Convert.ToInt32(parts[0], 16),
                        });
                }
            }
        }

        #endregion

        #region ColorMode

        /// <summary>
        /// D and E map to Density and Event. S and every other character map to Solid, so an
        /// unknown letter falls back instead of throwing.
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

        #endregion

        #region EngineType

        /// <summary>
        /// F, O and P each select one algorithm. Every other character falls back to the same value
        /// as F.
        /// </summary>
        private static CellCycleAnalysis.Alogrithm AlgorithmTypeEnum(char value)
        {
            switch (value)
            {
                case 'F': return CellCycleAnalysis.Alogrithm.Fox;
                case 'O': return CellCycleAnalysis.Alogrithm.OrmerodJVWartson;
                case 'P': return CellCycleAnalysis.Alogrithm.PNDean;

                default: return CellCycleAnalysis.Alogrithm.Fox;
            }
        }

        #endregion

        #region ColorPattern

        /// <summary>
        /// Non-nullable wrapper used wherever a color is required. For example "H00FF00" gives
        /// Hatch with color 0x00FF00, while null or an empty string gives default(ColorPattern)
        /// instead of null.
        /// </summary>
        private static ColorPattern ColorPattern(string value)
        {
            ColorPattern? pattern = NullableColorPattern(value);
            // An absent pattern falls back to the default ColorPattern value.
            return pattern ?? default(ColorPattern);
        }

        /// <summary>
        /// Appends one color per element to a list and is used for the tree plot's classifier
        /// colors. An absent or empty element still appends an entry, the default pattern, so the
        /// list length always matches the number of Classifier elements read.
        /// </summary>
        private void ColorPattern(string tag, IList<ColorPattern> value)
        {
            value.Add(Load201.ColorPattern(this.String(tag)));
        }

        #endregion

        #region Compensation

        /// <summary>
        /// Reads the listmode compensation children in a fixed order: Autofluorescence first, then
        /// Spillover. Each one is entered with ReadStartElement without a presence check, so both
        /// elements must be present and in that order.
        /// </summary>
        private void Compensation(ListmodeCompensation value)
        {
            this.Autofluorescence("Autofluorescence", value.Autofluorescence);
            this.Spillover("Spillover", value.Spillover);
        }
        #endregion

        #region CorrelationDataSet

        /// <summary>
        /// Adds one data set to the correlation collection. Its hexadecimal bit field comes from
        /// the F attribute before the element is entered, and its title comes from the T child. An
        /// absent T child leaves the title null.
        /// </summary>
        private void CorrelationDataSet(string tag, CorrelationDataSetCollection value)
        {
            CorrelationDataSet item = value.Add();
            item.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);

            this._Serializer.ReadStartElement(tag);
            item.Title = this.String("T");
            this._Serializer.ReadEndElement();
        }
        #endregion

        #region CorrelationSeries

        /// <summary>
        /// Adds one correlation series. The attributes give the bit field F, the input gate name G,
        /// the optional measurement M and the scale S. S is required, because ScaleEnum throws for
        /// a missing or unknown code. The title and line color are then read from child elements.
        /// </summary>
        private void CorrelationSeries(string tag, CorrelationSeriesCollection value)
        {
            CorrelationSeries item = value.Add();
            item.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
            item.InputGate = this._Serializer.GetAttribute("G");
            // A missing M is stored as null rather than an empty string, so later code can tell a
            // series without a measurement from one that names a measurement.
            item.Measurement = this._Serializer.HasAttribute("M") ? this._Serializer.GetAttribute("M") : null;
            item.Scale = Load201.ScaleEnum(this._Serializer.GetAttribute("S"));

            this._Serializer.ReadStartElement(tag);
            item.Title = this.String("T");
            item.LineColor = Load201.ColorPattern(this.String("LineColor"));
            this._Serializer.ReadEndElement();
        }
        #endregion

        #region CorrelationSheetItem

        /// <summary>
        /// Fills a correlation chart. Geometry, flags and the U letter code come from attributes.
        /// Children are then read in a fixed order: annotations, lines, axis format, title and its
        /// formats, data sets, series, normalization reference index, X axis label and Y axis
        /// range. The Int and Double reads at the end need their elements, so a missing one makes
        /// the parse throw.
        /// </summary>
        private void CorrelationSheetItem(string tag, CorrelationSheetItem value)
        {
            value.CanonicalGeometry = this._Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
            this.CorrelationSheetItemEnum("U", value);

            this._Serializer.ReadStartElement(tag);
            this.Element(
                "A",
                value.Annotations,
                "A",
                this.Annotation,
                (AnnotationList a) => a.Clear());
            
            this.Element(
                "L",
                value.Lines,
                "L",
                this.Line,
                (LineItemList l) => l.Clear());

            value.AxisFormat.Canonical = this.String("AM");

            value.Title = this.String("T");
            value.TitleFormat.Canonical = this.String("TM");
            value.TextFormat.Canonical = this.String("TextM");
            value.StatisticsFormat.Canonical = this.String("TSF");
            this.Element(
                "CorrelationDataSets",
                value.CorrelationDataSets,
                "DataSet",
                this.CorrelationDataSet,
                (CorrelationDataSetCollection a) => a.Clear());

            this.Element(
                "CorrelationSeries",
                value.CorrelationSeries,
                "Series",
                this.CorrelationSeries,
                (CorrelationSeriesCollection a) => a.Clear());

            value.NormalizationReferenceIndex = this.Int("NormalizationReferenceIndex");
            value.XAxisLabel = this.String("XAxisLabel");
            value.YAxisMaximum = this.Double("YAxisMaximum");
            value.YAxisMinimum = this.Double("YAxisMinimum");
            this._Serializer.ReadEndElement();

            if (!this._Serializer.IncludeAppState)
            {
                value.IsSelected = false;
                value.IsAlignFocus = false;
            }
        }

        /// <summary>
        /// U packs four settings by position: chart type, statistic, normalization method and Y
        /// axis scale. For example "BMRP" gives Bar, Mode, ReferenceDataSet and Percent. A shorter
        /// string leaves the later settings untouched.
        /// </summary>
        private void CorrelationSheetItemEnum(string tag, CorrelationSheetItem value)
        {
            var text = this._Serializer.GetAttribute(tag);
            if (text.Length >= 1)
            {
                value.ChartType = Load201.ChartTypeEnum(text[0]);
            }

            if (text.Length >= 2)
            {
                value.CorrelationStatistic = Load201.CorrelationStatisticEnum(text[1]);
            }

            if (text.Length >= 3)
            {
                value.NormalizationMethod = Load201.NormalizationMethodEnum(text[2]);
            }

            if (text.Length >= 4)
            {
                value.YAxisScale = Load201.BinScaleEnum(text[3]);
            }
        }

        #endregion

        #region CorrelationStatistic

        /// <summary>
        /// Letter codes for the correlation statistic. Some letters do not match the obvious
        /// initial: X is the maximum, N the minimum, D the median, B the median bin, V the CV and E
        /// percent gated. Any unlisted letter gives ArithmeticMean, the same as A.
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
                case 'B': return CorrelationStatistic.MedianBin;
                case 'N': return CorrelationStatistic.Minimum;
                case 'M': return CorrelationStatistic.Mode;
                case 'E': return CorrelationStatistic.PercentGated;
                case 'T': return CorrelationStatistic.PercentTotal;
                case 'S': return CorrelationStatistic.StdDev;

                default: return CorrelationStatistic.ArithmeticMean;
            }
        }

        #endregion

        #region DataColumn

        /// <summary>
        /// Adds a column named by the N attribute, applies the U letter code and the integer
        /// ColumnType, then reads the numeric and text children in a fixed order. Most values go
        /// through setter methods rather than properties. Gain, LogBase, LogDecades, MaximumValue,
        /// Range, Voltage, HighBits and the two source indexes are required.
        /// </summary>
        private void DataColumn(string tag, DataColumnList value)
        {
            DataColumn column = value.Add(this._Serializer.GetAttribute("N"));

            this.DataColumnEnum("U", column);

            // ColumnType is cast from an integer, so the number must match a DataColumnType value.
            // The cast itself does not reject a number that the enum does not define.
            column.ColumnType = (DataColumnType)this._Serializer.GetIntAttribute("ColumnType");

            this._Serializer.ReadStartElement(tag);
            column.Description = this.String("Description");
            column.Detector = this.String("Detector");
            column.SetGain(this.Double("Gain"));
            column.HighBits = this.Int("HighBits");
            column.SetLogBase(this.Double("LogBase"));
            column.SetLogDecades(this.Double("LogDecades"));
            column.SetMaximumValue(this.Double("MaximumValue"));
            column.SetOriginalName(this.String("OriginalName"));
            column.SetRange(this.Double("Range"));

            // The two source indexes are read in file order, column index first. They are then
            // passed to SetSourceIndexes in the opposite order, data set index first.
            int columnIndex = this.Int("SourceColumnIndex");
            int dataSetIndex = this.Int("SourceDataSetIndex");
            column.SetSourceIndexes(dataSetIndex, columnIndex);
            column.SetVoltage(this.Double("Voltage"));
            // A missing IndexSorting element gives null from String, and SortIndexTypeEnum rejects
            // null just like unknown text, so this element is mandatory for columns.
            column.SortType = Load201.SortIndexTypeEnum(this.String("IndexSorting"));
            this._Serializer.ReadEndElement();
        }

        /// <summary>
        /// Each character position holds one setting: scale, signal, source and state. A shorter
        /// string leaves the later settings untouched, and an unknown letter also leaves that
        /// setting unchanged.
        /// </summary>
        private void DataColumnEnum(string tag, DataColumn value)
        {
            string text = this._Serializer.GetAttribute(tag);

            // For example U="OAFV" sets the Logarithmic scale, the Area signal, the Fluorescence
            // source and the Visible state.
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
                    // 'V' is an accepted code, but it changes nothing, so the signal measurement
                    // keeps its current value.
                    case 'V':
                        break;

                    case 'A':
                        value.SignalMeasurement = SignalMeasurement.Area;
                        break;

                    case 'H':
                        value.SignalMeasurement = SignalMeasurement.Height;
                        break;

                    case 'T':
                        value.SignalMeasurement = SignalMeasurement.Time;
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
                    case 'S':
                        value.SourceType = SourceType.Scatter;
                        break;

                    case 'F':
                        value.SourceType = SourceType.Fluorescence;
                        break;

                    case 'T':
                        value.SourceType = SourceType.Time;
                        break;

                    case 'R':
                        value.SourceType = SourceType.Ratio;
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
                    case 'V':
                        value.State = DataColumnState.Visible;
                        break;

                    case 'H':
                        value.State = DataColumnState.Hidden;
                        break;

                    case 'C':
                        value.State = DataColumnState.Compensation;
                        break;

                    // 'D' calls SetDisabled instead of assigning a State value directly, so any
                    // extra work that method does on disabling also runs.
                    case 'D':
                        value.SetDisabled();
                        break;
                }
            }
        }

        #endregion

        #region DataSegmentList

        private void DataSegmentListItem(string tag, DataSegmentList value)
        {
            int index = int.Parse(this._Serializer.GetAttribute("I"), CultureInfo.InvariantCulture);
            string title = this._Serializer.HasAttribute("T") ? this._Serializer.GetAttribute("T") : null;

            System.Guid guid = System.Guid.Empty;
            if (this._Serializer.HasAttribute("Session"))
            {
                // The Guid constructor accepts the standard text forms, for example 32 hexadecimal
                // digits with hyphens, and throws on malformed text.
                guid = new System.Guid(this._Serializer.GetAttribute("Session"));
            }

            // Without a Session attribute the guid stays Guid.Empty, and the file is looked up in
            // the serializer's own cache.
            FileCache cache = this._Serializer.Cache;
            if (guid != System.Guid.Empty)
            {
                cache = FileCache.FindCache(guid);
                if (cache == null)
                {
                    throw new KaluzaException(ModelMessages.OriginalDataSetNotAvailable());
                }
            }

            // The segment's file is copied into the serializer's cache. A Session guid selects
            // another open cache to copy from, and an unknown session or file raises
            // OriginalDataSetNotAvailable.
            FileCacheItem copyFcsCacheItem = this._Serializer.Cache.AcquireCopy(cache.Find(this._Serializer.GetAttribute("N")));
            if (copyFcsCacheItem == null)
            {
                throw new KaluzaException(ModelMessages.OriginalDataSetNotAvailable());
            }

            // The copied item is registered with the serializer before the segment is built. The
            // segment then receives the copy, not the item found in the source cache.
            this._Serializer.AddCacheItem(copyFcsCacheItem);

            DataSegment dataSegment = value.Add(title, copyFcsCacheItem, index);
            // Bounds are cleared before reading, so only the saved Lower and Upper pairs apply.
            dataSegment.ClearLowerBounds();
            dataSegment.ClearUpperBounds();

            // The empty flag must be taken before ReadStartElement moves the reader. A
            // self-closing segment has no bounds and no end tag, so both are skipped.
            bool empty = this._Serializer.IsEmptyElement;
            this._Serializer.ReadStartElement(tag);

            if (!empty)
            {
                this.IntDoublePairs("Lower", dataSegment.SetLowerBound);
                this.IntDoublePairs("Upper", dataSegment.SetUpperBound);
                this._Serializer.ReadEndElement();
            }
        }

        #endregion

        #region DataSet

        /// <summary>
        /// Fills a data set. Attributes give K, the display formula, N, the name, the optional L,
        /// the QC lock, and the optional U, the locked user. Children are then read in strict
        /// order: Columns, the optional EngineID, Metadata, Pad, Segments, SignalPriority,
        /// SourceCompensation, and finally the optional QCResult and QCDataSetSettings blocks.
        /// </summary>
        private void DataSet(string tag, DataSet value)
        {
            value.DisplayFormula = this._Serializer.GetAttribute("K");
            value.Name = this._Serializer.GetAttribute("N");
            // A missing L attribute means the data set is not QC-locked, and the locked user
            // becomes empty.
            value.IsQCLocked = this._Serializer.HasAttribute("L") ? bool.Parse(this._Serializer.GetAttribute("L")) : false;

            value.LockedUserId = this._Serializer.HasAttribute("U") ? this._Serializer.GetAttribute("U") : string.Empty;

            this._Serializer.ReadStartElement(tag);

            this.Element(
                "Columns",
                value.Columns,
                "Column",
                this.DataColumn,
                (DataColumnList a) => a.Clear());

            // EngineID is read only when app state is included.
            if (this._Serializer.IncludeAppState)
            {
                // NullableInt gives null for an absent or empty EngineID element, and otherwise
                // parses it as an integer with the invariant culture.
                value.EngineID = this.NullableInt("EngineID");
            }

            this.Element(
                "Metadata",
                value.Metadata,
                "Entry",
                this.MetadataCollectionItem,
                (MetadataCollection a) => a.Clear());

            // Pad is optional. An absent or empty element leaves null, and any other text is
            // parsed with the invariant culture.
            value.Pad = this.NullableDouble("Pad");

            this.Element(
                "Segments",
                value.Segments,
                "Segment",
                this.DataSegmentListItem,
                (DataSegmentList a) => a.Clear());

            // SignalPriority is required. The signal list is rebuilt in file order.
            List<SignalMeasurement> slist = new List<SignalMeasurement>();
            this._Serializer.ReadStartElement("SignalPriority");
            while (this._Serializer.IsStartElement("Signal"))
            {
                this._Serializer.ReadStartElement("Signal");
                // Each Signal text is a one-letter code mapped by SignalMeasurementEnum, which
                // throws on unknown letters. For example the texts "A" then "H" give a priority of
                // Area followed by Height.
                slist.Add(SignalMeasurementEnum(this._Serializer.ReadString()));
                this._Serializer.ReadEndElement();
            }

            this._Serializer.ReadEndElement();
            // The priority is handed over as a new array that keeps file order, so the first
            // Signal element comes first in the priority.
            value.SetSignalPriority(slist.ToArray());

            this.Element(
                "SourceCompensation",
                value.SourceCompensation,
                this.Compensation);

            // QCResult and QCDataSetSettings are looked up by name, so each is read only when
            // present. They must follow SourceCompensation and keep this order between them.
            if (this._Serializer.IsStartElement("QCResult"))
            {
                this.Element(
                    "QCResult",
                    value,
                    QCResult);
            }

            if (this._Serializer.IsStartElement("QCDataSetSettings"))
            {
                this.Element("QCDataSetSettings", value.QCDataSetSettings, this.QCDataSetSettings);
            }

            this._Serializer.ReadEndElement();
        }

        #endregion

        #region QCDataSetSettings

        /// <summary>
        /// Reads the LJ plot flag and the comment into the data set's QC settings. ShowInLJPlot is
        /// required, because Boolean rejects an absent element, while a missing Comment leaves
        /// null.
        /// </summary>
        private void QCDataSetSettings(QCDataSetSetting value)
        {
            if (value == null)
            {
                value = new QCDataSetSetting();
            }

            value.ShowInLJPlot = this.Boolean("ShowInLJPlot");
            value.Comment = this.String("Comment");
        }
        #endregion QCDataSetSettings

        #region QCResult

        /// <summary>
        /// Makes sure the data set has a result object and a value dictionary before reading, then
        /// reads QCValue elements one after another for as long as they follow.
        /// </summary>
        private void QCResult(DataSet ds)
        {
            if (ds.QCResult == null)
            {
                ds.QCResult = new QCDataSetResultData() { QCValues = new Dictionary<QCIndex, double>() };
            }

            if (ds.QCResult.QCValues == null)
            {
                ds.QCResult.QCValues = new Dictionary<QCIndex, double>();
            }

            // Values are cleared before reading, so the result holds only what this file contains.
            ds.QCResult.QCValues.Clear();

            while (this._Serializer.IsStartElement("QCValue"))
            {
                // Each QCValue is handed to QCValue through the generic Element helper, which
                // consumes a self-closing element without calling the reader.
                this.Element(
                    "QCValue",
                    ds,
                    this.QCValue);
            }
        }

        /// <summary>
        /// Reads one pair: an Index element that describes the QC index, then a Value element that
        /// holds the number. The pair is added to the result dictionary of the data set.
        /// </summary>
        private void QCValue(DataSet ds)
        {
            QCIndex index = null;
            double qcValue = 0;

            var empty = this._Serializer.IsEmptyElement;
            this._Serializer.ReadStartElement("Index");
            if (!empty)
            {
                this.QCIndex(ds, out index);
                this._Serializer.ReadEndElement();
            }

            // Value is required. Double throws when the element is absent, and the text is parsed
            // with the invariant culture.
            qcValue = this.Double("Value");
            // A repeated index makes Dictionary.Add throw. An empty Index element adds a null key,
            // which Dictionary also rejects.
            ds.QCResult.QCValues.Add(index, qcValue);
        }
        #endregion QCResult

        #region QCIndex

        /// <summary>
        /// Builds a new index from the ParameterName, Type, Scale and InputGate children, read in
        /// that order. An empty or absent parameter name is stored as null rather than as an empty
        /// string.
        /// </summary>
        private void QCIndex(DataSet value, out QCIndex index)
        {
            index = new QCIndex();
            #region ParameterName
            string paramName = this.String("ParameterName");
            index.ParameterName = string.IsNullOrEmpty(paramName) ? null : paramName;
            #endregion

            this.ReadIndexType("Type", index);

            this.ReadScale("Scale", index);

            this.ReadInputGate(index, value);
        }

        /// <summary>
        /// Only the gate name from attribute G is kept on the index. No gate object is looked up
        /// here. The InputGate element is then consumed through String whether or not it carries
        /// that attribute.
        /// </summary>
        private void ReadInputGate(QCIndex index, DataSet dataset)
        {
            if (this._Serializer.HasAttribute("G"))
            {
                var gateList = dataset.Owner.Protocol;
                string gateName = this._Serializer.GetAttribute("G");
                index.InputGateName = gateName;
            }

            this.String("InputGate");
        }

        #endregion

        /// <summary>
        /// F selects the calibration-factor mode and V the volume mode. The match is exact, and any
        /// other text, including null, throws, which aborts the absolute count setting.
        /// </summary>
        private static ABSCalMode ABSCalModeEnum(string label)
        {
            switch (label)
            {
                case "F": return ABSCalMode.UseABSCalFactor;
                case "V": return ABSCalMode.UseVolumn;
            }

            throw new NotSupportedException("unknown ABSCalMode");
        }

        #region AcSetting

        /// <summary>
        /// Builds an absolute count setting for the data set whose reference index is in D. It uses
        /// the mode in M, the background gate name in BG, Factor and the optional Volumn, and then
        /// attaches the setting to that data set. D must name an existing reference. Factor is
        /// required, and a missing volume leaves null.
        /// </summary>
        private void AcSetting(string tag, Protocol value)
        {
            string text = this._Serializer.GetAttribute("D");
            DataSetRef dataSetRef = value.DataSetRefs.Find(int.Parse(text, CultureInfo.InvariantCulture));
            var ds = dataSetRef.DataSet;
            var ABSCalMode = ABSCalModeEnum(this._Serializer.GetAttribute("M"));
            this._Serializer.ReadStartElement(tag);
            var backgroundGateName = this.String("BG");
            // Factor is parsed as a double with the invariant culture and then narrowed to float,
            // so very precise saved values lose digits.
            var factor = (float)Convert.ToDouble(this.String("Factor"), CultureInfo.InvariantCulture);
            var volumn = this.String("Volumn");
            float? volumns = null;
            // Volume stays null when the element is absent.
            if (volumn != null)
            {
                volumns = (float)Convert.ToDouble(volumn, CultureInfo.InvariantCulture);
            }

            var absoluteCountSetting = new AbsoluteCountSetting(ds, ABSCalMode, dataSetRef.Index, backgroundGateName, factor, volumns, true);
            ds.ACSetting = absoluteCountSetting;
            this._Serializer.ReadEndElement();
        }
        #endregion

        #region DataSetRef

        /// <summary>
        /// Parses the named attribute as an integer index with the invariant culture and looks it
        /// up in the protocol's references. A missing or non-numeric attribute throws from
        /// int.Parse.
        /// </summary>
        private DataSetRef DataSetRef(string tag, Protocol protocol)
        {
            string text = this._Serializer.GetAttribute(tag);

            return protocol.DataSetRefs.Find(int.Parse(text, CultureInfo.InvariantCulture));
        }
        #endregion

        #region DateTime

        /// <summary>
        /// Parses a required element with the invariant culture, so the date order follows the
        /// invariant format, for example month before day in "01/02/2020", whatever the machine
        /// locale.
        /// </summary>
        private DateTime DateTime(string tag)
        {
            return System.DateTime.Parse(this.String(tag), System.Globalization.CultureInfo.InvariantCulture);
        }
        #endregion

        #region DateTimeSheetItem

        /// <summary>
        /// Fills a date and time item. The text format is first taken from the M attribute and then
        /// assigned again from the TextM child, which sets it to null when that child is absent.
        /// LastUpdate is required, while the signature prefix and signer may be absent.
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
            value.SignaturePrefix = this.String("SP");
            value.SignatureBy = this.String("SB");

            this._Serializer.ReadEndElement();
            if (!this._Serializer.IncludeAppState)
            {
                value.IsSelected = false;
                value.IsAlignFocus = false;
            }
        }

        /// <summary>
        /// K, L, R, S and T select long date, long date and time, short date, short date and time,
        /// and time. Other letters keep the current format.
        /// </summary>
        private void DateTimeSheetItemEnum(string tag, DateTimeSheetItem value)
        {
            var text = this._Serializer.GetAttribute(tag);
            if (text.Length >= 1)
            {
                switch (text[0])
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
        #endregion

        /// <summary>
        /// Sets the protocol scale mode from the whole attribute text, case-sensitively. A null,
        /// empty or unknown value leaves the current mode unchanged.
        /// </summary>
        static void ProtocolScaleModeEnum(string scaletext, Protocol value)
        {
            if (!string.IsNullOrEmpty(scaletext))
            {
                switch (scaletext)
                {
                    case "Legacy":
                        value.CurrentMode = ScaleModeType.Legacy;
                        break;
                    case "FullRange":
                        value.CurrentMode = ScaleModeType.FullRange;
                        break;
                    case "Astrios":
                        value.CurrentMode = ScaleModeType.Astrios;
                        break;
                }
            }
        }
        #region Decimal
        /// <summary>
        /// Decimal parsing keeps the saved digits exactly, so a gain such as 1.1 is not rounded
        /// through binary floating point. The element is required.
        /// </summary>
        private decimal Decimal(string tag)
        {
            return decimal.Parse(this.String(tag), CultureInfo.InvariantCulture);
        }
        #endregion

        #region Detector

        /// <summary>
        /// Finds or creates a detector by the name in N, sets its source type from ST and its
        /// original name from the optional OrgN, then reads the Description, Gain and Voltage
        /// children. Gain is parsed as decimal and Voltage as an integer, and both are required.
        /// </summary>
        private void Detector(string tag, Protocol value)
        {
            string name = this._Serializer.GetAttribute("N");
            // ST must be S, F, T, R, U or C. SourceTypeEnum throws otherwise, before any detector
            // is created or changed.
            SourceType srcType = Load201.SourceTypeEnum(this._Serializer.GetAttribute("ST"));

            // An existing detector is reused and only its source type is updated. Otherwise a new
            // one is added.
            Detector det = value.Detectors[name];
            if (det == null)
            {
                det = value.AddDetector(name, srcType);
            }
            else
            {
                det.SourceType = srcType;
            }

            if (this._Serializer.HasAttribute("OrgN"))
            {
                det.OriginalName = this._Serializer.GetAttribute("OrgN");
            }

            this._Serializer.ReadStartElement(tag);
            det.SetDescriptionCore(this.String("Description"));
            det.Gain = Decimal("Gain");

            det.Voltage = Int("Voltage");
            this._Serializer.ReadEndElement();
        }
        #endregion

        #region DetectorCompensation

        /// <summary>
        /// Reads the protocol's compensation block. It holds a Frozen flag, an optional list of
        /// detectors, per-detector autofluorescence values in AF and spillover values in S, and
        /// then the optional Revision, AFVector, SpilloverMatrix and SpilloverMap blocks, which
        /// carry a precomputed runtime state. The order of children is fixed, and each optional
        /// block is detected by its tag name.
        /// </summary>
        private void DetectorCompensation(string tag, DetectorCompensation value)
        {
            this._Serializer.ReadStartElement(tag);
            if (this.Boolean("Frozen"))
            {
                // Freeze is called only when the flag is true. A false value leaves the frozen
                // state of the object as it was.
                value.Freeze();
            }

            if (this._Serializer.IsStartElement("CompensatedDetectors"))
            {
                // The size attribute gives how many D elements follow.
                var detectorCount = this.IntAttribute("size");
                var detectorList = new List<string>();
                this._Serializer.ReadStartElement("CompensatedDetectors");
                for (var k = 0; k < detectorCount; k++)
                {
                    detectorList.Add(this.String("D"));
                }

                // The end tag is read only when the element had children. A size of 0 is treated
                // as an empty element with no end tag to consume.
                if (detectorCount > 0)
                {
                    this._Serializer.ReadEndElement();
                }

                var detectors = detectorList.ToArray();
                // UpdateDetectors receives the detector names in file order, and an empty list is
                // passed as an empty array.
                value.UpdateDetectors(detectors);
            }

            // AF holds an optional DA default value and any number of AV entries. Each AV gives a
            // detector name D and a value V as attributes. Only its start tag is read, so each AV
            // must be self-closing for the handler loop to reach the next entry.
            this.Element(
                "AF",
                TagHandler.Add(
                    "DA",
                    defaultAF => value.DefaultAutofluorescence = this.Double(defaultAF)),
                TagHandler.Add(
                    "AV",
                    autofluorescence =>
                    {
                        var detector = this._Serializer.GetAttribute("D");
                        var autofluorescenceValue = this.DoubleAttribute("V");
                        this._Serializer.ReadStartElement("AV");
                        value.Autofluorescence[detector] = autofluorescenceValue;
                    }));

            // S holds SV entries. Each names a signal S and a contributor C and has a value V.
            // These entries must be self-closing too, because only their start tag is read.
            this.Element(
                "S",
                TagHandler.Add(
                    "SV",
                    spillover =>
                    {
                        var signal = this._Serializer.GetAttribute("S");
                        var spilloverContributor = this._Serializer.GetAttribute("C");
                        var spilloverValue = this.DoubleAttribute("V");
                        this._Serializer.ReadStartElement("SV");
                        value.Spillover[signal, spilloverContributor] = spilloverValue;
                    }));

            // The revision stays 0 and the arrays stay null when their blocks are absent. A null
            // array later stops the runtime state from being restored.
            int revision = 0;
            double[] autofluorescences = null;
            double[,] spillovers = null;
            int[,] spilloverMap = null;

            if (this._Serializer.IsStartElement("Revision"))
            {
                revision = this.Int("Revision");
            }

            if (this._Serializer.IsStartElement("AFVector"))
            {
                var detectorCount = this.IntAttribute("size");
                var afValues = new List<double>();
                this._Serializer.ReadStartElement("AFVector");
                for (var k = 0; k < detectorCount; k++)
                {
                    // Exactly size AV children are read, in order, as the vector, so the file must
                    // hold that many.
                    afValues.Add(this.Double("AV"));
                }

                // Same rule as the detector list: with size 0 the element is taken to be empty, so
                // no end tag is read.
                if (detectorCount > 0)
                {
                    this._Serializer.ReadEndElement();
                }

                autofluorescences = afValues.ToArray();
            }

            if (this._Serializer.IsStartElement("SpilloverMatrix"))
            {
                var detectorCount = this.IntAttribute("size");
                var spilloverValues = new List<double>();
                this._Serializer.ReadStartElement("SpilloverMatrix");
                // size is the side length of the matrix, so size times size SV values are read row
                // by row. For size 3 that is nine values.
                for (var k = 0; k < detectorCount; k++)
                {
                    for (var n = 0; n < detectorCount; n++)
                    {
                        spilloverValues.Add(this.Double("SV"));
                    }
                }

                // With size 0 no end tag is read. The matrix then becomes a 0x0 array.
                if (detectorCount > 0)
                {
                    this._Serializer.ReadEndElement();
                }

                // ToSquareArray fills row by row, so the fourth value of a 3 by 3 matrix lands at
                // [1, 0].
                spillovers = Load201.ToSquareArray(spilloverValues, detectorCount);
            }

            if (this._Serializer.IsStartElement("SpilloverMap"))
            {
                var detectorCount = this.IntAttribute("size");
                var mapValues = new List<int>();
                this._Serializer.ReadStartElement("SpilloverMap");
                for (var k = 0; k < detectorCount; k++)
                {
                    for (var n = 0; n < detectorCount; n++)
                    {
                        // The map holds integers, read with the same row-by-row layout and the
                        // same count rule as the spillover matrix.
                        mapValues.Add(this.Int("SM"));
                    }
                }

                if (detectorCount > 0)
                {
                    this._Serializer.ReadEndElement();
                }

                spilloverMap = Load201.ToSquareArray(mapValues, detectorCount);
            }

            // Runtime state is restored only when all three blocks were present. Otherwise only
            // the detector-level autofluorescence and spillover values read above apply.
            if (autofluorescences != null && spillovers != null && spilloverMap != null)
            {
                value.UpdateRuntimeState(revision, autofluorescences, spillovers, spilloverMap);
            }

            // Invalidate runs whether or not the runtime state was restored.
            value.Invalidate();
            this._Serializer.ReadEndElement();
        }

        /// <summary>
        /// Copies a flat row-by-row list into a size by size array. The list must hold at least
        /// size times size values, or the indexer throws. A size of 0 gives an empty array and
        /// reads no value.
        /// </summary>
        private static T[,] ToSquareArray<T>(IList<T> values, int size)
        {
            var result = new T[size, size];
            var index = 0;
            for (var k = 0; k < size; k++)
            {
                for (var n = 0; n < size; n++)
                {
                    result[k, n] = values[index++];
                }
            }

            return result;
        }
        #endregion

        #region Double

        /// <summary>
        /// Reads a required numeric element with the invariant culture. double.Parse also accepts
        /// the texts "NaN" and "Infinity" there, while an absent element throws.
        /// </summary>
        private double Double(string tag)
        {
            return double.Parse(this.String(tag), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Attribute counterpart of Double. The value is taken from the current start element
        /// without moving the reader.
        /// </summary>
        private double DoubleAttribute(string attributeName)
        {
            return double.Parse(this._Serializer.GetAttribute(attributeName), CultureInfo.InvariantCulture);
        }

        #endregion

        #region FlowRate

        /// <summary>
        /// L, M and H are the only codes. Any other text throws instead of falling back to a
        /// default rate.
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

        #endregion

        #region SortIndexType

        /// <summary>
        /// Unknown sort text throws, unlike the measurement variant, which falls back to None.
        /// </summary>
        private static SortIndexType SortIndexTypeEnum(string value)
        {
            // The comparison is exact and case-sensitive, so "sortindexx" in lower case throws as
            // unknown.
            switch (value)
            {
                case "None":
                    return SortIndexType.None;
                case "SortIndexX":
                    return SortIndexType.SortIndexX;
                case "SortIndexY":
                    return SortIndexType.SortIndexY;
            }

            throw new NotSupportedException("unknown sort index");
        }
        #endregion

        #region FourPartConstraint

        /// <summary>
        /// Resolves the four corner gates of a quadrant-style constraint from attribute pairs, each
        /// made of a data set reference index and a gate name, and checks that each gate found is
        /// of type T before it hands all four to the callback. A gate of the wrong type turns into
        /// null through the as cast and is reported just like a missing one.
        /// </summary>
        private void FourPartConstraint<T>(string tag, GateConstraintCollection value, Action<T, T, T, T> action)
            where T : Gate
        {
            // The gate list and the reference collection both come from the protocol that owns
            // this constraint collection.
            GateList collection = value.Owner.Gates;
            DataSetRefCollection refs = collection.Owner.DataSetRefs;
            // The attribute pairs are LLJ and LLG, LRJ and LRG, ULJ and ULG, URJ and URG, each a
            // reference index followed by a gate name.
            T gateLL = this.FourPartMember("LLJ", "LLG", collection, refs) as T;
            T gateLR = this.FourPartMember("LRJ", "LRG", collection, refs) as T;
            T gateUL = this.FourPartMember("ULJ", "ULG", collection, refs) as T;
            T gateUR = this.FourPartMember("URJ", "URG", collection, refs) as T;
            if (gateLL == null)
            {
                throw new NotSupportedException("cannot find a valid lower left gate");
            }

            if (gateLR == null)
            {
                throw new NotSupportedException("cannot find a valid lower right gate");
            }

            if (gateUL == null)
            {
                throw new NotSupportedException("cannot find a valid upper left gate");
            }

            if (gateUR == null)
            {
                throw new NotSupportedException("cannot find a valid upper right gate");
            }

            // The element is consumed only after the constraint is built, because the gate
            // attributes are read from the current start element.
            action.Invoke(gateLL, gateLR, gateUL, gateUR);
            this._Serializer.ReadStartElement(tag);
        }

        /// <summary>
        /// Returns null when either attribute is missing, the index does not parse, or no data set
        /// ref has that index. The callers turn null into an exception that names the corner.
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

            string refText = this._Serializer.GetAttribute(ds);
            string gateName = this._Serializer.GetAttribute(name);

            int refIndex = 0;
            if (!Invariant.TryParse(refText, out refIndex))
            {
                return null;
            }

            DataSetRef dataSetRef = refs.Find(refIndex);
            if (dataSetRef == null)
            {
                return null;
            }

            // The lookup uses both the data set reference and the gate name, and its result,
            // possibly null, goes straight back to the caller.
            return gates.Find(dataSetRef, gateName);
        }
        #endregion

        #region GalliosAcquisitionSettings

        /// <summary>
        /// Loads acquisition settings into the protocol. Particle size PS, the required hexadecimal
        /// flags F and the flow rate FR come from attributes. The discriminator detector DD and
        /// value DV, the enabled measurements EM, the stop count SC, the stop gate SG and the stop
        /// time ST come from children.
        /// </summary>
        private void GalliosAcquisitionSettings(string tag, Protocol protocol)
        {
            // When settings already exist, they are reset so no stale values survive the load.
            if (!protocol.CreateAcquisitionSettings())
            {
                protocol.AcquisitionSettings.Reset();
            }

            GalliosAcquisitionSettings settings = protocol.AcquisitionSettings;
            // ParticleSizeEnum and FlowRateEnum throw on unknown codes, so a bad attribute aborts
            // the load after the settings have already been reset.
            settings.ParticleSize = Load201.ParticleSizeEnum(this._Serializer.GetAttribute("PS"));
            this.BitField("F", settings.BitField);
            settings.FlowRate = Load201.FlowRateEnum(this._Serializer.GetAttribute("FR"));

            this._Serializer.ReadStartElement(tag);
            settings.DiscriminatorDetectorName = this.String("DD");
            settings.DiscriminatorValue = this.Int("DV");
            // Each M child names a measurement that is already loaded into the protocol.
            // MeasurementRef throws when it is not defined, which is why Measurements is read
            // before AcquisitionSettings in Protocol.
            this.Element(
                "EM",
                settings,
                "M",
                this.MeasurementRef);

            settings.StopCount = this.Int("SC");
            // SG is optional. GateRef returns null when it is absent or when its J index does not
            // parse.
            settings.StopGate = this.GateRef("SG", settings.Protocol);
            // TimeSpan.Parse with the invariant culture reads forms such as "00:05:00" for five
            // minutes. A missing ST element throws.
            settings.StopTime = TimeSpan.Parse(this.String("ST"), CultureInfo.InvariantCulture);
            this._Serializer.ReadEndElement();
        }
        #endregion

        #region Gate

        /// <summary>
        /// Adds one axis to a gate from attributes: length H, angle L, measurement name M and scale
        /// S, all optional. The element is then consumed with ReadStartElement only, so each axis
        /// element must be self-closing.
        /// </summary>
        private void GateAxis(string tag, GateAxisList value)
        {
            GateAxis axis = value.Add();
            // Defaults of length 1 and angle 0 apply when H or L is absent.
            axis.Length = 1;
            if (this._Serializer.HasAttribute("H"))
            {
                axis.Length = double.Parse(this._Serializer.GetAttribute("H"), CultureInfo.InvariantCulture);
            }

            axis.Angle = 0;
            if (this._Serializer.HasAttribute("L"))
            {
                axis.Angle = double.Parse(this._Serializer.GetAttribute("L"), CultureInfo.InvariantCulture);
            }

            if (this._Serializer.HasAttribute("M"))
            {
                string name = this._Serializer.GetAttribute("M");
                // The measurement is looked up in the protocol of the gate's data set reference,
                // so the measurements must already be loaded when gates are read.
                Measurement measure = value.Owner.DataSetRef.Protocol.Measurements[name];
                if (measure == null)
                {
                    throw new NotSupportedException("cannot find measurement");
                }

                axis.Measurement = measure;
            }

            if (this._Serializer.HasAttribute("S"))
            {
                axis.Scale = Load201.ScaleEnum(this._Serializer.GetAttribute("S"));
            }

            this._Serializer.ReadStartElement(tag);
        }

        /// <summary>
        /// Reads the text of the current element as one invariant-culture number and appends it. It
        /// is called from inside an open Coefficient element.
        /// </summary>
        private void GateCoefficient(GateCoefficientList value)
        {
            value.Add(double.Parse(this._Serializer.ReadString(), CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Wraps one Coefficient element, so each coefficient is a separate element whose body is a
        /// single number. A self-closing Coefficient adds nothing.
        /// </summary>
        private void GateCoefficientListItem(string tag, GateCoefficientList value)
        {
            this.Element(
                tag,
                value,
                this.GateCoefficient);
        }

        /// <summary>
        /// Clears all constraints and rebuilds them from the children of the element, dispatching
        /// on the tag name. Constraints refer to gates by name, so the gates must be fully loaded
        /// before this runs, which Protocol ensures. Children may come in any order and mix, and
        /// the loop stops at the first tag that is not listed.
        /// </summary>
        private void GateConstraints(string tag, GateConstraintCollection value)
        {
            value.Clear();
            this.Element(
                tag,
                TagHandler.Add(
                    "Hinged",
                    this.HingedGateConstraint,
                    value),
                TagHandler.Add(
                    "Linked",
                    this.LinkedGateConstraint,
                    value),
                TagHandler.Add(
                    "Quadrant",
                    this.QuadrantGateConstraint,
                    value),
                TagHandler.Add(
                    "Staggered",
                    this.StaggeredGateConstraint,
                    value),
                TagHandler.Add(
                    "LinkedQuadrant",
                    this.LinkedQuadrantGateConstraint,
                    value),
                TagHandler.Add(
                    "LinkedQuadrantAndDivider",
                    this.LinkedQuadrantAndDividerConstraint,
                    value),
                TagHandler.Add(
                    "HistogramDivider",
                    this.VerticalConstraint,
                    value));
        }

        /// <summary>
        /// Reads the member gates of a linked quadrant group, collects one underlying constraint
        /// that is not a link from each gate, and joins them into one multi-quadrant link. The link
        /// is created from the first two constraints, and later ones are added with Link.
        /// </summary>
        private void LinkedQuadrantGateConstraint(string tag, GateConstraintCollection value)
        {
            List<Gate> gates = new List<Gate>();
            this.Element(
                tag,
                TagHandler.Add(
                    "Gate",
                    (string a) => gates.Add(this.LinkedGateMember(a, value))));

            // For example three quadrant gates, each owned by a different quadrant constraint,
            // give three constraints. The first two create the link and the third is linked
            // afterwards.
            List<GateConstraint> constraints = new List<GateConstraint>();
            foreach (Gate gate in gates)
            {
                foreach (GateConstraint constraint in gate.Constraints)
                {
                    // From each gate, only the first constraint that is not itself a link, and not
                    // already taken from an earlier gate, is used.
                    if (!(constraint is LinkMultiQuadrantGatesConstraint) &&
                        !(constraint is LinkedGateConstraint) &&
                        !constraints.Contains(constraint))
                    {
                        constraints.Add(constraint);
                        break;
                    }
                }
            }

            // At least two distinct constraints are needed, because the link is created from the
            // first two.
            if (constraints.Count < 2)
            {
                throw new NotSupportedException("linked quadrant gate constraint must contain at least two constraint");
            }

            // The link is flagged as mixed when the collected constraints are not all of the same
            // runtime type.
            bool isMixed = false;
            // Mixing is judged only against the runtime type of the first constraint. For example
            // two quadrant constraints and one staggered constraint give true.
            Type firstType = constraints[0].GetType();
            for (int i = 1; i < constraints.Count; i++)
            {
                if (!constraints[i].GetType().Equals(firstType))
                {
                    isMixed = true;
                    break;
                }
            }

            LinkMultiQuadrantGatesConstraint link = value.AddLinkedGateQuadrantConstraint(constraints[0], constraints[1], isMixed);
            for (int k = 2; k < constraints.Count; k++)
            {
                link.Link(constraints[k]);
            }
        }

        /// <summary>
        /// Reads pairs that map key gates to value gates, groups them by key, and builds one link
        /// that joins each key gate's constraint that is not a link to the constraints of its value
        /// gates. The first key seeds the link together with its first value gate. Every key,
        /// including the first, then goes through Link for all of its value gates.
        /// </summary>
        private void LinkedQuadrantAndDividerConstraint(string tag, GateConstraintCollection value)
        {
            LinkConstraintHash<Gate, List<Gate>> gateLinkRelation = new LinkConstraintHash<Gate, List<Gate>>();
            this.Element(
                tag,
                TagHandler.Add(
                    "ConstraintKeyValuePair",
                    (string a) => this.CreateLinkedGateRelation(a, value, gateLinkRelation)));

            // The first key in the relation decides the anchor constraint. ToArray()[0] throws
            // when no ConstraintKeyValuePair was read.
            Gate firstKey = gateLinkRelation.Keys.ToArray()[0];
            GateConstraint firstConstraint = firstKey.FindNonLinkGateConstraint();
            if (!gateLinkRelation.ContainsKey(firstKey))
            {
                throw new NotSupportedException("can not create link");
            }

            List<GateConstraint> firstLinked = new List<GateConstraint>();
            foreach (Gate gate in gateLinkRelation[firstKey])
            {
                firstLinked.Add(gate.FindNonLinkGateConstraint());
            }

            // The first key and its first linked gate create the multi-link. The key's remaining
            // linked gates are then added to that same link.
            LinkMultiQuadrantGatesConstraint multiLink = value.AddLinkedGateQuadrantConstraint(firstConstraint, firstLinked[0], true);
            LinkVerticalAndStaggeredGatesConstraint link = multiLink as LinkVerticalAndStaggeredGatesConstraint;
            if (firstLinked.Count > 1)
            {
                for (int k = 1; k < firstLinked.Count; k++)
                {
                    link.Link(firstConstraint, firstLinked[k], false);
                }
            }

            // Any failure while linking the remaining keys is reported as a single
            // NotSupportedException.
            try
            {
                for (int l = 0; l < gateLinkRelation.Keys.Count; l++)
                {
                    Gate key = gateLinkRelation.Keys.ToArray()[l];
                    GateConstraint keyConstraint = key.FindNonLinkGateConstraint();
                    List<GateConstraint> linked = new List<GateConstraint>();
                    foreach (Gate gate in gateLinkRelation[key])
                    {
                        linked.Add(gate.FindNonLinkGateConstraint());
                    }

                    if (firstLinked.Count > 0)
                    {
                        for (int s = 0; s < linked.Count; s++)
                        {
                            link.Link(keyConstraint, linked[s], false);
                        }
                    }
                }
            }
            catch
            {
                throw new NotSupportedException("can not create link");
            }
        }

        /// <summary>
        /// Reads one ConstraintKeyValuePair element. Its KeyGate and ValueGate children are
        /// resolved to gates by name and reference index and then recorded in the shared relation
        /// under the key gate.
        /// </summary>
        private void CreateLinkedGateRelation(string tag, GateConstraintCollection value, LinkConstraintHash<Gate, List<Gate>> gateLinkRelation)
        {
            List<Gate> keyGates = new List<Gate>();
            List<Gate> valueGates = new List<Gate>();
            this.Element(
                tag,
                TagHandler.Add(
                    "KeyGate",
                    (string a) => keyGates.Add(this.LinkedGateMember(a, value))),
                TagHandler.Add(
                    "ValueGate",
                    (string a) => valueGates.Add(this.LinkedGateMember(a, value))));

            // Only the first KeyGate of a pair is used as the key. Value gates for a key already
            // seen are merged without duplicates.
            Gate keyGate = keyGates[0];
            // For example two pairs with key A and values {B} and then {B, C} leave A mapped to B
            // and C, with B only once.
            if (!gateLinkRelation.ContainsKey(keyGate))
            {
                gateLinkRelation.Add(keyGate, valueGates);
                return;
            }

            List<Gate> existing = gateLinkRelation[keyGate];
            foreach (Gate gate in valueGates)
            {
                if (!existing.Contains(gate))
                {
                    existing.Add(gate);
                }
            }
        }

        /// <summary>
        /// Histogram divider. A left and a right linear gate are resolved from the LJ/LG and RJ/RG
        /// attribute pairs, and a vertical constraint is added between them. A gate of another type
        /// counts as missing. The element is consumed afterwards with ReadStartElement only, so it
        /// must be self-closing.
        /// </summary>
        private void VerticalConstraint(string tag, GateConstraintCollection constraintList)
        {
            GateList collection = constraintList.Owner.Gates;
            DataSetRefCollection refs = collection.Owner.DataSetRefs;
            LinearGate leftGate = this.FourPartMember("LJ", "LG", collection, refs) as LinearGate;
            LinearGate rightGate = this.FourPartMember("RJ", "RG", collection, refs) as LinearGate;
            if (leftGate == null)
            {
                throw new NotSupportedException("cannot find a valid left linear gate");
            }

            if (rightGate == null)
            {
                throw new NotSupportedException("cannot find a valid right linear gate");
            }

            constraintList.AddVertical(leftGate, rightGate);
            this._Serializer.ReadStartElement(tag);
        }

        /// <summary>
        /// Creates one gate through the add callback, which picks the kind of gate, and fills it
        /// from attributes and then from children. Input gate references are not resolved here. The
        /// name and reference index are stored in input, so Gates can resolve them once every gate
        /// exists, and the gate is appended to order for the final reordering.
        /// </summary>
        private void Gate(string tag, GateList value, Func<DataSetRef, string, Gate> add, Dictionary<Gate, object[]> input, List<Gate> order)
        {
            // When D is absent, the gate belongs to the protocol's default data set ref.
            DataSetRef dataSetRef = value.Owner.DataSetRefs.Default;
            if (this._Serializer.HasAttribute("D"))
            {
                dataSetRef = this.DataSetRef("D", value.Owner);
            }

            string name = this._Serializer.GetAttribute("N");
            Gate gate = add.Invoke(dataSetRef, name);

            string colorText = null;
            if (this._Serializer.HasAttribute("C"))
            {
                colorText = this._Serializer.GetAttribute("C");
            }

            // For example C="D0000FF" gives a dotted pattern with color 0x0000FF. An absent C
            // gives null here, which leads to the default-color branch.
            ColorPattern? color = Load201.NullableColorPattern(colorText);
            if (color.HasValue)
            {
                gate.Color = color.Value;
            }
            else
            {
                // Without a color attribute, the gate is marked to use the default color.
                gate.IsDefaultColor = true;
            }

            gate.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
            // The input gate is recorded for later resolution only when both G and J are present
            // and J parses as an integer. Otherwise the gate keeps no input gate.
            string inputGateName = this._Serializer.HasAttribute("G") ? this._Serializer.GetAttribute("G") : null;
            string inputRef = this._Serializer.HasAttribute("J") ? this._Serializer.GetAttribute("J") : null;

            // Angle is reset to 0 first, so a missing L gives 0. Zoom follows the same rule
            // further down, while CX and CY are assigned only when present.
            gate.Angle = 0;
            if (this._Serializer.HasAttribute("L"))
            {
                gate.Angle = double.Parse(this._Serializer.GetAttribute("L"), CultureInfo.InvariantCulture);
            }

            // U holds the statistics code. GateEnum matches the whole string, so "CG" gives Count
            // together with PercentGated.
            this.GateEnum("U", gate);

            if (this._Serializer.HasAttribute("T"))
            {
                gate.IsAutoGate = bool.Parse(this._Serializer.GetAttribute("T"));
            }

            if (this._Serializer.HasAttribute("R"))
            {
                gate.ShowRareEvent = bool.Parse(this._Serializer.GetAttribute("R"));
            }

            if (this._Serializer.HasAttribute("E"))
            {
                // A factor value the enum does not define falls back to One.
                int factor = int.Parse(this._Serializer.GetAttribute("E"));
                if (Enum.IsDefined(typeof(Utility.ExtendFactor), factor))
                {
                    gate.RareEventInfo = (Utility.ExtendFactor)factor;
                }
                else
                {
                    gate.RareEventInfo = Utility.ExtendFactor.One;
                }
            }

            gate.Zoom = 0;
            if (this._Serializer.HasAttribute("Z"))
            {
                gate.Zoom = double.Parse(this._Serializer.GetAttribute("Z"), CultureInfo.InvariantCulture);
            }

            if (this._Serializer.HasAttribute("CX"))
            {
                gate.CenterX = double.Parse(this._Serializer.GetAttribute("CX"), CultureInfo.InvariantCulture);
            }

            if (this._Serializer.HasAttribute("CY"))
            {
                gate.CenterY = double.Parse(this._Serializer.GetAttribute("CY"), CultureInfo.InvariantCulture);
            }

            this._Serializer.ReadStartElement(tag);
            this.Element(
                "A",
                gate.Axes,
                "A",
                this.GateAxis,
                (GateAxisList a) => a.Clear());

            // Coefficients are cleared whether or not the optional Coefficients element follows,
            // so a gate without that element ends with no coefficients.
            gate.Coefficients.Clear();
            if (this._Serializer.IsStartElement("Coefficients"))
            {
                this.Element(
                    "Coefficients",
                    gate.Coefficients,
                    "Coefficient",
                    this.GateCoefficientListItem);
            }

            if (this._Serializer.IncludeAppState)
            {
                gate.EngineID = this.NullableInt("EngineID");
            }

            // A missing ExpressionText element becomes an empty string, not null.
            gate.ExpressionText = this.String("ExpressionText") ?? string.Empty;
            // Offsets come from "x,y" text. An absent element gives PointM.Default.
            gate.LabelOffset = this.GateOffset("LabelOffset");
            gate.Offset = this.GateOffset("Offset");
            gate.Points.Clear();
            // The outer element and each point inside it are both named P. GatePointList reads the
            // vertices in order into the point list that was just cleared.
            this.Element(
                "P",
                gate.Points,
                this.GatePointList);

            // The auto-gate tool element is read only for auto gates. Its presence depends on the
            // T attribute read above.
            if (gate.IsAutoGate)
            {
                this.GetAutoGateTool("AT", gate);
            }

            if (inputGateName != null && inputRef != null)
            {
                int refIndex = 0;
                if (Invariant.TryParse(inputRef, out refIndex))
                {
                    // For example G="Gate1" with J="2" stores {"Gate1", 2}, which Gates later
                    // resolves within data set reference 2.
                    input[gate] = new object[] { inputGateName, refIndex };
                }
            }

            // Every gate that is read is recorded here, whether or not it has an input gate, so
            // the final reordering covers all of them.
            order.Add(gate);
            this._Serializer.ReadEndElement();

            if (!this._Serializer.IncludeAppState)
            {
                gate.IsSelected = false;
            }
        }

        /// <summary>
        /// The whole string is matched, so letter combinations map to combined statistic flags.
        /// Unknown text leaves the statistics as they were.
        /// </summary>
        private void GateEnum(string tag, Gate value)
        {
            var text = this._Serializer.GetAttribute(tag);
            if (text.Length >= 1)
            {
                switch (text)
                {
                    case "C":
                        value.GateStatistics = GateStatistics.Count;
                        break;

                    case "N":
                        value.GateStatistics = GateStatistics.None;
                        break;

                    case "G":
                        value.GateStatistics = GateStatistics.PercentGated;
                        break;

                    case "T":
                        value.GateStatistics = GateStatistics.PercentTotal;
                        break;

                    case "CG":
                        value.GateStatistics = GateStatistics.Count | GateStatistics.PercentGated;
                        break;

                    case "CT":
                        value.GateStatistics = GateStatistics.Count | GateStatistics.PercentTotal;
                        break;

                    case "GT":
                        value.GateStatistics = GateStatistics.PercentGated | GateStatistics.PercentTotal;
                        break;

                    case "All":
                        value.GateStatistics = GateStatistics.Count | GateStatistics.PercentGated | GateStatistics.PercentTotal;
                        break;
                }
            }
        }

        /// <summary>
        /// Resolves a history entry from the gate name G and the reference index J and appends it
        /// at the end of the history. A missing attribute, an index that does not parse, an unknown
        /// reference or an unknown gate all end in the same exception. On success the element is
        /// consumed with its start tag only, so it must be self-closing.
        /// </summary>
        private void GateHistoryListItem(string tag, GateHistoryList value)
        {
            Gate gate = null;
            if (this._Serializer.HasAttribute("G") && this._Serializer.HasAttribute("J"))
            {
                string gateName = this._Serializer.GetAttribute("G");
                string refText = this._Serializer.GetAttribute("J");

                int refIndex = 0;
                if (Invariant.TryParse(refText, out refIndex))
                {
                    DataSetRef dataSetRef = value.Owner.DataSetRefs.Find(refIndex);
                    if (dataSetRef != null)
                    {
                        gate = value.Owner.Gates.Find(dataSetRef, gateName);
                        this._Serializer.ReadStartElement(tag);
                    }
                }
            }

            if (gate == null)
            {
                throw new NotSupportedException("cannot find a valid linked gate");
            }

            value.AddAtEnd(gate);
        }

        /// <summary>
        /// Returns PointM.Default for an absent element. Text that is present goes through PointM,
        /// which also falls back to Default unless it is exactly two comma-separated parts, so an
        /// empty element gives Default as well.
        /// </summary>
        private PointM GateOffset(string tag)
        {
            string text = this.String(tag);
            if (text == null)
            {
                return SELRODEX.Kaluza.Model.PointM.Default;
            }

            return Load201.PointM(text);
        }

        private void GatePointList(GatePointList value)
        {
            // Each point is an empty P element whose O attribute holds "x,y".
            while (this._Serializer.IsStartElement("P"))
            {
                // Each point carries O, for example O="1.5,2", which adds the point (1.5, 2).
                string text = this._Serializer.GetAttribute("O");
                value.Add(Load201.PointM(text));
                // Only the start tag is read, so each P must be self-closing for the loop to find
                // the next point.
                this._Serializer.ReadStartElement("P");
            }
        }

        /// <summary>
        /// Creates the auto tool when the gate has none, then sets resolution R, tracking T and
        /// extent E only where each attribute exists, so missing ones keep the tool's current
        /// values. String then consumes the AT element, or nothing when it is absent.
        /// </summary>
        private void GetAutoGateTool(string tag, Gate value)
        {
            if (value.AutoTool == null)
            {
                value.AutoTool = new AutoGateTool();
            }

            if (this._Serializer.HasAttribute("R"))
            {
                // The values are parsed as integers with the invariant culture, so text with a
                // decimal point such as "2.5" throws.
                value.AutoTool.Resolution = Convert.ToInt32(this._Serializer.GetAttribute("R"), CultureInfo.InvariantCulture);
            }

            if (this._Serializer.HasAttribute("T"))
            {
                value.AutoTool.TrackingCoefficient = Convert.ToInt32(this._Serializer.GetAttribute("T"), CultureInfo.InvariantCulture);
            }

            if (this._Serializer.HasAttribute("E"))
            {
                value.AutoTool.ExtentCoefficient = Convert.ToInt32(this._Serializer.GetAttribute("E"), CultureInfo.InvariantCulture);
            }

            this.String(tag);
        }

        /// <summary>
        /// Reads an optional gate reference element. It returns null when the element is absent or
        /// its J index does not parse, and throws when the index parses but no gate matches. The
        /// element is consumed with ReadStartElement only, so it must be self-closing.
        /// </summary>
        private Gate GateRef(string tag, Protocol protocol)
        {
            Gate gate = null;
            if (this._Serializer.IsStartElement(tag))
            {
                string refText = this._Serializer.GetAttribute("J");
                string gateName = this._Serializer.GetAttribute("G");
                this._Serializer.ReadStartElement(tag);

                int refIndex;
                if (Invariant.TryParse(refText, out refIndex))
                {
                    gate = protocol.Gates.Find(protocol.DataSetRefs.Find(refIndex), gateName);
                    if (gate == null)
                    {
                        throw new NotSupportedException("gate not found");
                    }
                }
            }

            return gate;
        }

        /// <summary>
        /// Rebuilds the whole gate list. Each child tag selects the kind of gate created through
        /// the matching Add method: B boolean, E elliptical, L linear, P polygonal, F radar
        /// elliptical, Q radar polygonal, S radar rectangular and R rectangular. After all gates
        /// are read, input gates are resolved and the gates are reordered into file order.
        /// </summary>
        private void Gates(string tag, GateList value)
        {
            Dictionary<Gate, object[]> input = new Dictionary<Gate, object[]>();
            List<Gate> order = new List<Gate>();
            value.Clear();

            this.Element(
                tag,
                TagHandler.Add(
                    "B",
                    (string a) => this.Gate(a, value, (d, n) => value.AddBooleanGate(d, n), input, order)),
                TagHandler.Add(
                    "E",
                    (string a) => this.Gate(a, value, (d, n) => value.AddEllipticalGate(d, n), input, order)),
                TagHandler.Add(
                    "L",
                    (string a) => this.Gate(a, value, (d, n) => value.AddLinearGate(d, n), input, order)),
                TagHandler.Add(
                    "P",
                    (string a) => this.Gate(a, value, (d, n) => value.AddPolygonalGate(d, n), input, order)),
                TagHandler.Add(
                    "F",
                    (string a) => this.Gate(a, value, (d, n) => value.AddRadarEllipticalGate(d, n), input, order)),
                TagHandler.Add(
                    "Q",
                    (string a) => this.Gate(a, value, (d, n) => value.AddRadarPolygonalGate(d, n), input, order)),
                TagHandler.Add(
                    "S",
                    (string a) => this.Gate(a, value, (d, n) => value.AddRadarRectangularGate(d, n), input, order)),
                TagHandler.Add(
                    "R",
                    (string a) => this.Gate(a, value, (d, n) => value.AddRectangularGate(d, n), input, order)));

            // Input gates are resolved only after every gate in the list has been created, because
            // a gate may name an input gate that appears later in the file. Each stored pair is {
            // input gate name, data set ref index }.
            foreach (KeyValuePair<Gate, object[]> pair in input)
            {
                Gate gate = pair.Key;
                object[] reference = pair.Value;
                if (reference != null)
                {
                    string inputName = (string)reference[0];
                    int refIndex = (int)reference[1];
                    // The input gate is looked up in the same gate list, within the data set
                    // reference given by the stored index, and a miss aborts the load.
                    gate.InputGate = gate.Owner.Find(gate.Protocol.DataSetRefs.Find(refIndex), inputName);
                    if (gate.InputGate == null)
                    {
                        throw new NotSupportedException("input gate not found in collection");
                    }
                }
            }

            // Each gate is moved to the end of its data set's list in file order, so the final
            // order follows the order the gates were read in.
            foreach (Gate gate in order)
            {
                // For example gates read as A, B and C in one data set are moved to the end one
                // after another, which leaves A, B, C as the final order within that data set.
                value.MoveToEnd(gate.DataSetRef, value.IndexOf(gate));
            }
        }

        /// <summary>
        /// Parses a required element as a Guid. An absent element passes null, which the Guid
        /// constructor rejects with an exception.
        /// </summary>
        private Guid Guid(string tag)
        {
            return new Guid(this.String(tag));
        }

        /// <summary>
        /// Works like the quadrant constraint, but all four corner gates must be polygonal. The
        /// hinge bounds MINX, MAXX, MINY and MAXY and the points LT, RT, LR, UR and CT are read
        /// from attributes before the element is consumed with its start tag only.
        /// </summary>
        private void HingedGateConstraint(string tag, GateConstraintCollection value)
        {
            GateList collection = value.Owner.Gates;
            DataSetRefCollection refs = collection.Owner.DataSetRefs;
            PolygonalGate gateLL = this.FourPartMember("LLJ", "LLG", collection, refs) as PolygonalGate;
            PolygonalGate gateLR = this.FourPartMember("LRJ", "LRG", collection, refs) as PolygonalGate;
            PolygonalGate gateUL = this.FourPartMember("ULJ", "ULG", collection, refs) as PolygonalGate;
            PolygonalGate gateUR = this.FourPartMember("URJ", "URG", collection, refs) as PolygonalGate;
            if (gateLL == null)
            {
                throw new NotSupportedException("cannot find a valid lower left gate");
            }

            if (gateLR == null)
            {
                throw new NotSupportedException("cannot find a valid lower right gate");
            }

            if (gateUL == null)
            {
                throw new NotSupportedException("cannot find a valid upper left gate");
            }

            if (gateUR == null)
            {
                throw new NotSupportedException("cannot find a valid upper right gate");
            }

            // The bounds are set between BeginUpdate and EndUpdate, so the constraint applies them
            // as one change.
            HingedGateConstraint constraint = value.AddHinged(gateLL, gateLR, gateUL, gateUR);
            constraint.BeginUpdate();
            constraint.MinX = Convert.ToDouble(this._Serializer.GetAttribute("MINX"), CultureInfo.InvariantCulture);
            constraint.MaxX = Convert.ToDouble(this._Serializer.GetAttribute("MAXX"), CultureInfo.InvariantCulture);
            constraint.MinY = Convert.ToDouble(this._Serializer.GetAttribute("MINY"), CultureInfo.InvariantCulture);
            constraint.MaxY = Convert.ToDouble(this._Serializer.GetAttribute("MAXY"), CultureInfo.InvariantCulture);
            // The points use the exact "x,y" form, for example "0.5,0.25". A different number of
            // comma-separated parts gives PointM.Default.
            constraint.LeftIntersection = Load201.PointM(this._Serializer.GetAttribute("LT"));
            constraint.RightIntersection = Load201.PointM(this._Serializer.GetAttribute("RT"));
            constraint.LowerIntersection = Load201.PointM(this._Serializer.GetAttribute("LR"));
            constraint.UpperIntersection = Load201.PointM(this._Serializer.GetAttribute("UR"));
            constraint.Center = Load201.PointM(this._Serializer.GetAttribute("CT"));
            constraint.EndUpdate();
            this._Serializer.ReadStartElement(tag);
        }

        /// <summary>
        /// Builds a staggered constraint over four polygonal corner gates and copies into it the
        /// four arm lengths the helper read from attributes.
        /// </summary>
        private void StaggeredGateConstraint(string tag, GateConstraintCollection value)
        {
            this.FourPartStaggeredConstraint<PolygonalGate>(
                tag,
                value,
                (PolygonalGate ll, PolygonalGate lr, PolygonalGate ul, PolygonalGate ur, double left, double right, double lower, double upper) =>
                {
                    StaggeredGateConstraint constraint = value.AddStaggered(ll, lr, ul, ur);
                    constraint.LeftLength = left;
                    constraint.RightLength = right;
                    constraint.LowerLength = lower;
                    constraint.UpperLength = upper;
                });
        }
        #endregion

        #region HistogramPlotSheetItem

        /// <summary>
        /// Fills a histogram plot. The data set reference, input gate, statistics flags, color and
        /// Y scale codes and event display settings come from attributes. Annotations, lines,
        /// visible gates, formats, the axis, the Y range, zoom markers and the optional color event
        /// gates come from children, in that order.
        /// </summary>
        private void HistogramPlotSheetItem(string tag, HistogramPlotSheetItem value)
        {
            value.CanonicalGeometry = this._Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
            // D is required. The reference is set before PlotAxis, which checks the axis
            // measurement against this same reference.
            value.DataSetRef = this.DataSetRef("D", value.Protocol);
            value.InputGate = this.InputGate("J", "G", value.Protocol);
            // P holds the statistics flags in hexadecimal, like F.
            value.Statistics.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("P"), 16);
            this.HistogramPlotSheetItemEnum("U", value);
            this.DisplayEventInfo("DEI", value.DisplayEventInfo);
            // Defaults when the attributes are absent: smoothing level 3, opacity 180, color
            // events off.
            value.SmoothLevel = this._Serializer.HasAttribute("SL") ? int.Parse(this._Serializer.GetAttribute("SL"), CultureInfo.InvariantCulture) : 3;
            value.Opacity = this._Serializer.HasAttribute("OPA") ? byte.Parse(this._Serializer.GetAttribute("OPA"), CultureInfo.InvariantCulture) : (byte)180;
            value.ColorEventEnabled = this._Serializer.HasAttribute("CEE") ? bool.Parse(this._Serializer.GetAttribute("CEE")) : false;

            this._Serializer.ReadStartElement(tag);
            this.Element(
                "A",
                value.Annotations,
                "A",
                this.Annotation,
                (AnnotationList a) => a.Clear());

            this.Element(
                "L",
                value.Lines,
                "L",
                this.Line,
                (LineItemList l) => l.Clear());

            value.AxisFormat.Canonical = this.String("AM");
            this.Element(
                "G",
                value.VisibleGates,
                "Gate",
                this.PlotGateListItem,
                (IPlotGateList a) => a.Clear());

            value.Title = this.String("T");
            value.TitleFormat.Canonical = this.String("TM");
            value.TextFormat.Canonical = this.String("TextM");
            value.StatisticsFormat.Canonical = this.String("TSF");
            // X is the only axis of a histogram. Its attributes carry flags, statistics, scale,
            // measurement and bounds, and its text is the label.
            this.PlotAxis("X", value.Axis, value.DataSetRef);
            value.YAxisMaximum = this.Double("YAxisMaximum");
            value.YAxisMinimum = this.Double("YAxisMinimum");
            // Each ZML child adds one zoom marker. The list is cleared first, and markers with an
            // id already present are skipped.
            this.Element(
                "ZML",
                value.ZoomMarkers,
                "ZML",
                this.LoadZoomInMarkers,
                (ZoomInMarkerCollection a) => a.Clear());

            if (this._Serializer.IsStartElement("CEL"))
            {
                this.Element(
                    "CEL",
                    value.ColorEventList,
                    "Gate",
                    this.LoadColorEventConfig,
                    (IPlotGateList a) => a.Clear());
            }

            this._Serializer.ReadEndElement();

            if (!this._Serializer.IncludeAppState)
            {
                value.IsSelected = false;
                value.IsAlignFocus = false;
            }
        }

        /// <summary>
        /// Fills a cell cycle plot. Attributes give the data set reference, geometry, flags, the
        /// algorithm and constraint codes and the input gate. Children give annotations, lines,
        /// formats, the X axis, the Y range, the G1 and G2 limits and Ratio, and each of the
        /// numeric values is required.
        /// </summary>
        private void CellCyclePlotSheetItem(string tag, CellCyclePlotSheetItem value)
        {
            value.DataSetRef = this.DataSetRef("D", value.Protocol);
            value.CanonicalGeometry = this._Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
            this.CellCyclePlotSheetItemEnum("U", value);
            value.InputGate = this.InputGate("J", "G", value.Protocol);

            this._Serializer.ReadStartElement(tag);
            this.Element(
                "A",
                value.Annotations,
                "A",
                this.Annotation,
                (AnnotationList a) => a.Clear());

            this.Element(
                "L",
                value.Lines,
                "L",
                this.Line,
                (LineItemList l) => l.Clear());

            value.AxisFormat.Canonical = this.String("AM");
            value.Title = this.String("T");
            value.TitleFormat.Canonical = this.String("TM");
            value.TextFormat.Canonical = this.String("TextM");
            this.PlotAxis("X", value.Axis, value.DataSetRef);
            value.YAxisMaximum = this.Double("YAxisMaximum");
            value.YAxisMinimum = this.Double("YAxisMinimum");
            value.G1Min = this.Double("G1Min");
            value.G1Max = this.Double("G1Max");
            value.G2Min = this.Double("G2Min");
            value.G2Max = this.Double("G2Max");
            value.Ratio = this.Double("Ratio");
            this._Serializer.ReadEndElement();
        }

        /// <summary>
        /// Exact, case-sensitive match. Unknown or null text gives Default instead of throwing.
        /// </summary>
        private static ZoomInMarkerType GetZoomInMarkerType(string sTypeName)
        {
            switch (sTypeName)
            {
                case "Linear":
                    return ZoomInMarkerType.Linear;
                case "Rectangle":
                    return ZoomInMarkerType.Rectangle;
                default:
                    return ZoomInMarkerType.Default;
            }
        }

        private void LoadZoomInMarkers(string tag, ZoomInMarkerCollection value)
        {
            int id = int.Parse(this._Serializer.GetAttribute("I"));
            ZoomInMarkerType markerType = Load201.GetZoomInMarkerType(this._Serializer.GetAttribute("T"));
            // An id already present is skipped, but its element is still consumed so reading
            // continues.
            if (value.GetZoomMarker(id) != null)
            {
                this._Serializer.ReadStartElement(tag);
                return;
            }

            ZoomInMarker marker = value.Add(id, markerType);
            // When Add returns null, nothing is filled, but the element is still consumed below.
            if (marker != null)
            {
                // Linear markers are bound to a histogram's axis, and rectangle markers to a
                // scatter plot's X and Y axes. Other owners leave the axes unset.
                if (markerType == ZoomInMarkerType.Linear)
                {
                    marker.MeasurementName = this._Serializer.GetAttribute("M");
                    marker.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
                    marker.PreviousX0 = double.Parse(this._Serializer.GetAttribute("PX0"), CultureInfo.InvariantCulture);
                    marker.PreviousX1 = double.Parse(this._Serializer.GetAttribute("PX1"), CultureInfo.InvariantCulture);
                    marker.WorldX0 = double.Parse(this._Serializer.GetAttribute("WX0"), CultureInfo.InvariantCulture);
                    marker.WorldX1 = double.Parse(this._Serializer.GetAttribute("WX1"), CultureInfo.InvariantCulture);
                    HistogramPlotSheetItem histogram = value.Owner as HistogramPlotSheetItem;
                    if (histogram != null)
                    {
                        marker.CurrentAxis = histogram.Axis;
                    }
                }
                else if (markerType == ZoomInMarkerType.Rectangle)
                {
                    RectangleZoomInMarker rectangle = marker as RectangleZoomInMarker;
                    rectangle.MeasurementName = this._Serializer.GetAttribute("M");
                    rectangle.YAxisMeasurementName = this._Serializer.GetAttribute("MY");
                    rectangle.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
                    rectangle.PreviousX0 = double.Parse(this._Serializer.GetAttribute("PX0"), CultureInfo.InvariantCulture);
                    rectangle.PreviousX1 = double.Parse(this._Serializer.GetAttribute("PX1"), CultureInfo.InvariantCulture);
                    rectangle.WorldX0 = double.Parse(this._Serializer.GetAttribute("WX0"), CultureInfo.InvariantCulture);
                    rectangle.WorldX1 = double.Parse(this._Serializer.GetAttribute("WX1"), CultureInfo.InvariantCulture);
                    rectangle.PreviousY0 = double.Parse(this._Serializer.GetAttribute("PY0"), CultureInfo.InvariantCulture);
                    rectangle.PreviousY1 = double.Parse(this._Serializer.GetAttribute("PY1"), CultureInfo.InvariantCulture);
                    rectangle.WorldY0 = double.Parse(this._Serializer.GetAttribute("WY0"), CultureInfo.InvariantCulture);
                    rectangle.WorldY1 = double.Parse(this._Serializer.GetAttribute("WY1"), CultureInfo.InvariantCulture);
                    ScatterPlotSheetItem scatter = value.Owner as ScatterPlotSheetItem;
                    if (scatter != null)
                    {
                        rectangle.CurrentAxis = scatter.XAxis;
                        rectangle.CurrentYAxis = scatter.YAxis;
                    }
                }

                if (!this._Serializer.IncludeAppState)
                {
                    marker.IsSelected = false;
                }
            }

            this._Serializer.ReadStartElement(tag);
        }

        /// <summary>
        /// U holds the color mode and then the Y axis scale. For example "DP" gives Density and
        /// Percent.
        /// </summary>
        private void HistogramPlotSheetItemEnum(string tag, HistogramPlotSheetItem value)
        {
            var text = this._Serializer.GetAttribute(tag);
            if (text.Length >= 1)
            {
                value.ColorMode = Load201.ColorModeEnum(text[0]);
            }

            if (text.Length >= 2)
            {
                value.YAxisScale = Load201.BinScaleEnum(text[1]);
            }
        }

        /// <summary>
        /// U holds the algorithm code and then the constraint code. For example "OI" gives the
        /// algorithm mapped from O with ratio constraints.
        /// </summary>
        private void CellCyclePlotSheetItemEnum(string tag, CellCyclePlotSheetItem value)
        {
            var text = this._Serializer.GetAttribute(tag);
            if (text.Length >= 1)
            {
                value.AlgorithmType = Load201.AlgorithmTypeEnum(text[0]);
            }

            if (text.Length >= 2)
            {
                value.ConstraintType = Load201.ConstraintsTypeEnum(text[1]);
            }
        }
        #endregion

        #region ImageSheetItem

        /// <summary>
        /// Fills an image item from geometry, flags and the fit code, then formats, title and the
        /// last import path, and finally an optional Data block that names the cached image file.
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
                this.Element(
                    "Data",
                    value,
                    this.ImageSheetItemData);
            }

            this._Serializer.ReadEndElement();

            if (!this._Serializer.IncludeAppState)
            {
                value.IsSelected = false;
                value.IsAlignFocus = false;
            }
        }

        /// <summary>
        /// Resolves the image file. An optional Session guid selects another open cache, and
        /// otherwise the serializer's own cache is used. An optional Name then selects the file,
        /// whose copy is stored on the item and registered with the serializer.
        /// </summary>
        private void ImageSheetItemData(ImageSheetItem value)
        {
            System.Guid session = System.Guid.Empty;
            if (this._Serializer.IsStartElement("Session"))
            {
                session = new System.Guid(this.String("Session"));
            }

            FileCache cache = this._Serializer.Cache;
            if (session != System.Guid.Empty)
            {
                cache = FileCache.FindCache(session);
                if (cache == null)
                {
                    throw new KaluzaException(ModelMessages.OriginalImageNotAvailable());
                }
            }

            // Without a Name element the item's cache entry is left as it was.
            if (this._Serializer.IsStartElement("Name"))
            {
                value.CacheItem = this._Serializer.Cache.AcquireCopy(cache.Find(this.String("Name")));
                this._Serializer.AddCacheItem(value.CacheItem);
            }
        }

        /// <summary>
        /// F selects Fit and M keeps the aspect ratio. Other letters keep the current style.
        /// </summary>
        private void ImageSheetItemEnum(string tag, ImageSheetItem value)
        {
            var text = this._Serializer.GetAttribute(tag);
            if (text.Length >= 1)
            {
                switch (text[0])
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
        #endregion

        #region InformationSheetItem

        /// <summary>
        /// Fills an information table with formats, title, alternating row colors and rows. The
        /// rows are cleared first, and each Row element adds one label and value pair.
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
            value.StatisticsFormat.Canonical = this.String("TSF");
            // The even and odd row colors use the pattern format. An absent element gives the
            // default pattern.
            value.EvenColor = Load201.ColorPattern(this.String("EvenColor"));
            value.OddColor = Load201.ColorPattern(this.String("OddColor"));
            this.Element(
                "Rows",
                value,
                "Row",
                this.InformationSheetItemRow,
                (InformationSheetItem a) => a.Clear());

            this._Serializer.ReadEndElement();

            if (!this._Serializer.IncludeAppState)
            {
                value.IsSelected = false;
                value.IsAlignFocus = false;
            }
        }

        /// <summary>
        /// Both children go through String, so a row can carry a null label or a null value when
        /// its element is missing.
        /// </summary>
        private void InformationSheetItemRow(string tag, InformationSheetItem item)
        {
            this._Serializer.ReadStartElement(tag);
            string label = this.String("Label");
            string rowValue = this.String("Value");
            this._Serializer.ReadEndElement();
            item.AddRow(label, rowValue);
        }
        #endregion

        #region InputGate

        /// <summary>
        /// Resolves an optional input gate from a reference index attribute and a gate name
        /// attribute. It returns null when either attribute is missing or the index does not parse,
        /// and throws when both parse but name no gate, so a reference that no longer exists stops
        /// the load.
        /// </summary>
        private Gate InputGate(string ds, string name, Protocol protocol)
        {
            Gate gate = null;
            if (this._Serializer.HasAttribute(ds) && this._Serializer.HasAttribute(name))
            {
                string refText = this._Serializer.GetAttribute(ds);
                string gateName = this._Serializer.GetAttribute(name);

                int refIndex;
                if (Invariant.TryParse(refText, out refIndex))
                {
                    gate = protocol.Gates.Find(protocol.DataSetRefs.Find(refIndex), gateName);
                    if (gate == null)
                    {
                        throw new NotSupportedException("cannot find input gate");
                    }
                }
            }

            return gate;
        }
        #endregion

        #region Int

        /// <summary>
        /// Reads a required integer element with the invariant culture. Absent and empty elements
        /// both throw.
        /// </summary>
        private int Int(string tag)
        {
            return int.Parse(this.String(tag), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Attribute counterpart of Int, used for sizes and counts that come before their child
        /// lists.
        /// </summary>
        private int IntAttribute(string attributeName)
        {
            return int.Parse(this._Serializer.GetAttribute(attributeName), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads an optional list of index and value pairs and hands each one to the setter. For
        /// example an A element with B="2" and text 0.5 calls set(2, 0.5).
        /// </summary>
        private void IntDoublePairs(string tag, Action<int, double> set)
        {
            if (this._Serializer.IsStartElement(tag))
            {
                var empty = this._Serializer.IsEmptyElement;
                this._Serializer.ReadStartElement(tag);
                if (!empty)
                {
                    while (this._Serializer.IsStartElement("A"))
                    {
                        // Each pair is an A element whose B attribute is the index and whose text
                        // is the value.
                        int index = this._Serializer.GetIntAttribute("B");
                        set.Invoke(index, this.Double("A"));
                    }

                    this._Serializer.ReadEndElement();
                }
            }
        }
        #endregion

        #region ScaleCoefficients

        /// <summary>
        /// Copies the linear scale attributes DR, OFF, X and M into the measurement's linear
        /// coefficients. All four are required when the element exists.
        /// </summary>
        private void LinearScaleCoefficients(string tag, Measurement value)
        {
            // Coefficients are read from attributes only when the element is present.
            // AdvanceElement then consumes it.
            if (this._Serializer.IsStartElement(tag))
            {
                LinearScaleCoefficients coefficients = value.ScaleCoefficients[Scale.Linear] as LinearScaleCoefficients;
                coefficients.DisplayRange = this.DoubleAttribute("DR");
                coefficients.Offset = this.DoubleAttribute("OFF");
                coefficients.Max = this.DoubleAttribute("X");
                coefficients.Min = this.DoubleAttribute("M");
            }

            this.AdvanceElement(tag);
        }

        /// <summary>
        /// Logarithmic scale. The decades are clamped to the allowed range, and the minimum and
        /// maximum are then adjusted so that the stored range fits those decades.
        /// </summary>
        private void LogarithmicScaleCoefficients(string tag, Measurement value)
        {
            if (this._Serializer.IsStartElement(tag))
            {
                LogarithmicScaleCoefficients coefficients = value.ScaleCoefficients[Scale.Logarithmic] as LogarithmicScaleCoefficients;
                // Decades are kept at 1 or more. Values above 7 are replaced by
                // Constants.MaximumLogDecades.
                double decades = this.DoubleAttribute("D");
                if (decades < Constants.MinimumLogDecades)
                {
                    decades = Constants.MinimumLogDecades;
                }
                else if (decades > Constants.MaximumLogDecades)
                {
                    decades = Constants.MaximumLogDecades;
                }

                coefficients.Decades = decades;
                coefficients.DisplayRange = this.DoubleAttribute("DR");
                double max = this.DoubleAttribute("X");
                double min = this.DoubleAttribute("M");
                // The minimum is raised to the lowest value the decades can show. With Range 1024
                // and 4 decades, lowest = 1024 / 10^4 = 0.1024. If the raised minimum then exceeds
                // the saved maximum, the maximum becomes Range.
                double lowest = value.Range / Math.Pow(10, coefficients.Decades);
                coefficients.Min = min < lowest ? lowest : min;
                // For example with Range 1024, decades 2, a saved M of 5 and a saved X of 8: the
                // lowest value is 10.24, which raises Min to 10.24, and that exceeds 8, so Max
                // becomes 1024.
                coefficients.Max = coefficients.Min > max ? value.Range : max;
            }

            this.AdvanceElement(tag);
        }

        /// <summary>
        /// Logicle values are copied as saved, without the clamping used for the logarithmic scale.
        /// </summary>
        private void LogicleScaleCoefficients(string tag, Measurement value)
        {
            if (this._Serializer.IsStartElement(tag))
            {
                LogicleScaleCoefficients coefficients = value.ScaleCoefficients[Scale.Logicle] as LogicleScaleCoefficients;
                coefficients.Decades = this.DoubleAttribute("D");
                coefficients.DisplayRange = this.DoubleAttribute("DR");
                coefficients.Width = this.DoubleAttribute("W");
                coefficients.Max = this.DoubleAttribute("X");
                coefficients.Min = this.DoubleAttribute("M");
            }

            this.AdvanceElement(tag);
        }
        #endregion

        #region LinkedConstraints

        /// <summary>
        /// Reads Gate children, resolves each one to a gate and links them all in one constraint.
        /// The first two create it, and the rest are added in file order.
        /// </summary>
        private void LinkedGateConstraint(string tag, GateConstraintCollection value)
        {
            List<Gate> gates = new List<Gate>();
            this.Element(
                tag,
                TagHandler.Add(
                    "Gate",
                    (string a) => gates.Add(this.LinkedGateMember(a, value))));

            if (gates.Count < 2)
            {
                throw new NotSupportedException("linked gate constraint must contain at least two gates");
            }

            LinkedGateConstraint constraint = value.AddLinkedGateConstraint(gates[0], gates[1]);
            for (int k = 2; k < gates.Count; k++)
            {
                constraint.Link(gates[k]);
            }
        }

        /// <summary>
        /// Unlike FourPartMember, this throws instead of returning null when an attribute is
        /// missing or the index or reference is invalid. When the reference exists, the gate found,
        /// possibly null, is returned, and the element is consumed with its start tag only.
        /// </summary>
        private Gate LinkedGateMember(string tag, GateConstraintCollection value)
        {
            if (this._Serializer.HasAttribute("G") && this._Serializer.HasAttribute("J"))
            {
                string gateName = this._Serializer.GetAttribute("G");
                string refText = this._Serializer.GetAttribute("J");

                int refIndex = 0;
                if (Invariant.TryParse(refText, out refIndex))
                {
                    DataSetRef dataSetRef = value.Owner.DataSetRefs.Find(refIndex);
                    if (dataSetRef != null)
                    {
                        Gate gate = value.Owner.Gates.Find(dataSetRef, gateName);
                        this._Serializer.ReadStartElement(tag);
                        return gate;
                    }
                }
            }

            throw new NotSupportedException("cannot find a valid linked gate");
        }

        /// <summary>
        /// Same pattern for sheet items. Node children name items by node id, and at least two are
        /// required.
        /// </summary>
        private void LinkedSheetItemConstraint(string tag, SheetItemConstraintCollection value)
        {
            List<SheetItem> items = new List<SheetItem>();
            this.Element(
                tag,
                TagHandler.Add(
                    "Node",
                    (string a) => items.Add(this.LinkedSheetItemMember(a, value))));

            if (items.Count < 2)
            {
                throw new NotSupportedException("linked sheet item constraint must contain at least two sheet items");
            }

            LinkedSheetItemConstraint constraint = value.AddLinkedSheetItemConstraint(items[0], items[1]);
            for (int k = 2; k < items.Count; k++)
            {
                constraint.Link(items[k]);
            }
        }

        /// <summary>
        /// The node id is the element's text, parsed as an integer. All sheets must already be
        /// loaded, which Protocol ensures by reading the sheets before the sheet item constraints.
        /// </summary>
        private SheetItem LinkedSheetItemMember(string tag, SheetItemConstraintCollection value)
        {
            // A node is found by its numeric id. An unknown id throws.
            SheetItemNode node = value.Owner.Sheets.FindNode(this.Int(tag));
            if (node == null)
            {
                throw new NotSupportedException("cannot find node");
            }

            return node.Item;
        }
        #endregion

        /// <summary>
        /// Consumes one OriginalName element, self-closing or not, through AdvanceElement.
        /// </summary>
        internal void OriginalFluorescenceDetectorName(string tag, Protocol value)
        {
            this._Serializer.GetAttribute("N");
            this.AdvanceElement(tag);
        }

        #region Measurement

        /// <summary>
        /// Finds or creates a measurement by the name in N with the signal type in T, sets the
        /// force-update flag FU, which is false when absent, then reads the description, detector
        /// name, id, range, optional time step, index sorting and the Scales block.
        /// </summary>
        internal void Measurement(string tag, Protocol value)
        {
            string name = this._Serializer.GetAttribute("N");
            // T must be A, H, W, U, T or C, or SignalMeasurementEnum throws.
            SignalMeasurement mType = Load201.SignalMeasurementEnum(this._Serializer.GetAttribute("T"));
            var forceUpdate = this._Serializer.HasAttribute("FU") ? bool.Parse(this._Serializer.GetAttribute("FU")) : false;

            // An existing measurement is reused with its type updated. Otherwise one is added.
            Measurement meas = value.Measurements[name];
            if (meas == null)
            {
                meas = value._AddMeasurement(name, mType);
            }
            else
            {
                meas.MeasurementType = mType;
            }

            this._Serializer.ReadStartElement(tag);
            // The flag is assigned after ReadStartElement from the value captured earlier, because
            // attributes must be read while the start element is still current.
            meas.IsForceUpdateRange = forceUpdate;
            meas.SetDescriptionCore(this.String("Description"));
            meas.DetectorName = this.String("Detector");
            meas.ID = this.Int("ID");
            // ID and Range are required. Range is read before the scale coefficients, because the
            // logarithmic reader uses it.
            meas.Range = this.Double("Range");

            // A missing TimeStep element clears the time step to null.
            if (this._Serializer.IsStartElement("TimeStep"))
            {
                meas.TimeStep = this.Double("TimeStep");
            }
            else
            {
                meas.TimeStep = null;
            }

            Load201.MeasurementIndexSortType(this.String("IndexSorting"), meas);

            // Scales may hold LinearScale, LogScale and LogicleScale children in any order, and
            // each fills the matching coefficients object of this measurement.
            this.Element(
                "Scales",
                TagHandler.Add(
                    "LinearScale",
                    this.LinearScaleCoefficients,
                    meas),
                TagHandler.Add(
                    "LogScale",
                    this.LogarithmicScaleCoefficients,
                    meas),
                TagHandler.Add(
                    "LogicleScale",
                    this.LogicleScaleCoefficients,
                    meas));

            this._Serializer.ReadEndElement();
        }

        #region MeasurementIndexSortType & IndexSortingEnum

        /// <summary>
        /// An empty or missing sort text leaves the sort type unchanged. Unknown text becomes None.
        /// </summary>
        private static void MeasurementIndexSortType(string typeText, Measurement value)
        {
            if (!string.IsNullOrEmpty(typeText))
            {
                switch (typeText)
                {
                    case "None":
                        value.SortType = SortIndexType.None;
                        break;
                    case "SortIndexX":
                        value.SortType = SortIndexType.SortIndexX;
                        break;
                    case "SortIndexY":
                        value.SortType = SortIndexType.SortIndexY;
                        break;
                    default:
                        value.SortType = SortIndexType.None;
                        break;
                }
            }
        }
        #endregion

        #endregion

        #region MeasurementRef

        /// <summary>
        /// Enables one measurement, named by N, in the acquisition settings.
        /// </summary>
        private void MeasurementRef(string tag, GalliosAcquisitionSettings value)
        {
            string name = this._Serializer.GetAttribute("N");
            Measurement measurement = value.Protocol.Measurements[name];
            this._Serializer.ReadStartElement(tag);

            // The element is consumed before the check, but an undefined measurement still aborts
            // the load.
            if (measurement == null)
            {
                throw new NotSupportedException("Enabled measurement not defined in the protocol.");
            }

            value.AddEnabledMeasurement(measurement);
        }
        #endregion

        #region Metadata

        /// <summary>
        /// Reads one Key and Value pair from inside an Entry element and stores it by key. Either
        /// one may be null when its element is absent.
        /// </summary>
        private void Metadata(MetadataCollection value)
        {
            var key = this.String("Key");
            var metadataValue = this.String("Value");
            value[key] = metadataValue;
        }

        /// <summary>
        /// Each metadata entry is its own element holding Key and Value children. A self-closing
        /// Entry adds nothing.
        /// </summary>
        private void MetadataCollectionItem(string tag, MetadataCollection value)
        {
            this.Element(
                tag,
                value,
                this.Metadata);
        }
        #endregion

        #region CorrelationData

        /// <summary>
        /// N and unknown letters give None. R and S select the reference data set or the reference
        /// series.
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

        #endregion

        #region NullableColorPattern

        /// <summary>
        /// A color pattern is one pattern letter followed by an optional hex RGB value. "SFF0000"
        /// gives Solid with color 0xFF0000 (16711680), and "S" alone gives color 0. A null or empty
        /// value gives null, and an unknown letter throws.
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
                case 'C': pattern = Pattern.Crosshatch; break;
                case 'D': pattern = Pattern.Dot; break;
                case 'H': pattern = Pattern.Hatch; break;
                case 'S': pattern = Pattern.Solid; break;

                default: throw new NotSupportedException("bad pattern");
            }

            // Hexadecimal parsing accepts upper and lower case digits. More than eight digits
            // overflow and throw.
            int color = value.Length > 1 ? Convert.ToInt32(value.Substring(1), 16) : 0;

            return new ColorPattern() { Color = color, Pattern = pattern };
        }
        #endregion

        #region NullableDouble

        /// <summary>
        /// Absent and empty elements both give null, so unlike Double this never fails on a missing
        /// element.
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
        #endregion

        #region NullableInt

        /// <summary>
        /// Same rule as NullableDouble for integers: absent or empty gives null, and other text
        /// must parse.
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
        #endregion

        #region OverlayLayer

        /// <summary>
        /// Adds one overlay layer. Attributes give the reference D, the input gate, the optional X
        /// and Y measurements, the required scales S and SY, and the optional alpha, line style,
        /// smoothing and thickness. Title, Y title and fill color come from children.
        /// </summary>
        private void OverlayLayer(string tag, OverlayLayerCollection value)
        {
            OverlayLayer item = value.Add();
            item.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
            // The data set reference is resolved through the protocol of the new item, while the
            // input gate uses the protocol of the collection.
            item.DataSetRef = this.DataSetRef("D", item.Protocol);
            item.InputGate = this.InputGate("J", "G", value.Protocol);

            Measurement measureX = null;
            if (this._Serializer.HasAttribute("M"))
            {
                string nameX = this._Serializer.GetAttribute("M");
                measureX = item.DataSetRef.Protocol.Measurements[nameX];
                if (measureX == null)
                {
                    throw new NotSupportedException("cannot find measurement");
                }
            }

            item.Measurement = measureX;

            Measurement measureY = null;
            // Unlike M, a Y measurement name that is not found is stored as null without an error.
            if (this._Serializer.HasAttribute("MY"))
            {
                string nameY = this._Serializer.GetAttribute("MY");
                measureY = item.DataSetRef.Protocol.Measurements[nameY];
            }

            item.MeasurementY = measureY;
            // S and SY are required. ScaleEnum throws for a missing or unknown code.
            item.Scale = Load201.ScaleEnum(this._Serializer.GetAttribute("S"));
            item.ScaleY = Load201.ScaleEnum(this._Serializer.GetAttribute("SY"));
            // Optional attributes are assigned only when present, so absent ones keep the layer's
            // current values.
            if (this._Serializer.HasAttribute("Alpha"))
            {
                item.Alpha = byte.Parse(this._Serializer.GetAttribute("Alpha"), CultureInfo.InvariantCulture);
            }

            if (this._Serializer.HasAttribute("LS"))
            {
                item.LineStyle = (LineStyle)this._Serializer.GetIntAttribute("LS");
            }

            if (this._Serializer.HasAttribute("SL"))
            {
                item.SmoothLevel = int.Parse(this._Serializer.GetAttribute("SL"), CultureInfo.InvariantCulture);
            }

            if (this._Serializer.HasAttribute("LT"))
            {
                item.LineThickness = double.Parse(this._Serializer.GetAttribute("LT"), CultureInfo.InvariantCulture);
            }

            this._Serializer.ReadStartElement(tag);
            item.Title = this.String("T");
            item.TitleY = this.String("TY");
            item.FillColor = Load201.ColorPattern(this.String("FillColor"));
            this._Serializer.ReadEndElement();
        }
        #endregion

        #region OverlayMarker

        /// <summary>
        /// Adds a named marker with its flags, then reads its label offset, X0, X1 and Y. The three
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
        #endregion

        #region OverlaySheetItem

        /// <summary>
        /// Fills an overlay plot. Four hexadecimal bit fields come from F, P, R and RY, and a
        /// two-letter code from U. Children then give annotations, lines, formats, alpha, markers,
        /// layers, the X label, the Y range, the graphic and histogram types and the thumb offset
        /// ratios.
        /// </summary>
        private void OverlaySheetItem(string tag, OverlaySheetItem value)
        {
            value.CanonicalGeometry = this._Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
            value.Statistics.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("P"), 16);
            value.ScaleStatistics.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("R"), 16);
            value.ScaleStatisticsY.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("RY"), 16);

            this.OverlaySheetItemEnum("U", value);

            this._Serializer.ReadStartElement(tag);
            this.Element(
                "A",
                value.Annotations,
                "A",
                this.Annotation,
                (AnnotationList a) => a.Clear());

            this.Element(
                "L",
                value.Lines,
                "L",
                this.Line,
                (LineItemList l) => l.Clear());

            value.AxisFormat.Canonical = this.String("AM");

            value.Title = this.String("T");
            value.TitleFormat.Canonical = this.String("TM");
            value.TextFormat.Canonical = this.String("TextM");
            value.StatisticsFormat.Canonical = this.String("TSF");
            // Alpha is required and must fit in a byte.
            value.Alpha = this.Byte("Alpha");
            this.Element(
                "Markers",
                value.Markers,
                "Marker",
                this.OverlayMarker,
                (OverlayMarkerCollection a) => a.Clear());

            this.Element(
                "OverlayLayers",
                value.OverlayLayers,
                "Layer",
                this.OverlayLayer,
                (OverlayLayerCollection a) => a.Clear());

            value.XAxisLabel = this.String("XAxisLabel");
            value.YAxisMaximum = this.Double("YAxisMaximum");
            value.YAxisMinimum = this.Double("YAxisMinimum");
            // GraphicType and HistogramType are stored as whole words such as "Dot" or "Stagger".
            // Unknown words keep the current type.
            Load201.OverlayGraphicTypeEnum(this.String("GraphicType"), value);
            Load201.OverlayHistogramTypeEnum(this.String("HistogramType"), value);
            // Both ratios are required and are combined into one point, X first.
            value.AngledThumbOffsetRatio = LoadAngledThumbOffsetPoint(this.Double("ThumbXOffsetRatio"), this.Double("ThumbYOffsetRatio"));
            this._Serializer.ReadEndElement();

            if (!this._Serializer.IncludeAppState)
            {
                value.IsSelected = false;
                value.IsAlignFocus = false;
            }
        }

        /// <summary>
        /// Packs the two thumb offset ratios into a point, X first and then Y.
        /// </summary>
        private static PointM LoadAngledThumbOffsetPoint(double thumbXOffsetRatio, double thumbYOffsetRatio)
        {
            var point = new PointM(thumbXOffsetRatio, thumbYOffsetRatio);
            return point;
        }

        private static void OverlayGraphicTypeEnum(string valuestring, OverlaySheetItem value)
        {
            if (valuestring.Length >= 1)
            {
                switch (valuestring)
                {
                    case "Dot":
                        value.OverlayGraphicType = OverlayGraphicType.Dot;
                        break;
                    case "Histogram":
                        value.OverlayGraphicType = OverlayGraphicType.Histogram;
                        break;
                    case "Density":
                        value.OverlayGraphicType = OverlayGraphicType.Density;
                        break;
                }
            }
        }

        private static void OverlayHistogramTypeEnum(string valuestring, OverlaySheetItem value)
        {
            if (valuestring.Length >= 1)
            {
                switch (valuestring)
                {
                    case "Overlaid":
                        value.OverlayHistogramType = OverlayHistogramType.Overlaid;
                        break;
                    case "Offset":
                        value.OverlayHistogramType = OverlayHistogramType.Offset;
                        break;
                    case "HalfOffset":
                        value.OverlayHistogramType = OverlayHistogramType.HalfOffset;
                        break;
                    case "Stagger":
                        value.OverlayHistogramType = OverlayHistogramType.Stagger;
                        break;
                }
            }
        }

        /// <summary>
        /// The first character is the Y scale and the second the image size. Some size characters
        /// deliberately leave the size unchanged.
        /// </summary>
        private void OverlaySheetItemEnum(string tag, OverlaySheetItem value)
        {
            var text = this._Serializer.GetAttribute(tag);
            if (text.Length >= 1)
            {
                value.YAxisScale = Load201.BinScaleEnum(text[0]);
            }

            if (text.Length >= 2)
            {
                // For example "P5" gives Percent and Size512.
                switch (text[1])
                {
                    case '1':
                        value.ImageSize = ImageSize.Size128;
                        break;
                    case '2':
                        value.ImageSize = ImageSize.Size256;
                        break;
                    case '3':
                        break;
                    case '4':
                        break;
                    case '5':
                        value.ImageSize = ImageSize.Size512;
                        break;
                    case 'X':
                        value.ImageSize = ImageSize.Size2048;
                        break;
                    case 'L':
                        value.ImageSize = ImageSize.Size1024;
                        break;
                }
            }
        }

        #endregion

        #region PageNumberSheetItem

        /// <summary>
        /// Same pattern as the date and time item: the text format from the M attribute is assigned
        /// again from the TextM child.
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
                value.IsAlignFocus = false;
            }
        }

        /// <summary>
        /// C, L and S select current page only, long and short formats. Other letters keep the
        /// current format.
        /// </summary>
        private void PageNumberSheetItemEnum(string tag, PageNumberSheetItem value)
        {
            var text = this._Serializer.GetAttribute(tag);
            if (text.Length >= 1)
            {
                switch (text[0])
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

        #endregion

        #region PlotAxis

        /// <summary>
        /// Fills one plot axis from the attributes of the current element: flags F, statistics R,
        /// scale S, the optional measurement M and the bounds W. Then the element's text is read as
        /// the label. W must be present, and so must S, because ScaleEnum rejects a missing code.
        /// </summary>
        private void PlotAxis(string tag, IPlotAxis value, DataSetRef dataSet)
        {
            value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);

            value.Statistics.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("R"), 16);
            value.Scale = Load201.ScaleEnum(this._Serializer.GetAttribute("S"));

            // The measurement must exist in the plot's data set protocol, or in the owner's
            // protocol when no data set ref is given. Only the name is stored.
            if (this._Serializer.HasAttribute("M"))
            {
                string name = this._Serializer.GetAttribute("M");
                Measurement measure = null;
                if (dataSet != null)
                {
                    measure = dataSet.Protocol.Measurements[name];
                }
                else
                {
                    measure = value.Owner.Protocol.Measurements[name];
                }
                if (measure == null)
                {
                    throw new NotSupportedException("cannot find measurement");
                }
                value.MeasurementName = name;
            }

            // W holds "min;max". With only one part, just the minimum is set.
            string[] bounds = this._Serializer.GetAttribute("W").Split(';');
            if (bounds.Length >= 1)
            {
                // For example W="0.5;1000" gives Minimum 0.5 and Maximum 1000, and W="2" sets only
                // the minimum.
                value.Minimum = double.Parse(bounds[0], CultureInfo.InvariantCulture);
            }

            if (bounds.Length >= 2)
            {
                value.Maximum = double.Parse(bounds[1], CultureInfo.InvariantCulture);
            }

            // String consumes the axis element itself, so its text becomes the label, and an empty
            // element gives an empty label.
            value.Label = this.String(tag);
        }
        #endregion

        #region PlotDsc

        /// <summary>
        /// Adds a visible gate named by G in the data set reference J when both resolve. Unknown
        /// gates are skipped without an error, unlike InputGate, which throws. The element is
        /// consumed in every case with its start tag only.
        /// </summary>
        private void PlotGateListItem(string tag, IPlotGateList value)
        {
            Gate item = null;

            if (this._Serializer.HasAttribute("J") && this._Serializer.HasAttribute("G"))
            {
                string dataSetIndex = this._Serializer.GetAttribute("J");
                string gateName = this._Serializer.GetAttribute("G");

                int refIndex = 0;
                if (Invariant.TryParse(dataSetIndex, out refIndex))
                {
                    item = value.Protocol.Gates.Find(value.Protocol.DataSetRefs.Find(refIndex), gateName);
                    if (item != null)
                    {
                        value.Add(item);
                    }
                }
            }

            this._Serializer.ReadStartElement(tag);
        }

        private void PlotSheet(string tag, SheetList value)
        {
            var id = this._Serializer.GetIntAttribute("I");
            var name = this._Serializer.GetAttribute("N");
            var sheet = value.AddNewPlotSheet(id, name);
            // Anchor and maximized node ids are restored only with app state, and -1 means none.
            // They are resolved after the nodes load, because FindNode needs them in the sheet.
            var anchorID = this._Serializer.IncludeAppState && this._Serializer.HasAttribute("A") ? this._Serializer.GetIntAttribute("A") : -1;
            this.PlotSheetEnum("U", sheet);
            // Z is required. It is clamped later by Zoom.
            var zoom = this._Serializer.GetIntAttribute("Z");
            var maximizedNode = this._Serializer.IncludeAppState && this._Serializer.HasAttribute("MaximizedNode") ? this._Serializer.GetIntAttribute("MaximizedNode") : -1;

            {
                var isQCPlotSheet = false;
                if (this._Serializer.HasAttribute("IsQCPlotSheet"))
                {
                    var qcsheetattr = this._Serializer.GetAttribute("IsQCPlotSheet");
                    isQCPlotSheet = bool.Parse(qcsheetattr);
                }

                var readOnly = false;
                if (this._Serializer.HasAttribute("ReadOnly"))
                {
                    var readOnlyattr = this._Serializer.GetAttribute("ReadOnly");
                    readOnly = bool.Parse(readOnlyattr);
                }

                // ReadOnly is stored as the QC template flag. Both flags default to false when
                // their attributes are absent.
                sheet.IsQCPlotSheet = isQCPlotSheet;
                sheet.IsQCTemplatePlotSheet = readOnly;
            }

            // Zoom is applied even for an empty sheet element.
            var empty = this._Serializer.IsEmptyElement;
            this._Serializer.ReadStartElement(tag);
            Load201.Zoom(sheet, zoom);
            if (!empty)
            {
                // ScrollPosition is the first child of a sheet that is not empty and uses the
                // "x,y" form.
                sheet.ScrollPosition = this.Point("ScrollPosition");

                // Node children are read until the first other tag, and each becomes a sheet item
                // node appended to this sheet.
                this.Collection(
                    TagHandler.Add(
                        "Node",
                        (string a) => this.SheetItemNode(
                            a,
                            sheet,
                            (SheetItemNode b) => sheet.AppendNode(b))));

                this._Serializer.ReadEndElement();
            }

            if (anchorID >= 0)
            {
                sheet.AnchorPoint = sheet.FindNode(anchorID);
            }

            if (maximizedNode >= 0)
            {
                sheet.MaximizedNode = sheet.FindNode(maximizedNode);
            }
        }

        /// <summary>
        /// D selects data set grouping and F freeform. E matches but leaves the mode unchanged, as
        /// do unknown letters.
        /// </summary>
        private void PlotSheetEnum(string tag, PlotSheet value)
        {
            var text = this._Serializer.GetAttribute(tag);
            if (text.Length >= 1)
            {
                switch (text[0])
                {
                    case 'D':
                        value.GroupingMode = GroupingMode.DataSet;
                        break;

                    case 'E':
                        break;

                    case 'F':
                        value.GroupingMode = GroupingMode.Freeform;
                        break;
                }
            }
        }

        #endregion

        #region PointM

        private static PointM PointM(string value)
        {
            // The split limit of 3 makes input with more than one comma produce three parts, which
            // falls through to Default. So only an exact "x,y" is accepted, for example "12.5,3"
            // gives (12.5, 3).
            string[] parts = value.Split(new char[] { ',' }, 3);
            if (parts.Length == 2)
            {
                return new PointM(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
            }

            return SELRODEX.Kaluza.Model.PointM.Default;
        }

        /// <summary>
        /// Reads an "x,y" child element. For example "120,45" gives (120, 45).
        /// </summary>
        private PointM Point(string tag)
        {
            string text = this.String(tag);
            return PointM(text);
        }
        #endregion

        #region Protocol

        /// <summary>
        /// Loads a whole protocol. Attributes set flags, name, scale mode and two booleans.
        /// Children follow in a strict order with dependencies: detectors and measurements before
        /// gates, gates before constraints, history and sheets, and sheets before sheet item
        /// constraints and statistics.
        /// </summary>
        private void Protocol(string tag, Protocol value)
        {
            // The version is the serializer's current version, not a value read from this element.
            value.Version = this._Serializer.Version;
            value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
            value.Name = this._Serializer.GetAttribute("N");
            Load201.ProtocolScaleModeEnum(this._Serializer.GetAttribute("C"), value);
            // Convert.ToBoolean accepts "True" or "False" in any letter case and returns false for
            // null text.
            value.VersionIsOld = Convert.ToBoolean(this._Serializer.GetAttribute("O"));
            value.CYTInforLoaded = Convert.ToBoolean(this._Serializer.GetAttribute("YL"));

            this._Serializer.ReadStartElement(tag);
            // Detectors and measurements come first, because gates and plots resolve measurements
            // by name.
            this.Element(
                "Detectors",
                TagHandler.Add(
                    "Detector",
                    this.Detector,
                    value));

            this.Element(
                "Measurements",
                TagHandler.Add(
                    "Measurement",
                    this.Measurement,
                    value));

            if (this._Serializer.IsStartElement("CustomizedParameters"))
            {
                this.Element(
                    "CustomizedParameters",
                    TagHandler.Add(
                        "Parameter",
                        this.Parameter,
                        value));
            }

            value.LinkIdentifier = this.String("LinkIdentifier");
            value.DefaultEventColor = Load201.ColorPattern(this.String("DefaultEventColor"));
            // Gates are read before constraints, history and sheets, because all of those look
            // gates up by name and data set ref.
            this.Gates("Gates", value.Gates);
            this.GateConstraints("GateConstraints", value.GateConstraints);
            this.Element(
                "GateHistory",
                value.GateHistory,
                "Gate",
                this.GateHistoryListItem,
                (GateHistoryList a) => a.Clear());

            this.SheetList("Sheets", value.Sheets);
            this.SheetItemConstraintCollection("SheetItemConstraints", value.SheetItemConstraints);
            // Compensation is required and is read after the sheets.
            this.DetectorCompensation("Compensation", value.Compensation);

            if (this._Serializer.IsStartElement("AcquisitionSettings"))
            {
                this.GalliosAcquisitionSettings("AcquisitionSettings", value);
            }
            else if (value.AcquisitionSettings != null)
            {
                // When the file has no acquisition settings element, any existing settings get
                // every protocol measurement enabled.
                foreach (var measurement in value.Measurements)
                {
                    value.AcquisitionSettings.AddEnabledMeasurement(measurement);
                }
            }

            // Statistics holds AcSetting children, and each needs the data set references already
            // in place.
            this.Element(
                    "Statistics",
                    TagHandler.Add(
                        "AcSetting",
                        this.AcSetting,
                        value));

            if (this._Serializer.IsStartElement("LISExportItem"))
            {
                this.Element("LISExportItem", value, this.LISExportItem);
            }

            if (this._Serializer.IsStartElement("OriginalNames"))
            {
                this.Element(
                    "OriginalNames",
                    TagHandler.Add(
                    "OriginalName",
                    this.OriginalFluorescenceDetectorName,
                    value));
            }

            if (this._Serializer.IsStartElement("CustomQCList"))
            {
                this.Element(
                    "CustomQCList",
                    value.CustomQCList,
                    "CustomQCIndex",
                    this.LoadCustomQCList,
                    a => a.Clear());
            }

            this._Serializer.ReadEndElement();

            // Measurements are updated once, after the whole protocol, including gates and sheets,
            // has been read.
            value.UpdateMeasurements();
        }

        /// <summary>
        /// Each entry's Id, Name and Expression come from attributes. The list was cleared before
        /// the first entry by the Element helper.
        /// </summary>
        private void LoadCustomQCList(string tag, List<CustomQCIndex> value)
        {
            // An entry is kept only when it has both Name and Expression, but its element is
            // always consumed.
            if (this._Serializer.HasAttribute("Name") &&
                this._Serializer.HasAttribute("Expression"))
            {
                string id = this._Serializer.GetAttribute("Id");
                string name = this._Serializer.GetAttribute("Name");
                string expression = this._Serializer.GetAttribute("Expression");
                CustomQCIndex customQC = new CustomQCIndex(id, name, expression);
                value.Add(customQC);
            }

            this._Serializer.ReadStartElement(tag);
        }

        /// <summary>
        /// Builds a customized parameter from the Name attribute and the optional LF flag, which
        /// defaults to enabled. Then it reads the Description, the Formula and the names listed
        /// under an optional RefParams element.
        /// </summary>
        private void Parameter(string tag, Protocol value)
        {
            string name = this._Serializer.GetAttribute("Name");
            bool isEnableInFilter = true;
            if (this._Serializer.HasAttribute("LF"))
            {
                isEnableInFilter = bool.Parse(this._Serializer.GetAttribute("LF"));
            }

            this._Serializer.ReadStartElement(tag);

            string description = this.String("Description");
            string formula = this.String("Formula");
            List<string> refparams = new List<string>();

            if (this._Serializer.IsStartElement("RefParams"))
            {
                this._Serializer.ReadStartElement("RefParams");
                while (this._Serializer.IsStartElement("RefParam"))
                {
                    string refparam = this._Serializer.GetAttribute("Name");
                    refparams.Add(refparam);
                    // Each RefParam carries its name as an attribute and is consumed with its
                    // start tag only, so it must be self-closing.
                    this._Serializer.ReadStartElement("RefParam");
                }

                this._Serializer.ReadEndElement();
            }

            CustomizedParameter parameter = new CustomizedParameter(name, description, formula, refparams);
            parameter.IsEnabled = isEnableInFilter;
            // Adding a duplicate parameter name is left to the CustomizedParameters collection.
            value.CustomizedParameters.Add(name, parameter);

            this._Serializer.ReadEndElement();
        }

        #region LIS
        /// <summary>
        /// Clears the keyword, plot and statistic lists, then reads plot, statistic, keyword and
        /// information entries. Each group must form one run and appear in that order, because each
        /// while loop stops at the first different tag.
        /// </summary>
        private void LISExportItem(Protocol value)
        {
            value.LISExportItem.ExportKeyWords.Clear();
            value.LISExportItem.ExportPlots.Clear();
            value.LISExportItem.ExportStatistics.Clear();

            while (this._Serializer.IsStartElement("LISExportPlot"))
            {
                this.Element("LISExportPlot", value, this.LISExportPlot);
            }

            while (this._Serializer.IsStartElement("LISExportStatistic"))
            {
                this.Element("LISExportStatistic", value, this.LISExportStatistic);
            }

            while (this._Serializer.IsStartElement("LISExportKeyWord"))
            {
                this.Element("LISExportKeyWord", value, this.LISExportKeyWord);
            }

            while (this._Serializer.IsStartElement("LISExportInformation"))
            {
                this.Element("LISExportInformation", value, this.LISExportInformation);
            }

            // SelectPlotNodeId is required. SampleID and UniversalID may be absent and then become
            // null.
            value.LISExportItem.SelectPlotNodeId = this.Int("SelectPlotNodeId");

            value.LISExportItem.SampleID = this.String("SampleID");
            value.LISExportItem.UniversalID = this.String("UniversalID");

            if (this._Serializer.IsStartElement("UseFCSSampleID"))
            {
                value.LISExportItem.UseFCSSampleID = this.Boolean("UseFCSSampleID");
            }
        }

        /// <summary>
        /// Reads the common Channel, Description, Value and ID fields, then the
        /// LISKeyWordItemSource block that supplies the keyword source.
        /// </summary>
        private void LISExportKeyWord(Protocol value)
        {
            string channel = this.String("Channel");
            string desc = this.String("Description");
            string currValue = this.String("Value");
            int id = this.Int("ID");

            LISNodeItem item = new LISNodeItem(channel, desc, currValue, id);
            item.LISItemType = ItemType.KeyWordItem;

            // The source element is required. A self-closing one leaves LISKeyWordItemSource
            // unset.
            this.Element<LISNodeItem>("LISKeyWordItemSource", item, this.KeyWordItem);
            value.LISExportItem.ExportKeyWords.Add(item);
        }

        /// <summary>
        /// Information entries add the id of a sheet item node.
        /// </summary>
        private void LISExportInformation(Protocol value)
        {
            string channel = this.String("Channel");
            string desc = this.String("Description");
            string currValue = this.String("Value");
            int id = this.Int("ID");

            LISNodeItem item = new LISNodeItem(channel, desc, currValue, id);
            item.LISItemType = ItemType.Information;
            item.LISSheetItemNodeID = this.Int("LISSheetItemNodeID");

            value.LISExportItem.ExportInformations.Add(item);
        }

        /// <summary>
        /// ID and DataSetIndex are required integers. Key and Value may be null.
        /// </summary>
        private void KeyWordItem(LISNodeItem item)
        {
            int id = this.Int("ID");
            string key = this.String("Key");
            string itemValue = this.String("Value");
            int dataSetIndex = this.Int("DataSetIndex");

            KeyWordItem keyItem = new KeyWordItem(key, itemValue, id);
            keyItem.DataSetIndex = dataSetIndex;

            item.LISKeyWordItemSource = keyItem;
        }

        private void LISExportStatistic(Protocol value)
        {
            string channel = this.String("Channel");
            string desc = this.String("Description");
            string currValue = this.String("Value");
            int id = this.Int("ID");

            LISNodeItem item = new LISNodeItem(channel, desc, currValue, id);
            item.LISItemType = ItemType.StatisticItem;
            item.LISStatisticItemSource = new SelectStatisticItem();

            // ScaleType is read after the child fields, while the reader sits on the next start
            // tag, so it belongs to the LISStatisticItemSource element.
            string scaleName = this._Serializer.GetAttribute("ScaleType");
            item.LISStatisticItemSource.ScaleType = Load201.ScaleEnum(scaleName);

            this.Element<SelectStatisticItem>("LISStatisticItemSource", item.LISStatisticItemSource, this.SelectStatisticItem);

            value.LISExportItem.ExportStatistics.Add(item);
        }

        /// <summary>
        /// Reads the fields of the statistic source in a fixed order. The integers, Value and
        /// IsValid are required, and the names may be null.
        /// </summary>
        private void SelectStatisticItem(SelectStatisticItem item)
        {
            item.ParameterStatisticIndex = this.Int("ParameterStatisticIndex");
            item.PopulationStatisticIndex = this.Int("PopulationStatisticIndex");
            item.DataSetIndex = this.Int("DataSetIndex");
            item.DataSetName = this.String("DataSetName");
            item.GateId = this.Int("GateId");
            item.GateName = this.String("GateName");
            item.ParameterIndex = this.Int("ParameterIndex");
            item.ParameterName = this.String("ParameterName");
            item.ScaleName = this.String("ScaleName");
            item.StatisticName = this.String("StatisticName");
            item.Value = this.Double("Value");
            item.IsValid = this.Boolean("IsValid");
        }

        /// <summary>
        /// Plot entries carry the node id of the exported sheet item.
        /// </summary>
        private void LISExportPlot(Protocol value)
        {
            string channel = this.String("Channel");
            string desc = this.String("Description");
            string currValue = this.String("Value");
            int id = this.Int("ID");

            LISNodeItem item = new LISNodeItem(channel, desc, currValue, id);
            item.LISItemType = ItemType.PlotItem;
            item.LISSheetItemNodeID = this.Int("LISSheetItemNodeID");

            value.LISExportItem.ExportPlots.Add(item);
        }

        #endregion
        #endregion

        #region QuadrantGateConstraint

        /// <summary>
        /// Quadrant constraints need four rectangular gates. The helper resolves and type-checks
        /// them, and AddQuadrant then creates the constraint.
        /// </summary>
        private void QuadrantGateConstraint(string tag, GateConstraintCollection value)
        {
            this.FourPartConstraint<RectangularGate>(
                tag,
                value,
                (RectangularGate ll, RectangularGate lr, RectangularGate ul, RectangularGate ur) =>
                    value.AddQuadrant(ll, lr, ul, ur));
        }
        #endregion

        #region StaggeredGateConstraint

        /// <summary>
        /// Same corner resolution as FourPartConstraint, plus four length attributes, LT, RT, LR
        /// and UR, passed to the callback after the gates.
        /// </summary>
        private void FourPartStaggeredConstraint<T>(string tag, GateConstraintCollection value, Action<T, T, T, T, double, double, double, double> action)
            where T : Gate
        {
            GateList collection = value.Owner.Gates;
            DataSetRefCollection refs = collection.Owner.DataSetRefs;
            T gateLL = this.FourPartMember("LLJ", "LLG", collection, refs) as T;
            T gateLR = this.FourPartMember("LRJ", "LRG", collection, refs) as T;
            T gateUL = this.FourPartMember("ULJ", "ULG", collection, refs) as T;
            T gateUR = this.FourPartMember("URJ", "URG", collection, refs) as T;
            if (gateLL == null)
            {
                throw new NotSupportedException("cannot find a valid lower left gate");
            }

            if (gateLR == null)
            {
                throw new NotSupportedException("cannot find a valid lower right gate");
            }

            if (gateUL == null)
            {
                throw new NotSupportedException("cannot find a valid upper left gate");
            }

            if (gateUR == null)
            {
                throw new NotSupportedException("cannot find a valid upper right gate");
            }

            // The four lengths are required attributes and are parsed with invariant culture.
            double left = double.Parse(this._Serializer.GetAttribute("LT"), CultureInfo.InvariantCulture);
            double right = double.Parse(this._Serializer.GetAttribute("RT"), CultureInfo.InvariantCulture);
            double lower = double.Parse(this._Serializer.GetAttribute("LR"), CultureInfo.InvariantCulture);
            double upper = double.Parse(this._Serializer.GetAttribute("UR"), CultureInfo.InvariantCulture);
            action.Invoke(gateLL, gateLR, gateUL, gateUR, left, right, lower, upper);
            this._Serializer.ReadStartElement(tag);
        }
        #endregion

        #region RadarPlotAxis

        /// <summary>
        /// Adds a radar axis for measurement M with scale S, length H and angle L, all required,
        /// then reads IsAnimating and Label.
        /// </summary>
        private void RadarPlotAxis(string tag, RadarPlotAxisCollection value)
        {
            string name = this._Serializer.GetAttribute("M");
            Measurement measure = value.Owner.DataSetRef.Protocol.Measurements[name];
            if (measure == null)
            {
                throw new NotSupportedException("cannot find measurement");
            }

            Scale scale = Load201.ScaleEnum(this._Serializer.GetAttribute("S"));
            RadarPlotAxis item = value.Add(measure, scale);
            item.Length = double.Parse(this._Serializer.GetAttribute("H"), CultureInfo.InvariantCulture);
            item.Angle = double.Parse(this._Serializer.GetAttribute("L"), CultureInfo.InvariantCulture);
            this._Serializer.ReadStartElement(tag);
            item.IsAnimating = this.Boolean("IsAnimating");
            item.Label = this.String("Label");
            this._Serializer.ReadEndElement();
        }

        #endregion

        #region RadarPlotSheetItem

        /// <summary>
        /// Fills a radar plot. Attributes give the reference, input gate, statistics, the color and
        /// image size code and the required zoom Z. Children give annotations, lines, formats,
        /// visible gates, the animation rate, the axes and the origin.
        /// </summary>
        private void RadarPlotSheetItem(string tag, RadarPlotSheetItem value)
        {
            value.CanonicalGeometry = this._Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
            value.DataSetRef = this.DataSetRef("D", value.Protocol);
            value.InputGate = this.InputGate("J", "G", value.Protocol);
            value.Statistics.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("P"), 16);
            this.RadarPlotSheetItemEnum("U", value);
            // Zoom here is a double parsed from Z, unlike sheet zoom, which is an integer clamped
            // by Zoom.
            value.Zoom = double.Parse(this._Serializer.GetAttribute("Z"), System.Globalization.CultureInfo.InvariantCulture);

            this._Serializer.ReadStartElement(tag);
            this.Element(
                "A",
                value.Annotations,
                "A",
                this.Annotation,
                (AnnotationList a) => a.Clear());

            this.Element(
                "L",
                value.Lines,
                "L",
                this.Line,
                (LineItemList l) => l.Clear());

            value.AxisFormat.Canonical = this.String("AM");

            this.Element(
                "G",
                value.VisibleGates,
                "Gate",
                this.PlotGateListItem,
                (IPlotGateList a) => a.Clear());

            value.Title = this.String("T");
            value.TitleFormat.Canonical = this.String("TM");
            value.TextFormat.Canonical = this.String("TextM");
            value.StatisticsFormat.Canonical = this.String("TSF");
            value.AnimationRate = this.Double("AnimationRate");
            
            this.Element(
                "Axes",
                value.Axes,
                "Axis",
                this.RadarPlotAxis,
                (RadarPlotAxisCollection a) => a.Clear());

            // Origin is an "x,y" point.
            value.Origin = this.Point("Origin");

            this._Serializer.ReadEndElement();

            if (!this._Serializer.IncludeAppState)
            {
                value.IsSelected = false;
                value.IsAlignFocus = false;
            }
        }

        /// <summary>
        /// For example "D9" gives Density and Size512. The size codes 7, 8, 9, A and B run from 128
        /// to 2048.
        /// </summary>
        private void RadarPlotSheetItemEnum(string tag, RadarPlotSheetItem value)
        {
            string text = this._Serializer.GetAttribute(tag);
            if (text.Length >= 1)
            {
                switch (text[0])
                {
                    case 'S':
                        value.ColorMode = ColorMode.Solid;
                        break;

                    case 'D':
                        value.ColorMode = ColorMode.Density;
                        break;

                    case 'E':
                        value.ColorMode = ColorMode.Event;
                        break;
                }
            }

            if (text.Length >= 2)
            {
                switch (text[1])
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

        #endregion

        #region ReportSheet

        /// <summary>
        /// Creates a sheet that compares two report sheets by id. The sheets it refers to must come
        /// earlier in the same list, because FindSheet runs immediately.
        /// </summary>
        private void ComparedReportSheet(string tag, SheetList value)
        {
            var id = this._Serializer.GetIntAttribute("I");
            var name = this._Serializer.GetAttribute("N");
            // For compared sheets, the sheet and its anchor are created only when the element has
            // content.
            var anchorNodeId = this._Serializer.IncludeAppState && this._Serializer.HasAttribute("A") ? this._Serializer.GetIntAttribute("A") : -1;
            var zoom = this._Serializer.GetIntAttribute("Z");
            var empty = this._Serializer.IsEmptyElement;
            this._Serializer.ReadStartElement(tag);

            if (!empty)
            {
                var leftSheetId = this.Int("LeftSheetId");
                var rightSheetId = this.Int("RightSheetId");
                var comparedReport = value.AddNewComparedReportSheet(id, name, leftSheetId, rightSheetId);
                // Zoom is clamped as for the other sheets.
                Load201.Zoom(comparedReport, zoom);
                // A sheet id of -1 means that side of the comparison has no report sheet.
                comparedReport.ReportSheets[0] = leftSheetId != -1 ? value.FindSheet(leftSheetId) as ReportSheet : null;
                comparedReport.ReportSheets[1] = rightSheetId != -1 ? value.FindSheet(rightSheetId) as ReportSheet : null;
                comparedReport.ActiveSheetIndex = this.Int("ActiveSheetIndex");
                this._Serializer.ReadEndElement();
                if (anchorNodeId >= 0)
                {
                    comparedReport.AnchorPoint = comparedReport.FindNode(anchorNodeId);
                }
            }
        }

        /// <summary>
        /// Creates a report sheet with id, name, orientation and zoom, then reads the margins, page
        /// size, scroll position, grid flag and its Node and MasterNode children.
        /// </summary>
        private void ReportSheet(string tag, SheetList value)
        {
            var id = this._Serializer.GetIntAttribute("I");
            var name = this._Serializer.GetAttribute("N");
            var sheet = value.AddNewReportSheet(id, name);
            var anchorNodeId = this._Serializer.IncludeAppState && this._Serializer.HasAttribute("A") ? this._Serializer.GetIntAttribute("A") : -1;
            this.ReportSheetEnum("U", sheet);
            var zoom = this._Serializer.GetIntAttribute("Z");

            {
                // Report sheets are always marked as not QC plot sheets here. Only ReadOnly can
                // set the template flag.
                var isQCPlotSheet = false;

                var readOnly = false;
                if (this._Serializer.HasAttribute("ReadOnly"))
                {
                    var readOnlyattr = this._Serializer.GetAttribute("ReadOnly");
                    readOnly = bool.Parse(readOnlyattr);
                }

                sheet.IsQCPlotSheet = isQCPlotSheet;
                sheet.IsQCTemplatePlotSheet = readOnly;
            }

            var empty = this._Serializer.IsEmptyElement;
            this._Serializer.ReadStartElement(tag);
            Load201.Zoom(sheet, zoom);
            if (!empty)
            {
                // The margins and ShowGrid are required. PageSize is a nested element with Height
                // and Width.
                sheet.BottomMargin = this.Double("BottomMargin");
                sheet.LeftMargin = this.Double("LeftMargin");
                sheet.PageSize = this.SizeM("PageSize");
                sheet.RightMargin = this.Double("RightMargin");
                sheet.ScrollPosition = this.Point("ScrollPosition");
                sheet.ShowGrid = this.Boolean("ShowGrid");
                sheet.TopMargin = this.Double("TopMargin");

                // ReportSheet can have both "Node" and "MasterNode".
                this.Collection(
                    Load201.TagHandler.Add(
                        "Node",
                        (string a) =>
                        this.SheetItemNode(
                            a,
                            sheet,
                            (SheetItemNode b) => sheet.AppendNode(b))),

                    Load201.TagHandler.Add(
                        "MasterNode",
                        (string a) =>
                        this.SheetItemNode(
                            a,
                            sheet,
                            (SheetItemNode b) => sheet.AppendMasterNode(b))));

                this._Serializer.ReadEndElement();
            }

            if (anchorNodeId >= 0)
            {
                sheet.AnchorPoint = sheet.FindNode(anchorNodeId);
            }
        }

        /// <summary>
        /// L and P select landscape or portrait. Other letters keep the current orientation.
        /// </summary>
        private void ReportSheetEnum(string tag, ReportSheet value)
        {
            var text = this._Serializer.GetAttribute(tag);
            if (text.Length >= 1)
            {
                switch (text[0])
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

        #endregion

        #region Scale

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
                    return Scale.Unknown;
            }

            throw new NotSupportedException("unknown scale");
        }

        #endregion

        #region ScatterPlotSheetItem
        /// <summary>
        /// Fills a scatter plot. Attributes give the color bands B, the reference D, geometry,
        /// flags, the color event flag, the input gate, statistics, the band count CBN and the
        /// custom band colors CS and CE, followed by the event display info and the three-letter U
        /// code. Children then give annotations, lines, formats, visible gates, the X and Y axes,
        /// zoom markers and the optional color event gates.
        /// </summary>
        private void ScatterPlotSheetItem(string tag, ScatterPlotSheetItem value)
        {
            // Bands are read straight from the current start element. Attribute reads may come in
            // any order, as long as they come before ReadStartElement.
            this.ColorBandList("B", value.ColorBands);
            value.DataSetRef = this.DataSetRef("D", value.Protocol);
            value.CanonicalGeometry = this._Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
            value.ColorEventEnabled = this._Serializer.HasAttribute("CEE") ? bool.Parse(this._Serializer.GetAttribute("CEE")) : false;
            value.InputGate = this.InputGate("J", "G", value.Protocol);
            value.Statistics.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("P"), 16);
            // Convert.ToInt32 returns 0 for null text.
            value.ColorBandNum = Convert.ToInt32(this._Serializer.GetAttribute("CBN"));
            value.CustomColorBandStart = Load201.ColorPattern(this._Serializer.GetAttribute("CS"));
            value.CustomColorBandEnd = Load201.ColorPattern(this._Serializer.GetAttribute("CE"));

            this.DisplayEventInfo("DEI", value.DisplayEventInfo);
            this.ScatterPlotSheetItemEnum("U", value);

            this._Serializer.ReadStartElement(tag);
            this.Element(
                "A",
                value.Annotations,
                "A",
                this.Annotation,
                (AnnotationList a) => a.Clear());

            this.Element(
                "L",
                value.Lines,
                "L",
                this.Line,
                (LineItemList l) => l.Clear());

            value.AxisFormat.Canonical = this.String("AM");
            this.Element(
                "G",
                value.VisibleGates,
                "Gate",
                this.PlotGateListItem,
                (IPlotGateList a) => a.Clear());

            value.Title = this.String("T");
            value.TitleFormat.Canonical = this.String("TM");
            value.TextFormat.Canonical = this.String("TextM");
            value.StatisticsFormat.Canonical = this.String("TSF");
            // X is read before Y, and both check their measurement against the data set reference
            // of this plot.
            this.PlotAxis("X", value.XAxis, value.DataSetRef);
            this.PlotAxis("Y", value.YAxis, value.DataSetRef);
            this.Element(
                "ZML",
                value.ZoomMarkers,
                "ZML",
                this.LoadZoomInMarkers,
                (ZoomInMarkerCollection a) => a.Clear());

            if (this._Serializer.IsStartElement("CEL"))
            {
                this.Element(
                    "CEL",
                    value.ColorEventList,
                    "Gate",
                    this.LoadColorEventConfig,
                    (IPlotGateList a) => a.Clear());
            }

            this._Serializer.ReadEndElement();

            if (!this._Serializer.IncludeAppState)
            {
                value.IsSelected = false;
                value.IsAlignFocus = false;
            }
        }

        /// <summary>
        /// Same resolution as PlotGateListItem, but the gate is added to the color event list.
        /// </summary>
        private void LoadColorEventConfig(string tag, IPlotGateList value)
        {
            Gate item = null;
            if (this._Serializer.HasAttribute("J") && this._Serializer.HasAttribute("G"))
            {
                string dataSetIndex = this._Serializer.GetAttribute("J");
                string gateName = this._Serializer.GetAttribute("G");

                int refIndex = 0;
                if (Invariant.TryParse(dataSetIndex, out refIndex))
                {
                    item = value.Protocol.Gates.Find(value.Protocol.DataSetRefs.Find(refIndex), gateName);
                    if (item != null)
                    {
                        value.Add(item);
                    }
                }
            }

            this._Serializer.ReadStartElement(tag);
        }

        /// <summary>
        /// U carries the color mode, the event display mode and the image size by position. For
        /// example "EO8" gives Event, Outliers and Size256.
        /// </summary>
        private void ScatterPlotSheetItemEnum(string tag, ScatterPlotSheetItem value)
        {
            var text = this._Serializer.GetAttribute(tag);
            if (text.Length >= 1)
            {
                switch (text[0])
                {
                    case 'S':
                        value.ColorMode = ColorMode.Solid;
                        break;

                    case 'D':
                        value.ColorMode = ColorMode.Density;
                        break;

                    case 'E':
                        value.ColorMode = ColorMode.Event;
                        break;
                }
            }

            if (text.Length >= 2)
            {
                switch (text[1])
                {
                    case 'N':
                        value.EventDisplayMode = EventDisplayMode.None;
                        break;

                    case 'O':
                        value.EventDisplayMode = EventDisplayMode.Outliers;
                        break;

                    case 'A':
                        value.EventDisplayMode = EventDisplayMode.All;
                        break;
                }
            }

            if (text.Length >= 3)
            {
                switch (text[2])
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
        #endregion

        /// <summary>
        /// Parses the event display attribute and updates only the fields present. For "P,,25" the
        /// empty entry is removed, so 25 becomes the count and the percentage is not set.
        /// </summary>
        private void DisplayEventInfo(string tag, DisplayEventInfo value)
        {
            if (value == null)
            {
                value = new DisplayEventInfo();
            }

            var readString = this._Serializer.GetAttribute(tag);
            // DEI is "type,count,percentage", for example "F,5000,10.5". Empty entries are
            // removed, so later fields shift left when one is blank.
            var arr = readString.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            if (arr.Length >= 1)
            {
                var tyepStr = arr[0];
                if (tyepStr.Length >= 1)
                {
                    switch (tyepStr[0])
                    {
                        case 'A':
                            value.Type = DisplayEventType.All;
                            break;

                        case 'F':
                            value.Type = DisplayEventType.FixNumber;
                            break;

                        case 'P':
                            value.Type = DisplayEventType.Percentage;
                            break;
                    }
                }
            }

            if (arr.Length >= 2)
            {
                var countStr = arr[1];
                value.Count = Convert.ToInt32(countStr);
            }

            if (arr.Length >= 3)
            {
                var perStr = arr[2];
                value.Percentage = Convert.ToDouble(perStr);
            }
        }

        /// <summary>
        /// Clears the sheet item constraints and reads each Linked child into a linked sheet item
        /// constraint.
        /// </summary>
        private void SheetItemConstraintCollection(string tag, SheetItemConstraintCollection value)
        {
            value.Clear();
            this.Element(
                tag,
                TagHandler.Add(
                    "Linked",
                    this.LinkedSheetItemConstraint,
                    value));
        }

        /// <summary>
        /// Reads one Node: the id I, then exactly one child whose tag selects the item type, then
        /// the Node end tag. The node is appended through the callback, which decides whether it
        /// becomes a normal or a master node.
        /// </summary>
        private void SheetItemNode(string tag, Sheet sheet, Action<SheetItemNode> append)
        {
            var id = this._Serializer.GetIntAttribute("I");

            this._Serializer.ReadStartElement(tag);
            
            // The node is appended with a placeholder item before its content is read. The
            // placeholder is then replaced by the item type the child tag selects. An unknown
            // child tag throws.
            var node = new SheetItemNode(sheet, id, new TextSheetItem());
            append.Invoke(node);

            // Child tags: C correlation, D date and time, H histogram, CellCycle, M image, N
            // information, O overlay, P page number, R radar, S scatter, T statistics, X text, E
            // tree, Q QC, Y cyto settings, InEx extended information.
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
            else if (this._Serializer.IsStartElement("CellCycle"))
            {
                node.Item = new CellCyclePlotSheetItem();
                this.CellCyclePlotSheetItem("CellCycle", (CellCyclePlotSheetItem)node.Item);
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
            else if (this._Serializer.IsStartElement("Q"))
            {
                node.Item = new QCSheetItem();
                this.QCPlotSheetItem("Q", (QCSheetItem)node.Item);
            }
            else if (this._Serializer.IsStartElement("Y"))
            {
                node.Item = new CytoSettingsSheetItem();
                this.CytoSettingsPlotSheetItem("Y", (CytoSettingsSheetItem)node.Item);
            }
            else if (this._Serializer.IsStartElement("InEx"))
            {
                node.Item = new InformationExSheetItem();
                this.InformationExSheetItem("InEx", (InformationExSheetItem)node.Item);
            }
            else
            {
                throw new NotSupportedException();
            }

            this._Serializer.ReadEndElement();
        }

        #region InformationEx
        /// <summary>
        /// Fills an extended information table. Column definitions come from Cols, each identified
        /// by a guid, and then come rows whose cells are keyed by those column guids.
        /// </summary>
        private void InformationExSheetItem(string tag, InformationExSheetItem value)
        {
            value.CanonicalGeometry = this._Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);

            this._Serializer.ReadStartElement(tag);

            value.AxisFormat.Canonical = this.String("AM");
            value.Title = this.String("T");
            value.TitleFormat.Canonical = this.String("TM");
            value.TextFormat.Canonical = this.String("TextM");

            this.Element(
                "Cols",
                value.ColumnDefinitions,
                "Col",
                this.InformationExSheetItemColumn,
                (List<InformationExColumnDefinition> a) => a.Clear());

            this.Element(
                "Rows",
                TagHandler.Add(
                    "Row",
                    this.InformationExSheetItemRow,
                    value));
            
            this._Serializer.ReadEndElement();

            if (!this._Serializer.IncludeAppState)
            {
                value.IsSelected = false;
                value.IsAlignFocus = false;
            }
        }

        /// <summary>
        /// Each Col child of a row gives a column guid K and cell text V. For a row with two cells
        /// the dictionary holds two entries.
        /// </summary>
        private void InformationExSheetItemRow(string tag, InformationExSheetItem value)
        {
            this._Serializer.ReadStartElement(tag);

            Dictionary<Guid, string> cellValues = new Dictionary<Guid, string>();
            while (_Serializer.IsStartElement("Col"))
            {
                // A missing K attribute leaves an empty string, and the Guid constructor rejects
                // that with an exception.
                string guidString = this._Serializer.HasAttribute("K") ? this._Serializer.GetAttribute("K") : string.Empty;
                string valueString = this._Serializer.HasAttribute("V") ? this._Serializer.GetAttribute("V") : string.Empty;

                // A duplicate column key in one row makes Dictionary.Add throw.
                cellValues.Add(new Guid(guidString), valueString);
                // Cells are consumed with their start tag only, so each Col must be self-closing.
                this._Serializer.ReadStartElement("Col");
            }

            value.AddRow(cellValues);
            this._Serializer.ReadEndElement();
        }

        /// <summary>
        /// Builds one column definition. Every style attribute is optional and falls back to a
        /// default: an empty caption, the default ColorPattern, the default font family and size of
        /// sheet items, center alignment, not bold and a NaN width. The guid comes from the element
        /// text.
        /// </summary>
        private void InformationExSheetItemColumn(string tag, List<InformationExColumnDefinition> colList)
        {
            // CBD marks a gap column, and an absent attribute means false.
            var isGapedColumn = this._Serializer.HasAttribute("CBD") && bool.Parse(this._Serializer.GetAttribute("CBD"));

            var cap = this._Serializer.HasAttribute("C") ? this._Serializer.GetAttribute("C") : string.Empty;
            var cbcolor = this._Serializer.HasAttribute("CBC")
                              ? Load201.ColorPattern(this._Serializer.GetAttribute("CBC"))
                              : new ColorPattern();
            var cfcolor = this._Serializer.HasAttribute("CFC")
                              ? Load201.ColorPattern(this._Serializer.GetAttribute("CFC"))
                              : new ColorPattern();
            var cfface = this._Serializer.HasAttribute("CFF")
                             ? this._Serializer.GetAttribute("CFF")
                             : SheetItem.DefaultTextFormat.FontFamily;
            var cfsize = this._Serializer.HasAttribute("CFS")
                             ? this.DoubleAttribute("CFS")
                             : SheetItem.DefaultTextFormat.FontSize.Value;
            var hbcolor = this._Serializer.HasAttribute("HBC")
                              ? Load201.ColorPattern(this._Serializer.GetAttribute("HBC"))
                              : new ColorPattern();
            var hfcolor = this._Serializer.HasAttribute("HFC")
                              ? Load201.ColorPattern(this._Serializer.GetAttribute("HFC"))
                              : new ColorPattern();
            var hface = this._Serializer.HasAttribute("HFF")
                            ? this._Serializer.GetAttribute("HFF")
                            : SheetItem.DefaultTextFormat.FontFamily;
            var hsize = this._Serializer.HasAttribute("HFS")
                            ? this.DoubleAttribute("HFS")
                            : SheetItem.DefaultTextFormat.FontSize.Value;
            // The header alignment is Center unless HTA is L or R.
            var hhoriAlign = this._Serializer.HasAttribute("HTA") ? this.ConvertStringToAlignment(this._Serializer.GetAttribute("HTA")) : CaptionAlignment.Center;
            var itliceControl = this._Serializer.HasAttribute("ICF") && bool.Parse(this._Serializer.GetAttribute("ICF"));
            var itlheControl = this._Serializer.HasAttribute("IHF") && bool.Parse(this._Serializer.GetAttribute("IHF"));
            // A missing CW gives NaN as the column width.
            var colWidth = this._Serializer.HasAttribute("CW") ? this.DoubleAttribute("CW") : double.NaN;
            
            // Guid reads the Col element itself, uses its text as the column id and consumes it.
            var guidValue = this.Guid(tag);
            var columnDef = new InformationExColumnDefinition(guidValue, isGapedColumn)
            {
                CellsBackgroundColor = cbcolor,
                CellsFontColor = cfcolor,
                CellsFontFamilyName = cfface,
                CellsFontSize = cfsize,
                HeaderBackgroundColor = hbcolor,
                HeaderFontColor = hfcolor,
                HeaderFontFamilyName = hface,
                HeaderFontSize = hsize,
                HeaderTextAlignment = hhoriAlign,
                IsCellsFontInBold = itliceControl,
                IsHeaderFontInBold = itlheControl,
                ColumnWidth = colWidth,
                Caption = cap
            };

            colList.Add(columnDef);
        }

        /// <summary>
        /// Exact match. Lower case or any other text stays Center.
        /// </summary>
        private CaptionAlignment ConvertStringToAlignment(string getAttribute)
        {
            var result = CaptionAlignment.Center;
            switch (getAttribute)
            {
                case "L": result = CaptionAlignment.Left; break;
                case "R": result = CaptionAlignment.Right; break;
                case "C": result = CaptionAlignment.Center; break;
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Reads all sheets of a protocol in file order, dispatching PlotSheet, ReportSheet and
        /// ComparedSheet elements, then selects the saved sheet.
        /// </summary>
        private void SheetList(string tag, SheetList value)
        {
            // NextID is restored so sheets created later do not reuse saved ids.
            value._NextID = this._Serializer.GetIntAttribute("NextID");
            int selectedSheet = this._Serializer.HasAttribute("SelectedSheet") ? this._Serializer.GetIntAttribute("SelectedSheet") : -1;

            this.Element(
                tag,
                TagHandler.Add(
                    "PlotSheet",
                    this.PlotSheet,
                    value),
                TagHandler.Add(
                    "ReportSheet",
                    this.ReportSheet,
                    value),
                TagHandler.Add(
                    "ComparedSheet",
                    ComparedReportSheet,
                    value));

            // The selected sheet is resolved after all sheets load. -1 means none.
            if (selectedSheet >= 0)
            {
                value.SelectedSheet = value.FindSheet(selectedSheet);
            }
        }

        #region SignalMeasurement

        /// <summary>
        /// A is area, H height, W width, U unknown, T time and C customized. Matching is exact, and
        /// anything else throws.
        /// </summary>
        private static SignalMeasurement SignalMeasurementEnum(string text)
        {
            switch (text)
            {
                case "A": return SignalMeasurement.Area;
                case "H": return SignalMeasurement.Height;
                case "W": return SignalMeasurement.Width;
                case "U": return SignalMeasurement.Unknown;
                case "T": return SignalMeasurement.Time;
                case "C": return SignalMeasurement.Customized;
            }

            throw new NotSupportedException("unknown signal measurement");
        }

        #endregion

        #region SizeM

        /// <summary>
        /// Reads a required nested element that holds Height and then Width, in that order.
        /// </summary>
        private SizeM SizeM(string tag)
        {
            this._Serializer.ReadStartElement(tag);
            SizeM result = new SizeM()
                {
                    Height = this.Double("Height"), Width = this.Double("Width")
                };
            this._Serializer.ReadEndElement();
            return result;
        }
        #endregion

        #region SourceType

        /// <summary>
        /// Same letters as the source code of a data column, plus C for customized. Unknown text
        /// throws.
        /// </summary>
        private static SourceType SourceTypeEnum(string label)
        {
            switch (label)
            {
                case "S": return SourceType.Scatter;
                case "F": return SourceType.Fluorescence;
                case "T": return SourceType.Time;
                case "R": return SourceType.Ratio;
                case "U": return SourceType.Unknown;
                case "C": return SourceType.Customized;
            }

            throw new NotSupportedException("unknown source type");
        }
        #endregion

        #region Spillover

        /// <summary>
        /// Reads a matrix stored as separate Cell children. Cells that are not listed are not
        /// written by this reader.
        /// </summary>
        private void Spillover(string tag, Spillover value)
        {
            this.Element(
                tag,
                TagHandler.Add(
                    "Cell",
                    this.SpilloverCell,
                    value));
        }

        private void SpilloverCell(string tag, Spillover value)
        {
            // For example a Cell with Row="1", Column="2" and the text 0.15 sets value[1, 2] to
            // 0.15.
            var row = this._Serializer.GetIntAttribute("Row");
            var column = this._Serializer.GetIntAttribute("Column");
            // The cell's row and column come from attributes, and its value from the element text.
            value[row, column] = this.Double(tag);
        }

        #endregion

        #region StatisticsSheetItem

        /// <summary>
        /// Fills a statistics table. The reference, flags and statistics bits come from attributes.
        /// Parameter statistics, formats, the gate list and the gate order come from children.
        /// </summary>
        private void StatisticsSheetItem(string tag, StatisticsSheetItem value)
        {
            value.CanonicalGeometry = this._Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
            value.DataSetRef = this.DataSetRef("D", value.Protocol);
            value.Statistics.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("P"), 16);

            this._Serializer.ReadStartElement(tag);
            this.Element(
                "PM",
                value.ParameterStatistics,
                "ParamStat",
                this.ParamStatDictionaryItem,
                (ParameterStatisticsWrapper a) => a.Clear());

            value.AxisFormat.Canonical = this.String("AM");

            this.Element(
                "G",
                value.Gates,
                "Gate",
                this.PlotGateListItem,
                (IPlotGateList a) => a.Clear());

            // O holds A, C or H for alphabetical, color-precedence or hierarchical order. An
            // absent element gives null and, like any other text, keeps the current order.
            string gateOrder = this.String("O");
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

            value.Title = this.String("T");
            value.TitleFormat.Canonical = this.String("TM");
            value.TextFormat.Canonical = this.String("TextM");
            value.StatisticsFormat.Canonical = this.String("TSF");
            this._Serializer.ReadEndElement();

            if (!this._Serializer.IncludeAppState)
            {
                value.IsSelected = false;
                value.IsAlignFocus = false;
            }
        }

        /// <summary>
        /// For example a ParamStat whose Linear element has B="3F" stores a bit field of 63 for the
        /// linear scale of that measurement.
        /// </summary>
        private void ParamStatDictionaryItem(string tag, ParameterStatisticsWrapper paramStatWrapper)
        {
            // Each scale block is optional, and a statistics bit field is stored only when its B
            // attribute is present.
            this._Serializer.ReadStartElement(tag);
            var pName = this.String("MeasurementName");
            if (this._Serializer.IsStartElement("Linear"))
            {
                if (this._Serializer.HasAttribute("B"))
                {
                    int statBit = Convert.ToInt32(this._Serializer.GetAttribute("B"), 16);
                    ScaleStatistics scaleStat = new ScaleStatistics();
                    scaleStat.BitField.Value = statBit;
                    paramStatWrapper.SetParameterStatistics(pName, Scale.Linear, scaleStat);
                }

                // The scale elements are consumed with their start tag only, so they must be
                // self-closing, and they are checked in the order Linear, Logarithmic, Logicle.
                this._Serializer.ReadStartElement("Linear");
            }

            if (this._Serializer.IsStartElement("Logarithmic"))
            {
                if (this._Serializer.HasAttribute("B"))
                {
                    int statBit = Convert.ToInt32(this._Serializer.GetAttribute("B"), 16);
                    ScaleStatistics scaleStat = new ScaleStatistics();
                    scaleStat.BitField.Value = statBit;
                    paramStatWrapper.SetParameterStatistics(pName, Scale.Logarithmic, scaleStat);
                }

                this._Serializer.ReadStartElement("Logarithmic");
            }

            if (this._Serializer.IsStartElement("Logicle"))
            {
                if (this._Serializer.HasAttribute("B"))
                {
                    int statBit = Convert.ToInt32(this._Serializer.GetAttribute("B"), 16);
                    ScaleStatistics scaleStat = new ScaleStatistics();
                    scaleStat.BitField.Value = statBit;
                    paramStatWrapper.SetParameterStatistics(pName, Scale.Logicle, scaleStat);
                }

                this._Serializer.ReadStartElement("Logicle");
            }

            this._Serializer.ReadEndElement();
        }

        #endregion

        #region String

        /// <summary>
        /// Returns null when the element is absent and an empty string for an empty element.
        /// Callers can use this to tell "not saved" from "saved blank".
        /// </summary>
        private string String(string tag)
        {
            string result = null;
            if (this._Serializer.IsStartElement(tag))
            {
                result = string.Empty;

                // The empty check must come before ReadStartElement, because after that call the
                // reader has moved on.
                var tempEmpty = this._Serializer.IsEmptyElement;
                this._Serializer.ReadStartElement(tag);

                if (!tempEmpty)
                {
                    // ReadString returns the element's text content, after which the end tag is
                    // read.
                    result = this._Serializer.ReadString();
                    this._Serializer.ReadEndElement();
                }
            }

            return result;
        }
        #endregion

        #region TextSheetItem

        /// <summary>
        /// Fills a text item: formats, title, body text and signer. All children are optional and
        /// become null when absent.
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
            value.SignatureBy = this.String("SB");

            this._Serializer.ReadEndElement();

            if (!this._Serializer.IncludeAppState)
            {
                value.IsSelected = false;
                value.IsAlignFocus = false;
            }
        }
        #endregion

        #region TreePlotSheetItem

        /// <summary>
        /// Fills a tree plot. The reference, input gate, statistics and Y scale code come from
        /// attributes. Annotations, lines, formats, classifier colors, branch and leaf gates and
        /// the Y range come from children.
        /// </summary>
        private void TreePlotSheetItem(string tag, TreePlotSheetItem value)
        {
            value.CanonicalGeometry = this._Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
            value.DataSetRef = this.DataSetRef("D", value.Protocol);
            value.InputGate = this.InputGate("J", "G", value.Protocol);
            value.Statistics.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("P"), 16);
            this.TreePlotSheetItemEnum("U", value);

            this._Serializer.ReadStartElement(tag);
            this.Element(
                "A",
                value.Annotations,
                "A",
                this.Annotation,
                (AnnotationList a) => a.Clear());

            this.Element(
                "L",
                value.Lines,
                "L",
                this.Line,
                (LineItemList l) => l.Clear());

            value.AxisFormat.Canonical = this.String("AM");
            value.Title = this.String("T");
            value.TitleFormat.Canonical = this.String("TM");
            value.TextFormat.Canonical = this.String("TextM");
            value.StatisticsFormat.Canonical = this.String("TSF");

            // One color is appended per Classifier child after the list has been cleared, so the
            // list matches the file exactly.
            this.Element(
                "ClassifierColors",
                value.ClassifierColors,
                "Classifier",
                this.ColorPattern,
                (IList<ColorPattern> a) => a.Clear());

            this.Element(
                "BranchGates",
                value.BranchGates,
                "Gate",
                this.PlotGateListItem,
                (IPlotGateList a) => a.Clear());

            this.Element(
                "LeafGates",
                value.LeafGates,
                "Gate",
                this.PlotGateListItem,
                (IPlotGateList a) => a.Clear());

            value.YAxisMaximum = this.Double("YAxisMaximum");
            value.YAxisMinimum = this.Double("YAxisMinimum");

            this._Serializer.ReadEndElement();

            if (!this._Serializer.IncludeAppState)
            {
                value.IsSelected = false;
                value.IsAlignFocus = false;
            }
        }

        /// <summary>
        /// Fills a cyto settings item with geometry, flags, data set reference and text format
        /// only.
        /// </summary>
        private void CytoSettingsPlotSheetItem(string tag, CytoSettingsSheetItem value)
        {
            value.CanonicalGeometry = this._Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
            value.DataSetRef = this.DataSetRef("D", value.Protocol);

            this._Serializer.ReadStartElement(tag);
            value.TextFormat.Canonical = this.String("TextM");

            this._Serializer.ReadEndElement();

            if (!this._Serializer.IncludeAppState)
            {
                value.IsSelected = false;
                value.IsAlignFocus = false;
            }
        }
        #endregion

        /// <summary>
        /// Only the first letter is used, as the bin scale of the Y axis.
        /// </summary>
        private void TreePlotSheetItemEnum(string tag, TreePlotSheetItem value)
        {
            var text = this._Serializer.GetAttribute(tag);
            if (text.Length >= 1)
            {
                value.YAxisScale = Load201.BinScaleEnum(text[0]);
            }
        }

        #region QCPlotSheet

        /// <summary>
        /// Fills a QC plot item: formats, then the evaluated index in Index and the LJ plot
        /// settings in Setting. Both blocks are required elements.
        /// </summary>
        private void QCPlotSheetItem(string tag, QCSheetItem value)
        {
            value.CanonicalGeometry = this._Serializer.GetAttribute("E");
            value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);

            this._Serializer.ReadStartElement(tag);
            value.AxisFormat.Canonical = this.String("AM");
            value.Title = this.String("T");
            value.TitleFormat.Canonical = this.String("TM");
            value.TextFormat.Canonical = this.String("TextM");
            value.StatisticsFormat.Canonical = this.String("TSF");

            this.Element(
                "Index",
                value,
                this.ReadIndex);

            this.Element(
                "Setting",
                value,
                this.ReadQCSetting);

            this._Serializer.ReadEndElement();

            if (!this._Serializer.IncludeAppState)
            {
                value.IsSelected = false;
                value.IsAlignFocus = false;
            }
        }

        /// <summary>
        /// Creates the settings object when it is missing, then reads Preference and then Boundary,
        /// in that order.
        /// </summary>
        private void ReadQCSetting(QCSheetItem item)
        {
            if (item.QCSettings == null)
            {
                item.QCSettings = new QCLJPlotSettings();
            }

            this.Element(
                   "Preference",
                   item.QCSettings,
                   this.ReadPreference);

            this.Element("Boundary", item.QCSettings, this.ReadBoundary);
        }

        #region boundary setting
        /// <summary>
        /// Each optional boundary value is read when its element is present and is otherwise reset
        /// to null, so an absent element clears that value. AlarmType keeps its old value when
        /// absent, and AutoScale, Min and Max are required.
        /// </summary>
        private void ReadBoundary(QCLJPlotSettings settings)
        {
            if (settings.BoundarySetting == null)
            {
                settings.BoundarySetting = new LJPlotBoundarySetting();
            }

            if (this._Serializer.IsStartElement("AlarmType"))
            {
                settings.BoundarySetting.AlarmType = (LJPlotAlarmType)this.Int("AlarmType");
            }

            if (this._Serializer.IsStartElement("Alarm"))
            {
                settings.BoundarySetting.AlarmBoundaryValue = this.Double("Alarm");
            }
            else
            {
                settings.BoundarySetting.AlarmBoundaryValue = null;
            }

            if (this._Serializer.IsStartElement("AlarmCustom"))
            {
                settings.BoundarySetting.AlarmCustomValue = this.Double("AlarmCustom");
            }
            else
            {
                settings.BoundarySetting.AlarmCustomValue = null;
            }

            if (this._Serializer.IsStartElement("SDBoundary"))
            {
                settings.BoundarySetting.SDBoundaryValue = this.Double("SDBoundary");
            }
            else
            {
                settings.BoundarySetting.SDBoundaryValue = null;
            }

            if (this._Serializer.IsStartElement("MeanPercentageBoundary"))
            {
                settings.BoundarySetting.MeanPercentageValue = this.Double("MeanPercentageBoundary");
            }
            else
            {
                settings.BoundarySetting.MeanPercentageValue = null;
            }

            if (this._Serializer.IsStartElement("MeanOffSetBoundary"))
            {
                settings.BoundarySetting.MeanOffSetValue = this.Double("MeanOffSetBoundary");
            }
            else
            {
                settings.BoundarySetting.MeanOffSetValue = null;
            }

            if (this._Serializer.IsStartElement("CustomBoundary"))
            {
                settings.BoundarySetting.CustomBoundaryValue = this.Double("CustomBoundary");
            }
            else
            {
                settings.BoundarySetting.CustomBoundaryValue = null;
            }

            if (this._Serializer.IsStartElement("CustomBoundaryOffset"))
            {
                settings.BoundarySetting.CustomBoundaryOffset = this.Double("CustomBoundaryOffset");
            }
            else
            {
                settings.BoundarySetting.CustomBoundaryOffset = null;
            }

            settings.BoundarySetting.AutoScale = this.Boolean("AutoScale");
            // Min and Max are read as doubles and truncated to integers.
            settings.BoundarySetting.MinScale = (int)this.Double("Min");
            settings.BoundarySetting.MaxScale = (int)this.Double("Max");
        }
        #endregion

        #region preference setting
        /// <summary>
        /// Reads the Time filter, the in-boundary and above-boundary colors, four optional line
        /// colors with fixed defaults, the required line number, and the optional follow-range,
        /// axis mode and statistics summary settings.
        /// </summary>
        private void ReadPreference(QCLJPlotSettings settings)
        {
            if (settings.PerferenceSetting == null)
            {
                settings.PerferenceSetting = new LJPlotPreferenceSetting();
            }

            this.Element(
                "Time",
                settings,
                this.ReadFilterTime);

            // These two colors are handled differently from the four below: an absent element
            // gives the default ColorPattern rather than a fixed color.
            settings.PerferenceSetting.ColorInAlarmBoundary = Load201.ColorPattern(this.String("InBoundaryColor"));
            settings.PerferenceSetting.ColorAboveAlarmBoundary = Load201.ColorPattern(this.String("AboveBoundaryColor"));
            if (this._Serializer.IsStartElement("DataSetCommentColor"))
            {
                settings.PerferenceSetting.DataSetCommentColor = Load201.ColorPattern(this.String("DataSetCommentColor"));
            }
            else
            {
                // A missing color element falls back to a fixed RGB default. These defaults apply
                // to files written without that element.
                settings.PerferenceSetting.DataSetCommentColor = new ColorPattern(0, 0, 255);
            }

            if (this._Serializer.IsStartElement("BoundaryLineColor"))
            {
                settings.PerferenceSetting.BoundaryColor = Load201.ColorPattern(this.String("BoundaryLineColor"));
            }
            else
            {
                settings.PerferenceSetting.BoundaryColor = new ColorPattern(0, 0, 255);
            }

            if (this._Serializer.IsStartElement("MeanLineColor"))
            {
                settings.PerferenceSetting.MeanColor = Load201.ColorPattern(this.String("MeanLineColor"));
            }
            else
            {
                settings.PerferenceSetting.MeanColor = new ColorPattern(0, 255, 0);
            }

            if (this._Serializer.IsStartElement("QCLineColor"))
            {
                settings.PerferenceSetting.QCLineColor = Load201.ColorPattern(this.String("QCLineColor"));
            }
            else
            {
                settings.PerferenceSetting.QCLineColor = new ColorPattern(0, 0, 255);
            }

            // LineNumber is read as a double and truncated, so "5.9" gives 5.
            settings.PerferenceSetting.QCLineNumber = (int)this.Double("LineNumber");

            if (this._Serializer.IsStartElement("FollowByDataSetRange"))
            {
                settings.PerferenceSetting.FollowByDataSetRange = this.Boolean("FollowByDataSetRange");
            }

            if (this._Serializer.IsStartElement("AxisMode"))
            {
                settings.PerferenceSetting.AxisDisplayMode = (AxisDisplayMode)this.Int("AxisMode");
            }

            if (this._Serializer.IsStartElement("StatisticsSumarry"))
            {
                // A new summary object replaces any existing one before its flags are read.
                settings.PerferenceSetting.StatSummary = new StatisticsSummary();
                this.Element(
                    "StatisticsSumarry",
                    settings.PerferenceSetting.StatSummary,
                    this.ReadStatisticsSumarry);
            }
        }

        #region statistics summary

        /// <summary>
        /// All six flags are required and are read in a fixed order.
        /// </summary>
        private void ReadStatisticsSumarry(StatisticsSummary statSummary)
        {
            statSummary.ShowLJPlotStatistics = this.Boolean("ShowStat");
            statSummary.ShowMean = this.Boolean("ShowMean");
            statSummary.ShowSD = this.Boolean("ShowSD");
            statSummary.ShowCV = this.Boolean("ShowCV");
            statSummary.ShowMin = this.Boolean("ShowMin");
            statSummary.ShowMax = this.Boolean("ShowMax");
        }
        #endregion

        #region filter time setting
        /// <summary>
        /// The start and end times are required and are parsed with the invariant culture.
        /// </summary>
        private void ReadFilterTime(QCLJPlotSettings settings)
        {
            if (settings.PerferenceSetting.FilterTime == null)
            {
                settings.PerferenceSetting.FilterTime = new TimeInterval();
            }

            settings.PerferenceSetting.FilterTime.StartTime = this.DateTime("StartTime");
            settings.PerferenceSetting.FilterTime.EndTime = this.DateTime("EndTime");
        }
        #endregion 
        #endregion

        #region parameter setting
        /// <summary>
        /// Fills the item's evaluated index in place and creates it when it is missing. It reads
        /// the same children as QCIndex but keeps the existing object.
        /// </summary>
        private void ReadIndex(QCSheetItem item)
        {
            if (item.EvaluatedIndex == null)
            {
                item.EvaluatedIndex = new QCIndex();
            }

            #region ParameterName
            string paramName = this.String("ParameterName");
            item.EvaluatedIndex.ParameterName = string.IsNullOrEmpty(paramName) ? null : paramName;
            #endregion 

            this.ReadIndexType("Type", item.EvaluatedIndex);

            this.ReadScale("Scale", item.EvaluatedIndex);

            this.ReadInputGate("InputGate", item);
        }

        /// <summary>
        /// Same as the data set variant: only the G name is stored, and the InputGate element is
        /// consumed when present.
        /// </summary>
        private void ReadInputGate(string tag, QCSheetItem item)
        {
            if (this._Serializer.HasAttribute("G"))
            {
                var gateList = item.Protocol;
                string gateName = this._Serializer.GetAttribute("G");
                item.EvaluatedIndex.InputGateName = gateName;
            }

            this.String(tag);
        }

        /// <summary>
        /// The scale comes from the S attribute on the Scale element. Without S the current scale
        /// is kept, and the element is consumed either way.
        /// </summary>
        private void ReadScale(string tag, QCIndex index)
        {
            if (this._Serializer.HasAttribute("S"))
            {
                index.ParameterScale = Load201.ScaleEnum(this._Serializer.GetAttribute("S"));
            }

            this.String(tag);
        }

        private void ReadIndexType(string tag, QCIndex index)
        {
            // Without any of SI, HI or CIN, the index type is reset to null and the element is
            // skipped.
            if (this._Serializer.HasAttribute("SI") || this._Serializer.HasAttribute("HI") || this._Serializer.HasAttribute("CIN"))
            {
                if (index.IndexType == null)
                {
                    index.IndexType = new QCIndexType();
                }
            }
            else
            {
                index.IndexType = null;
                this.String(tag);
                return;
            }

            // A custom index takes its id, name and expression from CID, CIN and CIE.
            if (this._Serializer.HasAttribute("CIN"))
            {
                string cqID = this._Serializer.GetAttribute("CID");
                string cqName = this._Serializer.GetAttribute("CIN");
                string cqExp = this._Serializer.GetAttribute("CIE");
                CustomQCIndex customQC = new CustomQCIndex(cqID, cqName, cqExp);
                index.IndexType.CustomQcIndex = customQC;
            }

            // SI and HI may both be present, and each sets its own part of the index type.
            if (this._Serializer.HasAttribute("SI"))
            {
                StatisticsQCIndex statisticsQcIndex = StatisticsQCIndexEnum(this._Serializer.GetAttribute("SI"));
                index.IndexType.StatisticIndex = statisticsQcIndex;
            }

            if (this._Serializer.HasAttribute("HI"))
            {
                HardwareQCIndex hardwareqcindex = this.HardwareQCIndexEnum(this._Serializer.GetAttribute("HI"));
                index.IndexType.HardwareIndex = hardwareqcindex;
            }

            if (this._Serializer.HasAttribute("IsHardware"))
            {
                double hardindex = this.DoubleAttribute("IsHardware");
                // Only 0 and 1 change IsHardwareIndex. Any other value leaves it as it was.
                if (hardindex == 0)
                {
                    index.IndexType.IsHardwareIndex = false;
                }
                else if (hardindex == 1)
                {
                    index.IndexType.IsHardwareIndex = true;
                }
            }

            this.String(tag);
        }

        /// <summary>
        /// Whole-word codes, matched exactly and case-sensitively. For example "PCTGATED" gives
        /// PercentGated, and anything not listed throws.
        /// </summary>
        private static StatisticsQCIndex StatisticsQCIndexEnum(string si)
        {
            switch (si)
            {
                case "AM":
                    return StatisticsQCIndex.ArithmeticMean;
                case "Count":
                    return StatisticsQCIndex.Count;
                case "CV":
                    return StatisticsQCIndex.CV;
                case "GM":
                    return StatisticsQCIndex.GeometricMean;
                case "HPCV":
                    return StatisticsQCIndex.HPCV;
                case "MAX":
                    return StatisticsQCIndex.Maximum;
                case "Median":
                    return StatisticsQCIndex.Median;
                case "MIN":
                    return StatisticsQCIndex.Minimum;
                case "MODE":
                    return StatisticsQCIndex.Mode;
                case "PCTGATED":
                    return StatisticsQCIndex.PercentGated;
                case "PCTTOTAL":
                    return StatisticsQCIndex.PercentTotal;
                case "SD":
                    return StatisticsQCIndex.StdDev;
                default:
                    throw new NotSupportedException("unknown type");
            }
        }

        /// <summary>
        /// Gain and Voltage are the only hardware codes, and anything else throws.
        /// </summary>
        private HardwareQCIndex HardwareQCIndexEnum(string hi)
        {
            switch (hi)
            {
                case "Gain":
                    return HardwareQCIndex.Gain;
                case "Voltage":
                    return HardwareQCIndex.Voltage;
            }

            throw new NotSupportedException("unknown type");
        }
        #endregion

        #endregion

        #region Worklist

        /// <summary>
        /// Loads a worklist: flags F and sort mode S from attributes, then every Entry under
        /// Entries. It runs again for each entry's Children, so the suspend scopes and link checks
        /// run at every level.
        /// </summary>
        private void Worklist(string tag, Worklist value)
        {
            value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
            value.WorkListSort = this.WorkListSortEnum("S");

            // Linked compensation and linked detector settings are suspended while every entry
            // loads, so links are not re-evaluated against half-built entries. CheckLink runs only
            // after both scopes are disposed, when the whole worklist is present.
            using (LinkedCompensation.Suspend())
            {
                using (LinkedDetectorSettings.Suspend())
                {
                    this._Serializer.ReadStartElement(tag);
                    this.Element("Entries", value, "Entry", this.WorklistEntry);
                    this._Serializer.ReadEndElement();
                }
            }

            // This runs after the suspend scopes close, so it sees the complete tree, including
            // nested Children worklists.
            LinkedCompensation.CheckLink(value);
            LinkedDetectorSettings.CheckLink(value);
        }

        /// <summary>
        /// A missing S attribute means NoSort. An unknown value throws.
        /// </summary>
        private SortStatus WorkListSortEnum(string tag)
        {
            if (this._Serializer.HasAttribute(tag))
            {
                string text = this._Serializer.GetAttribute(tag);
                switch (text)
                {
                    case "DA":
                        return SortStatus.DateSetNameAscending;
                    case "DD":
                        return SortStatus.DateSetNameDescending;
                    case "N":
                        return SortStatus.NoSort;
                    case "TA":
                        return SortStatus.TimeAscending;
                    case "TD":
                        return SortStatus.TimeDescending;
                }

                throw new NotSupportedException("unknown SortStatus");
            }

            return SortStatus.NoSort;
        }

        /// <summary>
        /// Appends a new entry and fills its flags, location L and U code, then reads its content
        /// under a batch-update scope: control detector, app-state fields, data set, children,
        /// protocol, the optional QC template and child protocols, label overrides, which are
        /// skipped, and sample ids.
        /// </summary>
        private void WorklistEntry(string tag, Worklist value)
        {
            WorklistEntry item = value.AppendNew();
            item.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
            // L is required and is read as an integer.
            item.Location = this._Serializer.GetIntAttribute("L");

            this.WorklistEntryEnum("U", item);

            // Batch updates stay suppressed while the whole entry loads. The finally block always
            // disposes the scope, so an exception part-way through still ends the batch.
            IDisposable suppress = item.StartBatchUpdate(SyncReason.DisableUpdates);
            try
            {
                this._Serializer.ReadStartElement(tag);
                item.ControlDetector = this.String("ControlDetector");
                if (this._Serializer.IncludeAppState)
                {
                    item.FileName = this.String("FileName");
                    item.OutputEventCount = this.Int("OutputEventCount");
                    item.OutputFileName = this.String("OutputFileName");
                    // UniqueId is required when app state is included, because Guid rejects an
                    // absent element.
                    item.UniqueId = this.Guid("UniqueId");
                }

                // DataSet, Children and Protocol are required and are read in this order. Children
                // reads a nested worklist through Worklist.
                this.DataSet("DataSet", item.DataSet);
                this.Worklist("Children", item.Children);
                this.Protocol("Protocol", item.Protocol);

                if (this._Serializer.IsStartElement("QCTemplateProtocol"))
                {
                    // The template protocol hangs off the collection three owners up when it
                    // exists, otherwise off the protocol's own owner.
                    var rootCollection = item.Protocol.Owner.Owner.Owner != null ?
                                         item.Protocol.Owner.Owner.Owner : item.Protocol.Owner;
                    Protocol readOnlyProtocol = new Protocol(rootCollection, true);
                    this.Protocol("QCTemplateProtocol", readOnlyProtocol);
                    item.CreateTemplateProtocol(readOnlyProtocol);
                    // The template's data set refs are synchronized right after the template is
                    // created from the read protocol.
                    item.SynchronizeTemplateProtocolDataSetRef(1);
                }

                // Deserial QC Items
                if (this._Serializer.IsStartElement("QCChildProtocol"))
                {
                    var rootCollection = item.Protocol.Owner.Owner.Owner != null ?
                                         item.Protocol.Owner.Owner.Owner : item.Protocol.Owner;
                    // The child protocol is built the same way as the template, but it is handed
                    // over together with the entry's own protocol.
                    Protocol readOnlyProtocol = new Protocol(rootCollection, true);
                    this.Protocol("QCChildProtocol", readOnlyProtocol);
                    item.CreateUnLockedProtocol(readOnlyProtocol, item.Protocol);
                }

                if (this._Serializer.IsStartElement("LabelOverrides"))
                {
                    // The content of LabelOverrides is skipped without being read.
                    this._Serializer.SkipElement("LabelOverrides");
                }

                while (this._Serializer.IsStartElement("SampleID"))
                {
                    int index = this._Serializer.GetIntAttribute("I");
                    this._Serializer.ReadStartElement("SampleID");
                    string id = this._Serializer.ReadString();
                    this._Serializer.ReadEndElement();
                    // Only sample id slots 0 and 1 are kept. Other indexes are read and dropped.
                    if (index >= 0 && index < 2)
                    {
                        item.SetSampleID(index, id);
                    }
                }

                this._Serializer.ReadEndElement();

                // Without app state, transient UI flags are reset, so a loaded entry starts
                // unmodified, unselected and not opened.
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
            finally
            {
                if (suppress != null)
                {
                    suppress.Dispose();
                }
            }
        }

        /// <summary>
        /// The positions are compensation algorithm, component type and container type. Missing or
        /// unknown characters leave the value as it was.
        /// </summary>
        private void WorklistEntryEnum(string tag, WorklistEntry value)
        {
            var text = this._Serializer.GetAttribute(tag);
            if (text.Length >= 1)
            {
                // For example "GCP" gives PositiveNegative, Control and Protocol.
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

                    // B matches but leaves the component type unchanged.
                    case 'B':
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

        #endregion

        #region Zoom

        private static void Zoom(Sheet sheet, int value)
        {
            // Zoom is clamped to the range from Sheet.MinimumZoom to Sheet.MaximumZoom.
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

        #endregion

        #region Utilities

        /// <summary>
        /// Reads the start tag and, unless the element was self-closing, the end tag. It suits
        /// elements whose data sits in attributes.
        /// </summary>
        private void AdvanceElement(string tag)
        {
            var empty = this._Serializer.IsEmptyElement;
            this._Serializer.ReadStartElement(tag);
            if (!empty)
            {
                this._Serializer.ReadEndElement();
            }
        }

        /// <summary>
        /// Tag dispatcher shared by the handler overload of Element and by sheet readers that read
        /// nodes directly without a wrapper element.
        /// </summary>
        private void Collection(params TagHandler[] handlers)
        {
            TagHandler handler;
            // Picks the first handler whose tag matches the current element and repeats until no
            // handler matches. Each handler must consume its element, or this loop never advances.
            while ((handler = handlers.FirstOrDefault(a => this._Serializer.IsStartElement(a.Tag))) != null)
            {
                handler.Action(handler.Tag);
            }
        }

        /// <summary>
        /// Reads a wrapper element and dispatches its children by tag through Collection.
        /// </summary>
        private void Element(string tag, params TagHandler[] handlers)
        {
            // The empty flag is captured before ReadStartElement, because after that call the
            // reader sits on the next node. An empty element has no end tag to read.
            var empty = this._Serializer.IsEmptyElement;
            this._Serializer.ReadStartElement(tag);
            this.Collection(handlers);
            if (!empty)
            {
                this._Serializer.ReadEndElement();
            }
        }

        /// <summary>
        /// Runs the action inside the element only when it has content. A self-closing element is
        /// consumed without calling it, so the target keeps its current values.
        /// </summary>
        private void Element<T>(string tag, T value, Action<T> action)
        {
            var empty = this._Serializer.IsEmptyElement;
            this._Serializer.ReadStartElement(tag);
            if (!empty)
            {
                action(value);
                this._Serializer.ReadEndElement();
            }
        }

        /// <summary>
        /// No clearing and no refresh step: items are appended to whatever the target already
        /// holds.
        /// </summary>
        private void Element<T>(string tag, T value, string inner, Action<string, T> item)
        {
            this.Element(tag, value, inner, item, null, null);
        }

        /// <summary>
        /// Clears the target before reading, without a refresh step.
        /// </summary>
        private void Element<T>(string tag, T value, string inner, Action<string, T> item, Action<T> clear)
        {
            this.Element(tag, value, inner, item, clear, null);
        }

        /// <summary>
        /// The target is cleared before any item is read, so a missing or empty list leaves it
        /// empty rather than stale. Refresh runs after the end tag.
        /// </summary>
        private void Element<T>(string tag, T value, string inner, Action<string, T> item, Action<T> clear, Action<T> refresh)
        {
            if (clear != null)
            {
                clear(value);
            }

            var empty = this._Serializer.IsEmptyElement;
            this._Serializer.ReadStartElement(tag);
            if (!empty)
            {
                // Items are read while the next element has the inner tag. Any other tag ends the
                // list, and the end tag of the wrapper must come next. Each item reader must
                // consume its element, or this loop never advances.
                while (this._Serializer.IsStartElement(inner))
                {
                    item.Invoke(inner, value);
                }

                this._Serializer.ReadEndElement();
            }

            if (refresh != null)
            {
                refresh(value);
            }
        }

        /// <summary>
        /// Pairs an element tag with the action that reads it. Collection compares the current
        /// element with Tag and passes Tag back to Action, so one reader can serve several tags.
        /// </summary>
        private class TagHandler
        {
            public Action<string> Action
            {
                get;
                private set;
            }

            public string Tag
            {
                get;
                private set;
            }

            /// <summary>
            /// The action receives the tag name. This is how Gate gets the element name it must
            /// consume.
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
            /// Binds the extra argument once, so each handler gets the same target for every
            /// matching element.
            /// </summary>
            public static TagHandler Add<T>(string tag, Action<string, T> action, T value)
            {
                return new TagHandler()
                {
                    Tag = tag,
                    Action = (string a) => action(a, value)
                };
            }
        }
        #endregion
    }
}
