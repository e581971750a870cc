/*
 * Carries a mouse click on a plot axis as a routed event raised under Axis.HitAxisEvent. It holds
 * the original button arguments, the axis as an integer ordinal, the hit location and an index.
 * The two orientation-based constructors turn the orientation into an ordinal and forward to the
 * integer constructor, so every path sets the same four values.
 */
namespace SELRODEX.Kaluza.Plot
{
    using System.Windows.Input;

    public class HitAxisRoutedEventArgs : System.Windows.RoutedEventArgs
    {
    #region Constructors

        /// <summary>
        /// Forwards with an index of -1.
        /// </summary>
        public HitAxisRoutedEventArgs(MouseButtonEventArgs buttonEventArgs, AxisOrientation orientation, HitAxisLocation location)
            : this(buttonEventArgs, orientation, location, -1)
        {
        }


        /// <summary>
        /// Translates the orientation into its ordinal before forwarding: Bottom, Left, Top and
        /// Right become 0, 1, 2 and 3.
        /// </summary>
        public HitAxisRoutedEventArgs(MouseButtonEventArgs buttonEventArgs, AxisOrientation orientation, HitAxisLocation location, int index)
            : this(buttonEventArgs, ConvertAxisOrientationToAxisOrdinal(orientation), location, index)
        {
        }


        public HitAxisRoutedEventArgs(MouseButtonEventArgs buttonEventArgs, int axis, HitAxisLocation location, int index) : base(SELRODEX.Kaluza.Plot.Axis.HitAxisEvent)
        {
            ButtonEventArgs = buttonEventArgs;
            Axis = axis;
            Location = location;
            Index = index;
        }

        #endregion

        #region Public Properties

        public MouseButtonEventArgs ButtonEventArgs
        {
            get;
            private set;
        }


        public MouseButton Button
        {
            // Read on demand from the stored arguments rather than copied at construction.
            get { return ButtonEventArgs.ChangedButton; }
        }


        public int Axis
        {
            get;
            private set;
        }

        public HitAxisLocation Location
        {
            get;
            private set;
        }


        public int Index
        {
            get;
            private set;
        }

        #endregion

        /// <summary>
        /// Any orientation value outside the four cases, such as an integer cast to the enum, falls
        /// through to -1.
        /// </summary>
        private static int ConvertAxisOrientationToAxisOrdinal(AxisOrientation orientation)
        {
            switch (orientation)
            {
                case AxisOrientation.Bottom: return 0;
                case AxisOrientation.Left: return 1;
                case AxisOrientation.Top: return 2;
                case AxisOrientation.Right: return 3;
            }

            return -1;
        }
    }
}
