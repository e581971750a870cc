using System.Collections.Generic;

namespace SELRODEX.Kaluza.Zip
{
    /// <summary>
    /// Describes a zip archive to write: the files to add, where they are and how. The library
    /// reports its progress and errors through <see cref="Print"/>: a "." per file written and one
    /// line per error.
    /// </summary>
    public class Archive
    {
        private readonly List<string> _Files = new List<string>();

        /// <summary>
        /// Gets or sets whether the files are compressed (deflated) or only stored.
        /// </summary>
        public bool Compress { get; set; }

        /// <summary>
        /// Gets or sets whether entries are named by the file name alone, without its folders.
        /// </summary>
        public bool JunkPathNames { get; set; }

        /// <summary>
        /// Gets or sets the folder that the file names are relative to.
        /// </summary>
        public string RootPath { get; set; }

        /// <summary>
        /// Gets or sets the path of the zip file to create or update.
        /// </summary>
        public string ZipPath { get; set; }

        public IList<string> Files
        {
            get { return _Files; }
        }

        public void AddFiles(IEnumerable<string> files)
        {
            _Files.AddRange(files);
        }

        public virtual void Print(string message)
        {
        }
    }
}
