/*
 * Reads a stored analysis back into the model, starting at Analysis and going down through
 * worklists, entries, data sets, protocols, gates, sheets and sheet items. Each reading method
 * handles one element: it reads that element's attributes, enters it, calls the readers for its
 * children in a fixed order, and leaves it. All instance methods share the reader held in
 * _Serializer, which Analysis sets. Short attribute codes become enum values through the *Enum
 * helpers. The generic Element, Collection and TagHandler helpers drive the loops over repeated or
 * alternative children. Cross-references, such as input gates, anchor nodes and selected sheets,
 * are resolved only after the items they name have been read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SELRODEX.Kaluza.Core;
using System.Linq;
namespace SELRODEX.Kaluza.Model
{
	/// <summary>
	/// Implements ISerializerLoad. The only field is _Serializer, and every instance method reads
	/// through it, so Analysis must be the first call on an instance.
	/// </summary>
	internal class Load198 : ISerializerLoad
	{
		/// <summary>
		/// The reader all instance methods consume from. Analysis assigns it and nothing clears it,
		/// so a second Analysis call simply replaces it.
		/// </summary>
		private Serializer _Serializer;
		/// <summary>
		/// Attributes belong to the element the reader is on, so the U code is decoded before
		/// ReadStartElement moves into Analysis. The only child read is the Worklist element, and
		/// the matching ReadEndElement closes Analysis afterwards.
		/// </summary>
		public void Analysis(Serializer serializer, Analysis value)
		{
			this._Serializer = serializer;
			this.AnalysisEnum("U", value);
			this._Serializer.ReadStartElement("Analysis");
			this.Worklist("Worklist", value.Worklist);
			this._Serializer.ReadEndElement();
		}
		/// <summary>
		/// Only the first character of the code counts, so "QX" gives QuickCompensation. An empty
		/// attribute or a character other than A, N or Q leaves CompensationMode as it was.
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
					return;
				case 'N':
					value.CompensationMode = CompensationMode.None;
					return;
				case 'Q':
					value.CompensationMode = CompensationMode.QuickCompensation;
					return;
				default:
					return;
				}
			}
		}
		/// <summary>
		/// Adds a new annotation to the list before parsing, so a parse failure below leaves that
		/// partly filled entry in the list. F is hex flags and M is the text format. The text is
		/// the element's own content: String(tag) reads it and also consumes the element, which is
		/// why every attribute is read above that call.
		/// </summary>
		private void Annotation(string tag, AnnotationList value)
		{
			Annotation annotation = value.Add();
			string attribute = this._Serializer.GetAttribute("E");
			annotation.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
			annotation.TextFormat.Canonical = this._Serializer.GetAttribute("M");
			// E holds two points as "x0,y0;x1,y1". For example "1.5,2;3,4.25" gives X0=1.5, Y0=2,
			// X1=3, Y1=4.25. Any other number of ';' or ',' parts throws NotSupportedException,
			// and the numbers are parsed with the invariant culture.
			string[] points = attribute.Split(new char[]
			{
				';'
			});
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
			annotation.X0 = double.Parse(point0[0], CultureInfo.InvariantCulture);
			annotation.X1 = double.Parse(point1[0], CultureInfo.InvariantCulture);
			annotation.Y0 = double.Parse(point0[1], CultureInfo.InvariantCulture);
			annotation.Y1 = double.Parse(point1[1], CultureInfo.InvariantCulture);
			annotation.Text = this.String(tag);
			// Selection is part of application state, so without IncludeAppState the loaded object
			// starts unselected whatever the stream held. The same rule closes every sheet item
			// and marker reader below.
			if (!this._Serializer.IncludeAppState)
			{
				annotation.IsSelected = false;
			}
		}
		/// <summary>
		/// The closure shares one counter across all Value children, so they fill consecutive
		/// slots. The first Value goes to item[0], the second to item[1], and so on. Element order
		/// therefore decides which slot each value lands in.
		/// </summary>
		private void Autofluorescence(string tag, Autofluorescence item)
		{
			int index = 0;
			this.Element(tag, new Load198.TagHandler[]
			{
				Load198.TagHandler.Add("Value", delegate(string a)
				{
					item[index++] = this.Double(a);
				})
			});
		}
		/// <summary>
		/// Maps a single code character. Unlike the per-object *Enum readers, which leave a
		/// property unchanged on an unknown code, these static mappers return a fallback. Here any
		/// character other than 'P' gives Count.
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
		/// Unlike the direct Convert.ToInt32 calls elsewhere, this helper first requires the
		/// attribute to exist and throws InvalidOperationException if it is missing. The value is
		/// hexadecimal, so "1F" gives 31.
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
		/// Any character other than 'B' gives Line.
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
		/// Any character other than 'D' or 'E' gives Solid.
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
		/// Reads two children of the current compensation element in order: Autofluorescence first,
		/// then Spillover.
		/// </summary>
		private void Compensation(ListmodeCompensation value)
		{
			this.Autofluorescence("Autofluorescence", value.Autofluorescence);
			this.Spillover("Spillover", value.Spillover);
		}
		/// <summary>
		/// Adds the entry before reading it. Flags come from the hex F attribute while the reader
		/// is still on the DataSet element, and the title from its T child.
		/// </summary>
		private void CorrelationDataSet(string tag, CorrelationDataSetCollection value)
		{
			CorrelationDataSet correlationDataSet = value.Add();
			correlationDataSet.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
			this._Serializer.ReadStartElement(tag);
			correlationDataSet.Title = this.String("T");
			this._Serializer.ReadEndElement();
		}
		/// <summary>
		/// The input gate G is kept as a plain string, not resolved to a gate. M is optional and
		/// gives null when absent. S must be one of the ScaleEnum codes, otherwise
		/// NotSupportedException is thrown. Title and line color come from child elements.
		/// </summary>
		private void CorrelationSeries(string tag, CorrelationSeriesCollection value)
		{
			CorrelationSeries correlationSeries = value.Add();
			correlationSeries.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
			correlationSeries.InputGate = this._Serializer.GetAttribute("G");
			correlationSeries.Measurement = (this._Serializer.HasAttribute("M") ? this._Serializer.GetAttribute("M") : null);
			correlationSeries.Scale = Load198.ScaleEnum(this._Serializer.GetAttribute("S"));
			this._Serializer.ReadStartElement(tag);
			correlationSeries.Title = this.String("T");
			correlationSeries.LineColor = Load198.ColorPattern(this.String("LineColor"));
			this._Serializer.ReadEndElement();
		}
		/// <summary>
		/// Geometry, flags and the U code are attribute reads and must come before
		/// ReadStartElement. The children are then read in stored order: annotations, formats,
		/// title, data sets, series, then the numeric settings. Int and Double treat their elements
		/// as required.
		/// </summary>
		private void CorrelationSheetItem(string tag, CorrelationSheetItem value)
		{
			value.CanonicalGeometry = this._Serializer.GetAttribute("E");
			value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
			this.CorrelationSheetItemEnum("U", value);
			this._Serializer.ReadStartElement(tag);
			this.Element<AnnotationList>("A", value.Annotations, "A", new Action<string, AnnotationList>(this.Annotation), new Action<AnnotationList>(delegate(AnnotationList a)
			{
				a.Clear();
			}));
			value.AxisFormat.Canonical = this.String("AM");
			value.Title = this.String("T");
			value.TitleFormat.Canonical = this.String("TM");
			value.TextFormat.Canonical = this.String("TextM");
			this.Element<CorrelationDataSetCollection>("CorrelationDataSets", value.CorrelationDataSets, "DataSet", new Action<string, CorrelationDataSetCollection>(this.CorrelationDataSet), new Action<CorrelationDataSetCollection>(delegate(CorrelationDataSetCollection a)
			{
				a.Clear();
			}));
			this.Element<CorrelationSeriesCollection>("CorrelationSeries", value.CorrelationSeries, "Series", new Action<string, CorrelationSeriesCollection>(this.CorrelationSeries), new Action<CorrelationSeriesCollection>(delegate(CorrelationSeriesCollection a)
			{
				a.Clear();
			}));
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
		/// Each position of U sets one property, and a shorter code sets only its leading
		/// properties. For example "LVSP" gives ChartType Line, CorrelationStatistic CV,
		/// NormalizationMethod ReferenceSeries and YAxisScale Percent, while "B" sets only
		/// ChartType. Unknown characters fall back to the static mappers' defaults instead of
		/// leaving the value alone.
		/// </summary>
		private void CorrelationSheetItemEnum(string tag, CorrelationSheetItem value)
		{
			string attribute = this._Serializer.GetAttribute(tag);
			if (attribute.Length >= 1)
			{
				value.ChartType = Load198.ChartTypeEnum(attribute[0]);
			}
			if (attribute.Length >= 2)
			{
				value.CorrelationStatistic = Load198.CorrelationStatisticEnum(attribute[1]);
			}
			if (attribute.Length >= 3)
			{
				value.NormalizationMethod = Load198.NormalizationMethodEnum(attribute[2]);
			}
			if (attribute.Length >= 4)
			{
				value.YAxisScale = Load198.BinScaleEnum(attribute[3]);
			}
		}
		/// <summary>
		/// Several statistics use letters other than their initials: 'V' gives CV, 'X' Maximum, 'D'
		/// Median, 'N' Minimum, 'E' PercentGated and 'T' PercentTotal. Any unlisted character gives
		/// ArithmeticMean.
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
		/// The column is created under its N name before the U code is applied to it. Children
		/// follow the stored order, which lists SourceColumnIndex before SourceDataSetIndex, but
		/// SetSourceIndexes takes the data set index first.
		/// </summary>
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
			int sourceColumnIndex = this.Int("SourceColumnIndex");
			int sourceDataSetIndex = this.Int("SourceDataSetIndex");
			dataColumn.SetSourceIndexes(sourceDataSetIndex, sourceColumnIndex);
			dataColumn.SetVoltage(this.Double("Voltage"));
			this._Serializer.ReadEndElement();
		}
		/// <summary>
		/// U positions set scale, signal measurement, source type and state in turn. For example
		/// "IAFV" gives Linear, Area, Fluorescence and Visible. An unknown character leaves that
		/// property unchanged. A 'D' in the fourth position calls SetDisabled instead of assigning
		/// State.
		/// </summary>
		private void DataColumnEnum(string tag, DataColumn value)
		{
			string attribute = this._Serializer.GetAttribute(tag);
			if (attribute.Length >= 1)
			{
				char c = attribute[0];
				if (c != 'I')
				{
					if (c != 'O')
					{
						if (c == 'U')
						{
							value.SetScale(Scale.Logicle);
						}
					}
					else
					{
						value.SetScale(Scale.Logarithmic);
					}
				}
				else
				{
					value.SetScale(Scale.Linear);
				}
			}
			if (attribute.Length >= 2)
			{
				char c2 = attribute[1];
				if (c2 != 'A')
				{
					if (c2 != 'H')
					{
						if (c2 != 'T')
						{
							if (c2 != 'U')
							{
								if (c2 == 'W')
								{
									value.SignalMeasurement = SignalMeasurement.Width;
								}
							}
							else
							{
								value.SignalMeasurement = SignalMeasurement.Time;
							}
						}
						else
						{
							value.SignalMeasurement = SignalMeasurement.Unknown;
						}
					}
					else
					{
						value.SignalMeasurement = SignalMeasurement.Height;
					}
				}
				else
				{
					value.SignalMeasurement = SignalMeasurement.Area;
				}
			}
			if (attribute.Length >= 3)
			{
				char c3 = attribute[2];
				if (c3 != 'F')
				{
					if (c3 != 'R')
					{
						if (c3 != 'S')
						{
							if (c3 != 'T')
							{
								if (c3 == 'U')
								{
									value.SourceType = SourceType.Unknown;
								}
							}
							else
							{
								value.SourceType = SourceType.Time;
							}
						}
						else
						{
							value.SourceType = SourceType.Scatter;
						}
					}
					else
					{
						value.SourceType = SourceType.Ratio;
					}
				}
				else
				{
					value.SourceType = SourceType.Fluorescence;
				}
			}
			if (attribute.Length >= 4)
			{
				char c4 = attribute[3];
				if (c4 != 'C')
				{
					if (c4 != 'D')
					{
						if (c4 != 'H')
						{
							if (c4 == 'V')
							{
								value.State = DataColumnState.Visible;
							}
						}
						else
						{
							value.State = DataColumnState.Hidden;
						}
					}
					else
					{
						value.SetDisabled();
					}
				}
				else
				{
					value.State = DataColumnState.Compensation;
				}
			}
		}
		private void DataSegmentListItem(string tag, DataSegmentList value)
		{
			int index = int.Parse(this._Serializer.GetAttribute("I"), CultureInfo.InvariantCulture);
			string trace = this._Serializer.HasAttribute("T") ? this._Serializer.GetAttribute("T") : null;
			System.Guid guid = System.Guid.Empty;
			if (this._Serializer.HasAttribute("Session"))
			{
				guid = new System.Guid(this._Serializer.GetAttribute("Session"));
			}
			FileCache fileCache = this._Serializer.Cache;
			// A non-empty Session GUID points to a different cache, which must still be findable
			// through FileCache.FindCache. Otherwise a KaluzaException reports that the original
			// data set is not available.
			if (guid != System.Guid.Empty)
			{
				fileCache = FileCache.FindCache(guid);
				if (fileCache == null)
				{
					throw new KaluzaException(ModelMessages.OriginalDataSetNotAvailable());
				}
			}
			// Both a missing cache entry and a failed copy show up as a null item here and raise
			// the same KaluzaException.
			FileCacheItem fileCacheItem = this._Serializer.Cache.AcquireCopy(fileCache.Find(this._Serializer.GetAttribute("N")));
			if (fileCacheItem == null)
			{
				throw new KaluzaException(ModelMessages.OriginalDataSetNotAvailable());
			}
			this._Serializer.AddCacheItem(fileCacheItem);
			DataSegment dataSegment = value.Add(trace, fileCacheItem, index);
			// The bounds are cleared first, so a segment stored as an empty element, or one
			// without Lower and Upper children, ends with no bounds at all.
			dataSegment.ClearLowerBounds();
			dataSegment.ClearUpperBounds();
			bool isEmptyElement = this._Serializer.IsEmptyElement;
			this._Serializer.ReadStartElement(tag);
			if (!isEmptyElement)
			{
				this.IntDoublePairs("Lower", new Action<int, double>(dataSegment.SetLowerBound));
				this.IntDoublePairs("Upper", new Action<int, double>(dataSegment.SetUpperBound));
				this._Serializer.ReadEndElement();
			}
		}
		/// <summary>
		/// K and N are read as attributes before entering the element. After that, columns,
		/// optional EngineID, metadata, Pad, segments, signal priority and source compensation are
		/// read in this fixed order. EngineID is read only with IncludeAppState, so without it the
		/// stored value is not read.
		/// </summary>
		private void DataSet(string tag, Kaluza.Model.DataSet value)
		{
			value.DisplayFormula = this._Serializer.GetAttribute("K");
			value.Name = this._Serializer.GetAttribute("N");
			this._Serializer.ReadStartElement(tag);
			this.Element<DataColumnList>("Columns", value.Columns, "Column", new Action<string, DataColumnList>(this.DataColumn), new Action<DataColumnList>(delegate(DataColumnList a)
			{
				a.Clear();
			}));
			if (this._Serializer.IncludeAppState)
			{
				value.EngineID = this.NullableInt("EngineID");
			}
			this.Element<MetadataCollection>("Metadata", value.Metadata, "Entry", new Action<string, MetadataCollection>(this.MetadataCollectionItem), new Action<MetadataCollection>(delegate(MetadataCollection a)
			{
				a.Clear();
			}));
			value.Pad = this.NullableDouble("Pad");
			this.Element<DataSegmentList>("Segments", value.Segments, "Segment", new Action<string, DataSegmentList>(this.DataSegmentListItem), new Action<DataSegmentList>(delegate(DataSegmentList a)
			{
				a.Clear();
			}));
			// SignalPriority must be present as a non-self-closing element. Each Signal child's
			// text goes through SignalMeasurementEnum, so any code that does not match exactly
			// throws. The collected order is handed over as one array.
			List<SignalMeasurement> list = new List<SignalMeasurement>();
			this._Serializer.ReadStartElement("SignalPriority");
			while (this._Serializer.IsStartElement("Signal"))
			{
				this._Serializer.ReadStartElement("Signal");
				list.Add(Load198.SignalMeasurementEnum(this._Serializer.ReadString()));
				this._Serializer.ReadEndElement();
			}
			this._Serializer.ReadEndElement();
			value.SetSignalPriority(list.ToArray());
			this.Element<ListmodeCompensation>("SourceCompensation", value.SourceCompensation, new Action<ListmodeCompensation>(this.Compensation));
			this._Serializer.ReadEndElement();
		}
		/// <summary>
		/// The attribute holds an integer index parsed with the invariant culture and looked up in
		/// the protocol's DataSetRefs. A non-numeric value throws from int.Parse.
		/// </summary>
		private DataSetRef DataSetRef(string tag, Protocol protocol)
		{
			string attribute = this._Serializer.GetAttribute(tag);
			return protocol.DataSetRefs.Find(int.Parse(attribute, CultureInfo.InvariantCulture));
		}
		/// <summary>
		/// Geometry, flags, attribute M and the U code are read before entering the element.
		/// LastUpdate is parsed with DateTime.Parse under the invariant culture and must be
		/// present.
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
		/// Only K, L, R, S and T select a format. Any other first character, including M through Q,
		/// leaves DateTimeFormat unchanged, as does an empty code.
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
					return;
				case 'L':
					value.DateTimeFormat = DateTimeFormat.LongDateTime;
					return;
				case 'M':
				case 'N':
				case 'O':
				case 'P':
				case 'Q':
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
				default:
					return;
				}
			}
		}
		/// <summary>
		/// Detectors are matched by the N name. An existing detector only gets its source type
		/// updated, and a missing one is created. ST must be one of the SourceTypeEnum codes,
		/// otherwise NotSupportedException is thrown.
		/// </summary>
		private void Detector(string tag, Protocol value)
		{
			string attribute = this._Serializer.GetAttribute("N");
			SourceType type = Load198.SourceTypeEnum(this._Serializer.GetAttribute("ST"));
			Detector detector = value.Detectors[attribute];
			if (detector == null)
			{
				detector = value.AddDetector(attribute, type);
			}
			else
			{
				detector.SourceType = type;
			}
			this._Serializer.ReadStartElement(tag);
			detector.SetDescriptionCore(this.String("Description"));
			detector.Gain = this.Decimal("Gain");
			detector.Voltage = this.Int("Voltage");
			this._Serializer.ReadEndElement();
		}
		/// <summary>
		/// Reads one compensation element in order: Frozen, optional CompensatedDetectors, the AF
		/// and S blocks, then optional runtime data (Revision, AFVector, SpilloverMatrix,
		/// SpilloverMap). Invalidate always runs before the element is closed.
		/// </summary>
		private void DetectorCompensation(string tag, DetectorCompensation value)
		{
			this._Serializer.ReadStartElement(tag);
			if (this.Boolean("Frozen"))
			{
				value.Freeze();
			}
			// The size attribute says how many D children follow. Only when size is above zero is
			// an end tag read, because a zero-size list has no end tag to consume here.
			if (this._Serializer.IsStartElement("CompensatedDetectors"))
			{
				int detectorCount = this.IntAttribute("size");
				List<string> detectorNames = new List<string>();
				this._Serializer.ReadStartElement("CompensatedDetectors");
				for (int i = 0; i < detectorCount; i++)
				{
					detectorNames.Add(this.String("D"));
				}
				string[] compensatedDetectors = new string[detectorCount];
				detectorNames.CopyTo(compensatedDetectors);
				if (detectorCount > 0)
				{
					this._Serializer.ReadEndElement();
				}
				value.UpdateDetectors(compensatedDetectors);
			}
			// Inside AF, DA sets the default autofluorescence, and each AV gives one value V for
			// detector D. The AV handler reads its attributes before ReadStartElement consumes the
			// element, which keeps the Collection loop moving.
			this.Element("AF", new Load198.TagHandler[]
			{
				Load198.TagHandler.Add("DA", delegate(string defaultAF)
				{
					value.DefaultAutofluorescence = this.Double(defaultAF);
				}),
				Load198.TagHandler.Add("AV", delegate(string autofluorescence)
				{
					string attribute = this._Serializer.GetAttribute("D");
					double autofluorescenceValue = this.DoubleAttribute("V");
					this._Serializer.ReadStartElement("AV");
					value.Autofluorescence[attribute] = autofluorescenceValue;
				})
			});
			// Each SV child sets the spillover from detector S into detector C to the value V.
			this.Element("S", new Load198.TagHandler[]
			{
				Load198.TagHandler.Add("SV", delegate(string spillover)
				{
					string from = this._Serializer.GetAttribute("S");
					string to = this._Serializer.GetAttribute("C");
					double spilloverValue = this.DoubleAttribute("V");
					this._Serializer.ReadStartElement("SV");
					value.Spillover[from, to] = spilloverValue;
				})
			});
			// These stay null unless their elements appear, and revision stays 0 when Revision is
			// absent.
			int revision = 0;
			double[] autofluorescenceVector = null;
			double[,] spilloverMatrix = null;
			int[,] spilloverMap = null;
			if (this._Serializer.IsStartElement("Revision"))
			{
				revision = this.Int("Revision");
			}
			if (this._Serializer.IsStartElement("AFVector"))
			{
				int size = this.IntAttribute("size");
				List<double> afValues = new List<double>();
				this._Serializer.ReadStartElement("AFVector");
				for (int i = 0; i < size; i++)
				{
					afValues.Add(this.Double("AV"));
				}
				autofluorescenceVector = new double[size];
				afValues.CopyTo(autofluorescenceVector);
				if (size > 0)
				{
					this._Serializer.ReadEndElement();
				}
			}
			if (this._Serializer.IsStartElement("SpilloverMatrix"))
			{
				int size = this.IntAttribute("size");
				List<double> spilloverValues = new List<double>();
				this._Serializer.ReadStartElement("SpilloverMatrix");
				for (int j = 0; j < size; j++)
				{
					for (int k = 0; k < size; k++)
					{
						spilloverValues.Add(this.Double("SV"));
					}
				}
				// The values were read row by row, so cell [j,k] sits at position j*size+k. For
				// example, with size 3, cell [1,2] is the sixth value read (position 5).
				spilloverMatrix = new double[size, size];
				for (int j = 0; j < size; j++)
				{
					for (int k = 0; k < size; k++)
					{
						spilloverMatrix[j, k] = spilloverValues[j * size + k];
					}
				}
				if (size > 0)
				{
					this._Serializer.ReadEndElement();
				}
			}
			if (this._Serializer.IsStartElement("SpilloverMap"))
			{
				int size = this.IntAttribute("size");
				List<int> spilloverMapValues = new List<int>();
				this._Serializer.ReadStartElement("SpilloverMap");
				for (int l = 0; l < size; l++)
				{
					for (int m = 0; m < size; m++)
					{
						spilloverMapValues.Add(this.Int("SM"));
					}
				}
				spilloverMap = new int[size, size];
				for (int l = 0; l < size; l++)
				{
					for (int m = 0; m < size; m++)
					{
						spilloverMap[l, m] = spilloverMapValues[l * size + m];
					}
				}
				if (size > 0)
				{
					this._Serializer.ReadEndElement();
				}
			}
			// The runtime state is applied only when the vector, the matrix and the map were all
			// read. If any one is missing, none of them is used.
			if (autofluorescenceVector != null && spilloverMatrix != null && spilloverMap != null)
			{
				value.UpdateRuntimeState(revision, autofluorescenceVector, spilloverMatrix, spilloverMap);
			}
			value.Invalidate();
			this._Serializer.ReadEndElement();
		}
		private double DoubleAttribute(string attributeName)
		{
			return double.Parse(this._Serializer.GetAttribute(attributeName), CultureInfo.InvariantCulture);
		}
		/// <summary>
		/// The code must match exactly, including case. "Sub", "S" and "L" are accepted, and
		/// anything else throws NotSupportedException.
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
		/// Matches exactly "L", "M" or "H". Anything else throws NotSupportedException.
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
		/// All four corner gates come from attribute pairs on the current element: a data set index
		/// attribute (…J) and a gate name attribute (…G). The "as T" cast makes a gate of the wrong
		/// kind count as missing, so each corner throws its own NotSupportedException. The action
		/// runs before ReadStartElement consumes the element.
		/// </summary>
		private void FourPartConstraint<T>(string tag, GateConstraintCollection value, Action<T, T, T, T> action) where T : Gate
		{
			GateList gateList = value.Owner.Gates;
			DataSetRefCollection dataSetRefs = gateList.Owner.DataSetRefs;
			T lowerLeft = this.FourPartMember("LLJ", "LLG", gateList, dataSetRefs) as T;
			T lowerRight = this.FourPartMember("LRJ", "LRG", gateList, dataSetRefs) as T;
			T upperLeft = this.FourPartMember("ULJ", "ULG", gateList, dataSetRefs) as T;
			T upperRight = this.FourPartMember("URJ", "URG", gateList, dataSetRefs) as T;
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
		/// Returns null, without throwing, when either attribute is missing, when the index is not
		/// an integer, or when no data set has that index. The caller turns a null into a
		/// corner-specific error.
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
			string dataSetIndex = this._Serializer.GetAttribute(ds);
			string gateName = this._Serializer.GetAttribute(name);
			int index = 0;
			if (!Invariant.TryParse(dataSetIndex, out index))
			{
				return null;
			}
			DataSetRef dataSetRef = refs.Find(index);
			if (dataSetRef == null)
			{
				return null;
			}
			return gates.Find(dataSetRef, gateName);
		}
		/// <summary>
		/// CreateAcquisitionSettings returning false means settings already existed, so they are
		/// reset first and no stale values survive. Attributes PS, F and FR are read before
		/// entering the element. PS and FR must be known codes, and F must be present.
		/// </summary>
		private void GalliosAcquisitionSettings(string tag, Kaluza.Model.Protocol protocol)
		{
			if (!protocol.CreateAcquisitionSettings())
			{
				protocol.AcquisitionSettings.Reset();
			}
			GalliosAcquisitionSettings acquisitionSettings = protocol.AcquisitionSettings;
			acquisitionSettings.ParticleSize = Load198.ParticleSizeEnum(this._Serializer.GetAttribute("PS"));
			this.BitField("F", acquisitionSettings.BitField);
			acquisitionSettings.FlowRate = Load198.FlowRateEnum(this._Serializer.GetAttribute("FR"));
			this._Serializer.ReadStartElement(tag);
			acquisitionSettings.DiscriminatorDetectorName = this.String("DD");
			acquisitionSettings.DiscriminatorValue = this.Int("DV");
			// Each M child names a measurement that must already be in the protocol, which is why
			// Protocol reads Measurements before this point.
			this.Element<GalliosAcquisitionSettings>("EM", acquisitionSettings, "M", new Action<string, GalliosAcquisitionSettings>(this.MeasurementRef));
			acquisitionSettings.StopCount = this.Int("SC");
			acquisitionSettings.StopGate = this.GateRef("SG", acquisitionSettings.Protocol);
			// ST is parsed with TimeSpan.Parse under the invariant culture, so "00:05:00" gives
			// five minutes. The element is required.
			acquisitionSettings.StopTime = TimeSpan.Parse(this.String("ST"), CultureInfo.InvariantCulture);
			this._Serializer.ReadEndElement();
		}
		/// <summary>
		/// Defaults are length 1 and angle 0 when H or L is missing. M must name a measurement in
		/// the owning gate's protocol, otherwise NotSupportedException is thrown. S is optional,
		/// and when present it must be a known scale code.
		/// </summary>
		private void GateAxis(string tag, GateAxisList value)
		{
			Kaluza.Model.GateAxis gateAxis = value.Add();
			gateAxis.Length = 1.0;
			if (this._Serializer.HasAttribute("H"))
			{
				gateAxis.Length = double.Parse(this._Serializer.GetAttribute("H"), CultureInfo.InvariantCulture);
			}
			gateAxis.Angle = 0.0;
			if (this._Serializer.HasAttribute("L"))
			{
				gateAxis.Angle = double.Parse(this._Serializer.GetAttribute("L"), CultureInfo.InvariantCulture);
			}
			if (this._Serializer.HasAttribute("M"))
			{
				string attribute = this._Serializer.GetAttribute("M");
				Measurement measurement = value.Owner.DataSetRef.Protocol.Measurements[attribute];
				if (measurement == null)
				{
					throw new NotSupportedException("cannot find measurement");
				}
				gateAxis.Measurement = measurement;
			}
			if (this._Serializer.HasAttribute("S"))
			{
				gateAxis.Scale = Load198.ScaleEnum(this._Serializer.GetAttribute("S"));
			}
			this._Serializer.ReadStartElement(tag);
		}
		/// <summary>
		/// Reads the text of the Coefficient element that the reader is inside, as an
		/// invariant-culture double. GateCoefficientListItem below opens and closes that element
		/// around this call.
		/// </summary>
		private void GateCoefficient(GateCoefficientList value)
		{
			value.Add(double.Parse(this._Serializer.ReadString(), CultureInfo.InvariantCulture));
		}
		private void GateCoefficientListItem(string tag, GateCoefficientList value)
		{
			this.Element<GateCoefficientList>(tag, value, new Action<GateCoefficientList>(this.GateCoefficient));
		}
		/// <summary>
		/// The existing constraints are cleared first. Hinged, Linked and Quadrant children can
		/// then appear in any order and any number.
		/// </summary>
		private void GateConstraints(string tag, GateConstraintCollection value)
		{
			value.Clear();
			this.Element(tag, new Load198.TagHandler[]
			{
				Load198.TagHandler.Add<GateConstraintCollection>("Hinged", new Action<string, GateConstraintCollection>(this.HingedGateConstraint), value),
				Load198.TagHandler.Add<GateConstraintCollection>("Linked", new Action<string, GateConstraintCollection>(this.LinkedGateConstraint), value),
				Load198.TagHandler.Add<GateConstraintCollection>("Quadrant", new Action<string, GateConstraintCollection>(this.QuadrantGateConstraint), value)
			});
		}
		/// <summary>
		/// Creates the gate through the add delegate, which fixes its concrete type. The data set
		/// comes from D when present, otherwise the protocol's default. Angle and Zoom default to
		/// 0. The input gate named by G and J is not resolved here but recorded in input, because
		/// it may be stored after this gate.
		/// </summary>
		private void Gate(string tag, GateList value, Func<DataSetRef, string, Gate> add, Dictionary<Gate, object[]> input, List<Gate> order)
		{
			DataSetRef dataSetRef = value.Owner.DataSetRefs.Default;
			if (this._Serializer.HasAttribute("D"))
			{
				dataSetRef = this.DataSetRef("D", value.Owner);
			}
			string gateName = this._Serializer.GetAttribute("N");
			Gate gate = add(dataSetRef, gateName);
			string color = null;
			if (this._Serializer.HasAttribute("C"))
			{
				color = this._Serializer.GetAttribute("C");
			}
			// A missing or empty C attribute leaves the gate on its default color. Otherwise the
			// first letter picks the pattern and the rest is a hex color.
			ColorPattern? colorPattern = Load198.NullableColorPattern(color);
			if (colorPattern.HasValue)
			{
				gate.Color = colorPattern.Value;
			}
			else
			{
				gate.IsDefaultColor = true;
			}
			gate.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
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
			this.Element<GateAxisList>("A", gate.Axes, "A", new Action<string, GateAxisList>(this.GateAxis), new Action<GateAxisList>(delegate(GateAxisList a)
			{
				a.Clear();
			}));
			// Coefficients and Points are cleared before reading, so a gate without those elements
			// ends up with none.
			gate.Coefficients.Clear();
			if (this._Serializer.IsStartElement("Coefficients"))
			{
				this.Element<GateCoefficientList>("Coefficients", gate.Coefficients, "Coefficient", new Action<string, GateCoefficientList>(this.GateCoefficientListItem));
			}
			if (this._Serializer.IncludeAppState)
			{
				gate.EngineID = this.NullableInt("EngineID");
			}
			gate.ExpressionText = (this.String("ExpressionText") ?? string.Empty);
			gate.LabelOffset = this.GateOffset("LabelOffset");
			gate.Offset = this.GateOffset("Offset");
			gate.Points.Clear();
			this.Element<GatePointList>("P", gate.Points, new Action<GatePointList>(this.GatePointList));
			// Only recorded when both G and J are present and J parses as an integer. Otherwise
			// the gate keeps no input gate.
			if (inputGateName != null && inputGateDataSetIndex != null)
			{
				int index = 0;
				if (Invariant.TryParse(inputGateDataSetIndex, out index))
				{
					input[gate] = new object[]
					{
						inputGateName,
						index
					};
				}
			}
			// Records the order in which gates were read, so Gates can rebuild that order after
			// all gates exist.
			order.Add(gate);
			this._Serializer.ReadEndElement();
			if (!this._Serializer.IncludeAppState)
			{
				gate.IsSelected = false;
			}
		}
		/// <summary>
		/// One character sets GateStatistics: C Count, G PercentGated, N None, T PercentTotal.
		/// Anything else, or an empty code, leaves it unchanged.
		/// </summary>
		private void GateEnum(string tag, Gate value)
		{
			string attribute = this._Serializer.GetAttribute(tag);
			if (attribute.Length >= 1)
			{
				char c = attribute[0];
				if (c != 'C')
				{
					if (c != 'G')
					{
						if (c == 'N')
						{
							value.GateStatistics = GateStatistics.None;
						}
						else if (c == 'T')
						{
							value.GateStatistics = GateStatistics.PercentTotal;
						}
					}
					else
					{
						value.GateStatistics = GateStatistics.PercentGated;
					}
				}
				else
				{
					value.GateStatistics = GateStatistics.Count;
				}
			}
		}
		/// <summary>
		/// The G and J attributes must resolve to an existing gate, otherwise NotSupportedException
		/// is thrown. The element is consumed only on the path where the data set was found.
		/// </summary>
		private void GateHistoryListItem(string tag, GateHistoryList value)
		{
			Gate gate = null;
			if (this._Serializer.HasAttribute("G") && this._Serializer.HasAttribute("J"))
			{
				string gateName = this._Serializer.GetAttribute("G");
				string dataSetIndex = this._Serializer.GetAttribute("J");
				int index = 0;
				if (Invariant.TryParse(dataSetIndex, out index))
				{
					DataSetRef dataSetRef = value.Owner.DataSetRefs.Find(index);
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
		/// Optional child element. It gives null when the element is absent or its J index is not
		/// an integer, and throws when the index parses but no matching gate exists.
		/// </summary>
		private Gate GateRef(string tag, Kaluza.Model.Protocol protocol)
		{
			Gate result = null;
			if (this._Serializer.IsStartElement(tag))
			{
				string dataSetIndex = this._Serializer.GetAttribute("J");
				string gateName = this._Serializer.GetAttribute("G");
				this._Serializer.ReadStartElement(tag);
				int index = 0;
				if (Invariant.TryParse(dataSetIndex, out index))
				{
					result = protocol.Gates.Find(protocol.DataSetRefs.Find(index), gateName);
					if (result == null)
					{
						throw new NotSupportedException("gate not found");
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Reads in two passes. First every gate child is created in stream order, whatever its
		/// kind. Then input gates are resolved, so a gate may name an input that appears later. For
		/// example, gate A with input B, stored before B, is linked once B exists.
		/// </summary>
		private void Gates(string tag, GateList value)
		{
			Dictionary<Gate, object[]> input = new Dictionary<Gate, object[]>();
			List<Gate> order = new List<Gate>();
			value.Clear();
			this.Element(tag, new Load198.TagHandler[]
			{
				Load198.TagHandler.Add("B", delegate(string a)
				{
					this.Gate(a, value, (DataSetRef d, string n) => value.AddBooleanGate(d, n), input, order);
				}),
				Load198.TagHandler.Add("E", delegate(string a)
				{
					this.Gate(a, value, (DataSetRef d, string n) => value.AddEllipticalGate(d, n), input, order);
				}),
				Load198.TagHandler.Add("L", delegate(string a)
				{
					this.Gate(a, value, (DataSetRef d, string n) => value.AddLinearGate(d, n), input, order);
				}),
				Load198.TagHandler.Add("P", delegate(string a)
				{
					this.Gate(a, value, (DataSetRef d, string n) => value.AddPolygonalGate(d, n), input, order);
				}),
				Load198.TagHandler.Add("F", delegate(string a)
				{
					this.Gate(a, value, (DataSetRef d, string n) => value.AddRadarEllipticalGate(d, n), input, order);
				}),
				Load198.TagHandler.Add("Q", delegate(string a)
				{
					this.Gate(a, value, (DataSetRef d, string n) => value.AddRadarPolygonalGate(d, n), input, order);
				}),
				Load198.TagHandler.Add("S", delegate(string a)
				{
					this.Gate(a, value, (DataSetRef d, string n) => value.AddRadarRectangularGate(d, n), input, order);
				}),
				Load198.TagHandler.Add("R", delegate(string a)
				{
					this.Gate(a, value, (DataSetRef d, string n) => value.AddRectangularGate(d, n), input, order);
				})
			});
			// A recorded input that still cannot be found after every gate exists throws
			// NotSupportedException.
			foreach (KeyValuePair<Gate, object[]> keyValuePair in input)
			{
				Gate key = keyValuePair.Key;
				object[] inputReference = keyValuePair.Value;
				if (inputReference != null)
				{
					string inputGateName = (string)inputReference[0];
					int index = (int)inputReference[1];
					key.InputGate = key.Owner.Find(key.Protocol.DataSetRefs.Find(index), inputGateName);
					if (key.InputGate == null)
					{
						throw new NotSupportedException("input gate not found in collection");
					}
				}
			}
			// Each gate, in the order read, is moved to the end of its data set's list, which
			// rebuilds the stored order within each data set.
			foreach (Gate gate in order)
			{
				value.MoveToEnd(gate.DataSetRef, value.IndexOf(gate));
			}
		}
		/// <summary>
		/// A hinged constraint needs four polygonal gates. A corner naming any other kind of gate
		/// throws.
		/// </summary>
		private void HingedGateConstraint(string tag, GateConstraintCollection value)
		{
			this.FourPartConstraint<PolygonalGate>(tag, value, delegate(PolygonalGate ll, PolygonalGate lr, PolygonalGate ul, PolygonalGate ur)
			{
				value.AddHinged(ll, lr, ul, ur);
			});
		}
		/// <summary>
		/// The attributes are read first: geometry, flags, D data set, optional input gate from J
		/// and G, statistics flags P and the U code. Then annotations, visible gates, titles and
		/// formats, the X axis, and the required Y axis limits are read as children.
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
			this.Element<AnnotationList>("A", value.Annotations, "A", new Action<string, AnnotationList>(this.Annotation), new Action<AnnotationList>(delegate(AnnotationList a)
			{
				a.Clear();
			}));
			value.AxisFormat.Canonical = this.String("AM");
			this.Element<IPlotGateList>("G", value.VisibleGates, "Gate", new Action<string, IPlotGateList>(this.PlotGateListItem), new Action<IPlotGateList>(delegate(IPlotGateList a)
			{
				a.Clear();
			}));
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
		/// The first character sets ColorMode and the second YAxisScale, each through its static
		/// mapper's fallback.
		/// </summary>
		private void HistogramPlotSheetItemEnum(string tag, HistogramPlotSheetItem value)
		{
			string attribute = this._Serializer.GetAttribute(tag);
			if (attribute.Length >= 1)
			{
				value.ColorMode = Load198.ColorModeEnum(attribute[0]);
			}
			if (attribute.Length >= 2)
			{
				value.YAxisScale = Load198.BinScaleEnum(attribute[1]);
			}
		}
		/// <summary>
		/// Data is optional. When it is absent the item keeps whatever cache item it had.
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
				this.Element<ImageSheetItem>("Data", value, new Action<ImageSheetItem>(this.ImageSheetItemData));
			}
			this._Serializer.ReadEndElement();
			if (!this._Serializer.IncludeAppState)
			{
				value.IsSelected = false;
			}
		}
		/// <summary>
		/// Session and Name are both optional children. A Session GUID chooses another file cache
		/// and throws if that cache cannot be found. The named item is copied into the serializer's
		/// cache and registered with AddCacheItem, the same way data segments are handled.
		/// </summary>
		private void ImageSheetItemData(ImageSheetItem value)
		{
			System.Guid guid = System.Guid.Empty;
			if (this._Serializer.IsStartElement("Session"))
			{
				guid = new System.Guid(this.String("Session"));
			}
			FileCache fileCache = this._Serializer.Cache;
			if (guid != System.Guid.Empty)
			{
				fileCache = FileCache.FindCache(guid);
				if (fileCache == null)
				{
					throw new KaluzaException(ModelMessages.OriginalImageNotAvailable());
				}
			}
			if (this._Serializer.IsStartElement("Name"))
			{
				value.CacheItem = this._Serializer.Cache.AcquireCopy(fileCache.Find(this.String("Name")));
				this._Serializer.AddCacheItem(value.CacheItem);
			}
		}
		/// <summary>
		/// 'F' gives Fit and 'M' MaintainAspectRatio. Any other character leaves FitStyle
		/// unchanged.
		/// </summary>
		private void ImageSheetItemEnum(string tag, ImageSheetItem value)
		{
			string attribute = this._Serializer.GetAttribute(tag);
			if (attribute.Length >= 1)
			{
				char c = attribute[0];
				if (c != 'F')
				{
					if (c == 'M')
					{
						value.FitStyle = FitStyle.MaintainAspectRatio;
					}
				}
				else
				{
					value.FitStyle = FitStyle.Fit;
				}
			}
		}
		/// <summary>
		/// EvenColor and OddColor go through ColorPattern, so a missing element gives the default
		/// pattern. Rows are cleared before reading, then refilled from the Row children.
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
			value.EvenColor = Load198.ColorPattern(this.String("EvenColor"));
			value.OddColor = Load198.ColorPattern(this.String("OddColor"));
			this.Element<InformationSheetItem>("Rows", value, "Row", new Action<string, InformationSheetItem>(this.InformationSheetItemRow), new Action<InformationSheetItem>(delegate(InformationSheetItem a)
			{
				a.Clear();
			}));
			this._Serializer.ReadEndElement();
			if (!this._Serializer.IncludeAppState)
			{
				value.IsSelected = false;
			}
		}
		/// <summary>
		/// Label and Value are both read before AddRow, and either can be null when its element is
		/// absent.
		/// </summary>
		private void InformationSheetItemRow(string tag, InformationSheetItem item)
		{
			this._Serializer.ReadStartElement(tag);
			string label = this.String("Label");
			string value = this.String("Value");
			this._Serializer.ReadEndElement();
			item.AddRow(label, value);
		}
		/// <summary>
		/// Reads the attributes of the current element. It returns null when either attribute is
		/// missing or the index is not an integer, and throws when the index parses but the gate
		/// does not exist.
		/// </summary>
		private Gate InputGate(string ds, string name, Protocol protocol)
		{
			Gate result = null;
			if (this._Serializer.HasAttribute(ds) && this._Serializer.HasAttribute(name))
			{
				string dataSetIndex = this._Serializer.GetAttribute(ds);
				string gateName = this._Serializer.GetAttribute(name);
				int index;
				if (Invariant.TryParse(dataSetIndex, out index))
				{
					result = protocol.Gates.Find(protocol.DataSetRefs.Find(index), gateName);
					if (result == null)
					{
						throw new NotSupportedException("cannot find input gate");
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Reads an optional list of A children, each with an integer B attribute and a double
		/// text. For example &lt;A B="3"&gt;0.5&lt;/A&gt; calls set(3, 0.5). B is read before
		/// Double("A"), because that call consumes the element.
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
						int intAttribute = this._Serializer.GetIntAttribute("B");
						set(intAttribute, this.Double("A"));
					}
					this._Serializer.ReadEndElement();
				}
			}
		}
		/// <summary>
		/// Read with DR as the display range and OFF as the offset. AdvanceElement then consumes
		/// the element whether it is empty or not.
		/// </summary>
		private void LinearScaleCoefficients(string tag, Measurement value)
		{
			if (this._Serializer.IsStartElement(tag))
			{
				double displayRange = this.DoubleAttribute("DR");
				double offset = this.DoubleAttribute("OFF");
				LoadUtilities.LoadLinearCoefficients(value, displayRange, offset);
			}
			this.AdvanceElement(tag);
		}
		/// <summary>
		/// At least two gates are needed. The first two build the constraint and each further gate
		/// is linked in order: with four gates, the constraint is made from gates 0 and 1, then
		/// gates 2 and 3 are added.
		/// </summary>
		private void LinkedGateConstraint(string tag, GateConstraintCollection value)
		{
			List<Gate> gates = new List<Gate>();
			this.Element(tag, new Load198.TagHandler[]
			{
				Load198.TagHandler.Add("Gate", delegate(string a)
				{
					gates.Add(this.LinkedGateMember(a, value));
				})
			});
			if (gates.Count < 2)
			{
				throw new NotSupportedException("linked gate constraint must contain at least two gates");
			}
			LinkedGateConstraint linkedGateConstraint = value.AddLinkedGateConstraint(gates[0], gates[1]);
			for (int i = 2; i < gates.Count; i++)
			{
				linkedGateConstraint.Link(gates[i]);
			}
		}
		/// <summary>
		/// G and J must both be present and J must parse to a known data set, otherwise
		/// NotSupportedException is thrown. The element is consumed only on the success path.
		/// </summary>
		private Gate LinkedGateMember(string tag, GateConstraintCollection value)
		{
			if (this._Serializer.HasAttribute("G") && this._Serializer.HasAttribute("J"))
			{
				string gateName = this._Serializer.GetAttribute("G");
				string dataSetIndex = this._Serializer.GetAttribute("J");
				int index = 0;
				if (Invariant.TryParse(dataSetIndex, out index))
				{
					DataSetRef dataSetRef = value.Owner.DataSetRefs.Find(index);
					if (dataSetRef != null)
					{
						Gate result = value.Owner.Gates.Find(dataSetRef, gateName);
						this._Serializer.ReadStartElement(tag);
						return result;
					}
				}
			}
			throw new NotSupportedException("cannot find a valid linked gate");
		}
		/// <summary>
		/// Same pattern as linked gates, but over sheet items named by Node children. Fewer than
		/// two nodes throws.
		/// </summary>
		private void LinkedSheetItemConstraint(string tag, SheetItemConstraintCollection value)
		{
			List<SheetItem> items = new List<SheetItem>();
			this.Element(tag, new Load198.TagHandler[]
			{
				Load198.TagHandler.Add("Node", delegate(string a)
				{
					items.Add(this.LinkedSheetItemMember(a, value));
				})
			});
			if (items.Count < 2)
			{
				throw new NotSupportedException("linked sheet item constraint must contain at least two sheet items");
			}
			LinkedSheetItemConstraint linkedSheetItemConstraint = value.AddLinkedSheetItemConstraint(items[0], items[1]);
			for (int i = 2; i < items.Count; i++)
			{
				linkedSheetItemConstraint.Link(items[i]);
			}
		}
		/// <summary>
		/// The node id is the element's text. It must match a node already loaded on one of the
		/// protocol's sheets, which is why sheet item constraints are read after Sheets.
		/// </summary>
		private SheetItem LinkedSheetItemMember(string tag, SheetItemConstraintCollection value)
		{
			int nodeId = this.Int(tag);
			SheetItemNode sheetItemNode = value.Owner.Sheets.FindNode(nodeId);
			if (sheetItemNode == null)
			{
				throw new NotSupportedException("cannot find node");
			}
			return sheetItemNode.Item;
		}
		/// <summary>
		/// D gives the decades and DR the display range. The element is then consumed whether it is
		/// empty or not.
		/// </summary>
		private void LogarithmicScaleCoefficients(string tag, Measurement value)
		{
			if (this._Serializer.IsStartElement(tag))
			{
				double decades = this.DoubleAttribute("D");
				double displayRange = this.DoubleAttribute("DR");
				LoadUtilities.LoadLogCoefficients(value, decades, displayRange);
			}
			this.AdvanceElement(tag);
		}
		/// <summary>
		/// D, DR and W give decades, display range and width. The element is then consumed whether
		/// it is empty or not.
		/// </summary>
		private void LogicleScaleCoefficients(string tag, Measurement value)
		{
			if (this._Serializer.IsStartElement(tag))
			{
				double decades = this.DoubleAttribute("D");
				double displayRange = this.DoubleAttribute("DR");
				double width = this.DoubleAttribute("W");
				LoadUtilities.LoadLogicleCoefficients(value, decades, displayRange, width);
			}
			this.AdvanceElement(tag);
		}
		/// <summary>
		/// Measurements are matched by the N name. An existing one only gets its type updated, and
		/// a new one is added. T must be an exact SignalMeasurementEnum code. Transforms can hold
		/// any mix of the three transform kinds, each applied to this measurement.
		/// </summary>
		private void Measurement(string tag, Protocol value)
		{
			string attribute = this._Serializer.GetAttribute("N");
			SignalMeasurement type = Load198.SignalMeasurementEnum(this._Serializer.GetAttribute("T"));
			Measurement measurement = value.Measurements[attribute];
			if (measurement == null)
			{
				measurement = value._AddMeasurement(attribute, type);
			}
			else
			{
				measurement.MeasurementType = type;
			}
			this._Serializer.ReadStartElement(tag);
			measurement.SetDescriptionCore(this.String("Description"));
			measurement.DetectorName = this.String("Detector");
			measurement.ID = this.Int("ID");
			measurement.Range = this.Double("Range");
			this.Element("Transforms", new Load198.TagHandler[]
			{
				Load198.TagHandler.Add<Measurement>("LinearTransform", new Action<string, Measurement>(this.LinearScaleCoefficients), measurement),
				Load198.TagHandler.Add<Measurement>("LogTransform", new Action<string, Measurement>(this.LogarithmicScaleCoefficients), measurement),
				Load198.TagHandler.Add<Measurement>("LogicleTransform", new Action<string, Measurement>(this.LogicleScaleCoefficients), measurement)
			});
			this._Serializer.ReadEndElement();
		}
		/// <summary>
		/// The element is consumed before the check, so a missing measurement throws with the
		/// reader already past this M child.
		/// </summary>
		private void MeasurementRef(string tag, GalliosAcquisitionSettings value)
		{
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
		/// Reads the Key and Value children of one Entry and stores Value under Key.
		/// MetadataCollectionItem opens and closes the Entry around this call.
		/// </summary>
		private void Metadata(MetadataCollection value)
		{
			string key = this.String("Key");
			string metadataValue = this.String("Value");
			value[key] = metadataValue;
		}
		private void MetadataCollectionItem(string tag, MetadataCollection value)
		{
			this.Element<MetadataCollection>(tag, value, new Action<MetadataCollection>(this.Metadata));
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
		/// Null or empty input gives null. Otherwise the first character is the pattern and the
		/// rest is a hex color. For example "SFF0000" gives Solid with color 16711680, and "S"
		/// alone gives color 0. An unknown first letter throws NotSupportedException.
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
			return new ColorPattern
			{
				Color = color,
				Pattern = pattern
			};
		}
		/// <summary>
		/// A missing element or empty text gives null. Any other text must parse as an
		/// invariant-culture number.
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
		/// The data set comes from the layer's protocol, and the optional M measurement from that
		/// data set's protocol. It stays null when M is absent and throws when M is unknown. S is
		/// required and must be a known scale code.
		/// </summary>
		private void OverlayLayer(string tag, OverlayLayerCollection value)
		{
			OverlayLayer overlayLayer = value.Add();
			overlayLayer.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
			overlayLayer.DataSetRef = this.DataSetRef("D", overlayLayer.Protocol);
			overlayLayer.InputGate = this.InputGate("J", "G", value.Protocol);
			Measurement measurement = null;
			if (this._Serializer.HasAttribute("M"))
			{
				string attribute = this._Serializer.GetAttribute("M");
				measurement = overlayLayer.DataSetRef.Protocol.Measurements[attribute];
				if (measurement == null)
				{
					throw new NotSupportedException("cannot find measurement");
				}
			}
			overlayLayer.Measurement = measurement;
			overlayLayer.Scale = Load198.ScaleEnum(this._Serializer.GetAttribute("S"));
			this._Serializer.ReadStartElement(tag);
			overlayLayer.Title = this.String("T");
			overlayLayer.FillColor = Load198.ColorPattern(this.String("FillColor"));
			this._Serializer.ReadEndElement();
		}
		/// <summary>
		/// The marker is created under its N name. X0, X1, Y and LabelOffset are required children,
		/// read in that order.
		/// </summary>
		private void OverlayMarker(string tag, OverlayMarkerCollection value)
		{
			string attribute = this._Serializer.GetAttribute("N");
			OverlayMarker overlayMarker = value.Add(attribute);
			overlayMarker.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
			this._Serializer.ReadStartElement(tag);
			overlayMarker.LabelOffset = this.Point("LabelOffset");
			overlayMarker.X0 = this.Double("X0");
			overlayMarker.X1 = this.Double("X1");
			overlayMarker.Y = this.Double("Y");
			this._Serializer.ReadEndElement();
			if (!this._Serializer.IncludeAppState)
			{
				overlayMarker.IsSelected = false;
			}
		}
		/// <summary>
		/// Three sets of hex flags come from attributes: F for the item, P for statistics and R for
		/// scale statistics. Annotations, markers and layers are cleared and then refilled from
		/// their child lists.
		/// </summary>
		private void OverlaySheetItem(string tag, OverlaySheetItem value)
		{
			value.CanonicalGeometry = this._Serializer.GetAttribute("E");
			value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
			value.Statistics.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("P"), 16);
			value.ScaleStatistics.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("R"), 16);
			this.OverlaySheetItemEnum("U", value);
			this._Serializer.ReadStartElement(tag);
			this.Element<AnnotationList>("A", value.Annotations, "A", new Action<string, AnnotationList>(this.Annotation), new Action<AnnotationList>(delegate(AnnotationList a)
			{
				a.Clear();
			}));
			value.AxisFormat.Canonical = this.String("AM");
			value.Title = this.String("T");
			value.TitleFormat.Canonical = this.String("TM");
			value.TextFormat.Canonical = this.String("TextM");
			value.Alpha = this.Byte("Alpha");
			this.Element<OverlayMarkerCollection>("Markers", value.Markers, "Marker", new Action<string, OverlayMarkerCollection>(this.OverlayMarker), new Action<OverlayMarkerCollection>(delegate(OverlayMarkerCollection a)
			{
				a.Clear();
			}));
			this.Element<OverlayLayerCollection>("OverlayLayers", value.OverlayLayers, "Layer", new Action<string, OverlayLayerCollection>(this.OverlayLayer), new Action<OverlayLayerCollection>(delegate(OverlayLayerCollection a)
			{
				a.Clear();
			}));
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
		/// Only the first character is used and it sets YAxisScale, with Count as the fallback.
		/// </summary>
		private void OverlaySheetItemEnum(string tag, OverlaySheetItem value)
		{
			string attribute = this._Serializer.GetAttribute(tag);
			if (attribute.Length >= 1)
			{
				value.YAxisScale = Load198.BinScaleEnum(attribute[0]);
			}
		}
		/// <summary>
		/// Geometry, flags, text format M and the U code are read before entering the element, then
		/// the titles and formats.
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
		/// 'C' gives CurrentPageOnly, 'L' Long and 'S' Short. Any other character leaves the format
		/// unchanged.
		/// </summary>
		private void PageNumberSheetItemEnum(string tag, PageNumberSheetItem value)
		{
			string attribute = this._Serializer.GetAttribute(tag);
			if (attribute.Length >= 1)
			{
				char c = attribute[0];
				if (c != 'C')
				{
					if (c != 'L')
					{
						if (c == 'S')
						{
							value.PageNumberFormat = PageNumberFormat.Short;
						}
					}
					else
					{
						value.PageNumberFormat = PageNumberFormat.Long;
					}
				}
				else
				{
					value.PageNumberFormat = PageNumberFormat.CurrentPageOnly;
				}
			}
		}
		/// <summary>
		/// Reads one axis element. M, when present, must name a measurement, looked up in the data
		/// set's protocol or, without a data set, in the owner's protocol. Only the name is stored.
		/// W holds "min;max": "0;1023" sets Minimum 0 and Maximum 1023, while a single value sets
		/// only Minimum. The label is the element's own text.
		/// </summary>
		private void PlotAxis(string tag, IPlotAxis value, DataSetRef dataSet)
		{
			value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
			value.Statistics.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("R"), 16);
			value.Scale = Load198.ScaleEnum(this._Serializer.GetAttribute("S"));
			if (this._Serializer.HasAttribute("M"))
			{
				string attribute = this._Serializer.GetAttribute("M");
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
				value.MeasurementName = attribute;
			}
			string range = this._Serializer.GetAttribute("W");
			string[] bounds = range.Split(new char[]
			{
				';'
			});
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
		/// <summary>
		/// Gates that cannot be found, or whose J does not parse, are skipped without error. Unlike
		/// GateRef and InputGate, this does not throw. The element is always consumed.
		/// </summary>
		private void PlotGateListItem(string tag, IPlotGateList value)
		{
			Gate gate = null;
			if (this._Serializer.HasAttribute("J") && this._Serializer.HasAttribute("G"))
			{
				string dataSetIndex = this._Serializer.GetAttribute("J");
				string gateName = this._Serializer.GetAttribute("G");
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
			this._Serializer.ReadStartElement(tag);
		}
		/// <summary>
		/// The id, name, zoom and U code are read before the element is entered. Anchor and
		/// maximized node ids are read only with IncludeAppState and default to -1, meaning none.
		/// They are resolved after all nodes are appended, because FindNode can only see nodes
		/// already added.
		/// </summary>
		private void PlotSheet(string tag, SheetList value)
		{
			int sheetId = this._Serializer.GetIntAttribute("I");
			string sheetName = this._Serializer.GetAttribute("N");
			PlotSheet sheet = value.AddNewPlotSheet(sheetId, sheetName);
			int anchorNode = this._Serializer.IncludeAppState && this._Serializer.HasAttribute("A") ? this._Serializer.GetIntAttribute("A") : -1;
			this.PlotSheetEnum("U", sheet);
			int zoom = this._Serializer.GetIntAttribute("Z");
			int maximizedNode = this._Serializer.IncludeAppState && this._Serializer.HasAttribute("MaximizedNode") ? this._Serializer.GetIntAttribute("MaximizedNode") : -1;
			bool isEmptyElement = this._Serializer.IsEmptyElement;
			this._Serializer.ReadStartElement(tag);
			// Zoom is clamped to the sheet's allowed range rather than rejected.
			Load198.Zoom(sheet, zoom);
			if (!isEmptyElement)
			{
				sheet.ScrollPosition = this.Point("ScrollPosition");
				this.Collection(new Load198.TagHandler[]
				{
					Load198.TagHandler.Add("Node", delegate(string a)
					{
						this.SheetItemNode(a, sheet, delegate(SheetItemNode b)
						{
							sheet.AppendNode(b);
						});
					})
				});
				this._Serializer.ReadEndElement();
			}
			if (anchorNode >= 0)
			{
				sheet.AnchorPoint = sheet.FindNode(anchorNode);
			}
			if (maximizedNode >= 0)
			{
				sheet.MaximizedNode = sheet.FindNode(maximizedNode);
			}
		}
		/// <summary>
		/// 'D' gives DataSet and 'F' Freeform. 'E' and any other character return without changing
		/// GroupingMode.
		/// </summary>
		private void PlotSheetEnum(string tag, PlotSheet value)
		{
			string attribute = this._Serializer.GetAttribute(tag);
			if (attribute.Length >= 1)
			{
				char c = attribute[0];
				if (c != 'D')
				{
					if (c != 'E')
					{
						if (c == 'F')
						{
							value.GroupingMode = GroupingMode.Freeform;
						}
					}
					return;
				}
				value.GroupingMode = GroupingMode.DataSet;
			}
		}
		/// <summary>
		/// The list is cleared first, so a missing attribute leaves no bands. The value is
		/// comma-separated "threshold:pattern" pairs, with the threshold in hex. For example
		/// "1F:S00FF00" gives threshold 31 with solid color 0x00FF00. A pair without exactly one
		/// ':' or with a pattern shorter than two characters throws.
		/// </summary>
		private void ColorBandList(string tag, ColorBandList value)
		{
			value.Clear();
			if (this._Serializer.HasAttribute(tag))
			{
				string attribute = this._Serializer.GetAttribute(tag);
				string[] bandTexts = attribute.Split(new char[]
				{
					','
				});
				foreach (string bandText in bandTexts)
				{
					string[] thresholdAndColor = bandText.Split(new char[]
					{
						':'
					});
					if (thresholdAndColor.Length != 2 || thresholdAndColor[1].Length < 2)
					{
						throw new NotSupportedException("bad color band");
					}
					value.Add(new ColorBand
					{
						Color = Load198.ColorPattern(thresholdAndColor[1]),
						Threshold = Convert.ToInt32(thresholdAndColor[0], 16)
					});
				}
			}
		}
		/// <summary>
		/// The child order here is required by later lookups. Detectors and measurements come
		/// before gates, which resolve measurements. Gates come before constraints, history and
		/// sheets, which resolve gates. Sheets come before sheet item constraints, which resolve
		/// nodes. UpdateMeasurements runs only after the element is closed.
		/// </summary>
		private void Protocol(string tag, Kaluza.Model.Protocol value)
		{
			value.Version = this._Serializer.Version;
			LoadUtilities.SetProtocolMode(value, ScaleModeType.Legacy);
			value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
			value.Name = this._Serializer.GetAttribute("N");
			this._Serializer.ReadStartElement(tag);
			this.Element("Detectors", new Load198.TagHandler[]
			{
				Load198.TagHandler.Add<Kaluza.Model.Protocol>("Detector", new Action<string, Kaluza.Model.Protocol>(this.Detector), value)
			});
			this.Element("Measurements", new Load198.TagHandler[]
			{
				Load198.TagHandler.Add<Kaluza.Model.Protocol>("Measurement", new Action<string, Kaluza.Model.Protocol>(this.Measurement), value)
			});
			value.LinkIdentifier = this.String("LinkIdentifier");
			value.DefaultEventColor = Load198.ColorPattern(this.String("DefaultEventColor"));
			this.Gates("Gates", value.Gates);
			this.GateConstraints("GateConstraints", value.GateConstraints);
			this.Element<GateHistoryList>("GateHistory", value.GateHistory, "Gate", new Action<string, GateHistoryList>(this.GateHistoryListItem), new Action<GateHistoryList>(delegate(GateHistoryList a)
			{
				a.Clear();
			}));
			this.SheetList("Sheets", value.Sheets);
			this.SheetItemConstraintCollection("SheetItemConstraints", value.SheetItemConstraints);
			this.DetectorCompensation("Compensation", value.Compensation);
			// Without an AcquisitionSettings element, any existing settings enable every
			// measurement in the protocol.
			if (this._Serializer.IsStartElement("AcquisitionSettings"))
			{
				this.GalliosAcquisitionSettings("AcquisitionSettings", value);
			}
			else if (value.AcquisitionSettings != null)
			{
				foreach (Measurement m in value.Measurements)
				{
					value.AcquisitionSettings.AddEnabledMeasurement(m);
				}
			}
			this._Serializer.ReadEndElement();
			value.UpdateMeasurements();
		}
		/// <summary>
		/// A quadrant constraint needs four rectangular gates. A corner naming any other kind of
		/// gate throws.
		/// </summary>
		private void QuadrantGateConstraint(string tag, GateConstraintCollection value)
		{
			this.FourPartConstraint<RectangularGate>(tag, value, delegate(RectangularGate ll, RectangularGate lr, RectangularGate ul, RectangularGate ur)
			{
				value.AddQuadrant(ll, lr, ul, ur);
			});
		}
		/// <summary>
		/// M must name a measurement in the owning plot's data set protocol. The H length and L
		/// angle attributes are required here, unlike GateAxis, which has defaults for them.
		/// </summary>
		private void RadarPlotAxis(string tag, RadarPlotAxisCollection value)
		{
			string attribute = this._Serializer.GetAttribute("M");
			Measurement measurement = value.Owner.DataSetRef.Protocol.Measurements[attribute];
			if (measurement == null)
			{
				throw new NotSupportedException("cannot find measurement");
			}
			Scale scale = Load198.ScaleEnum(this._Serializer.GetAttribute("S"));
			RadarPlotAxis radarPlotAxis = value.Add(measurement, scale);
			radarPlotAxis.Length = double.Parse(this._Serializer.GetAttribute("H"), CultureInfo.InvariantCulture);
			radarPlotAxis.Angle = double.Parse(this._Serializer.GetAttribute("L"), CultureInfo.InvariantCulture);
			this._Serializer.ReadStartElement(tag);
			radarPlotAxis.IsAnimating = this.Boolean("IsAnimating");
			radarPlotAxis.Label = this.String("Label");
			this._Serializer.ReadEndElement();
		}
		/// <summary>
		/// Z is a required zoom attribute, and it is read with the other attributes before the
		/// element is entered. The axes are cleared and then rebuilt from the Axis children, after
		/// the animation rate.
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
			this.Element<AnnotationList>("A", value.Annotations, "A", new Action<string, AnnotationList>(this.Annotation), new Action<AnnotationList>(delegate(AnnotationList a)
			{
				a.Clear();
			}));
			value.AxisFormat.Canonical = this.String("AM");
			this.Element<IPlotGateList>("G", value.VisibleGates, "Gate", new Action<string, IPlotGateList>(this.PlotGateListItem), new Action<IPlotGateList>(delegate(IPlotGateList a)
			{
				a.Clear();
			}));
			value.Title = this.String("T");
			value.TitleFormat.Canonical = this.String("TM");
			value.TextFormat.Canonical = this.String("TextM");
			value.AnimationRate = this.Double("AnimationRate");
			this.Element<RadarPlotAxisCollection>("Axes", value.Axes, "Axis", new Action<string, RadarPlotAxisCollection>(this.RadarPlotAxis), new Action<RadarPlotAxisCollection>(delegate(RadarPlotAxisCollection a)
			{
				a.Clear();
			}));
			value.Origin = this.Point("Origin");
			this._Serializer.ReadEndElement();
			if (!this._Serializer.IncludeAppState)
			{
				value.IsSelected = false;
			}
		}
		/// <summary>
		/// The first character sets ColorMode (D, E, S) and the second sets ImageSize, from '7' for
		/// 128 up to 'B' for 2048. For example "DA" gives Density at 1024. Unknown characters leave
		/// the property unchanged.
		/// </summary>
		private void RadarPlotSheetItemEnum(string tag, RadarPlotSheetItem value)
		{
			string attribute = this._Serializer.GetAttribute(tag);
			if (attribute.Length >= 1)
			{
				char c = attribute[0];
				if (c != 'D')
				{
					if (c != 'E')
					{
						if (c == 'S')
						{
							value.ColorMode = ColorMode.Solid;
						}
					}
					else
					{
						value.ColorMode = ColorMode.Event;
					}
				}
				else
				{
					value.ColorMode = ColorMode.Density;
				}
			}
			if (attribute.Length >= 2)
			{
				char c2 = attribute[1];
				if (c2 != '7')
				{
					if (c2 != '8')
					{
						if (c2 != '9')
						{
							if (c2 != 'A')
							{
								if (c2 == 'B')
								{
									value.ImageSize = ImageSize.Size2048;
								}
							}
							else
							{
								value.ImageSize = ImageSize.Size1024;
							}
						}
						else
						{
							value.ImageSize = ImageSize.Size512;
						}
					}
					else
					{
						value.ImageSize = ImageSize.Size256;
					}
				}
				else
				{
					value.ImageSize = ImageSize.Size128;
				}
			}
		}
		/// <summary>
		/// Same order as PlotSheet, but with page settings read as required children. Both Node and
		/// MasterNode children are accepted, in any mix, each appended to its own list. There is no
		/// maximized node here.
		/// </summary>
		private void ReportSheet(string tag, SheetList value)
		{
			int sheetId = this._Serializer.GetIntAttribute("I");
			string sheetName = this._Serializer.GetAttribute("N");
			ReportSheet sheet = value.AddNewReportSheet(sheetId, sheetName);
			int anchorNode = this._Serializer.IncludeAppState && this._Serializer.HasAttribute("A") ? this._Serializer.GetIntAttribute("A") : -1;
			this.ReportSheetEnum("U", sheet);
			int zoom = this._Serializer.GetIntAttribute("Z");
			bool isEmptyElement = this._Serializer.IsEmptyElement;
			this._Serializer.ReadStartElement(tag);
			Load198.Zoom(sheet, zoom);
			if (!isEmptyElement)
			{
				sheet.BottomMargin = this.Double("BottomMargin");
				sheet.LeftMargin = this.Double("LeftMargin");
				sheet.PageSize = this.SizeM("PageSize");
				sheet.RightMargin = this.Double("RightMargin");
				sheet.ScrollPosition = this.Point("ScrollPosition");
				sheet.ShowGrid = this.Boolean("ShowGrid");
				sheet.TopMargin = this.Double("TopMargin");
				this.Collection(new Load198.TagHandler[]
				{
					Load198.TagHandler.Add("Node", delegate(string a)
					{
						this.SheetItemNode(a, sheet, delegate(SheetItemNode b)
						{
							sheet.AppendNode(b);
						});
					}),
					Load198.TagHandler.Add("MasterNode", delegate(string a)
					{
						this.SheetItemNode(a, sheet, delegate(SheetItemNode b)
						{
							sheet.AppendMasterNode(b);
						});
					})
				});
				this._Serializer.ReadEndElement();
			}
			if (anchorNode >= 0)
			{
				sheet.AnchorPoint = sheet.FindNode(anchorNode);
			}
		}
		/// <summary>
		/// 'L' gives Landscape and 'P' Portrait. Any other character leaves the orientation
		/// unchanged.
		/// </summary>
		private void ReportSheetEnum(string tag, ReportSheet value)
		{
			string attribute = this._Serializer.GetAttribute(tag);
			if (attribute.Length >= 1)
			{
				char c = attribute[0];
				if (c != 'L')
				{
					if (c == 'P')
					{
						value.PageOrientation = PageOrientation.Portrait;
					}
				}
				else
				{
					value.PageOrientation = PageOrientation.Landscape;
				}
			}
		}
		/// <summary>
		/// Exact string match. Both "C" and "U" give Logicle, and any other code throws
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
		/// The color bands come from attribute B, read before the data set and other attributes.
		/// The X axis is read before the Y axis, each resolving its measurement against this item's
		/// data set.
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
			this.Element<AnnotationList>("A", value.Annotations, "A", new Action<string, AnnotationList>(this.Annotation), new Action<AnnotationList>(delegate(AnnotationList a)
			{
				a.Clear();
			}));
			value.AxisFormat.Canonical = this.String("AM");
			this.Element<IPlotGateList>("G", value.VisibleGates, "Gate", new Action<string, IPlotGateList>(this.PlotGateListItem), new Action<IPlotGateList>(delegate(IPlotGateList a)
			{
				a.Clear();
			}));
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
		/// Three positions: color mode (D, E, S), event display mode (A All, N None, O Outliers),
		/// and image size ('7' to 'B'). For example "SO9" gives Solid, Outliers and Size512.
		/// Unknown characters leave the property unchanged.
		/// </summary>
		private void ScatterPlotSheetItemEnum(string tag, ScatterPlotSheetItem value)
		{
			string attribute = this._Serializer.GetAttribute(tag);
			if (attribute.Length >= 1)
			{
				char c = attribute[0];
				if (c != 'D')
				{
					if (c != 'E')
					{
						if (c == 'S')
						{
							value.ColorMode = ColorMode.Solid;
						}
					}
					else
					{
						value.ColorMode = ColorMode.Event;
					}
				}
				else
				{
					value.ColorMode = ColorMode.Density;
				}
			}
			if (attribute.Length >= 2)
			{
				char c2 = attribute[1];
				if (c2 != 'A')
				{
					if (c2 != 'N')
					{
						if (c2 == 'O')
						{
							value.EventDisplayMode = EventDisplayMode.Outliers;
						}
					}
					else
					{
						value.EventDisplayMode = EventDisplayMode.None;
					}
				}
				else
				{
					value.EventDisplayMode = EventDisplayMode.All;
				}
			}
			if (attribute.Length >= 3)
			{
				char c3 = attribute[2];
				if (c3 != '7')
				{
					if (c3 != '8')
					{
						if (c3 != '9')
						{
							if (c3 != 'A')
							{
								if (c3 == 'B')
								{
									value.ImageSize = ImageSize.Size2048;
								}
							}
							else
							{
								value.ImageSize = ImageSize.Size1024;
							}
						}
						else
						{
							value.ImageSize = ImageSize.Size512;
						}
					}
					else
					{
						value.ImageSize = ImageSize.Size256;
					}
				}
				else
				{
					value.ImageSize = ImageSize.Size128;
				}
			}
		}
		/// <summary>
		/// Cleared first, then filled from Linked children only.
		/// </summary>
		private void SheetItemConstraintCollection(string tag, SheetItemConstraintCollection value)
		{
			value.Clear();
			this.Element(tag, new Load198.TagHandler[]
			{
				Load198.TagHandler.Add<SheetItemConstraintCollection>("Linked", new Action<string, SheetItemConstraintCollection>(this.LinkedSheetItemConstraint), value)
			});
		}
		/// <summary>
		/// The node is appended to the sheet with a placeholder text item before its real content
		/// is read, so it is already in the sheet while that content loads. The first matching
		/// child tag then replaces the item with the right type. An unrecognised tag throws
		/// NotSupportedException.
		/// </summary>
		private void SheetItemNode(string tag, Sheet sheet, Action<SheetItemNode> append)
		{
			int intAttribute = this._Serializer.GetIntAttribute("I");
			this._Serializer.ReadStartElement(tag);
			SheetItemNode node = new SheetItemNode(sheet, intAttribute, new TextSheetItem());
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
			else
			{
				if (this._Serializer.IsStartElement("X"))
				{
					node.Item = new TextSheetItem();
					this.TextSheetItem("X", (TextSheetItem)node.Item);
				}
				else
				{
					if (!this._Serializer.IsStartElement("E"))
					{
						throw new NotSupportedException();
					}
					node.Item = new TreePlotSheetItem();
					this.TreePlotSheetItem("E", (TreePlotSheetItem)node.Item);
				}
			}
			this._Serializer.ReadEndElement();
		}
		/// <summary>
		/// NextID is required. SelectedSheet is resolved only after all sheets are loaded, and -1
		/// means no selection was stored.
		/// </summary>
		private void SheetList(string tag, SheetList value)
		{
			value._NextID = this._Serializer.GetIntAttribute("NextID");
			int sheetId = this._Serializer.HasAttribute("SelectedSheet") ? this._Serializer.GetIntAttribute("SelectedSheet") : -1;
			this.Element(tag, new Load198.TagHandler[]
			{
				Load198.TagHandler.Add<SheetList>("PlotSheet", new Action<string, SheetList>(this.PlotSheet), value),
				Load198.TagHandler.Add<SheetList>("ReportSheet", new Action<string, SheetList>(this.ReportSheet), value)
			});
			if (sheetId >= 0)
			{
				value.SelectedSheet = value.FindSheet(sheetId);
			}
		}
		/// <summary>
		/// Exact one-letter codes, with any other text throwing NotSupportedException.
		/// DataColumnEnum decodes the same letters character by character with the same results, so
		/// the two must stay in step.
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
				return SignalMeasurement.Unknown;
			case "U":
				return SignalMeasurement.Time;
			case "W":
				return SignalMeasurement.Width;
			}
			throw new NotSupportedException("unknown signal measurement");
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
		/// <summary>
		/// Reads every Cell child into the spillover, whatever order the cells are stored in.
		/// </summary>
		private void Spillover(string tag, Spillover value)
		{
			this.Element(tag, new Load198.TagHandler[]
			{
				Load198.TagHandler.Add<Spillover>("Cell", new Action<string, Spillover>(this.SpilloverCell), value)
			});
		}
		/// <summary>
		/// The Row and Column attributes are read before Double(tag) consumes the cell element,
		/// whose text is the value.
		/// </summary>
		private void SpilloverCell(string tag, Spillover value)
		{
			int row = this._Serializer.GetIntAttribute("Row");
			int column = this._Serializer.GetIntAttribute("Column");
			value[row, column] = this.Double(tag);
		}
		/// <summary>
		/// The optional O element sets GateOrder: A Alphabetical, C ColorPrecedence, H
		/// Hierarchical. A missing element or any other text leaves it unchanged. The item's gate
		/// list is cleared and then refilled from Gate children.
		/// </summary>
		private void StatisticsSheetItem(string tag, StatisticsSheetItem value)
		{
			value.CanonicalGeometry = this._Serializer.GetAttribute("E");
			value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
			value.DataSetRef = this.DataSetRef("D", value.Protocol);
			value.Statistics.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("P"), 16);
			this._Serializer.ReadStartElement(tag);
			value.AxisFormat.Canonical = this.String("AM");
			this.Element<IPlotGateList>("G", value.Gates, "Gate", new Action<string, IPlotGateList>(this.PlotGateListItem), new Action<IPlotGateList>(delegate(IPlotGateList a)
			{
				a.Clear();
			}));
			string gateOrder;
			if ((gateOrder = this.String("O")) != null)
			{
				if (!(gateOrder == "A"))
				{
					if (!(gateOrder == "C"))
					{
						if (gateOrder == "H")
						{
							value.GateOrder = GateOrder.Hierarchical;
						}
					}
					else
					{
						value.GateOrder = GateOrder.ColorPrecedence;
					}
				}
				else
				{
					value.GateOrder = GateOrder.Alphabetical;
				}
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
		/// Unlike most items there is no U code. The Text child holds the content and is null when
		/// the child is absent.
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
		/// Classifier colors are a plain list of ColorPattern values read from Classifier children.
		/// Branch gates and leaf gates are two separate gate lists, each cleared before reading.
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
			this.Element<AnnotationList>("A", value.Annotations, "A", new Action<string, AnnotationList>(this.Annotation), new Action<AnnotationList>(delegate(AnnotationList a)
			{
				a.Clear();
			}));
			value.AxisFormat.Canonical = this.String("AM");
			value.Title = this.String("T");
			value.TitleFormat.Canonical = this.String("TM");
			value.TextFormat.Canonical = this.String("TextM");
			this.Element<IList<ColorPattern>>("ClassifierColors", value.ClassifierColors, "Classifier", new Action<string, IList<ColorPattern>>(this.ColorPattern), new Action<IList<ColorPattern>>(delegate(IList<ColorPattern> a)
			{
				a.Clear();
			}));
			this.Element<IPlotGateList>("BranchGates", value.BranchGates, "Gate", new Action<string, IPlotGateList>(this.PlotGateListItem), new Action<IPlotGateList>(delegate(IPlotGateList a)
			{
				a.Clear();
			}));
			this.Element<IPlotGateList>("LeafGates", value.LeafGates, "Gate", new Action<string, IPlotGateList>(this.PlotGateListItem), new Action<IPlotGateList>(delegate(IPlotGateList a)
			{
				a.Clear();
			}));
			value.YAxisMaximum = this.Double("YAxisMaximum");
			value.YAxisMinimum = this.Double("YAxisMinimum");
			this._Serializer.ReadEndElement();
			if (!this._Serializer.IncludeAppState)
			{
				value.IsSelected = false;
			}
		}
		/// <summary>
		/// Only the first character is used, to set YAxisScale.
		/// </summary>
		private void TreePlotSheetItemEnum(string tag, TreePlotSheetItem value)
		{
			string attribute = this._Serializer.GetAttribute(tag);
			if (attribute.Length >= 1)
			{
				value.YAxisScale = Load198.BinScaleEnum(attribute[0]);
			}
		}
		/// <summary>
		/// Linked compensation and detector settings are suspended while all entries, including
		/// nested child worklists, load. Their links are checked only after both suspensions have
		/// been disposed, so the checks see the fully loaded tree.
		/// </summary>
		private void Worklist(string tag, Worklist value)
		{
			value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
			using (IDisposable eventSuspensionHandle = LinkedCompensation.Suspend())
			{
				using (IDisposable eventSuspensionHandle2 = LinkedDetectorSettings.Suspend())
				{
					this._Serializer.ReadStartElement(tag);
					this.Element<Worklist>("Entries", value, "Entry", new Action<string, Worklist>(this.WorklistEntry));
					this._Serializer.ReadEndElement();
				}
			}
			LinkedCompensation.CheckLink(value);
			LinkedDetectorSettings.CheckLink(value);
		}
		/// <summary>
		/// The entry's attributes are read first. Everything else loads inside a batch update with
		/// updates disabled. Its data set comes before its child worklist and protocol. File names,
		/// counts and the unique id are read only with IncludeAppState. LabelOverrides is skipped
		/// unread.
		/// </summary>
		private void WorklistEntry(string tag, Worklist value)
		{
			WorklistEntry worklistEntry = value.AppendNew();
			worklistEntry.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
			worklistEntry.Location = this._Serializer.GetIntAttribute("L");
			this.WorklistEntryEnum("U", worklistEntry);
			using (worklistEntry.StartBatchUpdate(SyncReason.DisableUpdates))
			{
				this._Serializer.ReadStartElement(tag);
				worklistEntry.ControlDetector = this.String("ControlDetector");
				if (this._Serializer.IncludeAppState)
				{
					worklistEntry.FileName = this.String("FileName");
					worklistEntry.OutputEventCount = this.Int("OutputEventCount");
					worklistEntry.OutputFileName = this.String("OutputFileName");
					worklistEntry.UniqueId = this.Guid("UniqueId");
				}
				this.DataSet("DataSet", worklistEntry.DataSet);
				this.Worklist("Children", worklistEntry.Children);
				this.Protocol("Protocol", worklistEntry.Protocol);
				if (this._Serializer.IsStartElement("LabelOverrides"))
				{
					this._Serializer.SkipElement("LabelOverrides");
				}
				// Only SampleID indexes 0 and 1 are stored. Entries with any other index are still
				// read, so the reader moves past them, and then dropped.
				while (this._Serializer.IsStartElement("SampleID"))
				{
					int sampleIdIndex = this._Serializer.GetIntAttribute("I");
					this._Serializer.ReadStartElement("SampleID");
					string sampleId = this._Serializer.ReadString();
					this._Serializer.ReadEndElement();
					if (sampleIdIndex >= 0 && sampleIdIndex < 2)
					{
						worklistEntry.SetSampleID(sampleIdIndex, sampleId);
					}
				}
				this._Serializer.ReadEndElement();
				// Without app state, the modified flag, the output-opened flag and the selection
				// are all reset, so a loaded entry starts clean.
				if (!this._Serializer.IncludeAppState)
				{
					worklistEntry.IsModified = false;
				}
				if (!this._Serializer.IncludeAppState)
				{
					worklistEntry.IsOutputOpenedInKaluza = false;
				}
				if (!this._Serializer.IncludeAppState)
				{
					worklistEntry.IsSelected = false;
				}
			}
		}
		/// <summary>
		/// Three positions: compensation algorithm (A, G, N, O), component type, and container type
		/// (C, O, P). For example "GCP" gives PositiveNegative, Control and Protocol. Unknown
		/// characters leave the property unchanged.
		/// </summary>
		private void WorklistEntryEnum(string tag, WorklistEntry value)
		{
			string attribute = this._Serializer.GetAttribute(tag);
			if (attribute.Length >= 1)
			{
				char c = attribute[0];
				if (c != 'A')
				{
					if (c != 'G')
					{
						if (c != 'N')
						{
							if (c == 'O')
							{
								value.CompensationAlgorithm = CompensationAlgorithm.PositiveOnly;
							}
						}
						else
						{
							value.CompensationAlgorithm = CompensationAlgorithm.None;
						}
					}
					else
					{
						value.CompensationAlgorithm = CompensationAlgorithm.PositiveNegative;
					}
				}
				else
				{
					value.CompensationAlgorithm = CompensationAlgorithm.PositiveWithAutofluorescence;
				}
			}
			if (attribute.Length >= 2)
			{
				char c2 = attribute[1];
				if (c2 != 'A')
				{
					if (c2 != 'B')
					{
						if (c2 != 'C')
						{
							if (c2 != 'N')
							{
								if (c2 == 'V')
								{
									value.ComponentType = ComponentType.Verification;
								}
							}
							else
							{
								value.ComponentType = ComponentType.None;
							}
						}
						else
						{
							value.ComponentType = ComponentType.Control;
						}
					}
				}
				else
				{
					value.ComponentType = ComponentType.Autofluorescence;
				}
			}
			if (attribute.Length >= 3)
			{
				char c3 = attribute[2];
				if (c3 != 'C')
				{
					if (c3 != 'O')
					{
						if (c3 == 'P')
						{
							value.ContainerType = ContainerType.Protocol;
						}
					}
					else
					{
						value.ContainerType = ContainerType.Composite;
					}
				}
				else
				{
					value.ContainerType = ContainerType.Compensation;
				}
			}
		}
		/// <summary>
		/// Clamps the stored zoom to the range from Sheet.MinimumZoom to Sheet.MaximumZoom. A value
		/// below the minimum becomes the minimum, and one above the maximum becomes the maximum.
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
		/// Consumes the named element and ignores its contents. The empty flag is read before
		/// ReadStartElement moves the reader, because a self-closing element has no end tag to
		/// read.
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
		/// Keeps calling the first handler, in array order, whose tag matches the current start
		/// element, and stops at the first element no handler claims. Each handler must move the
		/// reader past its element, or the same handler would match again without end.
		/// </summary>
		private void Collection(params Load198.TagHandler[] handlers)
		{
			Load198.TagHandler tagHandler;
			while ((tagHandler = handlers.FirstOrDefault((Load198.TagHandler a) => this._Serializer.IsStartElement(a.Tag))) != null)
			{
				tagHandler.Action(tagHandler.Tag);
			}
		}
		/// <summary>
		/// Enters tag, lets the handlers consume its children, then closes it. A self-closing tag
		/// still runs Collection, which finds no matching child and returns at once.
		/// </summary>
		private void Element(string tag, params Load198.TagHandler[] handlers)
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
		/// Calls action only for a non-empty element, so a self-closing element leaves value
		/// untouched.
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
			this.Element<T>(tag, value, inner, item, null, null);
		}
		private void Element<T>(string tag, T value, string inner, Action<string, T> item, Action<T> clear)
		{
			this.Element<T>(tag, value, inner, item, clear, null);
		}
		/// <summary>
		/// Clear runs before the empty check, so even a self-closing list element empties the
		/// target collection. Each inner child is passed to item, which must consume it. Refresh,
		/// when given, runs once after the list is closed.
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
		/// Returns null when the current element is not tag and leaves the reader where it is. It
		/// returns an empty string for a self-closing tag, and the text content otherwise. This
		/// null-versus-empty split is what the optional readers above test for.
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
		/// Same decoding as NullableColorPattern, but a missing or empty value gives
		/// default(ColorPattern) instead of null.
		/// </summary>
		private static ColorPattern ColorPattern(string value)
		{
			ColorPattern? colorPattern = Load198.NullableColorPattern(value);
			if (!colorPattern.HasValue)
			{
				return default(ColorPattern);
			}
			return colorPattern.GetValueOrDefault();
		}
		private void ColorPattern(string tag, IList<ColorPattern> value)
		{
			value.Add(Load198.ColorPattern(this.String(tag)));
		}
		/// <summary>
		/// These helpers pass String's result straight to a Parse call. A missing element gives
		/// null, which the Parse methods reject with an exception, so each helper treats its
		/// element as required. NullableInt and NullableDouble are the optional forms.
		/// </summary>
		private bool Boolean(string tag)
		{
			return bool.Parse(this.String(tag));
		}
		private byte Byte(string tag)
		{
			return byte.Parse(this.String(tag), CultureInfo.InvariantCulture);
		}
		private DateTime DateTime(string tag)
		{
			return System.DateTime.Parse(this.String(tag), CultureInfo.InvariantCulture);
		}
		private decimal Decimal(string tag)
		{
			return decimal.Parse(this.String(tag), CultureInfo.InvariantCulture);
		}
		private double Double(string tag)
		{
			return double.Parse(this.String(tag), CultureInfo.InvariantCulture);
		}
		private int Int(string tag)
		{
			return int.Parse(this.String(tag), CultureInfo.InvariantCulture);
		}
		private int IntAttribute(string attributeName)
		{
			return int.Parse(this._Serializer.GetAttribute(attributeName), CultureInfo.InvariantCulture);
		}
		private Guid Guid(string tag)
		{
			return new Guid(this.String(tag));
		}
		private PointM Point(string tag)
		{
			string value = this.String(tag);
			return Load198.PointM(value);
		}
		/// <summary>
		/// Splits into at most three parts, so "1,2" gives the point (1,2). A single value or three
		/// or more parts gives PointM.Default instead of throwing.
		/// </summary>
		private static PointM PointM(string value)
		{
			string[] coordinates = value.Split(new char[]
			{
				','
			}, 3);
			if (coordinates.Length == 2)
			{
				return new PointM(double.Parse(coordinates[0], CultureInfo.InvariantCulture), double.Parse(coordinates[1], CultureInfo.InvariantCulture));
			}
			return SELRODEX.Kaluza.Model.PointM.Default;
		}
		/// <summary>
		/// A missing element gives PointM.Default here, unlike Point, which always parses whatever
		/// String returns.
		/// </summary>
		private PointM GateOffset(string tag)
		{
			string text = this.String(tag);
			if (text == null)
			{
				return SELRODEX.Kaluza.Model.PointM.Default;
			}
			return Load198.PointM(text);
		}
		/// <summary>
		/// Each P child carries its point in attribute O. The attribute is read before
		/// ReadStartElement consumes the element.
		/// </summary>
		private void GatePointList(GatePointList value)
		{
			while (this._Serializer.IsStartElement("P"))
			{
				string attribute = this._Serializer.GetAttribute("O");
				value.Add(Load198.PointM(attribute));
				this._Serializer.ReadStartElement("P");
			}
		}
		/// <summary>
		/// The element is required. Height is read before Width, both as required children.
		/// </summary>
		private SizeM SizeM(string tag)
		{
			this._Serializer.ReadStartElement(tag);
			SizeM result = new SizeM
			{
				Height = this.Double("Height"),
				Width = this.Double("Width")
			};
			this._Serializer.ReadEndElement();
			return result;
		}
		/// <summary>
		/// Pairs an element name with the action that reads it. Collection tests handlers in the
		/// order they are listed.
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
			public static Load198.TagHandler Add(string tag, Action<string> action)
			{
				return new Load198.TagHandler
				{
					Tag = tag,
					Action = action
				};
			}
			/// <summary>
			/// Captures value in the closure, so one reader method can be given its target object
			/// while Collection only passes the tag.
			/// </summary>
			public static Load198.TagHandler Add<T>(string tag, Action<string, T> action, T value)
			{
				return new Load198.TagHandler
				{
					Tag = tag,
					Action = delegate(string a)
					{
						action(a, value);
					}
				};
			}
		}
	}
}
