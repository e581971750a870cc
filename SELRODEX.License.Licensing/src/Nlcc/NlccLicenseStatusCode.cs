namespace SELRODEX.License.Licensing.Nlcc
{
    /// <summary>
    /// The state of an online account licence, as the licensing library reports it.
    /// </summary>
    public enum NlccLicenseStatusCode
    {
        NotLoggedIn = 0,
        Online = 10,
        NoEmptySeat = 11,
        LoggedOut = 20,
        InvalidAccount = 30,
        PasswordChanged = 40,
        KickedOff = 50,
        Timeout = 60,
        Expired = 70,
        DeniedByAdministrator = 80,
        InvalidNlccSrvUrl = 89,
        CannotConnectToServer = 90,
        NoKaluzaLicensePermission = 91,
        HasLoggedInFromAnother = 92,
        NotSupportedFeatureId = 93,
        ImplemenationErrorInClientOrServer = 1000,
    }
}
