#region using

using SELRODEX.Kaluza.Unzip;
using System.Collections.Generic;
using System.Linq;
using System.Text;

#endregion

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Gathers printed text into whole lines, keeping a trailing partial line until a later newline
    /// completes it.
    /// </summary>
    class MessageSession : Session
    {
        public override void Print(string message)
        {
            ParseLines(message);
        }

        internal MessageSession()
        {
            _Builder = new StringBuilder(128);
            _Messages = new Queue<string>();
        }

        private void ParseLines(string message)
        {
            // Text is appended before the check, so a line split across several Print calls is
            // joined, e.g. "ab" then "c\nd" queues "abc" and keeps "d".
            _Builder.Append(message);

            // If we have one or more lines, parse them.
            if (message.Contains('\n'))
            {
                // Split into lines.

                var lines = _Builder.ToString().Split(new char[]{'\n'});

                // Shouldn't be zero, as we have already checked for the newline, but let's be careful.

                if (lines.Length > 0)
                {
                    const int INITIAL_CAPACITY = 128;
                    _Builder = new StringBuilder(INITIAL_CAPACITY);

                    // The last element is whatever came after the final newline; it is empty when
                    // the text ends with a newline, so nothing is carried over.
                    var maxIndex = lines.Length - 1;

                    // If the last line is not empty, it is incomplete, so keep it in the builder.

                    if (string.IsNullOrEmpty(lines[maxIndex]) == false)
                    {
                        _Builder.Append(lines[maxIndex]);
                    }

                    // Populate messages with the rest of the lines (if any).
                    // Example: we get the whole thing in one Print message so we need to parse it.

                    for (int index = 0; index < maxIndex; index++)
                    {
                        // Only lines that ended with a newline are queued; the newline characters
                        // themselves are removed by the split.
                        _Messages.Enqueue(lines[index]);
                    }
                }
            }
        }

        private StringBuilder _Builder;
        private Queue<string> _Messages;
    }
}
