namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The state of a data column; states combine.
    /// </summary>
    [System.Flags]
    public enum DataColumnState
    {
        Visible = 1,
        Hidden = 2,
        Disabled = 4,
        Compensation = 8,
        // The names the version 164-174 loaders give the shown and the hidden state, from the
        // file's IsCompensationShown.
        NoState = Visible,
        Normal = Visible,
        CompensationHidden = Hidden,
        Withdrawn = Hidden,
        // The names the protocol's customized parameter and the cyto settings give the shown and
        // the disabled (final, left out) states the analysis file saves.
        Enabled = Visible,
        Deleted = Disabled,
    }
}
