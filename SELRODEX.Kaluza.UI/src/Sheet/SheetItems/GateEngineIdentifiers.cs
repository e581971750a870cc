/*
 * Maps a gate to the engine ID a caller should use. A null gate gives Ungated (-1). A gate that
 * carries a Message gives InvalidGate (null), and so does a gate whose DataSetRef differs from a
 * non-null eventDataSource. Otherwise the gate's own EngineID is returned. Leaving eventDataSource
 * null skips the data-set comparison.
 */
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    public static class GateEngineIdentifiers
    {
        public static int? Uninitialized { get { return null; } }
        public static int? InvalidGate { get { return null; } }
        public static int? Ungated { get { return -1; } }

        public static int? GetCheckedEngineID( this Gate gate, DataSetRef eventDataSource = null )
        {
            if( gate == null )
                return Ungated;

            return (gate.Message != null || ((eventDataSource != null) && (gate.DataSetRef != eventDataSource)))
                ? InvalidGate
                : gate.EngineID;
        } // GetCheckedEngineId()
    } // static class GateEngineIdentifiers
} // namespace
