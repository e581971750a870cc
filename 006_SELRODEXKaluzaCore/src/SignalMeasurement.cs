namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Which measurement of the pulse a parameter holds. There are six, as the analysis file writes
    /// and reads them (U, A, H, W, T, C) and as the localized names list them; the files name some
    /// of them in other words, which stand here for the same value.
    /// </summary>
    public enum SignalMeasurement
    {
        Unknown,
        Area,
        Height,
        Width,
        Time,
        Customized,
        Event = Time,
        Undefined = Unknown,
        TimeStamp = Time,
        FCSTime = Time,
        None = Unknown,
        User = Unknown,
        Unspecified = Unknown,
        Unprioritized = Unknown,
        Units = Unknown,
        Symmetry = Time,
        SignalTime = Time,
        Pulse = Width,
        ForwardScatter = Height,
        FSCHeight = Height,
        Custom = Customized,
        Amplitude = Unknown,
        TIME = Time,
        SscA = Area,
        SideScatter = Area,
        SSCHeight = Height,
        NoSignal = Unknown,
        Gain = Customized,
        FscA = Height,
        Forward = Unknown,
        Fluorescence = Width,
        Fl4A = Unknown,
        Fl3A = Customized,
        Fl2A = Time,
        Fl1A = Width,
        Fl = Unknown,
        CountsRatio = Customized,
        Channel = Unknown,
        Background = Unknown
    }
}
