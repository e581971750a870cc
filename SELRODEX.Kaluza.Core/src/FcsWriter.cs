using System.IO;

namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Provides methods for creating FCS writer objects.
    /// </summary>
    public static class FcsWriter
    {
        /// <summary>
        /// Creates a new FCS writer object.
        /// </summary>
        /// <param name="path">A relative or absolute path for the file that the current <see cref="IFcsWriter"/> will write the FCS data to.</param>
        /// <param name="mode">A constant that determines how to open or create the file.</param>
        /// <returns>The FCS writer.</returns>
        public static IFcsWriter Create(string path, FileMode mode)
        {
            // The mode is passed straight through, so FileMode.Create overwrites an existing file
            // and FileMode.CreateNew fails if the file already exists.
            return new FcsWriterImpl(path, mode);
        }
    }
}
