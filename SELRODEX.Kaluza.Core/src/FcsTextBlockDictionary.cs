/*
 * Parses raw FCS TEXT bytes into a case-insensitive keyword map. The first byte is the delimiter,
 * and keys and values alternate between delimiters. Keys are decoded as ASCII and values as UTF-8
 * or the system default encoding. A later duplicate key overwrites the earlier one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;

namespace SELRODEX.Kaluza.Core
{
  internal class FcsTextBlockDictionary : Dictionary<string, string>
  {
    public FcsTextBlockDictionary()
      : base(StringComparer.OrdinalIgnoreCase)
    {
      Reset();
    }

    public FcsTextBlockDictionary(byte[] text, bool quoted, bool utf8)
      : base(StringComparer.OrdinalIgnoreCase)
    {
      Reset(text, quoted, utf8);
    }

    public void Reset()
    {
      Clear();
    }

    /// <summary>
    /// With quoted set, a doubled delimiter inside a value becomes one literal delimiter; inside
    /// keys it is never unescaped. For example, with delimiter '/', "/$P1N/FSC//A/" gives $P1N =
    /// "FSC/A". Empty input leaves the map empty.
    /// </summary>
    public void Reset(byte[] text, bool quoted, bool utf8)
    {
      Clear();

      if (text.Length == 0)
        return;

      byte delimiter = text[0];
      int start = 1;
      bool isKey = true;
      string lastKey = "";

      Encoding enc8 = Encoding.ASCII;
      Encoding enc = utf8 ? Encoding.UTF8 : Encoding.Default;

      using (var memory = new MemoryStream()) {
        bool inQuotes = false;

        for (int i = start, n = text.Length; i < n; ) {
          byte b;
          bool isDelimitingByte;
          int advance = 1;

          // Inside a value, a doubled delimiter makes the cursor skip both bytes and keep one.
          if (text[i] == delimiter) {
            if (inQuotes && i < n - 1 && text[i + 1] == delimiter) {
              b = text[i];
              isDelimitingByte = false;
              advance = 2;
            }
            else {
              b = delimiter;
              isDelimitingByte = true;
              advance = 1;
            }
          }
          else {
            b = text[i];
            isDelimitingByte = false;
            advance = 1;
          }

          if (isDelimitingByte) {
            if (isKey) {
              lastKey = enc8.GetString(memory.ToArray()).Trim();
              inQuotes = quoted;
              isKey = false;
            }
            else {
              this[lastKey] = enc.GetString(memory.ToArray()).Trim();
              lastKey = "";
              isKey = true;
              inQuotes = false;
            }
            memory.SetLength(0L);
          }
          else {
            memory.WriteByte(b);
          }
          i += advance;
        }

        // Trailing text after the last delimiter is still stored: a non-empty key is stored with
        // an empty value, and an unfinished value is stored without trimming.
        if (isKey) {
          string key = enc8.GetString(memory.ToArray()).Trim();
          if (!string.IsNullOrEmpty(key)) {
            this[enc8.GetString(memory.ToArray())] = "";
          }
        }
        else {
          this[lastKey] = enc.GetString(memory.ToArray());
        }
      }
    }
  }
}
