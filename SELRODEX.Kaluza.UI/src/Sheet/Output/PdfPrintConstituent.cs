/*
 * Makes a PDF by letting the base class render the sheet or worklist entries to an XPS file, then
 * converting that file with NOPackage. Both ExecutePrint overloads run the work through
 * ProgressDialog. The static constructor sets up the library before any member of the class is
 * used. ConvertXpsToPdf first checks that the target can be opened for writing, then reads the
 * package, exports it and destroys the package in a finally block.
 */
using System;
using System.Globalization;
using System.Printing;
using System.Windows.Xps.Serialization;
using System.Windows.Xps;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;
using DravoTia;
using System.Collections.Generic;
using Microsoft.Win32.SafeHandles;

namespace SELRODEX.Kaluza.UI.Sheet.Output
{
  public class PdfPrintConstituent : BasePrintConstituent
  {
    /// <summary>
    /// The sheet message takes a name; the page message takes a name and a page number.
    /// </summary>
    private static readonly string _SheetProgress = Resources.Sheet_ExportToPdf_Progress;
    private static readonly string _PageProgress = Resources.Sheet_ExportToPdf_ProgressStatus;

    /// <summary>
    /// Print the model/sheet pair to the specified pdf file.
    /// </summary>
    public static void ExecutePrint(AnalysisModel model, Model.Sheet sheet, string outputPdfPath)
    {
      ProgressDialog.DoWork(new PdfPrintConstituent(model, sheet, outputPdfPath));
    }

    /// <summary>
    /// Print the worklist entry series of flow sheets to the specified pdf file.
    /// </summary>
    public static void ExecutePrint(List<WorklistEntry> entries, string outputPdfPath, bool option)
    {
      ProgressDialog.DoWork(new PdfPrintConstituent(entries, outputPdfPath, option));
    }

    /// <summary>
    /// Runs once, before the first use of the class, so the library is set up before any
    /// conversion.
    /// </summary>
    static PdfPrintConstituent()
    {
      NOLibrary.Initialize("DRAVOTIA-LICENSE-KEY");
    }

    private PdfPrintConstituent(AnalysisModel model, Model.Sheet sheet, string documentName)
      : base(model, sheet, documentName)
    {
      // A default ticket is used because no printer is involved.
      Ticket = new PrintTicket();
    }

    private PdfPrintConstituent(List<WorklistEntry> entries, string documentName, bool option) : base (entries, documentName,option)
    {
      Ticket = new PrintTicket();
    }

    /// <summary>
    /// DocumentName holds the PDF path that was passed to ExecutePrint.
    /// </summary>
    protected override void OutputDocument()
    {
      ConvertXpsToPdf(XpsDocumentFile, DocumentName);
    }

    protected override string ProgressMessage(int number)
    {
      // A number of 0 selects the sheet message with no page. When _Optional is set, the label
      // uses DocumentName instead of Sheet.Name.
      if (_Optional)
      {
        if (number != 0)
          return string.Format(CultureInfo.CurrentCulture, _PageProgress, DocumentName, number);
        return string.Format(CultureInfo.CurrentCulture, _SheetProgress, DocumentName);
      }
      else
      {
        if (number != 0)
          return string.Format(CultureInfo.CurrentCulture, _PageProgress, Sheet.Name, number);
        return string.Format(CultureInfo.CurrentCulture, _SheetProgress, Sheet.Name); 
      }
    }

    /// <summary>
    /// Convert the specified xps document to the specified pdf document.
    /// </summary>
    public static void ConvertXpsToPdf(string xpsPath, string pdfPath)
    {
      // Empty strings are rejected with ArgumentNullException, the same as null.
      if (String.IsNullOrEmpty(xpsPath))
        throw new ArgumentNullException("xpsPath");
      if (String.IsNullOrEmpty(pdfPath))
        throw new ArgumentNullException("pdfPath");

      NOProgressReporter nOProgressReporter;
      // Checked before the package is read, so a blocked target fails before any conversion work
      // is done.
      TestWriteOutputFile(xpsPath, pdfPath);
      var package = NOPackage.readPackageFromFile(xpsPath);
      try
      {
        nOProgressReporter = new NOProgressReporter();
        package.exportToPDF(pdfPath, nOProgressReporter);
      }
      catch (NOException err)
      {
        // The library's error code is mapped to a message, and the original exception is kept as
        // the inner exception.
        throw new KaluzaException(SheetMessages.DravotiaErrorMessage((int)err.mError), err);
      }
      finally
      {
        // In finally, so the package is destroyed whether the export succeeds or throws.
        SafeExecute(() => NOPackage.destroyPackage(ref package));
      }
    }

    /// <summary>
    /// Tests if the file can be opened for writing. Throws appropriate exceptions if it fails.
    /// </summary>
    /// <param name="xpsPath">path to the xps that was generated</param>
    /// <param name="pdfPath">path to the pdf being generated</param>
    private static void TestWriteOutputFile(string xpsPath, string pdfPath)
    {
      int error;
      // Only a probe: the file is opened with no sharing and closed again straight away.
      SafeFileHandle handle = NativeMethods.CreateFile(pdfPath, 0xC0000000u, NativeMethods.FILE_SHARE_NONE, IntPtr.Zero, 2u, 0u, IntPtr.Zero, out error);

      if (handle.IsInvalid)
      {
        KaluzaMessage kaluzaError = SheetMessages.Win32Message(error, pdfPath);
        // These three codes give a recoverable exception that carries both paths; any other code
        // gives a plain KaluzaException.
        if (error == 32 || error == NativeMethods.ERROR_FILE_NOT_FOUND || error == NativeMethods.ERROR_PATH_NOT_FOUND)
          throw new PdfBatchRecoverableKaluzaException(kaluzaError, xpsPath, pdfPath);
        else
          throw new KaluzaException(kaluzaError);
      }

      handle.Close();
    }
  }
}
