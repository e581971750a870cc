/*
 * Sends a sheet to a printer queue. ExecutePrint copies the caller's ticket and runs the job
 * through ProgressDialog, the base class renders the XPS file, and OutputDocument sets the ticket
 * on the queue and adds that file as a job.
 */
using System;
using System.Globalization;
using System.Printing;
using System.Windows.Xps;
using System.Windows.Xps.Serialization;
using SELRODEX.Kaluza.Model;
using Pair = System.Collections.Generic.KeyValuePair<SELRODEX.Kaluza.Model.AnalysisModel, SELRODEX.Kaluza.Model.Sheet>;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Sheet.Output
{
  public class PrintConstituent : BasePrintConstituent
  {
    private static readonly string _SheetProgress = Properties.Resources.Sheet_Print_Progress;
    private static readonly string _PageProgress = Properties.Resources.Sheet_Print_ProgressStatus;
    private readonly PrintQueue PrintQueue;

    /// <summary>
    /// Print the items enumerated by the given pages-enum to the given queue with the given job name
    /// </summary>
    public static void ExecutePrint(AnalysisModel model, Model.Sheet sheet, PrintQueue printQueue, PrintTicket printTicket,
      string documentName)
    {
      // PrintTicket.Clone makes a copy, so later changes to the caller's ticket do not reach this
      // job. A null ticket is passed through and rejected by the constructor.
      ProgressDialog.DoWork(new PrintConstituent(model, sheet, printQueue, (printTicket != null) ? printTicket.Clone() : null, documentName));
    }

    private PrintConstituent(AnalysisModel model, Model.Sheet sheet, PrintQueue printQueue, PrintTicket printTicket, string documentName)
      : base(model, sheet, documentName)
    {
      if (printQueue == null)
        throw new ArgumentNullException("printQueue");
      if (printTicket == null)
        throw new ArgumentNullException("printTicket");

      PrintQueue = printQueue;
      Ticket = printTicket;
      UseTicketOrientation = true;      
    }

    protected override void OutputDocument()
    {
      // The ticket is set on the queue before AddJob so the job uses it.
      PrintQueue.UserPrintTicket = Ticket;
      PrintQueue.AddJob(ShortDocumentName, XpsDocumentFile, false);
    }

    protected override string ProgressMessage(int number)
    {
      // A number of 0 selects the message without a page number.
      if (number != 0)
        return string.Format(CultureInfo.CurrentCulture, _PageProgress, Sheet.Name, number);
      return string.Format(CultureInfo.CurrentCulture, _SheetProgress, Sheet.Name);
    }
  }
}
