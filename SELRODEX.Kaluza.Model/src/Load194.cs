/*
 * Rebuilds an analysis object graph from an XML stream held by the shared serializer. The graph
 * runs from the worklist to its entries, data sets, protocols, gates, sheets and sheet items.
 * Control descends from Analysis through one method per element type, and each method consumes its
 * own element, so every method must read attributes and children in the order they occur in the
 * stream. Compact attributes carry most scalar values: hexadecimal bit fields and a "U" string
 * that packs one enum code per character. The generic Element and Collection helpers, with
 * TagHandler, drive the loops over repeated child elements. Cross-references such as input gates,
 * anchors and selected sheets are resolved only after the items they name have been loaded.
 */
namespace SELRODEX.Kaluza.Model
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Xml;
  using SELRODEX.Kaluza.Core;
  
  /// <summary>
  /// Implements one ISerializerLoad entry point, Analysis. All the other members are private
  /// readers that share the serializer stored by that call.
  /// </summary>
  internal class Load194: ISerializerLoad
  {
    /// <summary>
    /// Reader shared by every method. It is assigned at the start of Analysis, so no other member
    /// may run before Analysis has been called.
    /// </summary>
    private Serializer _Serializer;

    /// <summary>
    /// Fills an existing Analysis from the stream. The Analysis element carries its compensation
    /// mode in attribute U and wraps a single Worklist element, which recursively loads every
    /// entry.
    /// </summary>
    public void Analysis(Serializer serializer, Analysis value)
    {
      // Empties the control-number cache before any entry is read, so the StoreControlNumber calls
      // made for each entry in WorklistEntry start from a clean cache.
      LoadUtilities.ClearControlNumberCache();
      _Serializer = serializer;
      // Attributes belong to the start tag, so they must be read while the reader still sits on
      // it, before ReadStartElement moves past. The same ordering recurs throughout this class.
      this.AnalysisEnum("U", value);
      _Serializer.ReadStartElement("Analysis");
      this.Worklist("Worklist", value.Worklist);
      _Serializer.ReadEndElement();
    }

    /// <summary>
    /// Maps the first character of the attribute to a CompensationMode: A is Autocompensation, N is
    /// None and Q is QuickCompensation. An empty attribute or any other character leaves the
    /// current mode unchanged.
    /// </summary>
    private void AnalysisEnum(string tag, Analysis value)
    {
      var text = _Serializer.GetAttribute(tag);
      if (text.Length >= 1)
      {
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
    }

    /// <summary>
    /// Appends one annotation to the list. Attribute E holds two points as "x0,y0;x1,y1", F holds a
    /// hexadecimal bit field, M holds the text format, and the text itself is a child element named
    /// by tag. Any other point shape throws NotSupportedException.
    /// </summary>
    private void Annotation(string tag, AnnotationList value)
    {
      var annotation = value.Add();
      var geometry = _Serializer.GetAttribute("E");
      annotation.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
      annotation.TextFormat.Canonical = _Serializer.GetAttribute("M");
      // Example: E="1.5,2;3,4" splits into "1.5,2" and "3,4", giving X0=1.5, Y0=2, X1=3 and Y1=4.
      // The values are parsed with the invariant culture, so a comma can only serve as the
      // separator and never as a decimal mark.
      var points = geometry.Split(';');
      if (points.Length != 2)
      {
        throw new NotSupportedException("bad annotation");
      }

      var first = points[0].Split(',');
      if (first.Length != 2)
      {
        throw new NotSupportedException("bad annotation");
      }

      var second = points[1].Split(',');
      if (second.Length != 2)
      {
        throw new NotSupportedException("bad annotation");
      }

      annotation.X0 = double.Parse(first[0], System.Globalization.CultureInfo.InvariantCulture);
      annotation.X1 = double.Parse(second[0], System.Globalization.CultureInfo.InvariantCulture);
      annotation.Y0 = double.Parse(first[1], System.Globalization.CultureInfo.InvariantCulture);
      annotation.Y1 = double.Parse(second[1], System.Globalization.CultureInfo.InvariantCulture);
      annotation.Text = this.String(tag);
      // When the stream was written without application state, selection is cleared so that a
      // loaded item never starts selected. Every sheet item reader repeats this rule.
      if (!_Serializer.IncludeAppState)
      {
        annotation.IsSelected = false;
      }
    }

    /// <summary>
    /// Each Value child is written to the next slot of item, counting up from zero. The closure
    /// captures index, so the third Value lands in item[2].
    /// </summary>
    private void Autofluorescence(string tag, Autofluorescence item)
    {
      int index = 0;
      this.Element(tag, TagHandler.Add("Value", a => item[index++] = this.Double(a)));
    }

    /// <summary>
    /// A maps nothing specially: C gives Count and P gives Percent, and any other character also
    /// falls back to Count instead of throwing.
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
    /// Unlike the direct BitField.Value assignments elsewhere, this path requires the attribute and
    /// throws InvalidOperationException when it is absent. The value is hexadecimal, so "1F" sets
    /// 31.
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
    /// bool.Parse accepts "True" or "False" in any letter case. Any other text, including an empty
    /// element, throws.
    /// </summary>
    private bool Boolean(string tag)
    {
      return bool.Parse(this.String(tag));
    }

    private byte Byte(string tag)
    {
      return byte.Parse(this.String(tag), System.Globalization.CultureInfo.InvariantCulture);
    }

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
    /// Unlike the character-based enum readers, an unrecognised particle-size code throws
    /// NotSupportedException instead of falling back to a default.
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
    /// Replaces the bands with those listed in the attribute. The attribute is a comma-separated
    /// list of "threshold:colour" pairs, with the threshold in hexadecimal and the colour in the
    /// NullableColorPattern form. When the attribute is absent, the list is left empty.
    /// </summary>
    private void ColorBandList(string tag, ColorBandList value)
    {
      value.Clear();
      if (_Serializer.HasAttribute(tag))
      {
        var text = _Serializer.GetAttribute(tag);
        foreach (var band in text.Split(','))
        {
          var parts = band.Split(':');
          // A colour part shorter than two characters is rejected here, so each band must carry a
          // pattern letter plus at least one hexadecimal colour digit.
          if (parts.Length != 2 || parts[1].Length < 2)
          {
            throw new NotSupportedException("bad color band");
          }

          // Example: "FF:S00FF00" gives threshold 255 and a Solid pattern with colour 0x00FF00,
          // which is 65280.
          value.Add(new ColorBand { Color = ColorPattern(parts[1]), Threshold = Convert.ToInt32(parts[0], 16) });
        }
      }
    }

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
    /// Non-nullable wrapper over NullableColorPattern. A null or empty string yields
    /// default(ColorPattern) rather than null.
    /// </summary>
    private static ColorPattern ColorPattern(string value)
    {
      var pattern = NullableColorPattern(value);
      if (!pattern.HasValue)
      {
        return default(ColorPattern);
      }

      return pattern.Value;
    }

    /// <summary>
    /// Adds one pattern per child element. A missing or empty element adds a default pattern
    /// instead of being skipped, so the list keeps one slot per element.
    /// </summary>
    private void ColorPattern(string tag, IList<ColorPattern> value)
    {
      value.Add(ColorPattern(this.String(tag)));
    }

    /// <summary>
    /// Autofluorescence must be read before Spillover because the two elements are consumed in
    /// stream order.
    /// </summary>
    private void Compensation(ListmodeCompensation value)
    {
      this.Autofluorescence("Autofluorescence", value.Autofluorescence);
      this.Spillover("Spillover", value.Spillover);
    }

    /// <summary>
    /// Appends a data set. Its hexadecimal bit field is read from attribute F before the start tag
    /// is consumed, and its title comes from the T child.
    /// </summary>
    private void CorrelationDataSet(string tag, CorrelationDataSetCollection value)
    {
      var dataSet = value.Add();
      dataSet.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
      _Serializer.ReadStartElement(tag);
      dataSet.Title = this.String("T");
      _Serializer.ReadEndElement();
    }

    /// <summary>
    /// Appends a series. Attribute G is the input gate name stored as text, the optional M
    /// attribute becomes a measurement name (null when absent), and S is a scale code that throws
    /// when it is unknown.
    /// </summary>
    private void CorrelationSeries(string tag, CorrelationSeriesCollection value)
    {
      var series = value.Add();
      series.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
      series.InputGate = _Serializer.GetAttribute("G");
      series.Measurement = _Serializer.HasAttribute("M") ? _Serializer.GetAttribute("M") : null;
      series.Scale = ScaleEnum(_Serializer.GetAttribute("S"));
      _Serializer.ReadStartElement(tag);
      series.Title = this.String("T");
      series.LineColor = ColorPattern(this.String("LineColor"));
      _Serializer.ReadEndElement();
    }

    /// <summary>
    /// Loads a correlation chart. Geometry, flags and the packed U codes come from attributes. The
    /// annotations, formats, data sets, series and axis settings follow as child elements in fixed
    /// order, and each child collection is cleared before it is refilled.
    /// </summary>
    private void CorrelationSheetItem(string tag, CorrelationSheetItem value)
    {
      value.CanonicalGeometry = _Serializer.GetAttribute("E");
      value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
      this.CorrelationSheetItemEnum("U", value);
      _Serializer.ReadStartElement(tag);
      this.Element("A", value.Annotations, "A", this.Annotation, a => a.Clear());
      value.AxisFormat.Canonical = this.String("AM");
      value.Title = this.String("T");
      value.TitleFormat.Canonical = this.String("TM");
      value.TextFormat.Canonical = this.String("TextM");
      this.Element("CorrelationDataSets", value.CorrelationDataSets, "DataSet", this.CorrelationDataSet, a => a.Clear());
      this.Element("CorrelationSeries", value.CorrelationSeries, "Series", this.CorrelationSeries, a => a.Clear());
      value.NormalizationReferenceIndex = this.Int("NormalizationReferenceIndex");
      value.XAxisLabel = this.String("XAxisLabel");
      value.YAxisMaximum = this.Double("YAxisMaximum");
      value.YAxisMinimum = this.Double("YAxisMinimum");
      _Serializer.ReadEndElement();
      if (!_Serializer.IncludeAppState)
      {
        value.IsSelected = false;
      }
    }

    /// <summary>
    /// Decodes up to four packed codes: chart type, statistic, normalisation and Y-axis scale.
    /// Example: "BMRP" gives Bar, Mode, ReferenceDataSet and Percent. A shorter string leaves the
    /// remaining properties unchanged.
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
    /// Unknown characters fall back to ArithmeticMean, so a damaged code never stops the load.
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
    /// Adds a column named by attribute N and fills its detector and scaling settings from child
    /// elements. Each value parse throws if its element is absent, because String then returns
    /// null.
    /// </summary>
    private void DataColumn(string tag, DataColumnList value)
    {
      var column = value.Add(_Serializer.GetAttribute("N"));
      this.DataColumnEnum("U", column);
      _Serializer.ReadStartElement(tag);
      column.Description = this.String("Description");
      column.Detector = this.String("Detector");
      column.SetGain(this.Double("Gain"));
      column.HighBits = this.Int("HighBits");
      column.SetLogBase(this.Double("LogBase"));
      column.SetLogDecades(this.Double("LogDecades"));
      column.SetMaximumValue(this.Double("MaximumValue"));
      column.SetOriginalName(this.String("OriginalName"));
      column.SetRange(this.Double("Range"));
      // The two indexes are read column first and data set first in the call, so that the reads
      // match the element sequence; swapping the reads would consume the wrong elements.
      var sourceColumnIndex = this.Int("SourceColumnIndex");
      var sourceDataSetIndex = this.Int("SourceDataSetIndex");
      column.SetSourceIndexes(sourceDataSetIndex, sourceColumnIndex);
      column.SetVoltage(this.Double("Voltage"));
      _Serializer.ReadEndElement();
    }

    /// <summary>
    /// Decodes up to four packed codes: scale, signal measurement, source type and column state.
    /// Example: "OAFV" gives Logarithmic, Area, Fluorescence and Visible. Characters outside each
    /// switch leave that property unchanged.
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
          case 'T':
            value.SignalMeasurement = SignalMeasurement.Time;
            break;
          case 'U':
            value.SignalMeasurement = SignalMeasurement.Unknown;
            break;
          case 'W':
            value.SignalMeasurement = SignalMeasurement.Width;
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
          // Disabled is applied through SetDisabled rather than by assigning State the way the
          // other three cases do.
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

    private void DataSegmentListItem(string tag, DataSegmentList value)
    {
      var index = int.Parse(_Serializer.GetAttribute("I"), System.Globalization.CultureInfo.InvariantCulture);
      var title = _Serializer.HasAttribute("T") ? _Serializer.GetAttribute("T") : null;
      var session = System.Guid.Empty;
      if (_Serializer.HasAttribute("Session"))
      {
        session = new System.Guid(_Serializer.GetAttribute("Session"));
      }

      // Without a Session attribute the guid stays Empty, so the serializer's own cache is
      // searched. With one, the matching FileCache must exist or the load fails with
      // OriginalDataSetNotAvailable.
      var cache = _Serializer.Cache;
      if (session != System.Guid.Empty)
      {
        cache = FileCache.FindCache(session);
        if (cache == null)
        {
          throw new KaluzaException(ModelMessages.OriginalDataSetNotAvailable());
        }
      }

      // The item is looked up in the selected cache but copied into the serializer's cache, and it
      // is registered with AddCacheItem. A null result throws the same exception as a missing
      // session cache.
      var cacheItem = _Serializer.Cache.AcquireCopy(cache.Find(_Serializer.GetAttribute("N")));
      if (cacheItem == null)
      {
        throw new KaluzaException(ModelMessages.OriginalDataSetNotAvailable());
      }

      _Serializer.AddCacheItem(cacheItem);
      var segment = value.Add(title, cacheItem, index);
      // Both bound sets are emptied before the optional Lower and Upper elements are read, so
      // bounds absent from the stream do not survive from earlier state.
      segment.ClearLowerBounds();
      segment.ClearUpperBounds();
      // The empty flag describes the current start tag and changes once it is consumed, so it is
      // captured first. A self-closing element has no children and no end tag to read.
      var isEmpty = _Serializer.IsEmptyElement;
      _Serializer.ReadStartElement(tag);
      if (!isEmpty)
      {
        this.IntDoublePairs("Lower", segment.SetLowerBound);
        this.IntDoublePairs("Upper", segment.SetUpperBound);
        _Serializer.ReadEndElement();
      }
    }

    /// <summary>
    /// Loads a data set in its fixed child order: Columns, Compensation, EngineID (only with
    /// application state), Metadata, Pad, Segments, SignalPriority and SourceCompensation. K and N
    /// are taken from the start tag.
    /// </summary>
    private void DataSet(string tag, DataSet value)
    {
      value.DisplayFormula = _Serializer.GetAttribute("K");
      value.Name = _Serializer.GetAttribute("N");
      _Serializer.ReadStartElement(tag);
      this.Element("Columns", value.Columns, "Column", this.DataColumn, a => a.Clear());
      // The compensation matrix is sized from the column count, so Columns must be loaded before
      // Compensation is read.
      var compensation = new ListmodeCompensation(value);
      compensation.Size = value.Columns.Count;
      this.Element("Compensation", compensation, this.Compensation);
      // The freshly read compensation is converted using the stream's version number before any
      // later element is read.
      CompensationProcessor.ConvertToDetectorComp(_Serializer.Version, compensation);
      if (_Serializer.IncludeAppState)
      {
        value.EngineID = this.NullableInt("EngineID");
      }

      this.Element("Metadata", value.Metadata, "Entry", this.MetadataCollectionItem, a => a.Clear());
      value.Pad = this.NullableDouble("Pad");
      this.Element("Segments", value.Segments, "Segment", this.DataSegmentListItem, a => a.Clear());
      // Each Signal child holds one measurement code, such as "A" or "H". The codes are collected
      // in order and applied as a single array once the SignalPriority end tag has been consumed.
      // An unknown code throws.
      var priority = new List<SignalMeasurement>();
      _Serializer.ReadStartElement("SignalPriority");
      while (_Serializer.IsStartElement("Signal"))
      {
        _Serializer.ReadStartElement("Signal");
        priority.Add(SignalMeasurementEnum(_Serializer.ReadString()));
        _Serializer.ReadEndElement();
      }

      _Serializer.ReadEndElement();
      value.SetSignalPriority(priority.ToArray());
      this.Element("SourceCompensation", value.SourceCompensation, this.Compensation);
      _Serializer.ReadEndElement();
    }

    /// <summary>
    /// Attribute tag holds an integer data set number, which is looked up in the protocol's
    /// DataSetRefs. The number is parsed with the invariant culture, and non-numeric text throws.
    /// </summary>
    private DataSetRef DataSetRef(string tag, Protocol protocol)
    {
      var text = _Serializer.GetAttribute(tag);
      return protocol.DataSetRefs.Find(int.Parse(text, System.Globalization.CultureInfo.InvariantCulture));
    }

    private System.DateTime DateTime(string tag)
    {
      return System.DateTime.Parse(this.String(tag), System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Loads a date/time item. Its text format is first taken from attribute M and then assigned
    /// again from the TextM child, so the child value is the one that remains.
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
      value.LastUpdate = this.DateTime("LastUpdate");
      _Serializer.ReadEndElement();
      if (!_Serializer.IncludeAppState)
      {
        value.IsSelected = false;
      }
    }

    /// <summary>
    /// Maps K, L, R, S and T to LongDate, LongDateTime, ShortDate, ShortDateTime and Time. Any
    /// other character keeps the current format.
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
      return decimal.Parse(this.String(tag), System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Reuses a detector that already has this name, updating only its source type, or adds a new
    /// one. This means a protocol that already holds detectors is updated in place rather than
    /// duplicated.
    /// </summary>
    private void Detector(string tag, Protocol value)
    {
      var name = _Serializer.GetAttribute("N");
      var sourceType = SourceTypeEnum(_Serializer.GetAttribute("ST"));
      Detector detector = value.Detectors[name];
      if (detector == null)
      {
        detector = value.AddDetector(name, sourceType);
      }
      else
      {
        detector.SourceType = sourceType;
      }

      _Serializer.ReadStartElement(tag);
      detector.SetDescriptionCore(this.String("Description"));
      detector.Gain = this.Decimal("Gain");
      detector.Voltage = this.Int("Voltage");
      _Serializer.ReadEndElement();
    }

    private double Double(string tag)
    {
      return double.Parse(this.String(tag), System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Reads a numeric attribute rather than a child element. The attribute is required, and its
    /// absence or a non-numeric value makes the parse throw.
    /// </summary>
    private double DoubleAttribute(string attributeName)
    {
      return double.Parse(_Serializer.GetAttribute(attributeName), System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Exact single-letter codes only: L, M and H. Anything else, including a longer string, throws
    /// NotSupportedException.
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
    /// Builds a constraint from four gates of type T, named by the attribute pairs LLJ/LLG,
    /// LRJ/LRG, ULJ/ULG and URJ/URG. A member that is missing, unparseable, unfound or not a T (the
    /// as cast then yields null) throws with the name of its corner.
    /// </summary>
    private void FourPartConstraint<T>(string tag, GateConstraintCollection value, Action<T, T, T, T> action) where T : Gate
    {
      // Gates are resolved through the constraint collection's owning protocol, so Gates must
      // already have been loaded. Protocol reads Gates before GateConstraints.
      var gates = value.Owner.Gates;
      var refs = gates.Owner.DataSetRefs;
      var lowerLeft = this.FourPartMember("LLJ", "LLG", gates, refs) as T;
      var lowerRight = this.FourPartMember("LRJ", "LRG", gates, refs) as T;
      var upperLeft = this.FourPartMember("ULJ", "ULG", gates, refs) as T;
      var upperRight = this.FourPartMember("URJ", "URG", gates, refs) as T;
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

      // The constraint is created from attributes alone. The start tag is consumed afterwards, and
      // no children or end tag are read.
      action(lowerLeft, lowerRight, upperLeft, upperRight);
      _Serializer.ReadStartElement(tag);
    }

    /// <summary>
    /// Returns null rather than throwing when either attribute is missing, when the data set number
    /// does not parse, or when no data set has that number. The caller turns the null into a
    /// corner-specific error.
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

      var text = _Serializer.GetAttribute(ds);
      var gateName = _Serializer.GetAttribute(name);
      var number = 0;
      if (!Invariant.TryParse(text, out number))
      {
        return null;
      }

      var item = refs.Find(number);
      if (item == null)
      {
        return null;
      }

      return gates.Find(item, gateName);
    }

    /// <summary>
    /// Loads acquisition settings. PS and FR are required single-letter codes, and F is a required
    /// hexadecimal bit field. The children DD, DV, EM, SC, SG and ST follow in that order.
    /// </summary>
    private void GalliosAcquisitionSettings(string tag, Protocol protocol)
    {
      // When CreateAcquisitionSettings returns false, the existing settings object is reset before
      // it is refilled, so no values remain from before the load.
      if (!protocol.CreateAcquisitionSettings())
      {
        protocol.AcquisitionSettings.Reset();
      }

      var settings = protocol.AcquisitionSettings;
      settings.ParticleSize = ParticleSizeEnum(_Serializer.GetAttribute("PS"));
      this.BitField("F", settings.BitField);
      settings.FlowRate = FlowRateEnum(_Serializer.GetAttribute("FR"));
      _Serializer.ReadStartElement(tag);
      settings.DiscriminatorDetectorName = this.String("DD");
      settings.DiscriminatorValue = this.Int("DV");
      this.Element("EM", settings, "M", this.MeasurementRef);
      settings.StopCount = this.Int("SC");
      // The stop gate is optional: GateRef returns null when the SG element is absent. This runs
      // after Protocol has loaded the gates, so a named gate can be found.
      settings.StopGate = this.GateRef("SG", settings.Protocol);
      // Parsed with the invariant culture in TimeSpan's standard form. For example, "00:05:00"
      // gives five minutes.
      settings.StopTime = TimeSpan.Parse(this.String("ST"), System.Globalization.CultureInfo.InvariantCulture);
      _Serializer.ReadEndElement();
    }

    /// <summary>
    /// Appends an axis to a gate. Length defaults to 1.0 and Angle to 0.0 when H or L is absent.
    /// The optional S scale and M measurement are applied only when present.
    /// </summary>
    private void GateAxis(string tag, GateAxisList value)
    {
      var axis = value.Add();
      axis.Length = 1.0;
      if (_Serializer.HasAttribute("H"))
      {
        axis.Length = double.Parse(_Serializer.GetAttribute("H"), System.Globalization.CultureInfo.InvariantCulture);
      }

      axis.Angle = 0.0;
      if (_Serializer.HasAttribute("L"))
      {
        axis.Angle = double.Parse(_Serializer.GetAttribute("L"), System.Globalization.CultureInfo.InvariantCulture);
      }

      // The measurement is looked up in the protocol of the owning gate's data set. A name that is
      // not found throws rather than leaving the axis without a measurement.
      if (_Serializer.HasAttribute("M"))
      {
        var name = _Serializer.GetAttribute("M");
        Measurement measurement = value.Owner.DataSetRef.Protocol.Measurements[name];
        if (measurement == null)
        {
          throw new NotSupportedException("cannot find measurement");
        }

        axis.Measurement = measurement;
      }

      if (_Serializer.HasAttribute("S"))
      {
        axis.Scale = ScaleEnum(_Serializer.GetAttribute("S"));
      }

      _Serializer.ReadStartElement(tag);
    }

    /// <summary>
    /// Reads one gate of any kind; the add delegate decides which kind is created. The input-gate
    /// reference is only recorded in input, and the gate is added to order so that Gates can
    /// resolve links and restore ordering once every gate exists.
    /// </summary>
    private void Gate(string tag, GateList value, Func<DataSetRef, string, Gate> add, Dictionary<Gate, object[]> input, List<Gate> order)
    {
      // A gate without a D attribute belongs to the protocol's default data set.
      var dataSet = value.Owner.DataSetRefs.Default;
      if (_Serializer.HasAttribute("D"))
      {
        dataSet = this.DataSetRef("D", value.Owner);
      }

      var name = _Serializer.GetAttribute("N");
      var gate = add(dataSet, name);
      var color = default(string);
      if (_Serializer.HasAttribute("C"))
      {
        color = _Serializer.GetAttribute("C");
      }

      // A missing or empty C attribute yields no pattern. The gate is then flagged to use the
      // default colour instead of being given an explicit one.
      var pattern = NullableColorPattern(color);
      if (pattern.HasValue)
      {
        gate.Color = pattern.Value;
      }
      else
      {
        gate.IsDefaultColor = true;
      }

      gate.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
      // G and J name the input gate and its data set number. They are kept as text here because
      // the input gate may appear later in the stream.
      var gateName = _Serializer.HasAttribute("G") ? _Serializer.GetAttribute("G") : null;
      var dataSetIndex = _Serializer.HasAttribute("J") ? _Serializer.GetAttribute("J") : null;
      gate.Angle = 0.0;
      if (_Serializer.HasAttribute("L"))
      {
        gate.Angle = double.Parse(_Serializer.GetAttribute("L"), System.Globalization.CultureInfo.InvariantCulture);
      }

      this.GateEnum("U", gate);
      gate.Zoom = 0.0;
      if (_Serializer.HasAttribute("Z"))
      {
        gate.Zoom = double.Parse(_Serializer.GetAttribute("Z"), System.Globalization.CultureInfo.InvariantCulture);
      }

      // All gate attributes, including the packed U code read by GateEnum, have been consumed by
      // this point. ReadStartElement moves on to the children.
      _Serializer.ReadStartElement(tag);
      this.Element("A", gate.Axes, "A", this.GateAxis, a => a.Clear());
      // Coefficients are cleared even when no Coefficients element follows, so a gate without that
      // element ends up with none.
      gate.Coefficients.Clear();
      if (_Serializer.IsStartElement("Coefficients"))
      {
        this.Element("Coefficients", gate.Coefficients, "Coefficient", GateCoefficientListItem);
      }

      if (_Serializer.IncludeAppState)
      {
        gate.EngineID = this.NullableInt("EngineID");
      }

      // An absent ExpressionText element returns null from String, which is replaced with an empty
      // string here.
      gate.ExpressionText = this.String("ExpressionText") ?? string.Empty;
      gate.LabelOffset = this.GateOffset("LabelOffset");
      gate.Offset = this.GateOffset("Offset");
      gate.Points.Clear();
      this.Element("P", gate.Points, this.GatePointList);
      // The link is recorded only when both attributes are present and J parses as an integer.
      // Otherwise the gate is left without an input gate.
      if (gateName != null && dataSetIndex != null)
      {
        var number = default(int);
        if (Invariant.TryParse(dataSetIndex, out number))
        {
          input[gate] = new object[] { gateName, number };
        }
      }

      order.Add(gate);
      _Serializer.ReadEndElement();
      if (!_Serializer.IncludeAppState)
      {
        gate.IsSelected = false;
      }
    }

    /// <summary>
    /// Reads the current element's text as one invariant-culture double and appends it. For
    /// example, "0.25" adds 0.25.
    /// </summary>
    private void GateCoefficient(GateCoefficientList value)
    {
      value.Add(double.Parse(_Serializer.ReadString(), System.Globalization.CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Each Coefficient child holds a list of coefficients, so the element is entered and
    /// GateCoefficient reads its text.
    /// </summary>
    private void GateCoefficientListItem(string tag, GateCoefficientList value)
    {
      this.Element(tag, value, this.GateCoefficient);
    }

    /// <summary>
    /// The collection is cleared before loading. Hinged, Linked and Quadrant children may appear in
    /// any order and are dispatched by tag until a child matches none of the three.
    /// </summary>
    private void GateConstraints(string tag, GateConstraintCollection value)
    {
      value.Clear();
      this.Element(tag, TagHandler.Add("Hinged", this.HingedGateConstraint, value), TagHandler.Add("Linked", this.LinkedGateConstraint, value), TagHandler.Add("Quadrant", this.QuadrantGateConstraint, value));
    }

    /// <summary>
    /// Maps C, N, G and T to Count, None, PercentGated and PercentTotal. Any other character leaves
    /// the statistics setting unchanged.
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
    /// Appends one gate to the history, found by name G within the data set numbered J. The start
    /// tag is consumed only when the data set is found. A missing attribute, unparseable number or
    /// unknown data set throws.
    /// </summary>
    private void GateHistoryListItem(string tag, GateHistoryList value)
    {
      var link = default(Gate);
      if (_Serializer.HasAttribute("G") && _Serializer.HasAttribute("J"))
      {
        var name = _Serializer.GetAttribute("G");
        var reference = _Serializer.GetAttribute("J");
        var number = default(int);
        if (Invariant.TryParse(reference, out number))
        {
          var item = value.Owner.DataSetRefs.Find(number);
          if (item != null)
          {
            link = value.Owner.Gates.Find(item, name);
            _Serializer.ReadStartElement(tag);
          }
        }
      }

      if (link == null)
      {
        throw new NotSupportedException("cannot find a valid linked gate");
      }

      value.AddAtEnd(link);
    }

    /// <summary>
    /// Unlike Point, an absent element is handled here and yields PointM.Default. Text that is
    /// present goes through PointM, so malformed text also falls back to the default.
    /// </summary>
    private PointM GateOffset(string tag)
    {
      var text = this.String(tag);
      if (text == null)
      {
        return SELRODEX.Kaluza.Model.PointM.Default;
      }

      return PointM(text);
    }

    /// <summary>
    /// Reads consecutive P elements, each holding its point in attribute O. For example,
    /// O="10.5,20" adds (10.5, 20). Each P is consumed by its start tag alone.
    /// </summary>
    private void GatePointList(GatePointList value)
    {
      while (_Serializer.IsStartElement("P"))
      {
        var s = _Serializer.GetAttribute("O");
        value.Add(PointM(s));
        _Serializer.ReadStartElement("P");
      }
    }

    /// <summary>
    /// Returns null when the element is absent or when J does not parse as an integer. It throws
    /// only when a valid data set number and name match no gate.
    /// </summary>
    private Gate GateRef(string tag, Protocol protocol)
    {
      var gate = default(Gate);
      if (_Serializer.IsStartElement(tag))
      {
        var dataSetNumber = _Serializer.GetAttribute("J");
        var name = _Serializer.GetAttribute("G");
        _Serializer.ReadStartElement(tag);
        var number = default(int);
        if (Invariant.TryParse(dataSetNumber, out number))
        {
          gate = protocol.Gates.Find(protocol.DataSetRefs.Find(number), name);
          if (gate == null)
          {
            throw new NotSupportedException("gate not found");
          }
        }
      }

      return gate;
    }

    /// <summary>
    /// Loads all gates in two passes. First, every child is read and added through the Add method
    /// that matches its tag letter. Then the recorded input-gate links are resolved and the gates
    /// are reordered. Two passes are needed because a gate can name an input gate that appears
    /// later in the stream.
    /// </summary>
    private void Gates(string tag, GateList value)
    {
      var input = new System.Collections.Generic.Dictionary<Gate, object[]>();
      var order = new System.Collections.Generic.List<Gate>();
      value.Clear();
      // B, E, L, P and R create Boolean, elliptical, linear, polygonal and rectangular gates. F, Q
      // and S create the radar elliptical, polygonal and rectangular forms.
      this.Element(
                    tag,
                    TagHandler.Add("B", a => this.Gate(a, value, (d, n) => value.AddBooleanGate(d, n), input, order)),
                    TagHandler.Add("E", a => this.Gate(a, value, (d, n) => value.AddEllipticalGate(d, n), input, order)),
                    TagHandler.Add("L", a => this.Gate(a, value, (d, n) => value.AddLinearGate(d, n), input, order)),
                    TagHandler.Add("P", a => this.Gate(a, value, (d, n) => value.AddPolygonalGate(d, n), input, order)),
                    TagHandler.Add("F", a => this.Gate(a, value, (d, n) => value.AddRadarEllipticalGate(d, n), input, order)),
                    TagHandler.Add("Q", a => this.Gate(a, value, (d, n) => value.AddRadarPolygonalGate(d, n), input, order)),
                    TagHandler.Add("S", a => this.Gate(a, value, (d, n) => value.AddRadarRectangularGate(d, n), input, order)),
                    TagHandler.Add("R", a => this.Gate(a, value, (d, n) => value.AddRectangularGate(d, n), input, order)));

      // Every gate now exists, so a recorded name and data set number can be looked up. A link
      // that still cannot be found fails the whole load.
      foreach (var item in input)
      {
        var gate = item.Key;
        var more = item.Value;
        if (more != null)
        {
          var name = (string)more[0];
          var number = (int)more[1];
          gate.InputGate = gate.Owner.Find(gate.Protocol.DataSetRefs.Find(number), name);
          if (gate.InputGate == null)
          {
            throw new NotSupportedException("input gate not found in collection");
          }
        }
      }

      // Each gate is moved to the end of its data set's sequence, in the order read. The last gate
      // moved therefore ends up last, whatever positions the Add calls gave the gates.
      foreach (var gateItem in order)
      {
        value.MoveToEnd(gateItem.DataSetRef, value.IndexOf(gateItem));
      }
    }

    /// <summary>
    /// Parses the element text with the Guid string constructor. An absent element passes null,
    /// which throws.
    /// </summary>
    private System.Guid Guid(string tag)
    {
      return new System.Guid(this.String(tag));
    }

    /// <summary>
    /// Hinged constraints are built only from polygonal gates. A corner gate of any other type is
    /// rejected by FourPartConstraint.
    /// </summary>
    private void HingedGateConstraint(string tag, GateConstraintCollection value)
    {
      this.FourPartConstraint<PolygonalGate>(tag, value, (ll, lr, ul, ur) => value.AddHinged(ll, lr, ul, ur));
    }

    /// <summary>
    /// Loads a histogram. The data set, input gate and statistics flags come from attributes.
    /// Annotations, visible gates, titles, the X axis and the Y range come from children, read in
    /// fixed order.
    /// </summary>
    private void HistogramPlotSheetItem(string tag, HistogramPlotSheetItem value)
    {
      value.CanonicalGeometry = _Serializer.GetAttribute("E");
      value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
      value.DataSetRef = this.DataSetRef("D", value.Protocol);
      // The input gate is optional here: InputGate returns null when J or G is absent.
      value.InputGate = this.InputGate("J", "G", value.Protocol);
      value.Statistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("P"), 16);
      this.HistogramPlotSheetItemEnum("U", value);
      _Serializer.ReadStartElement(tag);
      this.Element("A", value.Annotations, "A", this.Annotation, a => a.Clear());
      value.AxisFormat.Canonical = this.String("AM");
      this.Element<IPlotGateList>("G", value.VisibleGates, "Gate", this.PlotGateListItem, a => a.Clear());
      value.Title = this.String("T");
      value.TitleFormat.Canonical = this.String("TM");
      value.TextFormat.Canonical = this.String("TextM");
      // The data set set above is passed so that the axis measurement is checked against that data
      // set's protocol.
      this.PlotAxis("X", value.Axis, value.DataSetRef);
      value.YAxisMaximum = this.Double("YAxisMaximum");
      value.YAxisMinimum = this.Double("YAxisMinimum");
      _Serializer.ReadEndElement();
      if (!_Serializer.IncludeAppState)
      {
        value.IsSelected = false;
      }
    }

    /// <summary>
    /// The first character is the colour mode and the second the Y-axis scale. Unknown codes fall
    /// back to Solid and Count.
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
    /// Loads an image item. The optional Data child selects the cached image file, and an item
    /// without it keeps whatever CacheItem it already has.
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
      if (_Serializer.IsStartElement("Data"))
      {
        this.Element("Data", value, this.ImageSheetItemData);
      }

      _Serializer.ReadEndElement();
      if (!_Serializer.IncludeAppState)
      {
        value.IsSelected = false;
      }
    }

    /// <summary>
    /// Follows the same cache rules as data segments. An optional Session element selects another
    /// FileCache, a missing one throws OriginalImageNotAvailable, and the optional Name element
    /// picks the file, which is copied into and registered with the serializer's cache.
    /// </summary>
    private void ImageSheetItemData(ImageSheetItem value)
    {
      var session = System.Guid.Empty;
      if (_Serializer.IsStartElement("Session"))
      {
        session = new System.Guid(this.String("Session"));
      }

      var cache = _Serializer.Cache;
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
        value.CacheItem = _Serializer.Cache.AcquireCopy(cache.Find(this.String("Name")));
        _Serializer.AddCacheItem(value.CacheItem);
      }
    }

    /// <summary>
    /// F gives Fit and M gives MaintainAspectRatio. Other characters leave the fit style unchanged.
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
            break;
          case 'M':
            value.FitStyle = FitStyle.MaintainAspectRatio;
            break;
        }
      }
    }

    /// <summary>
    /// Loads an information table. Its even and odd row colours come from pattern strings, and its
    /// rows are cleared before the Rows children are read.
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
      value.EvenColor = ColorPattern(this.String("EvenColor"));
      value.OddColor = ColorPattern(this.String("OddColor"));
      this.Element("Rows", value, "Row", this.InformationSheetItemRow, a => a.Clear());
      _Serializer.ReadEndElement();
      if (!_Serializer.IncludeAppState)
      {
        value.IsSelected = false;
      }
    }

    /// <summary>
    /// Label and Value are read before the end tag, and the row is added only after the whole
    /// element has been consumed.
    /// </summary>
    private void InformationSheetItemRow(string tag, InformationSheetItem item)
    {
      _Serializer.ReadStartElement(tag);
      var label = this.String("Label");
      var text = this.String("Value");
      _Serializer.ReadEndElement();
      item.AddRow(label, text);
    }

    /// <summary>
    /// Resolves an optional input gate from a pair of attributes. It returns null when either
    /// attribute is missing or the number does not parse, and it throws only when a valid reference
    /// names no gate.
    /// </summary>
    private Gate InputGate(string ds, string name, Protocol protocol)
    {
      var gate = default(Gate);
      if (_Serializer.HasAttribute(ds) && _Serializer.HasAttribute(name))
      {
        var dataSetNumber = _Serializer.GetAttribute(ds);
        var gateName = _Serializer.GetAttribute(name);
        var number = default(int);
        if (Invariant.TryParse(dataSetNumber, out number))
        {
          gate = protocol.Gates.Find(protocol.DataSetRefs.Find(number), gateName);
          if (gate == null)
          {
            throw new NotSupportedException("cannot find input gate");
          }
        }
      }

      return gate;
    }

    private int Int(string tag)
    {
      return int.Parse(this.String(tag), System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Reads an optional element of A children. Each child carries an integer index in attribute B
    /// and a double as its text, so &lt;A B="3"&gt;0.5&lt;/A&gt; calls set(3, 0.5). Double("A")
    /// consumes each child, which is what advances the loop.
    /// </summary>
    private void IntDoublePairs(string tag, Action<int, double> set)
    {
      if (_Serializer.IsStartElement(tag))
      {
        var isEmpty = _Serializer.IsEmptyElement;
        _Serializer.ReadStartElement(tag);
        if (!isEmpty)
        {
          while (_Serializer.IsStartElement("A"))
          {
            var index = _Serializer.GetIntAttribute("B");
            set(index, this.Double("A"));
          }

          _Serializer.ReadEndElement();
        }
      }
    }

    /// <summary>
    /// Called only from the LinearTransform handler, so the element is present. AdvanceElement
    /// consumes it after its attributes have been passed on.
    /// </summary>
    private void LinearScaleCoefficients(string tag, Measurement value)
    {
      if (_Serializer.IsStartElement(tag))
      {
        var dynamicRange = this.DoubleAttribute("DR");
        var offset = this.DoubleAttribute("OFF");
        LoadUtilities.LoadLinearCoefficients(value, dynamicRange, offset);
      }

      this.AdvanceElement(tag);
    }

    /// <summary>
    /// Collects the Gate children in order. The first two create the constraint and the rest are
    /// linked to it, so four gates give AddLinkedGateConstraint(g0, g1), then Link(g2) and
    /// Link(g3). Fewer than two throws.
    /// </summary>
    private void LinkedGateConstraint(string tag, GateConstraintCollection value)
    {
      var gates = new System.Collections.Generic.List<Gate>();
      this.Element(tag, TagHandler.Add("Gate", a => gates.Add(this.LinkedGateMember(a, value))));
      if (gates.Count < 2)
      {
        throw new NotSupportedException("linked gate constraint must contain at least two gates");
      }

      var linkedGate = value.AddLinkedGateConstraint(gates[0], gates[1]);
      for (var index = 2; index < gates.Count; index++)
      {
        linkedGate.Link(gates[index]);
      }
    }

    /// <summary>
    /// Resolves a gate by name G within the data set numbered J. A missing attribute, unparseable
    /// number or unknown data set throws; the element is consumed only on success.
    /// </summary>
    private Gate LinkedGateMember(string tag, GateConstraintCollection value)
    {
      if (_Serializer.HasAttribute("G") && _Serializer.HasAttribute("J"))
      {
        var name = _Serializer.GetAttribute("G");
        var text = _Serializer.GetAttribute("J");
        var number = 0;
        if (Invariant.TryParse(text, out number))
        {
          var item = value.Owner.DataSetRefs.Find(number);
          if (item != null)
          {
            var match = value.Owner.Gates.Find(item, name);
            _Serializer.ReadStartElement(tag);
            return match;
          }
        }
      }

      throw new NotSupportedException("cannot find a valid linked gate");
    }

    /// <summary>
    /// Follows the same rule as linked gates. The first two Node items create the constraint, any
    /// further ones are linked, and fewer than two throws.
    /// </summary>
    private void LinkedSheetItemConstraint(string tag, SheetItemConstraintCollection value)
    {
      var items = new System.Collections.Generic.List<SheetItem>();
      this.Element(tag, TagHandler.Add("Node", a => items.Add(this.LinkedSheetItemMember(a, value))));
      if (items.Count < 2)
      {
        throw new NotSupportedException("linked sheet item constraint must contain at least two sheet items");
      }

      var linkedItem = value.AddLinkedSheetItemConstraint(items[0], items[1]);
      for (var index = 2; index < items.Count; index++)
      {
        linkedItem.Link(items[index]);
      }
    }

    /// <summary>
    /// The Node element's text is a sheet node id. Sheets are loaded before SheetItemConstraints in
    /// Protocol, so the node can be found.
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
    /// Passes attributes D and DR, the logarithmic decades and dynamic range, to the log
    /// coefficient loader, then consumes the element.
    /// </summary>
    private void LogarithmicScaleCoefficients(string tag, Measurement value)
    {
      if (_Serializer.IsStartElement(tag))
      {
        var decades = this.DoubleAttribute("D");
        var dynamicRange = this.DoubleAttribute("DR");
        LoadUtilities.LoadLogCoefficients(value, decades, dynamicRange);
      }

      this.AdvanceElement(tag);
    }

    /// <summary>
    /// Logicle also needs attribute W, and all three attributes are required. The element is
    /// consumed afterwards.
    /// </summary>
    private void LogicleScaleCoefficients(string tag, Measurement value)
    {
      if (_Serializer.IsStartElement(tag))
      {
        var decades = this.DoubleAttribute("D");
        var dynamicRange = this.DoubleAttribute("DR");
        var width = this.DoubleAttribute("W");
        LoadUtilities.LoadLogicleCoefficients(value, decades, dynamicRange, width);
      }

      this.AdvanceElement(tag);
    }

    /// <summary>
    /// Reuses a measurement that already has this name, updating its type, or adds a new one. The
    /// description, detector, ID, range and any number of transform elements follow.
    /// </summary>
    private void Measurement(string tag, Protocol value)
    {
      var name = _Serializer.GetAttribute("N");
      var type = SignalMeasurementEnum(_Serializer.GetAttribute("T"));
      Measurement measurement = value.Measurements[name];
      if (measurement == null)
      {
        measurement = value._AddMeasurement(name, type);
      }
      else
      {
        measurement.MeasurementType = type;
      }

      _Serializer.ReadStartElement(tag);
      measurement.SetDescriptionCore(this.String("Description"));
      measurement.DetectorName = this.String("Detector");
      measurement.ID = this.Int("ID");
      measurement.Range = this.Double("Range");
      // The transform children may appear in any order and number. Each is dispatched by its
      // element name to the coefficient loader for that scale.
      this.Element("Transforms", TagHandler.Add("LinearTransform", this.LinearScaleCoefficients, measurement), TagHandler.Add("LogTransform", this.LogarithmicScaleCoefficients, measurement), TagHandler.Add("LogicleTransform", this.LogicleScaleCoefficients, measurement));
      _Serializer.ReadEndElement();
    }

    /// <summary>
    /// Enables one measurement named by attribute N. The start tag is consumed before the lookup
    /// result is checked, and a name absent from the protocol throws.
    /// </summary>
    private void MeasurementRef(string tag, GalliosAcquisitionSettings value)
    {
      var name = _Serializer.GetAttribute("N");
      Measurement measurement = value.Protocol.Measurements[name];
      _Serializer.ReadStartElement(tag);
      if (measurement == null)
      {
        throw new NotSupportedException("Enabled measurement not defined in the protocol.");
      }

      value.AddEnabledMeasurement(measurement);
    }

    /// <summary>
    /// Key and Value are read in that order from the current Entry, and the value is assigned
    /// through the collection's indexer under that key.
    /// </summary>
    private void Metadata(MetadataCollection value)
    {
      var key = this.String("Key");
      var text = this.String("Value");
      value[key] = text;
    }

    private void MetadataCollectionItem(string tag, MetadataCollection value)
    {
      this.Element(tag, value, this.Metadata);
    }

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
    /// The first character selects the pattern (C, D, H or S), and any other letter throws. The
    /// remaining characters are a hexadecimal colour. Null or empty input returns null.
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

      // A bare letter gives colour 0, so "H" is a Hatch with colour 0. "S00FF00" is a Solid
      // pattern with colour 0x00FF00, which is 65280.
      var color = value.Length > 1 ? Convert.ToInt32(value.Substring(1), 16) : 0;
      return new ColorPattern { Color = color, Pattern = pattern };
    }

    /// <summary>
    /// An absent or empty element gives null instead of throwing. Any other text must parse as an
    /// invariant-culture double.
    /// </summary>
    private double? NullableDouble(string tag)
    {
      var text = this.String(tag);
      if (!string.IsNullOrEmpty(text))
      {
        return double.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
      }

      return null;
    }

    /// <summary>
    /// Behaves like NullableDouble, for integers.
    /// </summary>
    private int? NullableInt(string tag)
    {
      var text = this.String(tag);
      if (!string.IsNullOrEmpty(text))
      {
        return int.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
      }

      return null;
    }

    /// <summary>
    /// Appends an overlay layer. D selects its data set, the optional J/G pair its input gate and
    /// the optional M its measurement, and the required S attribute its scale.
    /// </summary>
    private void OverlayLayer(string tag, OverlayLayerCollection value)
    {
      var layer = value.Add();
      layer.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
      layer.DataSetRef = this.DataSetRef("D", layer.Protocol);
      layer.InputGate = this.InputGate("J", "G", value.Protocol);
      Measurement measurement = null;
      if (_Serializer.HasAttribute("M"))
      {
        var name = _Serializer.GetAttribute("M");
        measurement = layer.DataSetRef.Protocol.Measurements[name];
        if (measurement == null)
        {
          throw new NotSupportedException("cannot find measurement");
        }
      }

      layer.Measurement = measurement;
      layer.Scale = ScaleEnum(_Serializer.GetAttribute("S"));
      _Serializer.ReadStartElement(tag);
      layer.Title = this.String("T");
      layer.FillColor = ColorPattern(this.String("FillColor"));
      _Serializer.ReadEndElement();
    }

    /// <summary>
    /// Adds a marker named by N. Its label offset and X0, X1 and Y extents follow as child
    /// elements, each of them required.
    /// </summary>
    private void OverlayMarker(string tag, OverlayMarkerCollection value)
    {
      var name = _Serializer.GetAttribute("N");
      var marker = value.Add(name);
      marker.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
      _Serializer.ReadStartElement(tag);
      marker.LabelOffset = this.Point("LabelOffset");
      marker.X0 = this.Double("X0");
      marker.X1 = this.Double("X1");
      marker.Y = this.Double("Y");
      _Serializer.ReadEndElement();
      if (!_Serializer.IncludeAppState)
      {
        marker.IsSelected = false;
      }
    }

    /// <summary>
    /// Loads an overlay chart. Three hexadecimal bit fields come from F, P and R, then the children
    /// from annotations through markers and layers to the Y range follow in fixed order.
    /// </summary>
    private void OverlaySheetItem(string tag, OverlaySheetItem value)
    {
      value.CanonicalGeometry = _Serializer.GetAttribute("E");
      value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
      value.Statistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("P"), 16);
      value.ScaleStatistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("R"), 16);
      this.OverlaySheetItemEnum("U", value);
      _Serializer.ReadStartElement(tag);
      this.Element("A", value.Annotations, "A", this.Annotation, a => a.Clear());
      value.AxisFormat.Canonical = this.String("AM");
      value.Title = this.String("T");
      value.TitleFormat.Canonical = this.String("TM");
      value.TextFormat.Canonical = this.String("TextM");
      value.Alpha = this.Byte("Alpha");
      this.Element("Markers", value.Markers, "Marker", this.OverlayMarker, a => a.Clear());
      this.Element("OverlayLayers", value.OverlayLayers, "Layer", this.OverlayLayer, a => a.Clear());
      value.XAxisLabel = this.String("XAxisLabel");
      value.YAxisMaximum = this.Double("YAxisMaximum");
      value.YAxisMinimum = this.Double("YAxisMinimum");
      _Serializer.ReadEndElement();
      if (!_Serializer.IncludeAppState)
      {
        value.IsSelected = false;
      }
    }

    /// <summary>
    /// The single code is the Y-axis scale. Unknown characters fall back to Count.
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
    /// Loads a page-number item. Like the date/time item, it takes a text format from attribute M
    /// and then assigns it again from the TextM child.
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
      if (!_Serializer.IncludeAppState)
      {
        value.IsSelected = false;
      }
    }

    /// <summary>
    /// C, L and S select CurrentPageOnly, Long and Short. Other characters leave the format
    /// unchanged.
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
    /// Fills a plot axis from attributes: F and R are hexadecimal bit fields, S is the scale, M an
    /// optional measurement name and W the range. The label is a child element named by tag, such
    /// as X or Y.
    /// </summary>
    private void PlotAxis(string tag, IPlotAxis value, DataSetRef dataSet)
    {
      value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
      value.Statistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("R"), 16);
      value.Scale = ScaleEnum(_Serializer.GetAttribute("S"));
      // The measurement is checked against the given data set's protocol, or against the owner's
      // protocol when there is no data set. Only its name is stored, and an unknown name throws.
      if (_Serializer.HasAttribute("M"))
      {
        var name = _Serializer.GetAttribute("M");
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

      // W holds "minimum;maximum", so "0;1024" sets Minimum 0 and Maximum 1024. A value without a
      // semicolon sets only Minimum.
      var range = _Serializer.GetAttribute("W");
      var parts = range.Split(';');
      if (parts.Length >= 1)
      {
        value.Minimum = double.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture);
      }

      if (parts.Length >= 2)
      {
        value.Maximum = double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
      }

      value.Label = this.String(tag);
    }

    /// <summary>
    /// Adds a visible gate only when J and G resolve to an existing gate; an unresolved reference
    /// is dropped without an error. The element is consumed in every case.
    /// </summary>
    private void PlotGateListItem(string tag, IPlotGateList value)
    {
      if (_Serializer.HasAttribute("J") && _Serializer.HasAttribute("G"))
      {
        var dataSetNumber = _Serializer.GetAttribute("J");
        var name = _Serializer.GetAttribute("G");
        var number = default(int);
        if (Invariant.TryParse(dataSetNumber, out number))
        {
          var gate = value.Protocol.Gates.Find(value.Protocol.DataSetRefs.Find(number), name);
          if (gate != null)
          {
            value.Add(gate);
          }
        }
      }

      _Serializer.ReadStartElement(tag);
    }

    private void PlotSheet(string tag, SheetList value)
    {
      var id = _Serializer.GetIntAttribute("I");
      var name = _Serializer.GetAttribute("N");
      var sheet = value.AddNewPlotSheet(id, name);
      var anchor = _Serializer.IncludeAppState && _Serializer.HasAttribute("A") ? _Serializer.GetIntAttribute("A") : -1;
      this.PlotSheetEnum("U", sheet);
      var zoom = _Serializer.GetIntAttribute("Z");
      var maximized = _Serializer.IncludeAppState && _Serializer.HasAttribute("MaximizedNode") ? _Serializer.GetIntAttribute("MaximizedNode") : -1;
      // An empty PlotSheet has neither ScrollPosition nor nodes nor an end tag, so these are read
      // only when it has content.
      var isEmpty = _Serializer.IsEmptyElement;
      _Serializer.ReadStartElement(tag);
      // The zoom is applied even to an empty sheet, clamped to the sheet's allowed range.
      Zoom(sheet, zoom);
      if (!isEmpty)
      {
        sheet.ScrollPosition = this.Point("ScrollPosition");
        this.Collection(TagHandler.Add("Node", a => this.SheetItemNode(a, sheet, b => sheet.AppendNode(b))));
        _Serializer.ReadEndElement();
      }

      // Node lookups must wait until every Node child has been appended, because the anchor can
      // name any node on the sheet.
      if (anchor >= 0)
      {
        sheet.AnchorPoint = sheet.FindNode(anchor);
      }

      if (maximized >= 0)
      {
        sheet.MaximizedNode = sheet.FindNode(maximized);
      }
    }

    private void PlotSheetEnum(string tag, PlotSheet value)
    {
      var text = _Serializer.GetAttribute(tag);
      if (text.Length >= 1)
      {
        switch (text[0])
        {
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
    /// Accepts exactly "x,y" and returns (x, y), so "3,4" gives (3, 4). The split is capped at
    /// three parts so that text with extra commas, such as "1,2,3", is rejected and yields
    /// PointM.Default.
    /// </summary>
    private static PointM PointM(string value)
    {
      var parts = value.Split(new[] { ',' }, 3);
      if (parts.Length == 2)
      {
        return new PointM(double.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture), double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture));
      }

      return SELRODEX.Kaluza.Model.PointM.Default;
    }

    /// <summary>
    /// Unlike GateOffset, the text is passed on without a null check.
    /// </summary>
    private PointM Point(string tag)
    {
      var text = this.String(tag);
      return PointM(text);
    }

    /// <summary>
    /// Loads a protocol in fixed child order. Detectors and measurements come first, then gates and
    /// their constraints and history, then sheets and their constraints, and finally the optional
    /// acquisition settings. Later sections refer by name to items loaded by earlier ones, so the
    /// reads cannot be reordered.
    /// </summary>
    private void Protocol(string tag, Protocol value)
    {
      value.Version = _Serializer.Version;
      // The legacy scale mode is set before any measurement or transform is read.
      LoadUtilities.SetProtocolMode(value, ScaleModeType.Legacy);
      value.Name = _Serializer.GetAttribute("N");
      _Serializer.ReadStartElement(tag);
      this.Element("Detectors", TagHandler.Add("Detector", this.Detector, value));
      this.Element("Measurements", TagHandler.Add("Measurement", this.Measurement, value));
      value.LinkIdentifier = this.String("LinkIdentifier");
      value.DefaultEventColor = ColorPattern(this.String("DefaultEventColor"));
      // This reads past the IsCompensationLinked element so that Gates is next; its text is not
      // stored.
      this.String("IsCompensationLinked");
      this.Gates("Gates", value.Gates);
      this.GateConstraints("GateConstraints", value.GateConstraints);
      this.Element("GateHistory", value.GateHistory, "Gate", this.GateHistoryListItem, a => a.Clear());
      this.SheetList("Sheets", value.Sheets);
      this.SheetItemConstraintCollection("SheetItemConstraints", value.SheetItemConstraints);
      // Without an AcquisitionSettings element, existing settings have every protocol measurement
      // enabled.
      if (_Serializer.IsStartElement("AcquisitionSettings"))
      {
        this.GalliosAcquisitionSettings("AcquisitionSettings", value);
      }
      else if (value.AcquisitionSettings != null)
      {
        foreach (Measurement measurement in value.Measurements)
        {
          value.AcquisitionSettings.AddEnabledMeasurement(measurement);
        }
      }

      _Serializer.ReadEndElement();
      // Runs once the whole protocol element has been consumed and every measurement, gate and
      // sheet is in place.
      value.UpdateMeasurements();
    }

    /// <summary>
    /// Quadrant constraints use the same four-corner attributes as hinged ones, but they require
    /// rectangular gates.
    /// </summary>
    private void QuadrantGateConstraint(string tag, GateConstraintCollection value)
    {
      this.FourPartConstraint<RectangularGate>(tag, value, (ll, lr, ul, ur) => value.AddQuadrant(ll, lr, ul, ur));
    }

    /// <summary>
    /// Adds a radar axis for the measurement named by M in the owning plot's protocol. S, H and L
    /// are required attributes; IsAnimating and Label follow as children.
    /// </summary>
    private void RadarPlotAxis(string tag, RadarPlotAxisCollection value)
    {
      var name = _Serializer.GetAttribute("M");
      Measurement measurement = value.Owner.DataSetRef.Protocol.Measurements[name];
      if (measurement == null)
      {
        throw new NotSupportedException("cannot find measurement");
      }

      var scale = ScaleEnum(_Serializer.GetAttribute("S"));
      var axis = value.Add(measurement, scale);
      axis.Length = double.Parse(_Serializer.GetAttribute("H"), System.Globalization.CultureInfo.InvariantCulture);
      axis.Angle = double.Parse(_Serializer.GetAttribute("L"), System.Globalization.CultureInfo.InvariantCulture);
      _Serializer.ReadStartElement(tag);
      axis.IsAnimating = this.Boolean("IsAnimating");
      axis.Label = this.String("Label");
      _Serializer.ReadEndElement();
    }

    /// <summary>
    /// Loads a radar plot. Unlike most other readers, Z is a required numeric zoom attribute. The
    /// children include annotations, visible gates, the animation rate, the axes and the origin.
    /// </summary>
    private void RadarPlotSheetItem(string tag, RadarPlotSheetItem value)
    {
      value.CanonicalGeometry = _Serializer.GetAttribute("E");
      value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
      value.DataSetRef = this.DataSetRef("D", value.Protocol);
      value.InputGate = this.InputGate("J", "G", value.Protocol);
      value.Statistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("P"), 16);
      this.RadarPlotSheetItemEnum("U", value);
      value.Zoom = double.Parse(_Serializer.GetAttribute("Z"), System.Globalization.CultureInfo.InvariantCulture);
      _Serializer.ReadStartElement(tag);
      this.Element("A", value.Annotations, "A", this.Annotation, a => a.Clear());
      value.AxisFormat.Canonical = this.String("AM");
      this.Element<IPlotGateList>("G", value.VisibleGates, "Gate", this.PlotGateListItem, a => a.Clear());
      value.Title = this.String("T");
      value.TitleFormat.Canonical = this.String("TM");
      value.TextFormat.Canonical = this.String("TextM");
      value.AnimationRate = this.Double("AnimationRate");
      this.Element("Axes", value.Axes, "Axis", this.RadarPlotAxis, a => a.Clear());
      value.Origin = this.Point("Origin");
      _Serializer.ReadEndElement();
      if (!_Serializer.IncludeAppState)
      {
        value.IsSelected = false;
      }
    }

    /// <summary>
    /// The first character is the colour mode (D, E or S). The second is the image size, where 7,
    /// 8, 9, A and B give 128, 256, 512, 1024 and 2048. Unknown characters leave each value
    /// unchanged.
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
    /// Adds a report sheet. It follows the same anchor and zoom rules as PlotSheet, but has page
    /// layout children and both normal and master nodes.
    /// </summary>
    private void ReportSheet(string tag, SheetList value)
    {
      var id = _Serializer.GetIntAttribute("I");
      var name = _Serializer.GetAttribute("N");
      var sheet = value.AddNewReportSheet(id, name);
      var anchor = _Serializer.IncludeAppState && _Serializer.HasAttribute("A") ? _Serializer.GetIntAttribute("A") : -1;
      this.ReportSheetEnum("U", sheet);
      var zoom = _Serializer.GetIntAttribute("Z");
      var isEmpty = _Serializer.IsEmptyElement;
      _Serializer.ReadStartElement(tag);
      Zoom(sheet, zoom);
      if (!isEmpty)
      {
        sheet.BottomMargin = this.Double("BottomMargin");
        sheet.LeftMargin = this.Double("LeftMargin");
        sheet.PageSize = this.SizeM("PageSize");
        sheet.RightMargin = this.Double("RightMargin");
        sheet.ScrollPosition = this.Point("ScrollPosition");
        sheet.ShowGrid = this.Boolean("ShowGrid");
        sheet.TopMargin = this.Double("TopMargin");
        // Node and MasterNode children may be interleaved; each is appended to its own list in the
        // order read.
        this.Collection(
                    TagHandler.Add("Node", a => this.SheetItemNode(a, sheet, b => sheet.AppendNode(b))),
                    TagHandler.Add("MasterNode", a => this.SheetItemNode(a, sheet, b => sheet.AppendMasterNode(b))));
        _Serializer.ReadEndElement();
      }

      if (anchor >= 0)
      {
        sheet.AnchorPoint = sheet.FindNode(anchor);
      }
    }

    private void ReportSheetEnum(string tag, ReportSheet value)
    {
      var text = _Serializer.GetAttribute(tag);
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

    /// <summary>
    /// Exact codes only: I, O, C and U give Linear, Logarithmic, Logicle and Unknown. Any other
    /// text throws.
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
          return Scale.Unknown;
      }

      throw new NotSupportedException("unknown scale");
    }

    /// <summary>
    /// Loads a scatter plot. Its colour bands, data set, input gate and flags come from attributes,
    /// and the annotations, visible gates, titles and X and Y axes from children.
    /// </summary>
    private void ScatterPlotSheetItem(string tag, ScatterPlotSheetItem value)
    {
      this.ColorBandList("B", value.ColorBands);
      value.DataSetRef = this.DataSetRef("D", value.Protocol);
      value.CanonicalGeometry = _Serializer.GetAttribute("E");
      value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
      value.InputGate = this.InputGate("J", "G", value.Protocol);
      value.Statistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("P"), 16);
      this.ScatterPlotSheetItemEnum("U", value);
      _Serializer.ReadStartElement(tag);
      this.Element("A", value.Annotations, "A", this.Annotation, a => a.Clear());
      value.AxisFormat.Canonical = this.String("AM");
      this.Element<IPlotGateList>("G", value.VisibleGates, "Gate", this.PlotGateListItem, a => a.Clear());
      value.Title = this.String("T");
      value.TitleFormat.Canonical = this.String("TM");
      value.TextFormat.Canonical = this.String("TextM");
      this.PlotAxis("X", value.XAxis, value.DataSetRef);
      this.PlotAxis("Y", value.YAxis, value.DataSetRef);
      _Serializer.ReadEndElement();
      if (!_Serializer.IncludeAppState)
      {
        value.IsSelected = false;
      }
    }

    /// <summary>
    /// Decodes up to three codes: colour mode, event display mode (A, N or O) and image size. For
    /// example, "DO9" gives Density, Outliers and Size512.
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
    /// Clears existing constraints, then reads Linked children until a child with another name
    /// appears.
    /// </summary>
    private void SheetItemConstraintCollection(string tag, SheetItemConstraintCollection value)
    {
      value.Clear();
      this.Element(tag, TagHandler.Add("Linked", this.LinkedSheetItemConstraint, value));
    }

    private void SheetItemNode(string tag, Sheet sheet, Action<SheetItemNode> append)
    {
      var id = _Serializer.GetIntAttribute("I");
      _Serializer.ReadStartElement(tag);
      var node = new SheetItemNode(sheet, id, new TextSheetItem());
      append(node);
      // C, D, H, M, N, O, P, R, S, T, X and E select correlation, date/time, histogram, image,
      // information, overlay, page number, radar, scatter, statistics, text and tree items. Any
      // other child throws NotSupportedException.
      if (_Serializer.IsStartElement("C"))
      {
        node.Item = new CorrelationSheetItem();
        this.CorrelationSheetItem("C", (CorrelationSheetItem)node.Item);
      }
      else if (_Serializer.IsStartElement("D"))
      {
        node.Item = new DateTimeSheetItem();
        this.DateTimeSheetItem("D", (DateTimeSheetItem)node.Item);
      }
      else if (_Serializer.IsStartElement("H"))
      {
        node.Item = new HistogramPlotSheetItem();
        this.HistogramPlotSheetItem("H", (HistogramPlotSheetItem)node.Item);
      }
      else if (_Serializer.IsStartElement("M"))
      {
        node.Item = new ImageSheetItem();
        this.ImageSheetItem("M", (ImageSheetItem)node.Item);
      }
      else if (_Serializer.IsStartElement("N"))
      {
        node.Item = new InformationSheetItem();
        this.InformationSheetItem("N", (InformationSheetItem)node.Item);
      }
      else if (_Serializer.IsStartElement("O"))
      {
        node.Item = new OverlaySheetItem();
        this.OverlaySheetItem("O", (OverlaySheetItem)node.Item);
      }
      else if (_Serializer.IsStartElement("P"))
      {
        node.Item = new PageNumberSheetItem();
        this.PageNumberSheetItem("P", (PageNumberSheetItem)node.Item);
      }
      else if (_Serializer.IsStartElement("R"))
      {
        node.Item = new RadarPlotSheetItem();
        this.RadarPlotSheetItem("R", (RadarPlotSheetItem)node.Item);
      }
      else if (_Serializer.IsStartElement("S"))
      {
        node.Item = new ScatterPlotSheetItem();
        this.ScatterPlotSheetItem("S", (ScatterPlotSheetItem)node.Item);
      }
      else if (_Serializer.IsStartElement("T"))
      {
        node.Item = new StatisticsSheetItem();
        this.StatisticsSheetItem("T", (StatisticsSheetItem)node.Item);
      }
      else if (_Serializer.IsStartElement("X"))
      {
        node.Item = new TextSheetItem();
        this.TextSheetItem("X", (TextSheetItem)node.Item);
      }
      else if (_Serializer.IsStartElement("E"))
      {
        node.Item = new TreePlotSheetItem();
        this.TreePlotSheetItem("E", (TreePlotSheetItem)node.Item);
      }
      else
      {
        throw new NotSupportedException();
      }

      _Serializer.ReadEndElement();
    }

    /// <summary>
    /// NextID is required, and SelectedSheet is optional. The selected sheet is looked up only
    /// after every PlotSheet and ReportSheet child has been added.
    /// </summary>
    private void SheetList(string tag, SheetList value)
    {
      value._NextID = _Serializer.GetIntAttribute("NextID");
      var selected = _Serializer.HasAttribute("SelectedSheet") ? _Serializer.GetIntAttribute("SelectedSheet") : -1;
      this.Element(tag, TagHandler.Add("PlotSheet", this.PlotSheet, value), TagHandler.Add("ReportSheet", this.ReportSheet, value));
      if (selected >= 0)
      {
        value.SelectedSheet = value.FindSheet(selected);
      }
    }

    /// <summary>
    /// Exact codes only: A, H, T, U and W. Anything else throws.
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
    /// The PageSize element is required. Its Height and Width children are read in that order.
    /// </summary>
    private SizeM SizeM(string tag)
    {
      _Serializer.ReadStartElement(tag);
      var size = new SizeM { Height = this.Double("Height"), Width = this.Double("Width") };
      _Serializer.ReadEndElement();
      return size;
    }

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

    private void Spillover(string tag, Spillover value)
    {
      this.Element(tag, TagHandler.Add("Cell", this.SpilloverCell, value));
    }

    /// <summary>
    /// Writes one matrix cell from the Row and Column attributes and the element's text. For
    /// example, &lt;Cell Row="1" Column="2"&gt;0.1&lt;/Cell&gt; sets [1, 2] = 0.1.
    /// </summary>
    private void SpilloverCell(string tag, Spillover value)
    {
      var row = _Serializer.GetIntAttribute("Row");
      var column = _Serializer.GetIntAttribute("Column");
      value[row, column] = this.Double(tag);
    }

    /// <summary>
    /// Loads a statistics table. Its gate list uses the same silent-skip rule as visible gates.
    /// </summary>
    private void StatisticsSheetItem(string tag, StatisticsSheetItem value)
    {
      value.CanonicalGeometry = _Serializer.GetAttribute("E");
      value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
      value.DataSetRef = this.DataSetRef("D", value.Protocol);
      value.Statistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("P"), 16);
      _Serializer.ReadStartElement(tag);
      value.AxisFormat.Canonical = this.String("AM");
      this.Element<IPlotGateList>("G", value.Gates, "Gate", this.PlotGateListItem, a => a.Clear());
      // A, C and H select the gate order. An absent O element gives null, which matches no case
      // and leaves the order unchanged, as any other letter does.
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
      if (!_Serializer.IncludeAppState)
      {
        value.IsSelected = false;
      }
    }

    /// <summary>
    /// Returns null when the next element is not tag, an empty string for a self-closing element,
    /// and the text content otherwise. Every child-element reader in this class builds on this
    /// three-way result.
    /// </summary>
    private string String(string tag)
    {
      string text = null;
      if (_Serializer.IsStartElement(tag))
      {
        text = string.Empty;
        var isEmpty = _Serializer.IsEmptyElement;
        _Serializer.ReadStartElement(tag);
        if (!isEmpty)
        {
          text = _Serializer.ReadString();
          _Serializer.ReadEndElement();
        }
      }

      return text;
    }

    /// <summary>
    /// Loads a text item. Its body text comes from the Text child, placed between the title format
    /// and the text format.
    /// </summary>
    private void TextSheetItem(string tag, TextSheetItem value)
    {
      value.CanonicalGeometry = _Serializer.GetAttribute("E");
      value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
      _Serializer.ReadStartElement(tag);
      value.AxisFormat.Canonical = this.String("AM");
      value.Title = this.String("T");
      value.TitleFormat.Canonical = this.String("TM");
      value.Text = this.String("Text");
      value.TextFormat.Canonical = this.String("TextM");
      _Serializer.ReadEndElement();
      if (!_Serializer.IncludeAppState)
      {
        value.IsSelected = false;
      }
    }

    /// <summary>
    /// Loads a tree plot. Its classifier colours and its branch and leaf gate lists are each
    /// cleared before they are refilled.
    /// </summary>
    private void TreePlotSheetItem(string tag, TreePlotSheetItem value)
    {
      value.CanonicalGeometry = _Serializer.GetAttribute("E");
      value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
      value.DataSetRef = this.DataSetRef("D", value.Protocol);
      value.InputGate = this.InputGate("J", "G", value.Protocol);
      value.Statistics.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("P"), 16);
      this.TreePlotSheetItemEnum("U", value);
      _Serializer.ReadStartElement(tag);
      this.Element("A", value.Annotations, "A", this.Annotation, a => a.Clear());
      value.AxisFormat.Canonical = this.String("AM");
      value.Title = this.String("T");
      value.TitleFormat.Canonical = this.String("TM");
      value.TextFormat.Canonical = this.String("TextM");
      this.Element<IList<ColorPattern>>("ClassifierColors", value.ClassifierColors, "Classifier", this.ColorPattern, a => a.Clear());
      this.Element<IPlotGateList>("BranchGates", value.BranchGates, "Gate", this.PlotGateListItem, a => a.Clear());
      this.Element<IPlotGateList>("LeafGates", value.LeafGates, "Gate", this.PlotGateListItem, a => a.Clear());
      value.YAxisMaximum = this.Double("YAxisMaximum");
      value.YAxisMinimum = this.Double("YAxisMinimum");
      _Serializer.ReadEndElement();
      if (!_Serializer.IncludeAppState)
      {
        value.IsSelected = false;
      }
    }

    /// <summary>
    /// The single code is the Y-axis scale. Unknown characters fall back to Count.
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
    /// Loads a worklist and, through WorklistEntry, each nested Children worklist. Linked
    /// compensation and detector checks are suspended while the entries load and run once the
    /// suspensions end.
    /// </summary>
    private void Worklist(string tag, Worklist value)
    {
      value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
      // The nesting disposes the detector-settings suspension before the compensation one, and
      // both end before the CheckLink calls below.
      using (LinkedCompensation.Suspend())
      {
        using (LinkedDetectorSettings.Suspend())
        {
          _Serializer.ReadStartElement(tag);
          this.Element("Entries", value, "Entry", this.WorklistEntry);
          _Serializer.ReadEndElement();
        }
      }

      // The links are checked against the fully loaded worklist, including every nested child
      // list.
      LinkedCompensation.CheckLink(value);
      LinkedDetectorSettings.CheckLink(value);
    }

    /// <summary>
    /// Appends an entry and loads it. Flags F and location L come from attributes and the packed
    /// codes from U. The children are read in fixed order: ControlNumber, the optional FileName and
    /// UniqueId, DataSet, Children, Protocol, LabelOverrides and SampleID.
    /// </summary>
    private void WorklistEntry(string tag, Worklist value)
    {
      var entry = value.AppendNew();
      entry.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
      entry.Location = _Serializer.GetIntAttribute("L");
      this.WorklistEntryEnum("U", entry);
      // Updates stay disabled for the duration of the entry's load and are re-enabled when the
      // using block disposes the batch.
      using (entry.StartBatchUpdate(SyncReason.DisableUpdates))
      {
        _Serializer.ReadStartElement(tag);
        // The control number is read first, because it precedes the other children, but it is
        // stored only after the data set and protocol have loaded.
        var controlNumber = this.Int("ControlNumber");
        if (_Serializer.IncludeAppState)
        {
          entry.FileName = this.String("FileName");
        }

        if (_Serializer.IncludeAppState)
        {
          entry.UniqueId = this.Guid("UniqueId");
        }

        this.DataSet("DataSet", entry.DataSet);
        this.Worklist("Children", entry.Children);
        this.Protocol("Protocol", entry.Protocol);
        LoadUtilities.StoreControlNumber(entry, controlNumber);
        LoadUtilities.UpdateControlDetectors(entry);
        // LabelOverrides is skipped whole, so its content never reaches the entry.
        if (_Serializer.IsStartElement("LabelOverrides"))
        {
          _Serializer.SkipElement("LabelOverrides");
        }

        // Each SampleID carries its index in I. Only indexes 0 and 1 are stored; others are still
        // read so that the loop can advance.
        while (_Serializer.IsStartElement("SampleID"))
        {
          var index = _Serializer.GetIntAttribute("I");
          _Serializer.ReadStartElement("SampleID");
          var sampleId = _Serializer.ReadString();
          _Serializer.ReadEndElement();
          if (index >= 0 && index < 2)
          {
            entry.SetSampleID(index, sampleId);
          }
        }

        _Serializer.ReadEndElement();
        // Without application state, a freshly loaded entry is marked unmodified and unselected.
        if (!_Serializer.IncludeAppState)
        {
          entry.IsModified = false;
        }

        if (!_Serializer.IncludeAppState)
        {
          entry.IsSelected = false;
        }
      }
    }

    /// <summary>
    /// Decodes up to three codes: compensation algorithm (N, G, O or A), component type (A, C, N or
    /// V) and container type (C, O or P). Other characters leave each value unchanged.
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
    /// Clamps the value into the sheet's zoom limits. A value below MinimumZoom becomes
    /// MinimumZoom, one above MaximumZoom becomes MaximumZoom, and others are kept.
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
    /// Consumes an element and any end tag without reading its content. The empty flag is captured
    /// first because a self-closing element has no end tag.
    /// </summary>
    private void AdvanceElement(string tag)
    {
      var isEmpty = _Serializer.IsEmptyElement;
      _Serializer.ReadStartElement(tag);
      if (!isEmpty)
      {
        _Serializer.ReadEndElement();
      }
    }

    /// <summary>
    /// Repeatedly runs the handler whose tag matches the next element. When several handlers share
    /// a tag, the first one listed wins. The loop stops at the first element, or end tag, that no
    /// handler names, and each handler must consume its element or the loop never ends.
    /// </summary>
    private void Collection(params TagHandler[] handlers)
    {
      while (true)
      {
        var handler = handlers.FirstOrDefault(a => _Serializer.IsStartElement(a.Tag));
        if (handler == null)
        {
          return;
        }

        handler.Action(handler.Tag);
      }
    }

    /// <summary>
    /// Enters the element, dispatches its children to the handlers, and reads the end tag only when
    /// the element was not self-closing.
    /// </summary>
    private void Element(string tag, params TagHandler[] handlers)
    {
      var isEmpty = _Serializer.IsEmptyElement;
      _Serializer.ReadStartElement(tag);
      this.Collection(handlers);
      if (!isEmpty)
      {
        _Serializer.ReadEndElement();
      }
    }

    /// <summary>
    /// The action runs only for a non-empty element, so a self-closing one leaves value untouched.
    /// </summary>
    private void Element<T>(string tag, T value, Action<T> action)
    {
      var isEmpty = _Serializer.IsEmptyElement;
      _Serializer.ReadStartElement(tag);
      if (!isEmpty)
      {
        action(value);
        _Serializer.ReadEndElement();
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
    /// Reads a list of children named inner. Clear runs first, even when the element is empty, so
    /// the target always ends up holding exactly the loaded items. Refresh, if given, runs last.
    /// Each item call must consume its child to advance the loop.
    /// </summary>
    private void Element<T>(string tag, T value, string inner, Action<string, T> item, Action<T> clear, Action<T> refresh)
    {
      if (clear != null)
      {
        clear(value);
      }

      var isEmpty = _Serializer.IsEmptyElement;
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

    /// <summary>
    /// Pairs an element name with the action that reads it; Collection dispatches on the name.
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
      /// Binds a fixed target into the action through a closure, so the handler needs only the tag
      /// when it is called.
      /// </summary>
      public static TagHandler Add<T>(string tag, Action<string, T> action, T value)
      {
        return new TagHandler { Tag = tag, Action = a => action(a, value) };
      }
    }
  }
}
