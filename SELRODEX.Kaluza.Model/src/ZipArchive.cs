/*
 * Turns the archive's Print output into progress reports and complete text lines. A message of "."
 * counts as another mebibyte processed, capped at the total and reported through the callback. Any
 * other text is buffered until a newline and then split into trimmed, non-empty lines. PopMessages
 * hands out those lines and replaces the list with a fresh one.
 */
using SELRODEX.Kaluza.Unzip;
using SELRODEX.Kaluza.Zip;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace SELRODEX.Kaluza.Model {
  class ZipArchive: Archive {
    #region Construction

    public ZipArchive(long total, Action<long> progress) {
      _Builder = new StringBuilder();
      _Messages = new List<string>();
      _Progress = progress;
      _TotalBytes = total;
    }
    #endregion

    #region Members

    public IList<string> PopMessages() { return Interlocked.Exchange(ref _Messages, new List<string>()); }

    public override void Print(string message) {
      base.Print(message);
      if (message == ".") {
        // bump the internal progress counter and update the callback
        _ProcessedBytes = Math.Min(_TotalBytes, (_ProcessedBytes + PROGRESS_BUMP));
        _Progress(_ProcessedBytes);
      } else {
        Append(message);
      }
    }
    public void Reset() { _ProcessedBytes = 0; }

    #endregion

    #region Implementation

    void Append(string text) {
      _Builder.Append(text);
      if (text.IndexOf('\n') >= 0) {
        String[] buffer = _Builder.ToString().Split('\n');
        string current = null;
        foreach (string next in buffer) {
          // Each chunk is added only once the next one has been seen, so the text after the final
          // newline stays in the builder as the start of the next line.
          if (!String.IsNullOrEmpty(current)) _Messages.Add(current);
          current = next.Trim();
        }
        _Builder = new StringBuilder();
        if (!String.IsNullOrEmpty(current)) _Builder.Append(current);
      }
    }
    #endregion

    #region Data

    const int PROGRESS_BUMP = (1 * 1024 * 1024);

    StringBuilder _Builder;
    List<String> _Messages;
    long _ProcessedBytes;
    Action<long> _Progress;
    long _TotalBytes;

    #endregion
  }
}
