using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Core;
using System.Globalization;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// Sets the x-axis and transformation for the specified sheet item.
    /// </summary>
    [Serializable]
    public class SetAxisParameterAction : BaseAction, ISheetItemVisitor
    {
        /// <summary>
        /// Axis picks which axis of a plot or overlay layer is changed; for overlay layers only X
        /// and Y are handled and any other value changes nothing.
        /// </summary>
        private BivariateAxis Axis;
        /// <summary>
        /// A null or empty measurement name leaves the axis parameter unchanged, so the action can
        /// change only the scale.
        /// </summary>
        private string Measurement;
        /// <summary>
        /// A null scale leaves the axis scale unchanged, so the action can change only the
        /// measurement.
        /// </summary>
        private Scale? Scale;

        /// <summary>
        /// Initializes a new instance of the <see cref="SetAxisParameterAction"/> class.
        /// </summary>
        /// <param name="selection">The selection.</param>
        /// <param name="measurement">The measurement.</param>
        /// <param name="scale">The scale.</param>
        public SetAxisParameterAction(IDisplaysGatedEventsSelection selection, BivariateAxis axis, string measurement, Scale? scale)
            : base(selection)
        {
            Axis = axis;
            Measurement = measurement;
            Scale = scale;
        }
        /// <summary>
        /// Gets a description of the action.
        /// </summary>
        /// <value>The description.</value>
        public override string Description
        {
            get 
            {
                // The description reads as measurement plus scale, or just the scale's description
                // when no measurement name is given.
                String description = Measurement;
                
                if (Scale is Scale)
                {
                    
                    description = String.IsNullOrEmpty(description) ? Scale.Value.Description() :
                        String.Format(CultureInfo.CurrentCulture,Properties.Resources.Sheet_TransformNamePlusScale, 
                        description, Scale.Value.Description());
                }
                return String.Format(CultureInfo.CurrentCulture,Properties.Resources.Sheet_SetAxisTransformationActionDescription, Axis.Description(), description);
            }
        }
        /// <summary>
        /// Gets the selection.
        /// </summary>
        /// <value>The selection.</value>
        public SheetItemSelection SheetItemSelection
        {
            get { return Selection as SheetItemSelection; }
        }

        public OverlayLayerSelection OverlayLayerSelection
        {
            get { return Selection as OverlayLayerSelection; }
        }
        /// <summary>
        /// Executes the action.
        /// </summary>
        /// <param name="model">The model.</param>
        protected override void Execute(IModel model)
        {
            AnalysisModel anlysisModel = model as AnalysisModel;

            if (anlysisModel == null)
            {
                throw new InvalidOperationException();
            }

            if (SheetItemSelection != null)
            {
                // Each visited item may change its axis before the gate links are checked, so the
                // link check sees the new axis.
                foreach (var sheetItem in SheetItemSelection.GetSheetItems(anlysisModel))
                {
                    sheetItem.Accept(this);
                    // This runs after Accept so that links which no longer fit the new axis are
                    // removed.
                    CheckVerticalAndQuardrantLink(sheetItem);
                }
            }
            else if (OverlayLayerSelection != null)
            {
                foreach (var layer in OverlayLayerSelection.GetLayers(model))
                {
                    // Layers without a data set have no protocol to look up the measurement in, so
                    // they are skipped.
                    if (layer.DataSetRef == null)
                    {
                        continue;
                    }

                    if (!string.IsNullOrEmpty(Measurement))
                    {
                        // The measurement is looked up by name in each layer's own protocol, so
                        // layers from different data sets get their own matching measurement.
                        Measurement measurement = layer.DataSetRef.Protocol.Measurements[Measurement];

                        switch (Axis)
                        {
                            case BivariateAxis.X:
                                layer.Measurement = measurement;
                                break;
                            case BivariateAxis.Y:
                                layer.MeasurementY = measurement;
                                break;
                        }
                    }

                    if (Scale.HasValue)
                    {
                        if (Axis == BivariateAxis.X)
                        {
                            layer.Scale = Scale.Value;
                        }
                        else
                        {
                            layer.ScaleY = Scale.Value;
                        }
                    }
                }
            }
        }

        #region 解决竖直门和四分门的兼容性问题
        /// <summary>
        /// 检测是否有相互冲突的门
        /// </summary>
        private static void CheckVerticalAndQuardrantLink(SheetItem sheetItem)
        {
            IDefinesGates definesGates = sheetItem as IDefinesGates;
            if (definesGates == null)
            {
                return;
            }

            // For each visible gate, link constraints that can no longer join its non-link
            // constraint are removed.
            foreach (Gate gate in definesGates.VisibleGates)
            {
                GateConstraint nonLinkConstraint = gate.FindNonLinkGateConstraint();
                //实例化的gate有多种link约束，而本例切换x坐标，y坐标，需要把两种都去除
                for (int j = gate.Constraints.Count() - 1; j >= 0; j--)
                {
                    // The constraints are copied to an array on every pass, so a link removed
                    // earlier does not break the indexing.
                    GateConstraint temp = gate.Constraints.ToArray()[j];
                    if (temp is LinkVerticalAndStaggeredGatesConstraint)
                    {
                        LinkVerticalAndStaggeredGatesConstraint verLink = temp as LinkVerticalAndStaggeredGatesConstraint;
                        IList<GateConstraint> linkGates = verLink.VerticalAndQuadrantLinkHash[nonLinkConstraint];

                        for (int i = linkGates.Count - 1; i >= 0; i--)
                        {
                            GateConstraint linkGate = linkGates[i];
                            if (!GateConstraint.CanLinkInGateConstraints(nonLinkConstraint, linkGate))
                            {
                                //不能link的门，去掉那个竖直约束，否则继续两条link线
                                verLink.Unlink(nonLinkConstraint, linkGate);
                            }
                        }
                        // Each link constraint found on a gate is processed, so the next one is
                        // checked as well.
                        continue;
                    }
                    else if (temp is LinkMultiQuadrantGatesConstraint)
                    {
                        LinkMultiQuadrantGatesConstraint quadrantLink = temp as LinkMultiQuadrantGatesConstraint;
                        for (int i = quadrantLink.LinkGateConstraintList.Count - 1; i >= 0; i--)
                        {
                            GateConstraint linkGate = quadrantLink.LinkGateConstraintList[i];
                            if (!GateConstraint.CanLinkInGateConstraints(nonLinkConstraint, linkGate))
                            {
                                // Unlink removes the non-link constraint from the quadrant link as
                                // a whole, not just the one pair checked.
                                quadrantLink.Unlink(nonLinkConstraint);
                            }
                        }
                        continue;
                    }
                }
            }
        }
        #endregion

        #region ISheetItemVisitor Members
        /// <summary>
        /// The measurement is set first and the scale after it, so the Time check below sees the
        /// new measurement.
        /// </summary>
        private void UpdateAxis(IPlotAxis axis, DataSetRef dataSetRef)
        {
            if (!String.IsNullOrEmpty(Measurement))
            {
                // The measurement is looked up by name; a name that is not in the protocol leaves
                // the axis measurement unchanged.
                Measurement measurement = dataSetRef.Protocol.Measurements[Measurement];
                if (measurement != null)
                {
                    // Clear existing zoom markers, if applicable.
                    if (axis.Measurement != measurement && axis.Owner != null
                        && axis.Owner.ZoomMarkers != null && axis.Owner.ZoomMarkers.Count > 0)
                    {
                        axis.Owner.ZoomMarkers.Clear();
                    }
                    Boolean isPMTHerited = measurement.MeasurementIsUsed();

                    if (!isPMTHerited)
                    {
                        //打开多个文件后(branch file) 如果第一个文件(master file) 上设有某个参数电压时，点击其他继承于第一个文件的文件，
                        //前向散射由于没设置电压为160，即使linear, 横坐标也起始于0，因此需对已经load出来的cyti文件进行修改

                        dataSetRef.Protocol.LoadCytInfo(false);
                        if (measurement.MeasurementType != SignalMeasurement.Time)//时间不用改变，否则坐标轴起始于-1000
                        {
                            measurement.ResetScaleCoefficientByCytoInfo(dataSetRef.Protocol.CytInfoInstance);//坐标轴如下，刚打开文件，AF488-A的坐标轴范围是0-300k，保存文件关闭重新打开坐标轴范围是-100-1,000,000
                        }
                    }
                    axis.Measurement = measurement;
                    // The axis range is reset to the full range of the new measurement.
                    axis.Maximum = measurement.Range;

                    if (Scale.HasValue)
                    {
                        // Cached values won't imply Scale if we haven't updated explicitly.
                        axis.Minimum = measurement.Minimum(Scale.Value);
                    }
                    else
                    {
                        // The condition below SHOULD NOT HAPPEN MUCH, because our resolution to
                        // this part is to ALSO update a Scale in addition to a Measurement.
                        axis.Minimum = measurement.Minimum(measurement.DefaultScale);
                    }
                }
            }
            if (Scale is Scale)
            {
                // Clear existing zoom markers, if applicable.
                if (axis.Scale != Scale && axis.Owner != null
                    && axis.Owner.ZoomMarkers != null && axis.Owner.ZoomMarkers.Count > 0)
                {
                    axis.Owner.ZoomMarkers.Clear();
                }

                //Fogbugz case 1311
                if (axis.Measurement != null && axis.Measurement.MeasurementType == SignalMeasurement.Time)
                {
                    axis.Scale = Core.Scale.Linear;
                    return;
                }
                axis.Scale = Scale.Value;
            }
        }

        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(SELRODEX.Kaluza.Model.ScatterPlotSheetItem item)
        {

            // Gates are converted before the axis changes, so the conversion still sees the old
            // axis settings.
            var visitor = new ConvertGateVisitor(item);
            item.VisibleGates.VisitAll(visitor);
            visitor.Convert(true);

            IPlotAxis axis = (Axis == BivariateAxis.X) ? item.XAxis : item.YAxis;
            UpdateAxis(axis, item.DataSetRef);

            // After the axis update, gates are adapted to the new axis and then their ranges are
            // reset for this item.
            item.VisibleGates.VisitAll(new ModifyAxisParameterGatesVisitor(Axis, new AxisSettings(axis)));
            item.VisibleGates.VisitAll(new SetGateRangeVisitor(item));

        }
        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(HistogramPlotSheetItem item)
        {
            // A histogram has only an X axis, so setting X updates it in place like the scatter
            // plot branch.
            if (Axis == BivariateAxis.X)
            {
                UpdateAxis(item.Axis, item.DataSetRef);
                item.VisibleGates.VisitAll(new ModifyAxisParameterGatesVisitor(Axis, new AxisSettings(item.Axis)));
                item.VisibleGates.VisitAll(new SetGateRangeVisitor(item));
                return;
            }

            // Setting Y on a histogram turns it into a scatter plot, so its visible gates are
            // first removed from the protocol.
            item.Protocol.Gates.Remove(item.VisibleGates);

            // The dictionary is keyed by node ID so that each linked histogram is converted only
            // once, even if it shows up in several constraints.
            Dictionary<Int32, HistogramPlotSheetItem> items = new Dictionary<int, HistogramPlotSheetItem>();
            items.Add(item.Owner.ID, item);

            foreach (LinkedSheetItemConstraint constraint in item.Constraints.OfType<LinkedSheetItemConstraint>())
            {
                foreach (HistogramPlotSheetItem histItem in constraint.SheetItems.OfType<HistogramPlotSheetItem>())
                {
                    if (!items.ContainsKey(histItem.Owner.ID))
                    {
                        items.Add(histItem.Owner.ID, histItem);
                    }
                }
            }

            SheetItemNode node = item.Owner;
            // Replacing the node item is expected to turn the linked histograms into scatter plots
            // too; the FindNode cast below depends on that.
            node.Item = new ScatterPlotSheetItem();
            foreach (KeyValuePair<Int32, HistogramPlotSheetItem> histValue in items)
            {
                ScatterPlotSheetItem scatterItem = (ScatterPlotSheetItem) node.Sheet.SheetList.FindNode(histValue.Key).Item;
                histValue.Value.CopyTransformationPlotSheetItemValues(scatterItem);
                // The old histogram axis becomes the scatter X axis, and the chosen parameter goes
                // on the new Y axis.
                histValue.Value.Axis.CopyTo(scatterItem.XAxis);
                UpdateAxis(scatterItem.YAxis, scatterItem.DataSetRef);

                scatterItem.ColorMode = histValue.Value.ColorMode;
                scatterItem.YAxis.ShowGrid = histValue.Value.ShowGrid;
                scatterItem.YAxis.ShowTicks = histValue.Value.ShowTickMarks;
            }
        }

        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(CellCyclePlotSheetItem item)
        {
            // Cell cycle plots have only an X axis; any other axis is ignored.
            if (Axis == BivariateAxis.X)
            {
                UpdateAxis(item.Axis, item.DataSetRef);
            }
        }

        public void Visit(CorrelationSheetItem item)
        {
            // only defined for plot axes.
        }

        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(DateTimeSheetItem item)
        {
            // only defined for plot axes.
        }

        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(ImageSheetItem item)
        {
            // only defined for plot axes.
        }

        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(QCSheetItem item)
        {
            // only defined for plot axes.
        }
        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(InformationSheetItem item)
        {
            // only defined for plot axes.
        }

        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(InformationExSheetItem item)
        {
            // only defined for plot axes.
        }
        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(OverlaySheetItem item)
        {
            // only defined for plot axes.
        }

        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(PageNumberSheetItem item)
        {
            // only defined for plot axes.
        }

        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(RadarPlotSheetItem item)
        {
            // only defined for plot axes.
        }
        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(StatisticsSheetItem item)
        {
            // only defined for plot axes.
        }
        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(TextSheetItem item)
        {
            // only defined for plot axes.
        }
        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(TreePlotSheetItem item)
        {
            // only defined for plot axes.
        }

        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Visit(CytoSettingsSheetItem item)
        {
            // only defined for plot axes.
        }
        #endregion
    }
}
