/*
 * Parses a binary protocol file into lists of parameters, plots, regions, gates and colour
 * precedences. Open reads a file header and then a series of section descriptors; each descriptor
 * is followed directly by fixed-size entries, which are either marshalled into XL structs or
 * skipped. The kept sections are turned into model objects in a fixed order. The signal map comes
 * first, because parameters, plots and regions translate signal codes through it. Plots come
 * before regions so that regions can attach to them, and LoadGates runs last, after every
 * MapEquation call has created its gate. Region and equation lookups are shared through the
 * _RegionMap and _EquationMap fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace SELRODEX.Kaluza.Core.Protocol
{
	internal class XLProtocolReader : ProtocolReader
	{
		/// <summary>
		/// Maps each distinct gating key to its index in _Gates. MapEquation fills this map, and
		/// LoadGates reads it back to build the gate texts.
		/// </summary>
		private Dictionary<UInt64, Int32> _EquationMap;
		private IList<IGate> _Gates;
		private IList<IParameter> _Parameters;
		private IList<IPlot> _Plots;
		private IList<IPrecedence> _Precedence;
		/// <summary>
		/// Maps a region's index from the file to its position in _Regions. A value of -1 marks a
		/// region that was skipped because of signal code 4.
		/// </summary>
		private Dictionary<UInt32, Int32> _RegionMap;
		private IList<IRegion> _Regions;
		/// <summary>
		/// Maps a signal code to a parameter index. A value of -1 means the code has no parameter.
		/// </summary>
		private IDictionary<Int32, Int32> _SignalMap;

		public override IList<IGate> Gates
		{
			get { return (_Gates); }
		}

		public override Boolean IsSystemTwo
		{
			get { return (true); }
		}

		public override IList<IParameter> Parameters
		{
			get { return (_Parameters); }
		}

		public override IList<IPlot> Plots
		{
			get { return (_Plots); }
		}

		public override IList<IPrecedence> Precedence
		{
			get { return (_Precedence); }
		}

		public override IList<IRegion> Regions
		{
			get { return (_Regions); }
		}

		public override HardwarePlatform TargetHardware
		{
			get { return (HardwarePlatform.XL); }
		}

		/// <summary>
		/// Reads from the start of the stream regardless of its current position. If a section type
		/// appears more than once, its last occurrence replaces the earlier ones.
		/// </summary>
		protected override void Open(Stream stream)
		{
			var histogramEntries = new List<XL.HistogramEntry>();
			var signalInformation = new List<XL.SignalInfo>();
			var detectorInformation = new List<XL.DetectorInfo>();
			var linearRegions = new List<XL.LinearRegion>();
			var rectilinearRegions = new List<XL.RectilinearRegion>();
			var amorphousRegions = new List<XL.AmorphousRegion>();
			var quadRegions = new List<XL.QuadStatRegion>();
			var colorEquations = new List<XL.ColorEquation>();

			stream.Seek(0, SeekOrigin.Begin);

			var fileHeader = ReadStruct<XL.FileHeader>(stream);

			for (var sidx = 0; sidx < fileHeader.number_of_sections; sidx++)
			{
				XL.SectionDescriptor section = LoadSection(stream);
				// LoadSection already requires the offset to be zero, so this check only rejects a
				// header whose file_length is negative.
				if (section.offset > fileHeader.file_length)
					throw (new InvalidDataException("Bad section"));

				XL.SectionIdentifier entryType = (XL.SectionIdentifier)section.identifier_code;
				switch (entryType)
				{
					case XL.SectionIdentifier.HistogramEntrySection:
						// Wrapping the lazy ReadSection in a List forces every entry to be read
						// now. This matters because the next descriptor is read from wherever the
						// stream position is left.
						histogramEntries = new List<XL.HistogramEntry>(ReadSection<XL.HistogramEntry>(stream, section.number_of_entries));
						break;
					case XL.SectionIdentifier.DeliveryInfoSection:
						// Skipped sections are passed over by seeking number_of_entries times
						// size_of_each_entry bytes from the current position.
						stream.Seek(section.number_of_entries * section.size_of_each_entry, SeekOrigin.Current);
						break;
					case XL.SectionIdentifier.SignalInfoSection:
						signalInformation = new List<XL.SignalInfo>(ReadSection<XL.SignalInfo>(stream, section.number_of_entries));
						break;
					case XL.SectionIdentifier.RatioInfoSection:
					case XL.SectionIdentifier.CounterInfoSection:
						stream.Seek(section.number_of_entries * section.size_of_each_entry, SeekOrigin.Current);
						break;
					case XL.SectionIdentifier.DetectorInfoSection:
						detectorInformation = new List<XL.DetectorInfo>(ReadSection<XL.DetectorInfo>(stream, section.number_of_entries));
						break;
					case XL.SectionIdentifier.RateMeterInfoSection:
						stream.Seek(section.number_of_entries * section.size_of_each_entry, SeekOrigin.Current);
						break;
					case XL.SectionIdentifier.LinearRegionSection:
						linearRegions = new List<XL.LinearRegion>(ReadSection<XL.LinearRegion>(stream, section.number_of_entries));
						break;
					case XL.SectionIdentifier.RectilinearRegionSection:
						rectilinearRegions = new List<XL.RectilinearRegion>(ReadSection<XL.RectilinearRegion>(stream, section.number_of_entries));
						break;
					case XL.SectionIdentifier.AmorphousRegionSection:
						amorphousRegions = new List<XL.AmorphousRegion>(ReadSection<XL.AmorphousRegion>(stream, section.number_of_entries));
						break;
					case XL.SectionIdentifier.QuadRegionSection:
						quadRegions = new List<XL.QuadStatRegion>(ReadSection<XL.QuadStatRegion>(stream, section.number_of_entries));
						break;
					case XL.SectionIdentifier.ColorEquationSection:
						colorEquations = new List<XL.ColorEquation>(ReadSection<XL.ColorEquation>(stream, section.number_of_entries));
						break;
					// Any section identifier that the switch does not name stops the load instead
					// of being skipped.
					default:
						throw (new InvalidDataException(Invariant.Format("Unexpected section {0}", section.label)));
				}
			}

			// These collections must exist before LoadPlots runs, because MapEquation, called from
			// LoadPlots, adds gates and keys to them.
			_Regions = new List<IRegion>();
			_RegionMap = new Dictionary<UInt32, Int32>();
			_EquationMap = new Dictionary<UInt64, Int32>();
			_Gates = new List<IGate>();

			_SignalMap = LoadSignalMap(signalInformation);
			_Parameters = LoadParameters(detectorInformation, histogramEntries);
			_Plots = LoadPlots(histogramEntries);

			// Regions are appended to _Regions in this order: linear, rectangular, amorphous, then
			// quadrant. A region's position in this order gives its number in the gate formulas.
			LoadLinearRegions(linearRegions, _Plots);
			LoadRectangularRegions(rectilinearRegions, _Plots);
			LoadAmorphousRegions(amorphousRegions, _Plots);
			LoadQuadRegions(quadRegions, _Plots);

			// This call can add gates through MapEquation, so it has to run before LoadGates names
			// the gates.
			_Precedence = LoadPrecedence(colorEquations);

			LoadGates();
		}

		/// <summary>
		/// Checks that enough bytes remain, then copies them into unmanaged memory and marshals
		/// them as T. The struct's marshalled size decides how many bytes one entry takes.
		/// </summary>
		private static T ReadStruct<T>(Stream stream)
		{
			Int32 size = Marshal.SizeOf(typeof(T));

			if ((stream.Length - stream.Position) < size)
				throw (new InvalidDataException("Unexpected end of stream"));

			Byte[] buffer = new Byte[size];
			stream.Read(buffer, 0, size);

			IntPtr handle = Marshal.AllocHGlobal(size);
			try
			{
				Marshal.Copy(buffer, 0, handle, size);
				return ((T)Marshal.PtrToStructure(handle, typeof(T)));
			}
			finally
			{
				Marshal.FreeHGlobal(handle);
			}
		}

		/// <summary>
		/// Lazy: nothing is read from the stream until the sequence is enumerated.
		/// </summary>
		private static IEnumerable<T> ReadSection<T>(Stream stream, Int32 entryCount)
		{
			for (var idx = 0; idx < entryCount; idx++)
				yield return (ReadStruct<T>(stream));
		}

		private void LoadAmorphousRegions(IList<XL.AmorphousRegion> input, IList<IPlot> plots)
		{
			for (var idx = 0; idx < input.Count; idx++)
			{
				XL.AmorphousRegion region = input[idx];
				// A region that uses signal code 4 on either axis is marked -1 in the map and gets
				// no region object.
				if ((region.x_signal_code == 4) || (region.y_signal_code == 4))
				{
					_RegionMap[region.index] = -1;
					continue;
				}

				// The vertex count must fit within both coordinate arrays.
				if ((region.number_vertices > region.x_coordinates.Length) || (region.number_vertices > region.y_coordinates.Length))
					throw (new InvalidDataException("Bad region"));

				Int32 regionIndex = _Regions.Count;
				_RegionMap[region.index] = regionIndex;

				XLRegion result = new XLRegion();
				result.ID = region.id;
				result.NameText = region.name;
				result.RegionType = RegionType.Polygonal;
				_Regions.Add(result);

				result.XParameter = (_SignalMap[region.x_signal_code]);
				result.YParameter = (_SignalMap[region.y_signal_code]);
				for (var pidx = 0; pidx < region.number_vertices; pidx++)
				{
					// Converts coordinates from a 0–32768 range into 0–1024, so 16384 becomes 512.
					// Other region types store their values unscaled.
					Double x = region.x_coordinates[pidx] * 1024.0 / 32768.0;
					Double y = region.y_coordinates[pidx] * 1024.0 / 32768.0;

					result.AddPoint(x, y);
				}

				// A drawing index that is negative or past the last plot leaves the region
				// unattached to any plot.
				Int16 plotIndex = region.hist_drawn_on;
				if (plotIndex >= 0 && plotIndex < plots.Count)
				{
					XLPlot plot = (XLPlot)plots[plotIndex];
					plot.AddRegion(regionIndex);
				}
			}
		}

		/// <summary>
		/// Builds the name, formula and logic text for each gate found in _EquationMap. The upper
		/// 32 bits of a key select regions, and for each selected region the matching lower bit is
		/// 1 for a plain term and 0 for a NOT term.
		/// </summary>
		private void LoadGates()
		{
			foreach (var entry in _EquationMap)
			{
				UInt64 pattern = ((entry.Key >> 32) & 0xFFFFFFFF);
				UInt64 mask = (entry.Key & 0xFFFFFFFF);
				Int32 gateIndex = entry.Value;

				String formula = "";
				String logic = "";
				String name = null;
				String namelogic = null;

				// bit takes the values 1, 2, 4 and so on, and it is used as the key into
				// _RegionMap. So only regions whose file index equals one of these powers of two
				// can appear in a gate.
				UInt32 bit = 1;
				while (pattern > 0)
				{
					// Bits for unknown region indices are skipped, as are -1 entries from excluded
					// regions.
					if (((pattern & 1) == 1) && _RegionMap.ContainsKey(bit) && _RegionMap[bit] >= 0)
					{
						if (formula.Length > 0)
							formula += "&";

						if (logic.Length > 0)
							logic += " AND ";

						XLRegion region = (XLRegion)_Regions[_RegionMap[bit]];

						// Example: with _RegionMap {1→0, 4→1}, pattern 0b101 and mask 0b001, the
						// formula becomes "R1&!R2" and the logic becomes "A AND NOT (B)", taking
						// the region names as A and B.
						Boolean notFlag = ((mask & 1) == 0);
						// The formula is numbered from one, so R1 is _Regions[0].
						Int32 idx = 1 + _RegionMap[bit];
						const String letters = "_ABCDEFGHIJKLMNOPQRSTUVWXYZ";
						// Only amorphous regions set an ID. Other regions keep ID 0, which picks
						// "_", while an ID of 1 picks "A".
						if (region.ID < 0 || region.ID >= letters.Length)
							throw (new InvalidDataException("Bad region"));
						String letter = letters.Substring(region.ID, 1);

						if (notFlag)
						{
							formula = formula + "!R" + Invariant.ToString(idx);
							logic = logic + "NOT (" + QuoteString(region.Name) + ")";
							namelogic = namelogic + "-" + letter;
							// A gate that uses a single region is named after that region. With
							// more than one region, the name becomes the concatenated letters,
							// each prefixed with "-" if it is negated.
							name = "NOT (" + (name == null ? region.Name : namelogic) + ")";
						}
						else
						{
							formula = formula + "R" + Invariant.ToString(idx);
							logic = logic + QuoteString(region.Name);
							namelogic = namelogic + letter;
							name = (name == null ? region.Name : namelogic);
						}
					}

					pattern >>= 1;
					mask >>= 1;
					bit <<= 1;
				}

				XLGate gate = (XLGate)_Gates[gateIndex];
				gate.Name = name;
				gate.Formula = formula;
				gate.Logic = logic;
			}
		}

		private void LoadLinearRegions(IList<XL.LinearRegion> input, IList<IPlot> plots)
		{
			for (var idx = 0; idx < input.Count; idx++)
			{
				XL.LinearRegion region = input[idx];
				// Like the other region loaders, an entry that uses signal code 4 is marked -1 so
				// that LoadGates leaves it out.
				if (region.signal_code == 4)
				{
					_RegionMap[region.index] = -1;
					continue;
				}

				Int32 regionIndex = _Regions.Count;
				_RegionMap[region.index] = regionIndex;

				XLRegion result = new XLRegion();
				result.NameText = region.name;
				result.RegionType = RegionType.Linear;
				_Regions.Add(result);

				result.XParameter = (_SignalMap[region.signal_code]);
				// A linear region is stored as two points, min and max, both at the same offset
				// height.
				result.AddPoint(region.min, region.offset);
				result.AddPoint(region.max, region.offset);

				Int16 plotIndex = region.hist_drawn_on;
				if (plotIndex >= 0 && plotIndex < plots.Count)
				{
					XLPlot plot = (XLPlot)plots[plotIndex];
					plot.AddRegion(regionIndex);
				}
			}
		}

		/// <summary>
		/// Creates one parameter per detector, or seven default parameters if there are none. Each
		/// histogram then sets Decades from its log values on the parameters it uses. If two
		/// histograms use the same parameter, the later one wins.
		/// </summary>
		private List<IParameter> LoadParameters(IList<XL.DetectorInfo> detectors, IList<XL.HistogramEntry> plots)
		{
			var result = new List<IParameter>();

			foreach (var detector in detectors)
			{
				result.Add(new XLParameter
				{
					Name = detector.name,
				});
			}

			if (detectors.Count <= 0)
			{
				result.Add(new XLParameter { Name = "FS", Decades = 0.0, });
				result.Add(new XLParameter { Name = "SS", Decades = 0.0, });
				result.Add(new XLParameter { Name = "Aux", Decades = 4.0, });
				result.Add(new XLParameter { Name = "FL1", Decades = 4.0, });
				result.Add(new XLParameter { Name = "FL2", Decades = 4.0, });
				result.Add(new XLParameter { Name = "FL3", Decades = 4.0, });
				result.Add(new XLParameter { Name = "FL4", Decades = 4.0, });
			}

			foreach (var plot in plots)
			{
				for (var pidx = 0; pidx < plot.number_of_parameters; pidx++)
				{
					// Indices of -1 and indices past the end of the parameter list are ignored. A
					// signal code that is missing from the map makes the dictionary lookup throw.
					Int32 index = _SignalMap[plot.parameter_code[pidx]];
					Int16 decadeCount = plot.log_value[pidx];

					if (index >= 0 && index < result.Count)
					{
						XLParameter parameter = (XLParameter)result[index];
						parameter.Decades = decadeCount;
					}
				}
			}

			return (result);
		}

		/// <summary>
		/// Creates one plot per histogram entry, in file order, so a region's hist_drawn_on can be
		/// used as an index into this list. Entries with a parameter count other than 1 or 2 become
		/// Unknown plots with no parameters and no gate.
		/// </summary>
		private List<IPlot> LoadPlots(IList<XL.HistogramEntry> plots)
		{
			var result = new List<IPlot>();

			foreach (var item in plots)
			{
				XLPlot plot = new XLPlot();
				if (item.number_of_parameters == 1)
				{
					plot.PlotType = PlotType.Histogram;
					plot.AxisLabel1 = (item.axis_label1);
					plot.XParameter = (_SignalMap[item.parameter_code[0]]);
					plot.Gate = (MapEquation(item.gating_equation_attributes, item.gating_equation_index));
				}
				else if (item.number_of_parameters == 2)
				{
					plot.PlotType = PlotType.Scatter;
					plot.AxisLabel1 = (item.axis_label1);
					plot.XParameter = (_SignalMap[item.parameter_code[0]]);
					plot.AxisLabel2 = (item.axis_label2);
					plot.YParameter = (_SignalMap[item.parameter_code[1]]);
					plot.Gate = (MapEquation(item.gating_equation_attributes, item.gating_equation_index));
				}
				else
				{
					plot.PlotType = PlotType.Unknown;
				}

				result.Add(plot);
			}

			return (result);
		}

		/// <summary>
		/// Uses at most four colour equations. The entry at position i gets colorValues[i], and
		/// entries after the fourth are ignored.
		/// </summary>
		private List<IPrecedence> LoadPrecedence(IList<XL.ColorEquation> colors)
		{
			var result = new List<IPrecedence>();

			Int32[] colorValues = new[] { 0x00FF00, 0xFF0000, 0x0000FF, 0xFF00FF };
			for (var idx = 0; idx < colorValues.Length && idx < colors.Count; idx++)
			{
				XL.ColorEquation color = colors[idx];
				XLPrecedence precedence = new XLPrecedence();

				precedence.Pointer = (MapEquation(color.color_equation_attributes, color.color_equation_index));
				precedence.Color = (colorValues[idx]);

				// If the equation maps to a gate, that gate also takes on the colour.
				if (precedence.Pointer != null)
				{
					XLGate gate = (XLGate)_Gates[precedence.Pointer.Value];
					gate.Color = (precedence.Color);
				}

				result.Add(precedence);
			}

			return (result);
		}

		private void LoadQuadRegions(IList<XL.QuadStatRegion> quadRegions, IList<IPlot> plots)
		{
			for (var idx = 0; idx < quadRegions.Count; idx++)
			{
				XL.QuadStatRegion region = quadRegions[idx];
				if ((region.x_signal_code == 4) || (region.y_signal_code == 4))
				{
					_RegionMap[region.index] = -1;
					continue;
				}

				// regionIndex00 and regionIndex01 both hold the index of the first quadrant. All
				// four quadrants store it as their QuadrantID, which groups them together.
				Int32 regionIndex00 = _Regions.Count;
				Int32 regionIndex01 = _Regions.Count;
				// Each later assignment overwrites this entry, so the file index ends up mapped to
				// the last quadrant, "++".
				_RegionMap[region.index] = regionIndex01;

				XLRegion result00 = new XLRegion();
				result00.NameText = region.name + "--";
				result00.RegionType = RegionType.Rectangular;
				_Regions.Add(result00);

				result00.XParameter = (_SignalMap[region.x_signal_code]);
				result00.YParameter = (_SignalMap[region.y_signal_code]);
				result00.AddPoint(0.0, 0.0);
				result00.AddPoint(region.x_intercept, region.y_intercept);
				result00.QuadrantID = (regionIndex01);

				Int32 regionIndex10 = _Regions.Count;
				_RegionMap[region.index] = regionIndex10;
				XLRegion result10 = new XLRegion();
				result10.NameText = region.name + "+-";
				result10.RegionType = RegionType.Rectangular;
				_Regions.Add(result10);

				result10.XParameter = (_SignalMap[region.x_signal_code]);
				result10.YParameter = (_SignalMap[region.y_signal_code]);
				result10.AddPoint(region.x_intercept, 0.0);
				// The quadrants divide the 0–1024 square at the intercept. Taking an intercept of
				// (300, 400), "+-" spans x from 300 to 1024 and y from 0 to 400.
				result10.AddPoint(1024.0, region.y_intercept);
				result10.QuadrantID = (regionIndex01);

				Int32 regionIndex01b = _Regions.Count;
				_RegionMap[region.index] = regionIndex01b;
				XLRegion result01b = new XLRegion();
				result01b.NameText = region.name + "-+";
				result01b.RegionType = RegionType.Rectangular;
				_Regions.Add(result01b);

				result01b.XParameter = (_SignalMap[region.x_signal_code]);
				result01b.YParameter = (_SignalMap[region.y_signal_code]);
				result01b.AddPoint(0.0, region.y_intercept);
				result01b.AddPoint(region.x_intercept, 1024.0);
				result01b.QuadrantID = (regionIndex01);

				Int32 regionIndex11 = _Regions.Count;
				_RegionMap[region.index] = regionIndex11;
				XLRegion result11 = new XLRegion();
				result11.NameText = region.name + "++";
				result11.RegionType = RegionType.Rectangular;
				_Regions.Add(result11);

				result11.XParameter = (_SignalMap[region.x_signal_code]);
				result11.YParameter = (_SignalMap[region.y_signal_code]);
				result11.AddPoint(region.x_intercept, region.y_intercept);
				result11.AddPoint(1024.0, 1024.0);
				result11.QuadrantID = (regionIndex01);

				// All four quadrants are attached to the same plot.
				Int16 plotIndex = region.hist_drawn_on;
				if (plotIndex >= 0 && plotIndex < plots.Count)
				{
					XLPlot plot = (XLPlot)plots[plotIndex];
					plot.AddRegion(regionIndex00);
					plot.AddRegion(regionIndex10);
					plot.AddRegion(regionIndex01b);
					plot.AddRegion(regionIndex11);
				}
			}
		}

		private void LoadRectangularRegions(IList<XL.RectilinearRegion> input, IList<IPlot> plots)
		{
			for (var idx = 0; idx < input.Count; idx++)
			{
				XL.RectilinearRegion region = input[idx];
				if ((region.x_signal_code == 4) || (region.y_signal_code == 4))
				{
					_RegionMap[region.index] = -1;
					continue;
				}

				Int32 regionIndex = _Regions.Count;
				_RegionMap[region.index] = regionIndex;

				XLRegion result = new XLRegion();
				result.NameText = region.name;
				result.RegionType = RegionType.Rectangular;
				_Regions.Add(result);

				result.XParameter = (_SignalMap[region.x_signal_code]);
				result.YParameter = (_SignalMap[region.y_signal_code]);
				result.AddPoint(region.x_min, region.y_min);
				result.AddPoint(region.x_max, region.y_max);

				Int16 plotIndex = region.hist_drawn_on;
				if (plotIndex >= 0 && plotIndex < plots.Count)
				{
					XLPlot plot = (XLPlot)plots[plotIndex];
					plot.AddRegion(regionIndex);
				}
			}
		}

		/// <summary>
		/// Rejects an identifier outside 0–29, a non-empty label whose first character is not a
		/// letter or digit, and an entry count of zero or less. A non-zero offset is also rejected,
		/// because entries are read directly after their descriptor.
		/// </summary>
		private static XL.SectionDescriptor LoadSection(Stream stream)
		{
			XL.SectionDescriptor result = ReadStruct<XL.SectionDescriptor>(stream);

			if ((result.identifier_code < 0 || result.identifier_code > 29) ||
				((result.label.Length > 0) && (!Char.IsLetterOrDigit(result.label[0])) || result.number_of_entries <= 0))
				throw (new InvalidDataException("Bad section"));

			if (result.offset != 0)
				throw (new InvalidDataException("Unexpected non-zero offset"));

			return (result);
		}

		/// <summary>
		/// If the file has no signal entries, a fixed table maps codes 0–31 to parameter indices
		/// 0–6. These indices line up with the seven default parameters in LoadParameters, while
		/// some codes map to -1 and code 4 maps to 15.
		/// </summary>
		private static IDictionary<Int32, Int32> LoadSignalMap(IList<XL.SignalInfo> signals)
		{
			Dictionary<Int32, Int32> result = new Dictionary<Int32, Int32>();

			if (signals.Count > 0)
			{
				foreach (var signal in signals)
					result[signal.signal_code] = (signal.parameter_number);
			}
			else
			{
				for (var idx = 0; idx < 4; idx++)
					result[idx] = (-1);

				for (var idx = 4; idx < 5; idx++)
					result[idx] = (15);

				for (var idx = 5; idx < 6; idx++)
					result[idx] = (-1);

				for (var idx = 6; idx < 8; idx++)
					result[idx] = (0);

				for (var idx = 8; idx < 10; idx++)
					result[idx] = (1);

				for (var idx = 10; idx < 14; idx++)
					result[idx] = (2);

				for (var idx = 14; idx < 18; idx++)
					result[idx] = (3);

				for (var idx = 18; idx < 22; idx++)
					result[idx] = (4);

				for (var idx = 22; idx < 26; idx++)
					result[idx] = (5);

				for (var idx = 26; idx < 30; idx++)
					result[idx] = (6);

				for (var idx = 30; idx < 32; idx++)
					result[idx] = (-1);
			}

			return (result);
		}

		/// <summary>
		/// A zero mask returns null, which means the plot or colour is ungated. Otherwise the first
		/// use of a key creates a new gate, and any later use of the same key shares that gate's
		/// index.
		/// </summary>
		private Nullable<Int32> MapEquation(UInt32 pattern, UInt32 mask)
		{
			if (mask == 0)
				return (null);

			UInt64 invert = mask;
			UInt64 bits = (UInt64)pattern;
			bits = invert;

			// The key puts invert in the upper 32 bits and bits in the lower 32. LoadGates splits
			// the key back apart along the same boundary.
			UInt64 key = (invert << 32) | (bits);
			Int32 gateIndex;

			if (!_EquationMap.TryGetValue(key, out gateIndex))
			{
				gateIndex = _Gates.Count;
				_EquationMap[key] = gateIndex;

				XLGate result = new XLGate();
				_Gates.Add(result);
			}

			return (gateIndex);
		}

		/// <summary>
		/// Wraps the text in double quotes if it is one of the words AND, OR, NOT or XOR, or if it
		/// contains a space, a parenthesis or a quote mark. Embedded quotes are doubled, so the
		/// text My "A" becomes "My ""A""".
		/// </summary>
		private static String QuoteString(String text)
		{
			Boolean needQuote = Invariant.Equals("AND", text, true) || Invariant.Equals("OR", text, true) ||
								Invariant.Equals("NOT", text, true) || Invariant.Equals("XOR", text, true) ||
								text.Contains(" ") || text.Contains("(") || text.Contains(")") || text.Contains("\"");
			return ((needQuote ? "\"" : String.Empty) + text.Replace("\"", "\"\"") + (needQuote ? "\"" : String.Empty));
		}
	}
}
