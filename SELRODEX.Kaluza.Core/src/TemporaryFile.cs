using System;
using System.IO;

namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// A file in the temporary folder, open for reading and writing; it is deleted on Dispose.
    /// </summary>
    public sealed class TemporaryFile : IDisposable
    {
        private TemporaryFile(string name)
        {
            Name = name;
            Stream = new FileStream(name, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
        }

        public string Name { get; private set; }

        public FileStream Stream { get; private set; }

        public static TemporaryFile Open()
        {
            return new TemporaryFile(Path.GetTempFileName());
        }

        /// <summary>
        /// Closes the stream; the file stays until Dispose, so it can be read by name.
        /// </summary>
        public void Close()
        {
            Stream.Close();
        }

        public void Dispose()
        {
            Stream.Dispose();
            File.Delete(Name);
        }
    }
}
