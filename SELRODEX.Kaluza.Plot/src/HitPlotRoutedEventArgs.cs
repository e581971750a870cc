/*
 * Carries a mouse click on a plot layer as a routed event raised under PlotLayer.HitPlotEvent,
 * together with the layer and the element handle that was hit. The button, state, click count and
 * positions are read on demand from the stored mouse arguments rather than copied. The logical
 * position is converted through the owning surface's gate layer when one exists. IsPanning is the
 * only writable member and starts false.
 */
namespace SELRODEX.Kaluza.Plot
{
    using System;
    using System.Windows;
    using System.Windows.Input;

    public class HitPlotRoutedEventArgs : RoutedEventArgs
    {
        public HitPlotRoutedEventArgs(MouseButtonEventArgs buttonEventArgs, PlotLayer layer, PlotElementHandle handle)
            : base(PlotLayer.HitPlotEvent)
        {
            // All three arguments are required, and each null one throws ArgumentNullException
            // naming that parameter.
            if (buttonEventArgs == null)
            {
                throw new ArgumentNullException("buttonEventArgs");
            }

            if (layer == null)
            {
                throw new ArgumentNullException("layer");
            }

            if (handle == null)
            {
                throw new ArgumentNullException("handle");
            }

            ButtonEventArgs = buttonEventArgs;
            Layer = layer;
            Handle = handle;
            IsPanning = false;
        }

        public MouseButtonEventArgs ButtonEventArgs
        {
            get;
            private set;
        }

        public PlotLayer Layer
        {
            get;
            private set;
        }

        public PlotElementHandle Handle
        {
            get;
            private set;
        }

        public MouseButton Button
        {
            get { return ButtonEventArgs.ChangedButton; }
        }

        public MouseButtonState ButtonState
        {
            get { return ButtonEventArgs.ButtonState; }
        }

        public int ClickCount
        {
            get { return ButtonEventArgs.ClickCount; }
        }

        public Point DisplayPosition
        {
            // The position is measured relative to the layer, so it is in that layer's display
            // coordinates.
            get { return ButtonEventArgs.GetPosition(Layer); }
        }

        public Point LogicalPosition
        {
            get
            {
                // Falls back to the display position when the layer has no parent surface or the
                // surface has no gate layer. In that case the returned point is in display units,
                // not logical units.
                var surface = Layer.Parent;

                if (surface != null)
                {
                    var gateLayer = surface.GateLayer;

                    if (gateLayer != null)
                    {
                        return gateLayer.DisplayToLogical(DisplayPosition);
                    }
                }

                return DisplayPosition;
            }
        }

        /// <summary>
        /// Publicly writable, unlike the other members, so it can be changed after the event is
        /// constructed.
        /// </summary>
        public bool IsPanning
        {
            get;
            set;
        }
    }
}
