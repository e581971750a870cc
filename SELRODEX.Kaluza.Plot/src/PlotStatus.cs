/*
 * Implements a small WPF status strip for a plot: a linked icon, a gate-out-of-plot icon and a
 * fixed-cell-count text, stacked inside a bounding rectangle whose border shows highlight and
 * rollover state. Each dependency property's change callback copies the new value into a private
 * field, and the CLR getters read those fields rather than calling GetValue. The three child
 * elements get their Visibility from two-way bindings to the Linked, GateOutOfPlot and
 * ShowFixedNumber properties. MeasureOverride sizes the strip and positions the children from that
 * visibility. Mouse enter, leave and move drive the rollover border and the gate tooltip.
 */
using System.Windows;
using SELRODEX.Kaluza.Plot.Properties;
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Input;
using System.CodeDom.Compiler;
using System.Windows.Controls.Primitives;
using System.Globalization;

namespace SELRODEX.Kaluza.Plot
{
    public partial class PlotStatus : Canvas
    {
        /// <summary>
        /// Built once when the instance is constructed, so its text is the resource string
        /// formatted with the culture current at that moment; DisplayGateOutOfPlotAction reuses it
        /// on every call.
        /// </summary>
        private readonly ToolTip tooltip = new ToolTip() { Content = GateOutOfPlotTooltip.ToString() };
        // Associate instances of PlotStatus to PlotSurface/PlotImage/PlotScatter etc.
        private PlotSurface _Parent;

        /// <summary>
        /// Each of these fields mirrors a dependency property and is written only by that
        /// property's change callback or by the constructor.
        /// </summary>
        private bool _Linked;
        private bool _Highlight;
        private bool _IsRolloverEnabled;
        private bool _Rollover;
        private Brush _RolloverHighlight;
        private double _Scale;
        private bool _ShowBorder;
        private bool _ShowFixedNumber;

        /// <summary>
        /// Display values for FixNumberOfCellsText; setting either one rewrites the same text, so
        /// whichever was assigned last is what is shown.
        /// </summary>
        private int _FixCellCount;
        private double _FixCellPercentage;

        public PlotStatus()
        {

            // Defaults
            _Linked = (bool)GetValue(LinkedProperty);
            // Callbacks fire only on a change, so the fields start from the registered metadata
            // defaults (false, the default rollover brush, the default scale) read here.
            _Highlight = (bool)GetValue(HighlightProperty);
            _IsRolloverEnabled = (bool)GetValue(IsRolloverEnabledProperty);
            _RolloverHighlight = (Brush)GetValue(RolloverHighlightProperty);
            _Scale = (double)GetValue(ScaleProperty);
            _ShowBorder = (bool)GetValue(ShowBorderProperty);
            _ShowFixedNumber = (bool)GetValue(ShowFixedNumberProperty);

            // Creates the named children (LinkedImage, GateOutOfPlotImage, FixNumberOfCellsText,
            // BoundingBox), so the bindings below have to come after this call.
            InitializeComponent();

            // A false value converts to Collapsed, so a hidden piece measures to zero size in
            // MeasureOverride.
            PlotUtilities.BindTwoWay(
                LinkedImage, VisibilityProperty, this,
                LinkedProperty.Name, new BooleanToVisibilityConverter());

            PlotUtilities.BindTwoWay(
                GateOutOfPlotImage, VisibilityProperty, this,
                GateOutOfPlotProperty.Name, new BooleanToVisibilityConverter());

            PlotUtilities.BindTwoWay(
                FixNumberOfCellsText, VisibilityProperty, this,
                ShowFixedNumberProperty.Name, new BooleanToVisibilityConverter());
        }

        /// <summary>
        /// Returns the cached PlotSurface set in OnVisualParentChanged, and is null when the parent
        /// is anything else.
        /// </summary>
        public PlotSurface Parent
        {
            get{ return _Parent; }
        }

        /// <summary>
        /// Falls back to PlotType.Undefined while the status is not hosted in a PlotSurface.
        /// </summary>
        internal PlotType PlotType
        {
            get
            {
                if (Parent == null)
                {
                    return PlotType.Undefined;
                }
                else
                {
                    return Parent.PlotType;
                }
            }
        }

