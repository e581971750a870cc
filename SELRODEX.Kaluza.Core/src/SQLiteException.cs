/*
 * Builds the message from who, the numeric code in parentheses, and SQLite's own text for that
 * code.
 */
using System;

namespace SELRODEX.Kaluza.Core {
    class SQLiteException : Exception {
        internal SQLiteException(string who, int code) : base(
            string.Format("{0} ({1}): {2}",
                          who, code, SQLite.Utf8ToString(SQLite.sqlite3_errstr(code)))) {
        }
    }
}
