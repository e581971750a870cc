/*
 * Pairs a left and a right sheet by ID and holds two report sheets. ActiveSheetIndex starts at
 * zero and chooses which one the explicit cast to ReportSheet returns.
 */
namespace SELRODEX.Kaluza.Model
{
  public class ComparedSheet : Sheet
  {
    public int LeftSheetId
    {
      get;
      set;
    }
    public int RightSheetId
    {
      get;
      set;
    }
    public int ActiveSheetIndex
    {
      get;
      set;
    }

    public ReportSheet[] ReportSheets = new ReportSheet[2];

    internal ComparedSheet(SheetList collection, int id, string name, int leftSheetId, int rightSheetId)
      : base(collection, id, name)
    {
      ActiveSheetIndex = 0;
      LeftSheetId = leftSheetId;
      RightSheetId = rightSheetId;
      Zoom = 50;
    }

    private ReportSheet GetActiveReportSheet()
    {
      return ReportSheets[ActiveSheetIndex];
    }

    /// <summary>
    /// Array slots begin as null, so the cast returns null until a slot is filled; an index other
    /// than 0 or 1 throws IndexOutOfRangeException.
    /// </summary>
    public static explicit operator ReportSheet(ComparedSheet sheet)
    {
      ReportSheet reportSheet = sheet.GetActiveReportSheet();
      return reportSheet;
    }

    public override void Accept(ISheetVisitor visitor)
    {
      visitor.Visit(this);
    }
  }
}