        internal bool Rollover
        {
            get{ return _Rollover; }
            set
            {
                // Border and repaint work happens only when the value actually changes.
                if (_Rollover != value)
                {
                    _Rollover = value;

                    UpdateBorder();
                    InvalidateVisual();
                }
            }
        }

        public int FixCellCount
        {
            get { return _FixCellCount; }
            set
            {
                _FixCellCount = value;
                // Fills the culture-aware resource format string with the count, for example 250
                // in the current culture's number format.
                String newText = String.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.ShowFixCount, _FixCellCount);
                FixNumberOfCellsText.Text = newText;
            }
        }

        public double FixCellPercentage
        {
            get { return _FixCellPercentage; }
            set
            {
                _FixCellPercentage = value;
                String newText = String.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.ShowFixPercentage, _FixCellPercentage);
                FixNumberOfCellsText.Text = newText;
            }
        }

#region DependencyProperties

#region Linked

        public bool Linked
        {
            get{ return _Linked; }
            // The getter reads _Linked, which only catches up through
            // LinkedPropertyChangedCallback.
            set{ SetValue(LinkedProperty, value); }
        }

        public static readonly DependencyProperty LinkedProperty =
            DependencyProperty.Register(
                "Linked", typeof(bool), typeof(PlotStatus),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsParentMeasure,
                    LinkedPropertyChangedCallback));

        private static void LinkedPropertyChangedCallback(
            DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            PlotStatus control = (PlotStatus)d;
            control._Linked = (bool)(eventArgs.NewValue);
        }
#endregion

#region GateOutOfPlot

        /// <summary>
        /// Unlike its neighbours, this property reads and writes the dependency property directly
        /// instead of a cached field.
        /// </summary>
        public bool GateOutOfPlot
        {
            get { return (bool)(GetValue(GateOutOfPlotProperty)); }
            set
            {
                if (GateOutOfPlot != value)
                {
                    SetValue(GateOutOfPlotProperty, value);
                }
            }
        }

        public static readonly DependencyProperty GateOutOfPlotProperty =
            DependencyProperty.Register(
                "GateOutOfPlot", typeof(bool), typeof(PlotStatus),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsParentMeasure,
                    GateOutOfPlotPropertyChangedCallback));

        private static void GateOutOfPlotPropertyChangedCallback(
            DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            PlotStatus control = (PlotStatus)d;
            // Runs the setter again, but the value already equals the new one, so its equality
            // check ends the call without another SetValue.
            control.GateOutOfPlot = (bool)(eventArgs.NewValue);
        }

#endregion
        #region Fixed cell
        public bool ShowFixedNumber
        {
            get{ return _ShowFixedNumber; }
            set{ SetValue(ShowFixedNumberProperty, value); }
        }

        public static readonly DependencyProperty ShowFixedNumberProperty =
            DependencyProperty.Register(
                "ShowFixedNumber", typeof(bool), typeof(PlotStatus),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsParentMeasure,
                    ShowFixedNumberPropertyChangedCallback));

        private static void ShowFixedNumberPropertyChangedCallback(
            DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            PlotStatus control = (PlotStatus)d;
            control._ShowFixedNumber = (bool)(eventArgs.NewValue);
        }

        #endregion

#region Highlight

        public bool Highlight
        {
            get{ return _Highlight; }
            set{ SetValue(HighlightProperty, value); }
        }

        /// <summary>
        /// Shares PlotControl's Highlight property, registered here with this class's default and
        /// callback.
        /// </summary>
        public static readonly DependencyProperty HighlightProperty =
            PlotControl.HighlightProperty.AddOwner(
                typeof(PlotStatus),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    HighlightPropertyChangedCallback));

        private static void HighlightPropertyChangedCallback(
            DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            PlotStatus control = (PlotStatus)d;
            control._Highlight = (bool)(eventArgs.NewValue);
            // Queues UpdateBorder on the dispatcher, so the border changes after the current
            // property change has finished instead of inside the callback.
            control.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal, new Action(control.UpdateBorder));
        }
#endregion

