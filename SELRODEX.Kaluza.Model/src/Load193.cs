/*
 * Loads a saved analysis from the serializer into the model. It walks the document in a fixed
 * order: the analysis, its worklist, each entry's data set, child worklist and protocol, and
 * inside the protocol the detectors, measurements, gates, constraints, sheets and sheet items.
 * Every private reader consumes exactly the elements it owns, so the order of calls must match the
 * element order in the stream; optional elements are tested with IsStartElement before they are
 * read. Analysis stores the serializer in _Serializer, and every other method reads through that
 * shared field. Short attributes are decoded by the *Enum helpers one character at a time, and bit
 * fields are parsed as hexadecimal. References that may point forward, such as input gates,
 * anchors, maximized nodes and the selected sheet, are recorded first and resolved once the
 * elements they name have been read.
 */
namespace SELRODEX.Kaluza.Model
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using System.Diagnostics.Contracts;
  using System.Globalization;
  using System.Linq;

  using SELRODEX.Kaluza.Core;

  /// <summary>
  /// Implements ISerializerLoad by reading through the serializer kept in _Serializer; every reader
  /// below depends on that field being set by Analysis first, and a later call to Analysis replaces
  /// it.
  /// </summary>
  internal class Load193 : ISerializerLoad
  {
    #region Methods

    /// <summary>
    /// Entry point: reads the "U" attribute on the current element, steps into "Analysis", reads
    /// its single "Worklist" child, then consumes the closing tag.
    /// </summary>
    public void Analysis(Serializer serializer, Analysis value)
    {
      // Reset the mapping between control well names (which replaced GUIDs in protocol names)
      // and the equivalent protocol name GUIDs. This must be done prior to deserializing
      // the analysis content and doing so in this method ensures the mapping is established
      // prior to deserializing the content and that the mapping does not persist between deserializations.
      LoadUtilities.ClearControlNumberCache();

      // Must be assigned before any helper runs, because each helper reads from this field rather
      // than taking the serializer as an argument.
      this._Serializer = serializer;
      // As throughout this class, attributes are read before ReadStartElement moves past the start
      // tag that carries them.
      this.AnalysisEnum("U", value);
      this._Serializer.ReadStartElement("Analysis");
      this.Worklist("Worklist", value.Worklist);
      this._Serializer.ReadEndElement();
    }

    /// <summary>
    /// Only the first character of the attribute is used: 'A', 'N' or 'Q' selects the compensation
    /// mode, and any other character or an empty string leaves CompensationMode unchanged.
    /// </summary>
    private void AnalysisEnum(string tag, Analysis value)
    {
      string attribute = this._Serializer.GetAttribute(tag);
      if (attribute.Length >= 1)
      {
        switch (attribute[0])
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

    private void Annotation(string tag, AnnotationList value)
    {
      // The new annotation is appended to the list before any of its values are parsed, so the
      // parsing below fills an entry already in the list.
      Annotation annotation = value.Add();
      // "E" holds two points in the form "x0,y0;x1,y1", for example "1.5,2;3,4".
      string text = this._Serializer.GetAttribute("E");
      // "F" is parsed as hexadecimal, so "1A" gives 26.
      annotation.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
      annotation.TextFormat.Canonical = this._Serializer.GetAttribute("M");
      string[] points = text.Split(new char[]
      {
        ';'
      });
      // Exactly two ';'-separated parts are required; "1,2;3,4;" splits into three parts and is
      // rejected.
      if (points.Length != 2)
      {
        throw new NotSupportedException("bad annotation");
      }

      string[] point0 = points[0].Split(new char[]
      {
        ','
      });
      if (point0.Length != 2)
      {
        throw new NotSupportedException("bad annotation");
      }

      string[] point1 = points[1].Split(new char[]
      {
        ','
      });
      if (point1.Length != 2)
      {
        throw new NotSupportedException("bad annotation");
      }

      // X values come from the first number of each pair and Y values from the second, so
      // "1.5,2;3,4" gives X0=1.5, Y0=2, X1=3, Y1=4. Invariant culture means '.' is always the
      // decimal separator.
      annotation.X0 = double.Parse(point0[0], CultureInfo.InvariantCulture);
      annotation.X1 = double.Parse(point1[0], CultureInfo.InvariantCulture);
      annotation.Y0 = double.Parse(point0[1], CultureInfo.InvariantCulture);
      annotation.Y1 = double.Parse(point1[1], CultureInfo.InvariantCulture);
      // The annotation text is a child element named by tag, read only after all attributes are
      // taken.
      annotation.Text = this.String(tag);
      // When application state is not included, loaded items start unselected whatever the file
      // recorded; the same step closes each sheet item reader below.
      if (!this._Serializer.IncludeAppState)
      {
        annotation.IsSelected = false;
      }
    }

    /// <summary>
    /// Each "Value" child is written to the next slot, starting at 0; the lambda captures index and
    /// increments it per element, so three values fill item[0], item[1] and item[2] in document
    /// order.
    /// </summary>
    private void Autofluorescence(string tag, Autofluorescence item)
    {
      int index = 0;
      this.Element(tag, new[] { Load193.TagHandler.Add("Value", delegate(string a) { item[index++] = this.Double(a); }) });
    }

    /// <summary>
    /// Maps 'C' to Count and 'P' to Percent; any other character also yields Count rather than
    /// throwing.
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
    /// Unlike the other bit field reads in this class, a missing attribute is rejected with
    /// InvalidOperationException; a present one is parsed as hexadecimal.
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
    /// bool.Parse accepts "True" or "False" in any letter case; a missing element makes String
    /// return null, and bool.Parse then throws ArgumentNullException.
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
    /// 'B' gives Bar; 'L' and every other character give Line.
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
    /// Matches the whole attribute string with case-sensitive comparison; anything other than
    /// "Sub", "S" or "L" throws.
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
    /// Reads a comma-separated list of "threshold:color" entries with a hexadecimal threshold; for
    /// example "FF:S00FF00" adds a band with threshold 255 and a solid pattern of color 0x00FF00
    /// (65280).
    /// </summary>
    private void ColorBandList(string tag, ColorBandList value)
    {
      // The list is cleared first, so a missing attribute leaves it empty rather than keeping
      // earlier bands.
      value.Clear();
      if (this._Serializer.HasAttribute(tag))
      {
        string attribute = this._Serializer.GetAttribute(tag);
        char[] separator = new[] { ',' };
        foreach (string text in attribute.Split(separator))
        {
          char[] separator2 = new[] { ':' };
          string[] thresholdAndColor = text.Split(separator2);
          // The color part must have at least two characters: the pattern letter plus at least one
          // hex digit.
          if (thresholdAndColor.Length != 2 || thresholdAndColor[1].Length < 2)
          {
            throw new NotSupportedException("bad color band");
          }

          value.Add(new ColorBand
          {
            Color = Load193.ColorPattern(thresholdAndColor[1]),
            Threshold = Convert.ToInt32(thresholdAndColor[0], 16)
          });
        }
      }
    }

    /// <summary>
    /// 'D' gives Density and 'E' gives Event; 'S' and any other character give Solid.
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
    /// A null or empty string yields default(ColorPattern) through GetValueOrDefault, while an
    /// unknown pattern letter still throws from NullableColorPattern.
    /// </summary>
    private static ColorPattern ColorPattern(string value)
    {
      return Load193.NullableColorPattern(value).GetValueOrDefault();
    }

    /// <summary>
    /// Appends one pattern parsed from the child element named by tag; used for classifier color
    /// lists.
    /// </summary>
    private void ColorPattern(string tag, IList<ColorPattern> value)
    {
      value.Add(Load193.ColorPattern(this.String(tag)));
    }

    /// <summary>
    /// Autofluorescence must come before Spillover in the stream, matching this call order.
    /// </summary>
    private void Compensation(ListmodeCompensation value)
    {
      this.Autofluorescence("Autofluorescence", value.Autofluorescence);
      this.Spillover("Spillover", value.Spillover);
    }

    /// <summary>
    /// Appends a data set entry, takes its hexadecimal "F" flags from the start tag, then reads the
    /// "T" title child.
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
    /// Appends a series; "G" is stored as the raw input gate string, and the optional "M" becomes
    /// null when absent.
    /// </summary>
    private void CorrelationSeries(string tag, CorrelationSeriesCollection value)
    {
      CorrelationSeries item = value.Add();
      item.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
      item.InputGate = this._Serializer.GetAttribute("G");
      item.Measurement = this._Serializer.HasAttribute("M") ? this._Serializer.GetAttribute("M") : null;
      // "S" is required: ScaleEnum throws for a missing or unknown value.
      item.Scale = Load193.ScaleEnum(this._Serializer.GetAttribute("S"));
      this._Serializer.ReadStartElement(tag);
      item.Title = this.String("T");
      item.LineColor = Load193.ColorPattern(this.String("LineColor"));
      this._Serializer.ReadEndElement();
    }

    /// <summary>
    /// Reads geometry, flags and the packed "U" settings from the start tag, then the children in
    /// their fixed order.
    /// </summary>
    private void CorrelationSheetItem(string tag, CorrelationSheetItem value)
    {
      value.CanonicalGeometry = this._Serializer.GetAttribute("E");
      value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
      this.CorrelationSheetItemEnum("U", value);
      this._Serializer.ReadStartElement(tag);
      // The clear action empties the annotation list before any "A" children are added.
      this.Element("A", value.Annotations, "A", this.Annotation, (x) => x.Clear());
      value.AxisFormat.Canonical = this.String("AM");
      value.Title = this.String("T");
      value.TitleFormat.Canonical = this.String("TM");
      value.TextFormat.Canonical = this.String("TextM");
      this.Element("CorrelationDataSets", value.CorrelationDataSets, "DataSet", this.CorrelationDataSet, (x) => x.Clear());
      this.Element("CorrelationSeries", value.CorrelationSeries, "Series", this.CorrelationSeries, (x) => x.Clear());
      // Int throws ArgumentNullException if the element is absent, so this element is required.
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
    /// Each position of "U" sets one property, and a shorter string leaves the later properties
    /// unchanged; for example "BMRP" gives Bar, Mode, ReferenceDataSet and Percent.
    /// </summary>
    private void CorrelationSheetItemEnum(string tag, CorrelationSheetItem value)
    {
      string attribute = this._Serializer.GetAttribute(tag);
      if (attribute.Length >= 1)
      {
        value.ChartType = Load193.ChartTypeEnum(attribute[0]);
      }

      if (attribute.Length >= 2)
      {
        value.CorrelationStatistic = Load193.CorrelationStatisticEnum(attribute[1]);
      }

      if (attribute.Length >= 3)
      {
        value.NormalizationMethod = Load193.NormalizationMethodEnum(attribute[2]);
      }

      if (attribute.Length >= 4)
      {
        value.YAxisScale = Load193.BinScaleEnum(attribute[3]);
      }
    }

    /// <summary>
    /// Unknown characters fall back to ArithmeticMean rather than throwing.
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
    /// Adds a column named by the "N" attribute, decodes "U", then reads the child elements in the
    /// fixed order below.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Required. (AVOIDABLE)")]
    private void DataColumn(string tag, DataColumnList value)
    {
      DataColumn dataColumn = value.Add(this._Serializer.GetAttribute("N"));
      this.DataColumnEnum("U", dataColumn);
      this._Serializer.ReadStartElement(tag);
      dataColumn.Description = this.String("Description");
      dataColumn.Detector = this.String("Detector");
      dataColumn.SetGain(this.Double("Gain"));
      dataColumn.HighBits = this.Int("HighBits");
      dataColumn.SetLogBase(this.Double("LogBase"));
      dataColumn.SetLogDecades(this.Double("LogDecades"));
      dataColumn.SetMaximumValue(this.Double("MaximumValue"));
      dataColumn.SetOriginalName(this.String("OriginalName"));
      dataColumn.SetRange(this.Double("Range"));
      // The column index is read first because its element comes first in the stream, while
      // SetSourceIndexes takes the data set index first.
      int sourceColumnIndex = this.Int("SourceColumnIndex");
      int sourceDataSetIndex = this.Int("SourceDataSetIndex");
      dataColumn.SetSourceIndexes(sourceDataSetIndex, sourceColumnIndex);
      dataColumn.SetVoltage(this.Double("Voltage"));
      this._Serializer.ReadEndElement();
    }

    /// <summary>
    /// Decodes up to four positions of "U": scale (I, O, U), signal measurement (A, H, T, U, W),
    /// source type (F, R, S, T, U) and state (C, D, H, V). For example "OAFV" gives Logarithmic,
    /// Area, Fluorescence and Visible. Unknown characters leave the property unchanged.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Required. (AVOIDABLE)")]
    private void DataColumnEnum(string tag, DataColumn value)
    {
      string attribute = this._Serializer.GetAttribute(tag);
      if (attribute.Length >= 1)
      {
        switch (attribute[0])
        {
          case 'I':
            value.SetScale(SELRODEX.Kaluza.Core.Scale.Linear);
            break;

          case 'O':
            value.SetScale(SELRODEX.Kaluza.Core.Scale.Logarithmic);
            break;

          case 'U':
            value.SetScale(SELRODEX.Kaluza.Core.Scale.Unknown);
            break;
        }
      }

      if (attribute.Length >= 2)
      {
        switch (attribute[1])
        {
          case 'A':
            value.SignalMeasurement = SELRODEX.Kaluza.Core.SignalMeasurement.Area;
            break;

          case 'H':
            value.SignalMeasurement = SELRODEX.Kaluza.Core.SignalMeasurement.Height;
            break;

          case 'T':
            value.SignalMeasurement = SELRODEX.Kaluza.Core.SignalMeasurement.Time;
            break;

          case 'U':
            value.SignalMeasurement = SELRODEX.Kaluza.Core.SignalMeasurement.Unknown;
            break;

          case 'W':
            value.SignalMeasurement = SELRODEX.Kaluza.Core.SignalMeasurement.Width;
            break;
        }
      }

      if (attribute.Length >= 3)
      {
        switch (attribute[2])
        {
          case 'F':
            value.SourceType = SELRODEX.Kaluza.Core.SourceType.Fluorescence;
            break;

          case 'R':
            value.SourceType = SELRODEX.Kaluza.Core.SourceType.Ratio;
            break;

          case 'S':
            value.SourceType = SELRODEX.Kaluza.Core.SourceType.Scatter;
            break;

          case 'T':
            value.SourceType = SELRODEX.Kaluza.Core.SourceType.Time;
            break;

          case 'U':
            value.SourceType = SELRODEX.Kaluza.Core.SourceType.Unknown;
            break;
        }
      }

      if (attribute.Length >= 4)
      {
        switch (attribute[3])
        {
          case 'C':
            value.State = DataColumnState.Compensation;
            break;

          // 'D' calls SetDisabled instead of assigning State like the other state codes do.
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
    /// Reads one data segment: "I" is a required integer offset, "T" an optional title, "N" the
    /// cached file name, and "Session" optionally selects another file cache.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Required. (AVOIDABLE)")]
    private void DataSegmentListItem(string tag, DataSegmentList value)
    {
      int offset = int.Parse(this._Serializer.GetAttribute("I"), CultureInfo.InvariantCulture);
      string title = this._Serializer.HasAttribute("T") ? this._Serializer.GetAttribute("T") : null;

      // Session attribbute identifies the file cache to which the cached original data file belongs.
      // If not found, default to this serializer's cache.
      Guid sessionGUID = System.Guid.Empty;
      if (this._Serializer.HasAttribute("Session"))
      {
        sessionGUID = new Guid(this._Serializer.GetAttribute("Session"));
      }

      // Without a session, or with an empty session GUID, the file is looked up in this
      // serializer's own cache.
      FileCache orignalDataCache = this._Serializer.Cache;

      // A session GUID that names no existing cache stops the load with KaluzaException.
      if (sessionGUID != System.Guid.Empty)
      {
        orignalDataCache = FileCache.FindCache(sessionGUID);
        if (orignalDataCache == null)
        {
          throw new KaluzaException(ModelMessages.OriginalDataSetNotAvailable());
        }
      }

      // The file is found in the source cache and a copy is acquired into this serializer's cache;
      // a null result stops the load.
      FileCacheItem cacheItem = this._Serializer.Cache.AcquireCopy(orignalDataCache.Find(this._Serializer.GetAttribute("N")));
      if (cacheItem == null)
      {
        throw new KaluzaException(ModelMessages.OriginalDataSetNotAvailable());
      }

      // The copy is also registered with the serializer.
      this._Serializer.AddCacheItem(cacheItem);
      DataSegment segment = value.Add(title, cacheItem, offset);
      // Both bound lists are emptied so that only the bounds present in the file remain.
      segment.ClearLowerBounds();
      segment.ClearUpperBounds();
      // IsEmptyElement must be captured before ReadStartElement, because an empty element has no
      // end tag and ReadEndElement has to be skipped for it; the same pattern appears throughout.
      bool isEmptyElement = this._Serializer.IsEmptyElement;
      this._Serializer.ReadStartElement(tag);
      if (!isEmptyElement)
      {
        this.IntDoublePairs("Lower", segment.SetLowerBound);
        this.IntDoublePairs("Upper", segment.SetUpperBound);
        this._Serializer.ReadEndElement();
      }
    }

    /// <summary>
    /// Reads one data set: "K" and "N" attributes, then columns, compensation, optional engine ID,
    /// metadata, pad, segments, signal priority and source compensation, in that order.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Required. (AVOIDABLE)")]
    private void DataSet(string tag, SELRODEX.Kaluza.Model.DataSet value)
    {
      value.DisplayFormula = this._Serializer.GetAttribute("K");
      value.Name = this._Serializer.GetAttribute("N");
      this._Serializer.ReadStartElement(tag);
      this.Element("Columns", value.Columns, "Column", this.DataColumn, (x) => x.Clear());
      // The compensation is sized from the column count, so Columns must be read first; 8 columns
      // give a size of 8.
      ListmodeCompensation compensation = new ListmodeCompensation(value);
      compensation.Size = value.Columns.Count;
      this.Element("Compensation", compensation, this.Compensation);
      // After reading, the compensation is converted according to the serializer's version.
      CompensationProcessor.ConvertToDetectorComp(this._Serializer.Version, compensation);
      // The EngineID element is read only when application state is included.
      if (this._Serializer.IncludeAppState)
      {
        value.EngineID = this.NullableInt("EngineID");
      }

      this.Element("Metadata", value.Metadata, "Entry", this.MetadataCollectionItem, (x) => x.Clear());
      // A missing or empty Pad element gives null.
      value.Pad = this.NullableDouble("Pad");
      this.Element("Segments", value.Segments, "Segment", this.DataSegmentListItem, (x) => x.Clear());
      var list = new List<SignalMeasurement>();
      // "SignalPriority" is required; each "Signal" child's text is decoded in order, and an
      // unknown code throws.
      this._Serializer.ReadStartElement("SignalPriority");
      while (this._Serializer.IsStartElement("Signal"))
      {
        this._Serializer.ReadStartElement("Signal");
        list.Add(Load193.SignalMeasurementEnum(this._Serializer.ReadString()));
        this._Serializer.ReadEndElement();
      }

      this._Serializer.ReadEndElement();
      // The array keeps the order of the Signal elements.
      value.SetSignalPriority(list.ToArray());
      // Source compensation uses the same reader as Compensation, writing into the data set's own
      // SourceCompensation object.
      this.Element("SourceCompensation", value.SourceCompensation, this.Compensation);
      this._Serializer.ReadEndElement();
    }

    /// <summary>
    /// The attribute is a decimal index into the protocol's data set references; a missing or
    /// non-numeric value makes int.Parse throw.
    /// </summary>
    private DataSetRef DataSetRef(string tag, Protocol protocol)
    {
      string attribute = this._Serializer.GetAttribute(tag);
      return protocol.DataSetRefs.Find(int.Parse(attribute, CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Parsed with invariant culture, so the stored text is read the same on every machine.
    /// </summary>
    private DateTime DateTime(string tag)
    {
      return System.DateTime.Parse(this.String(tag), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Reads a date and time item. TextFormat is first taken from the "M" attribute and then
    /// assigned again from the "TextM" child, so the child's value, or null when it is absent, is
    /// what remains.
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
    /// The first character selects the format: K, L, R, S or T. Other characters leave
    /// DateTimeFormat unchanged.
    /// </summary>
    private void DateTimeSheetItemEnum(string tag, DateTimeSheetItem value)
    {
      string attribute = this._Serializer.GetAttribute(tag);
      if (attribute.Length >= 1)
      {
        switch (attribute[0])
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

    /// <summary>
    /// Invariant culture parse; a missing element throws ArgumentNullException.
    /// </summary>
    private decimal Decimal(string tag)
    {
      return decimal.Parse(this.String(tag), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Reads a detector by the "N" name; an existing detector with that name is reused and only its
    /// source type is updated, otherwise a new one is added.
    /// </summary>
    private void Detector(string tag, Protocol value)
    {
      string attribute = this._Serializer.GetAttribute("N");
      // "ST" is matched as a whole string, and an unknown value throws.
      SourceType sourceType = Load193.SourceTypeEnum(this._Serializer.GetAttribute("ST"));
      Detector detector = value.Detectors[attribute];
      if (detector == null)
      {
        detector = value.AddDetector(attribute, sourceType);
      }
      else
      {
        detector.SourceType = sourceType;
      }

      this._Serializer.ReadStartElement(tag);
      detector.SetDescriptionCore(this.String("Description"));
      // Gain is read as decimal and Voltage as int, in that element order.
      detector.Gain = this.Decimal("Gain");
      detector.Voltage = this.Int("Voltage");
      this._Serializer.ReadEndElement();
    }

    /// <summary>
    /// Invariant culture parse of a child element's text; a missing element throws
    /// ArgumentNullException.
    /// </summary>
    private double Double(string tag)
    {
      return double.Parse(this.String(tag), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Reads an attribute of the current element without moving the reader.
    /// </summary>
    private double DoubleAttribute(string attributeName)
    {
      return double.Parse(this._Serializer.GetAttribute(attributeName), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Whole-string, case-sensitive match of "L", "M" or "H"; anything else throws.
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
    /// Builds a four-gate constraint from attribute pairs: a data set index (LLJ, LRJ, ULJ, URJ)
    /// and a gate name (LLG, LRG, ULG, URG) for each corner.
    /// </summary>
    private void FourPartConstraint<T>(string tag, GateConstraintCollection value, Action<T, T, T, T> action)
      where T : Gate
    {
      GateList gates = value.Owner.Gates;
      DataSetRefCollection dataSetRefs = gates.Owner.DataSetRefs;
      // The "as T" cast turns a gate of the wrong type into null, so it is reported with the same
      // "cannot find" error as a missing gate.
      T lowerLeft = this.FourPartMember("LLJ", "LLG", gates, dataSetRefs) as T;
      T lowerRight = this.FourPartMember("LRJ", "LRG", gates, dataSetRefs) as T;
      T upperLeft = this.FourPartMember("ULJ", "ULG", gates, dataSetRefs) as T;
      T upperRight = this.FourPartMember("URJ", "URG", gates, dataSetRefs) as T;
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

      // The constraint is created with all four gates before the element's start tag is consumed.
      action(lowerLeft, lowerRight, upperLeft, upperRight);
      this._Serializer.ReadStartElement(tag);
    }

    // Returns the specified four constraint gate member or null if it does not exist.
    private Gate FourPartMember(string ds, string name, GateList gates, DataSetRefCollection refs)
    {
      // Both the data set attribute and the name attribute must be present, or no gate is
      // returned.
      if (!this._Serializer.HasAttribute(ds))
      {
        return null;
      }

      if (!this._Serializer.HasAttribute(name))
      {
        return null;
      }

      string dataSetRefIndex = this._Serializer.GetAttribute(ds);
      string gateName = this._Serializer.GetAttribute(name);
      int index;
      // A non-numeric index also yields null rather than an exception.
      if (!Invariant.TryParse(dataSetRefIndex, out index))
      {
        return null;
      }

      DataSetRef dataSet = refs.Find(index);
      if (dataSet == null)
      {
        return null;
      }

      // Returns whatever the gate list finds for that data set and name.
      return gates.Find(dataSet, gateName);
    }

    // Deserialize the Gallios acquisition settings from the serializer.
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Required. This method is responsible for deserializing all GalliosAcquisitionSettings.")]
    private void GalliosAcquisitionSettings(string tag, Protocol protocol)
    {
      // When CreateAcquisitionSettings returns false, the existing settings object is kept and
      // reset before it is filled again.
      if (!protocol.CreateAcquisitionSettings())
      {
        protocol.AcquisitionSettings.Reset();
      }

      GalliosAcquisitionSettings galliosSettings = protocol.AcquisitionSettings;
      // "PS", "F" and "FR" are all required: unknown size or rate codes throw, and BitField throws
      // when "F" is missing.
      galliosSettings.ParticleSize = Load193.ParticleSizeEnum(this._Serializer.GetAttribute("PS"));
      this.BitField("F", galliosSettings.BitField);
      galliosSettings.FlowRate = Load193.FlowRateEnum(this._Serializer.GetAttribute("FR"));
      this._Serializer.ReadStartElement(tag);
      galliosSettings.DiscriminatorDetectorName = this.String("DD");
      galliosSettings.DiscriminatorValue = this.Int("DV");
      // Each "M" child under "EM" names a measurement that must already exist in the protocol,
      // otherwise MeasurementRef throws.
      this.Element("EM", galliosSettings, "M", this.MeasurementRef);
      galliosSettings.StopCount = this.Int("SC");
      // GateRef returns null when the "SG" element is absent.
      galliosSettings.StopGate = this.GateRef("SG", galliosSettings.Protocol);
      // Invariant culture parse, so "00:05:00" gives five minutes; a missing "ST" element makes
      // the parse throw.
      galliosSettings.StopTime = TimeSpan.Parse(this.String("ST"), CultureInfo.InvariantCulture);
      this._Serializer.ReadEndElement();
    }

    /// <summary>
    /// Appends an axis. Length defaults to 1.0 and Angle to 0.0 when "H" or "L" is absent, while
    /// Scale is left unchanged without "S".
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
        string attribute = this._Serializer.GetAttribute("M");
        // The measurement is resolved in the protocol of the owning gate's data set, and an
        // unknown name throws.
        Measurement measurement = value.Owner.DataSetRef.Protocol.Measurements[attribute];
        if (measurement == null)
        {
          throw new NotSupportedException("cannot find measurement");
        }

        item.Measurement = measurement;
      }

      if (this._Serializer.HasAttribute("S"))
      {
        item.Scale = Load193.ScaleEnum(this._Serializer.GetAttribute("S"));
      }

      // Only the start tag is consumed; the axis has no child elements to read.
      this._Serializer.ReadStartElement(tag);
    }

    private void GateCoefficient(GateCoefficientList value)
    {
      // Reads the element's text as an invariant-culture double and appends it.
      value.Add(double.Parse(this._Serializer.ReadString(), CultureInfo.InvariantCulture));
    }

    private void GateCoefficientListItem(string tag, GateCoefficientList value)
    {
      // Each "Coefficient" element is wrapped with Element<T>, so an empty element adds nothing.
      this.Element(tag, value, this.GateCoefficient);
    }

    /// <summary>
    /// Clears existing constraints, then reads Hinged, Linked and Quadrant children in any order
    /// until an element matches none of them.
    /// </summary>
    private void GateConstraints(string tag, GateConstraintCollection value)
    {
      value.Clear();
      this.Element(
        tag,
        new[]
          {
            TagHandler.Add("Hinged", this.HingedGateConstraint, value),
            TagHandler.Add("Linked", this.LinkedGateConstraint, value),
            TagHandler.Add("Quadrant", this.QuadrantGateConstraint, value)
          });
    }

    /// <summary>
    /// Shared reader for every gate type; the add delegate creates the specific kind. "D" selects a
    /// data set reference (the default one if absent), "C" an optional color, "F" hexadecimal
    /// flags, "L" the angle and "Z" the zoom (both 0.0 if absent).
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Required. (AVOIDABLE)")]
    private void Gate(string tag, GateList value, Func<DataSetRef, string, Gate> add, IDictionary<Gate, object[]> input, IList<Gate> order)
    {
      DataSetRef dataSetRef = value.Owner.DataSetRefs.Default;
      if (this._Serializer.HasAttribute("D"))
      {
        dataSetRef = this.DataSetRef("D", value.Owner);
      }

      string attribute = this._Serializer.GetAttribute("N");
      // The gate is created before its properties are read, so everything below writes into a gate
      // already in the list.
      Gate gate = add(dataSetRef, attribute);
      string text = null;
      if (this._Serializer.HasAttribute("C"))
      {
        text = this._Serializer.GetAttribute("C");
      }

      // If no color in the file, use the default color.
      ColorPattern? colorPattern = Load193.NullableColorPattern(text);
      if (colorPattern != null)
      {
        gate.Color = colorPattern.Value;
      }
      else
      {
        gate.IsDefaultColor = true;
      }

      gate.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
      // The input gate is kept as a name and a data set index and resolved later in Gates, because
      // it may name a gate that appears later in the file.
      string inputGateName = this._Serializer.HasAttribute("G") ? this._Serializer.GetAttribute("G") : null;
      string inputGateDataSetIndex = this._Serializer.HasAttribute("J") ? this._Serializer.GetAttribute("J") : null;
      gate.Angle = 0.0;
      if (this._Serializer.HasAttribute("L"))
      {
        gate.Angle = double.Parse(this._Serializer.GetAttribute("L"), CultureInfo.InvariantCulture);
      }

      this.GateEnum("U", gate);
      gate.Zoom = 0.0;
      if (this._Serializer.HasAttribute("Z"))
      {
        gate.Zoom = double.Parse(this._Serializer.GetAttribute("Z"), CultureInfo.InvariantCulture);
      }

      this._Serializer.ReadStartElement(tag);
      // Axes are cleared and then read from the "A" element.
      this.Element("A", gate.Axes, "A", this.GateAxis, (x) => x.Clear());
      // Coefficients are cleared unconditionally, while the "Coefficients" element itself is
      // optional.
      gate.Coefficients.Clear();
      if (this._Serializer.IsStartElement("Coefficients"))
      {
        this.Element("Coefficients", gate.Coefficients, "Coefficient", this.GateCoefficientListItem);
      }

      if (this._Serializer.IncludeAppState)
      {
        gate.EngineID = this.NullableInt("EngineID");
      }

      // A missing ExpressionText element gives an empty string rather than null.
      gate.ExpressionText = this.String("ExpressionText") ?? string.Empty;
      // GateOffset returns PointM.Default when the element is absent.
      gate.LabelOffset = this.GateOffset("LabelOffset");
      gate.Offset = this.GateOffset("Offset");
      gate.Points.Clear();
      this.Element("P", gate.Points, this.GatePointList);
      if (inputGateName != null && inputGateDataSetIndex != null)
      {
        int index;
        if (Invariant.TryParse(inputGateDataSetIndex, out index))
        {
          // Recorded as {name, index} only when both attributes were present and "J" parses;
          // G="P1" with J="0" stores {"P1", 0}.
          input[gate] = new object[] { inputGateName, index };
        }
      }

      // order records creation order, which Gates replays after the input gates are resolved.
      order.Add(gate);
      this._Serializer.ReadEndElement();
      if (!this._Serializer.IncludeAppState)
      {
        gate.IsSelected = false;
      }
    }

    /// <summary>
    /// The first character selects the statistics shown: C, N, G or T. Other characters leave
    /// GateStatistics unchanged.
    /// </summary>
    private void GateEnum(string tag, Gate value)
    {
      string attribute = this._Serializer.GetAttribute(tag);
      if (attribute.Length >= 1)
      {
        switch (attribute[0])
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
    /// Resolves a history entry from "G" (name) and "J" (data set index); the start tag is consumed
    /// only when the data set was found.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Required. (AVOIDABLE)")]
    private void GateHistoryListItem(string tag, GateHistoryList value)
    {
      Gate gate = null;
      if (this._Serializer.HasAttribute("G") && this._Serializer.HasAttribute("J"))
      {
        string name = this._Serializer.GetAttribute("G");
        string dataSetIndexAttribute = this._Serializer.GetAttribute("J");
        int dataSetIndex;
        if (Invariant.TryParse(dataSetIndexAttribute, out dataSetIndex))
        {
          DataSetRef dataSet = value.Owner.DataSetRefs.Find(dataSetIndex);
          if (dataSet != null)
          {
           gate = value.Owner.Gates.Find(dataSet, name);
           this._Serializer.ReadStartElement(tag);    
          }
        }
      }

      // A missing attribute, a bad index, an unknown data set or an unknown gate all end here with
      // the same exception.
      if (gate == null)
      {
        throw new NotSupportedException("cannot find a valid linked gate");
      }

      // Entries are appended, so history order follows the document.
      value.AddAtEnd(gate);
    }

    /// <summary>
    /// A missing element gives PointM.Default; an empty element also ends as Default because PointM
    /// needs exactly two parts.
    /// </summary>
    private PointM GateOffset(string tag)
    {
      string value = this.String(tag);
      if (value == null)
      {
        return Model.PointM.Default;
      }

      return Load193.PointM(value);
    }

    /// <summary>
    /// Each "P" child carries its point in the "O" attribute as "x,y", so "10.5,20" adds (10.5,
    /// 20).
    /// </summary>
    private void GatePointList(GatePointList value)
    {
      while (this._Serializer.IsStartElement("P"))
      {
        string attribute = this._Serializer.GetAttribute("O");
        value.Add(Load193.PointM(attribute));
        // The point is taken from the attribute before ReadStartElement moves past it.
        this._Serializer.ReadStartElement("P");
      }
    }

    // Deserialize the specified referenced gate.
    private Gate GateRef(string tag, Protocol protocol)
    {
      Gate gate = null;
      // The element is optional; without it the method returns null.
      if (this._Serializer.IsStartElement(tag))
      {
        string dataSetRefIndex = this._Serializer.GetAttribute("J");
        string gateName = this._Serializer.GetAttribute("G");
        // Attributes are read before the start tag is consumed.
        this._Serializer.ReadStartElement(tag);
        int index;
        // A non-numeric "J" gives null quietly, while a valid index whose gate cannot be found
        // throws.
        if (Invariant.TryParse(dataSetRefIndex, out index))
        {
          gate = protocol.Gates.Find(protocol.DataSetRefs.Find(index), gateName);
          if (gate == null)
          {
            throw new NotSupportedException("gate not found");
          }
        }
      }

      return gate;
    }

    /// <summary>
    /// Clears the list, reads every gate with a per-tag handler, resolves the deferred input gates,
    /// and then reorders the gates using their creation order.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Required. (AVOIDABLE)")]
    private void Gates(string tag, GateList value)
    {
      // Dictionary taking a gate to a pair object comprising a string (representing a gate name)
      // and an integer (representing an index into a dataset list).
      var input = new Dictionary<Gate, object[]>();

      // List described the order in which gates were created.
      var order = new List<Gate>();

      // Clear the list;
      value.Clear();

      // For each tag found, call the Gate method passing different parameters
      // to handle the different gate types.
      this.Element(
        tag,
        new[]
          {
            TagHandler.Add("B", a => this.Gate(a, value, (d, n) => value.AddBooleanGate(d, n), input, order)),
            TagHandler.Add("E", a => this.Gate(a, value, (d, n) => value.AddEllipticalGate(d, n), input, order)),
            TagHandler.Add("L", a => this.Gate(a, value, (d, n) => value.AddLinearGate(d, n), input, order)),
            TagHandler.Add("P", a => this.Gate(a, value, (d, n) => value.AddPolygonalGate(d, n), input, order)),
            TagHandler.Add("F", a => this.Gate(a, value, (d, n) => value.AddRadarEllipticalGate(d, n), input, order)),
            TagHandler.Add("Q", a => this.Gate(a, value, (d, n) => value.AddRadarPolygonalGate(d, n), input, order)),
            TagHandler.Add("S", a => this.Gate(a, value, (d, n) => value.AddRadarRectangularGate(d, n), input, order)),
            TagHandler.Add("R", a => this.Gate(a, value, (d, n) => value.AddRectangularGate(d, n), input, order))
          });

      // Once we have completed creating the gates, we need to update the input gate.
      // Iterate through the input input setting the actual gate based on the read data.
      // The input parameter is a foward dependency on constructing the gates.
      foreach (var pair in input)
      {
        Gate gate = pair.Key;
        object[] data = pair.Value;
        if (data != null)
        {
          string name = (string)data[0];
          int index = (int)data[1];
          // All gates exist by this point, so a reference to a gate written later in the file
          // resolves here.
          gate.InputGate = gate.Owner.Find(gate.Protocol.DataSetRefs.Find(index), name);
          if (gate.InputGate == null)
          {
            throw new NotSupportedException("input gate not found in collection");
          }
        }
      }

      // Now iterate through list and move input gates to the end of
      // the gate list for a dataset to prevent backward dependency.
      // This logic ensures the order in which gates are created
      // and properly sets the gate layering.
      foreach (Gate gate in order)
      {
        // IndexOf is taken again on each pass because earlier moves change positions.
        value.MoveToEnd(gate.DataSetRef, value.IndexOf(gate));
      }
    }

    /// <summary>
    /// new Guid throws for a null or badly formatted string, so the element is required.
    /// </summary>
    private Guid Guid(string tag)
    {
      return new Guid(this.String(tag));
    }

    /// <summary>
    /// A hinged constraint needs four polygonal gates; other gate types are rejected by
    /// FourPartConstraint.
    /// </summary>
    private void HingedGateConstraint(string tag, GateConstraintCollection value)
    {
      this.FourPartConstraint<PolygonalGate>(
        tag,
        value,
        (ll, lr, ul, ur) =>
        value.AddHinged(ll, lr, ul, ur));
    }

    /// <summary>
    /// Reads a histogram: "D" is a required data set index, "J"/"G" an optional input gate, "P"
    /// hexadecimal statistic flags and "U" packed settings, followed by child elements in a fixed
    /// order.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Required. (AVOIDABLE)")]
    private void HistogramPlotSheetItem(string tag, HistogramPlotSheetItem value)
    {
      value.CanonicalGeometry = this._Serializer.GetAttribute("E");
      value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
      value.DataSetRef = this.DataSetRef("D", value.Protocol);
      value.InputGate = this.InputGate("J", "G", value.Protocol);
      value.Statistics.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("P"), 16);
      this.HistogramPlotSheetItemEnum("U", value);
      this._Serializer.ReadStartElement(tag);
      this.Element("A", value.Annotations, "A", this.Annotation, (x) => x.Clear());
      value.AxisFormat.Canonical = this.String("AM");
      // PlotGateListItem skips gates it cannot resolve, so the visible list holds only the gates
      // it found.
      this.Element("G", value.VisibleGates, "Gate", this.PlotGateListItem, (x) => x.Clear());
      value.Title = this.String("T");
      value.TitleFormat.Canonical = this.String("TM");
      value.TextFormat.Canonical = this.String("TextM");
      // The single "X" axis reads its attributes and label, resolving its measurement through this
      // item's data set.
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
    /// Position 0 selects the color mode and position 1 the Y axis scale; a shorter string leaves
    /// the rest unchanged.
    /// </summary>
    private void HistogramPlotSheetItemEnum(string tag, HistogramPlotSheetItem value)
    {
      string attribute = this._Serializer.GetAttribute(tag);
      if (attribute.Length >= 1)
      {
        value.ColorMode = Load193.ColorModeEnum(attribute[0]);
      }

      if (attribute.Length >= 2)
      {
        value.YAxisScale = Load193.BinScaleEnum(attribute[1]);
      }
    }

    /// <summary>
    /// Reads an image item; the "Data" element that names the cached image is optional.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Required. (AVOIDABLE)")]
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
        this.Element<ImageSheetItem>("Data", value, this.ImageSheetItemData);
      }

      this._Serializer.ReadEndElement();
      if (!this._Serializer.IncludeAppState)
      {
        value.IsSelected = false;
      }
    }

    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Required. (AVOIDABLE)")]
    private void ImageSheetItemData(ImageSheetItem value)
    {
      // Session attribbute identifies the file cache to which the cached original data file belongs.
      // If not found, default to this serializer's cache.
      Guid sessionGUID = System.Guid.Empty;
      // Here the session and name are child elements, not attributes as in DataSegmentListItem,
      // and Session must come before Name.
      if (this._Serializer.IsStartElement("Session"))
      {
        sessionGUID = new Guid(this.String("Session"));
      }

      FileCache originalDataCache = this._Serializer.Cache;

      // A session GUID that names no existing cache stops the load with KaluzaException.
      if (sessionGUID != System.Guid.Empty)
      {
        originalDataCache = FileCache.FindCache(sessionGUID);
        if (originalDataCache == null)
        {
          throw new KaluzaException(ModelMessages.OriginalImageNotAvailable());
        }
      }

      // Without a "Name" element, CacheItem keeps its previous value.
      if (this._Serializer.IsStartElement("Name"))
      {
        // The image is copied from the source cache into this serializer's cache, and the copy is
        // registered with the serializer.
        value.CacheItem = this._Serializer.Cache.AcquireCopy(originalDataCache.Find(this.String("Name")));
        this._Serializer.AddCacheItem(value.CacheItem);
      }
    }

    /// <summary>
    /// 'F' selects Fit and 'M' selects MaintainAspectRatio; other characters leave FitStyle
    /// unchanged.
    /// </summary>
    private void ImageSheetItemEnum(string tag, ImageSheetItem value)
    {
      string attribute = this._Serializer.GetAttribute(tag);
      if (attribute.Length >= 1)
      {
        switch (attribute[0])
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

    private void InformationSheetItem(string tag, InformationSheetItem value)
    {
      value.CanonicalGeometry = this._Serializer.GetAttribute("E");
      value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
      this._Serializer.ReadStartElement(tag);
      value.AxisFormat.Canonical = this.String("AM");
      value.Title = this.String("T");
      value.TitleFormat.Canonical = this.String("TM");
      value.TextFormat.Canonical = this.String("TextM");
      // A missing color element gives default(ColorPattern) through ColorPattern.
      value.EvenColor = Load193.ColorPattern(this.String("EvenColor"));
      value.OddColor = Load193.ColorPattern(this.String("OddColor"));
      // Rows are cleared on the item itself, then each "Row" child is added in document order.
      this.Element("Rows", value, "Row", this.InformationSheetItemRow, (x) => x.Clear());
      this._Serializer.ReadEndElement();
      if (!this._Serializer.IncludeAppState)
      {
        value.IsSelected = false;
      }
    }

    /// <summary>
    /// Label must come before Value; the row is added only after its end tag has been consumed.
    /// </summary>
    private void InformationSheetItemRow(string tag, InformationSheetItem item)
    {
      this._Serializer.ReadStartElement(tag);
      string familyName = this.String("Label");
      string title = this.String("Value");
      this._Serializer.ReadEndElement();
      item.AddRow(familyName, title);
    }

    private Gate InputGate(string ds, string name, Protocol protocol)
    {
      Gate gate = null;
      // Both attributes are optional. Missing attributes or a non-numeric index give null, but a
      // valid index whose gate does not exist throws.
      if (this._Serializer.HasAttribute(ds) && this._Serializer.HasAttribute(name))
      {
        string dataSetRefIndex = this._Serializer.GetAttribute(ds);
        string gateName = this._Serializer.GetAttribute(name);
        int index;
        if (Invariant.TryParse(dataSetRefIndex, out index))
        {
          gate = protocol.Gates.Find(protocol.DataSetRefs.Find(index), gateName);
          if (gate == null)
          {
            throw new NotSupportedException("cannot find input gate");
          }
        }
      }

      return gate;
    }

    /// <summary>
    /// Invariant culture parse; a missing element throws ArgumentNullException.
    /// </summary>
    private int Int(string tag)
    {
      return int.Parse(this.String(tag), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Reads an optional list of "A" children, each with an integer index in attribute "B" and a
    /// double as text; &lt;A B="2"&gt;0.5&lt;/A&gt; calls set(2, 0.5).
    /// </summary>
    private void IntDoublePairs(string tag, Action<int, double> set)
    {
      if (this._Serializer.IsStartElement(tag))
      {
        bool isEmptyElement = this._Serializer.IsEmptyElement;
        this._Serializer.ReadStartElement(tag);
        if (!isEmptyElement)
        {
          // The index attribute is read first, then Double("A") consumes the element.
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
    /// When the element is present, its "DR" and "OFF" attributes give the data range and offset
    /// for the linear coefficients.
    /// </summary>
    private void LinearScaleCoefficients(string tag, Measurement value)
    {
      if (this._Serializer.IsStartElement(tag))
      {
        double dataRange = this.DoubleAttribute("DR");
        double offset = this.DoubleAttribute("OFF");
        LoadUtilities.LoadLinearCoefficients(value, dataRange, offset);
      }

      // Consumes the element whether or not it has an end tag.
      this.AdvanceElement(tag);
    }

    private void LinkedGateConstraint(string tag, GateConstraintCollection value)
    {
      // Fill the list with the links.
      var gates = new List<Gate>();
      // Each "Gate" child is resolved by LinkedGateMember, which throws if it cannot be found.
      this.Element(tag, new[] { TagHandler.Add("Gate", a => gates.Add(this.LinkedGateMember(a, value))) });

      // Check we have two gates.
      if (gates.Count < 2)
      {
        throw new NotSupportedException("linked gate constraint must contain at least two gates");
      }

      // Create the constraint from the first two gates and link any further gates.
      LinkedGateConstraint linkedGate = value.AddLinkedGateConstraint(gates[0], gates[1]);
      // Gates after the first two join the constraint one by one, in document order.
      for (int i = 2; i < gates.Count; i++)
      {
        linkedGate.Link(gates[i]);
      }
    }

    // Deserialize the specified linked gate.
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Required. (AVOIDABLE)")]
    private Gate LinkedGateMember(string tag, GateConstraintCollection value)
    {      
        // Needs both "G" and "J", a numeric index and an existing data set; only then is the start
        // tag consumed and Find's result returned.
        if (this._Serializer.HasAttribute("G") && this._Serializer.HasAttribute("J"))
        {
            string name = this._Serializer.GetAttribute("G");
            string dataSetIndexAttribute = this._Serializer.GetAttribute("J");
            int dataSetIndex;
            if (Invariant.TryParse(dataSetIndexAttribute, out dataSetIndex))
            {
                DataSetRef dataSet = value.Owner.DataSetRefs.Find(dataSetIndex);
                if (dataSet != null)
                {
                    Gate gate = value.Owner.Gates.Find(dataSet, name);
                    this._Serializer.ReadStartElement(tag);    
                    return gate;
                }
            }
        }

      throw new NotSupportedException("cannot find a valid linked gate");
    }

    // Deserialize a sheet item constraint collection.
    private void LinkedSheetItemConstraint(string tag, SheetItemConstraintCollection value)
    {
      // Fill the list with the links.
      var items = new List<SheetItem>();
      // Each "Node" child holds an integer node identifier as text.
      this.Element(tag, new[] { TagHandler.Add("Node", a => items.Add(this.LinkedSheetItemMember(a, value))) });

      // Check we have two sheet items.
      if (items.Count < 2)
      {
        throw new NotSupportedException("linked sheet item constraint must contain at least two sheet items");
      }

      // Create the constraint by knowing the number of sheet items per link.
      LinkedSheetItemConstraint linkedSheetConstraint = value.AddLinkedSheetItemConstraint(items[0], items[1]);
      // Items after the first two are linked one by one, in document order.
      for (int i = 2; i < items.Count; i++)
      {
        linkedSheetConstraint.Link(items[i]);
      }
    }

    // Deserialize the specified linked sheet item.
    private SheetItem LinkedSheetItemMember(string tag, SheetItemConstraintCollection value)
    {
      // Find the sheet item node.
      SheetItemNode node = value.Owner.Sheets.FindNode(this.Int(tag));
      // Nodes are searched across all sheets of the owning protocol, so the sheets must already be
      // loaded.
      if (node == null)
      {
        throw new NotSupportedException("cannot find node");
      }

      return node.Item;
    }

    /// <summary>
    /// Reads "D" (decades) and "DR" (data range) for logarithmic coefficients, then consumes the
    /// element.
    /// </summary>
    private void LogarithmicScaleCoefficients(string tag, Measurement value)
    {
      if (this._Serializer.IsStartElement(tag))
      {
        double decades = this.DoubleAttribute("D");
        double dataRange = this.DoubleAttribute("DR");
        LoadUtilities.LoadLogCoefficients(value, decades, dataRange);
      }

      this.AdvanceElement(tag);
    }

    /// <summary>
    /// Reads "D", "DR" and the width "W" for logicle coefficients, then consumes the element.
    /// </summary>
    private void LogicleScaleCoefficients(string tag, Measurement value)
    {
      if (this._Serializer.IsStartElement(tag))
      {
        double decades = this.DoubleAttribute("D");
        double dataRange = this.DoubleAttribute("DR");
        double width = this.DoubleAttribute("W");
        LoadUtilities.LoadLogicleCoefficients(value, decades, dataRange, width);
      }

      this.AdvanceElement(tag);
    }

    /// <summary>
    /// Reads a measurement by the "N" name; an existing one is reused and gets the new type,
    /// otherwise a new one is added.
    /// </summary>
    private void Measurement(string tag, Protocol value)
    {
      string attribute = this._Serializer.GetAttribute("N");
      // "T" is required, and an unknown signal code throws.
      SignalMeasurement measurementType = Load193.SignalMeasurementEnum(this._Serializer.GetAttribute("T"));
      Measurement measurement = value.Measurements[attribute];
      if (measurement == null)
      {
        measurement = value._AddMeasurement(attribute, measurementType);
      }
      else
      {
        measurement.MeasurementType = measurementType;
      }

      this._Serializer.ReadStartElement(tag);
      measurement.SetDescriptionCore(this.String("Description"));
      measurement.DetectorName = this.String("Detector");
      measurement.ID = this.Int("ID");
      measurement.Range = this.Double("Range");
      // "Transforms" may hold linear, log and logicle entries in any order; each handler consumes
      // its own element.
      this.Element(
        "Transforms",
        new[]
          {
            TagHandler.Add("LinearTransform", this.LinearScaleCoefficients, measurement),
            TagHandler.Add("LogTransform", this.LogarithmicScaleCoefficients, measurement),
            TagHandler.Add("LogicleTransform", this.LogicleScaleCoefficients, measurement)
          });
      this._Serializer.ReadEndElement();
    }

    private void MeasurementRef(string tag, GalliosAcquisitionSettings value)
    {
      // The name is read and looked up before the start tag is consumed; an unknown name throws
      // only after that.
      string attribute = this._Serializer.GetAttribute("N");
      Measurement measurement = value.Protocol.Measurements[attribute];
      this._Serializer.ReadStartElement(tag);
      if (measurement == null)
      {
        throw new NotSupportedException("Enabled measurement not defined in the protocol.");
      }

      value.AddEnabledMeasurement(measurement);
    }

    /// <summary>
    /// Key and Value are read in that order and stored through the collection's indexer.
    /// </summary>
    private void Metadata(MetadataCollection value)
    {
      string key = this.String("Key");
      string text = this.String("Value");
      value[key] = text;
    }

    /// <summary>
    /// Wraps each "Entry" with Element&lt;T&gt;, so an empty entry element stores nothing.
    /// </summary>
    private void MetadataCollectionItem(string tag, MetadataCollection value)
    {
      this.Element(tag, value, this.Metadata);
    }

    /// <summary>
    /// 'R' gives ReferenceDataSet and 'S' ReferenceSeries; 'N' and any other character give None.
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

    // Converts a string to a nullable color pattern.
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Required (AVOIDABLE)")]
    [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase", Justification = "Required to make transition between versions (AVOIDABLE)")]
    private static ColorPattern? NullableColorPattern(string value)
    {
      // Null or empty input gives null, which callers use to mean "no color stored".
      if (string.IsNullOrEmpty(value))
      {
        return null;
      }

      Pattern pattern;
      // The first character chooses the pattern and is case-sensitive: C, D, H or S. Any other
      // letter throws.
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

      // The rest is a hexadecimal color: "HFF0000" gives Hatch with 16711680, and "S" alone gives
      // Solid with color 0.
      int color = value.Length > 1 ? Convert.ToInt32(value.Substring(1), 16) : 0;
      return new ColorPattern { Color = color, Pattern = pattern };
    }

    /// <summary>
    /// A missing or empty element gives null instead of throwing.
    /// </summary>
    private double? NullableDouble(string tag)
    {
      string text = this.String(tag);
      return string.IsNullOrEmpty(text) ? (double?)null : double.Parse(text, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A missing or empty element gives null instead of throwing.
    /// </summary>
    private int? NullableInt(string tag)
    {
      string text = this.String(tag);
      return string.IsNullOrEmpty(text) ? (int?)null : int.Parse(text, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Appends a layer: "D" data set, optional "J"/"G" input gate, optional "M" measurement and a
    /// required "S" scale, followed by the title and fill color.
    /// </summary>
    private void OverlayLayer(string tag, OverlayLayerCollection value)
    {
      OverlayLayer item = value.Add();
      item.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
      item.DataSetRef = this.DataSetRef("D", item.Protocol);
      item.InputGate = this.InputGate("J", "G", value.Protocol);
      Measurement measurement = null;
      if (this._Serializer.HasAttribute("M"))
      {
        string attribute = this._Serializer.GetAttribute("M");
        // The measurement is looked up in the protocol of the layer's data set, and an unknown
        // name throws.
        measurement = item.DataSetRef.Protocol.Measurements[attribute];
        if (measurement == null)
        {
          throw new NotSupportedException("cannot find measurement");
        }
      }

      item.Measurement = measurement;
      item.Scale = Load193.ScaleEnum(this._Serializer.GetAttribute("S"));
      this._Serializer.ReadStartElement(tag);
      item.Title = this.String("T");
      item.FillColor = Load193.ColorPattern(this.String("FillColor"));
      this._Serializer.ReadEndElement();
    }

    /// <summary>
    /// Appends a marker named by "N", with hexadecimal "F" flags, then reads its label offset and
    /// X0, X1 and Y positions in that order.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Required. (AVOIDABLE)")]
    private void OverlayMarker(string tag, OverlayMarkerCollection value)
    {
      string attribute = this._Serializer.GetAttribute("N");
      OverlayMarker marker = value.Add(attribute);
      marker.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
      this._Serializer.ReadStartElement(tag);
      marker.LabelOffset = this.Point("LabelOffset");
      marker.X0 = this.Double("X0");
      marker.X1 = this.Double("X1");
      marker.Y = this.Double("Y");
      this._Serializer.ReadEndElement();
      if (!this._Serializer.IncludeAppState)
      {
        marker.IsSelected = false;
      }
    }

    /// <summary>
    /// Reads an overlay: "P" and "R" are separate hexadecimal flag sets for the statistics and
    /// scale statistics, followed by annotations, markers and layers.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Required. (AVOIDABLE)")]
    private void OverlaySheetItem(string tag, OverlaySheetItem value)
    {
      value.CanonicalGeometry = this._Serializer.GetAttribute("E");
      value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
      value.Statistics.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("P"), 16);
      value.ScaleStatistics.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("R"), 16);
      this.OverlaySheetItemEnum("U", value);
      this._Serializer.ReadStartElement(tag);
      this.Element("A", value.Annotations, "A", this.Annotation, (x) => x.Clear());
      value.AxisFormat.Canonical = this.String("AM");
      value.Title = this.String("T");
      value.TitleFormat.Canonical = this.String("TM");
      value.TextFormat.Canonical = this.String("TextM");
      // Alpha must fit a byte, 0 to 255.
      value.Alpha = this.Byte("Alpha");
      this.Element("Markers", value.Markers, "Marker", this.OverlayMarker, (x) => x.Clear());
      this.Element("OverlayLayers", value.OverlayLayers, "Layer", this.OverlayLayer, (x) => x.Clear());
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
    /// Only position 0 is used, and it selects the Y axis scale.
    /// </summary>
    private void OverlaySheetItemEnum(string tag, OverlaySheetItem value)
    {
      string attribute = this._Serializer.GetAttribute(tag);
      if (attribute.Length >= 1)
      {
        value.YAxisScale = Load193.BinScaleEnum(attribute[0]);
      }
    }

    /// <summary>
    /// Reads a page number item; as with the date item, TextFormat taken from "M" is replaced by
    /// the "TextM" child.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Required. (AVOIDABLE)")]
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
    /// 'C' gives CurrentPageOnly, 'L' Long and 'S' Short; other characters leave the format
    /// unchanged.
    /// </summary>
    private void PageNumberSheetItemEnum(string tag, PageNumberSheetItem value)
    {
      string attribute = this._Serializer.GetAttribute(tag);
      if (attribute.Length >= 1)
      {
        switch (attribute[0])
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
    /// Reads an axis from the current element's attributes: hexadecimal "F" and "R" flags, a
    /// required "S" scale, an optional "M" measurement and the "W" range. The child named by tag
    /// gives the label.
    /// </summary>
    private void PlotAxis(string tag, IPlotAxis value, DataSetRef dataSet)
    {
      value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
      value.Statistics.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("R"), 16);
      value.Scale = Load193.ScaleEnum(this._Serializer.GetAttribute("S"));

      // The measurement attribute is optional.
      if (this._Serializer.HasAttribute("M"))
      {
        // Look up the measurement in the data set's protocol, or in the owner's protocol when there is no data set.
        string attribute = this._Serializer.GetAttribute("M");
        // The measurement is looked up in the data set's protocol, or in the axis owner's protocol
        // when no data set is given.
        Measurement measurement = null;
        if (dataSet != null)
        {
          measurement = dataSet.Protocol.Measurements[attribute];
        }
        else
        {
          measurement = value.Owner.Protocol.Measurements[attribute];
        }

        if (measurement == null)
        {
          throw new NotSupportedException("cannot find measurement");
        }

        // Only the name is stored; the lookup above only checks that the measurement exists.
        value.MeasurementName = attribute;
      }

      // "W" is "min;max": "0;1024" sets 0 and 1024, "5" sets only Minimum, and parts after the
      // second are ignored.
      string range = this._Serializer.GetAttribute("W");
      string[] bounds = range.Split(new[] { ';' });
      if (bounds.Length >= 1)
      {
        value.Minimum = double.Parse(bounds[0], CultureInfo.InvariantCulture);
      }

      if (bounds.Length >= 2)
      {
        value.Maximum = double.Parse(bounds[1], CultureInfo.InvariantCulture);
      }

      value.Label = this.String(tag);
    }

    // Deserialize a gate from the serializer.
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Required. (AVOIDABLE)")]
    private void PlotGateListItem(string tag, IPlotGateList value)
    {
      // A gate that lacks attributes, has a non-numeric index or cannot be found is skipped
      // without error.
      Gate gate = null;
      if (this._Serializer.HasAttribute("J") && this._Serializer.HasAttribute("G"))
      {
        string dataSetRefIndex = this._Serializer.GetAttribute("J");
        string gateName = this._Serializer.GetAttribute("G");
        int index;
        if (Invariant.TryParse(dataSetRefIndex, out index))
        {
          gate = value.Protocol.Gates.Find(value.Protocol.DataSetRefs.Find(index), gateName);
          if (gate != null)
          {
            value.Add(gate);
          }
        }
      }

      // The start tag is consumed in every case, so the calling loop always moves on to the next
      // element.
      this._Serializer.ReadStartElement(tag);
    }

    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Required. (AVOIDABLE)")]
    private void PlotSheet(string tag, SheetList value)
    {
      // Read previous identifier and title.
      int offset = this._Serializer.GetIntAttribute("I");
      // "I" is a required integer, and "N" gives the sheet title.
      string title = this._Serializer.GetAttribute("N");

      // Create the plot sheet.
      PlotSheet sheet = value.AddNewPlotSheet(offset, title);

      // Maintain the anchor point, we have to do
      // the assignment after nodes are created.
      int anchor = -1;
      // The anchor is only honored when application state is included.
      if (this._Serializer.IncludeAppState && this._Serializer.HasAttribute("A"))
      {
        anchor = this._Serializer.GetIntAttribute("A");
      }

      // Deserialize grouping mode.
      this.PlotSheetEnum("U", sheet);
      // "Z" is required, and its value is clamped by Zoom.
      int zoomValue = this._Serializer.GetIntAttribute("Z");
      int maximized = -1;
      if (this._Serializer.IncludeAppState && this._Serializer.HasAttribute("MaximizedNode"))
      {
        maximized = this._Serializer.GetIntAttribute("MaximizedNode");
      }

      // Read node children.
      bool isEmptyElement = this._Serializer.IsEmptyElement;
      this._Serializer.ReadStartElement(tag);
      // The clamped zoom is applied after the start tag, whether the element is empty or not.
      Zoom(sheet, zoomValue);
      if (!isEmptyElement)
      {
        // Deserialize the scroll position.
        sheet.ScrollPosition = this.Point("ScrollPosition");

        // Deserialize nodes.
        this.Collection(
          TagHandler.Add("Node", a => this.SheetItemNode(
            a,
            sheet,
            b => sheet.AppendNode(b))));

        // End of plot sheet.
        this._Serializer.ReadEndElement();
      }

      // Assign anchor point for the serialized sheet if one was defined.
      if (anchor >= 0)
      {
        // Looked up only now that all nodes exist.
        sheet.AnchorPoint = sheet.FindNode(anchor);
      }

      // Maximize sheet item if specified.
      if (maximized >= 0)
      {
        // Looked up only now that all nodes exist.
        sheet.MaximizedNode = sheet.FindNode(maximized);
      }
    }

    /// <summary>
    /// 'D' selects DataSet grouping and 'F' Freeform; other characters leave GroupingMode
    /// unchanged.
    /// </summary>
    private void PlotSheetEnum(string tag, PlotSheet value)
    {
      string attribute = this._Serializer.GetAttribute(tag);
      if (attribute.Length >= 1)
      {
        switch (attribute[0])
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
    /// Splits into at most three parts, and only exactly two parts give a point: "1,2" gives (1,
    /// 2), while "7" and "1,2,3" give PointM.Default.
    /// </summary>
    private static PointM PointM(string value)
    {
      string[] coordinates = value.Split(new[] { ',' }, 3);
      return coordinates.Length != 2 ? Model.PointM.Default : new PointM(double.Parse(coordinates[0], CultureInfo.InvariantCulture), double.Parse(coordinates[1], CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Passes the child element's text straight to PointM.
    /// </summary>
    private PointM Point(string tag)
    {
      string value = this.String(tag);
      return Load193.PointM(value);
    }

    private void Protocol(string tag, Protocol value)
    {
      // The protocol takes the serializer's version.
      value.Version = this._Serializer.Version;
      // Legacy scale mode is set before any measurement or transform is read.
      LoadUtilities.SetProtocolMode(value, ScaleModeType.Legacy);
      value.Name = this._Serializer.GetAttribute("N");
      this._Serializer.ReadStartElement(tag);
      this.Element(
        "Detectors",
        new[] { TagHandler.Add("Detector", this.Detector, value) });
      this.Element(
        "Measurements",
        new[] { TagHandler.Add("Measurement", this.Measurement, value) });
      value.LinkIdentifier = this.String("LinkIdentifier");
      value.DefaultEventColor = Load193.ColorPattern(this.String("DefaultEventColor"));

      // Skip the IsCompensationLinked value.
      this.String("IsCompensationLinked");

      // Gates must follow Measurements, because gate axes resolve measurement names.
      this.Gates("Gates", value.Gates);
      // Constraints and history follow the gates, because they look gates up by name.
      this.GateConstraints("GateConstraints", value.GateConstraints);
      this.Element("GateHistory", value.GateHistory, "Gate", this.GateHistoryListItem, (x) => x.Clear());
      this.SheetList("Sheets", value.Sheets);
      // Sheet item constraints must follow SheetList, because LinkedSheetItemMember looks up nodes
      // in those sheets.
      this.SheetItemConstraintCollection("SheetItemConstraints", value.SheetItemConstraints);
      // Acquisition settings are optional; without them, existing settings get every protocol
      // measurement enabled.
      if (this._Serializer.IsStartElement("AcquisitionSettings"))
      {
        this.GalliosAcquisitionSettings("AcquisitionSettings", value);
      }
      else if (value.AcquisitionSettings != null)
      {
        // Without serialized acquisition settings, enable every measurement of the protocol.
        foreach (var measurement in value.Measurements)
        {
          value.AcquisitionSettings.AddEnabledMeasurement(measurement);
        }
      }

      this._Serializer.ReadEndElement();
      // Runs after the whole protocol element has been consumed.
      value.UpdateMeasurements();
    }

    /// <summary>
    /// A quadrant constraint needs four rectangular gates; other gate types are rejected by
    /// FourPartConstraint.
    /// </summary>
    private void QuadrantGateConstraint(string tag, GateConstraintCollection value)
    {
      this.FourPartConstraint<RectangularGate>(
        tag,
        value,
        (ll, lr, ul, ur) =>
        value.AddQuadrant(ll, lr, ul, ur));
    }

    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Required. (AVOIDABLE)")]
    private void RadarPlotAxis(string tag, RadarPlotAxisCollection value)
    {
      // Obtain the measurement.
      string name = this._Serializer.GetAttribute("M");
      // Unlike GateAxis, the measurement "M" is required here and must exist in the owning item's
      // data set protocol.
      Measurement measurement = value.Owner.DataSetRef.Protocol.Measurements[name];
      if (measurement == null)
      {
        throw new NotSupportedException("cannot find measurement");
      }

      Scale scale = Load193.ScaleEnum(this._Serializer.GetAttribute("S"));
      RadarPlotAxis item = value.Add(measurement, scale);
      // "H" and "L" are required here, with no defaults as in GateAxis.
      item.Length = double.Parse(this._Serializer.GetAttribute("H"), CultureInfo.InvariantCulture);
      item.Angle = double.Parse(this._Serializer.GetAttribute("L"), CultureInfo.InvariantCulture);
      this._Serializer.ReadStartElement(tag);
      item.IsAnimating = this.Boolean("IsAnimating");
      item.Label = this.String("Label");
      this._Serializer.ReadEndElement();
    }

    /// <summary>
    /// Reads a radar plot: like the histogram, it adds a required "Z" zoom, an animation rate, its
    /// own axes and an origin point.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Required. (AVOIDABLE)")]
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
      this.Element("A", value.Annotations, "A", this.Annotation, (x) => x.Clear());
      value.AxisFormat.Canonical = this.String("AM");
      this.Element("G", value.VisibleGates, "Gate", this.PlotGateListItem, (x) => x.Clear());
      value.Title = this.String("T");
      value.TitleFormat.Canonical = this.String("TM");
      value.TextFormat.Canonical = this.String("TextM");
      value.AnimationRate = this.Double("AnimationRate");
      this.Element("Axes", value.Axes, "Axis", this.RadarPlotAxis, (x) => x.Clear());
      value.Origin = this.Point("Origin");
      this._Serializer.ReadEndElement();
      if (!this._Serializer.IncludeAppState)
      {
        value.IsSelected = false;
      }
    }

    /// <summary>
    /// Position 0 is the color mode (D, E, S) and position 1 the image size code ('7' to 'A', plus
    /// 'B'); unknown characters leave the property unchanged.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Required. (AVOIDABLE)")]
    private void RadarPlotSheetItemEnum(string tag, RadarPlotSheetItem value)
    {
      string attribute = this._Serializer.GetAttribute(tag);
      if (attribute.Length >= 1)
      {
        switch (attribute[0])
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

      if (attribute.Length >= 2)
      {
        switch (attribute[1])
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
    /// Reads a report sheet the same way as a plot sheet, but with margins, page size and grid, and
    /// with both regular and master nodes; there is no maximized node here.
    /// </summary>
    private void ReportSheet(string tag, SheetList value)
    {
      // Read previous identifier and title.
      int offset = this._Serializer.GetIntAttribute("I");
      string title = this._Serializer.GetAttribute("N");

      // Create the report sheet.
      ReportSheet sheet = value.AddNewReportSheet(offset, title);

      // Maintain the anchor point, we have to do
      // the assignment after nodes are created.
      int anchor = -1;
      if (this._Serializer.IncludeAppState && this._Serializer.HasAttribute("A"))
      {
        anchor = this._Serializer.GetIntAttribute("A");
      }

      // Deserialize page orientation.
      this.ReportSheetEnum("U", sheet);
      // "Z" is required and is clamped by Zoom.
      int zoomValue = this._Serializer.GetIntAttribute("Z");

      // Read nodes.
      bool isEmptyElement = this._Serializer.IsEmptyElement;
      this._Serializer.ReadStartElement(tag);
      Zoom(sheet, zoomValue);
      if (!isEmptyElement)
      {
        // These children are all required and must appear in exactly this order.
        sheet.BottomMargin = this.Double("BottomMargin");
        sheet.LeftMargin = this.Double("LeftMargin");
        sheet.PageSize = this.SizeM("PageSize");
        sheet.RightMargin = this.Double("RightMargin");
        sheet.ScrollPosition = this.Point("ScrollPosition");
        sheet.ShowGrid = this.Boolean("ShowGrid");
        sheet.TopMargin = this.Double("TopMargin");
        // Collection picks whichever handler matches each element, so Node and MasterNode may be
        // interleaved; the loop stops at the first other element.
        this.Collection(
          TagHandler.Add("Node", a => this.SheetItemNode(a, sheet, b => sheet.AppendNode(b))),
          TagHandler.Add("MasterNode", a => this.SheetItemNode(a, sheet, b => sheet.AppendMasterNode(b))));
        
        // End of report sheet.
        this._Serializer.ReadEndElement();
      }

      // Assign anchor point for the serialized sheet if one was defined.
      if (anchor >= 0)
      {
        // Looked up only now that all nodes exist.
        sheet.AnchorPoint = sheet.FindNode(anchor);
      }
    }

    /// <summary>
    /// 'L' selects Landscape and 'P' Portrait; other characters leave the orientation unchanged.
    /// </summary>
    private void ReportSheetEnum(string tag, ReportSheet value)
    {
      string attribute = this._Serializer.GetAttribute(tag);
      if (attribute.Length >= 1)
      {
        switch (attribute[0])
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
    /// Whole-string match; null, empty or any other value throws, unlike the per-character enums,
    /// which ignore unknown codes.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Required. (AVOIDABLE)")]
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

    private void ScatterPlotSheetItem(string tag, ScatterPlotSheetItem value)
    {
      // Color bands come from the "B" attribute, read while still on the start tag.
      this.ColorBandList("B", value.ColorBands);
      value.DataSetRef = this.DataSetRef("D", value.Protocol);
      value.CanonicalGeometry = this._Serializer.GetAttribute("E");
      value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
      value.InputGate = this.InputGate("J", "G", value.Protocol);
      value.Statistics.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("P"), 16);
      this.ScatterPlotSheetItemEnum("U", value);
      this._Serializer.ReadStartElement(tag);
      this.Element("A", value.Annotations, "A", this.Annotation, (x) => x.Clear());
      value.AxisFormat.Canonical = this.String("AM");
      this.Element("G", value.VisibleGates, "Gate", this.PlotGateListItem, (x) => x.Clear());
      value.Title = this.String("T");
      value.TitleFormat.Canonical = this.String("TM");
      value.TextFormat.Canonical = this.String("TextM");
      // X and Y axes each resolve their measurement through the item's data set.
      this.PlotAxis("X", value.XAxis, value.DataSetRef);
      this.PlotAxis("Y", value.YAxis, value.DataSetRef);
      this._Serializer.ReadEndElement();
      if (!this._Serializer.IncludeAppState)
      {
        value.IsSelected = false;
      }
    }

    /// <summary>
    /// Up to three positions: color mode, event display mode (A, N, O) and image size; "DO8" gives
    /// Density, Outliers and Size256.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Required. (AVOIDABLE)")]
    private void ScatterPlotSheetItemEnum(string tag, ScatterPlotSheetItem value)
    {
      string attribute = this._Serializer.GetAttribute(tag);
      if (attribute.Length >= 1)
      {
        switch (attribute[0])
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

      if (attribute.Length >= 2)
      {
        switch (attribute[1])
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

      if (attribute.Length >= 3)
      {
        switch (attribute[2])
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
    /// Clears existing constraints, then reads "Linked" children.
    /// </summary>
    private void SheetItemConstraintCollection(string tag, SheetItemConstraintCollection value)
    {
      value.Clear();
      this.Element(
        tag,
        new[] { TagHandler.Add("Linked", this.LinkedSheetItemConstraint, value) });
    }

    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Required. This method is responsible for deserializing all SheetItem types.")]
    private void SheetItemNode(string tag, Sheet sheet, Action<SheetItemNode> append)
    {
      // Read the unique node identifier.
      int offset = this._Serializer.GetIntAttribute("I");

      // Read the sheet item element.
      this._Serializer.ReadStartElement(tag);

      // Create a temporary item so we have something to which we can anchor the inner holder.
      // Every item requires a mapping between the logical sheet item and its physical node.
      SheetItemNode node = new SheetItemNode(sheet, offset, new TextSheetItem());

      // Append the item to the sheet. This appends the node - replacing the
      // temporary text item inside it.
      append(node);

      // Load the sheet item. The call replaces the item inside the node.
      if (this._Serializer.IsStartElement("C"))
      {
        // Each branch swaps in the real item before reading, so the reader fills the object the
        // node already holds.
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
        // A child tag other than these letters stops the load.
        throw new NotSupportedException();
      }

      // This sheet item node is complete.
      this._Serializer.ReadEndElement();
    }

    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Required. (AVOIDABLE)")]
    private void SheetList(string tag, SheetList value)
    {
      // Deserialize the next identifier to determine
      // which is available for for new plot/report sheets.
      value._NextID = this._Serializer.GetIntAttribute("NextID");

      // Deserialize the selected sheet from the serializer.
      int selected = this._Serializer.HasAttribute("SelectedSheet") ? this._Serializer.GetIntAttribute("SelectedSheet") : -1;
      // PlotSheet and ReportSheet children may appear in any order.
      this.Element(
        tag, 
        new[]
          {
            TagHandler.Add("PlotSheet", this.PlotSheet, value), 
            TagHandler.Add("ReportSheet", this.ReportSheet, value)
          });

      // Once the sheets are deserialized we can properly assign the selected sheet.
      if (selected >= 0)
      {
        // Resolved only after every sheet has been read.
        value.SelectedSheet = value.FindSheet(selected);
      }
    }

    [SuppressMessage("Microsoft.Interoperability", "CA1405:ComVisibleTypeBaseTypesShouldBeComVisible", Justification = "Required, should only be enumerated when enumerating SignalMeasurement.")]
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Required. (AVOIDABLE).")]
    private static SignalMeasurement SignalMeasurementEnum(string text)
    {
      // Whole-string match of A, H, T, U or W; anything else, including null, throws.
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
    /// The element is required, and Height must come before Width.
    /// </summary>
    private SizeM SizeM(string tag)
    {
      this._Serializer.ReadStartElement(tag);
      SizeM value = new SizeM
      {
        Height = this.Double("Height"),
        Width = this.Double("Width")
      };
      this._Serializer.ReadEndElement();
      return value;
    }

    /// <summary>
    /// Whole-string match of F, R, S, T or U; anything else throws.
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

    private void Spillover(string tag, Spillover value)
    {
      // Each "Cell" child sets one matrix entry.
      this.Element(tag, new[] { TagHandler.Add("Cell", this.SpilloverCell, value) });
    }

    private void SpilloverCell(string tag, Spillover value)
    {
      int row = this._Serializer.GetIntAttribute("Row");
      int column = this._Serializer.GetIntAttribute("Column");
      // <Cell Row="1" Column="2">0.15</Cell> sets value[1, 2] to 0.15; the attributes are read
      // before Double consumes the element.
      value[row, column] = this.Double(tag);
    }

    /// <summary>
    /// Reads a statistics table: "D" data set, "P" hexadecimal flags, gate list, gate order code,
    /// then title and formats.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Required (AVOIDABLE)")]
    private void StatisticsSheetItem(string tag, StatisticsSheetItem value)
    {
      value.CanonicalGeometry = this._Serializer.GetAttribute("E");
      value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
      value.DataSetRef = this.DataSetRef("D", value.Protocol);
      value.Statistics.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("P"), 16);
      this._Serializer.ReadStartElement(tag);
      value.AxisFormat.Canonical = this.String("AM");
      this.Element("G", value.Gates, "Gate", this.PlotGateListItem, (x) => x.Clear());
      string attribute = this.String("O");
      // The "O" child is text, not an attribute: "A", "C" or "H". A missing or other value leaves
      // GateOrder unchanged.
      switch (attribute)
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
    /// Returns null when the element is absent (nothing is consumed), an empty string for an empty
    /// element such as &lt;T/&gt;, and the text otherwise.
    /// </summary>
    private string String(string tag)
    {
      string result = null;
      if (this._Serializer.IsStartElement(tag))
      {
        result = string.Empty;
        bool isEmptyElement = this._Serializer.IsEmptyElement;
        this._Serializer.ReadStartElement(tag);
        if (!isEmptyElement)
        {
          result = this._Serializer.ReadString();
          this._Serializer.ReadEndElement();
        }
      }

      return result;
    }

    /// <summary>
    /// Reads a text item: geometry and flags from the start tag, then the title, text and format
    /// children.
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
    /// Reads a tree plot: like the histogram, plus classifier colors and separate branch and leaf
    /// gate lists, each cleared before reading.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Required (AVOIDABLE)")]
    private void TreePlotSheetItem(string tag, TreePlotSheetItem value)
    {
      value.CanonicalGeometry = this._Serializer.GetAttribute("E");
      value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);      
      value.DataSetRef = this.DataSetRef("D", value.Protocol);
      value.InputGate = this.InputGate("J", "G", value.Protocol);
      value.Statistics.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("P"), 16);      
      this.TreePlotSheetItemEnum("U", value);
      this._Serializer.ReadStartElement(tag);
      this.Element("A", value.Annotations, "A", this.Annotation, (x) => x.Clear());
      value.AxisFormat.Canonical = this.String("AM");
      value.Title = this.String("T");      
      value.TitleFormat.Canonical = this.String("TM");
      value.TextFormat.Canonical = this.String("TextM");
      this.Element("ClassifierColors", value.ClassifierColors, "Classifier", this.ColorPattern, (x) => x.Clear());
      this.Element("BranchGates", value.BranchGates, "Gate", this.PlotGateListItem, (x) => x.Clear());
      this.Element("LeafGates", value.LeafGates, "Gate", this.PlotGateListItem, (x) => x.Clear());
      value.YAxisMaximum = this.Double("YAxisMaximum");      
      value.YAxisMinimum = this.Double("YAxisMinimum");
      this._Serializer.ReadEndElement();
      if (!this._Serializer.IncludeAppState)
      {
        value.IsSelected = false;
      }
    }

    /// <summary>
    /// Only position 0 is used, and it selects the Y axis scale.
    /// </summary>
    private void TreePlotSheetItemEnum(string tag, TreePlotSheetItem value)
    {
      string attribute = this._Serializer.GetAttribute(tag);
      if (attribute.Length >= 1)
      {
        value.YAxisScale = Load193.BinScaleEnum(attribute[0]);
      }
    }

    private void Worklist(string tag, Model.Worklist value)
    {
      // Set the bit field first, before any worklist entries are read.
      value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);

      // Both scopes are disposed by using, even if reading throws. Child worklists suspend again
      // inside the outer scope, so their CheckLink calls run while the parent is still suspended.
      using (LinkedCompensation.Suspend())
      using (LinkedDetectorSettings.Suspend())
      {
        // Handle the worklist entries.
        this._Serializer.ReadStartElement(tag);
        // No clear action is passed, so entries are appended to whatever the worklist already
        // holds.
        this.Element("Entries", value, "Entry", this.WorklistEntry);

        // This worklist is complete.
        this._Serializer.ReadEndElement();
      }

      // Check that the worklist links are properly set after all
      // acquisitions are imported into the worklist.
      LinkedCompensation.CheckLink(value);
      
      // Check that the worklist detector settings is properly set after all
      // acquisitions are imported into the worklist. This needs to be done
      // after the compensation is checked as it may change the settings.
      LinkedDetectorSettings.CheckLink(value);
    }

    private void WorklistEntry(string tag, Worklist value)
    {
      // The entry is appended first, and the attributes "F" (hexadecimal), "L" (integer location)
      // and "U" fill it before its children are read.
      WorklistEntry entry = value.AppendNew();
      entry.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
      entry.Location = this._Serializer.GetIntAttribute("L");
      this.WorklistEntryEnum("U", entry);
      
      // Updates stay disabled for the entry until the whole element has been read.
      using (entry.StartBatchUpdate(SyncReason.DisableUpdates))
      {
        // Handle the worklist member.
        this._Serializer.ReadStartElement(tag);
        // The control number is read here but applied only after the protocol has loaded.
        int controlNumber = this.Int("ControlNumber");
        if (this._Serializer.IncludeAppState)
        {
          entry.FileName = this.String("FileName");
        }

        if (this._Serializer.IncludeAppState)
        {
          entry.UniqueId = this.Guid("UniqueId");
        }

        // DataSet, Children and Protocol must appear in this order; Children recurses through
        // Worklist.
        this.DataSet("DataSet", entry.DataSet);
        this.Worklist("Children", entry.Children);
        this.Protocol("Protocol", entry.Protocol);

        // Restore the correct control number
        LoadUtilities.StoreControlNumber(entry, controlNumber);
        // Control detectors are updated after the control number is stored.
        LoadUtilities.UpdateControlDetectors(entry);

        // Skip sample override blocks.
        if (this._Serializer.IsStartElement("LabelOverrides"))
        {
          // Label overrides are skipped as a whole element.
          this._Serializer.SkipElement("LabelOverrides");
        }

        // Handle sample identifier blocks.
        while (this._Serializer.IsStartElement("SampleID"))
        {
          int sampleIndex = this._Serializer.GetIntAttribute("I");
          this._Serializer.ReadStartElement("SampleID");
          string sampleID = this._Serializer.ReadString();
          this._Serializer.ReadEndElement();
          // Only indices 0 and 1 are kept; an element with I="2" is still consumed but dropped.
          if (sampleIndex >= 0 && sampleIndex < 2)
          {
            entry.SetSampleID(sampleIndex, sampleID);
          }
        }

        // This worklist member is complete.
        this._Serializer.ReadEndElement();
        // Without application state, the entry is marked unmodified as well as unselected.
        if (!this._Serializer.IncludeAppState)
        {
          entry.IsModified = false;
        }

        // Deselect the worklist entry.
        if (!this._Serializer.IncludeAppState)
        {
          entry.IsSelected = false;
        }
      }
    }

    /// <summary>
    /// Up to three positions: algorithm (N, G, O, A), component type (A, C, N, V) and container
    /// type (C, O, P); "GCP" gives PositiveNegative, Control and Protocol.
    /// </summary>
    private void WorklistEntryEnum(string tag, WorklistEntry value)
    {
      string attribute = this._Serializer.GetAttribute(tag);
      if (attribute.Length >= 1)
      {
        switch (attribute[0])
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

      if (attribute.Length >= 2)
      {
        switch (attribute[1])
        {
          // 'B' is accepted but leaves ComponentType unchanged.
          case 'B':
            break;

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

      if (attribute.Length >= 3)
      {
        switch (attribute[2])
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

    // Sets the specified zoom into the sheet based on the check.
    private static void Zoom(Sheet sheet, int value)
    {
      // Values below MinimumZoom or above MaximumZoom are replaced by that limit; values in range
      // are used as they are.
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
    /// Consumes one element, reading an end tag only when the element is not empty.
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

    // Deserializes the collection based on the specified handlers.
    private void Collection(params TagHandler[] handlers)
    {
      // For each handler in the array if the tag exists then call the action.
      for (TagHandler handler; (handler = handlers.FirstOrDefault(a => this._Serializer.IsStartElement(a.Tag))) != null; )
      {
        // Each handler must consume its element; otherwise the same element would match again on
        // the next pass.
        handler.Action(handler.Tag);
      }
    }

    // Deserializes the element tag and then invokes the handlers to manage the inner tag content.
    private void Element(string tag, params TagHandler[] handlers)
    {
      // Collection runs even for an empty element; ReadEndElement is skipped because there is no
      // end tag.
      bool isEmptyElement = this._Serializer.IsEmptyElement;
      this._Serializer.ReadStartElement(tag);
      this.Collection(handlers);
      if (!isEmptyElement)
      {
        this._Serializer.ReadEndElement();
      }
    }

    // Deserializes the element tag and then invokes the a
    // single handler to manage the value deserialization.
    private void Element<T>(string tag, T value, Action<T> action)
    {
      // For an empty element the action is not called at all.
      bool isEmptyElement = this._Serializer.IsEmptyElement;
      this._Serializer.ReadStartElement(tag);
      if (!isEmptyElement)
      {
        action(value);
        this._Serializer.ReadEndElement();
      }
    }

    // Deserializes the element tag and then invokes the item action to deserialize the inner item tags.
    private void Element<T>(string tag, T value, string inner, Action<string, T> item)
    {
      // Passes on with neither clear nor refresh.
      this.Element(tag, value, inner, item, null, null);
    }

    // Deserializes the element tag and then invokes the item action to deserialize the inner item tags.
    // The optional clear action also defined ensures the collection associated with the value is cleared
    // appropriately prior to deserialization.
    private void Element<T>(string tag, T value, string inner, Action<string, T> item, Action<T> clear)
    {
      // Passes on with no refresh action.
      this.Element(tag, value, inner, item, clear, null);
    }

    // Deserializes the element tag and then invokes the item action to deserialize the inner item tags.
    // The optional clear action also defined ensures the collection associated with the value is cleared
    // appropriately prior to deserialization.
    private void Element<T>(string tag, T value, string inner, Action<string, T> item, Action<T> clear, Action<T> refresh)
    {
      // Clear the specified value.
      if (clear != null)
      {
        // Clearing happens before the element is read, so an empty element leaves the collection
        // empty.
        clear(value);
      }

      // Deserialize the inner item if required.
      bool isEmptyElement = this._Serializer.IsEmptyElement;
      this._Serializer.ReadStartElement(tag);
      if (!isEmptyElement)
      {
        // The item reader is called once per inner element and must consume it to advance the
        // loop.
        while (this._Serializer.IsStartElement(inner))
        {
          item(inner, value);
        }

        this._Serializer.ReadEndElement();
      }

      // Refresh if required.
      if (refresh != null)
      {
        // Runs after the closing tag has been consumed.
        refresh(value);
      }
    }
    #endregion

    #region Fields
    /// <summary>
    /// Set by Analysis and read by every method above.
    /// </summary>
    private Serializer _Serializer;
    #endregion

    #region Classes
    // A reusable class representing a pair comprised of a tag and the
    // XML handler which is designed to manage the XML tag's contents.
    private class TagHandler
    {
      // Creates the TagHandler from the specified tag and action.
      #region Methods
      public static TagHandler Add(string tag, Action<string> action)
      {
        return new TagHandler
        {
          Tag = tag,
          Action = action
        };
      }

      // Creates the TagHandler from the specified tag and action parameter.
      public static TagHandler Add<T>(string tag, Action<string, T> action, T value)
      {
        // The closure binds value, so Collection can call Action with only the tag; Add("Cell",
        // SpilloverCell, spillover) makes Action("Cell") call SpilloverCell("Cell", spillover).
        return new TagHandler
        {
          Tag = tag,
          Action = a => action(a, value)
        };
      }
      #endregion

      #region Properties
      // Action invoked to handle the inner element contents of the associated tag.
      public Action<string> Action { get; private set; }

      // Name of tag which is being handled.
      public string Tag { get; private set; }
      #endregion
    }
    #endregion
  }
}
