using System.Collections.Generic;

namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// The keywords of an FCS TEXT segment, looked up without regard to case.
    /// </summary>
    internal class FcsTextBlock
    {
        private readonly FcsTextBlockDictionary _Dictionary;

        public FcsTextBlock(byte[] text, bool quoted, bool utf8)
        {
            _Dictionary = new FcsTextBlockDictionary(text, quoted, utf8);
        }

        public int Count
        {
            get { return _Dictionary.Count; }
        }

        public IDictionary<string, string> Dictionary
        {
            get { return _Dictionary; }
        }

        public string this[string keyword]
        {
            get { return _Dictionary[keyword]; }
        }

        public bool ContainsKeyword(string keyword)
        {
            return _Dictionary.ContainsKey(keyword);
        }

        public bool TryGetValue(string keyword, out string value)
        {
            return _Dictionary.TryGetValue(keyword, out value);
        }

        /// <summary>
        /// Adds the keywords of a supplemental TEXT segment; a keyword found in both keeps the
        /// supplemental value.
        /// </summary>
        public void Merge(byte[] text, bool quoted, bool utf8)
        {
            foreach (var pair in new FcsTextBlockDictionary(text, quoted, utf8))
                _Dictionary[pair.Key] = pair.Value;
        }

        /// <summary>
        /// Returns the value of the keyword, or null when it is absent.
        /// </summary>
        public string Query(string keyword)
        {
            return Query(keyword, null);
        }

        public string Query(string keyword, string def)
        {
            string value;
            return _Dictionary.TryGetValue(keyword, out value) ? value : def;
        }

        /// <summary>
        /// Returns the value of the keyword as a number, or the default when it is absent or not
        /// a number.
        /// </summary>
        public int Query(string keyword, int def)
        {
            int value;
            return Invariant.TryParse(Query(keyword), out value) ? value : def;
        }

        public long Query(string keyword, long def)
        {
            long value;
            return Invariant.TryParse(Query(keyword), out value) ? value : def;
        }
    }
}
