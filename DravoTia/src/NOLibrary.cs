namespace DravoTia
{
    /// <summary>NOLibrary provides static function for library initialization and managing all parts in the package.</summary>
    public class NOLibrary : DLLAPI
    {
        /// <summary>
        /// Initializes the XPS Library using a valid `xpslicense.dat`  supplied by your distributor.
        /// </summary>
        /// <param name="pLicenseKey">The `xpslicense.dat` file to be used.</param>
        public static void Initialize(string pLicenseKey)
        {
            // The license file name is sent as UTF-8 bytes. No error is checked here, so an
            // invalid license shows up only on later calls.
            NOLibrary_Initialize(System.Text.Encoding.UTF8.GetBytes(pLicenseKey));
        }

        /// <summary>
        /// Get the version of the library.
        /// </summary>
        /// <remarks>This function returns the current version information of the library.</remarks>
        /// <param name="pMajor">Major version number.</param>
        /// <param name="pMinor">Minor version number.</param>
        /// <param name="pRevision">Revision version number.</param>
        /// <param name="pBuild">Build number.</param>
        /// <param name="pState">Current state.</param>
        public static void GetVersion(ref uint pMajor, ref uint pMinor, ref uint pRevision, ref uint pBuild, ref uint pState)
        {
            // All five values are written by the native side; no error state exists to check.
            NOLibrary_GetVersion(ref pMajor, ref pMinor, ref pRevision, ref pBuild, ref pState);
        }
    }
}
