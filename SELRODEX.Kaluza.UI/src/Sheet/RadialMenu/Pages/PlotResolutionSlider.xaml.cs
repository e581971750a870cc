using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using SELRODEX.Kaluza.Model;
using System.Globalization;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Interaction logic for PlotResolutionSlider.xaml
    /// </summary>
    public partial class PlotResolutionSlider
    {
        public PlotResolutionSlider()
        {
            InitializeComponent();

            // The slider has one step per ImageSize value, from 0 to count-1. The converter maps
            // each position to an enum value by its number, so the enum values must be 0..count-1
            // with no gaps; a name that shares a size's value is no step of its own.
            ResolutionSlider.Maximum = Enum.GetValues(typeof(ImageSize)).Cast<ImageSize>().Distinct().Count() - 1;
            // Two-way binding of Slider.Value to PlotResolution, so that dragging the thumb
            // updates the property and raises PlotResolutionChanged.
            Binding binding = new Binding();
            binding.Source = this;
            binding.Path = new PropertyPath(PlotResolutionProperty.Name);
            binding.BindsDirectlyToSource = true;
            binding.Mode = BindingMode.TwoWay;
            binding.Converter = new ImageSizeToEnumIndexConverter();
            ResolutionSlider.SetBinding(Slider.ValueProperty, binding);

            // The thumb exists only after the template is applied, so the tooltip hookup waits
            // until Loaded.
            Loaded += ControlLoaded;
            AddHandler(Thumb.DragStartedEvent, new DragStartedEventHandler(ThumbDragStarted));
            AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(ThumbDragDelta));
            AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(ThumbDragCompleted));
        }

        private void ControlLoaded(object sender, RoutedEventArgs e)
        {
            Thumb thumb = FindSliderThumb();
            if (thumb != null)
            {
                thumb.AddHandler(ToolTipService.ToolTipOpeningEvent, new RoutedEventHandler(SliderToolTipOpening));
            }

            UpdateToolTip(true);
        }

        public ImageSize PlotResolution
        {
            get { return (ImageSize)GetValue(PlotResolutionProperty); }
            set { SetValue(PlotResolutionProperty, value); }
        }

        public static readonly DependencyProperty PlotResolutionProperty = DependencyProperty.Register(
            "PlotResolution",
            typeof(ImageSize),
            typeof(PlotResolutionSlider), 
            new FrameworkPropertyMetadata(ImageSize.ThumbnailIcon,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, PlotResolutionPropertyChanged));

        private class ImageSizeToEnumIndexConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Returns the enum's underlying number, for example the third value becomes 2.
                return System.Convert.ToInt32((ImageSize)value, CultureInfo.InvariantCulture);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The slider may report a fractional Value. Convert.ToInt32 rounds it to the
                // nearest whole number (with ties to the even number) before casting.
                int index = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                return (ImageSize)Enum.ToObject(typeof(ImageSize), index);
            }
        }

        private static void PlotResolutionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            PlotResolutionSlider slider = (PlotResolutionSlider)d;
            int enumIndex = Convert.ToInt32((ImageSize)eventArgs.NewValue, CultureInfo.InvariantCulture);
            // Moves the slider when the property is set from code, not only through the binding.
            slider.ResolutionSlider.Value = enumIndex;
            // Raised on every change, whether it comes from code or from a drag. Listeners have to
            // filter out their own updates.
            slider.OnPlotResolutionChanged((ImageSize)eventArgs.NewValue);
        }

        public event EventHandler<PlotResolutionChangedEventArgs> PlotResolutionChanged;

        protected void OnPlotResolutionChanged(ImageSize newSize)
        {
            if (PlotResolutionChanged != null)
            {
                PlotResolutionChanged(this, new PlotResolutionChangedEventArgs(newSize));
            }
        }

        private void SliderToolTipOpening(object sender, RoutedEventArgs e)
        {
            //When we're getting the tooltip open event, we want to try and position it, since we're getting the open event,
            // the Thumb exists.  I believe this needs to be in the handler for the event and cannot be done when the 
            // tooltip is first created, because at that point, the Thumb probably hasn't been rendered yet.
            UpdateToolTip(true);
        }

        private void ThumbDragStarted(object sender, DragStartedEventArgs e)
        {
            // NB: When the user is dragging the thumb, we show the tooltip, but since we're not getting an open
            // event, the tool tip can't be positioned until the thumb has been rendered, which is easily done at 
            // this point, since the thumb has to exist for the user to be dragging it.  Positioning the tooltip 
            // here works, but is not ideal, since it makes it blink sometimes.  Preferable appears to be to leave
            // the tooltip alone while dragging, since when the slider is first loaded, the tooltip is positioned
            // based on the thumb position. (In the tooltip opening handler.)
            
            UpdateToolTip(false);
            e.Handled = true;
        }

        private void ThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            UpdateToolTip(false);
            e.Handled = true;
        }

        private void ThumbDragCompleted(object sender, DragCompletedEventArgs e)
        {
            UpdateToolTip(false);
            e.Handled = true;
        }

        private Thumb FindSliderThumb()
        {
            // NB: Can't seem to find the track any other simple way, ie. not with vtree walk etc.
            // Template is probably always loaded (I think we go back to the original template in the handler 
            // for this event, which means that it should be present.)
            Track track = ResolutionSlider.Template.FindName("PART_Track", ResolutionSlider) as Track;
            if (track == null)
            {
                return null;
            }

            return track.Thumb;
        }

        private void UpdateToolTip(bool updatePosition)
        {
            Thumb thumb = FindSliderThumb();
            if (thumb != null)
            {
                // The tooltip is created lazily the first time and then reused.
                if (thumb.ToolTip == null)
                {
                    thumb.ToolTip = new ToolTip();
                }

                ToolTip tip = thumb.ToolTip as ToolTip;
                tip.Content = PlotResolution.Description();
                if (updatePosition)
                {
                    tip.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                    tip.PlacementTarget = thumb;
                    tip.Placement = PlacementMode.Top;
                    // Centres the tooltip above the thumb. For example, a thumb 10 wide and a tip
                    // 60 wide give 5 - 30 = -25.
                    tip.HorizontalOffset = 0.5 * thumb.RenderSize.Width - 0.5 * tip.DesiredSize.Width;
                }

                // The Content may have changed, so measure again to resize the tooltip.
                tip.InvalidateMeasure();
            }
        }
    }
}
