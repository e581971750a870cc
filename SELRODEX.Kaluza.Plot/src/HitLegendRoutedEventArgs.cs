namespace SELRODEX.Kaluza.Plot
{
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Routed event data for a mouse click on a legend: the element that was clicked, which part
    /// of the entry, and the entry index (-1 for the legend label itself).
    /// </summary>
    public class HitLegendRoutedEventArgs : RoutedEventArgs
    {
        public HitLegendRoutedEventArgs(object element, MouseButtonEventArgs buttonEventArgs, HitLegendLocation location, int index)
            : base(Legend.HitLegendEvent)
        {
            this.Element = element as FrameworkElement;
            this.ButtonEventArgs = buttonEventArgs;
            this.Location = location;
            this.Index = index;
        }

        public FrameworkElement Element
        {
            get;
            private set;
        }

        public MouseButtonEventArgs ButtonEventArgs
        {
            get;
            private set;
        }

        public HitLegendLocation Location { get; private set; }

        public int Index { get; private set; }
    }
}
