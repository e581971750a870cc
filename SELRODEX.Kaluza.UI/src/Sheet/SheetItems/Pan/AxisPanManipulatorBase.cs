/*
 * Turns pointer drags on a plot into axis range changes. DoPanManipulator measures the pixel
 * movement since the last sent action and, by PanType, picks X, Y or both axes. Each chosen axis
 * turns its pixel delta into a fraction of the plot layer size, and CaculateAxisMinAndMax in the
 * base turns that fraction into a new min and max. SendAxisPanAction then runs a scale-specific
 * transform on the model. StartPanManipulator must run first to anchor the drag and set
 * m_InPanProcessing; after EndPanManipulator, moves send nothing.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using System;
using System.Collections.Generic;
using System.Windows;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems.Pan
{
    abstract class AxisPanManipulatorBase: PanManipulatorBase
    {
        /// <summary>
        /// It is private and only SendAxisPanAction clears it, so the first action this instance
        /// sends carries true and every later one carries false, across later drags too.
        /// </summary>
        bool m_FirstAction = true;
        protected AxisPanManipulatorBase(PlotSheetItemView view) : base(view)
        {
        }

        public override void StartPanManipulator(Point p)
        {
            base.StartPanManipulator(p);
            // Deltas are measured from PreviousPosition, so the first one is anchored at the press
            // point.
            PreviousPosition = p;
            m_InPanProcessing = true;
        }

        public override void DoPanManipulator(Point p)
        {
            if (!m_InPanProcessing)
            {
                return;
            }

            base.DoPanManipulator(p);
            CurrentPositon = p;
            // Deltas are taken against the position of the last action actually sent. When nothing
            // is sent (zero delta, or the axis cannot pan), PreviousPosition stays, so movement
            // adds up until the next send.
            double deltaX = CurrentPositon.X - PreviousPosition.X;
            double deltaY = CurrentPositon.Y - PreviousPosition.Y;
            if (PanType == PanAxisType.Axis_XY)
            {
                // Only a diagonal move pans both axes; a purely horizontal or vertical move pans
                // just that axis, so no action goes out for an axis that did not move.
                if (deltaX != 0 && deltaY != 0)
                {
                    DoXYAxisPanManipulator(deltaX, deltaY);
                }
                else if (deltaX != 0)
                {
                    DoXAxisPanManipulator(deltaX);
                }
                else if (deltaY != 0)
                {
                    DoYAxisPanManipulator(deltaY);
                }
            }
            else if (PanType == PanAxisType.Axis_X)
            {
                if (deltaX != 0)
                {
                    DoXAxisPanManipulator(deltaX);
                }
            }
            else if (PanType == PanAxisType.Axis_Y)
            {
                if (deltaY != 0)
                {
                    DoYAxisPanManipulator(deltaY);
                }
            }
        }

        public override void EndPanManipulator()
        {
            // Clears the flag that DoPanManipulator and both coordinate pans check, so moves send
            // nothing until StartPanManipulator runs again.
            this.m_InPanProcessing = false;
        }

        private void DoXAxisPanManipulator(double delta)
        {
            if (IsCanPan(PanAxisType.Axis_X))
            {
                DoXAxisCoordinatePan(delta);
            }
        }

        private void DoXAxisCoordinatePan(double delta)
        {
            if (!m_InPanProcessing)
            {
                return;
            }
            Size rectSheetItemSize = PlotLayerControl.RenderSize;
            double viewMin = GetAxisSettingMin(PanAxisType.Axis_X);
            double viewMax = GetAxisSettingMax(PanAxisType.Axis_X);
            double newViewMin = 0.0;
            double newViewMax = 0.0;
            // Negated so the content follows the pointer: dragging 100 px right on a 500 px wide
            // layer gives ratio -0.2, shifting the visible range toward lower values by a fifth of
            // its span.
            double ratio = -1.0 * delta / rectSheetItemSize.Width;
            CaculateAxisMinAndMax(viewMin, viewMax, ref newViewMin, ref newViewMax, ratio, GetAxisScale(PanAxisType.Axis_X), PanAxisType.Axis_X);
            SendAxisPanAction(PanAxisType.Axis_X, newViewMin, newViewMax);
        }

        private void DoYAxisPanManipulator(double delta)
        {
            if (IsCanPan(PanAxisType.Axis_Y))
            {
                DoYAxisCoordinatePan(delta);
            }
        }

        private void DoYAxisCoordinatePan(double delta)
        {
            if (!m_InPanProcessing)
            {
                return;
            }
            Size rectSheetItemSize = PlotLayerControl.RenderSize;
            double viewMin = GetAxisSettingMin(PanAxisType.Axis_Y);
            double viewMax = GetAxisSettingMax(PanAxisType.Axis_Y);
            // Not negated, because screen Y grows downward while axis values grow upward: dragging
            // 50 px down on a 250 px tall layer gives 0.2, shifting the range up by a fifth of its
            // span.
            double ratio = (delta / rectSheetItemSize.Height);
            double newViewMin = 0.0;
            double newViewMax = 0.0;
            CaculateAxisMinAndMax(viewMin, viewMax, ref newViewMin, ref newViewMax, ratio, GetAxisScale(PanAxisType.Axis_Y), PanAxisType.Axis_Y);
            SendAxisPanAction(PanAxisType.Axis_Y, newViewMin, newViewMax);
        }

        /// <summary>
        /// A histogram fails the XY check and falls back to X. When both axes pan, X goes first,
        /// and its send resets PreviousPosition and clears m_FirstAction, so the Y action of the
        /// same move carries false.
        /// </summary>
        private void DoXYAxisPanManipulator(double deltaX, double deltaY)
        {
            if (IsCanPan(PanAxisType.Axis_XY))
            {
                DoXAxisCoordinatePan(deltaX);
                DoYAxisCoordinatePan(deltaY);
            }
            else if (IsCanPan(PanAxisType.Axis_X))
            {
              DoXAxisCoordinatePan(deltaX);
            }
            else if (IsCanPan(PanAxisType.Axis_Y))
            {
                DoYAxisCoordinatePan(deltaY);
            }
        }


        private void SendAxisPanAction(PanAxisType axisType, double displayOrigin, double displayMax)
        {
            SheetItemSelection sel = new SheetItemSelection(View.Presenter);
            Measurement measurement = GetAxisMeasurement(axisType);
            List<string> listMeasurementName = new List<string>();
            IPlotAxis axis = GetAxis(axisType);
            listMeasurementName.Add(measurement.Name);
            bool firstAction = m_FirstAction;
            IAction transformAction = null;
            if (axis.Scale == Scale.Linear)
            {
                // With a sort index on the measurement, the bounds are floored to whole numbers,
                // e.g. 3.7 and 12.2 become 3 and 12.
                if (measurement.SortType == SortIndexType.None)
                {
                    transformAction = new SetLinearTransformOptionsAction(sel, listMeasurementName, displayOrigin, displayMax, firstAction);
                }
                else
                {
                    transformAction = new SetLinearTransformOptionsAction(sel, listMeasurementName, Math.Floor(displayOrigin), Math.Floor(displayMax), firstAction);
                }
            }
            else if (axis.Scale == Scale.Log)
            {
                transformAction = new SetLogTransformOptionsAction(sel, listMeasurementName, displayOrigin, displayMax, firstAction);
            }
            else if (axis.Scale == Scale.Logicle)
            {
                // Logicle actions also get the measurement's current logicle Decades and Width
                // along with the new range.
                double negativeDecades = (measurement.ScaleCoefficients[Scale.Logicle] as LogicleScaleCoefficients).Decades;
                double width = (measurement.ScaleCoefficients[Scale.Logicle] as LogicleScaleCoefficients).Width;
                transformAction = new SetLogicleTransformOptionsAction(sel, listMeasurementName, displayOrigin, displayMax, negativeDecades, width, firstAction);
            }
            else
            {
                // Any other scale, Unknown included, throws.
                throw new KaluzaException("not existed axis.");
            }
            IAction axisPanAction = new DoAxisPanAction(sel, transformAction, m_FirstAction);
            View.Presenter.Model.Execute(axisPanAction);
            if (m_FirstAction)
            {
                m_FirstAction = false;
            }
            // Moves the anchor so the next delta starts from this point.
            PreviousPosition = this.CurrentPositon;
        }
    }
}
