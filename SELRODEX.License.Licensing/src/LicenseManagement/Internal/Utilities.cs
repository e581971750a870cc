namespace SELRODEX.License.Licensing.LicenseManagement.Internal
{
    using System;
    using System.IO;

    internal static class Utilities
    {
        /// <summary>
        /// The folder of the application's licence settings for the scope, created when missing:
        /// under the machine-wide application data for all users, one folder a version when a
        /// version is given.
        /// </summary>
        internal static string CreateConfigureFullPath(UserScope scope, string applicationName, Version appVersion)
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), applicationName);
            if (appVersion != null)
            {
                path = Path.Combine(path, appVersion.ToString());
            }

            Directory.CreateDirectory(path);
            return path;
        }
    }
}