#region IsRolloverEnabled

        public bool IsRolloverEnabled
        {
            get{ return _IsRolloverEnabled; }
            set{ SetValue(IsRolloverEnabledProperty, value); }
        }

        public static readonly DependencyProperty IsRolloverEnabledProperty =
            PlotControl.IsRolloverEnabledProperty.AddOwner(
                typeof(PlotStatus),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    IsRolloverEnabledPropertyChangedCallback));

        private static void IsRolloverEnabledPropertyChangedCallback(
            DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            PlotStatus control = (PlotStatus)d;
            control._IsRolloverEnabled = (bool)(eventArgs.NewValue);
            // Queued like the Highlight update; UpdateIsRolloverEnabled then reconciles Rollover
            // with the current mouse position.
            control.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new Action(control.UpdateIsRolloverEnabled));
        }
#endregion

#region RolloverHighlight

        public Brush RolloverHighlight
        {
            get{ return _RolloverHighlight; }
            set{ SetValue(RolloverHighlightProperty, value); }
        }

        /// <summary>
        /// Brush used for the border stroke while highlighted or rolled over; it defaults to
        /// PlotBrushes.DefaultRolloverHighlight.
        /// </summary>
        public static readonly DependencyProperty RolloverHighlightProperty =
            PlotText.RolloverHighlightProperty.AddOwner(
                typeof(PlotStatus),
                new FrameworkPropertyMetadata(
                    PlotBrushes.DefaultRolloverHighlight,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    RolloverHighlightPropertyChangedCallback));

        private static void RolloverHighlightPropertyChangedCallback(
            DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            PlotStatus control = (PlotStatus)d;
            control._RolloverHighlight = (Brush)(eventArgs.NewValue);
        }
#endregion

#region Scale

        public double Scale
        {
            get{ return _Scale; }
            set{ SetValue(ScaleProperty, value); }
        }

        public static readonly DependencyProperty ScaleProperty =
            PlotControl.ScaleProperty.AddOwner(
                typeof(PlotStatus),
                new FrameworkPropertyMetadata(
                    PlotConstants.DefaultScale,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                        FrameworkPropertyMetadataOptions.AffectsArrange |
                        FrameworkPropertyMetadataOptions.AffectsRender,
                    ScalePropertyChangedCallback));

        private static void ScalePropertyChangedCallback(
            DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            PlotStatus control = (PlotStatus)d;
            // The field has to be written first, because the Scale getter below reads it; a Scale
            // of 2 gives a uniform 2x layout transform.
            control._Scale = (double)(eventArgs.NewValue);
            control.LayoutTransform =
                new ScaleTransform(control.Scale, control.Scale);
        }
#endregion

#region ShowBorder

        public virtual bool ShowBorder
        {
            get{ return _ShowBorder; }
            set{ SetValue(ShowBorderProperty, value); }
        }

        public static readonly DependencyProperty ShowBorderProperty =
            PlotControl.ShowBorderProperty.AddOwner(
                typeof(PlotStatus),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    ShowBorderPropertyChangedCallback));

        private static void ShowBorderPropertyChangedCallback(
            DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            PlotStatus control = (PlotStatus)d;
            control._ShowBorder = (bool)(eventArgs.NewValue);
            // Called synchronously, unlike the Highlight callback.
            control.UpdateBorder();
        }
