/*
 * Adapts an AnalysisModel to IRepository by building RepositorySession objects for import, load
 * and save, and wraps load and save in one-call Retrieve and Store methods. Each of those runs the
 * session only when preparing it raised no messages. Any messages present afterwards become a
 * KaluzaException, and the session is disposed when the call ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model {
  internal sealed class FileSystemRepository : IRepository {
    private AnalysisModel _Model;

    public FileSystemRepository(AnalysisModel model) {
      if (model==null) {
        throw new ArgumentNullException("model");
      }
      _Model=model;
    }

    /// <summary>
    /// Import and load build the same session type and differ only in the boolean flag passed to
    /// it.
    /// </summary>
    public RepositorySession PrepareImport(IEnumerable<string> files) {
      return new RepositorySession(_Model,true,files);
    }

    public RepositorySession PrepareLoad(IEnumerable<string> files) {
      return new RepositorySession(_Model,false,files);
    }

    public RepositorySession PrepareSave(IEnumerable<WorklistEntry> entries,string path,StorageMode mode) {
      return new RepositorySession(_Model,entries,path,mode);
    }

    public Analysis Retrieve(string path) {
      using (var session = PrepareLoad(new[] {path})) {
        if (!session.Messages.Any()) {
          session.Execute();
        }
        if (session.Messages.Any()) {
          throw new KaluzaException(session.Messages.Cast<KaluzaMessage>());
        }
        // Detach is called inside the using block, before the session is disposed.
        return session.Detach();
      }
    }

    public void Store(IEnumerable<WorklistEntry> entries,string path,StorageMode mode) {
      using (var session = PrepareSave(entries,path,mode)) {
        if (!session.Messages.Any()) {
          session.Execute();
        }
        if (session.Messages.Any()) {
          throw new KaluzaException(session.Messages.Cast<KaluzaMessage>());
        }
      }
    }
  }
}
