namespace SELRODEX.License.Activation
{
    using SELRODEX.License.Licensing;

    /// <summary>
    /// Message codes of the licence messages that the online activation builds.
    /// </summary>
    public static class LicenseResultCode
    {
        /// <summary>
        /// The activation server could not be reached, or refused the login or the activation.
        /// </summary>
        public const int CannotAccessActivationServer = HaspCommonMessages.License_Activation_Failed;
    }
}
