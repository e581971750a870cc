// Stand-in for the DevExpress reporting library (XtraReports), which no registry serves: only the
// members that the audit report calls. It holds a report's settings, parameters and data source,
// and "creates the document" by raising BeforePrint; it lays out and renders nothing.
namespace DevExpress.XtraReports.UI
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Printing;
    using DevExpress.XtraPrinting;

    public enum ReportUnit
    {
        HundredthsOfAnInch
    }

    public static class ReportUnitExtensions
    {
        /// <summary>Dots per inch of one report unit.</summary>
        public static float ToDpi(this ReportUnit unit)
        {
            return 100f;
        }
    }

    public class Parameter
    {
        public string Name { get; set; }

        public object Value { get; set; }
    }

    public class ParameterCollection : List<Parameter>
    {
        /// <summary>The parameter of that name, or null.</summary>
        public Parameter this[string name]
        {
            get { return Find(p => p.Name == name); }
        }
    }

    public class XtraReport : IDisposable
    {
        public XtraReport()
        {
            ExportOptions = new ExportOptions();
            PrintingSystem = new PrintingSystemBase();
            Parameters = new ParameterCollection();
            Margins = new Margins(100, 100, 100, 100);
            PaperKind = PaperKind.Letter;
            ReportUnit = ReportUnit.HundredthsOfAnInch;
        }

        public event PrintEventHandler BeforePrint;

        public ExportOptions ExportOptions { get; private set; }

        public PrintingSystemBase PrintingSystem { get; private set; }

        public ParameterCollection Parameters { get; private set; }

        public object DataSource { get; set; }

        public Margins Margins { get; set; }

        public PaperKind PaperKind { get; set; }

        public bool Landscape { get; set; }

        public Size PageSize { get; set; }

        public ReportUnit ReportUnit { get; set; }

        /// <summary>Raises BeforePrint, so that the report fills its parameters and data source.</summary>
        public void CreateDocument()
        {
            var handler = BeforePrint;
            if (handler != null)
            {
                handler(this, new PrintEventArgs());
            }
        }

        public void Dispose()
        {
            BeforePrint = null;
        }
    }

    /// <summary>Shows a report's preview: here it only creates the document; no window opens.</summary>
    public class ReportPrintTool
    {
        private readonly XtraReport _Report;

        public ReportPrintTool(XtraReport report)
        {
            _Report = report;
            PreviewForm = new DevExpress.XtraPrinting.Preview.PrintPreviewFormEx();
        }

        public PrintingSystemBase PrintingSystem
        {
            get { return _Report.PrintingSystem; }
        }

        public DevExpress.XtraPrinting.Preview.PrintPreviewFormEx PreviewForm { get; private set; }

        public void ShowPreviewDialog()
        {
            _Report.CreateDocument();
        }
    }
}
