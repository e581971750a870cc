using System;
using System.IO;
using System.Reflection;

namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// The version and build time of the program.
    /// </summary>
    public static class VersionUtilities
    {
        private static Assembly Program
        {
            get { return Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly(); }
        }

        /// <summary>
        /// The full version of the program, e.g. "2.1.0.1234".
        /// </summary>
        public static string VersionToString()
        {
            return Program.GetName().Version.ToString(4);
        }

        /// <summary>
        /// The major and minor version of the program, e.g. "2.1".
        /// </summary>
        public static string MajorMinorToString()
        {
            return Program.GetName().Version.ToString(2);
        }

        public static DateTime GetAssemblyBuildTime()
        {
            return GetAssemblyBuildTime(null);
        }

        /// <summary>
        /// When the assembly (the program's when null) was built: the time its file was written.
        /// </summary>
        public static DateTime GetAssemblyBuildTime(Assembly assembly)
        {
            return File.GetLastWriteTime((assembly ?? Program).Location);
        }
    }
}
