/*
 * Carries a cell's row and column index, its text and a caller-supplied tag through a routed
 * event. All four values are set once in the constructor and are read-only afterwards.
 */
using System.Windows;

namespace SELRODEX.Kaluza.Plot {
    public class FormulaChangedEventArgs : RoutedEventArgs {
        public FormulaChangedEventArgs(RoutedEvent routedEvent, int rowIndex, int columnIndex, string text, object tag)
            : base(routedEvent) {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
            Text = text;
            Tag = tag;
        }

        public int RowIndex { get; private set; }
        public int ColumnIndex { get; private set; }
        public string Text { get; private set; }
        public object Tag { get; private set; }
    }
}
