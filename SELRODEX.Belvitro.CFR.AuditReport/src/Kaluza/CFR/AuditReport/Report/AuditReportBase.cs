/*
 * Base report for audit records. Initialize copies the records, query criteria, timezone text and
 * title from a context object and subscribes to the printing system's margin and page-setting
 * events. The BeforePrint handler, wired in the constructor, copies those values into named report
 * parameters and binds the records as the data source. When margins or page settings change in the
 * preview, they are copied back onto the report and the document is rebuilt.
 */
namespace SELRODEX.Kaluza.CFR.AuditReport.Report {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Printing;
    using System.Text;

    using DevExpress.DocumentView;
    using DevExpress.XtraPrinting;
    using DevExpress.XtraReports.UI;

    using SELRODEX.Kaluza.CFR.AuditTrail;
    using System.Collections;

    internal class AuditReportBase : XtraReport {

        private const string ParamReportGeneratedTimestamp = "paramReportGeneratedTimestamp";

        private const string ParamUser = "paramUser";

        private const string ParamTimeRange = "paramTimeRange";

        protected AuditReportQueryCriteria QueryCriteria { get; set; }

        protected IList<IPresentableAuditRecord> AuditRecords { get; set; }

        private const string ParamTimezone = "paramTimezone";

        private const string ParamReportTiltle = "paramReportTitle";
 
        protected string TimezoneDescription { get; set; }

        protected string ReportTitle { get; set; }

        /// <summary>
        /// Adds the parameters that OnReportBeforePrint fills, and runs it before each print.
        /// </summary>
        public AuditReportBase()
        {
            // OnReportBeforePrint indexes Parameters by these names, so every name it uses has to
            // be registered here first.
            foreach (string name in new[] { ParamReportGeneratedTimestamp, ParamUser, ParamTimeRange, ParamTimezone, ParamReportTiltle })
            {
                Parameters.Add(new Parameter { Name = name });
            }

            BeforePrint += OnReportBeforePrint;
        }

        public void Initialize(AuditReportContextEventArgs context)
        {
            // The handlers go on this report's own PrintingSystem, so margin and page changes made
            // in its preview flow back into the report layout.
            PrintingSystem.AfterMarginsChange += PrintingSystem_AfterMarginsChange;
            PrintingSystem.PageSettingsChanged += PrintingSystem_PageSettingsChanged;

            // These must be set before the document is built, because OnReportBeforePrint reads
            // all four when it fills the parameters and sets the data source.
            QueryCriteria = context.QueryCriteria;
            AuditRecords = context.AuditRecords;
            TimezoneDescription = context.TimezoneDescription;
            ReportTitle = context.ReportTitle;
        }

        protected void OnReportBeforePrint(object sender, System.Drawing.Printing.PrintEventArgs e) {
            // The subclass layout hook runs before any parameter value or the data source is set.
            AdjustControls();

            // The timestamp is taken at each build, so every rebuild after a margin or page change
            // shows a new generation time.
            Parameters[ParamReportGeneratedTimestamp].Value = DateTime.Now;
            Parameters[ParamTimezone].Value = TimezoneDescription;
            Parameters[ParamReportTiltle].Value = ReportTitle;

            // With no criteria, the user and time-range parameters keep whatever value they
            // already hold.
            if (QueryCriteria != null)
            {
                Parameters[ParamUser].Value = QueryCriteria.UserDescription;
                Parameters[ParamTimeRange].Value = QueryCriteria.TimeRangeDescription;
            }

            DataSource = AuditRecords;
        }

        private void PrintingSystem_AfterMarginsChange(object sender, MarginsChangeEventArgs e)
        {
            int commandValue = Convert.ToInt32(Math.Round((double)e.Value));
            // Only a left change, a right change or all four sides at once rebuild the document; a
            // top-only or bottom-only change falls to the default branch and is ignored.
            switch (e.Side)
            {
                case MarginSide.Left:
                    Margins = new Margins((int)e.Value, Margins.Right, Margins.Top, Margins.Bottom);
                    CreateDocument();
                    break;
                case MarginSide.Right:
                    Margins = new Margins(Margins.Left, (int)e.Value, Margins.Top, Margins.Bottom);
                    CreateDocument();
                    break;
                // For the combined-flags case, all margins are taken from the sender's page
                // settings rather than from the event value.
                case MarginSide.Left | MarginSide.Top | MarginSide.Right | MarginSide.Bottom:
                    PrintingSystemBase printingSystem = sender as PrintingSystemBase;
                    Margins = printingSystem.PageSettings.Margins;
                    CreateDocument();
                    break;
                default:
                    break;
            }
        }

        void PrintingSystem_PageSettingsChanged(object sender, EventArgs e)
        {
            PrintingSystemBase printingSystem = sender as PrintingSystemBase;
            PaperKind = printingSystem.PageSettings.PaperKind;
            Landscape = printingSystem.PageSettings.Landscape;
            // Custom paper has no predefined size, so the size is converted from 300 dpi into the
            // report unit's dpi; for example, 2550 x 3300 becomes 850 x 1100 with a 100 dpi unit.
            if (PaperKind == System.Drawing.Printing.PaperKind.Custom)
            {
                SizeF pageSize = ((IPageSettings)printingSystem.PageSettings).PageSize;
                SizeF size = GraphicsUnitConverter.Convert(pageSize, 300, ReportUnit.ToDpi());
                PageSize = size.ToSize();
            }
            Margins = printingSystem.PageSettings.Margins;
            // Rebuilding raises BeforePrint again, so parameters are refilled for the new layout.
            CreateDocument();
        }

        protected virtual void AdjustControls() { }
    }
}
