/*
 * Gathers the files behind one drop or open request and wraps the repository session that reads
 * them. Construction expands directories into their files and asks the repository to prepare
 * either an import or a load. It then drops from the file list every path the session reported a
 * message for. ExecuteLoad runs the session once, with a progress dialog for large inputs, and a
 * second run throws. The error properties merge local messages with the session's, and the
 * instance owns the session and disposes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Worklist
{
    public class FileContents : IDisposable
    {
        #region Public Constructors

        public FileContents(string name, IRepository repository, bool isImportOnly)
        {
            if (string.IsNullOrEmpty(name))
            {
                // An empty name is rejected with the same exception type as null.
                throw new ArgumentNullException("name");
            }

            if (repository == null)
            {
                throw new ArgumentNullException("repository");
            }

            List<string> names = new List<string>();
            names.Add(name);
            Initialize(names, repository, isImportOnly);
        }

        public FileContents(IEnumerable<string> names, IRepository repository, bool isImportOnly)
        {
            if (names == null)
            {
                throw new ArgumentNullException("names");
            }

            if (repository == null)
            {
                throw new ArgumentNullException("repository");
            }

            // Null or empty entries inside the sequence are skipped rather than rejected.
            Initialize(names, repository, isImportOnly);
        }
        #endregion

        #region Private Methods

        private void Initialize(IEnumerable<string> names, IRepository repository, bool isImportOnly)
        {
            _UniqueID = Guid.NewGuid();
            _FileNames = new List<string>();

            foreach (string name in names)
            {
                if (!string.IsNullOrEmpty(name))
                {
                    // A directory contributes only the files directly inside it, since
                    // Directory.GetFiles with just a path does not search subfolders; the
                    // directory entry itself is never added.
                    if (Directory.Exists(name))
                    {
                        IList<string> directoryFiles = null;

                        // Each failure to list the directory becomes a local message instead of an
                        // exception; _LocalMessages is filled by its field initializer, which runs
                        // before this constructor code.
                        try
                        {
                            directoryFiles = Directory.GetFiles(name);
                        }
                        catch (ArgumentNullException)
                        {
                            _LocalMessages.Add(WorklistMessages.DirectoryErrorMessage(name));
                        }
                        catch (ArgumentException)
                        {
                            _LocalMessages.Add(WorklistMessages.DirectoryErrorMessage(name));
                        }
                        catch (IOException)
                        {
                            _LocalMessages.Add(WorklistMessages.DirectoryErrorMessage(name));
                        }
                        catch (UnauthorizedAccessException)
                        {
                            _LocalMessages.Add(WorklistMessages.DirectoryErrorMessage(name));
                        }

                        if (directoryFiles != null && directoryFiles.Count > 0)
                        {
                            _FileNames.AddRange(directoryFiles);
                        }
                    }
                    else
                    {
                        // Any other non-empty name is passed on as it stands, whether or not such
                        // a file exists.
                        _FileNames.Add(name);
                    }
                }
            }

            if (isImportOnly)
            {
                _Session = repository.PrepareImport(_FileNames);
            }
            else
            {
                _Session = repository.PrepareLoad(_FileNames);
            }

            // Paths the session reported during preparation are removed, so FileNames lists only
            // files still expected to load: names a, b and c with a message for b leave a and c.
            foreach (ModelMessage message in _Session.Messages)
            {
                _FileNames.Remove(message.Path);
            }
        }

        public void ExecuteLoad()
        {
            // Sessions of more than 5,000,000 bytes run Load through the progress dialog; smaller
            // ones run it directly on the calling thread.
            if (Session.TotalBytes > RepositoryProgressDialogThreshold)
            {
                ProgressDialog.DoWork(new RepositoryProgressDialogConstituent(Session, () => { Load(); }));
            }
            else
            {
                Load();
            }
        }

        private void Load()
        {
            // A session runs only once; a second ExecuteLoad throws here.
            if (IsExecuted)
            {
                throw new InvalidOperationException("Session.Execute has already been called");
            }

            _Session.Execute();

            // Execution can report further failing files, which are removed the same way as after
            // preparation.
            foreach (ModelMessage message in _Session.Messages)
            {
                _FileNames.Remove(message.Path);
            }

            IsExecuted = true;
        }
        #endregion

        #region Public Properties

        public bool IsLoaded
        {
            get { return IsExecuted; }
        }

        public RepositorySession Session
        {
            get { return _Session; }
        }

        public IEnumerable<string> ErrorFileNames
        {
            get
            {
                // Each message maps to its file name or path, other message kinds to an empty
                // string, and Distinct keeps one entry per name.
                return ErrorMessages.Select(m =>
                {
                    WorklistMessage workListMessage = m as WorklistMessage;
                    if (workListMessage != null)
                    {
                        return workListMessage.FileName;
                    }
                    ModelMessage modelMessage = m as ModelMessage;
                    if (modelMessage != null)
                    {
                        return modelMessage.Path;
                    }
                    return string.Empty;
                }).Distinct();
            }
        }

        public IList<KaluzaMessage> ErrorMessages
        {
            get
            {
                // A new list is built on every read, local messages first and then the session's,
                // so changes to it reach neither source.
                List<KaluzaMessage> messages = new List<KaluzaMessage>();
                foreach (WorklistMessage message in _LocalMessages)
                {
                    messages.Add(message);
                }

                foreach (ModelMessage message in _Session.Messages)
                {
                    messages.Add(message);
                }

                return messages;
            }
        }

        public IList<string> FileNames
        {
            get { return _FileNames; }
        }

        public Model.Worklist Worklist
        {
            get { return _Session.Analysis.Worklist; }
        }

        public Guid UniqueID
        {
            get { return _UniqueID; }
        }
        #endregion

        #region Other Instance Methods
        public bool IsCompensationContentType() 
        
        {
            // True only when the analysis holds exactly one entry and that entry is compensation
            // content.
            return Session.Analysis.Worklist.Count == 1 && Session.Analysis.Worklist[0].ContentType == ContentType.Compensation;
        }

        public void MarkCompensationFilesAsErrors()
        {
            // Walking backwards keeps RemoveAt from shifting entries not yet visited, and
            // inserting each message at index 0 leaves them in worklist order: compensation
            // entries at 0 and 2 give the message for 0, then the one for 2, ahead of older
            // messages.
            for (int i = Session.Analysis.Worklist.Count - 1; i >= 0; i--)
            {
                WorklistEntry entry = Session.Analysis.Worklist[i];
                if (
                    !string.IsNullOrEmpty(entry.FileName)            &&
                    entry.ContentType == ContentType.Compensation
                    )
                {
                    _LocalMessages.Insert(0, WorklistMessages.OpenCompensationErrorMessage(entry.FileName));
                    _FileNames.Remove(entry.FileName);
                    Session.Analysis.Worklist.RemoveAt(i);
                }
            }
        }
        #endregion

        #region IDisposable Members

        ~FileContents() // destructor
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);

            // instruct the garbage collector that the object has already been
            // cleaned up and that it does not have to bother invoking the finalizer
            GC.SuppressFinalize(this);
        }

        // called by the garbage collector if the object is not already disposed.
        // or by the Dispose() method
        protected virtual void Dispose(bool disposing)
        {
            // Explicit cleanup.
            if (disposing)
            {
                // Only an explicit Dispose releases the session; afterwards members that read
                // _Session, such as Worklist, fail with a NullReferenceException.
                if (_Session != null)
                {
                    _Session.Dispose();
                    _Session = null;
                }
            }

            // Implicit cleanup.
            _FileNames = null;
            _UniqueID = Guid.Empty;
        }
        #endregion

        #region Private Instance Fields

        private const int RepositoryProgressDialogThreshold = 5000000;

        /// <summary>
        /// Set by Load after a successful run and read by IsLoaded; it stays false if Execute
        /// throws.
        /// </summary>
        private bool IsExecuted;
        private RepositorySession _Session;
        private List<WorklistMessage> _LocalMessages = new List<WorklistMessage>();
        private List<string> _FileNames;
        private Guid _UniqueID;
        #endregion
    }
}
