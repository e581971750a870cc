using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Sheet.Output
{
    /// <summary>
    /// Renders sheets into a temporary XPS file, page by page with progress, and hands the file
    /// to the subclass, which prints it or converts it. One sheet is rendered as it is; several
    /// entries give one document of every sheet marked for output, in their output order.
    /// </summary>
    public abstract class BasePrintConstituent : ProgressConstituent
    {
        /// <summary>
        /// The page size used when the ticket names none: US Letter in device-independent units.
        /// </summary>
        private static readonly Size DefaultPageSize = new Size(UnitConverter.InchesToUnits(8.5), UnitConverter.InchesToUnits(11));

        private static string _TempXpsDirectory;

        private readonly AnalysisModel _Model;

        private readonly List<WorklistEntry> _Entries;

        /// <summary>
        /// True when the document holds the sheets of several entries; progress then names the
        /// document instead of a sheet.
        /// </summary>
        protected readonly bool _Optional;

        private CancelableXpsDocumentWriter _Writer;

        #region Object Construction

        protected BasePrintConstituent(AnalysisModel model, Model.Sheet sheet, string documentName)
            : base(true)
        {
            _Model = model;
            Sheet = sheet;
            DocumentName = documentName;
        }

        protected BasePrintConstituent(List<WorklistEntry> entries, string documentName, bool option)
            : base(true)
        {
            _Entries = entries;
            DocumentName = documentName;
            _Optional = option;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the sheet printed; null when the sheets of several entries are.
        /// </summary>
        protected Model.Sheet Sheet { get; private set; }

        /// <summary>
        /// Gets the name of the document: the job name, or the path of the output file.
        /// </summary>
        protected string DocumentName { get; private set; }

        /// <summary>
        /// Gets the document name without a folder.
        /// </summary>
        protected string ShortDocumentName
        {
            get
            {
                int separator = DocumentName.LastIndexOfAny(new[] { '\\', '/' });
                return separator < 0 ? DocumentName : DocumentName.Substring(separator + 1);
            }
        }

        /// <summary>
        /// Gets the temporary XPS file that the sheets were rendered to.
        /// </summary>
        protected string XpsDocumentFile { get; private set; }

        /// <summary>
        /// Gets or sets the ticket whose page size (and, when UseTicketOrientation is set, whose
        /// orientation) plot sheets are paginated with.
        /// </summary>
        protected PrintTicket Ticket { get; set; }

        protected bool UseTicketOrientation { get; set; }

        /// <summary>
        /// Gets or sets the folder of the temporary XPS files; it is made on first use, and
        /// setting null deletes it.
        /// </summary>
        public static string TempXpsDirectory
        {
            get
            {
                if (_TempXpsDirectory == null)
                {
                    _TempXpsDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                    Directory.CreateDirectory(_TempXpsDirectory);
                }
                return _TempXpsDirectory;
            }
            set
            {
                string previous = _TempXpsDirectory;
                if (value == null && previous != null)
                {
                    SafeExecute(() => Directory.Delete(previous, true));
                }
                _TempXpsDirectory = value;
            }
        }

        /// <summary>
        /// Gets the page sizes that a report sheet can take: those of the default printer.
        /// </summary>
        public static IEnumerable<PageMediaSize> ReportPageSizes
        {
            get
            {
                try
                {
                    using (var server = new LocalPrintServer())
                    using (PrintQueue queue = server.DefaultPrintQueue)
                    {
                        return queue == null
                            ? new List<PageMediaSize>()
                            : queue.GetPrintCapabilities().PageMediaSizeCapability.ToList();
                    }
                }
                catch (PrintSystemException)
                {
                    return new List<PageMediaSize>();
                }
            }
        }

        #endregion

        #region Abstract Members

        /// <summary>
        /// Sends the rendered XPS file on.
        /// </summary>
        protected abstract void OutputDocument();

        /// <summary>
        /// Gets the progress text for a page; page 0 stands for the document as a whole.
        /// </summary>
        protected abstract string ProgressMessage(int number);

        #endregion

        #region ProgressConstituent Members

        public override void DoWork()
        {
            ReportProgress(0);
            XpsDocumentFile = Path.Combine(TempXpsDirectory, Path.GetRandomFileName() + ".xps");
            // The recoverable PDF error keeps the file, which its Recover converts again.
            bool keepFile = false;
            try
            {
                bool canceled;
                using (var document = new XpsDocument(XpsDocumentFile, FileAccess.ReadWrite, CompressionOption.Maximum))
                {
                    XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(document);
                    SheetPaginator paginator = CreatePaginator();
                    try
                    {
                        using (_Writer = new CancelableXpsDocumentWriter(writer))
                        {
                            canceled = _Writer.Write(paginator);
                        }
                    }
                    finally
                    {
                        // The last page's plot views are released once it is written.
                        paginator.UnloadPages();
                    }
                    _Writer = null;
                }

                if (!canceled)
                {
                    OutputDocument();
                }
            }
            catch (PdfBatchRecoverableKaluzaException)
            {
                keepFile = true;
                throw;
            }
            finally
            {
                string file = XpsDocumentFile;
                if (!keepFile)
                {
                    SafeExecute(() => File.Delete(file));
                }
            }
            OnComplete();
        }

        public override void Cancel()
        {
            CancelableXpsDocumentWriter writer = _Writer;
            if (writer != null)
            {
                writer.Cancel();
            }
        }

        #endregion

        #region Pagination

        private SheetPaginator CreatePaginator()
        {
            if (_Entries == null)
            {
                return CreatePaginator(Sheet, FindEntry(_Model.Worklist, Sheet), _Model, false);
            }

            var combined = new SheetPaginator();
            foreach (WorklistEntry entry in _Entries)
            {
                foreach (Model.Sheet sheet in entry.Protocol.Sheets.Where(s => s.IsOutputToPdf))
                {
                    combined.Add(CreatePaginator(sheet, entry, entry.Analysis.Model, true), sheet.PdfNumber);
                }
            }
            return combined;
        }

        private SheetPaginator CreatePaginator(Model.Sheet sheet, WorklistEntry entry, AnalysisModel model, bool isComposite)
        {
            // A compared sheet is output as its active report sheet, as the sheet commands take it.
            var reportSheet = sheet is ComparedSheet ? (ReportSheet)(ComparedSheet)sheet : sheet as ReportSheet;
            if (reportSheet != null)
            {
                // A single sheet's paginator knows its page count; a composite's part does not.
                return isComposite ? new ReportPaginator(reportSheet, entry, model, ReportProgress, DocumentName, true)
                    : new ReportPaginator(reportSheet, entry, model, ReportProgress, DocumentName);
            }
            return new FlowPaginator((PlotSheet)sheet, entry, model, ReportProgress, TicketPageSize(), DocumentName, isComposite);
        }

        private Size TicketPageSize()
        {
            PageMediaSize media = Ticket == null ? null : Ticket.PageMediaSize;
            Size size = media != null && media.Width.HasValue && media.Height.HasValue
                ? new Size(media.Width.Value, media.Height.Value)
                : DefaultPageSize;
            if (UseTicketOrientation && Ticket.PageOrientation == System.Printing.PageOrientation.Landscape)
            {
                size = new Size(size.Height, size.Width);
            }
            return size;
        }

        private void ReportProgress(int pageNumber)
        {
            OnProgressUpdate(new ProgressDialogEventArgs
            {
                LeftText = ProgressMessage(pageNumber),
                RightText = string.Empty,
                IsIndeterminate = true,
                Trim = ProgressDialogTrim.Right,
            });
        }

        private static WorklistEntry FindEntry(IEnumerable<WorklistEntry> entries, Model.Sheet sheet)
        {
            foreach (WorklistEntry entry in entries)
            {
                if (ReferenceEquals(entry.Protocol.Sheets, sheet.SheetList))
                    return entry;
                WorklistEntry child = FindEntry(entry.Children, sheet);
                if (child != null)
                    return child;
            }
            return null;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Gets the page size of the default printer that matches the paper of a report sheet,
        /// either way round; a size of its own when the printer has none.
        /// </summary>
        public static PageMediaSize PrinterEquivalentPageMediaSize(ReportSheet sheet)
        {
            double width = UnitConverter.InchesToUnits(sheet.PageSize.Width);
            double height = UnitConverter.InchesToUnits(sheet.PageSize.Height);
            foreach (PageMediaSize size in ReportPageSizes)
            {
                if (!size.Width.HasValue || !size.Height.HasValue)
                    continue;
                if ((IsSameLength(size.Width.Value, width) && IsSameLength(size.Height.Value, height))
                    || (IsSameLength(size.Width.Value, height) && IsSameLength(size.Height.Value, width)))
                    return size;
            }
            return new PageMediaSize(width, height);
        }

        /// <summary>
        /// Lengths within one device-independent unit (1/96 inch) are the same paper.
        /// </summary>
        private static bool IsSameLength(double a, double b)
        {
            return Math.Abs(a - b) < 1.0;
        }

        /// <summary>
        /// Runs a clean-up step whose failure must not hide the result of the work.
        /// </summary>
        protected static void SafeExecute(Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.TraceWarning(string.Format(CultureInfo.InvariantCulture, "Print clean-up failed: {0}", exception.Message));
            }
        }

        #endregion
    }
}
