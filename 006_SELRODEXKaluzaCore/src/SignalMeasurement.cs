namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Which measurement of the pulse a parameter holds.
    /// </summary>
    public enum SignalMeasurement
    {
        Unknown,
        Area,
        Height,
        Width,
        Time,
        Customized,
        Event,
        Undefined,
        TimeStamp,
        FCSTime,
        None,
        User,
        Unspecified,
        Unprioritized,
        Units,
        Symmetry,
        SignalTime,
        Pulse,
        ForwardScatter,
        FSCHeight,
        Custom,
        Amplitude,
        TIME,
        SscA,
        SideScatter,
        SSCHeight,
        NoSignal,
        Gain,
        FscA,
        Forward,
        Fluorescence,
        Fl4A,
        Fl3A,
        Fl2A,
        Fl1A,
        Fl,
        CountsRatio,
        Channel,
        Background
    }
}
