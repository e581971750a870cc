/*
 * Collects file entries from a text listing that arrives through Print in arbitrary pieces.
 * ParseLines buffers the text until newlines appear and queues the complete lines. ParseEntries
 * then matches each queued line against an eight-field pattern and stores the size and checksum
 * fields under the entry name. Names ending in a slash or backslash are skipped. Names are
 * compared ignoring case, so a later line for the same name replaces the earlier entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model.Properties;
using SELRODEX.Kaluza.Unzip;

namespace SELRODEX.Kaluza.Model {
  public class ZipInfo {
    public long Length { get; set; }
    public string Checksum { get; set; }
  }

  public class ListContentsSession: Session {

    StringBuilder _Builder;
    Queue<String> _Lines;
    Dictionary<string, ZipInfo> _Entries;

    public IEnumerable<KeyValuePair<string, ZipInfo>> Entries { get { return _Entries; } }

    public ListContentsSession() {
      _Builder = new StringBuilder(128);
      _Entries = new Dictionary<string, ZipInfo>(StringComparer.OrdinalIgnoreCase);
      _Lines = new Queue<String>();
    }

    public override void Print(string message) {
      ParseLines(message);
      ParseEntries();
    }

    void ParseLines(string message) {
      _Builder.Append(message);
      if (message.Contains('\n')) {
        String[] buffer = _Builder.ToString().Split('\n');
        if (buffer.Length > 0) {
          _Builder = new StringBuilder(128);
          int last = buffer.Length - 1;
          if (!String.IsNullOrEmpty(buffer[last])) {
            // if the last split chunk is non-empty, there is a partial
            // line remaining to read
            _Builder.Append(buffer[last]);
          }
          // enqueue all complete lines
          for (int i = 0; i < last; i++) {
            _Lines.Enqueue(buffer[i]);
          }
        }
      }
    }
    void ParseEntries() {
      while (_Lines.Count > 0) {
        string next = _Lines.Dequeue();
        // Lines that do not match the pattern are dropped.
        Match match = _Regex.Match(next);
        if (match.Success) {
          // Group 8 takes the rest of the line, so names containing spaces stay whole; trimming
          // also removes a trailing carriage return left by splitting on '\n' alone.
          string name = match.Groups[8].ToString().Trim();
          // if the name does not terminate with a pathname delimiter...
          if ((name.Length > 0) && !_Delimiters.Contains(name[name.Length - 1])) {
            // read integer n using the invariant culture
            long length;
            // A line whose first field fails to parse is skipped rather than stored with a zero
            // length.
            if (Invariant.TryParse(match.Groups[1].ToString(), out length)) {
              var zipInfo = new ZipInfo() {
                Length = length,
                Checksum = match.Groups[7].ToString().Trim()
              };
              _Entries[name] = zipInfo;
            }
          }
        }
      }
    }
    static string _Delimiters = "\\/";
    /// <summary>
    /// The first and third fields must be digits, the next fields are runs of non-space characters,
    /// and the last group takes everything that remains.
    /// </summary>
    static Regex _Regex = new Regex("^ *(\\d+) +([^ ]+) +(\\d+) +([^ ]+) +([^ ]+) +([^ ]+) +([^ ]+) +(.*)$");
  }
}
