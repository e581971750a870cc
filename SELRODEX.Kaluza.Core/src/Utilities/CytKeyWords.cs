namespace SELRODEX.Kaluza.Core.Utilities
{
    /// <summary>
    /// Tells the maker of a cytometer from the name that its files give in $CYT.
    /// </summary>
    public static class CytKeyWords
    {
        public static bool IsMoFloCyt(string cyt)
        {
            return cyt != null && cyt.IndexOf("MoFlo", System.StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static bool IsBDCyt(string cyt)
        {
            return cyt != null && (Invariant.StartsWith(cyt.Trim(), "BD", true) || cyt.IndexOf("FACS", System.StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}
