namespace SELRODEX.License.Licensing
{
    /// <summary>
    /// The terms of a feature licence.
    /// </summary>
    public enum LicenseType
    {
        Unknown = 0,
        Trial = 1,
        Detached = 2,
        Executions = 3,
        Time = 4,
        Perpetual = 5,
        Subscription = 6,
    }
}
