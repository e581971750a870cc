/*
 * Base WPF view for an item on a sheet. It wraps itself in an AdornerDecorator and a clipping
 * Border, and exposes that wrapper as DisplayContent, which is the element that goes into the
 * layout. The decorator gives the view its own adorner layer. An error adorner is added to that
 * layer when the view is linked and removed when it is unlinked, and a selection adorner can be
 * swapped in and out. Refresh clears the collected error messages, lets subclasses rebuild through
 * RefreshOverride (which may add messages), updates any plot interaction tool, and then redraws
 * the adorners. PanEnable decides from the axis scale limits of histogram and scatter items
 * whether panning is offered.
 */
using SELRODEX.Kaluza.UI.Common;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    public class BaseSheetItemView : BaseView
    {
        /// <summary>
        /// The outer AdornerDecorator built in the constructor holds the Border, which holds this
        /// view, so hosts must place this element rather than the view itself.
        /// </summary>
        private FrameworkElement _DisplayContent;        

        #region Error handling

        /// <summary>
        /// Holds the messages gathered during one refresh. Refresh empties the list before
        /// RefreshOverride runs, so entries added through AddModelErrorMessage last only until the
        /// next refresh.
        /// </summary>
        private List<KaluzaMessage> ModelErrorMessages;

        /// <summary>
        /// Null until OnLinked and again after OnUnlinked, which is why UpdateAdorner and
        /// UpdateErrorAdornerLayout check for null before using it.
        /// </summary>
        protected SheetItemMessageAdorner ErrorAdorner { get; private set; }

        #endregion

        public BaseSheetItemView()
        {
            Focusable = true;

            // The nesting is decorator, then clipping border, then this view.
            // GetAdornerLayer(this) searches upward and finds this decorator's layer, so the
            // adorners added later go into a layer owned by this item.
            var focusableDecorator = new AdornerDecorator();
            var borderFocusable = new Border();
            borderFocusable.ClipToBounds = true;

            focusableDecorator.Child = borderFocusable;
            borderFocusable.Child = this;

            ModelErrorMessages = new List<KaluzaMessage>();

            _DisplayContent = focusableDecorator;
        }

        /// <summary>
        /// A new error adorner is created for each link and is added to the layer before base
        /// linking runs.
        /// </summary>
        protected override void OnLinked(System.EventArgs e)
        {
            ErrorAdorner = new SheetItemMessageAdorner(this);
            AdornerLayer.GetAdornerLayer(this).Add(ErrorAdorner);

            base.OnLinked(e);
        }
        /// <summary>
        /// Removes the instance that OnLinked added and drops the reference, so later UpdateAdorner
        /// calls skip it.
        /// </summary>
        protected override void OnUnlinked(System.EventArgs e)
        {
            AdornerLayer.GetAdornerLayer(this).Remove(ErrorAdorner);
            ErrorAdorner = null;

            base.OnUnlinked(e);
        }

        /// <summary>
        /// Messages added before a Refresh are lost, because Refresh clears the list before
        /// RefreshOverride runs. ErrorMessageCount and ErrorMessages both read this list.
        /// </summary>
        public void AddModelErrorMessage(KaluzaMessage message)
        {
            ModelErrorMessages.Add(message);
        }

        /// <summary>
        /// Sets the size directly. Height comes before width in the parameter list.
        /// </summary>
        public virtual void Resize(double height, double width)
        {
            this.Height = height; this.Width = width;
        }

        public virtual bool CanBeDragged
        {
            get { return true; }
        }

        public virtual bool CanBeResized
        {
            get { return true; }
        }

        public FrameworkElement DisplayContent
        {
            get { return _DisplayContent; }
        }

        public virtual bool DisplaysContextMenu
        {
            get { return false; }
        }

        public virtual int ErrorMessageCount
        {
            get { return ModelErrorMessages.Count; }
        }

        public virtual IEnumerable<KaluzaMessage> ErrorMessages
        {
            get { return ModelErrorMessages; }
        }

        /// <summary>
        /// Hides the base Presenter with a typed view of it. It yields null when the base presenter
        /// is of another type.
        /// </summary>
        public new BaseSheetItemPresenter Presenter
        {
            get { return base.Presenter as BaseSheetItemPresenter; }
        }

        private Adorner _SelectionAdorner;
        /// <summary>
        /// Setting the same adorner again does nothing. Otherwise the old one is removed from the
        /// layer before the new one is added, and setting null only removes the current one.
        /// </summary>
        public Adorner SelectionAdorner
        {
            get { return _SelectionAdorner; }
            internal set
            {
                if (_SelectionAdorner == value)
                {
                    return;
                }

                if (_SelectionAdorner != null)
                {
                    AdornerLayer.GetAdornerLayer(this).Remove(_SelectionAdorner);
                }

                _SelectionAdorner = value;

                if (value != null)
                {
                    AdornerLayer.GetAdornerLayer(this).Add(value);
                }
            }
        }

        /// <summary>
        /// The order matters. Messages are cleared first so RefreshOverride starts from an empty
        /// list, and the adorner is updated last so it shows the messages RefreshOverride produced.
        /// </summary>
        public void Refresh()
        {
            ModelErrorMessages.Clear();
            RefreshOverride(); // Virtual function - inherited views must ALWAYS call the base function

            // Only a PlotInteractionTool is updated; any other tool, or no tool, is left alone.
            var interactiveTool = Tool as PlotInteractionTool;
            if (interactiveTool != null)
            {
                interactiveTool.Update();
            }

            UpdateAdorner();
        }

        /// <summary>
        /// When maximized, clearing Height and Width returns them to unset so the layout sizes the
        /// view. Otherwise the presenter's stored size is applied.
        /// </summary>
        protected virtual void RefreshOverride()
        {
            if (this.Presenter.IsMaximized)
            {
                this.ClearValue(HeightProperty);
                this.ClearValue(WidthProperty);
            }
            else
            {
                this.Height = this.Presenter.Height; 
                this.Width = this.Presenter.Width;
            }
        }

        /// <summary>
        /// UpdateText refreshes the error adorner's content, and the layer update redraws both
        /// adorners. Nothing happens when neither adorner exists.
        /// </summary>
        public void UpdateAdorner()
        {
            if (ErrorAdorner != null)
            {
                ErrorAdorner.UpdateText();
            }

            if ((ErrorAdorner != null) || (SelectionAdorner != null))
            {
                AdornerLayer.GetAdornerLayer(this).Update();
            }
        }

        /// <summary>
        /// The visible rectangle is always stored, but arrangement is invalidated only when there
        /// are messages, so an item without errors causes no extra layout pass.
        /// </summary>
        public void UpdateErrorAdornerLayout(Rect visibleRectangle)
        {
            if (ErrorAdorner != null)
            {
                ErrorAdorner.VisibleRectangle = visibleRectangle;
                if (ErrorMessageCount > 0)
                {
                    ErrorAdorner.InvalidateArrange();
                    AdornerLayer.GetAdornerLayer(this).InvalidateArrange();
                }
            }
        }

        /// <summary>
        /// An axis counts as at full extent when its coefficient Max matches the measurement Range
        /// and its Min matches that scale's low end, within the scale's tolerance. Histogram items
        /// with such an axis give false, and every item type other than histogram and scatter gives
        /// false.
        /// </summary>
        public bool PanEnable
        {
            get
            {
                SheetItem item = this.Presenter.Node.Item;
                if (item is HistogramPlotSheetItem)
                {
                    HistogramPlotSheetItem hpsi = item as HistogramPlotSheetItem;
                    // With no measurement there are no coefficients to compare, so panning is off.
                    if (hpsi.Axis.Measurement == null)
                    {
                        return false;
                    }
                    if (hpsi.Axis.Scale == Scale.Logicle)
                    {
                        // The logicle low end is the display position of zero, computed by
                        // InverseLogicle from the range, width and decades and then rounded. Both
                        // limits must be within 1 of the full extent to turn panning off.
                        var scaleCoeff = hpsi.Axis.Measurement.ScaleCoefficients[Scale.Logicle] as LogicleScaleCoefficients;
                        double measRange = (double)hpsi.Axis.Measurement.Range;
                        double zeroInLogicleSpace = System.Math.Round(KaluzaMath.InverseLogicle(0, measRange, scaleCoeff.Width, scaleCoeff.Decades));
                        double logicleUpper = scaleCoeff.Max;
                        double logicleLower = scaleCoeff.Min;

                        if ((Math.Abs(measRange - logicleUpper) < 1) && (Math.Abs(zeroInLogicleSpace - logicleLower) < 1))
                        {
                            return false;
                        }
                    }
                    else if (hpsi.Axis.Scale == Scale.Linear)
                    {
                        var scaleCoeff = hpsi.Axis.Measurement.ScaleCoefficients[Scale.Linear] as LinearScaleCoefficients;
                        double measRange = (double)hpsi.Axis.Measurement.Range;
                        // The linear low end is taken as 0. Example: Range 1024, Max 1023.5 and
                        // Min 0.4 give differences of 0.5 and 0.4, both under 1, so the axis is at
                        // full extent and panning is off.
                        double negativeRangeMin = 0;
                        double measLinUpper = scaleCoeff.Max;
                        double measLinLower = scaleCoeff.Min;

                        if ((Math.Abs(measRange - measLinUpper) < 1) && (Math.Abs(negativeRangeMin - measLinLower) < 1))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // Any scale other than Logicle and Linear is read with logarithmic
                        // coefficients.
                        var scaleCoeff = hpsi.Axis.Measurement.ScaleCoefficients[Scale.Logarithmic] as LogarithmicScaleCoefficients;
                        double measRange = (double)hpsi.Axis.Measurement.Range;
                        // The log low end is Range divided by 10 to the power of Decades. Example:
                        // Range 1000 and Decades 3 give 1, and with Min 1 and Max 1000 both
                        // rounded differences are 0, so the axis is at full extent.
                        double lowerRange = measRange / Math.Pow(10, scaleCoeff.Decades);
                        double negativeRangeMin = lowerRange;
                        double measLogUpper = scaleCoeff.Max;
                        double measLogLower = scaleCoeff.Min;

                        if ((Math.Abs(Math.Round(measRange - measLogUpper, 4)) < 0.0001) && (Math.Abs(Math.Round(negativeRangeMin - measLogLower, 4)) < 0.0001))
                        {
                            return false;
                        }
                    }
                }
                else if (item is ScatterPlotSheetItem)
                {
                    ScatterPlotSheetItem spsi = item as ScatterPlotSheetItem;
                    if (spsi.XAxis.Measurement == null || spsi.YAxis.Measurement == null)
                    {
                        return false;
                    }
                    // Each flag turns false when its axis is at full extent, using the same
                    // per-scale tests as the histogram branch.
                    bool xSideIsDefault = true, ySideIsDefault = true;
                    if (spsi.XAxis.Scale == Scale.Logicle)
                    {
                        var scaleCoeff = spsi.XAxis.Measurement.ScaleCoefficients[Scale.Logicle] as LogicleScaleCoefficients;
                        double measRange = (double)spsi.XAxis.Measurement.Range;
                        double zeroInLogicleSpace = System.Math.Round(KaluzaMath.InverseLogicle(0, measRange, scaleCoeff.Width, scaleCoeff.Decades));
                        double logicleUpper = scaleCoeff.Max;
                        double logicleLower = scaleCoeff.Min;

                        if ((Math.Abs(measRange - logicleUpper) < 1) && (Math.Abs(zeroInLogicleSpace - logicleLower) < 1))
                        {
                            xSideIsDefault = false;
                        }

                    }
                    else if (spsi.XAxis.Scale == Scale.Linear)
                    {
                        var scaleCoeff = spsi.XAxis.Measurement.ScaleCoefficients[Scale.Linear] as LinearScaleCoefficients;
                        double measRange = (double)spsi.XAxis.Measurement.Range;
                        double negativeRangeMin = 0;
                        double measLinUpper = scaleCoeff.Max;
                        double measLinLower = scaleCoeff.Min;

                        if ((Math.Abs(measRange - measLinUpper) < 1) && (Math.Abs(negativeRangeMin - measLinLower) < 1))
                        {
                            xSideIsDefault = false;
                        }
                    }
                    else
                    {
                        var scaleCoeff = spsi.XAxis.Measurement.ScaleCoefficients[Scale.Logarithmic] as LogarithmicScaleCoefficients;
                        double measRange = (double)spsi.XAxis.Measurement.Range;
                        double lowerRange = measRange / Math.Pow(10, scaleCoeff.Decades);
                        double negativeRangeMin = lowerRange;
                        double measLogUpper = scaleCoeff.Max;
                        double measLogLower = scaleCoeff.Min;

                        if ((Math.Abs(Math.Round(measRange - measLogUpper, 4)) < 0.0001) && (Math.Abs(Math.Round(negativeRangeMin - measLogLower, 4)) < 0.0001))
                        {
                            xSideIsDefault = false;
                        }
                    }


                    if (spsi.YAxis.Scale == Scale.Logicle)
                    {
                        var scaleCoeff = spsi.YAxis.Measurement.ScaleCoefficients[Scale.Logicle] as LogicleScaleCoefficients;
                        double measRange = (double)spsi.YAxis.Measurement.Range;
                        double zeroInLogicleSpace = System.Math.Round(KaluzaMath.InverseLogicle(0, measRange, scaleCoeff.Width, scaleCoeff.Decades));
                        double logicleUpper = scaleCoeff.Max;
                        double logicleLower = scaleCoeff.Min;

                        if ((Math.Abs(measRange - logicleUpper) < 1) && (Math.Abs(zeroInLogicleSpace - logicleLower) < 1))
                        {
                            ySideIsDefault = false;
                        }

                    }
                    else if (spsi.YAxis.Scale == Scale.Linear)
                    {
                        var scaleCoeff = spsi.YAxis.Measurement.ScaleCoefficients[Scale.Linear] as LinearScaleCoefficients;
                        double measRange = (double)spsi.YAxis.Measurement.Range;
                        double negativeRangeMin = 0;
                        double measLinUpper = scaleCoeff.Max;
                        double measLinLower = scaleCoeff.Min;

                        if ((Math.Abs(measRange - measLinUpper) < 1) && (Math.Abs(negativeRangeMin - measLinLower) < 1))
                        {
                            ySideIsDefault = false;
                        }
                    }
                    else
                    {
                        var scaleCoeff = spsi.YAxis.Measurement.ScaleCoefficients[Scale.Logarithmic] as LogarithmicScaleCoefficients;
                        double measRange = (double)spsi.YAxis.Measurement.Range;
                        double lowerRange = measRange / Math.Pow(10, scaleCoeff.Decades);
                        double negativeRangeMin = lowerRange;
                        double measLogUpper = scaleCoeff.Max;
                        double measLogLower = scaleCoeff.Min;

                        if ((Math.Abs(Math.Round(measRange - measLogUpper, 4)) < 0.0001) && (Math.Abs(Math.Round(negativeRangeMin - measLogLower, 4)) < 0.0001))
                        {
                            ySideIsDefault = false;
                        }
                    }

                    // Panning stays on if either axis differs from its full extent; only both axes
                    // at full extent turn it off.
                    if (!ySideIsDefault && !xSideIsDefault)
                    {
                        return false;
                    }
                }
                else
                {
                    // Item types other than histogram and scatter plots give false.
                    return false;
                }

                return true;
            }
        }

    }
}
