/*
 * Walks an in-memory analysis model (worklist, entries, data sets, protocols, gates, constraints,
 * sheets and sheet items) and writes it through a Serializer as nested tagged elements and
 * attributes, mostly under short tags. Each private writer method emits the attributes and
 * children of one model type. The Element overloads hand a value plus a writer callback to the
 * serializer, so nesting in the output follows the call nesting here. Small nested visitor classes
 * choose the tag and writer for polymorphic gates, gate constraints, sheets, sheet items and scale
 * coefficients. Enumerations are packed into short code strings, usually in a "U" attribute. A
 * flag captured at construction decides whether application-state fields such as engine IDs, file
 * names and compensation matrices are included.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

using SELRODEX.Kaluza.Core;

#endregion Using Directives

namespace SELRODEX.Kaluza.Model
{
	/// <summary>
	/// Holds one Serializer for a whole pass; Analysis is the only public entry point, and every
	/// other member is reached from it by callbacks or visitors.
	/// </summary>
	internal class Dump
	{
		/// <summary>
		/// IncludeAppState is copied once here, so a change to the serializer's flag after
		/// construction does not affect this instance.
		/// </summary>
		public Dump(Serializer serializer)
		{
			_IncludeAppState = serializer.IncludeAppState;
			_Serializer = serializer;
		}

		#region Element Support

		/// <summary>
		/// Opens the root "Analysis" element and fills it through Analysis_, which writes
		/// attributes first and then the worklist subtree.
		/// </summary>
		public void Analysis(Model.Analysis value)
		{
			// Note that analysis is the root element, so we can't use the Dump<T>
			// wrapper method because it will write "<Analysis><Analysis>...
			// We could remove the added element, but it is more efficient in terms
			// of stream size to just call Analysis_ here.
			Element("Analysis", value, v => Analysis_(v));
		}

		/// <summary>
		/// Within every writer in this class, attributes are written before any child element or
		/// text; new fields should keep that order.
		/// </summary>
		private void Analysis_(Model.Analysis value)
		{
			// The compensation mode is converted by AnalysisEnum through the generic Attribute
			// overload, so an unsupported mode surfaces as a NotSupportedException from this
			// write.
			Attribute("U", value, AnalysisEnum);
			// Records the serializer's own Version value rather than anything taken from the
			// model.
			Attribute("Version", _Serializer.Version);

			Element("Worklist", value.Worklist, Worklist);
		}


		/// <summary>
		/// Maps each of the three compensation modes to one letter; any other value throws, so a
		/// new mode needs a case here or saving fails.
		/// </summary>
		private string AnalysisEnum(Model.Analysis value)
		{
			switch (value.CompensationMode)
			{
				case Model.CompensationMode.Autocompensation: return "A";
				case Model.CompensationMode.None: return "N";
				case Model.CompensationMode.QuickCompensation: return "Q";
				default: throw (new NotSupportedException("unknown compensation mode"));
			}
		}

		private void Annotation(Model.Annotation value)
		{
			// "R" gives round-trip text and the invariant culture keeps a dot as the decimal mark,
			// so the comma and semicolon separators stay unambiguous; X0=1.5, Y0=2, X1=3, Y1=4.25
			// becomes "1.5,2;3,4.25".
			string geometry = string.Format(CultureInfo.InvariantCulture, "{0:R},{1:R};{2:R},{3:R}", value.X0, value.Y0, value.X1, value.Y1);

			Attribute("E", geometry);		// canonical geometry
			Attribute("F", value.BitField);
			Attribute("M", value.TextFormat.Canonical);

			// The annotation text goes out as the element's content, after all of its attributes.
			_Serializer.WriteString(value.Text);
		}

		/// <summary>
		/// Writes a drawn line with the same "x0,y0;x1,y1" geometry string as annotations.
		/// </summary>
		private void Line(LineItem value)
		{
			string geometry = string.Format(CultureInfo.InvariantCulture, "{0:R},{1:R};{2:R},{3:R}", value.X0, value.Y0, value.X1, value.Y1);

			Attribute("E", geometry);		// canonical geometry
			Attribute("F", value.BitField);
			// Line type and line style are stored as their integer enum values, so renumbering
			// either enum changes the meaning of saved data.
			Attribute("T", (int)value.LineType);
			Attribute("LS", (int)value.LineStyle);
			Attribute("LT", value.LineThickness);
			Attribute("CP", Serializer.ColorPattern(value.FillColor));
		}

		/// <summary>
		/// Three particle sizes map to "Sub", "S" and "L"; any other value throws
		/// NotSupportedException.
		/// </summary>
		private string ParticleSizeEnum(ParticleSize value)
		{
			switch (value)
			{
				case ParticleSize.Submicron: return "Sub";
				case ParticleSize.Small: return "S";
				case ParticleSize.Large: return "L";
				default: throw (new NotSupportedException("unknown particle size"));
			}
		}

		/// <summary>
		/// Writes one "Classifier" element per color pattern, in list order; an empty list writes
		/// nothing.
		/// </summary>
		private void ColorPatternList(IList<ColorPattern> value)
		{
			// Write the signal measurement classifier pattern.
			var classifierCounts = value.Count;
			if (classifierCounts > 0)
			{
				for (var i = 0; i < classifierCounts; i++)
				{
					var item = value[i];
					Element("Classifier", Serializer.ColorPattern(item));
				}
			}
		}

		/// <summary>
		/// Dump Compensation information to XML
		/// </summary>
		private void Compensation(ListmodeCompensation value)
		{
			// Uses the double-collection overload, which wraps every autofluorescence value in an
			// inner "Value" element.
			Element("Autofluorescence", value.Autofluorescence, "Value");
			// The spillover matrix is expanded cell by cell by the Spillover writer.
			Element("Spillover", value.Spillover, Spillover);
		}

		/// <summary>
		/// A data set entry in a correlation chart holds only its bit field and title.
		/// </summary>
		private void CorrelationDataSet(CorrelationDataSet value)
		{
			Attribute("F", value.BitField);
			Element("T", value.Title);
		}

		/// <summary>
		/// The input gate and measurement attributes are left out when null; scale, title and line
		/// color are always written.
		/// </summary>
		private void CorrelationSeries(CorrelationSeries value)
		{
			Attribute("F", value.BitField);


			if (value.InputGate != null)
				Attribute("G", value.InputGate);

			if (null != value.Measurement)
				Attribute("M", value.Measurement);

			Attribute("S", value.Scale, ScaleEnum);

			Element("T", value.Title);
			Element("LineColor", Serializer.ColorPattern(value.LineColor));
		}		

		/// <summary>
		/// For example, series stored as A, B, C are written as C, B, A.
		/// </summary>
		private void CorrelationSeriesCollection(CorrelationSeriesCollection value)
		{
			// we write it back out to XML in the opposite order to keep them consistent when we deserialize
			foreach (var series in value.Reverse())
				Element("Series", series, CorrelationSeries);
		}

		/// <summary>
		/// Annotations and lines use the same tag for the container and for each item, so "A" holds
		/// "A" children and "L" holds "L" children.
		/// </summary>
		private void CorrelationSheetItem(CorrelationSheetItem value)
		{
			Attribute("E", value.CanonicalGeometry);			// canonical geometry
			Attribute("F", value.BitField);
			Attribute("U", value, CorrelationSheetItemEnum);

			Element("A", value.Annotations, "A", Annotation);		
			Element("L", value.Lines, "L", Line);

			Element("AM", value.AxisFormat.Canonical);
			Element("T", value.Title);
			Element("TM", value.TitleFormat.Canonical);
			Element("TextM", value.TextFormat.Canonical);
			Element("TSF", value.StatisticsFormat.Canonical);

			Element("CorrelationDataSets", value.CorrelationDataSets, "DataSet", CorrelationDataSet);
			Element("CorrelationSeries", value.CorrelationSeries, CorrelationSeriesCollection);

			Element("NormalizationReferenceIndex", value.NormalizationReferenceIndex);
	
			Element("XAxisLabel", value.XAxisLabel);
			Element("YAxisMaximum", value.YAxisMaximum);
			Element("YAxisMinimum", value.YAxisMinimum);
		}

		/// <summary>
		/// Packs four settings into one four-character code, each character picked by its own
		/// switch.
		/// </summary>
		private string CorrelationSheetItemEnum(CorrelationSheetItem value)
		{
			// Unlike most enum writers here, unmatched values do not throw; each position keeps
			// its default, so the code falls back to "LANC".
			char first = 'L';
			char second = 'A';
			char third = 'N';
			char fourth = 'C';
			switch (value.ChartType)
			{
				case ChartType.Bar: first = 'B'; break;
				case ChartType.Line: first = 'L'; break;
			}
			
			switch (value.CorrelationStatistic)
			{
				case CorrelationStatistic.ArithmeticMean: second = 'A'; break;
				case CorrelationStatistic.Count: second = 'C'; break;
				case CorrelationStatistic.CV: second = 'V'; break;
				case CorrelationStatistic.GeometricMean: second = 'G'; break;
				case CorrelationStatistic.HPCV: second = 'H'; break;
				case CorrelationStatistic.Maximum: second = 'X'; break;
				case CorrelationStatistic.Median: second = 'D'; break;
				case CorrelationStatistic.MedianBin: second = 'B'; break;
				case CorrelationStatistic.Minimum: second = 'N'; break;
				case CorrelationStatistic.Mode: second = 'M'; break;
				case CorrelationStatistic.PercentGated: second = 'E'; break;
				case CorrelationStatistic.PercentTotal: second = 'T'; break;
				case CorrelationStatistic.StdDev: second = 'S'; break;
			}
			
			switch (value.NormalizationMethod)
			{
				case CorrelationNormalizationMethod.None: third = 'N'; break;
				case CorrelationNormalizationMethod.ReferenceDataSet: third = 'R'; break;
				case CorrelationNormalizationMethod.ReferenceSeries: third = 'S'; break;
			}
			
			switch (value.YAxisScale)
			{
				case BinScale.Count: fourth = 'C'; break;
				case BinScale.Percent: fourth = 'P'; break;
			}
			// For example, a Bar chart showing Median with ReferenceSeries normalization on a
			// Percent axis gives "BDSP".
			return string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}{3}", first, second, third, fourth);
		}

		/// <summary>
		/// Name, packed state code and column type are attributes; the other properties are child
		/// elements.
		/// </summary>
		private void DataColumn(DataColumn value)
		{
			Attribute("N", value.Name);
			Attribute("U", value, DataColumnEnum);
			Attribute("ColumnType", ((int)value.ColumnType));

			Element("Description", value.Description);
			// The Detector element is written only when a detector is set.
			if (value.Detector != null) 
			{
				Element("Detector", value.Detector);
			}
			Element("Gain", value.Gain);
			Element("HighBits", value.HighBits);
			Element("LogBase", value.LogBase);
			Element("LogDecades", value.LogDecades);
			Element("MaximumValue", value.MaximumValue);
			Element("OriginalName", value.OriginalName);
			Element("Range", value.Range);
			Element("SourceColumnIndex", value.SourceColumnIndex);
			Element("SourceDataSetIndex", value.SourceDataSetIndex);
			Element("Voltage", value.Voltage);
			// SortType is stored by its enum member name, so renaming a member changes the saved
			// text.
			Element("IndexSorting", value.SortType.ToString());
		}

		/// <summary>
		/// Builds a four-letter code from scale, signal measurement, source type and state; every
		/// switch throws for a value it does not list.
		/// </summary>
		private string DataColumnEnum(DataColumn value)
		{
			char first = 'U';
			char second = 'U';
			char third = 'U';
			char fourth = 'V';

			switch (value.Scale)
			{
				// Only Linear, Logarithmic and Unknown are listed, so a column whose scale is
				// Logicle makes this method throw.
				case Scale.Linear: first = 'I'; break;
				case Scale.Logarithmic: first = 'O'; break;
				case Scale.Unknown: first = 'U'; break;
				default: throw (new NotSupportedException("unknown column scale"));
			}

			switch (value.SignalMeasurement)
			{
				case SignalMeasurement.Area: second = 'A'; break;
				case SignalMeasurement.Height: second = 'H'; break;
				case SignalMeasurement.Time: second = 'T'; break;
				case SignalMeasurement.Unknown: second = 'U'; break;
				case SignalMeasurement.Width: second = 'W'; break;
				case SignalMeasurement.Customized: second = 'C'; break;
				default: throw new NotSupportedException("unknown column measurement");
			}

			switch (value.SourceType)
			{
				case SourceType.Fluorescence: third = 'F'; break;
				case SourceType.Ratio: third = 'R'; break;
				case SourceType.Scatter: third = 'S'; break;
				case SourceType.Time: third = 'T'; break;
				case SourceType.Unknown: third = 'U'; break;
				case SourceType.Customized: third = 'C'; break;
				default: throw new NotSupportedException("unknown column source type");
			}

			switch (value.State)
			{
				case DataColumnState.Compensation: fourth = 'C'; break;
				case DataColumnState.Disabled: fourth = 'D'; break;
				case DataColumnState.Hidden: fourth = 'H'; break;
				case DataColumnState.Visible: fourth = 'V'; break;
				default: throw new NotSupportedException("unknown column state");
			}
			// For example, a Logarithmic Area Fluorescence column that is Visible gives "OAFV".
			return string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}{3}", first, second, third, fourth);
		}

		/// <summary>
		/// Writes a data segment's index, cache item name, optional title and bound lists, and also
		/// registers its cache file with the serializer.
		/// </summary>
		private void DataSegment(DataSegment value)
		{
			Attribute("I", value.DataIndex);
			// The session attribute appears only in Current or Undo serializer modes.
			if (_Serializer.Mode == SerializerMode.Current || _Serializer.Mode == SerializerMode.Undo)
				Attribute("Session", _Serializer.Cache.Session);
			Attribute("N", value.CacheItem.Name);
			if (null != value.Name)
				Attribute("T", value.Name);
			// Lower and upper bounds are written only when the segment has at least one of that
			// kind.
			if (value.GetLowerBounds.Any())
				Element("Lower", value.GetLowerBounds, DataSegmentBoundsCollection);
			if (value.GetUpperBounds.Any())
				Element("Upper", value.GetUpperBounds, DataSegmentBoundsCollection);

			// Writing a segment changes cache state: its cache item is lifted to Application
			// lifetime and then handed to the serializer.
			value.CacheItem.Promote(FileCacheLifetime.Application);
			_Serializer.AddCacheItem(value.CacheItem);
		}

		/// <summary>
		/// Key 2 with value 0.1 gives B="2" and the text "0.1"; "R" preserves the exact double.
		/// </summary>
		private void DataSegmentBounds(KeyValuePair<int, double> value)
		{
			Attribute("B", value.Key);
			_Serializer.WriteString(value.Value.ToString("R", CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// One "A" element per bound, in the enumeration order of the source.
		/// </summary>
		private void DataSegmentBoundsCollection(IEnumerable<KeyValuePair<int, double>> value)
		{
			foreach (var bounds in value)
				Element("A", bounds, DataSegmentBounds);
		}

		/// <summary>
		/// Writes formula, name, lock flag and locked user as attributes, then columns, metadata,
		/// segments and compensation data as children.
		/// </summary>
		private void DataSet(DataSet value)
		{
			Attribute("K", value.DisplayFormula);
			Attribute("N", value.Name);
			// bool.ToString() yields "True" or "False".
			Attribute("L", value.IsQCLocked.ToString());
			Attribute("U", value.LockedUserId);
			// Customized columns are filtered out; ToList turns the query into a list for the
			// IReadOnlyList overload.
			Element("Columns", value.Columns.Where(c => c.ColumnType != Model.DataColumnType.Customized).ToList(), "Column", DataColumn);
			if (_IncludeAppState)
			{
				// The engine ID is written only with application state included and only when it
				// has a value.
				if (value.EngineID != null)
					Element("EngineID", value.EngineID.Value);
			}
			Element("Metadata", value.Metadata, MetadataCollection);
			if (value.Pad != null)
				Element("Pad", value.Pad.Value);
			Element("Segments", value.Segments, "Segment", DataSegment);
			Element("SignalPriority", value.SignalPriority, SignalList);
			Element("SourceCompensation", value.SourceCompensation, Compensation);
			// The QCResult element is left out entirely when there are no QC values.
			if (value.QCResult.QCValues.Count > 0)
			{
				Element("QCResult", value.QCResult, QCResult);
			}
			Element("QCDataSetSettings", value.QCDataSetSettings, QCDataSetSettings);
		}

		/// <summary>
		/// Writes whether the data set is shown in the LJ plot and its comment.
		/// </summary>
		private void QCDataSetSettings(QCDataSetSetting value)
		{
			Element("ShowInLJPlot", value.ShowInLJPlot);
			Element("Comment", value.Comment);
		}

		/// <summary>
		/// Writes one "QCValue" element per index/value pair.
		/// </summary>
		private void QCResult(QCDataSetResultData value)
		{
			foreach (var item in value.QCValues)
			{
				Element("QCValue", item, QCValues);
			}
		}

		/// <summary>
		/// Each pair becomes an "Index" element written by EvaluatedIndex followed by a plain
		/// "Value" element.
		/// </summary>
		private void QCValues(KeyValuePair<QCIndex, double> value)
		{
			Element("Index", value.Key, EvaluatedIndex);
			Element("Value", value.Value);
		}

		/// <summary>
		/// Maps the two calibration modes to "F" and "V"; anything else throws.
		/// </summary>
		private string ACModeEnum(ABSCalMode value)
		{
			switch (value)
			{
				case Model.ABSCalMode.UseABSCalFactor: return "F";
				case Model.ABSCalMode.UseVolumn: return "V";
				default: throw (new NotSupportedException("unknown mode"));
			}
		}

		// The purpose of this function is save the AC settings
		private void WriteAcSetting(DataSetRef value)
		{
			// D is the data set's index, which identifies which data set these settings belong to.
			Attribute("D", value.Index);
			var dataSet = value.DataSet;
			Attribute("M", dataSet.ACSetting.CalMode, ACModeEnum);
			Element("BG", dataSet.ACSetting.FactorSetting.BeadsGateName);
			Element("Factor", dataSet.ACSetting.FactorSetting.ACFactor);
			// Volumn is written only when it has a value; the beads gate name and factor are
			// always written.
			if (dataSet.ACSetting.VolumnSetting.Volumn != null)
				Element("Volumn", dataSet.ACSetting.VolumnSetting.Volumn.Value);
		}

		/// <summary>
		/// The text format appears both as the "M" attribute and as the "TextM" element.
		/// </summary>
		private void DateTimeSheetItem(DateTimeSheetItem value)
		{
			Attribute("E", value.CanonicalGeometry);			// canonical geometry
			Attribute("F", value.BitField);
			Attribute("M", value.TextFormat.Canonical);
			Attribute("U", value, DateTimeSheetItemEnum);

			Element("AM", value.AxisFormat.Canonical);
			Element("T", value.Title);
			Element("TM", value.TitleFormat.Canonical);
			Element("TextM", value.TextFormat.Canonical);

			Element("LastUpdate", value.LastUpdate);
			Element("SP", value.SignaturePrefix);
			Element("SB", value.SignatureBy);
		}

		/// <summary>
		/// Five date/time formats map to single letters; any other value throws.
		/// </summary>
		private string DateTimeSheetItemEnum(DateTimeSheetItem value)
		{
			switch (value.DateTimeFormat)
			{
				case DateTimeFormat.LongDate: return "K";
				case DateTimeFormat.LongDateTime: return "L";
				case DateTimeFormat.ShortDate: return "R";
				case DateTimeFormat.ShortDateTime: return "S";
				case DateTimeFormat.Time: return "T";
				default: throw (new NotSupportedException("unknown date time format"));
			}
		}

		/// <summary>
		/// Name and source type are attributes, the original name is an attribute, and description,
		/// gain and voltage are elements.
		/// </summary>
		private void Detector(Model.Detector value)
		{
			Attribute("N", value.Name);
			Attribute("ST", value.SourceType, SourceTypeEnum);

			Attribute("OrgN", value.OriginalName);
			Element("Description", value.Description);
			// Gain goes through the decimal overload with a precision argument of 4.
			Element("Gain", value.Gain, 4);
			Element("Voltage", value.Voltage);
		}

		/// <summary>
		/// Writes the frozen flag, the compensated detector names, the defined autofluorescence and
		/// spillover entries and, with application state, the revision and the computed vector,
		/// matrix and map.
		/// </summary>
		private void DetectorCompensation(Model.DetectorCompensation value)
		{
			Element("Frozen", value.IsFrozen);
			Element("CompensatedDetectors", value.CompensatedDetectorNames,
				cachedDetectors =>
				{
					// The size attribute is the count of the same names enumerated below, written
					// before the first "D" child.
					Attribute("size", value.CompensatedDetectorNames.Count());
					foreach (var item in cachedDetectors)
					{
						Element("D", item);
					}
				});
			
			// The lambda parameter and the captured value refer to the same compensation object.
			Element("AF", value, comp =>
			{
				Element("DA", value.DefaultAutofluorescence);
				foreach (var item in value.DefinedAutofluorescenceValues)
				{
					Element("AV", item, autofluorescenceValue =>
					{
						// Each defined autofluorescence entry becomes an "AV" element carrying its
						// detector and value as attributes.
						Attribute("D", autofluorescenceValue.Detector);
						Attribute("V", autofluorescenceValue.Value);
					});
				}
			});
			Element("S", value, comp =>
			{
				foreach (var item in value.DefinedSpilloverValues)
				{
					// Each defined spillover entry records the signal, the contributing detector
					// and the coefficient.
					Element("SV", item, spilloverVal =>
					{
						Attribute("S", spilloverVal.Signal);
						Attribute("C", spilloverVal.Contributor);
						Attribute("V", spilloverVal.Value);
					});
				}
			});

			if (_IncludeAppState)
			{
				Element("Revision", value.Revision);
				// The vector is written as a size attribute followed by one "AV" element per
				// entry, in index order.
				Element("AFVector", value.GetAutofluorescenceVector(), af =>
				{
					Attribute("size", af.Length);
					for (int i = 0; i < af.Length; i++)
					{
						Element("AV", af[i]);
					}
				});
				// Only the first dimension is recorded as size; cells follow row by row, so a 2×2
				// matrix [[1,0.1],[0.2,1]] gives size="2" then SV 1, 0.1, 0.2, 1.
				Element("SpilloverMatrix", value.GetSpilloverMatrix(), spillover =>
				{
					Attribute("size", spillover.GetLength(0));
					for (int i = 0; i < spillover.GetLength(0); ++i)
						for (int j = 0; j < spillover.GetLength(1); ++j)
						{
							Element("SV", spillover[i, j]);
						}
				});
				// The spillover map is flattened the same way, row by row, into "SM" elements.
				Element("SpilloverMap", value.GetSpilloverMap(), map =>
				{
					Attribute("size", map.GetLength(0));
					for (int i = 0; i < map.GetLength(0); ++i)
						for (int j = 0; j < map.GetLength(1); ++j)
						{
							Element("SM", map[i, j]);
						}
				});
			}
		}

		/// <summary>
		/// Writes the session (in Current or Undo mode) and the cache name, then registers the item
		/// with the serializer and promotes it to Application lifetime.
		/// </summary>
		private void FileCacheItem(FileCacheItem value)
		{
			if (_Serializer.Mode == SerializerMode.Current || _Serializer.Mode == SerializerMode.Undo)
				Element("Session", _Serializer.Cache.Session);
			Element("Name", value.Name);

			_Serializer.AddCacheItem(value);
			value.Promote(FileCacheLifetime.Application);
		}

		/// <summary>
		/// Low, Medium and High map to "L", "M" and "H"; anything else throws.
		/// </summary>
		private string FlowRateEnum(FlowRate value)
		{
			switch (value)
			{
				case FlowRate.Low: return "L";
				case FlowRate.Medium: return "M";
				case FlowRate.High: return "H";
				default: throw (new NotSupportedException("unknown flow rate"));
			}
		}

		/// <summary>
		/// Writes a detector name as the single "N" attribute.
		/// </summary>
		private void OriginalFluorescenceDetectorName(string name)
		{
			Attribute("N", name);
		}

		/// <summary>
		/// Particle size, bit field and flow rate are attributes; discriminator, enabled
		/// measurements and stop conditions are elements.
		/// </summary>
		private void GalliosAcquisitionSettings(GalliosAcquisitionSettings value)
		{
			Attribute("PS", value.ParticleSize, ParticleSizeEnum);
			Attribute("F", value.BitField);
			Attribute("FR", value.FlowRate, FlowRateEnum);

			// DD is written only when a discriminator detector name is set.
			if (value.DiscriminatorDetectorName != null)
			{
				Element("DD", value.DiscriminatorDetectorName);
			}
			Element("DV", value.DiscriminatorValue);

			// Enabled measurements are stored by name only, through MeasurementRef.
			Element("EM", value.EnabledMeasurements, "M", MeasurementRef);
			Element("SC", value.StopCount);
			// The stop gate is stored as a reference (name plus data set index), not as a full
			// gate.
			if (value.StopGate != null)
			{
				Element("SG", value.StopGate, GateReference);
			}
			// StopTime is written with its own ToString, with no culture argument.
			Element("ST", value.StopTime.ToString());
		}

		/// <summary>
		/// Several attributes and elements are left out when they hold their default value, so a
		/// plain gate carries only F, N, U, T, R and E plus its A and P lists.
		/// </summary>
		private void Gate(Gate value)
		{
			// write the color pattern if this gate is not the default color
			if (!value.IsDefaultColor)
				Attribute("C", Serializer.ColorPattern(value.Color));

			// D is left out when the gate belongs to data set index 0.
			if (value.DataSetRef.Index != 0)
				Attribute("D", value.DataSetRef.Index);

			Attribute("F", value.BitField);

			// G and J together identify the input gate; J is the input gate's own data set index,
			// which can differ from this gate's.
			if (null != value.InputGate)
				Attribute("G", value.InputGate.Name);

			if (null != value.InputGate)
				Attribute("J", value.InputGate.DataSetRef.Index);

			if (value.Angle != 0.0)
				Attribute("L", value.Angle);

			Attribute("N", value.Name);
			Attribute("U", value, GateEnum);
			// Boolean flags are written as "True"/"False" using the invariant culture.
			Attribute("T", value.IsAutoGate.ToString(CultureInfo.InvariantCulture));
			Attribute("R", value.ShowRareEvent.ToString(CultureInfo.InvariantCulture));
			// The rare-event setting is stored as its integer enum value.
			Attribute("E", (int)value.RareEventInfo);

			if (0.0 != value.Zoom)
				Attribute("Z", value.Zoom);

			if (value.CenterX != null)
				Attribute("CX", value.CenterX.Value);

			if (value.CenterY != null)
				Attribute("CY", value.CenterY.Value);

			Element("A", value.Axes, "A", GateAxis);

			// The coefficients list is written only when it is non-empty, each value inside a
			// "Coefficient" element.
			if (value.Coefficients.Count > 0)
				Element("Coefficients", value.Coefficients, "Coefficient");

			if (_IncludeAppState)
			{
				if (value.EngineID != null)
					Element("EngineID", value.EngineID.Value);
			}

			if (!string.IsNullOrEmpty(value.ExpressionText))
				Element("ExpressionText", value.ExpressionText);

			// Offsets equal to PointM.Default are left out, which keeps default gates short.
			if (value.LabelOffset != Model.PointM.Default)
				Element("LabelOffset", value.LabelOffset, PointM);

			if (value.Offset != Model.PointM.Default)
				Element("Offset", value.Offset, PointM);

			Element("P", value.Points, "P", GatePoint);

			// An auto gate always gets an "AT" element; when its AutoTool is null,
			// ParseAutoGateTool writes nothing into it and the element is empty.
			if (value.IsAutoGate)
				Element("AT", value, ParseAutoGateTool);
		}

		/// <summary>
		/// H is left out when the axis length is 1 and L when the angle is 0; the scale code is
		/// always written.
		/// </summary>
		private void GateAxis(GateAxis value)
		{
			if (value.Length != 1)
				Attribute("H", value.Length);

			if (value.Angle != 0.0)
				Attribute("L", value.Angle);

			if (null != value.Measurement)
				Attribute("M", value.Measurement.Name);

			Attribute("S", value.Scale, ScaleEnum);
		}

		/// <summary>
		/// The visitor writes each constraint under a tag chosen by its concrete type, such as
		/// "Hinged" or "Quadrant".
		/// </summary>
		private void GateConstraintCollection(GateConstraintCollection value)
		{
			var visitor = new DumpGateConstraintVisitor(this);
			value.VisitAll(visitor);
		}

		/// <summary>
		/// We need a unique character for every statistics enum combo possible since that's how these are stored
		/// </summary>
		private string GateEnum(Gate value)
		{
			// GateStatistics is compared against exact flag combinations, so Count|PercentTotal
			// gives "CT", all three flags give "All", and any other bit pattern throws.
			if (value.GateStatistics == GateStatistics.None) return "N";
			if (value.GateStatistics == GateStatistics.Count) return "C";
			if (value.GateStatistics == GateStatistics.PercentGated) return "G";
			if (value.GateStatistics == GateStatistics.PercentTotal) return "T";
			if (value.GateStatistics == (GateStatistics.Count | GateStatistics.PercentGated)) return "CG";
			if (value.GateStatistics == (GateStatistics.Count | GateStatistics.PercentTotal)) return "CT";
			if (value.GateStatistics == (GateStatistics.PercentGated | GateStatistics.PercentTotal)) return "GT";
			if (value.GateStatistics == (GateStatistics.Count | GateStatistics.PercentGated | GateStatistics.PercentTotal)) return "All";
			throw (new NotSupportedException("unknown gate statistic type"));
		}

		/// <summary>
		/// One visitor is reused; Accept sets Tag for the gate's concrete type, so it must run
		/// before Element reads the tag, e.g. a RectangularGate is written under "R".
		/// </summary>
		private void GateList(GateList value)
		{
			var visitor = new DumpGateVisitor();
			foreach (var gate in value.AllGates)
			{
				gate.Accept(visitor);
				Element(visitor.Tag, gate, Gate);
			}
		}

		/// <summary>
		/// Writes the gate order as one letter of text content; "A" is only the starting value
		/// before the switch, and unknown values throw.
		/// </summary>
		private void GateOrder(Model.GateOrder value)
		{
			var code = "A";
			switch (value)
			{
				case Model.GateOrder.Alphabetical: code = "A"; break;
				case Model.GateOrder.ColorPrecedence: code = "C"; break;
				case Model.GateOrder.Hierarchical: code = "H"; break;
				default: throw (new NotSupportedException("unknown gate order"));
			}
			_Serializer.WriteString(code);	// simple string element instead of attribute
		}

		/// <summary>
		/// Each polygon point is stored as an "O" attribute holding "x,y".
		/// </summary>
		private void GatePoint(PointM value)
		{
			Attribute("O", value, PointAsString);
		}

		/// <summary>
		/// Writes resolution, tracking and extent coefficients as attributes and the gate's name as
		/// text; returns without writing when the gate or its auto tool is null.
		/// </summary>
		private void ParseAutoGateTool(Gate value)
		{
			if (value == null || value.AutoTool == null) return;

			Attribute("R", value.AutoTool.Resolution);
			Attribute("T", value.AutoTool.TrackingCoefficient);
			Attribute("E", value.AutoTool.ExtentCoefficient);
			_Serializer.WriteString(value.Name);
		}

		/// <summary>
		/// A name plus data set index pair is how gates are referenced across this format; many
		/// lists reuse this writer.
		/// </summary>
		private void GateReference(Gate value)
		{
			Attribute("G", value.Name);
			Attribute("J", value.DataSetRef.Index);
		}

		/// <summary>
		/// Writes one "Gate" reference element per gate, in enumeration order.
		/// </summary>
		private void GateReferenceList(IEnumerable<Gate> value)
		{
			foreach (var v in value)
			{
				Element("Gate", v, GateReference);
			}
		}

		/// <summary>
		/// Writes the four corner gates as name/index pairs, the X/Y limits, and five points as
		/// "x,y" strings.
		/// </summary>
		private void HingedGateConstraint(HingedGateConstraint value)
		{
			Attribute("LLG", value.LowerLeft.Name);
			Attribute("LLJ", value.LowerLeft.DataSetRef.Index);
			Attribute("LRG", value.LowerRight.Name);
			Attribute("LRJ", value.LowerRight.DataSetRef.Index);
			Attribute("ULG", value.UpperLeft.Name);
			Attribute("ULJ", value.UpperLeft.DataSetRef.Index);
			Attribute("URG", value.UpperRight.Name);
			Attribute("URJ", value.UpperRight.DataSetRef.Index);
			Attribute("MINX", value.MinX);
			Attribute("MAXX", value.MaxX);
			Attribute("MINY", value.MinY);
			Attribute("MAXY", value.MaxY);
			Attribute("LT", value.LeftIntersection, PointAsString);
			Attribute("RT", value.RightIntersection, PointAsString);
			Attribute("LR", value.LowerIntersection, PointAsString);
			Attribute("UR", value.UpperIntersection, PointAsString);
			Attribute("CT", value.Center, PointAsString);
		}

		/// <summary>
		/// Writes plot attributes (data set, geometry, input gate, color-event flag, statistics,
		/// smoothing, opacity), then formats, visible gates, axis, zoom markers and the color-event
		/// gate list.
		/// </summary>
		private void HistogramPlotSheetItem(HistogramPlotSheetItem value)
		{
			Attribute("D", value.DataSetRef.Index);
			Attribute("E", value.CanonicalGeometry);			// canonical geometry
			Attribute("F", value.BitField);

			if (null != value.InputGate)
				Attribute("G", value.InputGate.Name);

			if (null != value.InputGate)
				Attribute("J", value.InputGate.DataSetRef.Index);

			Attribute("CEE", value.ColorEventEnabled.ToString());
			Attribute("P", value.Statistics.BitField);
			Attribute("U", value, HistogramPlotSheetItemEnum);
			Attribute("SL", value.SmoothLevel);
			// Opacity is written as its integer cast.
			Attribute("OPA", (int) value.Opacity);
			Attribute("DEI", value.DisplayEventInfo);

			Element("A", value.Annotations, "A", Annotation);
			Element("L", value.Lines, "L", Line);

			Element("AM", value.AxisFormat.Canonical);
			Element("G", value.VisibleGates, "Gate", GateReference);
			Element("T", value.Title);
			Element("TM", value.TitleFormat.Canonical);
			Element("TextM", value.TextFormat.Canonical);
			Element("TSF", value.StatisticsFormat.Canonical);
			Element("X", value.Axis, PlotAxis);
			Element("YAxisMaximum", value.YAxisMaximum);
			Element("YAxisMinimum", value.YAxisMinimum);
			// ZML is always present: a list of "ZML" marker children when markers exist, otherwise
			// an element holding an empty string.
			if (value.ZoomMarkers.Count > 0)
			{
				Element("ZML", value.ZoomMarkers, "ZML", PutZoomInMarker);
			}
			else
			{
				Element("ZML", string.Empty);
			}

			// Color-event gates are written as name/index pairs under "Gate".
			Element("CEL", value.ColorEventList, "Gate", SaveColorEventConfig);
		}

		/// <summary>
		/// Writes the QC plot's formats, then its evaluated index and LJ plot settings.
		/// </summary>
		private void QCSheetItem(Model.QCSheetItem value)
		{
			Attribute("E", value.CanonicalGeometry);			// canonical geometry
			Attribute("F", value.BitField);

			Element("AM", value.AxisFormat.Canonical);
			Element("T", value.Title);
			Element("TM", value.TitleFormat.Canonical);
			Element("TextM", value.TextFormat.Canonical);
			Element("TSF", value.StatisticsFormat.Canonical);
			Element("Index", value.EvaluatedIndex, EvaluatedIndex);
			Element("Setting", value.QCSettings, QCSetting);
		}

		/// <summary>
		/// A null settings object produces an empty "Setting" element.
		/// </summary>
		private void QCSetting(QCLJPlotSettings settings)
		{
			if (settings != null)
			{
				Element("Preference", settings.PerferenceSetting, WritePerference);
				Element("Boundary", settings.BoundarySetting, WriteBoundary);
			}
		}

		/// <summary>
		/// The alarm type is stored as an integer; each nullable boundary value is written only
		/// when it has a value, while scale flags are always written.
		/// </summary>
		private void WriteBoundary(LJPlotBoundarySetting value)
		{
			if (value != null)
			{
				Element("AlarmType", (int)value.AlarmType);
				if (value.AlarmBoundaryValue != null)
					Element("Alarm", value.AlarmBoundaryValue.Value);
				if (value.AlarmCustomValue != null)
					Element("AlarmCustom", value.AlarmCustomValue.Value);
				if (value.SDBoundaryValue != null)
					Element("SDBoundary", value.SDBoundaryValue.Value);
				if (value.MeanPercentageValue != null)
					Element("MeanPercentageBoundary", value.MeanPercentageValue.Value);
				if (value.MeanOffSetValue != null)
					Element("MeanOffSetBoundary", value.MeanOffSetValue.Value);
				if (value.CustomBoundaryValue != null)
					Element("CustomBoundary", value.CustomBoundaryValue.Value);
				if (value.CustomBoundaryOffset != null)
					Element("CustomBoundaryOffset", value.CustomBoundaryOffset.Value);
				Element("AutoScale", value.AutoScale);
				Element("Min", value.MinScale);
				Element("Max", value.MaxScale);
			}
		}

		/// <summary>
		/// Writes the filter time range, six colors as color patterns, line and axis options, and
		/// the statistics summary flags.
		/// </summary>
		private void WritePerference(LJPlotPreferenceSetting value)
		{
			if (value != null)
			{
				Element("Time", value.FilterTime, WriteFilterTime);
				Element("InBoundaryColor", Serializer.ColorPattern(value.ColorInAlarmBoundary));
				Element("AboveBoundaryColor", Serializer.ColorPattern(value.ColorAboveAlarmBoundary));
				Element("DataSetCommentColor", Serializer.ColorPattern(value.DataSetCommentColor));
				Element("BoundaryLineColor", Serializer.ColorPattern(value.BoundaryColor));
				Element("MeanLineColor", Serializer.ColorPattern(value.MeanColor));
				Element("QCLineColor", Serializer.ColorPattern(value.QCLineColor));
				Element("LineNumber", value.QCLineNumber);
				Element("FollowByDataSetRange", value.FollowByDataSetRange);
				// The axis display mode is stored as its integer enum value.
				Element("AxisMode", (int)value.AxisDisplayMode);
				Element("StatisticsSumarry", value.StatSummary, StatSummary);
			}
		}

		/// <summary>
		/// A null interval gives an empty "Time" element.
		/// </summary>
		private void WriteFilterTime(TimeInterval value)
		{
			if (value != null)
			{
				Element("StartTime", value.StartTime);
				Element("EndTime", value.EndTime);
			}
		}

		/// <summary>
		/// Writes six show/hide flags; a null summary leaves the element empty.
		/// </summary>
		private void StatSummary(StatisticsSummary value)
		{
			if (value != null)
			{
				Element("ShowStat", value.ShowLJPlotStatistics);
				Element("ShowMean", value.ShowMean);
				Element("ShowSD", value.ShowSD);
				Element("ShowCV", value.ShowCV);
				Element("ShowMin", value.ShowMin);
				Element("ShowMax", value.ShowMax);
			}
		}

		/// <summary>
		/// Type and Scale elements are always written even when they end up empty; InputGate
		/// appears only when a gate name is set.
		/// </summary>
		private void EvaluatedIndex(Model.QCIndex index)
		{
			if (index != null)
			{
				Element("ParameterName", index.ParameterName);
				Element("Type", index.IndexType, WriteIndexType);
				Element("Scale", index.ParameterScale, WriteScale);
				if (index.InputGateName != null)
				{
					Element("InputGate", index.InputGateName, WriteGate);
				}
			}
		}

		private void WriteGate(string value)
		{
			if (value != null)
			{
				Attribute("G", value);
			}
		}

		/// <summary>
		/// A null scale leaves the "Scale" element empty; otherwise the single S attribute uses the
		/// shared scale code.
		/// </summary>
		private void WriteScale(Scale? value)
		{
			if (value.HasValue)
			{
				Attribute("S", ScaleEnum(value.Value));
			}
		}

		/// <summary>
		/// A custom index wins over the other kinds: it writes CID, CIN and CIE; otherwise SI for a
		/// statistic index or HI for a hardware index; IsHardware is written in all three cases.
		/// </summary>
		private void WriteIndexType(QCIndexType indexType)
		{
			if (indexType != null)
			{
				if (indexType.CustomQcIndex != null)
				{
					Attribute("CID", indexType.CustomQcIndex.Id);
					Attribute("CIN", indexType.CustomQcIndex.Name);
					Attribute("CIE", indexType.CustomQcIndex.Expression);
				}
				else if (!indexType.IsHardwareIndex)
				{
					Attribute("SI", StatisticsQCIndexEnum(indexType.StatisticIndex));
				}
				else
				{
					Attribute("HI", HardwareQCIndexEnum(indexType.HardwareIndex));
				}
				Attribute("IsHardware", IsHardwareIndex(indexType.IsHardwareIndex));
			}
		}

		/// <summary>
		/// Turns the flag into 1 or 0 so IsHardware is stored as an integer.
		/// </summary>
		private int IsHardwareIndex(bool value)
		{
			if (value)
			{
				return 1;
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Unlike most enum writers here, an unlisted value yields an empty string instead of
		/// throwing, so the SI attribute is written empty.
		/// </summary>
		private string StatisticsQCIndexEnum(StatisticsQCIndex value)
		{
			switch (value)
			{
				case StatisticsQCIndex.ArithmeticMean: return "AM";
				case StatisticsQCIndex.Count: return "Count";
				case StatisticsQCIndex.CV: return "CV";
				case StatisticsQCIndex.GeometricMean: return "GM";
				case StatisticsQCIndex.HPCV: return "HPCV";
				case StatisticsQCIndex.Maximum: return "MAX";
				case StatisticsQCIndex.Median: return "Median";
				case StatisticsQCIndex.Minimum: return "MIN";
				case StatisticsQCIndex.Mode: return "MODE";
				case StatisticsQCIndex.PercentGated: return "PCTGATED";
				case StatisticsQCIndex.PercentTotal: return "PCTTOTAL";
				case StatisticsQCIndex.StdDev: return "SD";
				default: return string.Empty;
			}
		}

		/// <summary>
		/// Gain and Voltage have codes; any other value yields an empty HI attribute.
		/// </summary>
		private string HardwareQCIndexEnum(HardwareQCIndex value)
		{
			switch (value)
			{
				case HardwareQCIndex.Gain: return "Gain";
				case HardwareQCIndex.Voltage: return "Voltage";
				default: return string.Empty;
			}
		}

		/// <summary>
		/// Writes data set, geometry, bit field and algorithm/constraint code, the optional input
		/// gate, then formats, axis, Y range, G1/G2 bounds and ratio.
		/// </summary>
		private void CellCyclePlotSheetItem(CellCyclePlotSheetItem value)
		{
			Attribute("D", value.DataSetRef.Index);
			Attribute("E", value.CanonicalGeometry);			// canonical geometry
			Attribute("F", value.BitField);
			Attribute("U", value, CellCyclePlotSheetItemEnum);

			if (value.InputGate != null)
				Attribute("G", value.InputGate.Name);

			if (value.InputGate != null)
				Attribute("J", value.InputGate.DataSetRef.Index);

			Element("A", value.Annotations, "A", Annotation);
			Element("L", value.Lines, "L", Line);

			Element("AM", value.AxisFormat.Canonical);
			// value.VisibleGates may equal null here
			Element("T", value.Title);
			Element("TM", value.TitleFormat.Canonical);
			Element("TextM", value.TextFormat.Canonical);
			Element("X", value.Axis, PlotAxis);
			Element("YAxisMaximum", value.YAxisMaximum);
			Element("YAxisMinimum", value.YAxisMinimum);
			Element("G1Min", value.G1Min);
			Element("G1Max", value.G1Max);
			Element("G2Min", value.G2Min);
			Element("G2Max", value.G2Max);
			Element("Ratio", value.Ratio);
		}

		/// <summary>
		/// Writes a histogram zoom marker: bit field, measurement, ID, selection flag, previous and
		/// world X range, type name, and the current axis scale code.
		/// </summary>
		private void PutZoomInMarker(ZoomInMarker value)
		{
			Attribute("B", value.BitField);
			Attribute("M", value.MeasurementName);
			Attribute("I", value.ID);
			Attribute("ST", value.IsSelected.ToString());	
			Attribute("PX0", value.PreviousX0);
			Attribute("PX1", value.PreviousX1);
			Attribute("T", value.Type.ToString());
			Attribute("WX0", value.WorldX0);
			Attribute("WX1", value.WorldX1);
			Attribute("AX0", value.CurrentAxis.Scale, ScaleEnum);
		}

		/// <summary>
		/// Writes the same G/J pair as GateReference for one color-event gate.
		/// </summary>
		private void SaveColorEventConfig(Gate value)
		{
			Attribute("G", value.Name);
			Attribute("J", value.DataSetRef.Index);
		}

		/// <summary>
		/// Color mode and Y scale each give one character; for example Event mode with a Percent
		/// axis gives "EP". Unlisted values throw.
		/// </summary>
		private string HistogramPlotSheetItemEnum( HistogramPlotSheetItem value )
		{
			char first, second;
			// don't forget to reverse these too
			switch (value.ColorMode)
			{
				case ColorMode.Density: first = 'D'; break;
				case ColorMode.Event: first = 'E'; break;
				case ColorMode.Solid: first = 'S'; break;
				default: throw (new NotSupportedException("unknown color mode"));
			}
			switch (value.YAxisScale)
			{
				case BinScale.Count: second = 'C'; break;
				case BinScale.Percent: second = 'P'; break;
				default: throw (new NotSupportedException("unknown axis scale"));
			}
			return string.Format(CultureInfo.InvariantCulture, "{0}{1}", first, second);
		}

		/// <summary>
		/// Algorithm and constraint type each give one character; for example Fox with ratio
		/// constraints gives "FI". Unlisted values throw.
		/// </summary>
		private string CellCyclePlotSheetItemEnum( CellCyclePlotSheetItem value )
		{
			char first, second;
			// don't forget to reverse these too
			switch (value.AlgorithmType)
			{
				case CellCycleAnalysis.Alogrithm.Fox: first = 'F'; break;
				case CellCycleAnalysis.Alogrithm.OrmerodJVWartson: first = 'O'; break;
				case CellCycleAnalysis.Alogrithm.PNDean: first = 'P'; break;
				default: throw (new NotSupportedException("unknown cellcycle algorithm"));
			}
			switch (value.ConstraintType)
			{
				case ConstraintsType.unconstraints: second = 'U'; break;
				case ConstraintsType.ratio: second = 'I'; break;
				case ConstraintsType.range: second = 'G'; break;
				default: throw (new NotSupportedException("unkonw cellcycle constraints"));
			}
			return string.Format(CultureInfo.InvariantCulture, "{0}{1}", first, second);
		}

		/// <summary>
		/// Writes formats and the last import path, and the image data only when a cache item
		/// exists.
		/// </summary>
		private void ImageSheetItem(ImageSheetItem value)
		{
			Attribute("E", value.CanonicalGeometry);			// canonical geometry
			Attribute("F", value.BitField);
			Attribute("U", value, ImageSheetItemEnum);

			Element("AM", value.AxisFormat.Canonical);
			Element("T", value.Title);
			Element("TM", value.TitleFormat.Canonical);
			Element("TextM", value.TextFormat.Canonical);
			Element("LastImportPath", value.LastImportPath);
			if (value.CacheItem != null)
			{
				// Going through FileCacheItem registers and promotes the image's cache file as
				// well as writing its name.
				Element("Data", value.CacheItem, FileCacheItem);
			}
		}

		/// <summary>
		/// Fit and MaintainAspectRatio map to "F" and "M"; other styles throw.
		/// </summary>
		private string ImageSheetItemEnum(ImageSheetItem value)
		{
			switch (value.FitStyle)
			{
				case FitStyle.Fit: return "F";
				case FitStyle.MaintainAspectRatio: return "M";
				default: throw (new NotSupportedException("unknown fit style"));
			}
		}

		/// <summary>
		/// Writes formats, even/odd row colors, then one "Row" per row.
		/// </summary>
		private void InformationSheetItem(InformationSheetItem value)
		{
			Attribute("E", value.CanonicalGeometry);			// canonical geometry
			Attribute("F", value.BitField);

			Element("AM", value.AxisFormat.Canonical);
			Element("T", value.Title);
			Element("TM", value.TitleFormat.Canonical);
			Element("TextM", value.TextFormat.Canonical);
			Element("TSF", value.StatisticsFormat.Canonical);

			Element("EvenColor", Serializer.ColorPattern(value.EvenColor));
			Element("OddColor", Serializer.ColorPattern(value.OddColor));

			// The sheet item itself is passed as the row collection, each row holding a label and
			// a value.
			Element("Rows", value, "Row", InformationSheetItemRow);
		}

		/// <summary>
		/// Writes formats, then column definitions under "Cols" and row data under "Rows".
		/// </summary>
		private void InformationExSheetItem(InformationExSheetItem value)
		{
			Attribute("E", value.CanonicalGeometry);			// canonical geometry
			Attribute("F", value.BitField);

			Element("AM", value.AxisFormat.Canonical);
			Element("T", value.Title);
			Element("TM", value.TitleFormat.Canonical);
			Element("TextM", value.TextFormat.Canonical);
			
			Element("Cols", value.ColumnDefinitions, "Col", InformationExSheetItemColumn);
			Element("Rows", value.RowDataList, "Row", WriteInformationExRow);
		}

		/// <summary>
		/// Each row is a map from column ID to cell text; a null or empty map leaves its "Row"
		/// element empty, otherwise each cell becomes a "Col" child.
		/// </summary>
		private void WriteInformationExRow(IDictionary<Guid, string> value)
		{
			if (value == null || value.Count == 0) return;
			foreach (var item in value)
			{
				Element("Col", item, WriteInformationExCell);
			}
		}

		/// <summary>
		/// K holds the column's Guid and V the cell text, which ties each cell to a column
		/// definition by ID.
		/// </summary>
		private void WriteInformationExCell(KeyValuePair<Guid, string> value)
		{
			Attribute("K", value.Key);
			Attribute("V", value.Value);
		}

		/// <summary>
		/// Writes a column's header and cell styling as attributes and its Id as text content; a
		/// null definition leaves the element empty.
		/// </summary>
		private void InformationExSheetItemColumn(InformationExColumnDefinition value)
		{
			if (value == null) return;

			Attribute("CBD", value.CanBeDeleted.ToString());
			Attribute("C", value.Caption);
			Attribute("CBC", Serializer.ColorPattern(value.CellsBackgroundColor));
			Attribute("CFC", Serializer.ColorPattern(value.CellsFontColor));
			Attribute("CFF", value.CellsFontFamilyName);
			Attribute("CFS", value.CellsFontSize);
			Attribute("HBC", Serializer.ColorPattern(value.HeaderBackgroundColor));
			Attribute("HFC", Serializer.ColorPattern(value.HeaderFontColor));
			Attribute("HFF", value.HeaderFontFamilyName);
			Attribute("HFS", value.HeaderFontSize);
			Attribute("HTA", value.HeaderTextAlignment, AlignmentToString);
			Attribute("ICF", value.IsCellsFontInBold.ToString());
			Attribute("IHF", value.IsHeaderFontInBold.ToString());
			Attribute("CW", value.ColumnWidth);

			_Serializer.WriteString(value.Id.ToString());
		}

		/// <summary>
		/// Center, Right and Left map to "C", "R" and "L"; any other value gives an empty string
		/// instead of throwing.
		/// </summary>
		private string AlignmentToString(CaptionAlignment arg)
		{
			string alignment = string.Empty;
			switch (arg)
			{
				case CaptionAlignment.Center:
					alignment = "C";
					break;
				case CaptionAlignment.Right:
					alignment = "R";
					break;
				case CaptionAlignment.Left:
					alignment = "L";
					break;
				default:
					break;
			}
			return alignment;
		}

		/// <summary>
		/// Row entry 0 is written as the label and entry 1 as the value.
		/// </summary>
		private void InformationSheetItemRow(InformationSheetItemRow value)
		{
			Element("Label", value[0]);
			Element("Value", value[1]);
		}

		/// <summary>
		/// For all three scale-coefficient writers, X holds Max and M holds Min.
		/// </summary>
		private void LinearScaleCoefficients(LinearScaleCoefficients value)
		{
			Attribute("DR", value.DisplayRange);
			Attribute("OFF", value.Offset);
			Attribute("X", value.Max);
			Attribute("M", value.Min);
		}

		private void LogarithmicScaleCoefficients(LogarithmicScaleCoefficients value)
		{
			Attribute("D", value.Decades);
			Attribute("DR", value.DisplayRange);
			Attribute("X", value.Max);
			Attribute("M", value.Min);
		}

		private void LogicleScaleCoefficients(LogicleScaleCoefficients value)
		{
			Attribute("D", value.Decades);
			Attribute("DR", value.DisplayRange);
			Attribute("W", value.Width);
			Attribute("X", value.Max);
			Attribute("M", value.Min);
		}

		/// <summary>
		/// Writes one metadata entry as Key and Value child elements.
		/// </summary>
		private void Metadata(KeyValuePair<string, string> value)
		{
			Element("Key", value.Key);
			Element("Value", value.Value);
		}

		private void MetadataCollection(MetadataCollection value)
		{
			foreach (var entry in value)
				Element("Entry", entry, Metadata);
		}

		/// <summary>
		/// Writes name, measurement type code and force-update flag as attributes, then
		/// description, detector, ID, range, sort type and scale coefficients.
		/// </summary>
		private void Measurement(Measurement value)
		{
			Attribute("N", value.Name);
			Attribute("T", value.MeasurementType, SignalMeasurementEnum);
			Attribute("FU", value.IsForceUpdateRange.ToString());
			Element("Description", value.Description);
			Element("Detector", value.DetectorName);
			Element("ID", value.ID);
			Element("Range", value._Range);
			// TimeStep is written only for Time measurements that have a step value.
			if (value.MeasurementType == SignalMeasurement.Time && value.TimeStep != null)
				Element("TimeStep", value.TimeStep.Value);

			Element("IndexSorting", value.SortType.ToString());
			Element("Scales", value.ScaleCoefficients, ScaleCoefficients);
		}

		/// <summary>
		/// Refers to a measurement by name only.
		/// </summary>
		private void MeasurementRef(Measurement value)
		{
			Attribute("N", value.Name);
		}

		/// <summary>
		/// Writes an overlay layer's data set, gate, X/Y measurements and scales, alpha, line style
		/// and thickness, smoothing, titles and fill color.
		/// </summary>
		private void OverlayLayer(OverlayLayer value)
		{
			Attribute("D", value.DataSetRef.Index);
			Attribute("F", value.BitField);

			if (null != value.InputGate)
				Attribute("G", value.InputGate.Name);

			if (null != value.InputGate)
				Attribute("J", value.InputGate.DataSetRef.Index);

			if (null != value.Measurement)
				Attribute("M", value.Measurement.Name);

			if (null != value.MeasurementY)
				Attribute("MY", value.MeasurementY.Name);

			Attribute("S", value.Scale, ScaleEnum);
			Attribute("SY", value.ScaleY, ScaleEnum);
			// Alpha and line style are written as integer casts.
			Attribute("Alpha", (int)value.Alpha);
			Attribute("LS", (int)value.LineStyle);			
			Attribute("LT", value.LineThickness);
			Attribute("SL", value.SmoothLevel);

			Element("T", value.Title);
			Element("TY", value.TitleY);
			Element("FillColor", Serializer.ColorPattern(value.FillColor));
		}

		private void OverlayLayerCollection(OverlayLayerCollection value)
		{
			// we write it back out to XML in the opposite order to keep them consistent when we deserialize
			foreach (var layer in value.Reverse())
				Element("Layer", layer, OverlayLayer);
		}

		/// <summary>
		/// Writes a marker's bit field and name, label offset, X range and Y position.
		/// </summary>
		private void OverlayMarker(OverlayMarker value)
		{
			Attribute("F", value.BitField);
			Attribute("N", value.Name);
			Element("LabelOffset", value.LabelOffset, PointM);
			Element("X0", value.X0);
			Element("X1", value.X1);
			Element("Y", value.Y);
		}

		/// <summary>
		/// Writes plot, statistics and scale-statistics bit fields and the packed code as
		/// attributes, then formats, markers, layers, axis settings and graphic options.
		/// </summary>
		private void OverlaySheetItem( OverlaySheetItem value )
		{
			Attribute("E", value.CanonicalGeometry);			// canonical geometry
			Attribute("F", value.BitField);
			Attribute("P", value.Statistics.BitField);
			Attribute("R", value.ScaleStatistics.BitField);
			Attribute("RY", value.ScaleStatisticsY.BitField);
			Attribute("U", value, OverlaySheetItemEnum);

			Element("A", value.Annotations, "A", Annotation);
			Element("L", value.Lines, "L", Line);

			Element("AM", value.AxisFormat.Canonical);
			Element("T", value.Title);
			Element("TM", value.TitleFormat.Canonical);
			Element("TextM", value.TextFormat.Canonical);
			Element("TSF", value.StatisticsFormat.Canonical);

			Element("Alpha", value.Alpha);
			Element("Markers", value.Markers, "Marker", OverlayMarker);
			Element("OverlayLayers", value.OverlayLayers, OverlayLayerCollection);

			Element("XAxisLabel", value.XAxisLabel);
			Element("YAxisMaximum", value.YAxisMaximum);
			Element("YAxisMinimum", value.YAxisMinimum);

			// The graphic and histogram types are stored by enum member name.
			string graphicType = value.OverlayGraphicType.ToString();
			string histgramType = value.OverlayHistogramType.ToString();
			Element("GraphicType", graphicType);
			Element("HistogramType", histgramType);
			// The angled thumb offset ratio is split into separate X and Y elements.
			Element("ThumbXOffsetRatio", value.AngledThumbOffsetRatio.X);
			Element("ThumbYOffsetRatio", value.AngledThumbOffsetRatio.Y);
		}

		/// <summary>
		/// Image size codes here are '1', '2', '5', 'L' and 'X', unlike the radar and scatter
		/// codes; for example Percent with Size512 gives "P5".
		/// </summary>
		private string OverlaySheetItemEnum( OverlaySheetItem value )
		{
			char first = 'C';
			char second = '2';
			switch (value.YAxisScale)
			{
				case BinScale.Count: first = 'C'; break;
				case BinScale.Percent: first = 'P'; break;
				case BinScale.PercentMax: first = 'M'; break;
				default: throw (new NotSupportedException("unknown bin scale"));
			}
			switch (value.ImageSize)
			{
				case ImageSize.Size128: second = '1'; break;
				case ImageSize.Size256: second = '2'; break;
				case ImageSize.Size512: second = '5'; break;
				case ImageSize.Size1024: second = 'L'; break;
				case ImageSize.Size2048: second = 'X'; break;
				default: throw (new NotSupportedException("unknown plot size"));
			}
			return string.Format(CultureInfo.InvariantCulture, "{0}{1}", first, second);
		}

		/// <summary>
		/// Writes geometry, bit field, text format and page-number format code, then formats and
		/// title.
		/// </summary>
		private void PageNumberSheetItem(PageNumberSheetItem value)
		{
			Attribute("E", value.CanonicalGeometry);			// canonical geometry
			Attribute("F", value.BitField);
			Attribute("M", value.TextFormat.Canonical);
			Attribute("U", value, PageNumberSheetItemEnum);

			Element("AM", value.AxisFormat.Canonical);
			Element("T", value.Title);
			Element("TM", value.TitleFormat.Canonical);
			Element("TextM", value.TextFormat.Canonical);
		}

		/// <summary>
		/// Three page-number formats map to single letters; others throw.
		/// </summary>
		private string PageNumberSheetItemEnum(PageNumberSheetItem value)
		{
			switch (value.PageNumberFormat)
			{
				case PageNumberFormat.CurrentPageOnly: return "C";
				case PageNumberFormat.Long: return "L";
				case PageNumberFormat.Short: return "S";
				default: throw (new NotSupportedException("unknown page number format"));
			}
		}

		/// <summary>
		/// The range is "min;max" in the invariant culture with the default numeric format, so 0
		/// and 1024 give "0;1024"; the label is written as text content.
		/// </summary>
		private void PlotAxis(IPlotAxis value)
		{
			string range = string.Format(CultureInfo.InvariantCulture, "{0};{1}", value.Minimum, value.Maximum);

			Attribute("F", value.BitField);
			Attribute("R", value.Statistics.BitField);

			if (null != value.Measurement)
				Attribute("M", value.Measurement.Name);
			
			Attribute("S", value.Scale, ScaleEnum);
			Attribute("W", range);

			_Serializer.WriteString(value.Label);
		}
		
		/// <summary>
		/// Writes the sheet's ID, name, grouping code and zoom, the QC flags, the scroll position,
		/// and then its nodes directly inside the sheet element.
		/// </summary>
		private void PlotSheet(PlotSheet value)
		{
			// The anchor point and maximized node IDs are included only with application state.
			if (_IncludeAppState)
			{
				if (null != value.AnchorPoint)
					Attribute("A", value.AnchorPoint.ID);
			}

			Attribute("I", value.ID);
			Attribute("N", value.Name);
			Attribute("U", value, PlotSheetEnum);
			Attribute("Z", value.Zoom);
			Attribute("IsQCPlotSheet", value.IsQCPlotSheet.ToString());
			Attribute("ReadOnly", value.IsQCTemplatePlotSheet.ToString());
			if (_IncludeAppState)
			{
				if (null != value.MaximizedNode)
					Attribute("MaximizedNode", value.MaximizedNode.ID);
			}

			Element("ScrollPosition", value.ScrollPosition, PointM);
			// The plot sheet itself is enumerated as its list of sheet item nodes.
			SheetItemNodeList("Node", value);
		}

		/// <summary>
		/// DataSet and Freeform grouping map to "D" and "F"; others throw.
		/// </summary>
		private string PlotSheetEnum(PlotSheet value)
		{
			switch (value.GroupingMode)
			{
				case GroupingMode.DataSet: return "D";
				case GroupingMode.Freeform: return "F";
				default: throw (new NotSupportedException("unknown grouping mode"));
			}
		}

		/// <summary>
		/// Round-trip invariant formatting, e.g. (1.5, -2) gives "1.5,-2".
		/// </summary>
		private string PointAsString(PointM value)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0:R},{1:R}", value.X, value.Y);
		}

		/// <summary>
		/// Writes a point as element text in the same "x,y" form used by point attributes.
		/// </summary>
		private void PointM(PointM value)
		{
			_Serializer.WriteString(PointAsString(value));
		}

		/// <summary>
		/// Writes protocol flags as attributes, then detectors, measurements, parameters, gates,
		/// constraints, sheets, compensation and optional acquisition, AC, LIS and custom QC data.
		/// </summary>
		private void Protocol(Protocol value)
		{
			Attribute("F", value.BitField);
			Attribute("N", value.Name);
			Attribute("C", value.CurrentMode.ToString());
			Attribute("O", value.VersionIsOld.ToString());
			Attribute("YL", value.CYTInforLoaded.ToString());

			Element("Detectors", value.Detectors, "Detector", Detector);
			Element("Measurements", value.Measurements, "Measurement", Measurement);
			// Only the dictionary's values are written; each parameter already carries its name.
			Element("CustomizedParameters", value.CustomizedParameters.Values.ToList(), "Parameter", Parameter);
			Element("LinkIdentifier", value.LinkIdentifier);
			Element("DefaultEventColor", Serializer.ColorPattern(value.DefaultEventColor));

			// Gates are written before gate constraints and gate history, which refer to gates by
			// name and data set index.
			Element("Gates", value.Gates, GateList);
			Element("GateConstraints", value.GateConstraints, GateConstraintCollection);
			Element("GateHistory", value.GateHistory, "Gate", GateReference);
			Element("Sheets", value.Sheets, SheetList);
			Element("SheetItemConstraints", value.SheetItemConstraints, SheetItemConstraintCollection);
			Element("Compensation", value.Compensation, DetectorCompensation);
			if (value.AcquisitionSettings != null)
				Element("AcquisitionSettings", value.AcquisitionSettings, GalliosAcquisitionSettings);


			// The Statistics element receives the whole protocol and writes AC settings for its
			// data sets.
			Element("Statistics", value, StatisticsSetting);
			Element("LISExportItem", value, LISExportItem);
			// The custom QC list is written only when it has entries.
			if (value.CustomQCList.Count > 0)
			{
				Element("CustomQCList", value.CustomQCList, "CustomQCIndex", CustomQcIndex);
			}
		}

		/// <summary>
		/// Writes a custom QC index's Id, Name and Expression as attributes.
		/// </summary>
		private void CustomQcIndex(CustomQCIndex index)
		{
			Attribute("Id", index.Id);
			Attribute("Name", index.Name);
			Attribute("Expression", index.Expression);
		}

		/// <summary>
		/// Writes the parameter's name and enabled flag, description, formula and the names it
		/// references.
		/// </summary>
		private void Parameter(Model.CustomizedParameter parameter)
		{
			Attribute("Name", parameter.Name);
			Attribute("LF", parameter.IsEnabled.ToString(CultureInfo.InvariantCulture));
			Element("Description", parameter.Description);
			Element("Formula", parameter.PlainFormula);
			Element("RefParams", parameter.ReferencedParams.ToList(), "RefParam", ReferencedParameter);
		}

		/// <summary>
		/// Writes one referenced parameter name as the "Name" attribute.
		/// </summary>
		private void ReferencedParameter(string name)
		{
			Attribute("Name", name);
		}

		/// <summary>
		/// Writes exported plots, statistics and keywords in that order, then the selected plot
		/// node, sample and universal IDs and the FCS sample ID flag, all directly inside the
		/// LISExportItem element.
		/// </summary>
		private void LISExportItem( Protocol value )
		{
			ObservableCollection<LISNodeItem> items = value.LISExportItem.ExportPlots;
			foreach (var item in items)
			{
				Element("LISExportPlot", item, LISNodeItem);
			}
			{
				ObservableCollection<LISNodeItem> items1 = value.LISExportItem.ExportStatistics;
				foreach (var item in items1)
				{
					Element("LISExportStatistic", item, LISNodeItem);
				}
				{
					ObservableCollection<LISNodeItem> items2 = value.LISExportItem.ExportKeyWords;
					foreach (var item in items2)
					{
						Element("LISExportKeyWord", item, LISNodeItem);
					}
					Element("SelectPlotNodeId", value.LISExportItem.SelectPlotNodeId);
					Element("SampleID", value.LISExportItem.SampleID);
					Element("UniversalID", value.LISExportItem.UniversalID);
					Element("UseFCSSampleID", value.LISExportItem.UseFCSSampleID);
				}
			}
		}

		/// <summary>
		/// Channel, description, value and ID are always written; the item type then decides which
		/// source element follows, and any other type gets none.
		/// </summary>
		private void LISNodeItem(LISNodeItem item)
		{
			Element("Channel", item.Channel);
			Element("Description", item.Description);
			Element("Value", item.Value);
			Element("ID", item.ID);
			switch (item.LISItemType)
			{
				case ItemType.StatisticItem:
					Element("LISStatisticItemSource", item.LISStatisticItemSource, SelectStatisticItem);
					break;
				case ItemType.KeyWordItem:
					Element("LISKeyWordItemSource", item.LISKeyWordItemSource, KeyWordItem);
					break;
				case ItemType.PlotItem:
				case ItemType.Information:
					Element("LISSheetItemNodeID", item.LISSheetItemNodeID);
					break;
			}
		}

		/// <summary>
		/// Plot, keyword and statistic items map to "P", "K" and "S"; every other type gives "U".
		/// </summary>
		private string ItemTypeEnum(ItemType type)
		{
			switch (type)
			{
				case ItemType.PlotItem:
					return "P";

				case ItemType.KeyWordItem:
					return "K";
					
				case ItemType.StatisticItem:
					return "S";

				default:
					return "U";
			}
		}

		/// <summary>
		/// A missing GateId is written as -1; a null item leaves the element empty.
		/// </summary>
		private void SelectStatisticItem(SelectStatisticItem item)
		{
			if (item != null)
			{
				Attribute("ScaleType", item.ScaleType, ScaleEnum);

				Element("ParameterStatisticIndex", item.ParameterStatisticIndex);
				Element("PopulationStatisticIndex", item.PopulationStatisticIndex);
				Element("DataSetIndex", item.DataSetIndex);
				Element("DataSetName", item.DataSetName);
				Element("GateId", item.GateId.HasValue ? item.GateId.GetValueOrDefault() : -1);
				Element("GateName", item.GateName);
				Element("ParameterIndex", item.ParameterIndex);
				Element("ParameterName", item.ParameterName);
				Element("ScaleName", item.ScaleName);
				Element("StatisticName", item.StatisticName);
				Element("Value", item.Value);
				Element("IsValid", item.IsValid);
			}
		}

		/// <summary>
		/// Writes keyword ID, key, value and data set index; a null item leaves the element empty.
		/// </summary>
		private void KeyWordItem(KeyWordItem item)
		{
			if (item != null)
			{
				Element("ID", item.ID);
				Element("Key", item.Key);
				Element("Value", item.Value);
				Element("DataSetIndex", item.DataSetIndex);
			}
		}

		/// <summary>
		/// Writes one "AcSetting" element for each data set reference whose data set has AC
		/// settings, in DataSetRefs order.
		/// </summary>
		private void StatisticsSetting(Protocol value)
		{
			DataSet dataSet;
			foreach (var dataSetRef in value.DataSetRefs)
			{
				dataSet = dataSetRef.DataSet;
				if (null != dataSet.ACSetting) {
			        Element("AcSetting", dataSetRef, WriteAcSetting);
				}
			}
		}

		/// <summary>
		/// Writes the four quadrant gates as name/index attribute pairs.
		/// </summary>
		private void QuadrantGateConstraint(QuadrantGateConstraint value)
		{
			Attribute("LLG", value.LowerLeft.Name);
			Attribute("LLJ", value.LowerLeft.DataSetRef.Index);
			Attribute("LRG", value.LowerRight.Name);
			Attribute("LRJ", value.LowerRight.DataSetRef.Index);
			Attribute("ULG", value.UpperLeft.Name);
			Attribute("ULJ", value.UpperLeft.DataSetRef.Index);
			Attribute("URG", value.UpperRight.Name);
			Attribute("URJ", value.UpperRight.DataSetRef.Index);
		}

		/// <summary>
		/// Writes the same four corner gate pairs as a quadrant constraint, plus the four arm
		/// lengths.
		/// </summary>
		private void StaggeredGateConstraint(StaggeredGateConstraint value)
		{
			Attribute("LLG", value.LowerLeft.Name);
			Attribute("LLJ", value.LowerLeft.DataSetRef.Index);
			Attribute("LRG", value.LowerRight.Name);
			Attribute("LRJ", value.LowerRight.DataSetRef.Index);
			Attribute("ULG", value.UpperLeft.Name);
			Attribute("ULJ", value.UpperLeft.DataSetRef.Index);
			Attribute("URG", value.UpperRight.Name);
			Attribute("URJ", value.UpperRight.DataSetRef.Index);
			Attribute("LT", value.LeftLength);
			Attribute("RT", value.RightLength);
			Attribute("LR", value.LowerLength);
			Attribute("UR", value.UpperLength);
		}

        /// <summary>
        /// Writes only the first gate of each linked constraint as a reference, so each inner
        /// constraint needs at least one gate.
        /// </summary>
        private void LinkQuadrantGateConstraint(LinkMultiQuadrantGatesConstraint value)
        {
            foreach (var constraint in value.LinkGateConstraintList)
            {
                var gate = constraint.Gates.ToArray()[0];
                Element("Gate", gate, GateReference);
            }
        }

        /// <summary>
        /// Writes one "ConstraintKeyValuePair" element per key constraint in the link map.
        /// </summary>
        private void LinkQuadrantAndDividerConstraint(LinkVerticalAndStaggeredGatesConstraint linkVerticalAndQuadrant)
        {
            foreach (var key in linkVerticalAndQuadrant.VerticalAndQuadrantLinkHash.Keys)
            {
                Element("ConstraintKeyValuePair", key, WriteKeyPairValue);
            }
        }

        /// <summary>
        /// Takes the key constraint's first gate, uses the first vertical-and-staggered link
        /// constraint found on that gate, and writes the key gate followed by the first gate of
        /// each mapped constraint; the key gate must carry such a constraint whose map contains the
        /// key.
        /// </summary>
        private void WriteKeyPairValue(GateConstraint keyConstraint)
        {
            LinkVerticalAndStaggeredGatesConstraint valueConstraint = null;
            
            Gate keyGate = keyConstraint.Gates.ToArray()[0];

            foreach (var item in keyGate.Constraints)
            {
                if (item is LinkVerticalAndStaggeredGatesConstraint)
                {
                    valueConstraint = item as LinkVerticalAndStaggeredGatesConstraint;
                    break;
                }
            }
            Element("KeyGate", keyGate, GateReference);

            IList<GateConstraint> items = valueConstraint.VerticalAndQuadrantLinkHash[keyConstraint];

            foreach (var item in items)
            {
                var currentGate = item.Gates.ToArray()[0];
                Element("ValueGate", currentGate, GateReference);
            }
        }

		/// <summary>
		/// Writes a radar axis's length, angle, measurement name and scale code as attributes, then
		/// animation flag and label.
		/// </summary>
		private void RadarPlotAxis(RadarPlotAxis value)
		{
			Attribute("H", value.Length);
			Attribute("L", value.Angle);
			Attribute("M", value.MeasurementName);
			Attribute("S", value.Scale, ScaleEnum);
			Element("IsAnimating", value.IsAnimating);
			Element("Label", value.Label);
		}

		/// <summary>
		/// Writes plot attributes, then formats, visible gates, animation rate, axes and origin.
		/// </summary>
		private void RadarPlotSheetItem(RadarPlotSheetItem value)
		{
			Attribute("D", value.DataSetRef.Index);
			Attribute("E", value.CanonicalGeometry);			// canonical geometry
			Attribute("F", value.BitField);

			if (null != value.InputGate)
				Attribute("G", value.InputGate.Name);

			if (null != value.InputGate)
				Attribute("J", value.InputGate.DataSetRef.Index);

			Attribute("P", value.Statistics.BitField);
			Attribute("U", value, RadarPlotSheetItemEnum);
			Attribute("Z", value.Zoom);

			Element("A", value.Annotations, "A", Annotation);
			Element("L", value.Lines, "L", Line);

			Element("AM", value.AxisFormat.Canonical);
			Element("G", value.VisibleGates, "Gate", GateReference);
			Element("T", value.Title);
			Element("TM", value.TitleFormat.Canonical);
			Element("TextM", value.TextFormat.Canonical);
			Element("TSF", value.StatisticsFormat.Canonical);
			Element("AnimationRate", value.AnimationRate);
			Element("Axes", value.Axes, "Axis", RadarPlotAxis);
			Element("Origin", value.Origin, PointM);
		}

		/// <summary>
		/// Size codes '7' to 'B' match the scatter plot codes; for example Density with Size1024
		/// gives "DA". Unlisted values throw.
		/// </summary>
		private string RadarPlotSheetItemEnum( RadarPlotSheetItem value )
		{
			char first = 'S', second = '8';
			switch (value.ColorMode)
			{
				case ColorMode.Density: first = 'D'; break;
				case ColorMode.Event: first = 'E'; break;
				case ColorMode.Solid: first = 'S'; break;
				default: throw (new NotSupportedException("unknown color mode"));
			}
			switch (value.ImageSize)
			{
				case ImageSize.Size128: second = '7'; break;
				case ImageSize.Size256: second = '8'; break;
				case ImageSize.Size512: second = '9'; break;
				case ImageSize.Size1024: second = 'A'; break;
				case ImageSize.Size2048: second = 'B'; break;
				default: throw (new NotSupportedException("unknown plot size"));
			}
			return string.Format(CultureInfo.InvariantCulture, "{0}{1}", first, second);
		}

		/// <summary>
		/// Writes the anchor point (with application state), ID, name and zoom, then the left and
		/// right sheet IDs (-1 when a slot is null) and the active index; ReportSheets must hold at
		/// least two entries.
		/// </summary>
		private void ComparedReportSheet(ComparedSheet value)
		{
			if (_IncludeAppState)
			{
				if (null != value.AnchorPoint)
					Attribute("A", value.AnchorPoint.ID);
			}

			Attribute("I", value.ID);
			Attribute("N", value.Name);
			Attribute("Z", value.Zoom);
			Element("LeftSheetId", value.ReportSheets[0] != null ? value.ReportSheets[0].ID : -1);
			Element("RightSheetId", value.ReportSheets[1] != null ? value.ReportSheets[1].ID : -1);
			Element("ActiveSheetIndex", value.ActiveSheetIndex);
		}

		/// <summary>
		/// Writes page layout, scroll position and grid flag, then regular nodes under "Node" and
		/// master nodes under "MasterNode".
		/// </summary>
		private void ReportSheet(ReportSheet value)
		{
			if (_IncludeAppState)
			{
				if (null != value.AnchorPoint)
					Attribute("A", value.AnchorPoint.ID);
			}

			Attribute("I", value.ID);
			Attribute("N", value.Name);
			Attribute("U", value, ReportSheetEnum);
			Attribute("Z", value.Zoom);
			Attribute("ReadOnly", value.IsQCTemplatePlotSheet.ToString());

			Element("BottomMargin", value.BottomMargin);
			Element("LeftMargin", value.LeftMargin);
			Element("PageSize", value.PageSize, SizeM);
			Element("RightMargin", value.RightMargin);
			Element("ScrollPosition", value.ScrollPosition, PointM);
			Element("ShowGrid", value.ShowGrid);
			Element("TopMargin", value.TopMargin);

			SheetItemNodeList("Node", value);
			SheetItemNodeList("MasterNode", value.MasterNodes);
		}

		/// <summary>
		/// The sheet visitor uses this writer for compared sheets; a null left or right sheet is
		/// written as ID -1.
		/// </summary>
		private void ComparedSheet(ComparedSheet value)
		{
			if (_IncludeAppState)
			{
				if (null != value.AnchorPoint)
					Attribute("A", value.AnchorPoint.ID);
			}

			Attribute("I", value.ID);
			Attribute("N", value.Name);
			Attribute("Z", value.Zoom);
			Element("LeftSheetId", value.ReportSheets[0] != null ? value.ReportSheets[0].ID : -1);
			Element("RightSheetId", value.ReportSheets[1] != null ? value.ReportSheets[1].ID : -1);
			Element("ActiveSheetIndex", value.ActiveSheetIndex);
		}

		/// <summary>
		/// Landscape and Portrait map to "L" and "P"; others throw.
		/// </summary>
		private string ReportSheetEnum(ReportSheet value)
		{
			switch (value.PageOrientation)
			{
				case PageOrientation.Landscape: return "L";
				case PageOrientation.Portrait: return "P";
				default: throw (new NotSupportedException("unknown page orientation"));
			}
		}

		/// <summary>
		/// Shared scale code for most "S"-style attributes: Linear "I", Logarithmic "O", Logicle
		/// "C", Unknown "U"; others throw.
		/// </summary>
		private string ScaleEnum(Scale value)
		{
			switch (value)
			{
				case Scale.Linear: return "I";
				case Scale.Logarithmic: return "O";
				case Scale.Logicle: return "C";
				case Scale.Unknown: return "U";
				default: throw (new NotSupportedException("unknown scale"));
			}
		}

		/// <summary>
		/// Writes color-band and event settings, data set, geometry, optional input gate and packed
		/// code, then formats, visible gates, both axes, zoom markers and color-event gates.
		/// </summary>
		private void ScatterPlotSheetItem(ScatterPlotSheetItem value)
		{
			Attribute("B", value.ColorBands);
			Attribute("D", value.DataSetRef.Index);
			Attribute("E", value.CanonicalGeometry);			// canonical geometry
			Attribute("F", value.BitField);
			
			Attribute("CEE", value.ColorEventEnabled.ToString());
			Attribute("CBN", value.ColorBandNum);
			Attribute("CS", value.CustomColorBandStart);
			Attribute("CE", value.CustomColorBandEnd);
			Attribute("DEI", value.DisplayEventInfo);

			if (null != value.InputGate)
				Attribute("G", value.InputGate.Name);

			if (null != value.InputGate)
				Attribute("J", value.InputGate.DataSetRef.Index);

			Attribute("P", value.Statistics.BitField);
			Attribute("U", value, ScatterPlotSheetItemEnum);

			Element("A", value.Annotations, "A", Annotation);
			Element("L", value.Lines, "L", Line);

			Element("AM", value.AxisFormat.Canonical);
			Element("G", value.VisibleGates, "Gate", GateReference);
			Element("T", value.Title);
			Element("TM", value.TitleFormat.Canonical);
			Element("TextM", value.TextFormat.Canonical);
			Element("TSF", value.StatisticsFormat.Canonical);
			Element("X", value.XAxis, PlotAxis);
			Element("Y", value.YAxis, PlotAxis);

			Element("ZML", value.ZoomMarkers, "ZML", PutRectZoomInMarker);


			Element("CEL", value.ColorEventList, "Gate", SaveColorEventConfig);
		}

		/// <summary>
		/// Scatter zoom markers are cast to RectangleZoomInMarker, so every marker in the list must
		/// be of that type; both X and Y ranges and both axis scales are written.
		/// </summary>
		private void PutRectZoomInMarker(ZoomInMarker value)
		{
			RectangleZoomInMarker marker = value as RectangleZoomInMarker;
			Attribute("T", marker.Type.ToString());
			Attribute("B", marker.BitField);
			Attribute("M", marker.MeasurementName);
			Attribute("MY", marker.YAxisMeasurementName);
			Attribute("I", marker.ID);
			Attribute("ST", marker.IsSelected.ToString());	
			Attribute("PX0", marker.PreviousX0);
			Attribute("PX1", marker.PreviousX1);
			Attribute("WX0", marker.WorldX0);
			Attribute("WX1", marker.WorldX1);
			Attribute("PY0", marker.PreviousY0);
			Attribute("PY1", marker.PreviousY1);
			Attribute("WY0", marker.WorldY0);
			Attribute("WY1", marker.WorldY1);
			Attribute("AX0", marker.CurrentAxis.Scale, ScaleEnum);
			Attribute("AX1", marker.CurrentYAxis.Scale, ScaleEnum);
		}

		/// <summary>
		/// Color mode, event display and image size each give one character; for example Density,
		/// Outliers and Size256 give "DO8". Unlisted values throw.
		/// </summary>
		private string ScatterPlotSheetItemEnum( ScatterPlotSheetItem value )
		{
			char first = 'S';
			switch (value.ColorMode)
			{
				case ColorMode.Density: first = 'D'; break;
				case ColorMode.Event: first = 'E'; break;
				case ColorMode.Solid: first = 'S'; break;
				default: throw (new NotSupportedException("unknown color mode"));
			}
			char second = 'A';
			switch (value.EventDisplayMode)
			{
				case EventDisplayMode.All: second = 'A'; break;
				case EventDisplayMode.None: second = 'N'; break;
				case EventDisplayMode.Outliers: second = 'O'; break;
				default: throw (new NotSupportedException("unknown display mode"));
			}
			char third = '8';
			switch (value.ImageSize)
			{
				case ImageSize.Size128: third = '7'; break;
				case ImageSize.Size256: third = '8'; break;
				case ImageSize.Size512: third = '9'; break;
				case ImageSize.Size1024: third = 'A'; break;
				case ImageSize.Size2048: third = 'B'; break;
				default: throw (new NotSupportedException("unknown plot size"));
			}
			return string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", first, second, third);
		}

		/// <summary>
		/// Each sheet item constraint is written through the visitor; linked constraints become
		/// "Linked" lists of node IDs.
		/// </summary>
		private void SheetItemConstraintCollection(SheetItemConstraintCollection value)
		{
			var visitor = new DumpSheetItemConstraintVisitor(this);
			value.VisitAll(visitor);
		}

		/// <summary>
		/// Each member is written by its owner node's ID, not as a full copy.
		/// </summary>
		private void SheetItemCollection(IEnumerable<SheetItem> value)
		{
			// note this sample dump does not do any caching of the ID lookups. It is possible for a single sheet item
			// to be added into multiple sheet item collections, and this will trigger multiple lookups.
			foreach (var v in value)
				Element("Node", v, SheetItemRef);
		}

		/// <summary>
		/// The node ID is written first, then the visitor adds one child element whose tag names
		/// the item's concrete type.
		/// </summary>
		private void SheetItemNode(SheetItemNode value)
		{
			var visitor = new DumpSheetItemVisitor(this);

			Attribute("I", value.ID);
			value.Item.Accept(visitor);
		}

		/// <summary>
		/// The tag is chosen by the caller, so the same writer produces both "Node" and
		/// "MasterNode" lists.
		/// </summary>
		private void SheetItemNodeList(string tag, IEnumerable<SheetItemNode> value)
		{
			foreach (var v in value)
			{
				Element(tag, v, SheetItemNode);
			}
		}
		
		/// <summary>
		/// Writes the next free ID counter and the selected sheet's ID, then each sheet under a tag
		/// chosen by its type.
		/// </summary>
		private void SheetList(SheetList value)
		{
			Attribute("NextID", value._NextID);

			if (null != value.SelectedSheet)
				Attribute("SelectedSheet", value.SelectedSheet.ID);

			var visitor = new DumpSheetVisitor(this);
			value.VisitAll(visitor);
		}

		/// <summary>
		/// Writes one signal measurement code as element text.
		/// </summary>
		private void Signal(SignalMeasurement value)
		{
			_Serializer.WriteString(SignalMeasurementEnum(value));
		}

		/// <summary>
		/// Six signal measurements map to single letters; others throw.
		/// </summary>
		private string SignalMeasurementEnum(SignalMeasurement value)
		{
			switch (value)
			{
				case SignalMeasurement.Area: return "A";
				case SignalMeasurement.Height: return "H";
				case SignalMeasurement.Time: return "T";
				case SignalMeasurement.Unknown: return "U";
				case SignalMeasurement.Width: return "W";
				case SignalMeasurement.Customized: return "C";
				default: throw (new NotSupportedException("unknown signal measurement"));
			}
		}

		/// <summary>
		/// Writes one "Signal" element per entry, in priority order.
		/// </summary>
		private void SignalList(IEnumerable<SignalMeasurement> value)
		{
			foreach (var v in value)
			{
				Element("Signal", v, Signal);
			}
		}

		/// <summary>
		/// Writes page size as Height and Width child elements.
		/// </summary>
		private void SizeM(SizeM value)
		{
			Element("Height", value.Height);
			Element("Width", value.Width);
		}

		/// <summary>
		/// Six source types map to single letters; others throw.
		/// </summary>
		private string SourceTypeEnum(SourceType value)
		{
			switch (value)
			{
				case SourceType.Fluorescence: return "F";
				case SourceType.Ratio: return "R";
				case SourceType.Scatter: return "S";
				case SourceType.Time: return "T";
				case SourceType.Unknown: return "U";
				case SourceType.Customized: return "C";
				default: throw (new NotSupportedException("unknown source type"));
			}
		}

		/// <summary>
		/// Writes Size×Size "Cell" elements row by row, e.g. Size 2 gives (0,0), (0,1), (1,0),
		/// (1,1); the lambda captures the for-loop variables, which C# shares across iterations, so
		/// the indices are right only while the callback runs before the next iteration.
		/// </summary>
		private void Spillover(Spillover value)
		{
			for (int row = 0; row < value.Size; row++)
			{
				for (int column = 0; column < value.Size; column++)
				{
					Element("Cell", value[row, column], cell => SpilloverCell(row, column, cell));
				}
			}
		}

		/// <summary>
		/// Row and Column are attributes and the coefficient is round-trip text content.
		/// </summary>
		private void SpilloverCell(int row, int column, double value)
		{
			Attribute("Row", row);
			Attribute("Column", column);

			_Serializer.WriteString(value.ToString("R", CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Writes data set, geometry and statistics bit fields, then per-parameter statistics,
		/// formats, gate references and gate order.
		/// </summary>
		private void StatisticsSheetItem( StatisticsSheetItem value )
		{
			Attribute("D", value.DataSetRef.Index);
			Attribute("E", value.CanonicalGeometry);			// canonical geometry
			Attribute("F", value.BitField);
			Attribute("P", value.Statistics.BitField);

			Element("PM", value.ParameterStatistics, WriteParamStat);
			Element("AM", value.AxisFormat.Canonical);
			Element("G", value.Gates, "Gate", GateReference);
			Element("O", value.GateOrder, GateOrder);
			Element("T", value.Title);
			Element("TM", value.TitleFormat.Canonical);
			Element("TextM", value.TextFormat.Canonical);
			Element("TSF", value.StatisticsFormat.Canonical);
		}

		/// <summary>
		/// Writes one "ParamStat" element per measurement name.
		/// </summary>
		private void WriteParamStat(ParameterStatisticsWrapper value)
		{
			foreach (var pair in value.ParameterStatistics)
			{
				Element("ParamStat", pair, WriteEachParameterStat);
			}
		}

		/// <summary>
		/// Linear, Logarithmic and Logicle entries are written in that fixed order and only when
		/// present; Unknown entries are never written.
		/// </summary>
		private void WriteEachParameterStat(KeyValuePair<string, IDictionary<Scale, ScaleStatistics>> value)
		{
			Element("MeasurementName", value.Key);
			IDictionary<Scale, ScaleStatistics> scaleStat = value.Value;
			if (scaleStat.ContainsKey(Scale.Linear))
			{
				Element("Linear", scaleStat[Scale.Linear], WriteScaleStatistics);
			}
			if (scaleStat.ContainsKey(Scale.Logarithmic))
			{
				Element("Logarithmic", scaleStat[Scale.Logarithmic], WriteScaleStatistics);
			}
			if (scaleStat.ContainsKey(Scale.Logicle))
			{
				Element("Logicle", scaleStat[Scale.Logicle], WriteScaleStatistics);
			}
		}

		/// <summary>
		/// Each scale's statistics selection is stored as a single bit field attribute.
		/// </summary>
		private void WriteScaleStatistics(ScaleStatistics value)
		{
			Attribute("B", value.BitField);
		}
		/// <summary>
		/// Writes geometry and formats, then title, text and signature.
		/// </summary>
		private void TextSheetItem(TextSheetItem value)
		{
			Attribute("E", value.CanonicalGeometry);			// canonical geometry
			Attribute("F", value.BitField);

			Element("AM", value.AxisFormat.Canonical);
			Element("T", value.Title);
			Element("TM", value.TitleFormat.Canonical);
			Element("Text", value.Text);
			Element("TextM", value.TextFormat.Canonical);
			Element("SB", value.SignatureBy);
		}

		/// <summary>
		/// The visitor picks the tag per coefficient type; entries follow the dictionary's
		/// enumeration order.
		/// </summary>
		private void ScaleCoefficients(IReadOnlyDictionary<Scale, ScaleCoefficients> value)
		{
			var visitor = new DumpScaleCoefficientsVisitor(this);
			foreach (var item in value)
			{
				item.Value.Accept(visitor);
			}
		}

		/// <summary>
		/// Writes only data set index, geometry, bit field and text format.
		/// </summary>
		private void CytoSettingsPlotSheetItem(CytoSettingsSheetItem value)
		{
			Attribute("D", value.DataSetRef.Index);
			Attribute("E", value.CanonicalGeometry);			// canonical geometry
			Attribute("F", value.BitField);

			Element("TextM", value.TextFormat.Canonical);
		}

		/// <summary>
		/// Writes plot attributes and formats, then classifier colors, branch and leaf gate
		/// references and the Y range.
		/// </summary>
		private void TreePlotSheetItem(TreePlotSheetItem value)
		{
			Attribute("D", value.DataSetRef.Index);
			Attribute("E", value.CanonicalGeometry);			// canonical geometry
			Attribute("F", value.BitField);

			if (null != value.InputGate)
				Attribute("G", value.InputGate.Name);

			if (null != value.InputGate)
				Attribute("J", value.InputGate.DataSetRef.Index);

			Attribute("P", value.Statistics.BitField);
			Attribute("U", value, TreePlotSheetItemEnum);

			Element("A", value.Annotations, "A", Annotation);
			Element("L", value.Lines, "L", Line);

			Element("AM", value.AxisFormat.Canonical);
			Element("T", value.Title);
			Element("TM", value.TitleFormat.Canonical);
			Element("TextM", value.TextFormat.Canonical);
			Element("TSF", value.StatisticsFormat.Canonical);

			Element("ClassifierColors", value.ClassifierColors, ColorPatternList);
			Element("BranchGates", value.BranchGates, "Gate", GateReference);
			Element("LeafGates", value.LeafGates, "Gate", GateReference);
			Element("YAxisMaximum", value.YAxisMaximum);
			Element("YAxisMinimum", value.YAxisMinimum);
		}

		/// <summary>
		/// Count and Percent map to "C" and "P"; other bin scales throw.
		/// </summary>
		private string TreePlotSheetItemEnum( TreePlotSheetItem value )
		{
			switch (value.YAxisScale)
			{
				case BinScale.Count: return "C";
				case BinScale.Percent: return "P";
				default: throw (new NotSupportedException("unknown bin scale"));
			}
		}
		
		/// <summary>
		/// Writes the left and right gates as name/index pairs.
		/// </summary>
		private void VerticalGateConstraint(VerticalGateConstraint value)
		{
			Attribute("LG", value.Left.Name);
			Attribute("LJ", value.Left.DataSetRef.Index);
			Attribute("RG", value.Right.Name);
			Attribute("RJ", value.Right.DataSetRef.Index);
		}

		/// <summary>
		/// The worklist itself is enumerated as the entry list; entries can hold child worklists,
		/// so the output nests recursively.
		/// </summary>
		private void Worklist(Worklist value)
		{
			Attribute("F", value.BitField);
			Attribute("S", value, WorkListSortEnum);
			Element("Entries", value, "Entry", WorklistEntry);
		}

		/// <summary>
		/// Five sort states map to short codes; others throw.
		/// </summary>
		private string WorkListSortEnum(Worklist value)
		{
			switch (value.WorkListSort)
			{
				case SortStatus.DateSetNameAscending: return "DA";
				case SortStatus.DateSetNameDescending: return "DD";
				case SortStatus.NoSort: return "N";
				case SortStatus.TimeAscending: return "TA";
				case SortStatus.TimeDescending: return "TD";
				default: throw (new NotSupportedException("unknown bin scale"));
			}
		}

		/// <summary>
		/// Writes entry attributes and control detector, app-state file details, then data set,
		/// child worklist and protocol, with optional QC template and child protocols using the
		/// same Protocol writer.
		/// </summary>
		private void WorklistEntry(WorklistEntry value)
		{
			Attribute("F", value.BitField);
			Attribute("L", value.Location);
			Attribute("U", value, WorklistEntryEnum);

			Element("ControlDetector", value.ControlDetector);
			if (_IncludeAppState)
			{
				Element("FileName", value.FileName);
				Element("OutputEventCount", value.OutputEventCount);
				Element("OutputFileName", value.OutputFileName);
				Element("UniqueId", value.UniqueId);
			}
			Element("DataSet", value.DataSet, DataSet);
			Element("Children", value.Children, Worklist);
			Element("Protocol", value.Protocol, Protocol);
			if (value.TemplateProtocol != null)
			{
				Element("QCTemplateProtocol", value.TemplateProtocol, Protocol);
			}
			if (value.UnLockedProtocol != null)
			{
				Element("QCChildProtocol", value.UnLockedProtocol, Protocol);
			}
		}

		/// <summary>
		/// Algorithm, component and container each give one character; for example PositiveOnly,
		/// Control and Compensation give "OCC". Unlisted values throw.
		/// </summary>
		private string WorklistEntryEnum(WorklistEntry value)
		{
			char first = 'N';
			switch (value.CompensationAlgorithm)
			{
				case CompensationAlgorithm.None: first = 'N'; break;
				case CompensationAlgorithm.PositiveNegative: first = 'G'; break;
				case CompensationAlgorithm.PositiveOnly: first = 'O'; break;
				case CompensationAlgorithm.PositiveWithAutofluorescence: first = 'A'; break;
				default: throw (new NotSupportedException("unknown compensation algorithm"));
			}
			char second = 'N';
			switch (value.ComponentType)
			{
				case ComponentType.Autofluorescence: second = 'A'; break;
				case ComponentType.Control: second = 'C'; break;
				case ComponentType.None: second = 'N'; break;
				case ComponentType.Verification: second = 'V'; break;
				default: throw (new NotSupportedException("unknown component type"));
			}
			char third = 'P';
			switch (value.ContainerType)
			{
				case ContainerType.Compensation: third = 'C'; break;
				case ContainerType.Composite: third = 'O'; break;
				case ContainerType.Protocol: third = 'P'; break;
				default: throw (new NotSupportedException("unknown container type"));
			}
			return string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}", first, second, third);
		}

		/// <summary>
		/// A sheet item is referenced by its owner node's ID, written with the invariant culture.
		/// </summary>
		private void SheetItemRef(SheetItem value)
		{
			_Serializer.WriteString(value.Owner.ID.ToString(CultureInfo.InvariantCulture));
		}

		#endregion Element Support

		#region Concrete Support

		/// <summary>
		/// These overloads forward straight to the serializer; the overload is chosen by the
		/// argument's static type, so a value typed as object would not pick them.
		/// </summary>
		private void Attribute(string tag, BitField value)
		{
			_Serializer.WriteAttribute(tag, value);
		}

		private void Attribute(string tag, ColorBandList value)
		{
			_Serializer.WriteAttribute(tag, value);
		}

		private void Attribute(string tag, double value)
		{
			_Serializer.WriteAttribute(tag, value);
		}

		private void Attribute(string tag, Guid value)
		{
			_Serializer.WriteAttribute(tag, value);
		}

		private void Attribute(string tag, int value)
		{
			_Serializer.WriteAttribute(tag, value);
		}

		private void Attribute(string tag, string value)
		{
			_Serializer.WriteAttribute(tag, value);
		}

		/// <summary>
		/// Passes the converter to the serializer, which turns the value into attribute text;
		/// converters such as ScaleEnum can throw here.
		/// </summary>
		private void Attribute<T>(string tag, T value, Func<T, string> toString)
		{
			_Serializer.WriteAttribute(tag, value, toString);
		}

		private void Attribute(string tag, ColorPattern value)
		{
			_Serializer.WriteAttribute(tag, value);
		}

		private void Attribute(string tag, DisplayEventInfo value)
		{
			_Serializer.WriteAttribute(tag, value);
		}

		private void Element(string tag, bool value)
		{
			_Serializer.WriteElement(tag, value);
		}

		private void Element(string tag, byte value)
		{
			_Serializer.WriteElement(tag, value);
		}

		private void Element(string tag, DateTime value)
		{
			_Serializer.WriteElement(tag, value);
		}

		private void Element(string tag, decimal value, int precision)
		{
			_Serializer.WriteElement(tag, value, precision);
		}

		private void Element(string tag, double value)
		{
			_Serializer.WriteElement(tag, value);
		}

		private void Element(string tag, Guid value)
		{
			_Serializer.WriteElement(tag, value);
		}

		private void Element(string tag, int value)
		{
			_Serializer.WriteElement(tag, value);
		}

		private void Element(string tag, string value)
		{
			_Serializer.WriteElement(tag, value);
		}

		/// <summary>
		/// The callback writes the element's attributes and children, so nested calls produce
		/// nested elements.
		/// </summary>
		private void Element<T>(string tag, T value, Action<T> action)
		{
			_Serializer.WriteElement(tag, value, action);
		}

		/// <summary>
		/// Writes a double collection with each value inside the given inner tag.
		/// </summary>
		private void Element(string tag, IReadOnlyCollectionSource<double> value, string inner)
		{
			_Serializer.WriteElement(tag, value, inner);
		}

		/// <summary>
		/// Writes a collection with each item inside its own inner-tag element, filled by the
		/// callback.
		/// </summary>
		private void Element<T>(string tag, IReadOnlyCollectionSource<T> value, string inner, Action<T> action)
		{
			_Serializer.WriteElement(tag, value, inner, action);
		}

		private void Element<T>(string tag, IReadOnlyList<T> value, string inner, Action<T> action)
		{
			_Serializer.WriteElement(tag, value, inner, action);
		}

		/// <summary>
		/// Captured from the serializer at construction; controls whether application-state fields
		/// are written.
		/// </summary>
		private bool _IncludeAppState;
		private Serializer _Serializer;

		#endregion Concrete Support

		#region IGate Support

		/// <summary>
		/// Only records the tag letter for the last visited gate's concrete type; GateList reads
		/// Tag right after each Accept.
		/// </summary>
		private class DumpGateVisitor : IGateVisitor
		{
			public string Tag { get; private set; }

			#region IGateVisitor Members

			public void Visit(BooleanGate gate)
			{
				Tag = "B";
			}

			public void Visit(EllipticalGate gate)
			{
				Tag = "E";
			}

			public void Visit(LinearGate gate)
			{
				Tag = "L";
			}

			public void Visit(PolygonalGate gate)
			{
				Tag = "P";
			}

			public void Visit(RadarEllipticalGate gate)
			{
				Tag = "F";
			}

			public void Visit(RadarPolygonalGate gate)
			{
				Tag = "Q";
			}

			public void Visit(RadarRectangularGate gate)
			{
				Tag = "S";
			}

			public void Visit(RectangularGate gate)
			{
				Tag = "R";
			}

			#endregion
		}

		#endregion IGate Support

		#region IGateConstraint Support

		/// <summary>
		/// Maps each gate constraint type to its element tag and the Dump method that fills it;
		/// nested, it can call Dump's private writers.
		/// </summary>
		private class DumpGateConstraintVisitor : IGateConstraintVisitor
		{
			#region Member Data

			private Dump _Dump;

			#endregion Member Data

			#region Construction

			public DumpGateConstraintVisitor(Dump dump)
			{
				_Dump = dump;
			}

			#endregion Construction

			#region IGateConstraintVisitor Members

			public void Visit(HingedGateConstraint constraint)
			{
				_Dump.Element("Hinged", constraint, _Dump.HingedGateConstraint);
			}

			public void Visit(LinkedGateConstraint constraint)
			{
				// Linked constraints are written as a list of gate references, not as a constraint
				// object.
				_Dump.Element("Linked", constraint.Gates, _Dump.GateReferenceList);
			}

			public void Visit(QuadrantGateConstraint constraint)
			{
				_Dump.Element("Quadrant", constraint, _Dump.QuadrantGateConstraint);
			}

			public void Visit(StaggeredGateConstraint constraint)
			{
				_Dump.Element("Staggered", constraint, _Dump.StaggeredGateConstraint);
			}

			public void Visit(LinkMultiQuadrantGatesConstraint constraint)
			{
				_Dump.Element("LinkedQuadrant", constraint, _Dump.LinkQuadrantGateConstraint);
			}

			public void Visit(LinkVerticalAndStaggeredGatesConstraint linkConstraint)
			{
				_Dump.Element("LinkedQuadrantAndDivider", linkConstraint, _Dump.LinkQuadrantAndDividerConstraint);
			}

			public void Visit(VerticalGateConstraint constraint)
			{
				_Dump.Element("HistogramDivider", constraint, _Dump.VerticalGateConstraint);
			}

			#endregion
		}

		#endregion IGateConstraint Support

		#region ISheetItem Support

		/// <summary>
		/// Maps each sheet item type to its element tag and writer, e.g. scatter plots to "S" and
		/// QC sheets to "Q".
		/// </summary>
		private class DumpSheetItemVisitor : ISheetItemVisitor
		{
			#region Member Data

			private Dump _Dump;

			#endregion Member Data

			#region Construction

			public DumpSheetItemVisitor(Dump dump)
			{
				_Dump = dump;
			}

			#endregion Construction

			#region ISheetItemVisitor Members

			public void Visit(CorrelationSheetItem item)
			{
				_Dump.Element("C", item, _Dump.CorrelationSheetItem);
			}

			public void Visit(DateTimeSheetItem item)
			{
				_Dump.Element("D", item, _Dump.DateTimeSheetItem);
			}

			public void Visit(HistogramPlotSheetItem item)
			{
				_Dump.Element("H", item, _Dump.HistogramPlotSheetItem);
			}

            public void Visit(CellCyclePlotSheetItem item)
            {
                _Dump.Element("CellCycle", item, _Dump.CellCyclePlotSheetItem);
            }
		
			public void Visit(ImageSheetItem item)
			{
				_Dump.Element("M", item, _Dump.ImageSheetItem);
			}

			public void Visit(InformationSheetItem item)
			{
				_Dump.Element("N", item, _Dump.InformationSheetItem);
			}

			public void Visit(InformationExSheetItem item)
			{
				_Dump.Element("InEx", item, _Dump.InformationExSheetItem);
			}

			public void Visit(OverlaySheetItem item)
			{
				_Dump.Element("O", item, _Dump.OverlaySheetItem);
			}

			public void Visit(PageNumberSheetItem item)
			{
				_Dump.Element("P", item, _Dump.PageNumberSheetItem);
			}

			public void Visit(RadarPlotSheetItem item)
			{
				_Dump.Element("R", item, _Dump.RadarPlotSheetItem);
			}

			public void Visit(ScatterPlotSheetItem item)
			{
				_Dump.Element("S", item, _Dump.ScatterPlotSheetItem);
			}

			public void Visit(StatisticsSheetItem item)
			{
				_Dump.Element("T", item, _Dump.StatisticsSheetItem);
			}

			public void Visit(TextSheetItem item)
			{
				_Dump.Element("X", item, _Dump.TextSheetItem);
			}
		
			public void Visit(TreePlotSheetItem item)
			{
				_Dump.Element("E", item, _Dump.TreePlotSheetItem);
			}

			public void Visit(CytoSettingsSheetItem item)
			{
				_Dump.Element("Y", item, _Dump.CytoSettingsPlotSheetItem);
			}

			public void Visit(QCSheetItem item)
			{
				_Dump.Element("Q", item, _Dump.QCSheetItem);
			}

			#endregion
		}

		#endregion ISheetItem Support

		#region ISheetItemConstraint Support

		/// <summary>
		/// Handles the only sheet item constraint kind written here, linked sheet items.
		/// </summary>
		private class DumpSheetItemConstraintVisitor : ISheetItemConstraintVisitor
		{
			#region Member Data

			private Dump _Dump;

			#endregion Member Data

			#region Construction

			public DumpSheetItemConstraintVisitor(Dump dump)
			{
				_Dump = dump;
			}

			#endregion Construction

			#region ISheetItemConstraintVisitor Members

			public void Visit(LinkedSheetItemConstraint constraint)
			{
				_Dump.Element("Linked", constraint.SheetItems, _Dump.SheetItemCollection);
			}

			#endregion
		}

		#endregion ISheetItemConstraint Support

		#region ISheet Support

		/// <summary>
		/// Maps plot, report and compared sheets to their tags and writers.
		/// </summary>
		private class DumpSheetVisitor : ISheetVisitor
		{
			#region Member Data

			private Dump _Dump;

			#endregion Member Data

			#region Construction

			public DumpSheetVisitor(Dump dump)
			{
				_Dump = dump;
			}

			#endregion Construction

			#region ISheetVisitor Members

			public void Visit(PlotSheet sheet)
			{
				_Dump.Element("PlotSheet", sheet, _Dump.PlotSheet);
			}

			public void Visit(ReportSheet sheet)
			{
				_Dump.Element("ReportSheet", sheet, _Dump.ReportSheet);
			}

			public void Visit(ComparedSheet sheet)
			{
				_Dump.Element("ComparedSheet", sheet, _Dump.ComparedSheet);
			}

			#endregion
		}

		#endregion ISheet Support

		#region IScaleCoefficients Support

		/// <summary>
		/// Maps linear, logarithmic and logicle coefficients to their tags and attribute writers.
		/// </summary>
		private class DumpScaleCoefficientsVisitor : IScaleCoefficientsVisitor
		{
			#region Member Data

			private Dump _Dump;

			#endregion Member Data

			#region Construction

			public DumpScaleCoefficientsVisitor(Dump dump)
			{
				_Dump = dump;
			}

			#endregion Construction

			#region IScaleCoefficientsVisitor Members

			public void Visit(LinearScaleCoefficients scale)
			{
				_Dump.Element("LinearScale", scale, _Dump.LinearScaleCoefficients);
			}

			public void Visit(LogarithmicScaleCoefficients scale)
			{
				_Dump.Element("LogScale", scale, _Dump.LogarithmicScaleCoefficients);
			}

			public void Visit(LogicleScaleCoefficients scale)
			{
				_Dump.Element("LogicleScale", scale, _Dump.LogicleScaleCoefficients);
			}

			#endregion		
		}

		#endregion IScaleCoefficients Support
	}
}
