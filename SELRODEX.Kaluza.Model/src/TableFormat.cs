/*
 * Holds a title, a list of captions and a DataTable for one table; the constructor sets all three
 * to empty, non-null values, though the public setters can still replace them with null.
 */
using System.Collections.Generic;
using System.Data;

namespace SELRODEX.Kaluza.Model
{
    public class TableFormat
    {
        public string Title { get; set; }
        public List<string> CaptionList { get; set; }
        public DataTable Table { get; set; }

        public TableFormat()
        {
            Title = string.Empty;
            Table = new DataTable();
            CaptionList = new List<string>();
        }
    }
}
