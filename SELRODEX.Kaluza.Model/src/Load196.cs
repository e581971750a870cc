/*
 * Rebuilds an Analysis object graph from a serialized element stream by walking a Serializer
 * cursor strictly forward: Analysis, then Worklist entries, and for each entry its DataSet, child
 * Worklist and Protocol, which in turn holds detectors, measurements, gates, constraints, sheets
 * with their items, and compensation. Each reader takes the element tag and the target object. It
 * reads that element's attributes while the cursor still sits on the start tag, then consumes the
 * start tag, the child elements in the exact order they are expected, and the end tag. Short
 * attribute strings pack single-letter codes, one property per character position, which the *Enum
 * helpers decode. Gate and sheet references are stored by name and data-set index and resolved
 * once the referenced objects exist. The Element, Collection and TagHandler helpers drive
 * repeating children.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
namespace SELRODEX.Kaluza.Model {
	using SELRODEX.Kaluza.Core;
	using SELRODEX.Kaluza.CytometerDriver;
	/// <summary>
	/// Stateful reader: every private method reads through the serializer stored by Analysis, so
	/// Analysis is the only entry point and must run before any other member is used.
	/// </summary>
	internal class Load196 : ISerializerLoad {
		#region Private Instance Fields
		/// <summary>
		/// Cursor shared by all readers; each reader leaves it on the element that follows the one
		/// it consumed, which is what lets the next reader in a sequence find its own tag.
		/// </summary>
		private Serializer _Serializer;
		#endregion
		/// <summary>
		/// Clears the control-number cache first, so the numbers stored by each WorklistEntry
		/// through LoadUtilities.StoreControlNumber come only from this load.
		/// </summary>
		public void Analysis(Serializer serializer, Analysis value) {
			LoadUtilities.ClearControlNumberCache();
			this._Serializer = serializer;
			// Read before ReadStartElement because attributes belong to the start tag the cursor
			// is on; once the tag is consumed they are no longer reachable.
			this.AnalysisEnum("U", value);
			this._Serializer.ReadStartElement("Analysis");
			this.Worklist("Worklist", value.Worklist);
			this._Serializer.ReadEndElement();
		}
		/// <summary>
		/// Only the first character of the U attribute is used. An empty label, or an unrecognised
		/// letter, leaves CompensationMode as it was. For example, "Q" gives QuickCompensation.
		/// </summary>
		private void AnalysisEnum(string tag, Analysis value) {
			string label = this._Serializer.GetAttribute(tag);
			if (label.Length < 1) {
				return;
			}
			switch(label[0]) {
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
		/// <summary>
		/// The E attribute carries two points as "x0,y0;x1,y1". For example, "1.5,2;3,4" gives
		/// X0=1.5, Y0=2, X1=3, Y1=4. Any other count of ';' or ',' parts throws
		/// NotSupportedException. The item is added to the list before parsing, so a throw leaves a
		/// partly filled annotation in it.
		/// </summary>
		private void Annotation(string tag, AnnotationList value) {
			Annotation item = value.Add();
			string data = this._Serializer.GetAttribute("E");
			// F is hexadecimal: "1A" gives 26.
			item.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
			item.TextFormat.Canonical = this._Serializer.GetAttribute("M");
			string[] dataPoints = data.Split(new char[] { ';' });
			if (dataPoints.Length != 2) {
				throw new NotSupportedException("bad annotation");
			}
			string[] pt0 = dataPoints[0].Split(new char[] { ',' });
			if (pt0.Length != 2) {
				throw new NotSupportedException("bad annotation");
			}
			string[] pt1 = dataPoints[1].Split(new char[] { ',' });
			if (pt1.Length != 2) {
				throw new NotSupportedException("bad annotation");
			}
			item.X0 = double.Parse(pt0[0], CultureInfo.InvariantCulture);
			item.X1 = double.Parse(pt1[0], CultureInfo.InvariantCulture);
			item.Y0 = double.Parse(pt0[1], CultureInfo.InvariantCulture);
			item.Y1 = double.Parse(pt1[1], CultureInfo.InvariantCulture);
			// String(tag) consumes the annotation element itself. Its attributes were read above,
			// its text content becomes the annotation text, and reading it moves the cursor past
			// it so the enclosing Element loop can test the next sibling.
			item.Text = this.String(tag);
			// When application state was not saved, selection is cleared so the loaded object
			// starts unselected; the sheet items, markers and worklist entries below follow the
			// same rule.
			if (this._Serializer.IncludeAppState == false) {
				item.IsSelected = false;
			}
		}
		/// <summary>
		/// The captured index advances once per Value child, so values fill positions 0, 1, 2… in
		/// document order; Double(a) consumes each Value element whole.
		/// </summary>
		private void Autofluorescence(string tag, Autofluorescence item) {
			int index = 0;
			this.Element(tag, TagHandler.Add("Value", a => {
					item[index++] = this.Double(a);
			}));
		}
		/// <summary>
		/// Unknown letters fall back to Count instead of throwing, unlike the string-based helpers
		/// such as ScaleEnum.
		/// </summary>
		private static BinScale BinScaleEnum(char value) {
			switch(value) {
			case 'C':
				return BinScale.Count;
			case 'P':
				return BinScale.Percent;
			default:
				return BinScale.Count;
			}
		}
		/// <summary>
		/// Unlike the direct Convert.ToInt32 reads elsewhere, a missing flags attribute throws
		/// InvalidOperationException here instead of failing inside the conversion.
		/// </summary>
		private void BitField(string tag, BitField bits) {
			if (this._Serializer.HasAttribute(tag) == false) {
				throw new InvalidOperationException("unable to deserialize flags");
			}
			bits.Value = Convert.ToInt32(this._Serializer.GetAttribute(tag), 16);
		}
		/// <summary>
		/// bool.Parse rejects anything but true/false (case-insensitive), so the element is
		/// required and must hold one of those words.
		/// </summary>
		private bool Boolean(string tag) {
			return bool.Parse(this.String(tag));
		}
		private byte Byte(string tag) {
			return byte.Parse(this.String(tag), CultureInfo.InvariantCulture);
		}
		private static ChartType ChartTypeEnum(char value) {
			switch(value) {
			case 'B':
				return ChartType.Bar;
			case 'L':
				return ChartType.Line;
			default:
				return ChartType.Line;
			}
		}
		/// <summary>
		/// Matches whole strings exactly, and an unknown label throws, so PS is a required
		/// attribute for acquisition settings.
		/// </summary>
		private static ParticleSize ParticleSizeEnum(string label) {
			switch(label) {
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
		/// Clears first, so a missing attribute yields an empty band list. Items are
		/// comma-separated "threshold:colour" pairs, with the threshold in hex. For example,
		/// "FF:S00FF00" gives Threshold 255, Solid pattern and Color 0x00FF00 (65280). A colour
		/// part shorter than two characters, or a missing ':', throws.
		/// </summary>
		private void ColorBandList(string tag, ColorBandList value) {
			value.Clear();
			if (this._Serializer.HasAttribute(tag) == false) {
				return;
			}
			string values = this._Serializer.GetAttribute(tag);
			foreach(string item in values.Split(new char[] { ',' })) {
				string[] band = item.Split(new char[] { ':' });
				if ((band.Length != 2) || (band[1].Length < 2)) {
					throw new NotSupportedException("bad color band");
				}
				value.Add(new ColorBand {
						Color = ColorPattern(band[1]), Threshold = Convert.ToInt32(band[0], 16)
					}
				);
			}
		}
		private static ColorMode ColorModeEnum(char value) {
			switch(value) {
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
		/// Turns a null or empty string into a default ColorPattern instead of null, so callers can
		/// assign the result straight to non-nullable properties; malformed text still throws
		/// inside NullableColorPattern.
		/// </summary>
		private static ColorPattern ColorPattern(string value) {
			ColorPattern? data = NullableColorPattern(value);
			if (data == null) {
				return new ColorPattern();
			}
			return data.Value;
		}
		/// <summary>
		/// Item reader for ClassifierColors: String(tag) consumes the Classifier element itself and
		/// its text becomes one appended colour.
		/// </summary>
		private void ColorPattern(string tag, IList<ColorPattern> value) {
			value.Add(ColorPattern(this.String(tag)));
		}
		/// <summary>
		/// Autofluorescence must come before Spillover in the document, because each Element call
		/// reads its start tag in sequence.
		/// </summary>
		private void Compensation(ListmodeCompensation value) {
			this.Autofluorescence("Autofluorescence", value.Autofluorescence);
			this.Spillover("Spillover", value.Spillover);
		}
		/// <summary>
		/// The F flags are read before the start tag is consumed; the only child read is the title
		/// T.
		/// </summary>
		private void CorrelationDataSet(string tag, CorrelationDataSetCollection value) {
			CorrelationDataSet item = value.Add();
			item.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
			this._Serializer.ReadStartElement(tag);
			item.Title = this.String("T");
			this._Serializer.ReadEndElement();
		}
		/// <summary>
		/// M is optional and becomes null when absent, while S is passed to ScaleEnum, which throws
		/// on anything but I, O, C or U.
		/// </summary>
		private void CorrelationSeries(string tag, CorrelationSeriesCollection value) {
			CorrelationSeries item = value.Add();
			item.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
			item.InputGate = this._Serializer.GetAttribute("G");
			item.Measurement = (this._Serializer.HasAttribute("M") ? this._Serializer.GetAttribute("M") : null);
			item.Scale = ScaleEnum(this._Serializer.GetAttribute("S"));
			this._Serializer.ReadStartElement(tag);
			item.Title = this.String("T");
			item.LineColor = ColorPattern(this.String("LineColor"));
			this._Serializer.ReadEndElement();
		}
		/// <summary>
		/// Child elements must appear in this order: A, AM, T, TM, TextM, CorrelationDataSets,
		/// CorrelationSeries, NormalizationReferenceIndex, XAxisLabel, YAxisMaximum, YAxisMinimum.
		/// String-based fields simply stay null when their element is absent, but the Int and
		/// Double fields need their elements because parsing a null string throws.
		/// </summary>
		private void CorrelationSheetItem(string tag, CorrelationSheetItem value) {
			value.CanonicalGeometry = this._Serializer.GetAttribute("E");
			value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
			this.CorrelationSheetItemEnum("U", value);
			this._Serializer.ReadStartElement(tag);
			// The clear delegate empties the collection before reading, so the result holds only
			// the document's entries.
			this.Element("A", value.Annotations, 
				"A", this.Annotation, a => { a.Clear(); });
			value.AxisFormat.Canonical = this.String("AM");
			value.Title = this.String("T");
			value.TitleFormat.Canonical = this.String("TM");
			value.TextFormat.Canonical = this.String("TextM");
			this.Element("CorrelationDataSets", value.CorrelationDataSets, 
				"DataSet", this.CorrelationDataSet, a => { a.Clear(); });
			this.Element("CorrelationSeries", value.CorrelationSeries, 
				"Series", this.CorrelationSeries, a => { a.Clear(); });
			value.NormalizationReferenceIndex = this.Int("NormalizationReferenceIndex");
			value.XAxisLabel = this.String("XAxisLabel");
			value.YAxisMaximum = Double("YAxisMaximum");
			value.YAxisMinimum = Double("YAxisMinimum");
			this._Serializer.ReadEndElement();
			if (this._Serializer.IncludeAppState == false) {
				value.IsSelected = false;
			}
		}
		/// <summary>
		/// Each character position sets one property: 0 chart type, 1 statistic, 2 normalization, 3
		/// Y-axis scale. A shorter label leaves the later properties untouched. For example, "BGRP"
		/// gives Bar, GeometricMean, ReferenceDataSet and Percent.
		/// </summary>
		private void CorrelationSheetItemEnum(string tag, CorrelationSheetItem value) {
			string label = this._Serializer.GetAttribute(tag);
			if (label.Length >= 1) {
				value.ChartType = ChartTypeEnum(label[0]);
			}
			if (label.Length >= 2) {
				value.CorrelationStatistic = CorrelationStatisticEnum(label[1]);
			}
			if (label.Length >= 3) {
				value.NormalizationMethod = NormalizationMethodEnum(label[2]);
			}
			if (label.Length >= 4) {
				value.YAxisScale = BinScaleEnum(label[3]);
			}
		}
		/// <summary>
		/// Any letter not listed falls back to ArithmeticMean.
		/// </summary>
		private static CorrelationStatistic CorrelationStatisticEnum(char value) {
			switch(value) {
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
		/// The column is created under its N name before the U codes are applied. SourceColumnIndex
		/// is read before SourceDataSetIndex, which is the document order, but the two are passed
		/// to SetSourceIndexes as data set first, then column.
		/// </summary>
		private void DataColumn(string tag, DataColumnList value) {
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
			int sourceColumnIndex = this.Int("SourceColumnIndex");
			int sourceDataSetIndex = this.Int("SourceDataSetIndex");
			item.SetSourceIndexes(sourceDataSetIndex, sourceColumnIndex);
			item.SetVoltage(this.Double("Voltage"));
			this._Serializer.ReadEndElement();
		}
		/// <summary>
		/// Position 0 sets the scale, 1 the signal measurement, 2 the source type and 3 the state.
		/// For example, "OAFV" gives Logarithmic, Area, Fluorescence, Visible. 'V' at position 1 is
		/// accepted and leaves SignalMeasurement unchanged, and 'D' at position 3 calls SetDisabled
		/// instead of assigning State.
		/// </summary>
		private void DataColumnEnum(string tag, DataColumn value) {
			string label = this._Serializer.GetAttribute(tag);
			if (label.Length >= 1) {
				switch(label[0]) {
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
			if (label.Length >= 2) {
				switch(label[1]) {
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
				case 'U':
					value.SignalMeasurement = SignalMeasurement.Unknown;
					break;
				case 'W':
					value.SignalMeasurement = SignalMeasurement.Width;
					break;
				}
			}
			if (label.Length >= 3) {
				switch(label[2]) {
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
			if (label.Length >= 4) {
				switch(label[3]) {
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
		private void DataSegmentListItem(string tag, DataSegmentList value) {
			int dataSetIndex = Int32.Parse(this._Serializer.GetAttribute("I"), CultureInfo.InvariantCulture);
			string description = this._Serializer.HasAttribute("T") ? this._Serializer.GetAttribute("T") : null;
			Guid container = System.Guid.Empty;
			if (_Serializer.HasAttribute("Session")) {
				container = new Guid(this._Serializer.GetAttribute("Session"));
			}
			FileCache cache = this._Serializer.Cache;
			if (container != System.Guid.Empty) {
				cache = FileCache.FindCache(container);
				if (cache == null) {
					throw new KaluzaException(ModelMessages.OriginalDataSetNotAvailable());
				}
			}
			FileCacheItem source = this._Serializer.Cache.AcquireCopy(cache.Find(this._Serializer.GetAttribute("N")));
			if (source == null) {
				throw new KaluzaException(ModelMessages.OriginalDataSetNotAvailable());
			}
			this._Serializer.AddCacheItem(source);
			DataSegment item = value.Add(description, source, dataSetIndex);
			// Bounds are cleared first, so after loading the segment holds only the Lower/Upper
			// pairs written in the document.
			item.ClearLowerBounds();
			item.ClearUpperBounds();
			// IsEmptyElement must be captured before ReadStartElement moves the cursor. A
			// self-closing segment has no children and no end tag, so reading either would fail.
			bool isEmptyElement = this._Serializer.IsEmptyElement;
			this._Serializer.ReadStartElement(tag);
			if (!isEmptyElement) {
				IntDoublePairs("Lower", item.SetLowerBound);
				IntDoublePairs("Upper", item.SetUpperBound);
				this._Serializer.ReadEndElement();
			}
		}
		/// <summary>
		/// K and N are taken from the container's attributes. The children follow in a fixed order:
		/// Columns, EngineID (only present with app state), Metadata, Pad, Segments,
		/// SignalPriority, SourceCompensation.
		/// </summary>
		private void DataSet(string tag, DataSet value) {
			value.DisplayFormula = this._Serializer.GetAttribute("K");
			value.Name = this._Serializer.GetAttribute("N");
			this._Serializer.ReadStartElement(tag);
			this.Element("Columns", value.Columns,
				"Column", this.DataColumn, a => { a.Clear(); });
			if (this._Serializer.IncludeAppState) {
				value.EngineID = this.NullableInt("EngineID");
			}
			this.Element("Metadata", value.Metadata,
				"Entry", this.MetadataCollectionItem, a => { a.Clear(); });
			value.Pad = this.NullableDouble("Pad");
			this.Element("Segments", value.Segments,
				"Segment", this.DataSegmentListItem, a => { a.Clear(); });
			// Each Signal holds one letter mapped by SignalMeasurementEnum, which throws on
			// unknown text. The collected priorities are applied in document order once the whole
			// list is read.
			List<SignalMeasurement> sp = new List<SignalMeasurement>();
			this._Serializer.ReadStartElement("SignalPriority");
			while (this._Serializer.IsStartElement("Signal")) {
				this._Serializer.ReadStartElement("Signal");
				sp.Add(SignalMeasurementEnum(this._Serializer.ReadString()));
				this._Serializer.ReadEndElement();
			}
			this._Serializer.ReadEndElement();
			value.SetSignalPriority(sp.ToArray());
			this.Element("SourceCompensation", value.SourceCompensation, this.Compensation);
			this._Serializer.ReadEndElement();
		}
		/// <summary>
		/// The attribute must be an integer in invariant culture; a missing or non-numeric value
		/// throws in Int32.Parse. The result is whatever DataSetRefs.Find returns for that index.
		/// </summary>
		private DataSetRef DataSetRef(string tag, Protocol protocol) {
			string dataSetIndex = this._Serializer.GetAttribute(tag);
			return protocol.DataSetRefs.Find(Int32.Parse(dataSetIndex, CultureInfo.InvariantCulture));
		}
		/// <summary>
		/// Parsed with the invariant culture, so the stored text does not depend on the machine's
		/// regional settings.
		/// </summary>
		private DateTime DateTime(string tag) {
			return System.DateTime.Parse(this.String(tag), CultureInfo.InvariantCulture);
		}
		private void DateTimeSheetItem(string tag, DateTimeSheetItem value) {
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
			if (this._Serializer.IncludeAppState == false) {
				value.IsSelected = false;
			}
		}
		/// <summary>
		/// Only the first character is used, and an unrecognised letter leaves DateTimeFormat
		/// unchanged.
		/// </summary>
		private void DateTimeSheetItemEnum(string tag, DateTimeSheetItem value) {
			string label = this._Serializer.GetAttribute(tag);
			if (label.Length >= 1) {
				switch(label[0]) {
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
		private decimal Decimal(string tag) {
			return decimal.Parse(this.String(tag), CultureInfo.InvariantCulture);
		}
		/// <summary>
		/// A detector with the same name already in the protocol is updated in place rather than
		/// added again; otherwise a new one is created with the ST source type. ST must be one of
		/// F, R, S, T or U, or SourceTypeEnum throws.
		/// </summary>
		private void Detector(string tag, Protocol value) {
			string name = this._Serializer.GetAttribute("N");
			SourceType type = SourceTypeEnum(this._Serializer.GetAttribute("ST"));
			Detector detector = value.Detectors[name];
			if (detector == null) {
				detector = value.AddDetector(name, type);
			}
			else {
				detector.SourceType = type;
			}
			this._Serializer.ReadStartElement(tag);
			detector.SetDescriptionCore(this.String("Description"));
			// Gain is parsed as decimal while Voltage is an int, so a fractional voltage in the
			// document throws.
			detector.Gain = this.Decimal("Gain");
			detector.Voltage = this.Int("Voltage");
			this._Serializer.ReadEndElement();
		}
		/// <summary>
		/// Children are read in sequence: Frozen (required), optional CompensatedDetectors, the AF
		/// and S containers, then optional Revision, AFVector, SpilloverMatrix and SpilloverMap.
		/// Invalidate is called whether or not runtime state was restored.
		/// </summary>
		private void DetectorCompensation(string tag, DetectorCompensation value) {
			this._Serializer.ReadStartElement(tag);
			if (this.Boolean("Frozen")) {
				value.Freeze();
			}
			if (this._Serializer.IsStartElement("CompensatedDetectors")) {
				// The size attribute fixes how many D children are read.
				int detectorCount = this.IntAttribute("size");
				string[] detectorNames = new string[detectorCount];
				this._Serializer.ReadStartElement("CompensatedDetectors");
				for(int index = 0; index < detectorCount; index++) {
					detectorNames[index] = this.String("D");
				}
				// A count of zero is taken to mean a self-closing element, which has no end tag to
				// consume.
				if (detectorCount > 0) {
					this._Serializer.ReadEndElement();
				}
				value.UpdateDetectors(detectorNames);
			}
			// Inside AF, DA holds the default autofluorescence as text, and each AV carries its
			// detector name D and value V as attributes. Only AV's start tag is consumed, so AV
			// elements are expected to be self-closing.
			this.Element("AF", TagHandler.Add("DA",
				defaultAF => value.DefaultAutofluorescence = this.Double(defaultAF)), TagHandler.Add("AV", autofluorescence => {
				string detectorName = this._Serializer.GetAttribute("D");
				double autofluorescenceValue = this.DoubleAttribute("V");
				this._Serializer.ReadStartElement("AV");
				value.Autofluorescence[detectorName] = autofluorescenceValue;
			}));
			// Each SV sets one spillover cell from source detector S to compensated detector C
			// with value V, and is expected to be self-closing like AV.
			this.Element("S", TagHandler.Add("SV", spillover => {
				string sourceDetected = this._Serializer.GetAttribute("S");
				string destinationDetected = this._Serializer.GetAttribute("C");
				double spilloverValue = this.DoubleAttribute("V");
				this._Serializer.ReadStartElement("SV");
				value.Spillover[sourceDetected, destinationDetected] = spilloverValue;
			}));
			int revision = 0;
			double[] autofluorescenceVector = null;
			double[,] spilloverMatrix = null;
			int[,] spilloverMap = null;
			// Revision stays 0 when its element is absent.
			if (this._Serializer.IsStartElement("Revision")) {
				revision = this.Int("Revision");
			}
			if (this._Serializer.IsStartElement("AFVector")) {
				int size = this.IntAttribute("size");
				autofluorescenceVector = new double[size];
				this._Serializer.ReadStartElement("AFVector");
				for(int row = 0; row < size; row++) {
					autofluorescenceVector[row] = this.Double("AV");
				}
				if (size > 0) {
					this._Serializer.ReadEndElement();
				}
			}
			if (this._Serializer.IsStartElement("SpilloverMatrix")) {
				int size = this.IntAttribute("size");
				// Values are read row by row. For size 2 the SV order is [0,0], [0,1], [1,0],
				// [1,1], which makes 4 elements.
				spilloverMatrix = new double[size, size];
				this._Serializer.ReadStartElement("SpilloverMatrix");
				for(int row = 0; row < size; row++) {
					for(int column = 0; column < size; column++) {
						spilloverMatrix[row, column] = this.Double("SV");
					}
				}
				if (size > 0) {
					this._Serializer.ReadEndElement();
				}
			}
			if (this._Serializer.IsStartElement("SpilloverMap")) {
				int size = this.IntAttribute("size");
				spilloverMap = new int[size, size];
				this._Serializer.ReadStartElement("SpilloverMap");
				for(int row = 0; row < size; row++) {
					for(int column = 0; column < size; column++) {
						spilloverMap[row, column] = this.Int("SM");
					}
				}
				if (size > 0) {
					this._Serializer.ReadEndElement();
				}
			}
			// Runtime state is restored only when all three arrays were present; otherwise only
			// the per-detector values loaded above apply.
			if ((autofluorescenceVector != null) && (spilloverMatrix != null) && (spilloverMap != null)) {
				value.UpdateRuntimeState(revision, autofluorescenceVector, spilloverMatrix, spilloverMap);
			}
			value.Invalidate();
			this._Serializer.ReadEndElement();
		}
		/// <summary>
		/// Parses the text content of a child element, whereas DoubleAttribute below parses an
		/// attribute of the current element.
		/// </summary>
		private double Double(string tag) {
			return double.Parse(this.String(tag), CultureInfo.InvariantCulture);
		}
		private double DoubleAttribute(string attributeName) {
			return double.Parse(this._Serializer.GetAttribute(attributeName), CultureInfo.InvariantCulture);
		}
		private static FlowRate FlowRateEnum(string label) {
			switch(label) {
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
		/// Resolves the four corner gates from the LL, LR, UL and UR attribute pairs. The 'as T'
		/// cast turns a gate of the wrong type into null, so a wrong type throws the same exception
		/// as a missing gate. The constraint element is consumed only after the action runs, and
		/// only its start tag, so it is expected to be self-closing.
		/// </summary>
		private void FourPartConstraint<T>(string tag, GateConstraintCollection value, Action<T, T, T, T> action) where T : Gate {
			GateList gates = value.Owner.Gates;
			DataSetRefCollection dataSetRefs = gates.Owner.DataSetRefs;
			T ll = FourPartMember("LLJ", "LLG", gates, dataSetRefs) as T;
			T lr = FourPartMember("LRJ", "LRG", gates, dataSetRefs) as T;
			T ul = FourPartMember("ULJ", "ULG", gates, dataSetRefs) as T;
			T ur = FourPartMember("URJ", "URG", gates, dataSetRefs) as T;
			if (ll == null) {
				throw new NotSupportedException("cannot find a valid lower left gate");
			}
			if (lr == null) {
				throw new NotSupportedException("cannot find a valid lower right gate");
			}
			if (ul == null) {
				throw new NotSupportedException("cannot find a valid upper left gate");
			}
			if (ur == null) {
				throw new NotSupportedException("cannot find a valid upper right gate");
			}
			action(ll, lr, ul, ur);
			this._Serializer.ReadStartElement(tag);
		}
		/// <summary>
		/// Returns null when either attribute is missing, when the data-set index does not parse,
		/// or when no DataSetRef has that index; only then does it look up the gate by name.
		/// </summary>
		private Gate FourPartMember(string ds, string name, GateList gates, DataSetRefCollection refs) {
			if (this._Serializer.HasAttribute(ds) == false) {
				return null;
			}
			if (this._Serializer.HasAttribute(name) == false) {
				return null;
			}
			string dataSetIndex = this._Serializer.GetAttribute(ds);
			string gateName = this._Serializer.GetAttribute(name);
			int inputIndex = 0;
			if (Invariant.TryParse(dataSetIndex, out inputIndex) == false) {
				return null;
			}
			DataSetRef dataSetRef = refs.Find(inputIndex);
			if (dataSetRef == null) {
				return null;
			}
			return gates.Find(dataSetRef, gateName);
		}
		/// <summary>
		/// When CreateAcquisitionSettings returns false, Reset is called on AcquisitionSettings
		/// before the document values are assigned. PS, F and FR are required, because their
		/// helpers throw on missing or unknown values.
		/// </summary>
		private void GalliosAcquisitionSettings(string tag, Protocol protocol) {
			if (protocol.CreateAcquisitionSettings() == false) {
				protocol.AcquisitionSettings.Reset();
			}
			GalliosAcquisitionSettings settings = protocol.AcquisitionSettings;
			settings.ParticleSize = ParticleSizeEnum(this._Serializer.GetAttribute("PS"));
			this.BitField("F", settings.BitField);
			settings.FlowRate = FlowRateEnum(this._Serializer.GetAttribute("FR"));
			this._Serializer.ReadStartElement(tag);
			settings.DiscriminatorDetectorName = this.String("DD");
			settings.DiscriminatorValue = this.Int("DV");
			// Each M child names a measurement that must already exist in the protocol;
			// MeasurementRef throws otherwise.
			this.Element("EM", settings, "M", this.MeasurementRef);
			settings.StopCount = this.Int("SC");
			// SG is optional, and GateRef returns null when it is absent.
			settings.StopGate = this.GateRef("SG", settings.Protocol);
			settings.StopTime = TimeSpan.Parse(this.String("ST"), CultureInfo.InvariantCulture);
			this._Serializer.ReadEndElement();
		}
		/// <summary>
		/// Length defaults to 1.0 and Angle to 0.0 when H or L is absent. A named measurement M
		/// must exist in the protocol of the owning gate's data set, or the call throws. Only the
		/// start tag is consumed, so each axis element is expected to be self-closing.
		/// </summary>
		private void GateAxis(string tag, GateAxisList value) {
			GateAxis axis = value.Add();
			axis.Length = 1.0;
			if (this._Serializer.HasAttribute("H")) {
				axis.Length = double.Parse(this._Serializer.GetAttribute("H"), CultureInfo.InvariantCulture);
			}
			axis.Angle = 0.0;
			if (this._Serializer.HasAttribute("L")) {
				axis.Angle = double.Parse(this._Serializer.GetAttribute("L"), CultureInfo.InvariantCulture);
			}
			if (this._Serializer.HasAttribute("M")) {
				string name = this._Serializer.GetAttribute("M");
				Measurement measurement = value.Owner.DataSetRef.Protocol.Measurements[name];
				if (measurement == null) {
					throw new NotSupportedException("cannot find measurement");
				}
				axis.Measurement = measurement;
			}
			if (this._Serializer.HasAttribute("S")) {
				axis.Scale = ScaleEnum(this._Serializer.GetAttribute("S"));
			}
			this._Serializer.ReadStartElement(tag);
		}
		/// <summary>
		/// Reads the text of the current Coefficient element after Element has consumed its start
		/// tag; the text must be an invariant-culture double.
		/// </summary>
		private void GateCoefficient(GateCoefficientList value) {
			value.Add(double.Parse(this._Serializer.ReadString(), CultureInfo.InvariantCulture));
		}
		/// <summary>
		/// Wraps one Coefficient element so that its start and end tags are handled around
		/// GateCoefficient.
		/// </summary>
		private void GateCoefficientListItem(string tag, GateCoefficientList value) {
			this.Element(tag, value, this.GateCoefficient);
		}
		/// <summary>
		/// Clears the collection first. Hinged, Linked and Quadrant children may appear in any mix
		/// and order, because Collection keeps dispatching until no handler matches.
		/// </summary>
		private void GateConstraints(string tag, GateConstraintCollection value) {
			value.Clear();
			this.Element(tag, TagHandler.Add("Hinged", this.HingedGateConstraint, value), TagHandler.Add("Linked", 
					this.LinkedGateConstraint, value), TagHandler.Add("Quadrant", this.QuadrantGateConstraint, value));
		}
		/// <summary>
		/// D picks the data set, or the protocol's default when absent. The add delegate creates
		/// the concrete gate type, C sets a colour pattern or marks the default colour, and F is
		/// required hex flags. L and Z default to 0.0. The input gate named by G and J is only
		/// recorded in input here and resolved later by Gates, because it may appear later in the
		/// list.
		/// </summary>
		private void Gate(string tag, GateList value, Func<DataSetRef, string, Gate> add, Dictionary<Gate, object[]> input, List<Gate> order) {
			DataSetRef dataSet = value.Owner.DataSetRefs.Default;
			if (this._Serializer.HasAttribute("D")) {
				dataSet = this.DataSetRef("D", value.Owner);
			}
			string name = this._Serializer.GetAttribute("N");
			Gate gate = add(dataSet, name);
			string color = null;
			if (this._Serializer.HasAttribute("C")) {
				color = this._Serializer.GetAttribute("C");
			}
			ColorPattern? data = NullableColorPattern(color);
			if (data.HasValue) {
				gate.Color = data.Value;
			}
			else {
				gate.IsDefaultColor = true;
			}
			gate.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
			string inputGateName = this._Serializer.HasAttribute("G") ? this._Serializer.GetAttribute("G") : null;
			string inputGateDataSetIndex = this._Serializer.HasAttribute("J") ? this._Serializer.GetAttribute("J") : null;
			gate.Angle = 0.0;
			if (this._Serializer.HasAttribute("L")) {
				gate.Angle = double.Parse(this._Serializer.GetAttribute("L"), CultureInfo.InvariantCulture);
			}
			this.GateEnum("U", gate);
			gate.Zoom = 0.0;
			if (this._Serializer.HasAttribute("Z")) {
				gate.Zoom = double.Parse(this._Serializer.GetAttribute("Z"), CultureInfo.InvariantCulture);
			}
			this._Serializer.ReadStartElement(tag);
			this.Element("A", gate.Axes,
				"A", this.GateAxis, a => { a.Clear(); });
			gate.Coefficients.Clear();
			// Coefficients is optional, and the list is cleared beforehand, so gates without it
			// end up with no coefficients.
			if (this._Serializer.IsStartElement("Coefficients")) {
				this.Element("Coefficients", gate.Coefficients,
					"Coefficient", this.GateCoefficientListItem);
			}
			if (this._Serializer.IncludeAppState) {
				gate.EngineID = this.NullableInt("EngineID");
			}
			// A missing ExpressionText becomes an empty string instead of null.
			gate.ExpressionText = this.String("ExpressionText") ?? string.Empty;
			gate.LabelOffset = this.GateOffset("LabelOffset");
			gate.Offset = this.GateOffset("Offset");
			gate.Points.Clear();
			this.Element("P", gate.Points, this.GatePointList);
			// An input gate is recorded only when both attributes exist and J parses as an
			// integer; otherwise InputGate is left unset.
			if ((inputGateName != null) && (inputGateDataSetIndex != null)) {
				int index = 0;
				if (Invariant.TryParse(inputGateDataSetIndex, out index) == true) {
					input[gate] = new object[] { inputGateName, index };
				}
			}
			// Records document order for the reordering pass in Gates.
			order.Add(gate);
			this._Serializer.ReadEndElement();
			if (this._Serializer.IncludeAppState == false) {
				gate.IsSelected = false;
			}
		}
		private void GateEnum(string tag, Gate value) {
			string label = this._Serializer.GetAttribute(tag);
			if (label.Length >= 1) {
				switch(label[0]) {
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
		/// Requires G and J to resolve to a gate. Any failure (missing attribute, bad index,
		/// unknown data set, no such gate) throws. Only the start tag is consumed, so history
		/// entries are expected to be self-closing.
		/// </summary>
		private void GateHistoryListItem(string tag, GateHistoryList value) {
			Gate gate = null;
			if (this._Serializer.HasAttribute("G") && this._Serializer.HasAttribute("J")) {
				string name = this._Serializer.GetAttribute("G");
				string dataSetIndex = this._Serializer.GetAttribute("J");
				int index = 0;
				if (Invariant.TryParse(dataSetIndex, out index)) {
					DataSetRef dataSetRef = value.Owner.DataSetRefs.Find(index);
					if (dataSetRef != null) {
						gate = value.Owner.Gates.Find(dataSetRef, name);
						this._Serializer.ReadStartElement(tag);
					}
				}
			}
			if (gate == null) {
				throw new NotSupportedException("cannot find a valid linked gate");
			}
			value.AddAtEnd(gate);
		}
		/// <summary>
		/// A missing element gives PointM.Default; otherwise the text is parsed as "x,y".
		/// </summary>
		private PointM GateOffset(string tag) {
			string data = this.String(tag);
			if (data == null) {
				return SELRODEX.Kaluza.Model.PointM.Default;
			}
			return this.PointM(data);
		}
		/// <summary>
		/// Each point is a self-closing P child whose O attribute holds "x,y". The outer container
		/// shares the tag P, but this loop runs after its start tag has already been consumed.
		/// </summary>
		private void GatePointList(GatePointList value) {
			while (this._Serializer.IsStartElement("P")) {
				string data = this._Serializer.GetAttribute("O");
				value.Add(this.PointM(data));
				this._Serializer.ReadStartElement("P");
			}
		}
		/// <summary>
		/// Returns null when the element is absent or J is not an integer. It throws only when the
		/// index parses but no gate matches.
		/// </summary>
		private Gate GateRef(string tag, Protocol protocol) {
			Gate data = null;
			if (this._Serializer.IsStartElement(tag)) {
				/* sic - <SG J> rather than <SG D> */
				string dataSetIndex = this._Serializer.GetAttribute("J");
				string name = this._Serializer.GetAttribute("G");
				this._Serializer.ReadStartElement(tag);
				int index;
				if (Invariant.TryParse(dataSetIndex, out index)) {
					data = protocol.Gates.Find(protocol.DataSetRefs.Find(index), name);
					if (data == null) {
						throw new NotSupportedException("gate not found");
					}
				}
			}
			return data;
		}
		/// <summary>
		/// Works in three passes. The first loads every gate, with its element letter choosing the
		/// gate type. The second resolves the recorded input gates, so a gate may reference one
		/// written later. The third reorders the gates to match the document. An input reference
		/// that cannot be resolved throws.
		/// </summary>
		private void Gates(string tag, GateList value) {
			Dictionary<Gate, object[]> input = new Dictionary<Gate, object[]>();
			List<Gate> order = new List<Gate>();
			value.Clear();
			this.Element(tag, TagHandler.Add("B",
				a => this.Gate(a, value, (d, n) => { return value.AddBooleanGate(d, n); }, input, order)), 
				TagHandler.Add("E", a => this.Gate(a, value, (d, n) => { return value.AddEllipticalGate(d, n); }, input, order)), 
				TagHandler.Add("L", a => this.Gate(a, value, (d, n) => { return value.AddLinearGate(d, n); }, input, order)), 
				TagHandler.Add("P", a => this.Gate(a, value, (d, n) => { return value.AddPolygonalGate(d, n); }, input, order)), 
				TagHandler.Add("F", a => this.Gate(a, value, (d, n) => { return value.AddRadarEllipticalGate(d, n); }, input, order)), 
				TagHandler.Add("Q", a => this.Gate(a, value, (d, n) => { return value.AddRadarPolygonalGate(d, n); }, input, order)), 
				TagHandler.Add("S", a => this.Gate(a, value, (d, n) => { return value.AddRadarRectangularGate(d, n); }, input, order)), 
				TagHandler.Add("R", a => this.Gate(a, value, (d, n) => { return value.AddRectangularGate(d, n); }, input, order))
			);
			foreach(KeyValuePair<Gate, object[]> item in input) {
				Gate gate = item.Key;
				object[] data = item.Value;
				if (data != null) {
					string name = (string)data[0];
					int dataSetIndex = (int)data[1];
					gate.InputGate = gate.Owner.Find(gate.Protocol.DataSetRefs.Find(dataSetIndex), name);
					if (gate.InputGate == null) {
						throw new NotSupportedException("input gate not found in collection");
					}
				}
			}
			// Moving each gate to the end of its data set in recorded order leaves gates g1, g2,
			// g3 in that same order, whatever positions the Add methods gave them.
			foreach(Gate gate in order) {
				value.MoveToEnd(gate.DataSetRef, value.IndexOf(gate));
			}
		}
		/// <summary>
		/// The element text must be in a format the Guid constructor accepts; a missing element
		/// passes null to it.
		/// </summary>
		private Guid Guid(string tag) {
			return new Guid(this.String(tag));
		}
		/// <summary>
		/// Hinged constraints accept only PolygonalGate corners; any other gate type is rejected by
		/// FourPartConstraint.
		/// </summary>
		private void HingedGateConstraint(string tag, GateConstraintCollection value) {
			this.FourPartConstraint<PolygonalGate>(tag, value, (ll, lr, ul, ur) => {
					value.AddHinged(ll, lr, ul, ur);
			});
		}
		/// <summary>
		/// D must resolve before PlotAxis runs, because the X axis checks its measurement against
		/// the protocol of value.DataSetRef. P holds the statistics flags in hex.
		/// </summary>
		private void HistogramPlotSheetItem(string tag, HistogramPlotSheetItem value) {
			value.CanonicalGeometry = this._Serializer.GetAttribute("E");
			value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
			value.DataSetRef = this.DataSetRef("D", value.Protocol);
			value.InputGate = this.InputGate("J", "G", value.Protocol);
			value.Statistics.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("P"), 16);
			this.HistogramPlotSheetItemEnum("U", value);
			this._Serializer.ReadStartElement(tag);
			this.Element("A", value.Annotations, 
				"A", this.Annotation, a => { a.Clear(); });
			value.AxisFormat.Canonical = this.String("AM");
			// Visible gates that cannot be resolved are skipped by PlotGateListItem instead of
			// throwing.
			this.Element("G", value.VisibleGates, "Gate", this.PlotGateListItem, a => { a.Clear(); });
			value.Title = this.String("T");
			value.TitleFormat.Canonical = this.String("TM");
			value.TextFormat.Canonical = this.String("TextM");
			this.PlotAxis("X", value.Axis, value.DataSetRef);
			value.YAxisMaximum = Double("YAxisMaximum");
			value.YAxisMinimum = Double("YAxisMinimum");
			this._Serializer.ReadEndElement();
			if (this._Serializer.IncludeAppState == false) {
				value.IsSelected = false;
			}
		}
		/// <summary>
		/// Position 0 sets the colour mode and position 1 the Y-axis scale. Both helpers fall back
		/// to defaults on unknown letters.
		/// </summary>
		private void HistogramPlotSheetItemEnum(string tag, HistogramPlotSheetItem value) {
			string label = this._Serializer.GetAttribute(tag);
			if (label.Length >= 1) {
				value.ColorMode = ColorModeEnum(label[0]);
			}
			if (label.Length >= 2) {
				value.YAxisScale = BinScaleEnum(label[1]);
			}
		}
		/// <summary>
		/// The Data element is optional; without it the item keeps whatever CacheItem it had.
		/// </summary>
		private void ImageSheetItem(string tag, ImageSheetItem value) {
			value.CanonicalGeometry = this._Serializer.GetAttribute("E");
			value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
			this.ImageSheetItemEnum("U", value);
			this._Serializer.ReadStartElement(tag);
			value.AxisFormat.Canonical = this.String("AM");
			value.Title = this.String("T");
			value.TitleFormat.Canonical = this.String("TM");
			value.TextFormat.Canonical = this.String("TextM");
			value.LastImportPath = this.String("LastImportPath");
			if (this._Serializer.IsStartElement("Data")) {
				this.Element("Data", value, this.ImageSheetItemData);
			}
			this._Serializer.ReadEndElement();
			if (this._Serializer.IncludeAppState == false) {
				value.IsSelected = false;
			}
		}
		/// <summary>
		/// Session and Name are child elements here, unlike the attributes used by
		/// DataSegmentListItem, and Session must come before Name. The same cache rule applies: a
		/// Session whose cache cannot be found throws, and the image is copied into the
		/// serializer's own cache and registered.
		/// </summary>
		private void ImageSheetItemData(ImageSheetItem value) {
			Guid session = System.Guid.Empty;
			if (this._Serializer.IsStartElement("Session")) {
				session = new Guid(this.String("Session"));
			}
			FileCache cache = this._Serializer.Cache;
			if (session != System.Guid.Empty) {
				cache = FileCache.FindCache(session);
				if (cache == null) {
					throw new KaluzaException(ModelMessages.OriginalImageNotAvailable());
				}
			}
			if (this._Serializer.IsStartElement("Name")) {
				value.CacheItem = this._Serializer.Cache.AcquireCopy(cache.Find(this.String("Name")));
				this._Serializer.AddCacheItem(value.CacheItem);
			}
		}
		/// <summary>
		/// Only 'F' and 'M' are recognised; anything else leaves FitStyle unchanged.
		/// </summary>
		private void ImageSheetItemEnum(string tag, ImageSheetItem value) {
			string label = this._Serializer.GetAttribute(tag);
			if (label.Length >= 1) {
				switch(label[0]) {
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
		/// Even and odd row colours become default patterns when their elements are absent. The
		/// rows are cleared before the Rows children are appended.
		/// </summary>
		private void InformationSheetItem(string tag, InformationSheetItem value) {
			value.CanonicalGeometry = this._Serializer.GetAttribute("E");
			value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
			this._Serializer.ReadStartElement(tag);
			value.AxisFormat.Canonical = this.String("AM");
			value.Title = this.String("T");
			value.TitleFormat.Canonical = this.String("TM");
			value.TextFormat.Canonical = this.String("TextM");
			value.EvenColor = ColorPattern(this.String("EvenColor"));
			value.OddColor = ColorPattern(this.String("OddColor"));
			this.Element("Rows", value, 
				"Row", this.InformationSheetItemRow, a => { a.Clear(); });
			this._Serializer.ReadEndElement();
			if (this._Serializer.IncludeAppState == false) {
				value.IsSelected = false;
			}
		}
		/// <summary>
		/// Label and Value are read completely before AddRow, so a row is added only after its
		/// element has been fully consumed.
		/// </summary>
		private void InformationSheetItemRow(string tag, InformationSheetItem item) {
			this._Serializer.ReadStartElement(tag);
			string label = this.String("Label");
			string data = this.String("Value");
			this._Serializer.ReadEndElement();
			item.AddRow(label, data);
		}
		/// <summary>
		/// Optional reference: it returns null when either attribute is missing or the index does
		/// not parse. Once the index parses, a missing gate throws.
		/// </summary>
		private Gate InputGate(string ds, string name, Protocol protocol) {
			Gate data = null;
			if (this._Serializer.HasAttribute(ds) && this._Serializer.HasAttribute(name)) {
				string dataSetIndex = this._Serializer.GetAttribute(ds);
				string gateName = this._Serializer.GetAttribute(name);
				int member = 0;
				if (Invariant.TryParse(dataSetIndex, out member)) {
					data = protocol.Gates.Find(protocol.DataSetRefs.Find(member), gateName);
					if (data == null) {
						throw new NotSupportedException("cannot find input gate");
					}
				}
			}
			return data;
		}
		private int Int(string tag) {
			return Int32.Parse(this.String(tag), CultureInfo.InvariantCulture);
		}
		private int IntAttribute(string attributeName) {
			return Int32.Parse(this._Serializer.GetAttribute(attributeName), CultureInfo.InvariantCulture);
		}
		/// <summary>
		/// The container is optional. Each A child carries an integer index in attribute B and a
		/// double as text. For example, &lt;A B="2"&gt;0.5&lt;/A&gt; calls set(2, 0.5). Double("A")
		/// consumes the whole child.
		/// </summary>
		private void IntDoublePairs(string tag, Action<int, double> set) {
			if (this._Serializer.IsStartElement(tag) == false) {
				return;
			}
			bool isEmptyElement = this._Serializer.IsEmptyElement;
			this._Serializer.ReadStartElement(tag);
			if (!isEmptyElement) {
				while (this._Serializer.IsStartElement("A")) {
					int index = this._Serializer.GetIntAttribute("B");
					set(index, Double("A"));
				};
				this._Serializer.ReadEndElement();
			}
		}
		/// <summary>
		/// Collection invokes this only when the cursor is on tag, so the attributes DR and OFF are
		/// read from it. AdvanceElement then steps past the element whether it is self-closing or
		/// not.
		/// </summary>
		private void LinearScaleCoefficients(string tag, Measurement value) {
			if (this._Serializer.IsStartElement(tag) == true) {
				double DR = this.DoubleAttribute("DR");
				double OFF = this.DoubleAttribute("OFF");
				LoadUtilities.LoadLinearCoefficients(value, DR, OFF);
			}
			this.AdvanceElement(tag);
		}
		/// <summary>
		/// At least two gates are needed. The first two create the constraint and each further gate
		/// is linked in document order, so five gates give one creation and three Link calls.
		/// </summary>
		private void LinkedGateConstraint(string tag, GateConstraintCollection value) {
			List<Gate> gates = new List<Gate>();
			this.Element(tag, TagHandler.Add("Gate", a => {
					gates.Add(this.LinkedGateMember(a, value));
			}));
			if (gates.Count < 2) {
				throw new NotSupportedException("linked gate constraint must contain at least two gates");
			}
			LinkedGateConstraint item = value.AddLinkedGateConstraint(gates[0], gates[1]);
			for(int index = 2; index < gates.Count; index++) {
				item.Link(gates[index]);
			}
		}
		/// <summary>
		/// Throws unless G and J resolve to an existing data set. Each Gate element is consumed by
		/// its start tag only, so it is expected to be self-closing.
		/// </summary>
		private Gate LinkedGateMember(string tag, GateConstraintCollection value) {
			if (this._Serializer.HasAttribute("G") && this._Serializer.HasAttribute("J")) {
				string name = this._Serializer.GetAttribute("G");
				string dataSetIndex = this._Serializer.GetAttribute("J");
				int index = 0;
				if (Invariant.TryParse(dataSetIndex, out index)) {
					DataSetRef dataSetRef = value.Owner.DataSetRefs.Find(index);
					if (dataSetRef != null) {
						Gate gate = value.Owner.Gates.Find(dataSetRef, name);
						this._Serializer.ReadStartElement(tag);
						return gate;
					}
				}
			}
			throw new NotSupportedException("cannot find a valid linked gate");
		}
		/// <summary>
		/// Same pattern as LinkedGateConstraint, but the members are sheet-item nodes found by
		/// numeric id.
		/// </summary>
		private void LinkedSheetItemConstraint(string tag, SheetItemConstraintCollection value) {
			List<SheetItem> items = new List<SheetItem>();
			this.Element(tag, TagHandler.Add("Node", a => {
					items.Add(this.LinkedSheetItemMember(a, value));
			}));
			if (items.Count < 2) {
				throw new NotSupportedException("linked sheet item constraint must contain at least two sheet items");
			}
			LinkedSheetItemConstraint item = value.AddLinkedSheetItemConstraint(items[0], items[1]);
			for(int index = 2; index < items.Count; index++) {
				item.Link(items[index]);
			}
		}
		/// <summary>
		/// Int(tag) consumes the Node element itself; its text is the node id looked up across all
		/// sheets.
		/// </summary>
		private SheetItem LinkedSheetItemMember(string tag, SheetItemConstraintCollection value) {
			int id = this.Int(tag);
			SheetItemNode node = value.Owner.Sheets.FindNode(id);
			if (node == null) {
				throw new NotSupportedException("cannot find node");
			}
			return node.Item;
		}
		/// <summary>
		/// Reads attributes D and DR; Logicle below also needs W.
		/// </summary>
		private void LogarithmicScaleCoefficients(string tag, Measurement value) {
			if (this._Serializer.IsStartElement(tag) == true) {
				double D = this.DoubleAttribute("D");
				double DR = this.DoubleAttribute("DR");
				LoadUtilities.LoadLogCoefficients(value, D, DR);
			}
			this.AdvanceElement(tag);
		}
		private void LogicleScaleCoefficients(string tag, Measurement value) {
			if (this._Serializer.IsStartElement(tag) == true) {
				double D = this.DoubleAttribute("D");
				double DR = this.DoubleAttribute("DR");
				double W = this.DoubleAttribute("W");
				LoadUtilities.LoadLogicleCoefficients(value, D, DR, W);
			}
			this.AdvanceElement(tag);
		}
		/// <summary>
		/// Like Detector, an existing measurement with the same name is updated rather than
		/// duplicated. T must be one of A, H, T, U or W, or SignalMeasurementEnum throws.
		/// Transforms may contain any mix of the three transform kinds.
		/// </summary>
		private void Measurement(string tag, Protocol value) {
			string name = this._Serializer.GetAttribute("N");
			SignalMeasurement type = SignalMeasurementEnum(this._Serializer.GetAttribute("T"));
			Measurement measurement = value.Measurements[name];
			if (measurement == null) {
				measurement = value._AddMeasurement(name, type);
			}
			else {
				measurement.MeasurementType = type;
			}
			this._Serializer.ReadStartElement(tag);
			measurement.SetDescriptionCore(this.String("Description"));
			measurement.DetectorName = this.String("Detector");
			measurement.ID = this.Int("ID");
			measurement.Range = this.Double("Range");
			this.Element("Transforms", TagHandler.Add("LinearTransform",
					this.LinearScaleCoefficients, measurement), 
				TagHandler.Add("LogTransform",
					this.LogarithmicScaleCoefficients, measurement),
				TagHandler.Add("LogicleTransform",
					this.LogicleScaleCoefficients, measurement)
			);
			this._Serializer.ReadEndElement();
		}
		/// <summary>
		/// The start tag is consumed before the existence check, so the cursor has already moved
		/// past the element when the exception is thrown.
		/// </summary>
		private void MeasurementRef(string tag, GalliosAcquisitionSettings value) {
			string name = this._Serializer.GetAttribute("N");
			Measurement m = value.Protocol.Measurements[name];
			this._Serializer.ReadStartElement(tag);
			if (m == null) {
				throw new NotSupportedException("Enabled measurement not defined in the protocol.");
			}
			value.AddEnabledMeasurement(m);
		}
		/// <summary>
		/// Key must come before Value inside each Entry; a missing element passes null for that
		/// part.
		/// </summary>
		private void Metadata(MetadataCollection value) {
			string key = this.String("Key");
			string data = this.String("Value");
			value[key] = data;
		}
		private void MetadataCollectionItem(string tag, MetadataCollection value) {
			this.Element(tag, value, this.Metadata);
		}
		/// <summary>
		/// Unknown letters fall back to None.
		/// </summary>
		private static CorrelationNormalizationMethod NormalizationMethodEnum(char value) {
			switch(value) {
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
		/// The first character selects the pattern and the rest is the colour in hex. For example,
		/// "H80FF" gives Hatch with colour 33023, and a lone "S" gives Solid with colour 0. An
		/// unknown first letter throws, while null or empty returns null.
		/// </summary>
		private static ColorPattern? NullableColorPattern(string value) {
			if (string.IsNullOrEmpty(value)) {
				return null;
			}
			Pattern pattern;
			switch(value[0]) {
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
			return new ColorPattern {
				Color = color, Pattern = pattern
			};
		}
		/// <summary>
		/// Both an absent element (null) and a self-closing one (empty string) give null; only
		/// non-empty text is parsed.
		/// </summary>
		private double? NullableDouble(string tag) {
			string data = this.String(tag);
			if (string.IsNullOrEmpty(data) == false) {
				return double.Parse(data, CultureInfo.InvariantCulture);
			}
			return null;
		}
		private int? NullableInt(string tag) {
			string data = this.String(tag);
			if (string.IsNullOrEmpty(data) == false) {
				return Int32.Parse(data, CultureInfo.InvariantCulture);
			}
			return null;
		}
		/// <summary>
		/// D resolves through item.Protocol while the input gate resolves through value.Protocol. A
		/// named measurement M must exist in the data set's protocol, and S is required.
		/// </summary>
		private void OverlayLayer(string tag, OverlayLayerCollection value) {
			OverlayLayer item = value.Add();
			item.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
			item.DataSetRef = this.DataSetRef("D", item.Protocol);
			item.InputGate = this.InputGate("J", "G", value.Protocol);
			Measurement measurementValue = null;
			if (this._Serializer.HasAttribute("M")) {
				string measurement = this._Serializer.GetAttribute("M");
				measurementValue = item.DataSetRef.Protocol.Measurements[measurement];
				if (measurementValue == null) {
					throw new NotSupportedException("cannot find measurement");
				}
			}
			item.Measurement = measurementValue;
			item.Scale = ScaleEnum(this._Serializer.GetAttribute("S"));
			this._Serializer.ReadStartElement(tag);
			item.Title = this.String("T");
			item.FillColor = ColorPattern(this.String("FillColor"));
			this._Serializer.ReadEndElement();
		}
		/// <summary>
		/// The marker is created under its N name. LabelOffset is parsed as "x,y", and X0, X1 and Y
		/// are required doubles.
		/// </summary>
		private void OverlayMarker(string tag, OverlayMarkerCollection value) {
			string name = this._Serializer.GetAttribute("N");
			OverlayMarker item = value.Add(name);
			item.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
			this._Serializer.ReadStartElement(tag);
			item.LabelOffset = this.Point("LabelOffset");
			item.X0 = Double("X0");
			item.X1 = Double("X1");
			item.Y = Double("Y");
			this._Serializer.ReadEndElement();
			if (this._Serializer.IncludeAppState == false) {
				item.IsSelected = false;
			}
		}
		/// <summary>
		/// P and R hold two separate sets of statistics flags in hex. Alpha must fit in a byte
		/// (0–255), or Byte throws.
		/// </summary>
		private void OverlaySheetItem(string tag, OverlaySheetItem value) {
			value.CanonicalGeometry = this._Serializer.GetAttribute("E");
			value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
			value.Statistics.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("P"), 16);
			value.ScaleStatistics.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("R"), 16);
			this.OverlaySheetItemEnum("U", value);
			this._Serializer.ReadStartElement(tag);
			this.Element("A", value.Annotations, 
				"A", this.Annotation, a => { a.Clear(); });
			value.AxisFormat.Canonical = this.String("AM");
			value.Title = this.String("T");
			value.TitleFormat.Canonical = this.String("TM");
			value.TextFormat.Canonical = this.String("TextM");
			value.Alpha = this.Byte("Alpha");
			this.Element("Markers", value.Markers, 
				"Marker", this.OverlayMarker, a => { a.Clear(); });
			this.Element("OverlayLayers", value.OverlayLayers, 
				"Layer", this.OverlayLayer, a => { a.Clear(); });
			value.XAxisLabel = this.String("XAxisLabel");
			value.YAxisMaximum = Double("YAxisMaximum");
			value.YAxisMinimum = Double("YAxisMinimum");
			this._Serializer.ReadEndElement();
			if (this._Serializer.IncludeAppState == false) {
				value.IsSelected = false;
			}
		}
		/// <summary>
		/// Only the first character is used: the Y-axis scale, falling back to Count.
		/// </summary>
		private void OverlaySheetItemEnum(string tag, OverlaySheetItem value) {
			string label = this._Serializer.GetAttribute(tag);
			if (label.Length >= 1) {
				value.YAxisScale = BinScaleEnum(label[0]);
			}
		}
		private void PageNumberSheetItem(string tag, PageNumberSheetItem value) {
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
			if (this._Serializer.IncludeAppState == false) {
				value.IsSelected = false;
			}
		}
		/// <summary>
		/// Recognises C, L and S; other letters leave PageNumberFormat unchanged.
		/// </summary>
		private void PageNumberSheetItemEnum(string tag, PageNumberSheetItem value) {
			string label = this._Serializer.GetAttribute(tag);
			if (label.Length >= 1) {
				switch(label[0]) {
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
		/// F, R and S are required. A named measurement M must exist in the protocol of dataSet, or
		/// of the axis owner when dataSet is null, but only its name is stored.
		/// </summary>
		private void PlotAxis(string tag, IPlotAxis value, DataSetRef dataSet) {
			value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
			value.Statistics.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("R"), 16);
			value.Scale = ScaleEnum(this._Serializer.GetAttribute("S"));
			if (this._Serializer.HasAttribute("M")) {
				string measurement = this._Serializer.GetAttribute("M");
				Measurement data = null;
				if (dataSet != null) {
					data = dataSet.Protocol.Measurements[measurement];
				}
				else {
					data = value.Owner.Protocol.Measurements[measurement];
				}
				if (data == null) {
					throw new NotSupportedException("cannot find measurement");
				}
				value.MeasurementName = measurement;
			}
			// W holds "min;max". For example, "0;1024" sets Minimum 0 and Maximum 1024, while a
			// single value sets only Minimum. An empty W makes double.Parse throw.
			string label = this._Serializer.GetAttribute("W");
			string[] values = label.Split(new char[] { ';' });
			if (values.Length >= 1) {
				value.Minimum = double.Parse(values[0], CultureInfo.InvariantCulture);
			}
			if (values.Length >= 2) {
				value.Maximum = double.Parse(values[1], CultureInfo.InvariantCulture);
			}
			// String(tag) consumes the axis element itself, and its text becomes the axis label.
			value.Label = this.String(tag);
		}
		/// <summary>
		/// A reference that cannot be resolved is skipped without error, unlike InputGate, which
		/// throws. The start tag is consumed in every case, so entries are expected to be
		/// self-closing.
		/// </summary>
		private void PlotGateListItem(string tag, IPlotGateList value) {
			Gate gate = null;
			if (this._Serializer.HasAttribute("J") && this._Serializer.HasAttribute("G")) {
				string dataSetIndex = this._Serializer.GetAttribute("J");
				string name = this._Serializer.GetAttribute("G");
				int index = 0;
				if (Invariant.TryParse(dataSetIndex, out index)) {
					gate = value.Protocol.Gates.Find(value.Protocol.DataSetRefs.Find(index), name);
					if (gate != null) {
						value.Add(gate);
					}
				}
			}
			this._Serializer.ReadStartElement(tag);
		}
		/// <summary>
		/// The anchor and maximized node ids are kept only when application state was saved; -1
		/// marks "none". Z is clamped by Zoom.
		/// </summary>
		private void PlotSheet(string tag, SheetList value) {
			int id = _Serializer.GetIntAttribute("I");
			string name = _Serializer.GetAttribute("N");
			var sheet = value.AddNewPlotSheet(id, name);
			int anchorNodeId = this._Serializer.IncludeAppState && this._Serializer.HasAttribute("A") 
				? this._Serializer.GetIntAttribute("A") 
				: -1;
			this.PlotSheetEnum("U", sheet);
			int zoom = this._Serializer.GetIntAttribute("Z");
			int maximizedNodeId = this._Serializer.IncludeAppState && this._Serializer.HasAttribute("MaximizedNode")
				? this._Serializer.GetIntAttribute("MaximizedNode") 
				: -1;
			
			var isEmptyElement = this._Serializer.IsEmptyElement;
			this._Serializer.ReadStartElement(tag);
			Zoom(sheet, zoom);
			if (!isEmptyElement) {
				sheet.ScrollPosition = this.Point("ScrollPosition");
				this.Collection(TagHandler.Add("Node", a => this.SheetItemNode(a, sheet, b => sheet.AppendNode(b))));
				this._Serializer.ReadEndElement();
			}
			// Anchor and maximized nodes are resolved after all nodes have been appended, because
			// FindNode can only return nodes already in the sheet.
			if (anchorNodeId >= 0) {
				sheet.AnchorPoint = sheet.FindNode(anchorNodeId);
			}
			if (maximizedNodeId >= 0) {
				sheet.MaximizedNode = sheet.FindNode(maximizedNodeId);
			}
		}
		/// <summary>
		/// Recognises D and F only; other letters leave GroupingMode unchanged.
		/// </summary>
		private void PlotSheetEnum(string tag, PlotSheet value) {
			string label = this._Serializer.GetAttribute(tag);
			if (label.Length >= 1) {
				switch(label[0]) {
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
		/// The split is capped at three parts, so exactly one comma is required. "1.5,-2" gives
		/// (1.5, -2), while "1,2,3" or "7" gives PointM.Default.
		/// </summary>
		private PointM PointM(string value) {
			string[] data = value.Split(new char[] { ',' }, 3);
			if (data.Length == 2) {
				return new PointM(double.Parse(data[0], CultureInfo.InvariantCulture), double.Parse(data[1], CultureInfo.InvariantCulture));
			}
			return SELRODEX.Kaluza.Model.PointM.Default;
		}
		private PointM Point(string tag) {
			string data = this.String(tag);
			return this.PointM(data);
		}
		/// <summary>
		/// Gates load before constraints, history and sheets, because those resolve gates by name.
		/// Sheets load before SheetItemConstraints, because those resolve nodes by id.
		/// UpdateMeasurements runs after the end tag.
		/// </summary>
		private void Protocol(string tag, Protocol value) {
			value.Version = this._Serializer.Version;
			// The scale mode is set to Legacy before any measurement or transform is read.
			LoadUtilities.SetProtocolMode(value, ScaleModeType.Legacy);
			value.Name = this._Serializer.GetAttribute("N");
			this._Serializer.ReadStartElement(tag);
			this.Element("Detectors", TagHandler.Add("Detector", this.Detector, value));
			this.Element("Measurements", TagHandler.Add("Measurement", this.Measurement, value));
			value.LinkIdentifier = this.String("LinkIdentifier");
			value.DefaultEventColor = ColorPattern(this.String("DefaultEventColor"));
			// Read only to move the cursor past this element; its value is not used.
			this.String("IsCompensationLinked");
			this.Gates("Gates", value.Gates);
			this.GateConstraints("GateConstraints", value.GateConstraints);
			this.Element("GateHistory", value.GateHistory,
				"Gate", this.GateHistoryListItem, a => { a.Clear(); });
			this.SheetList("Sheets", value.Sheets);
			this.SheetItemConstraintCollection("SheetItemConstraints", value.SheetItemConstraints);
			this.DetectorCompensation("Compensation", value.Compensation);
			// Galios specific...
			if (this._Serializer.IsStartElement("AcquisitionSettings")) {
				this.GalliosAcquisitionSettings("AcquisitionSettings", value);
			}
			else if (value.AcquisitionSettings != null) {
				foreach(Measurement m in value.Measurements) {
					value.AcquisitionSettings.AddEnabledMeasurement(m);
				}
			}
			this._Serializer.ReadEndElement();
			value.UpdateMeasurements();
		}
		private void QuadrantGateConstraint(string tag, GateConstraintCollection value) {
			this.FourPartConstraint<RectangularGate>(tag, value, (ll, lr, ul, ur) => {
					value.AddQuadrant(ll, lr, ul, ur);
			});
		}
		/// <summary>
		/// M must name a measurement of the owning plot's data-set protocol. S, H and L are
		/// required, and the children IsAnimating and Label follow in that order.
		/// </summary>
		private void RadarPlotAxis(string tag, RadarPlotAxisCollection value) {
			string measurement = this._Serializer.GetAttribute("M");
			Measurement data = value.Owner.DataSetRef.Protocol.Measurements[measurement];
			if (data == null) {
				throw new NotSupportedException("cannot find measurement");
			}
			Scale scale = ScaleEnum(this._Serializer.GetAttribute("S"));
			RadarPlotAxis item = value.Add(data, scale);
			item.Length = double.Parse(this._Serializer.GetAttribute("H"), CultureInfo.InvariantCulture);
			item.Angle = double.Parse(this._Serializer.GetAttribute("L"), CultureInfo.InvariantCulture);
			this._Serializer.ReadStartElement(tag);
			item.IsAnimating = this.Boolean("IsAnimating");
			item.Label = this.String("Label");
			this._Serializer.ReadEndElement();
		}
		/// <summary>
		/// Unlike the other plot items, Z is required here and parsed as a double.
		/// </summary>
		private void RadarPlotSheetItem(string tag, RadarPlotSheetItem value) {
			value.CanonicalGeometry = this._Serializer.GetAttribute("E");
			value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
			value.DataSetRef = this.DataSetRef("D", value.Protocol);
			value.InputGate = this.InputGate("J", "G", value.Protocol);
			value.Statistics.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("P"), 16);
			this.RadarPlotSheetItemEnum("U", value);
			value.Zoom = double.Parse(this._Serializer.GetAttribute("Z"), CultureInfo.InvariantCulture);
			this._Serializer.ReadStartElement(tag);
			this.Element("A", value.Annotations, 
				"A", this.Annotation, a => { a.Clear(); });
			value.AxisFormat.Canonical = this.String("AM");
			this.Element("G", value.VisibleGates, "Gate", this.PlotGateListItem, a => { a.Clear(); });
			value.Title = this.String("T");
			value.TitleFormat.Canonical = this.String("TM");
			value.TextFormat.Canonical = this.String("TextM");
			value.AnimationRate = Double("AnimationRate");
			this.Element("Axes", value.Axes, 
				"Axis", this.RadarPlotAxis, a => { a.Clear(); });
			value.Origin = this.Point("Origin");
			this._Serializer.ReadEndElement();
			if (this._Serializer.IncludeAppState == false) {
				value.IsSelected = false;
			}
		}
		/// <summary>
		/// Position 0 sets the colour mode and position 1 the image size, using '7', '8', '9', 'A'
		/// and 'B'. Unrecognised characters leave the property unchanged.
		/// </summary>
		private void RadarPlotSheetItemEnum(string tag, RadarPlotSheetItem value) {
			string label = this._Serializer.GetAttribute(tag);
			if (label.Length >= 1) {
				switch(label[0]) {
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
			if (label.Length >= 2) {
				switch(label[1]) {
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
		/// Like PlotSheet but without a maximized node. For a non-empty element the page layout
		/// fields come first in fixed order, followed by Node and MasterNode children in any mix.
		/// </summary>
		private void ReportSheet(string tag, SheetList value) {
			int id = this._Serializer.GetIntAttribute("I");
			string name = this._Serializer.GetAttribute("N");
			ReportSheet sheet = value.AddNewReportSheet(id, name);
			int anchorNodeId = this._Serializer.IncludeAppState && this._Serializer.HasAttribute("A") 
				? this._Serializer.GetIntAttribute("A") 
				: -1;
			this.ReportSheetEnum("U", sheet);
			int zoom = this._Serializer.GetIntAttribute("Z");
			var isEmptyElement = this._Serializer.IsEmptyElement;
			this._Serializer.ReadStartElement(tag);
			Zoom(sheet, zoom);
			if (!isEmptyElement) {
				sheet.BottomMargin = this.Double("BottomMargin");
				sheet.LeftMargin = this.Double("LeftMargin");
				sheet.PageSize = this.SizeM("PageSize");
				sheet.RightMargin = this.Double("RightMargin");
				sheet.ScrollPosition = this.Point("ScrollPosition");
				sheet.ShowGrid = this.Boolean("ShowGrid");
				sheet.TopMargin = this.Double("TopMargin");
				this.Collection(
					TagHandler.Add("Node", a => 
							this.SheetItemNode(a, sheet, b => sheet.AppendNode(b))),
					TagHandler.Add("MasterNode", a =>
							this.SheetItemNode(a, sheet, b => sheet.AppendMasterNode(b)))
				);
				this._Serializer.ReadEndElement();
			}
			if (anchorNodeId >= 0) {
				sheet.AnchorPoint = sheet.FindNode(anchorNodeId);
			}
		}
		/// <summary>
		/// Recognises L and P only; other letters leave PageOrientation unchanged.
		/// </summary>
		private void ReportSheetEnum(string tag, ReportSheet value) {
			string label = this._Serializer.GetAttribute(tag);
			if (label.Length >= 1) {
				switch(label[0]) {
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
		/// Both "C" and "U" map to Logicle. Any other label, including null, reaches the throw.
		/// </summary>
		private static Scale ScaleEnum(string label) {
			switch(label) {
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
		/// Colour bands are read first and replaced wholesale. D must resolve before the two
		/// PlotAxis calls, which check measurements against that data set's protocol.
		/// </summary>
		private void ScatterPlotSheetItem(string tag, ScatterPlotSheetItem value) {
			this.ColorBandList("B", value.ColorBands);
			value.DataSetRef = this.DataSetRef("D", value.Protocol);
			value.CanonicalGeometry = this._Serializer.GetAttribute("E");
			value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
			value.InputGate = this.InputGate("J", "G", value.Protocol);
			value.Statistics.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("P"), 16);
			this.ScatterPlotSheetItemEnum("U", value);
			this._Serializer.ReadStartElement(tag);
			this.Element("A", value.Annotations,
				"A", this.Annotation, a => { a.Clear(); });
			value.AxisFormat.Canonical = this.String("AM");
			this.Element("G", value.VisibleGates, "Gate", this.PlotGateListItem, a => { a.Clear(); });
			value.Title = this.String("T");
			value.TitleFormat.Canonical = this.String("TM");
			value.TextFormat.Canonical = this.String("TextM");
			this.PlotAxis("X", value.XAxis, value.DataSetRef);
			this.PlotAxis("Y", value.YAxis, value.DataSetRef);
			this._Serializer.ReadEndElement();
			if (this._Serializer.IncludeAppState == false) {
				value.IsSelected = false;
			}
		}
		/// <summary>
		/// Position 0 sets the colour mode, 1 the event display mode and 2 the image size; unknown
		/// characters leave the property unchanged.
		/// </summary>
		private void ScatterPlotSheetItemEnum(string tag, ScatterPlotSheetItem value) {
			string label = this._Serializer.GetAttribute(tag);
			if (label.Length >= 1) {
				switch(label[0]) {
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
			if (label.Length >= 2) {
				switch(label[1]) {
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
			if (label.Length >= 3) {
				switch(label[2]) {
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
		/// Clears the collection first; only Linked children are recognised.
		/// </summary>
		private void SheetItemConstraintCollection(string tag, SheetItemConstraintCollection value) {
			value.Clear();
			this.Element(tag, TagHandler.Add("Linked", this.LinkedSheetItemConstraint, value));
		}
		/// <summary>
		/// The node is appended with a TextSheetItem, and its Item is replaced before that item's
		/// reader runs. Readers such as HistogramPlotSheetItem use value.Protocol while loading,
		/// and they do so only after the item is assigned to the already-appended node. The child
		/// element letter selects the item type; any other letter throws.
		/// </summary>
		private void SheetItemNode(string tag, Sheet sheet, Action<SheetItemNode> append) {
			int id = this._Serializer.GetIntAttribute("I");
			this._Serializer.ReadStartElement(tag);
			SheetItemNode node = new SheetItemNode(sheet, id, new TextSheetItem());
			append(node);
			if (this._Serializer.IsStartElement("C")) {
				node.Item = new CorrelationSheetItem();
				this.CorrelationSheetItem("C", (CorrelationSheetItem)node.Item);
			}
			else if (this._Serializer.IsStartElement("D")) {
				node.Item = new DateTimeSheetItem();
				this.DateTimeSheetItem("D", (DateTimeSheetItem)node.Item);
			}
			else if (this._Serializer.IsStartElement("H")) {
				node.Item = new HistogramPlotSheetItem();
				this.HistogramPlotSheetItem("H", (HistogramPlotSheetItem)node.Item);
			}
			else if (this._Serializer.IsStartElement("M")) {
				node.Item = new ImageSheetItem();
				this.ImageSheetItem("M", (ImageSheetItem)node.Item);
			}
			else if (this._Serializer.IsStartElement("N")) {
				node.Item = new InformationSheetItem();
				this.InformationSheetItem("N", (InformationSheetItem)node.Item);
			}
			else if (this._Serializer.IsStartElement("O")) {
				node.Item = new OverlaySheetItem();
				this.OverlaySheetItem("O", (OverlaySheetItem)node.Item);
			}
			else if (this._Serializer.IsStartElement("P")) {
				node.Item = new PageNumberSheetItem();
				this.PageNumberSheetItem("P", (PageNumberSheetItem)node.Item);
			}
			else if (this._Serializer.IsStartElement("R")) {
				node.Item = new RadarPlotSheetItem();
				this.RadarPlotSheetItem("R", (RadarPlotSheetItem)node.Item);
			}
			else if (this._Serializer.IsStartElement("S")) {
				node.Item = new ScatterPlotSheetItem();
				this.ScatterPlotSheetItem("S", (ScatterPlotSheetItem)node.Item);
			}
			else if (this._Serializer.IsStartElement("T")) {
				node.Item = new StatisticsSheetItem();
				this.StatisticsSheetItem("T", (StatisticsSheetItem)node.Item);
			}
			else if (this._Serializer.IsStartElement("X")) {
				node.Item = new TextSheetItem();
				this.TextSheetItem("X", (TextSheetItem)node.Item);
			}
			else if (this._Serializer.IsStartElement("E")) {
				node.Item = new TreePlotSheetItem();
				this.TreePlotSheetItem("E", (TreePlotSheetItem)node.Item);
			}
			else {
				throw new NotSupportedException();
			}
			this._Serializer.ReadEndElement();
		}
		/// <summary>
		/// NextID is required. SelectedSheet is resolved only after every sheet has loaded, and
		/// stays unset when absent.
		/// </summary>
		private void SheetList(string tag, SheetList value) {
			value._NextID = this._Serializer.GetIntAttribute("NextID");
			int selectedSheetId = this._Serializer.HasAttribute("SelectedSheet") 
				? this._Serializer.GetIntAttribute("SelectedSheet") 
				: -1;
			this.Element(tag,
				TagHandler.Add("PlotSheet", this.PlotSheet, value), 
				TagHandler.Add("ReportSheet", this.ReportSheet, value)
			);
			if (selectedSheetId >= 0) {
				value.SelectedSheet = value.FindSheet(selectedSheetId);
			}
		}
		/// <summary>
		/// Matches whole strings; unlike the character codes in DataColumnEnum, "V" and unknown
		/// text throw here.
		/// </summary>
		private static SignalMeasurement SignalMeasurementEnum(string text) {
			switch(text) {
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
		/// Height must precede Width inside the element.
		/// </summary>
		private SizeM SizeM(string tag) {
			this._Serializer.ReadStartElement(tag);
			SizeM value = new SizeM {
				Height = this.Double("Height"), Width = this.Double("Width")
			};
			this._Serializer.ReadEndElement();
			return value;
		}
		private static SourceType SourceTypeEnum(string label) {
			switch(label) {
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
		/// Reads Cell children only; each one carries its position as attributes.
		/// </summary>
		private void Spillover(string tag, Spillover value) {
			this.Element(tag, TagHandler.Add("Cell", this.SpilloverCell, value));
		}
		/// <summary>
		/// Double(tag) consumes the Cell element itself. For example, &lt;Cell Row="0"
		/// Column="1"&gt;0.12&lt;/Cell&gt; sets value[0,1] to 0.12.
		/// </summary>
		private void SpilloverCell(string tag, Spillover value) {
			int row = this._Serializer.GetIntAttribute("Row");
			int column = this._Serializer.GetIntAttribute("Column");
			double data = this.Double(tag);
			value[row, column] = data;
		}
		private void StatisticsSheetItem(string tag, StatisticsSheetItem value) {
			value.CanonicalGeometry = this._Serializer.GetAttribute("E");
			value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
			value.DataSetRef = this.DataSetRef("D", value.Protocol);
			value.Statistics.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("P"), 16);
			this._Serializer.ReadStartElement(tag);
			value.AxisFormat.Canonical = this.String("AM");
			this.Element("G", value.Gates, "Gate", this.PlotGateListItem, a => { a.Clear(); });
			// The O element is optional. A, C and H set GateOrder, while absence or any other text
			// leaves it unchanged.
			string label = this.String("O");
			switch(label) {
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
			if (this._Serializer.IncludeAppState == false) {
				value.IsSelected = false;
			}
		}
		/// <summary>
		/// Returns null when the element is absent and leaves the cursor in place, which is what
		/// makes optional fields work. A self-closing element gives an empty string, and otherwise
		/// the text content is returned and the end tag consumed. IsEmptyElement is captured first
		/// because ReadStartElement moves the cursor.
		/// </summary>
		private string String(string tag) {
			string data = null;
			if (this._Serializer.IsStartElement(tag)) {
				data = string.Empty;
				bool isEmptyElement = this._Serializer.IsEmptyElement;
				this._Serializer.ReadStartElement(tag);
				if (!isEmptyElement) {
					data = this._Serializer.ReadString();
					this._Serializer.ReadEndElement();
				}
			}
			return data;
		}
		private void TextSheetItem(string tag, TextSheetItem value) {
			value.CanonicalGeometry = this._Serializer.GetAttribute("E");
			value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
			this._Serializer.ReadStartElement(tag);
			value.AxisFormat.Canonical = this.String("AM");
			value.Title = this.String("T");
			value.TitleFormat.Canonical = this.String("TM");
			value.Text = this.String("Text");
			value.TextFormat.Canonical = this.String("TextM");
			this._Serializer.ReadEndElement();
			if (this._Serializer.IncludeAppState == false) {
				value.IsSelected = false;
			}
		}
		private void TreePlotSheetItem(string tag, TreePlotSheetItem value) {
			value.CanonicalGeometry = this._Serializer.GetAttribute("E");
			value.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("F"), 16);
			value.DataSetRef = this.DataSetRef("D", value.Protocol);
			value.InputGate = this.InputGate("J", "G", value.Protocol);
			value.Statistics.BitField.Value = Convert.ToInt32(this._Serializer.GetAttribute("P"), 16);
			this.TreePlotSheetItemEnum("U", value);
			this._Serializer.ReadStartElement(tag);
			this.Element("A", value.Annotations, "A", this.Annotation, a => { a.Clear(); });
			value.AxisFormat.Canonical = this.String("AM");
			value.Title = this.String("T");
			value.TitleFormat.Canonical = this.String("TM");
			value.TextFormat.Canonical = this.String("TextM");
			// Classifier colours are cleared and then read in document order, one pattern per
			// Classifier element.
			this.Element("ClassifierColors", value.ClassifierColors, "Classifier", this.ColorPattern, a => { a.Clear(); });
			this.Element("BranchGates", value.BranchGates, "Gate", this.PlotGateListItem, a => { a.Clear(); });
			this.Element("LeafGates", value.LeafGates, "Gate", this.PlotGateListItem, a => { a.Clear(); });
			value.YAxisMaximum = Double("YAxisMaximum");
			value.YAxisMinimum = Double("YAxisMinimum");
			this._Serializer.ReadEndElement();
			if (this._Serializer.IncludeAppState == false) {
				value.IsSelected = false;
			}
		}
		private void TreePlotSheetItemEnum(string tag, TreePlotSheetItem value) {
			string label = this._Serializer.GetAttribute(tag);
			if (label.Length >= 1) {
				value.YAxisScale = BinScaleEnum(label[0]);
			}
		}
		/// <summary>
		/// Linked compensation and linked detector settings are suspended while the entries load,
		/// and checked only after both scopes have closed. WorklistEntry calls back into this
		/// method for child worklists, so the suspensions nest.
		/// </summary>
		private void Worklist(string tag, Worklist value) {
			value.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
			using(LinkedCompensation.Suspend()) {
				using(LinkedDetectorSettings.Suspend()) {
					this._Serializer.ReadStartElement(tag);
					this.Element("Entries", value, "Entry", this.WorklistEntry);
					this._Serializer.ReadEndElement();
				}
			}
			LinkedCompensation.CheckLink(value);
			LinkedDetectorSettings.CheckLink(value);
		}
		/// <summary>
		/// Each entry is appended before its content loads, and all reading happens inside a batch
		/// update with updates disabled. F, L and U are read while the cursor is on the start tag.
		/// </summary>
		private void WorklistEntry(string tag, Worklist value) {
			WorklistEntry item = value.AppendNew();
			item.BitField.Value = Convert.ToInt32(_Serializer.GetAttribute("F"), 16);
			item.Location = _Serializer.GetIntAttribute("L");
			WorklistEntryEnum("U", item);
			using (item.StartBatchUpdate(SyncReason.DisableUpdates)) {
				this._Serializer.ReadStartElement(tag);
				// ControlNumber is read first but stored only after the Protocol has loaded, and
				// UpdateControlDetectors runs after it is stored.
				int controlNumber = this.Int("ControlNumber");
				if (_Serializer.IncludeAppState) {
					item.FileName = this.String("FileName");
					item.OutputEventCount = this.Int("OutputEventCount");
					item.OutputFileName = this.String("OutputFileName");
					item.UniqueId = Guid("UniqueId");
				}
				this.DataSet("DataSet", item.DataSet);
				this.Worklist("Children", item.Children);
				this.Protocol("Protocol", item.Protocol);
				LoadUtilities.StoreControlNumber(item, controlNumber);
				LoadUtilities.UpdateControlDetectors(item);
				// LabelOverrides is skipped whole when present.
				if(this._Serializer.IsStartElement("LabelOverrides")) {
					this._Serializer.SkipElement("LabelOverrides");
				}
				while(this._Serializer.IsStartElement("SampleID")) {
					int index = this._Serializer.GetIntAttribute("I");
					this._Serializer.ReadStartElement("SampleID");
					string sampleId = this._Serializer.ReadString();
					this._Serializer.ReadEndElement();
					// Only indexes 0 and 1 are applied. An element with I="2" is still consumed
					// but its value is dropped.
					if(index >= 0 && index < 2) {
						item.SetSampleID(index, sampleId);
					}
				}
				this._Serializer.ReadEndElement();
				// Without application state, the modified, output-opened and selected flags are
				// cleared so the entry loads in its default state.
				if (this._Serializer.IncludeAppState == false) {
					item.IsModified = false;
				}
				if (this._Serializer.IncludeAppState == false) {
					item.IsOutputOpenedInKaluza = false;
				}
				if (this._Serializer.IncludeAppState == false) {
					item.IsSelected = false;
				}
			}
		}
		/// <summary>
		/// Position 0 sets the compensation algorithm, 1 the component type and 2 the container
		/// type. 'B' at position 1 is accepted and leaves ComponentType unchanged, and unknown
		/// characters leave their property as it was.
		/// </summary>
		private void WorklistEntryEnum(string tag, WorklistEntry value) {
			string label = this._Serializer.GetAttribute(tag);
			if (label.Length >= 1) {
				switch(label[0]) {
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
			if (label.Length >= 2) {
				switch(label[1]) {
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
			if (label.Length >= 3) {
				switch(label[2]) {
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
		/// Clamps the stored zoom into [Sheet.MinimumZoom, Sheet.MaximumZoom]; a value below the
		/// minimum becomes exactly MinimumZoom.
		/// </summary>
		private static void Zoom(Sheet sheet, int value) {
			if (value < Sheet.MinimumZoom) {
				sheet.Zoom = Sheet.MinimumZoom;
			}
			else if (value > Sheet.MaximumZoom) {
				sheet.Zoom = Sheet.MaximumZoom;
			}
			else {
				sheet.Zoom = value;
			}
		}
		#region Private Instance Methods
		/// <summary>
		/// Consumes an element whether it is self-closing or has content. Its content is not read,
		/// so any content must already have been consumed or the end-tag read will fail.
		/// </summary>
		private void AdvanceElement(string tag) {
			bool isEmptyElement = this._Serializer.IsEmptyElement;
			this._Serializer.ReadStartElement(tag);
			if (!isEmptyElement) {
				this._Serializer.ReadEndElement();
			}
		}
		/// <summary>
		/// On each pass, the first handler whose tag matches the current start element runs, and
		/// the loop ends when none match, so children may appear in any order. Each handler must
		/// consume its element; otherwise the same handler matches again and the loop never ends.
		/// </summary>
		private void Collection(params TagHandler[] handlers) {
			while (true) {
				TagHandler item = handlers.FirstOrDefault(a => { return this._Serializer.IsStartElement(a.Tag); });
				if (item == null) {
					return;
				}
				item.Action(item.Tag);
			}
		}
		/// <summary>
		/// Collection is called whether or not the container was self-closing, and the end tag is
		/// read only for a non-empty container.
		/// </summary>
		private void Element(string tag, params TagHandler[] handlers) {
			bool isEmptyElement = this._Serializer.IsEmptyElement;
			this._Serializer.ReadStartElement(tag);
			Collection(handlers);
			if (!isEmptyElement) {
				this._Serializer.ReadEndElement();
			}
		}
		/// <summary>
		/// The action runs only for a non-empty element, so a self-closing container leaves value
		/// unchanged.
		/// </summary>
		private void Element<T>(string tag, T value, Action<T> action) {
			bool isEmptyElement = this._Serializer.IsEmptyElement;
			this._Serializer.ReadStartElement(tag);
			if (!isEmptyElement) {
				action(value);
				this._Serializer.ReadEndElement();
			}
		}
		private void Element<T>(string tag, T value, string inner, Action<string, T> item) {
			this.Element(tag, value, inner, item, null, null);
		}
		private void Element<T>(string tag, T value, string inner, Action<string, T> item, Action<T> clear) {
			this.Element(tag, value, inner, item, clear, null);
		}
		/// <summary>
		/// clear runs even for a self-closing container, so an empty container still empties the
		/// target. Children are read while they carry the inner tag, and any other tag ends the
		/// loop. None of the calls here pass a refresh delegate.
		/// </summary>
		private void Element<T>(string tag, T value, string inner, Action<string, T> item, Action<T> clear, Action<T> refresh) {
			if (clear != null) {
				clear(value);
			}
			bool isEmptyElement = this._Serializer.IsEmptyElement;
			this._Serializer.ReadStartElement(tag);
			if (!isEmptyElement) {
				while (this._Serializer.IsStartElement(inner)) {
					item(inner, value);
				};
				this._Serializer.ReadEndElement();
			}
			if (refresh != null) {
				refresh(value);
			}
		}
		#endregion
		/// <summary>
		/// Pairs an element tag with the action that reads that element; the action receives the
		/// tag so readers can consume the element by name.
		/// </summary>
		private class TagHandler {
			public Action<string> Action {
				get;
				private set;
			}
			public string Tag {
				get;
				private set;
			}
			public static TagHandler Add(string tag, Action<string> action) {
				return new TagHandler {
					Tag = tag, Action = action
				}
				;
			}
			/// <summary>
			/// Binds a target object into the closure, so readers with a (tag, target) signature
			/// fit the single-argument Action used by Collection.
			/// </summary>
			public static TagHandler Add<T>(string tag, Action<string, T> action, T value) {
				return new TagHandler {
					Tag = tag, Action = a => action(a, value)
				}
				;
			}
		}
	}
}
