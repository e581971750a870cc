using System;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// Interaction logic for ZoomControl.xaml
    /// </summary>
    public partial class ZoomControl
    {
        #region private constants

        const int MinZoom = 50;
        const int MaxZoom = 500;
        const int MiddleZoom = 100;
        const int Increment = 10;
        const int SliderMin = 0;
        const int SliderMax = 100;
        const int SliderMiddle = 50;

        #endregion


        #region Events

        /// <include file='SheetCollectionView.xml' path='Documentation/Class[@name="ZoomControl"]/Event[@name="ZoomChanged"]'/>
        public event EventHandler ZoomChanged;

        #endregion

        #region Constructor
        
        /// <include file='SheetCollectionView.xml' path='Documentation/Constructors/Constructor[@name="Default"]'/>
        public ZoomControl()
        {
            // The ValueChanged handler is attached before Value is set to 50. The slider starts at
            // 0, so this change fires the handler, which fills in the label and raises
            // ZoomChanged.
            InitializeComponent();
            _ZoomSlider.Minimum = SliderMin;
            _ZoomSlider.Maximum = SliderMax;
            _ZoomSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(ZoomSliderValueChanged);
            _ZoomSlider.Value = SliderMiddle;
        }
        #endregion

        #region properties

        /// <summary>Gets or sets whether the controls in this user control can take keyboard focus</summary>
        public bool ComponentsAreFocusable
        {
            get { return _ZoomSlider.Focusable; }
            set
            {
                // All three parts switch together, so keyboard focus cannot be reached through
                // just one of them.
                _ZoomSlider.Focusable = value;
                _ZoomIn.Focusable = value;
                _ZoomOut.Focusable = value;
            }
        }

        #endregion

        void ZoomSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // update zoom value
            int currentZoom = ZoomValue;
            
            // update the text box content
            ZoomLabel.Text = String.Format(CultureInfo.CurrentCulture, Properties.Resources.Sheet_ZoomValueLabel, currentZoom);
          
           
            if (ZoomChanged != null)
            {
                // Subscribers read ZoomValue, the percentage, not the raw slider position.
                ZoomChanged(this, EventArgs.Empty);
            }
        }

        #region click handlers

        
        void ZoomOutClick(object sender, RoutedEventArgs e)
        {
            int currentZoom = ZoomValue;

            // This guard keeps the setter's range check from throwing. Any zoom above 50 rounds
            // down to at least 50.
            if (currentZoom == MinZoom)
            {
                return;
            }
            // determine the new zoom value
            int newValue = (currentZoom / Increment) * Increment;
            // we previously may not have been on a multiple of 10, so we get rounding down
            // if this is the case, just decrement by 10, otherwise return equal value
            if (newValue == currentZoom)
            {
                newValue -= Increment;
            }
            ZoomValue = newValue;
        }
         
        void ZoomInClick(object sender, RoutedEventArgs e)
        {                
            int currentZoom = ZoomValue;

            if (currentZoom == MaxZoom)
            {
                return;
            }

            // This steps up to the next multiple of 10: 57 becomes 60, 60 becomes 70, and 495
            // becomes 500. The MaxZoom guard keeps it from going past 500.
            ZoomValue = ((currentZoom+Increment) / Increment) * Increment;
        }        
        #endregion      

        #region public Zoom Properties

        /// <summary>Gets or sets the zoom value (50%..500%), which is translated to a 0..100 slider,
        /// where 50%..100% are 0..50 and 100%..500% are 50...100 </summary>
        public int ZoomValue
        {
            // The mapping has two linear pieces. Below the middle, each slider unit is 1%; above
            // it, each unit is 8%. For example, slider 25 gives 75% and slider 75 gives 300%.
            // Rounding makes the result an integer.
            get {
                // Must do some conversion as the slider is a 0..100 slider
                // 100% = 50 value on slider
                if (_ZoomSlider.Value == SliderMiddle)
                {
                    return MiddleZoom;
                }

                // Value < 50 -> 50%..100% interval
                if (_ZoomSlider.Value < SliderMiddle)
                {
                    // x minus minimum % times percentage change of value
                    // should equal above minimum percentatge
                    return MinZoom + ((int)Math.Round(((MiddleZoom - MinZoom) *(_ZoomSlider.Value/SliderMiddle))));
                }
                else
                {
                    //  x minus 100 times percent change of value
                    return MiddleZoom + ((int)Math.Round(((MaxZoom - MiddleZoom) * ((_ZoomSlider.Value - SliderMiddle) / SliderMiddle))));
                }
            }
            set
            {
                // change zoom value
                if (value < MinZoom || value > MaxZoom)
                {
                    // Out-of-range values throw rather than being clamped, so callers must keep
                    // the value within 50..500.
                    throw new ArgumentOutOfRangeException("value", "Must be between 50 and 500.");
                }

                // 100 is the middle easily change from here
                if (value == MiddleZoom)
                {
                    _ZoomSlider.Value = SliderMiddle;
                    return;
                }
                else if (value < MiddleZoom)
                {
                    // if less than 100, we're in the 50..100 interval
                    // (x-min) times the percent of interval- should result in .5(50).. a slider equivent value
                    _ZoomSlider.Value = ((value - MinZoom) * (SliderMiddle/(MiddleZoom-MinZoom)));
                }
                else
                {
                    // beyond 100, the 100..500 interval maps onto slider values 50..100
                    _ZoomSlider.Value = SliderMiddle + (value - MiddleZoom) / (double)(MaxZoom - MiddleZoom) * SliderMiddle;
                }
            }
        }
        #endregion

    }
}
