/*
 * Holds drawing data for one data-set group: its data-set index, a start–end index range,
 * pre-formatted name and event-count text, and a Y position.
 */
using System.Windows.Media;

namespace SELRODEX.Kaluza.UI.Sheet
{
    public class DataSetGroup
    {
        public int DataSetIndex { get; set; }

        public int StartIndex { get; set; }
        public int EndIndex { get; set; }
        public FormattedText Name { get; set; }
        public FormattedText EventCount { get; set; }
        public double YPos { get; set; }

    }
}
