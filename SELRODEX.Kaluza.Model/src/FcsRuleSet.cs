using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Decides, from the keywords an FCS file carries, which compensation sources are loaded
    /// from it. Every spillover form present is loaded; <see cref="CompensationProcessor"/>
    /// loads them in a fixed order so the later form wins.
    /// </summary>
    internal sealed class FcsRuleSet
    {
        public bool LoadBdSpillover { get; private set; }
        public bool LoadCompSpillover { get; private set; }
        public bool LoadDfcSpillover { get; private set; }
        public bool LoadFcsSpillover { get; private set; }

        /// <summary>
        /// Gets whether the autofluorescence the file's own keyword gives is loaded.
        /// </summary>
        public bool LoadKeywordAutofluorescence { get; private set; }

        /// <summary>
        /// Gets whether the default autofluorescence is assumed: for compensated list mode that
        /// names no autofluorescence of its own.
        /// </summary>
        public bool LoadDefaultAutofluorescence { get; private set; }

        /// <summary>
        /// Gets whether the list mode was compensated when it was acquired ($COMP or $DFC
        /// keywords), so that its compensation is kept to be reversed.
        /// </summary>
        public bool LoadReverseCompensation { get; private set; }

        /// <summary>
        /// Gets whether the list-mode compensation is held transposed.
        /// </summary>
        public bool TransposeReverseSpillover { get; private set; }

        /// <summary>
        /// Gets whether the file's spillover matrix is written transposed (Summit software).
        /// </summary>
        public bool TransposeSpillover { get; private set; }

        public void Execute(FcsAttributes attributes)
        {
            LoadBdSpillover = Has(attributes, FcsAttributes.HasBdSpillover);
            LoadCompSpillover = Has(attributes, FcsAttributes.HasCompSpillover);
            LoadDfcSpillover = Has(attributes, FcsAttributes.HasDfcSpillover);
            LoadFcsSpillover = Has(attributes, FcsAttributes.HasFcsSpillover);
            LoadKeywordAutofluorescence = Has(attributes, FcsAttributes.HasAutofluorescence);
            LoadReverseCompensation = LoadCompSpillover || LoadDfcSpillover;
            LoadDefaultAutofluorescence = LoadReverseCompensation && !LoadKeywordAutofluorescence;
            TransposeSpillover = Has(attributes, FcsAttributes.HasSysSummit);
            TransposeReverseSpillover = LoadReverseCompensation && TransposeSpillover;
        }

        private static bool Has(FcsAttributes attributes, FcsAttributes flag)
        {
            return (attributes & flag) == flag;
        }
    }
}
