/*
 * Paginates a report sheet into ReportPrintCanvas pages. The page count is the highest item Page
 * plus one, or 1 for an empty sheet. In composite mode, _compositepagenum walks through this
 * sheet's own pages separately from the overall page number, and _SheetEnded is set when the last
 * page has been produced.
 */
using System;
using System.Linq;
using System.Windows;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Output
{
  public class ReportPaginator : SheetPaginator
  {
    private readonly ReportSheet _Sheet;

    public ReportPaginator(ReportSheet sheet, WorklistEntry entry, AnalysisModel model, Action<int> getPageCallback, string documentName)
      : base(sheet, entry, model, getPageCallback, new Size(sheet.PageSize.Width.InchesToUnits(), sheet.PageSize.Height.InchesToUnits()), documentName, false)
    {
      _Sheet = sheet;
      // Example: items on pages 0, 0 and 2 give a page count of 3.
      PageCountProtected = (sheet.FirstNode == null) ? 1 : sheet.Max(a => a.Item.Page) + 1;
      IsPageCountValidProtected = true;
    }

    public ReportPaginator(ReportSheet sheet, WorklistEntry entry, AnalysisModel model, Action<int> getPageCallback, string documentName, bool isComposite)
      : base(sheet, entry, model, getPageCallback, new Size(sheet.PageSize.Width.InchesToUnits(), sheet.PageSize.Height.InchesToUnits()), documentName, isComposite)
    {
      _Sheet = sheet;
      PageCountProtected = (sheet.FirstNode == null) ? 1 : sheet.Max(a => a.Item.Page) + 1;
      IsPageCountValidProtected = false;
    }

    protected override PrintCanvas GetPrintCanvas(int pageNumber)
    {
      var canvas = new ReportPrintCanvas(_Sheet, WorklistEntry, Model, PageSize, _IsComposite);
      if (_IsComposite)
      {
        canvas.Load(_compositepagenum, PageCount, pageNumber);
        // With PageCount 3, counter values 0 and 1 are incremented with _SheetEnded false; at 2
        // the counter stays and _SheetEnded becomes true.
        if (_compositepagenum < (PageCount -1))
        {
          _SheetEnded = false;
          _compositepagenum++;
        }
        else
        {
          _SheetEnded = true;
        }
      }
      else
      {
        canvas.Load(pageNumber, PageCount, pageNumber);
      }
      return canvas;
    }
  }
}