#endregion
#endregion

        // Measure
        protected override Size MeasureOverride(Size constraint)
        {
            //Linked
            double legendWidth, legendHeight;

            // Each child is measured against the full constraint and its desired size clipped to
            // it; collapsed children report zero.
            LinkedImage.Measure(constraint);
            legendWidth = Math.Min(LinkedImage.DesiredSize.Width, constraint.Width);
            legendHeight = Math.Min(LinkedImage.DesiredSize.Height, constraint.Height);

            //Gate Out Of Plot
            double gateOutOfPlotWidth, gateOutOfPlotHeight;

            GateOutOfPlotImage.Measure(constraint);
            gateOutOfPlotWidth = Math.Min(GateOutOfPlotImage.DesiredSize.Width, constraint.Width);
            gateOutOfPlotHeight = Math.Min(GateOutOfPlotImage.DesiredSize.Height, constraint.Height);

            //Fixed Number
            double fixedNumberWidth, fixedNumberHeight;

            FixNumberOfCellsText.Measure(constraint);
            fixedNumberWidth = Math.Min(FixNumberOfCellsText.DesiredSize.Width, constraint.Width);
            fixedNumberHeight = Math.Min(FixNumberOfCellsText.DesiredSize.Height, constraint.Height);

            // Widths and heights are both summed: with a linked icon of 16x16, a gate icon of
            // 16x16 and text of 40x12, the strip asks for 72x44.
            Size sizeToBe = new Size(legendWidth + gateOutOfPlotWidth + fixedNumberWidth,
                                    legendHeight + gateOutOfPlotHeight + fixedNumberHeight);
            BoundingBox.Width = sizeToBe.Width;
            BoundingBox.Height = sizeToBe.Height;
            BoundingBox.Measure(sizeToBe);

            // The gate icon sits at the left edge, or after the linked icon plus a 2-unit gap when
            // that icon is shown.
            if (!Linked)
            {
                SetLeft(GateOutOfPlotImage, 0);
            }
            else
            {
                SetLeft(GateOutOfPlotImage, (LinkedImage.Width + 2));
            }

            // The text's left offset adds each visible icon's Width plus 2; with both icons 16
            // wide it lands at 36. These offsets use the Width property, not the measured size.
            double leftPos = 0;

            if (Linked)
            {
                leftPos += LinkedImage.Width + 2;
            }

            if (GateOutOfPlot)
            {
                leftPos += GateOutOfPlotImage.Width + 2;
            }

            SetLeft(FixNumberOfCellsText, leftPos);

            return sizeToBe;
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            DoMouseEnter();
        }
	
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            DoMouseLeave();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            DoMouseMove(e);
        }

        // Associate instances of PlotStatus to PlotSurface/PlotImage
        //    /PlotScatter etc.
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            // base.Parent reaches the framework parent, because this class's own Parent returns
            // the cached field; the cast yields null for any other parent type.
            _Parent = base.Parent as PlotSurface;
            base.OnVisualParentChanged(oldParent);
        }

        // Adjust controls when properties change
        private void UpdateBorder()
        {
            // Highlight and rollover share one stroke brush; ShowBorder alone shows the border
            // with the default line stroke.
            BoundingBox.Stroke = 
                Highlight || Rollover ? RolloverHighlight : PlotBrushes.DefaultLineStroke;
            BoundingBox.Visibility =
                (Highlight || Rollover || ShowBorder) ?
                Visibility.Visible : Visibility.Collapsed;
        }

        private void UpdateIsRolloverEnabled()
        {
            // Enabling rollover while the pointer is already over the control turns it on at once;
            // disabling it always clears it.
            Rollover = IsRolloverEnabled && IsMouseOver;
        }

        internal void DoMouseEnter()
        {
            // When rollover is disabled, enter and leave leave Rollover unchanged.
            if (IsRolloverEnabled)
            {
                Rollover = true;
            }
        }

        internal void DoMouseLeave()
        {
            if (IsRolloverEnabled)
            {
                Rollover = false;
            }
        }

        internal void DoMouseMove(MouseEventArgs e)
        {
            // The pointer position is taken relative to the gate icon, so a rectangle at the
            // origin with the icon's Width and Height covers it.
            Point gateCoordinate = e.GetPosition(GateOutOfPlotImage);
            Rect gateRect = new Rect(0, 0, GateOutOfPlotImage.Width, GateOutOfPlotImage.Height);
            if (gateRect.Contains(gateCoordinate))
            {
                if (GateOutOfPlotImage.Visibility == Visibility.Visible)
                {
                    // The tooltip string is assigned only while the icon is visible; once set it
                    // stays on the icon.
                    GateOutOfPlotImage.ToolTip = GateOutOfPlotTooltip;
                }
            }
        }
        
        /// <summary>
        /// Formats the resource string with the current culture and no arguments.
        /// </summary>
        private static String GateOutOfPlotTooltip
        {
            get { return String.Format(
                System.Globalization.CultureInfo.CurrentCulture,
                Properties.Resources.GateOutOfPlot); }
        }

        public void DisplayGateOutOfPlotAction()
        {
            // Closing first lets a repeat call reopen the tooltip even while it is still showing.
            tooltip.IsOpen = false;
            ToolTipService.SetIsEnabled(tooltip, true);
            tooltip.PlacementTarget = GateOutOfPlotImage;
            tooltip.Placement = PlacementMode.Bottom;
            // With StaysOpen false the popup can close again on its own, without another call
            // setting IsOpen to false.
            tooltip.StaysOpen = false;
            tooltip.IsOpen = true;
        }
    }
}
