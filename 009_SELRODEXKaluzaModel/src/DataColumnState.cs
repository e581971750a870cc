namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The state of a data column; states combine.
    /// </summary>
    [System.Flags]
    public enum DataColumnState
    {
        NoState = 0,
        Visible = 1,
        Hidden = 2,
        Disabled = 4,
        Compensation = 8,
        CompensationHidden = 16,
        Normal = 64,
        Withdrawn = 128,
        // The names the protocol's customized parameter and the cyto settings give the shown and
        // the disabled (final, left out) states the analysis file saves.
        Enabled = Visible,
        Deleted = Disabled,
    }
}
