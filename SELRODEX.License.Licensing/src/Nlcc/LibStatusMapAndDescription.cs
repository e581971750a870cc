namespace SELRODEX.License.Licensing.Nlcc
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Maps the statuses of a client library to this library's codes, each with its message. A
    /// status or code missing from the table gets the default code and message.
    /// </summary>
    internal class LibStatusMapAndDescription<TLibStatus, TCode>
    {
        private readonly List<Tuple<TLibStatus, TCode, string>> _Map;
        private readonly TCode _DefaultCode;
        private readonly string _DefaultDescription;

        public LibStatusMapAndDescription(List<Tuple<TLibStatus, TCode, string>> map, TCode defaultCode, string defaultDescription)
        {
            _Map = map;
            _DefaultCode = defaultCode;
            _DefaultDescription = defaultDescription;
        }

        public TCode Convert2LicensingLibStatus(TLibStatus libStatus)
        {
            var entry = _Map.FirstOrDefault(item => EqualityComparer<TLibStatus>.Default.Equals(item.Item1, libStatus));
            return entry == null ? _DefaultCode : entry.Item2;
        }

        public string GetStatusDescription(TLibStatus libStatus)
        {
            var entry = _Map.FirstOrDefault(item => EqualityComparer<TLibStatus>.Default.Equals(item.Item1, libStatus));
            return entry == null ? _DefaultDescription : entry.Item3;
        }

        public string GetStatusDescription(TCode code)
        {
            var entry = _Map.FirstOrDefault(item => EqualityComparer<TCode>.Default.Equals(item.Item2, code));
            return entry == null ? _DefaultDescription : entry.Item3;
        }
    }
}
