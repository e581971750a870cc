/*
 * A sheet error message that can also carry the path and the inner text involved, formatted by
 * ToString. CreateMessage builds it and stores only the extras that are non-empty.
 */
using System.Text;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Sheet
{
    public class SheetMessage : KaluzaMessage
    {
        #region Public Properties (Read Only)

        public string InnerText { get; internal set; }
        public string Path { get; internal set; }

        #endregion

        #region ToString(...) implementation

        public override string ToString()
        {
            var asg = new StringBuilder();

            asg.AppendFormat("Error {0}: {1}", ErrorCode, Message);

            // The parenthesis opens with the first extra present and closes only if one was added.
            // For example, code 5, message "Bad", path "a" and inner "x" gives "Error 5: Bad (Path
            // = a, InnerText = x)". With neither extra, it gives just "Error 5: Bad".
            var sep = " (";
            var closing = "";
            if (Path != null)
            {
                asg.Append(sep);
                asg.AppendFormat("Path = {0}", Path);
                sep = ", ";
                closing = ")";
            }
            if (InnerText != null)
            {
                asg.Append(sep);
                asg.AppendFormat("InnerText = {0}", InnerText);
                sep = ", ";
                closing = ")";
            }
            asg.Append(closing);
            return asg.ToString();
        }

        #endregion

        #region Constructor

        internal SheetMessage(int errorCode, string messageFormat, params object[] args)
            : base(KaluzaMessageType.Error, errorCode, messageFormat, args)
        { }

        #endregion

        internal static SheetMessage CreateMessage(int code, string path, string inner, string format, params object[] args)
        {
            SheetMessage m = new SheetMessage(code, format, args);
            // Empty strings are left as null, so ToString omits them instead of printing an empty
            // entry.
            if (!string.IsNullOrEmpty(path)) m.Path = path;
            if (!string.IsNullOrEmpty(inner)) m.InnerText = inner;
            return m;
        }
    }
}
