using System.Diagnostics;
using System.Globalization;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The model's debug trace; written only in debug builds.
    /// </summary>
    internal static class Logger
    {
        [Conditional("DEBUG")]
        public static void DebugModel(string format, params object[] args)
        {
            Debug.WriteLine(string.Format(CultureInfo.InvariantCulture, format, args), "Model");
        }
    }
}
