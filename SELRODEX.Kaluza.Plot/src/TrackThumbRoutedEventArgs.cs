using System.Windows;

namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    /// Event args for the TrackThumb routed event
    /// </summary>
    public class TrackThumbRoutedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the TrackThumbRoutedEventArgs class.
        /// </summary>
        /// <param name="eventType">The tracking event type</param>
        /// <param name="negativeWidth">The negative width</param>
        /// <param name="hasMoved">Whether the thumb has moved or not</param>
        public TrackThumbRoutedEventArgs(TrackEventType eventType, double negativeWidth, bool hasMoved)
            : base(LogicleAxis.TrackThumbEvent)
        {
            // These args are always raised as LogicleAxis.TrackThumbEvent. HasMoved reports
            // whether the mouse moved since tracking started.
            EventType = eventType;
            NegativeWidth = negativeWidth;
            HasMoved = hasMoved;
        }

        /// <summary>
        /// Gets the tracking event type
        /// </summary>
        public TrackEventType EventType { get; private set; }

        /// <summary>
        /// Gets the negative width
        /// </summary>
        public double NegativeWidth { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the mouse has moved since the tracking has started
        /// </summary>
        public bool HasMoved { get; private set; }
    }
}
