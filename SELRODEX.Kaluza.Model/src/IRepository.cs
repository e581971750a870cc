namespace SELRODEX.Kaluza.Model
{
    using System.Collections.Generic;

    /// <summary>
    /// Where the model loads its worklist entries from and stores them to.
    /// </summary>
    public interface IRepository
    {
        RepositorySession PrepareImport(IEnumerable<string> files);
        RepositorySession PrepareLoad(IEnumerable<string> files);
        RepositorySession PrepareSave(IEnumerable<WorklistEntry> entries, string path, StorageMode mode);
        Analysis Retrieve(string path);
        void Store(IEnumerable<WorklistEntry> entries, string path, StorageMode mode);
    }
}
