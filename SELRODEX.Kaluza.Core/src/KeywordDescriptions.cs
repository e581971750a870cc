using System;
using System.Collections.Generic;

namespace SELRODEX.Kaluza.Core {
    /// <summary>
    /// The descriptions of the FCS keywords that the program writes and offers, by keyword, as the
    /// keyword menus, tooltips and report interpreters show them. The indexer throws for a keyword
    /// that has no description, so callers ask <see cref="Contains"/> first.
    /// </summary>
    public sealed class KeywordDescriptions {
        public static readonly KeywordDescriptions Descriptions = new KeywordDescriptions();

        private readonly Dictionary<string, string> _Descriptions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
            { "@ACQSOFTWARE", "Acquisition software" },
            { "@ACQTIME", "Acquisition time (seconds)" },
            { "@BARCODE", "Barcode" },
            { "$BTIM", "Begin time" },
            { "$DATE", "Date" },
            { "@CAROUSEL", "Carousel number" },
            { "$CYTSN", "Cytometer serial number" },
            { "$CYT", "Cytometer type" },
            { "@ELAPSEDTIME", "Elapsed time (seconds)" },
            { "$ETIM", "End time" },
            { "$FIL", "File name" },
            { "$INST", "Institution" },
            { "$SYS", "Operating system" },
            { "$OP", "Operator" },
            { "$PROJ", "Project" },
            { "@STOPREASON", "Stop reason" },
            { "$TIMESTEP", "Time step" },
            { "@TUBENO", "Tube number" },
            { "@SAMPLEID1", "Sample ID 1" },
            { "@SAMPLEID2", "Sample ID 2" },
        };

        private KeywordDescriptions() {
        }

        public bool Contains(string keyword) {
            return keyword != null && _Descriptions.ContainsKey(keyword);
        }

        public string this[string keyword] {
            get { return _Descriptions[keyword]; }
        }
    }
}
