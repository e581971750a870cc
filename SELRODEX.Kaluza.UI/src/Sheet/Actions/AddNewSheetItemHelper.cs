/*
 * Builds new sheet items and the default set of plots for a worklist entry. AddAllPlotsHelper
 * picks the data sets and runs AddAllForDataSet for each one. That method may first add a gating
 * scatter plot, whose gate then becomes the input gate of the plots that follow. It then adds a
 * bivariate plot for each pair of valid fluorescence measurements and a histogram for each
 * measurement, with gates chosen from user settings. Each item comes from CreateItem, is appended
 * through a caller-supplied delegate and pushed onto a shared node list, then read back with
 * nodes.Last(); so appending must come before that read. Quad and divider gate constraints
 * gathered along the way are linked at the end by AddAllPlotLinksProcess.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;
using ColorMode = SELRODEX.Kaluza.Model.ColorMode;
using SheetItemType = SELRODEX.Kaluza.UI.Common.Actions.SheetItemType;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
	public static class AddNewSheetItemHelper
	{
		/// <summary>
		/// Returns the gate of the new plot, or null when the include setting is off and
		/// forceCreate is false, or when either detector measurement is null. Because createInvalid
		/// is true, a detector with no matching measurement gets one added to the protocol instead.
		/// </summary>
		public static Gate CreateGatingPlot(WorklistEntry entry, DataSetRef dsRef, Func<SheetItem,SheetItemNode> append, List<SheetItemNode> nodes, bool forceCreate)
		{
			if (Properties.Settings.Default.User_Options_IncludeGatingPlot || forceCreate)
			{
				Measurement forwardScatter = GetMeasurementForDetector(dsRef, Properties.Settings.Default.User_Options_GatingPlotXDetector, true);
				Measurement sidewardScatter = GetMeasurementForDetector(dsRef, Properties.Settings.Default.User_Options_GatingPlotYDetector, true);
				Scale xScale = Properties.Settings.Default.User_Options_GatingPlotXScale;
				Scale yScale = Properties.Settings.Default.User_Options_GatingPlotYScale;
				if ((forwardScatter != null) && (sidewardScatter != null))
				{
					// The configured gating plot type must create a ScatterPlotSheetItem, since
					// the item is read back from the last node and cast to one.
					nodes.Add(append(CreateItem(Properties.Settings.Default.User_Options_GatingPlotType, entry)));
					ScatterPlotSheetItem plot = nodes.Last().Item as ScatterPlotSheetItem;
					plot.DataSetRef = dsRef;
					plot.XAxis.Measurement = forwardScatter;
					plot.XAxis.Scale = xScale;
					plot.YAxis.Measurement = sidewardScatter;
					plot.YAxis.Scale = yScale;
					plot.ImageSize = Properties.Settings.Default.User_Options_PlotResolution;
					// The gate uses the same measurements and scales as the plot axes, and the
					// caller hands it on as the input gate of later plots.
					Gate gatingGate = CreateUserOptionGate(entry.Protocol, plot.DataSetRef, forwardScatter, xScale, sidewardScatter, yScale);
					plot.VisibleGates.Add(gatingGate);
					return gatingGate;
				}
			}
			return null;
		}

		/// <summary>
		/// The gate shape comes from the gating-plot gate-type setting; only elliptical and
		/// rectangular are handled, and any other value throws NotImplementedException.
		/// </summary>
		public static Gate CreateUserOptionGate(Protocol protocol, DataSetRef dataSet, Measurement xAxis, Scale xScale, Measurement yAxis, Scale yScale)
		{
			switch (Properties.Settings.Default.User_Options_GatingPlotGateType)
			{
				case PlotItemType.EllipticalGate:
					return CreateEllipticalGate(protocol, dataSet, xAxis, xScale, yAxis, yScale);
				case PlotItemType.RectangularGate:
					return CreateRectangleGate(protocol, dataSet, xAxis, xScale, yAxis, yScale);
				default:
					throw new NotImplementedException();
			}
		}

		public static EllipticalGate CreateEllipticalGate(Protocol protocol, DataSetRef dataSet, Measurement xAxis, Scale xScale, Measurement yAxis, Scale yScale)
		{
			// The position (175, 400) in logical plot coordinates is mapped to world values
			// through each axis and its given scale; 175 and 250 are passed on unchanged.
			EllipticalGate result = AddNewPlotItemHelper.CreateEllipticalGate(protocol, dataSet, true, xAxis.LogicalToWorld(xScale, 175), yAxis.LogicalToWorld(yScale, 400), 175, 250);
			// Measurements and scales are set after creation so the gate matches the axes of the
			// plot that shows it.
			result.XMeasurement = xAxis;
			result.XScale = xScale;
			result.YMeasurement = yAxis;
			result.YScale = yScale;
			return result;
		}

		public static RectangularGate CreateRectangleGate(Protocol protocol, DataSetRef dataSet, Measurement xAxis, Scale xScale, Measurement yAxis, Scale yScale)
		{
			// The logical corners (0, 150) and (350, 650) are mapped to world values through each
			// axis and its scale.
			RectangularGate result = AddNewPlotItemHelper.CreateRectangularGate(protocol, dataSet, true, xAxis.LogicalToWorld(xScale, 0), yAxis.LogicalToWorld(yScale, 150), xAxis.LogicalToWorld(xScale, 350), yAxis.LogicalToWorld(yScale, 650));
			result.XMeasurement = xAxis;
			result.XScale = xScale;
			result.YMeasurement = yAxis;
			result.YScale = yScale;
			return result;
		}

		/// <summary>
		/// Throws KaluzaException when the plots and gates one data set would get are too many.
		/// Example with count 5, bivariate and histograms on, a quad gate type and divider gates
		/// on: 10 + 5 = 15 plots are compared with MaximumSheetItemCount, and 40 + 5 = 45 gates
		/// with MaximumGateCount.
		/// </summary>
		private static void CheckTooManyParameters(int count)
		{
			if (count < 0)
			{
				throw new ArgumentOutOfRangeException("count", "count cannot be negative");
			}
			// One plot per unordered pair, matching the i < j loops in AddAllForDataSet; a count
			// of 0 or 1 gives 0.
			int totalBivariatePlotCount = (Properties.Settings.Default.User_Options_IncludeBivariate ? count * (count - 1) / 2 : 0);
			int totalHistogramPlotCount = (Properties.Settings.Default.User_Options_IncludeHistograms ? count : 0);
			// Quad, hinged quad and staggered quad types count as four gates per plot; any other
			// type counts as one.
			int totalBivariateGatesCount = (!Properties.Settings.Default.User_Options_IncludeBivariateGates) ? 0 : (((Properties.Settings.Default.User_Options_BivariateGateType == PlotItemType.QuadGate) || (Properties.Settings.Default.User_Options_BivariateGateType == PlotItemType.HingedQuadGate) || (Properties.Settings.Default.User_Options_BivariateGateType == PlotItemType.StaggeredQuadGate)) ? totalBivariatePlotCount * 4 : totalBivariatePlotCount);
			int totalDividerGatesCount = Properties.Settings.Default.User_Options_IncludeDividerGate ? totalHistogramPlotCount : 0;
			// The plot total is rejected when it merely reaches the maximum, while the gate total
			// must exceed its maximum.
			if (((totalBivariatePlotCount + totalHistogramPlotCount) >= Model.Sheet.MaximumSheetItemCount) || (totalBivariateGatesCount + totalDividerGatesCount > Constants.MaximumGateCount))
			{
				throw new KaluzaException(SheetMessages.AddAllPlotsTooManyTransformsErrorMessage(count));
			}
		}

		/// <summary>
		/// Adds the plots for the given data set, else for the default data set, or for every data
		/// set of the entry when not only the acquisition data is wanted. With polygonsPerPlot each
		/// bivariate plot gets its own quadrant polygons, linked to nothing; with statistics every
		/// plot shows its statistics. Returns the nodes added, in order.
		/// </summary>
		public static List<SheetItemNode> AddAllPlotsHelper(WorklistEntry entry, Model.Sheet sheet, bool master = false, bool acquisitionDataOnly = true, DataSetRef dataSetRef = null, bool polygonsPerPlot = false, bool statistics = false)
		{
			var nodes = new List<SheetItemNode>();
			// An explicit data set wins; otherwise acquisitionDataOnly gives just the protocol's
			// default data set, and false gives a snapshot array of all its data sets.
			IEnumerable<DataSetRef> dataSets = (dataSetRef != null) ? new[] { dataSetRef }
				: acquisitionDataOnly ? new[] { entry.Protocol.DataSetRefs.Default } : entry.Protocol.DataSetRefs.ToArray();
			foreach (DataSetRef dsRef in dataSets)
			{
				// useLogicle is false here, so the scale comes from the plot-scale setting. All
				// data sets share one node list, so the result holds every node in the order it
				// was added.
				AddAllForDataSet(entry, dsRef, false, item => AddNewSheetItemAction.AddItem(sheet, item, -1, NodePlacement.After, master), nodes, polygonsPerPlot);
			}
			if (statistics)
			{
				// Applied after every data set is done, and only to items that are PlotSheetItem;
				// other items are left as they are.
				foreach (var plot in nodes.Select(n => n.Item).OfType<PlotSheetItem>())
				{
					plot.ShowStatistics = true;
				}
			}
			return nodes;
		}

		private static void AddAllForDataSet(WorklistEntry entry, DataSetRef dsRef, bool useLogicle, Func<SheetItem,SheetItemNode> append, List<SheetItemNode> nodes, bool polygonsPerPlot)
		{
			// May be null, in which case the later plots get a null input gate.
			Gate gatingGate = CreateGatingPlot(entry, dsRef, append, nodes, false);
			List<Measurement> fluorescenceMeasurements = GetListOfFluorescenceMeasurements(dsRef);
			// Throws before any fluorescence plot is added, though the gating plot above has
			// already been appended.
			CheckTooManyParameters(fluorescenceMeasurements.Count);
			Scale scale = useLogicle ? Scale.Logicle : Properties.Settings.Default.User_Options_PlotScale;
			// Gathers the constraints of shared-setting quad gates; they are linked by the process
			// run at the end of the histogram block.
			var staggeredGateLinks = new List<StaggeredGateConstraint>();
			if (Properties.Settings.Default.User_Options_IncludeBivariate)
			{
				// Each unordered pair is visited once, with the earlier measurement on X. With
				// three measurements A, B, C this gives the plots (A,B), (A,C) and (B,C).
				for (int i = 0; i < fluorescenceMeasurements.Count; ++i)
				{
					for (int j = i + 1; j < fluorescenceMeasurements.Count; ++j)
					{
						nodes.Add(append(CreateItem(Properties.Settings.Default.User_Options_BivariatePlotType, entry)));
						ScatterPlotSheetItem plot = nodes.Last().Item as ScatterPlotSheetItem;
						plot.DataSetRef = dsRef;
						plot.XAxis.Measurement = fluorescenceMeasurements[i];
						plot.XAxis.Scale = scale;
						plot.YAxis.Measurement = fluorescenceMeasurements[j];
						plot.YAxis.Scale = scale;
						plot.InputGate = gatingGate;
						plot.ImageSize = Properties.Settings.Default.User_Options_PlotResolution;
						if (polygonsPerPlot || Properties.Settings.Default.User_Options_IncludeBivariateGates)
						{
							// polygonsPerPlot forces quad gates whatever the gate-type setting
							// says.
							switch (polygonsPerPlot ? PlotItemType.QuadGate : Properties.Settings.Default.User_Options_BivariateGateType)
							{
								case PlotItemType.QuadGate:
								{
									// The quadrants meet at logical (255, 255), mapped through the
									// plot's own axes, and span each axis from its Minimum to its
									// Maximum.
									StaggeredGateConstraint constraint = AddNewPlotItemHelper.CreateStaggeredGates(entry.Protocol, plot.DataSetRef, plot.XAxis.LogicalToWorld(255), plot.YAxis.LogicalToWorld(255), plot.XAxis.Minimum, plot.XAxis.Maximum, plot.YAxis.Minimum, plot.YAxis.Maximum);
									foreach (PolygonalGate gate in constraint.Gates)
									{
										gate.XMeasurement = fluorescenceMeasurements[i];
										gate.XScale = scale;
										gate.YMeasurement = fluorescenceMeasurements[j];
										gate.YScale = scale;
										gate.InputGate = gatingGate;
										plot.VisibleGates.Add(gate);
									}
									// Per-plot polygons stay unlinked; only gates from the shared
									// setting are collected for linking.
									if (!polygonsPerPlot)
										staggeredGateLinks.Add(constraint);
									break;
								}
								// Hinged constraints are not collected, so they are not passed to
								// the linking process.
								case PlotItemType.HingedQuadGate:
								{
									HingedGateConstraint constraint = AddNewPlotItemHelper.CreateHingedGates(entry.Protocol, plot.DataSetRef, plot.XAxis.LogicalToWorld(255), plot.YAxis.LogicalToWorld(255), plot.XAxis.Minimum, plot.XAxis.Maximum, plot.YAxis.Minimum, plot.YAxis.Maximum);
									foreach (PolygonalGate gate in constraint.Gates)
									{
										gate.XMeasurement = fluorescenceMeasurements[i];
										gate.XScale = scale;
										gate.YMeasurement = fluorescenceMeasurements[j];
										gate.YScale = scale;
										gate.InputGate = gatingGate;
										plot.VisibleGates.Add(gate);
									}
									break;
								}
								case PlotItemType.RectangularGate:
								{									
									// Uses the same logical corners as CreateRectangleGate, mapped
									// through the plot axes, which already carry the chosen scale.
									RectangularGate gate = AddNewPlotItemHelper.CreateRectangularGate(entry.Protocol, plot.DataSetRef, true, plot.XAxis.LogicalToWorld(0), plot.YAxis.LogicalToWorld(150), plot.XAxis.LogicalToWorld(350), plot.YAxis.LogicalToWorld(650));
									gate.XMeasurement = fluorescenceMeasurements[i];
									gate.XScale = scale;
									gate.YMeasurement = fluorescenceMeasurements[j];
									gate.YScale = scale;
									gate.InputGate = gatingGate;
									plot.VisibleGates.Add(gate);
									break;
								}
								case PlotItemType.EllipticalGate:
								{
									// Uses the same logical position as CreateEllipticalGate.
									double xValue = plot.XAxis.LogicalToWorld(175);
									double yValue = plot.YAxis.LogicalToWorld(400);
									EllipticalGate gate = AddNewPlotItemHelper.CreateEllipticalGate(entry.Protocol, plot.DataSetRef, true, xValue, yValue, 175, 250);
									gate.XMeasurement = fluorescenceMeasurements[i];
									gate.XScale = scale;
									gate.YMeasurement = fluorescenceMeasurements[j];
									gate.YScale = scale;
									gate.InputGate = gatingGate;
									plot.VisibleGates.Add(gate);
									break;
								}
								default:
									// Thrown after the plot has already been appended to the
									// sheet.
									throw new NotImplementedException();
							}
						}
					}
				}
			}

			if (Properties.Settings.Default.User_Options_IncludeHistograms)
			{
				var verticalGateLinks = new List<VerticalGateConstraint>();

				for (int i = 0; i < fluorescenceMeasurements.Count; ++i)
				{
					// The histogram type is fixed here rather than taken from a setting.
					nodes.Add(append(CreateItem(SheetItemType.Histogram, entry)));
					HistogramPlotSheetItem plot = nodes.Last().Item as HistogramPlotSheetItem;
					plot.DataSetRef = dsRef;
					plot.Axis.Measurement = fluorescenceMeasurements[i];
					plot.Axis.Scale = scale;
					plot.InputGate = gatingGate;
					if (Properties.Settings.Default.User_Options_IncludeDividerGate)
					{
						double min = plot.Axis.Minimum;
						double max = plot.Axis.Maximum;
						// Both positions start at logical 512, the same point, within the axis
						// range from min to max.
						VerticalGateConstraint constraint = AddNewPlotItemHelper.CreateVerticalGates(entry.Protocol, plot.DataSetRef, plot.Axis.LogicalToWorld(512), plot.Axis.LogicalToWorld(512), min, max);
						foreach (LinearGate gate in constraint.Gates)
						{
							gate.XMeasurement = fluorescenceMeasurements[i];
							gate.XScale = scale;
							gate.InputGate = gatingGate;
							plot.VisibleGates.Add(gate);
						}
						verticalGateLinks.Add(constraint);
					}
				}
				// Runs once per data set, against the analysis model, with both constraint lists
				// built in this call.
				AddAllPlotLinksProcess process = new AddAllPlotLinksProcess(staggeredGateLinks, verticalGateLinks);
				process.Execute(entry.Protocol.Analysis.Model);
			}
		}

		/// <summary>
		/// An entry with children is treated as composite: a Comparison item becomes a quick
		/// histogram, and items that display events show the data set name in their title.
		/// </summary>
		public static SheetItem CreateItem(SheetItemType type, WorklistEntry entry)
		{
			SheetItem item = CreateItem(type, entry.Children.Count != 0);
			SetShowDataSetNameInTitle(item, entry.Children.Count != 0);
			return item;
		}

		/// <summary>
		/// Without an entry the item is always treated as composite, and the title flag is left
		/// unset.
		/// </summary>
		public static SheetItem CreateItem(SheetItemType type)
		{
			return CreateItem(type, true);
		}

		/// <summary>
		/// Returns null for types that have no case here.
		/// </summary>
		private static SheetItem CreateItem(SheetItemType type, bool isInComposite)
		{
			switch (type)
			{
				case SheetItemType.Histogram:
					return new HistogramPlotSheetItem();

				case SheetItemType.CellCycle:
					return new CellCyclePlotSheetItem();

				case SheetItemType.Dot:
					// Dot, Contour and Density all create scatter plots that differ only in colour
					// mode, contours and event display mode.
					return new ScatterPlotSheetItem { ColorMode = ColorMode.Event, ShowContours = false, EventDisplayMode = EventDisplayMode.AllEvents };

				case SheetItemType.Contour:
					return new ScatterPlotSheetItem { ColorMode = ColorMode.Density, ShowContours = true, EventDisplayMode = EventDisplayMode.BackgroundDots };

				case SheetItemType.Density:
					return new ScatterPlotSheetItem { ColorMode = ColorMode.Density, ShowContours = false, EventDisplayMode = EventDisplayMode.AllEvents };

				case SheetItemType.Image:
					return new ImageSheetItem();

				case SheetItemType.Information:
					return new InformationSheetItem { OddColor = new ColorPattern(0xC0, 0xC0, 0xC0) };

				case SheetItemType.InformationEx:
						{
							var info = new InformationExSheetItem();
							info.AddDefaultRows();
							return info;
						}

				case SheetItemType.OverlayDot:
					return new OverlaySheetItem { OverlayGraphicType = OverlayGraphicType.Dot };

				case SheetItemType.OverlayHistogram:
					return new OverlaySheetItem { OverlayGraphicType = OverlayGraphicType.Histogram };

				case SheetItemType.OverlayDensity:
					return new OverlaySheetItem { OverlayGraphicType = OverlayGraphicType.Density };

				case SheetItemType.Comparison:
					return new CorrelationSheetItem { ChartType = isInComposite ? ChartType.QuickHistogram : ChartType.Histogram };

				case SheetItemType.Radar:
					return new RadarPlotSheetItem();

				case SheetItemType.Statistics:
					return new StatisticsSheetItem { GateOrder = GateOrder.Named, Statistics = { ShowCount = true } };

				case SheetItemType.Text:
					return new TextSheetItem();

				case SheetItemType.Tree:
					return new TreePlotSheetItem();

				case SheetItemType.DateTime:
					// The format and LastUpdate are set before EstimateSize, which works from the
					// item as it stands.
					var dtItem = new DateTimeSheetItem();
					DateTimeFormatUtilities.PopulateFormat(dtItem.TextFormat);
					dtItem.LastUpdate = DateTime.Now;
					dtItem.Size = DateTimeFormatUtilities.EstimateSize(dtItem);
					return dtItem;

				case SheetItemType.Signature:
					// The prefix joins the user prefix, the current user's full name, a newline
					// and the date prefix. SignatureBy is set only when the application mode is
					// not Unknown.
					var currentLoginUser = new CFR.UserMgnt.ViewModels.CurrentLoginUserViewModel();
					var sgItem = new DateTimeSheetItem();
					if (ApplicationMode.CurrentMode != KaluzaModes.Unknown)
					{
						sgItem.SignatureBy = Entities.UserMgnt.UserSession.CurrentLoginUser.Id;
					}
					sgItem.SignaturePrefix = Properties.Resources.Signature_User_Prefix + currentLoginUser.LoginUserFullName +
											 "\n" + Properties.Resources.Signature_Date_Prefix ;
					DateTimeFormatUtilities.PopulateFormat(sgItem.TextFormat);
					sgItem.TextFormat.Bold = true;
					sgItem.LastUpdate = DateTime.Now;
					sgItem.Size = DateTimeFormatUtilities.EstimateSize(sgItem);
					return sgItem;

				case SheetItemType.QcSignature:
					// Reuses the variable declared in the Signature case, since all switch
					// sections share one scope. The time is written into the text once, and the
					// size is the fixed QcSignSize rather than an estimate.
					currentLoginUser = new CFR.UserMgnt.ViewModels.CurrentLoginUserViewModel();
					var sgQCItem = new TextSheetItem();
					sgQCItem.Text = Properties.Resources.Signature_User_Prefix + currentLoginUser.LoginUserFullName +
											 "\n" + Properties.Resources.Signature_Date_Prefix;
					DateTimeFormatUtilities.PopulateFormat(sgQCItem.TextFormat);
					sgQCItem.TextFormat.Bold = true;
					sgQCItem.Text += DateTime.Now;
					sgQCItem.Size = TextSheetItem.QcSignSize;
					if (ApplicationMode.CurrentMode != KaluzaModes.Unknown)
					{
						sgQCItem.SignatureBy = Entities.UserMgnt.UserSession.CurrentLoginUser.Id;
					}
					return sgQCItem;

				case SheetItemType.PageNumber:
					var pageNumberItem = new PageNumberSheetItem();
					PageNumberFormatUtilities.PopulateFormat(pageNumberItem.TextFormat);
					pageNumberItem.Size = PageNumberFormatUtilities.EstimateSize(pageNumberItem);
					return pageNumberItem;

				case SheetItemType.CytoSettings:
					CytoSettingsSheetItem cytoItem = new CytoSettingsSheetItem();
					return cytoItem;
				case SheetItemType.LeveyJenning:
					QCSheetItem qcItem = new QCSheetItem();
					return qcItem;

				default:
					return null;
			}
		}

		/// <summary>
		/// Only items that implement IDisplaysEvents get the flag; all others are left unchanged.
		/// </summary>
		public static void SetShowDataSetNameInTitle(SheetItem item, bool value)
		{
			if (item is IDisplaysEvents)
			{
				(item as IDisplaysEvents).ShowDataSetNameInTitle = value;
			}
		}

		/// <summary>
		/// Looks up the detector by name. If it is missing or has no measurement matching the data
		/// set's priorities, createInvalid adds a measurement named after the detector to the
		/// protocol; otherwise the result is null.
		/// </summary>
		public static Measurement GetMeasurementForDetector(DataSetRef dsRef, string detector, bool createInvalid)
		{
			Measurement result = null;
			DataSet dataSet = dsRef.DataSet;
			Protocol protocol = dsRef.Protocol;
			Detector detectorObject = protocol.Detectors[detector];
			if (detectorObject != null)
			{
				result = GetMeasurementForDetector(detectorObject, dataSet);
			}
			if (result == null)
			{
				if (createInvalid)
				{
					result = protocol.AddMeasurement(detector);
				}
			}
			return result;
		}

		/// <summary>
		/// The first signal type in the data set's priority order that the detector has a
		/// measurement for wins. With priority [A, B] and a detector that has only B, the B
		/// measurement is returned; if none match, the result is null.
		/// </summary>
		internal static Measurement GetMeasurementForDetector(Detector detector, DataSet dataSet)
		{
			foreach (SignalMeasurement sm in dataSet.SignalPriority)
			{
				Measurement result = detector.Measurements.FirstOrDefault(M => (M.MeasurementType == sm));
				if (result != null)
				{
					return result;
				}
			}
			return null;
		}

		/// <summary>
		/// Keeps only fluorescence detectors whose measurement exists and is valid, and creates
		/// none. The order of protocol.Detectors sets the plot order and which measurement goes on
		/// X.
		/// </summary>
		internal static List<Measurement> GetListOfFluorescenceMeasurements(DataSetRef dsRef)
		{
			List<Measurement> result = new List<Measurement>();
			Protocol protocol = dsRef.Protocol;
			foreach (Detector detector in protocol.Detectors)
			{
				if (detector.SourceType == SourceType.Fluorescence)
				{
					Measurement measurement = GetMeasurementForDetector(detector, dsRef.DataSet);
					if ((measurement != null) && measurement.IsValid)
					{
						result.Add(measurement);
					}
				}
			}
			return result;
		}
	}
}
