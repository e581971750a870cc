/*
 * Routed-event payload reporting a row highlight moving from OldRow to NewRow, with a
 * caller-supplied tag. All values are read-only after construction.
 */
using System.Windows;

namespace SELRODEX.Kaluza.Plot {
    public class HighlightRowChangedEventArgs : RoutedEventArgs {
        public HighlightRowChangedEventArgs(RoutedEvent routedEvent, int oldRow, int newRow, object tag)
            : base(routedEvent) {
            OldRow = oldRow;
            NewRow = newRow;
            Tag = tag;
        }

        public int OldRow { get; private set; }
        public int NewRow { get; private set; }
        public object Tag { get; private set; }
    }
}
