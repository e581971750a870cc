using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;

namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Makes cells of CSV files that spreadsheets read back as they were written, and writes
    /// them to a stream a row of a fixed number of cells at a time. Cells are separated by the
    /// list separator of the current culture.
    /// </summary>
    public class CsvFormatter : IFormatter
    {
        private readonly int _Columns;
        private readonly Encoding _Encoding;
        private int _Column;

        /// <summary>
        /// A formatter that writes UTF-8 with its byte order mark.
        /// </summary>
        public CsvFormatter(int columns)
            : this(columns, new UTF8Encoding(true))
        {
        }

        public CsvFormatter(int columns, Encoding encoding)
        {
            if (columns <= 0)
                throw new ArgumentOutOfRangeException("columns");
            if (encoding == null)
                throw new ArgumentNullException("encoding");
            _Columns = columns;
            _Encoding = encoding;
        }

        private static string Separator
        {
            get { return CultureInfo.CurrentCulture.TextInfo.ListSeparator; }
        }

        public SerializationBinder Binder { get; set; }

        public StreamingContext Context { get; set; }

        public ISurrogateSelector SurrogateSelector { get; set; }

        /// <summary>
        /// Writes the value as the next cell, a string as a label and any other value in the
        /// current culture; the row ends after the last column. A stream that is still empty
        /// first gets the preamble of the encoding (the UTF-8 byte order mark).
        /// </summary>
        public void Serialize(Stream stream, object graph)
        {
            var text = new StringBuilder();
            if (_Column > 0)
                text.Append(Separator);
            text.Append(FormatExportString(Convert.ToString(graph, CultureInfo.CurrentCulture), graph is string));
            if (++_Column == _Columns)
            {
                text.Append("\r\n");
                _Column = 0;
            }
            if (stream.Position == 0)
            {
                var preamble = _Encoding.GetPreamble();
                stream.Write(preamble, 0, preamble.Length);
            }
            var bytes = _Encoding.GetBytes(text.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// The formatter only writes.
        /// </summary>
        public object Deserialize(Stream serializationStream)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The value as a cell: quoted, with its quotes doubled, when it is a label (wrapQuotes) or
        /// holds the separator, a quote, a line break or outer spaces. A label that reads as a
        /// number is kept as text (="0123") when the options ask for it.
        /// </summary>
        public static string FormatExportString(string value, bool wrapQuotes)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            double number;
            if (wrapQuotes && Properties.Settings.Default.ExportEscapeNumericLabels
                && double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out number))
                return AsText(value);
            if (wrapQuotes || value.Contains(Separator) || value.IndexOfAny(new[] { '"', '\r', '\n' }) >= 0 || value.Trim() != value)
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            return value;
        }

        /// <summary>
        /// A formula of the program (=KEYVALUE(...)), kept as text so that spreadsheets show it
        /// rather than evaluate it.
        /// </summary>
        public static string FormatExportExpression(string expression)
        {
            return AsText(expression ?? string.Empty);
        }

        /// <summary>
        /// A date or time, kept as text so that spreadsheets do not convert it.
        /// </summary>
        public static string FormatExportDateTimeString(string value)
        {
            return AsText(value ?? string.Empty);
        }

        /// <summary>
        /// A cell that spreadsheets read as exactly this text: "=""text""".
        /// </summary>
        private static string AsText(string value)
        {
            return "\"=\"\"" + value.Replace("\"", "\"\"\"\"") + "\"\"\"";
        }
    }
}
