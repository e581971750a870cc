/*
 * Imports a stored protocol stream into a worklist entry's Protocol. A stream whose first two
 * bytes are 'P' and 'K' is copied to a temporary file, opened through the model's repository, and
 * the protocol of its first worklist entry is copied over. Any other stream is read by
 * ProtocolReader, and the legacy path runs in a fixed order: measurements, plot info, gates, plot
 * sheet items, compensation, then acquisition and stop settings. The plot-info dictionary is
 * shared by gate creation, plot creation and stop loading. Gates must exist before plots and stop
 * settings, because both look gates up by name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Text;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Core.Protocol;
using Invariant = SELRODEX.Kaluza.Core.Invariant;

namespace SELRODEX.Kaluza.Model {
	internal static class ProtocolLoadExtensions {
		/// <summary>
		/// Rewinds the stream and reads up to 32 bytes, but only the first two are compared. A
		/// stream shorter than two bytes leaves zeros in the buffer and so takes the legacy branch.
		/// Version and legacy scale mode are set only on that branch, after loading finishes.
		/// </summary>
		public static void LoadProtocol(this WorklistEntry entry, Stream stream, ReadOnlyCollection<FcsParameterData> parameters) {
			stream.Position = 0;
			byte[] header = new byte[32];
			stream.Read(header, 0, header.Length);
			if (header[0] == 'P' && header[1] == 'K') {
				LoadKaluzaProtocol(entry, stream);
			} else {
				ProtocolReader reader = SELRODEX.Kaluza.Core.Protocol.ProtocolReader.OpenStream(stream);
				LoadLegacyProtocol(entry, reader, parameters);
				entry.Protocol.Version = Constants.VersionOfOldFCSFile;
				LoadUtilities.SetProtocolMode(entry.Protocol, ScaleModeType.Legacy);
			}
		}

		/// <summary>
		/// Each reader region becomes a gate under the default data set ref. Its axes come from a
		/// plot that shows the region, or else from the region's own parameter indices. Regions
		/// needing a Y axis are skipped when none resolves. Regions sharing a QuadrantID are
		/// collected so that groups of four can be turned into constraints.
		/// </summary>
		private static void CreateGates(WorklistEntry entry, ProtocolReader reader, ReadOnlyCollection<FcsParameterData> parameters, IDictionary<IPlot, PlotInfo> plots) {
			Protocol protocol = entry.Protocol;
			GateConstraintCollection constraints = protocol.GateConstraints;
			GateList gateList = protocol.Gates;
			IReadOnlyNamedItemList<Measurement> measurements = protocol.Measurements;
			DataSetRef defaultRef = protocol.DataSetRefs.Default;
			Dictionary<int, List<RectangularGate>> quadrants = new Dictionary<int, List<RectangularGate>>();
			Dictionary<int, List<PolygonalGate>> hinges = new Dictionary<int, List<PolygonalGate>>();
			foreach (IRegion region in reader.Regions) {
				Measurement xMeasurement = null, yMeasurement = null;
				Scale xScale = Scale.Logicle, yScale = Scale.Logicle;
				Gate inputgate = null;
				GateStatistics statistics = GateStatistics.None;
				// plot?
				PlotInfo plotInfo = plots.Values.FirstOrDefault(i => i.VisibleGates.Any(v => Gate.NameComparer.Equals(v, region.Name)));
				if (plotInfo != null) {
					if (plotInfo.Plot.XParameter == region.XParameter && plotInfo.Plot.YParameter == region.YParameter) {
						xMeasurement = plotInfo.XMeasurement;
						xScale = plotInfo.XScale;
						yMeasurement = plotInfo.YMeasurement;
						yScale = plotInfo.YScale;
					}
					if (plotInfo.InputGate != null) {
						// Find yields null when no gate has that name, as the check further down
						// relies on. Region gates are added in reader order and Boolean gates only
						// after this loop. So an input gate resolves here only when it names a
						// region handled earlier.
						inputgate = gateList.Find(defaultRef, plotInfo.InputGate.Name);
					}
					if (plotInfo.Plot.GateStatistics)
						statistics = GateStatistics.PercentGated;
				}

				// if we couldnt find the parameter set xmeasurement directly
				if (xMeasurement == null && yMeasurement == null) {
					Measurement fxMeasurement;
					Measurement fyMeasurement;
					Scale fxScale;
					Scale fyScale;
					if (TryFindMeasurement(reader, measurements, parameters, region.XParameter, out fxMeasurement, out fxScale)) {
						xMeasurement = fxMeasurement;
						xScale = fxScale;
					}
					if (TryFindMeasurement(reader, measurements, parameters, region.YParameter, out fyMeasurement, out fyScale)) {
						yMeasurement = fyMeasurement;
						yScale = fyScale;
					}
				}
				if (xMeasurement != null) {
					// Interval regions need only X. X0 comes from the first point, X1 from the
					// last, and Y from the first point's Y.
					if (region.RegionType == RegionType.Interval) {
						LinearGate newGate = gateList.AddLinearGate(defaultRef, region.Name);
						newGate.Axes[0].Measurement = xMeasurement;
						newGate.Axes[0].Scale = xScale;
						newGate.GateStatistics = statistics;
						newGate.InputGate = inputgate;
						newGate.X0 = region.Points.First().X;
						newGate.X1 = region.Points.Last().X;
						newGate.Y = region.Points.First().Y;
					} else if (yMeasurement != null && (region.RegionType == RegionType.Gate)) {
						RectangularGate newGate = gateList.AddRectangularGate(defaultRef, region.Name);
						newGate.Axes[0].Measurement = xMeasurement;
						newGate.Axes[0].Scale = xScale;
						newGate.Axes[1].Measurement = yMeasurement;
						newGate.Axes[1].Scale = yScale;
						newGate.GateStatistics = statistics;
						newGate.InputGate = inputgate;
						newGate.X0 = region.Points.First().X;
						newGate.X1 = region.Points.Last().X;
						newGate.Y0 = region.Points.First().Y;
						newGate.Y1 = region.Points.Last().Y;
						// Normalize must run before grouping, because the quadrant sort below
						// reads Y0 and X0.
						newGate.Normalize();
						// if in a quadrant configuration, add to collection
						if (region.QuadrantID.HasValue) {
							List<RectangularGate> gates;
							if (!quadrants.TryGetValue(region.QuadrantID.Value, out gates)) {
								gates = new List<RectangularGate>();
								quadrants[region.QuadrantID.Value] = gates;
							}
							gates.Add(newGate);
						}
					} else if (yMeasurement != null && region.RegionType == RegionType.Polygon) {
						PolygonalGate newGate = gateList.AddPolygonalGate(defaultRef, region.Name);

						newGate.Axes[0].Measurement = xMeasurement;
						newGate.Axes[0].Scale = xScale;
						newGate.Axes[1].Measurement = yMeasurement;
						newGate.Axes[1].Scale = yScale;
						newGate.GateStatistics = statistics;
						newGate.InputGate = inputgate;
						newGate.IsAutoGate = ParseAutoGateFlag(region);

						foreach (Point point in region.Points) {
							double x = 0, y = 0;

							x = point.X;
							y = point.Y;

							// Inserting at index 0 reverses the order: region points A,B,C,A
							// become A,C,B,A.
							newGate.Points.Insert(0, new PointM(x, y));
						}
						// Drops the closing point when it equals the first under ==. In the
						// A,C,B,A example, this leaves A,C,B.
						if (newGate.Points.Count >= 2 && newGate.Points[0] == newGate.Points[newGate.Points.Count - 1]) {	// remove the last point if its same as first
							newGate.Points.RemoveAt(newGate.Points.Count - 1);
						}
						// Only four-point polygons that carry a QuadrantID join a hinge group, and
						// those get no label offset. Other polygons get a label offset relative to
						// the region's first point, taken before reversal. For example, LabelX 50
						// with first X 20 gives an offset X of 30.
						if (region.QuadrantID.HasValue && newGate.Points.Count == 4) {	// so assign it
							List<PolygonalGate> gates = null;
							if (!hinges.TryGetValue(region.QuadrantID.Value, out gates)) {
								gates = new List<PolygonalGate>();
								hinges[region.QuadrantID.Value] = gates;
							}
							gates.Add(newGate);
						} else if (region.Points.Any()) {
							Point firstPoint = region.Points.First();
							newGate.LabelOffset = new PointM(
								(region.LabelX - firstPoint.X),
								(region.LabelY - firstPoint.Y)
								);
						}

					}
				}
			}

			// assign all quadrants, sort by hinge point order TL, TR, BL, BR
			foreach (var p in quadrants.Where(q => q.Value.Count == 4)) {
				var gates = p.Value.OrderBy(q => q.Y0).ThenBy(q => q.X0);
				constraints.AddQuadrant(gates.ElementAt(0), gates.ElementAt(1), gates.ElementAt(2), gates.ElementAt(3));
			}

			// assign all hinges, sort by hinge point order TL, TR, BL, BR
			foreach (var p in hinges.Where(q => q.Value.Count == 4)) {
				// Each polygon is keyed by the midpoint between its points 0 and 2. For example,
				// (0,0) and (40,60) give a Y key of 30 and an X key of 20. The ordering then works
				// as for quadrants.
				var gates = p.Value.OrderBy(q => q.Points[0].Y + (q.Points[2].Y - q.Points[0].Y) / 2.0).ThenBy(q => q.Points[0].X + (q.Points[2].X - q.Points[0].X) / 2.0);
				constraints.AddHinged(gates.ElementAt(0), gates.ElementAt(1), gates.ElementAt(2), gates.ElementAt(3));
			}

			// afterwards create gates to extras in cytoclass
			foreach (IGate rgate in reader.Gates) {
				if (gateList.Find(defaultRef, rgate.Name) == null) {
					//create Booleans
					CxpSyntax syntax = new CxpSyntax();
					LexicalAnalyzer lex = new LexicalAnalyzer(rgate.Formula, syntax, 0);
					try {
						SyntacticAnalyzer syn = new SyntacticAnalyzer(lex.Tokens, syntax);
						ModelMessage errorMessage;
						BooleanGateExpression exp;
						Gate.ParseExpressionText(syn, out errorMessage, out exp);
						if ((errorMessage != null)) {
							continue;
						} else {
							TranslateCxpExpression(exp, reader.Regions);
							BooleanGate newGate = gateList.AddBooleanGate(defaultRef, rgate.Name);
							newGate.ExpressionText = exp.ToString(); //set expression
						}
					} catch (KaluzaException) {
						//Do nothing..the expression is not valid
						continue;
					}
				}
			}

			// Precedence is walked backwards, and each found gate is moved to the end of the list.
			// For precedence A,B,C the moves run C,B,A, so the list ends ...,C,B,A. Reader colours
			// are applied to those gates as well.
			foreach (IPrecedence precedence in reader.Precedence.Reverse()) {
				if (precedence.Pointer != null) {
					var readergate = reader.Gates[(int)precedence.Pointer];
					var gate = gateList.Find(defaultRef, readergate.Name);

					if (gate != null) {
						int n = gateList.IndexOf(gate);

						if (n >= 0) {
							gateList.MoveToEnd(defaultRef, n);
						}

						if (readergate.Color != null) {
							gate.Color = NewColor((int)readergate.Color);
							gate.IsColorEnabled = true;
						}
					}
				}
			}

			// set gate color to be default
			if (reader.Gates.Count > 0) {
				if (reader.Gates[0].Color != null)
					protocol.DefaultEventColor = NewColor((int)reader.Gates[0].Color);
			}
		}

		/// <summary>
		/// Only a CXPRegion can be an auto gate. Any AutoGateType other than the string "0",
		/// including null, counts as auto.
		/// </summary>
		private static bool ParseAutoGateFlag(IRegion region) {
			bool isAutoGate = false;
			if (region is CXPRegion) {
				CXPRegion cxpRegion = (CXPRegion)region;
				if (!string.Equals(cxpRegion.AutoGateType, "0")) {
					isAutoGate = true;
				}
			}
			return isAutoGate;
		}

		/// <summary>
		/// Creates one imported sheet up front and appends items in order of plot Y position, then
		/// X position. Only histogram, colour-dot and contour plots produce items; other types in
		/// the dictionary are ignored. A visible gate is attached only when its type and
		/// measurement names match the plot. A mismatched input gate on that gate is overwritten,
		/// so the gate's input follows the last plot that shows it.
		/// </summary>
		private static void CreatePlots(WorklistEntry entry, IDictionary<IPlot, PlotInfo> plots) {
			Protocol protocol = entry.Protocol;
			GateList gateList = protocol.Gates;
			SheetList sheetList = protocol.Sheets;
			DataSetRef defaultRef = protocol.DataSetRefs.Default;
			PlotSheet sheet = sheetList.AddNewPlotSheet(global::SELRODEX.Kaluza.Model.Properties.Resources.ImportedSheetName);
			foreach (PlotInfo info in plots.Values.OrderBy(p => p.Plot.YPosition).ThenBy(p => p.Plot.XPosition)) {
				Gate inputGate = info.InputGate == null ? null : gateList.Find(defaultRef, info.InputGate.Name);
				if (info.Plot.PlotType == PlotType.Histogram) {
					if (sheet == null) {
						sheet = sheetList.AddNewPlotSheet(global::SELRODEX.Kaluza.Model.Properties.Resources.ImportedSheetName);
					}
					HistogramPlotSheetItem newPlot = (HistogramPlotSheetItem)sheet.Append(new HistogramPlotSheetItem()).Item;
					newPlot.Axis.MeasurementName = info.XMeasurement.Name;
					newPlot.Axis.Scale = info.XScale;
					newPlot.InputGate = inputGate;
					LoadPlotAxis(newPlot.Axis, info.XMeasurement, info.Plot.XCustomLabel, info.Plot.ShowXCustom, info.Plot.ShowXName, info.Plot.ShowXDescription, info.Plot.ShowXScale);
					foreach (string visibleGate in info.VisibleGates) {
						Gate gate = gateList.Find(defaultRef, visibleGate);
						LinearGate linearGate = gate as LinearGate;
						if (linearGate != null) {
							if (Gate.NameComparer.Equals(info.XMeasurement.Name, linearGate.XMeasurement.Name)) {
								if (gate.InputGate != inputGate) {
									linearGate.InputGate = inputGate;
								}
								newPlot.VisibleGates.Add(linearGate);
							}
						}
					}
				} else if (info.Plot.PlotType == PlotType.ColorDot || info.Plot.PlotType == PlotType.ContourPlot) {
					if (sheet == null) {
						sheet = sheetList.AddNewPlotSheet(global::SELRODEX.Kaluza.Model.Properties.Resources.ImportedSheetName);
					}
					ScatterPlotSheetItem newPlot = (ScatterPlotSheetItem)sheet.Append(new ScatterPlotSheetItem()).Item;
					newPlot.XAxis.MeasurementName = info.XMeasurement.Name;
					newPlot.XAxis.Scale = info.XScale;
					newPlot.YAxis.MeasurementName = info.YMeasurement.Name;
					newPlot.YAxis.Scale = info.YScale;
					newPlot.InputGate = inputGate;
					LoadPlotAxis(newPlot.XAxis, info.XMeasurement, info.Plot.XCustomLabel, info.Plot.ShowXCustom, info.Plot.ShowXName, info.Plot.ShowXDescription, info.Plot.ShowXScale);
					LoadPlotAxis(newPlot.YAxis, info.YMeasurement, info.Plot.YCustomLabel, info.Plot.ShowYCustom, info.Plot.ShowYName, info.Plot.ShowYDescription, info.Plot.ShowYScale);
					foreach (string visibleGate in info.VisibleGates) {
						Gate gate = gateList.Find(defaultRef, visibleGate);
						RectangularGate rectGate = gate as RectangularGate;
						if (rectGate != null) {
							if (Gate.NameComparer.Equals(info.XMeasurement.Name, rectGate.XMeasurement.Name) && Gate.NameComparer.Equals(info.YMeasurement.Name, rectGate.YMeasurement.Name)) {
								if (gate.InputGate != inputGate) {
									rectGate.InputGate = inputGate;
								}
								newPlot.VisibleGates.Add(rectGate);
							}
						}
						PolygonalGate polyGate = gate as PolygonalGate;
						if (polyGate != null) {
							if (Gate.NameComparer.Equals(info.XMeasurement.Name, polyGate.XMeasurement.Name) && Gate.NameComparer.Equals(info.YMeasurement.Name, polyGate.YMeasurement.Name)) {
								if (gate.InputGate != inputGate) {
									polyGate.InputGate = inputGate;
								}
								newPlot.VisibleGates.Add(polyGate);
							}
						}
					}
					// Contour plots are scatter items that use density colouring.
					if (info.Plot.PlotType == PlotType.ContourPlot)
						newPlot.ColorMode = ColorMode.Density;
				}
			}
		}

		/// <summary>
		/// Copies the whole stream to a temporary file in 8192-byte chunks. The file's stream is
		/// closed before Retrieve opens the file by name. The retrieved Analysis and the temporary
		/// file are both disposed after the copy.
		/// </summary>
		private static void LoadKaluzaProtocol(WorklistEntry entry, Stream stream) {
			using (TemporaryFile tempFile = TemporaryFile.Open()) {
				stream.Position = 0;
				byte[] buffer = new byte[8192];
				int n;
				while ((n = stream.Read(buffer, 0, buffer.Length)) > 0) {
					tempFile.Stream.Write(buffer, 0, n);
				}
				tempFile.Stream.Close();
				IRepository repository = entry.Analysis.Model.Repository;
				using (Analysis analysis = repository.Retrieve(tempFile.Name)) {
					analysis.Worklist[0].Protocol.CopyTo(entry.Protocol, true);
				}
			}
		}

		private static void LoadLegacyProtocol(WorklistEntry entry, ProtocolReader reader, ReadOnlyCollection<FcsParameterData> parameters) {
			// Callers may pass null parameters; the FCS parameter list is then built from the
			// reader itself.
			if (parameters == null) {
				parameters = new FcsParameterCollection(reader).AsReadOnly();
			}
			LoadMeasurements(entry, parameters);

			Dictionary<IPlot, PlotInfo> plots = LoadPlotInfo(entry.Protocol.Measurements, reader, parameters);
			CreateGates(entry, reader, parameters, plots);
			CreatePlots(entry, plots);
			// Spillover is copied only into an empty compensation, and only when the reader has
			// one; diagonal entries are skipped. For detectors [a,b], Spillover[a,b] gets source
			// [0,1] and Spillover[b,a] gets source [1,0].
			if (entry.Protocol.Compensation.IsEmpty && reader.Compensation != null) {
				entry.Protocol.Compensation.DefaultAutofluorescence = reader.Compensation.DefaultAutofluorescence;
				for (int i = 0; i < reader.Compensation.Detectors.Length; i++) {
					for (int j = 0; j < reader.Compensation.Detectors.Length; j++) {
						if (i != j) {
							string detectorI = reader.Compensation.Detectors[i];
							string detectorJ = reader.Compensation.Detectors[j];
							entry.Protocol.Compensation.Spillover[detectorI, detectorJ] = reader.Compensation.Spillover[i, j];
						}
					}
				}
			}
			// Every protocol measurement is enabled for acquisition. A collection angle or flow
			// rate outside 0–2 throws NotSupportedException. By then, gates and plots have already
			// been added to the entry.
			if (entry.Protocol.AcquisitionSettings != null) {
				GalliosAcquisitionSettings settings = entry.Protocol.AcquisitionSettings;
				foreach (Measurement measurement in entry.Protocol.Measurements) {
					settings.AddEnabledMeasurement(measurement);
				}
				settings.IsSideScatterNeutralDensityEnabled = reader.NeutralDensity;
				if (reader.CollectionAngle != null) {
					switch (reader.CollectionAngle.Value) {
					case 0:
						settings.ParticleSize = ParticleSize.Small;
						break;
					case 1:
						settings.ParticleSize = ParticleSize.Large;
						break;
					case 2:
						settings.ParticleSize = ParticleSize.Submicron;
						break;
					default:
						throw new NotSupportedException("unrecognized value for collection angle");
					}
				}
				// The trigger index is turned into a detector name through the hardware traits for
				// the reader's target hardware.
				var traits = HardwareTraits.Create(reader.TargetHardware);
				settings.DiscriminatorDetectorName = traits.DetectorByIndex(reader.Trigger);
				settings.DiscriminatorValue = reader.Discriminator;
				switch (reader.FlowRate) {
				case 0:
					settings.FlowRate = FlowRate.Low;
					break;
				case 1:
					settings.FlowRate = FlowRate.Medium;
					break;
				case 2:
					settings.FlowRate = FlowRate.High;
					break;
				default:
					throw new NotSupportedException("unrecognized flow rate");
				}
				LoadProtocolStopConditions(reader, entry, plots);
			}
			// Measurements are updated again here, after the gates and plots have referenced them.
			entry.Protocol.UpdateMeasurements();
			entry.Protocol.Name = entry.DataSet.Name;
			entry.Protocol.LegacyProtocol = true;
		}

		/// <summary>
		/// Hidden FCS parameters never become measurements, so plots or regions on them fail to
		/// resolve later.
		/// </summary>
		private static void LoadMeasurements(WorklistEntry entry, ReadOnlyCollection<FcsParameterData> parameters) {
			foreach (FcsParameterData param in parameters.Where(p => !p.Hidden)) {
				entry.Protocol.FindOrCreateMeasurement(param);
			}
			entry.Protocol.UpdateMeasurements();
		}

		/// <summary>
		/// A custom label equal to the measurement description (ignoring case) is replaced by the
		/// shown description. One equal to the measurement name is replaced by the shown name. The
		/// description check runs first, so it wins when the label matches both. Other labels keep
		/// the file's flags unchanged.
		/// </summary>
		private static void LoadPlotAxis(IPlotAxis axis, Measurement measurement, string label, bool custom, bool name, bool description, bool scale) {
			if (custom && measurement.Description.Equals(label, StringComparison.OrdinalIgnoreCase)) {
				axis.Label = label;
				axis.UseCustomLabel = false;
				axis.ShowTransformationName = false;
				axis.ShowTransformationDescription = true;
				axis.ShowTransformationScale = false;
			} else if (custom && Measurement.NameComparer.Equals(measurement.Name, label)) {
				axis.Label = label;
				axis.UseCustomLabel = false;
				axis.ShowTransformationName = true;
				axis.ShowTransformationDescription = false;
				axis.ShowTransformationScale = false;
			} else {
				axis.Label = label;
				axis.UseCustomLabel = custom;
				axis.ShowTransformationName = name;
				axis.ShowTransformationDescription = description;
				axis.ShowTransformationScale = scale;
			}
		}

		/// <summary>
		/// Text and Dot plots are skipped, and a plot is kept only if its X measurement resolves.
		/// Contour and colour-dot plots also need Y. Gate and region indices outside the reader's
		/// lists are ignored rather than failing. Entries are keyed by the reader's IPlot object.
		/// </summary>
		private static Dictionary<IPlot, PlotInfo> LoadPlotInfo(IEnumerable<Measurement> measurements, ProtocolReader reader, ReadOnlyCollection<FcsParameterData> parameters) {
			Dictionary<IPlot, PlotInfo> plots = new Dictionary<IPlot, PlotInfo>();

			for (int i = 0; i < reader.Plots.Count; i++) {
				PlotInfo plotInfo = new PlotInfo(reader.Plots[i]);
				if (plotInfo.Plot.PlotType != PlotType.Text && plotInfo.Plot.PlotType != PlotType.Dot) {
					Measurement fxMeasurement;
					Scale fxScale;
					if (TryFindMeasurement(reader, measurements, parameters, plotInfo.Plot.XParameter, out fxMeasurement, out fxScale)) {
						plotInfo.XMeasurement = fxMeasurement;
						plotInfo.XScale = fxScale;
					}

					if (plotInfo.XMeasurement != null) {
						bool needY = (plotInfo.Plot.PlotType == PlotType.ContourPlot || plotInfo.Plot.PlotType == PlotType.ColorDot);
						plotInfo.YMeasurement = null;
						Measurement fyMeasurement2;
						Scale fyScale2;
						if (needY && TryFindMeasurement(reader, measurements, parameters, plotInfo.Plot.YParameter, out fyMeasurement2, out fyScale2)) {
							plotInfo.YMeasurement = fyMeasurement2;
							plotInfo.YScale = fyScale2;
						}

						if (!needY || plotInfo.YMeasurement != null) {
							if (plotInfo.Plot.Gate != (int?)null && plotInfo.Plot.Gate >= 0 && plotInfo.Plot.Gate < reader.Gates.Count)
								plotInfo.InputGate = reader.Gates[(int)plotInfo.Plot.Gate];
							foreach (int r in plotInfo.Plot.Regions) {
								if (r >= 0 && r < reader.Regions.Count) {
									plotInfo.VisibleGates.Add(reader.Regions[r].Name);
								}
							}
							plots[plotInfo.Plot] = plotInfo;
						}
					}
				}
			}
			return plots;
		}

		/// <summary>
		/// Uses the first plot, in the dictionary's key enumeration, that has a stop count and
		/// UseAsStop true. The stop gate is set only when a gate with that reader gate's name
		/// exists. Stop time is applied independently of any plot.
		/// </summary>
		private static void LoadProtocolStopConditions(ProtocolReader reader, WorklistEntry entry, Dictionary<IPlot, PlotInfo> plotDetails) {

			IPlot iplot = plotDetails.Keys.FirstOrDefault(a => { return (a.StopCount.HasValue && a.UseAsStop.HasValue) ? (bool)a.UseAsStop : false; });

			if (iplot != null) {
				entry.Protocol.AcquisitionSettings.StopCount = (int)iplot.StopCount;

				if (iplot.Gate != null && iplot.Gate >= 0 && iplot.Gate < reader.Gates.Count) {
					Gate gate = entry.Protocol.Gates.Find(entry.Protocol.DataSetRefs.Default, reader.Gates[(int)iplot.Gate].Name);

					if (gate != null)
						entry.Protocol.AcquisitionSettings.StopGate = gate;
				}
			}
			if (reader.StopTime != null)
				entry.Protocol.AcquisitionSettings.StopTime = (TimeSpan)reader.StopTime;
		}

		/// <summary>
		/// Forces the top byte to 255 and swaps the low and third bytes. For example, 0x00112233
		/// gives blue 0x11, yellow 0x22 and magenta 0x33, which produce 0xFF332211.
		/// </summary>
		private static ColorPattern NewColor(int color) {
			int green = 255;
			int blue = (color & 0x00ff0000) >> 16;
			int yellow = (color & 0x0000ff00) >> 8;
			int magenta = (color & 0x000000ff);
			int alpha = green << 24 | magenta << 16 | yellow << 8 | blue;
			return new ColorPattern { Color = alpha };
		}

		/// <summary>
		/// Works recursively, children included. Operator nodes get upper-case keyword text. Other
		/// nodes of the form R&lt;n&gt; are 1-based region indices replaced by that region's name.
		/// For example, "R3" becomes regions[2].Name. Non-numeric or out-of-range references are
		/// left unchanged.
		/// </summary>
		private static void TranslateCxpExpression(BooleanGateExpression expression, IList<IRegion> regions) {
			bool isOperator = false;
			switch (expression.Operator) {
			case BooleanGateOperator.And:
				expression.Text = "AND";
				isOperator = true;
				break;
			case BooleanGateOperator.Not:
				expression.Text = "NOT";
				isOperator = true;
				break;
			case BooleanGateOperator.Or:
				expression.Text = "OR";
				isOperator = true;
				break;
			case BooleanGateOperator.Xor:
				expression.Text = "XOR";
				isOperator = true;
				break;
			default:
				break;
			}
			foreach (BooleanGateExpression child in expression.Children) {
				TranslateCxpExpression(child, regions);
			}
			if (!isOperator) {	// it must be a region name
				int index = 0;
				if (expression.Text.Substring(0, 1) == "R"
					&& Invariant.TryParse(expression.Text.Substring(1), out index)) {
					index--;
					if (index >= 0 && index < regions.Count) {
						expression.Text = regions[index].Name;
					}
				}
			}
		}

		/// <summary>
		/// Returns false, with measurement null and Logicle scale, for a null or negative index or
		/// when nothing resolves. For System Two readers, the index points into reader.Parameters.
		/// It is matched by name to an FCS parameter, promoted once, and then turned into an index
		/// in parameters.
		/// </summary>
		private static bool TryFindMeasurement(ProtocolReader reader, IEnumerable<Measurement> measurements, ReadOnlyCollection<FcsParameterData> parameters, int? index, out Measurement measurement, out Scale scale) {
			measurement = null;
			scale = Scale.Logicle;
			if (index != null && index >= 0) {
				int i = (int)index;
				if (reader.IsSystemTwo && i < reader.Parameters.Count) {
					IParameter p = reader.Parameters[i];
					FcsParameterData fp = parameters.FirstOrDefault(q => Gate.NameComparer.Equals(q.Name, p.Name));
					if (fp == null) {
						return false;
					}
					if (fp.Promotion != null) {
						fp = fp.Promotion;
					}
					i = parameters.FirstIndex(q => q == fp);
				}
				bool multiplexed;
				Measurement fxMeasurement;
				LogarithmicScaleCoefficients logScale;
				if (i < parameters.Count) {
					FcsParameterData parameter = parameters[i];
					// Log or linear is decided from the unpromoted parameter, while the
					// measurement is found through the full promotion chain.
					multiplexed = parameter.Scale == Scale.Logarithmic;
					while (parameter.Promotion != null) {
						parameter = parameter.Promotion;
					}
					fxMeasurement = measurements.FirstOrDefault(P => Measurement.NameComparer.Equals(P.Name, parameter.Name));
					if (fxMeasurement != null) {
						measurement = fxMeasurement;
						if (multiplexed) {
							scale = Scale.Logarithmic;
							// This changes the measurement's shared log coefficients on every
							// call. For example, Range 1024 with 4 decades gives Max 1024 and Min
							// 0.1024. A decade count below the minimum throws.
							logScale = measurement.ScaleCoefficients[Scale.Logarithmic] as LogarithmicScaleCoefficients;
							if (logScale.Decades >= Constants.MinimumLogDecades) {
								logScale.Max = measurement.Range;
								logScale.Min = measurement.Range / Math.Pow(10d, logScale.Decades);
							} else {
								throw new NotSupportedException("unsupported decades value");
							}
						} else {
							scale = Scale.Linear;
						}
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Holds one reader plot's resolved axes, its reader input gate and the names of its
		/// visible regions. Gate creation, plot creation and stop loading all share it.
		/// </summary>
		private class PlotInfo {
			public IPlot Plot { get; private set; }
			public IGate InputGate { get; set; }
			public Measurement XMeasurement { get; set; }
			public Measurement YMeasurement { get; set; }
			public Scale XScale { get; set; }
			public Scale YScale { get; set; }

			public List<string> VisibleGates { get; private set; }

			public PlotInfo(IPlot plot) {
				Plot = plot;
				VisibleGates = new List<string>();
			}

			public override string ToString() {
				StringBuilder output = new StringBuilder();
				output.Append("XMeasurement=");
				output.Append(XMeasurement);
				output.Append(", XScale=");
				output.Append(XScale);
				output.Append(", YMeasurement=");
				output.Append(YMeasurement);
				output.Append(", YScale=");
				output.Append(YScale);
				output.Append(", InputGate=");
				output.Append(InputGate == null ? "(null)" : InputGate.Name);
				return output.ToString();
			}
		}
	}
}
