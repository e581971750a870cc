/*
 * Opens a print preview for an audit report. The category picks the report subclass, the export
 * options are narrowed and given the title as the default file name, and the context is loaded
 * through Initialize. The preview window is then shown with a fixed look and many commands hidden.
 * The report is disposed once the modal preview closes or anything fails. Only the User and
 * Protocol categories are handled; any other category raises NotImplementedException, which is
 * rethrown to the caller.
 */
namespace SELRODEX.Kaluza.CFR.AuditReport.Report {
    using System;

    using DevExpress.XtraPrinting;
    using DevExpress.XtraReports.UI;
    using DevExpress.XtraPrinting.Preview;
    using DevExpress.LookAndFeel;


    using System.Windows.Forms;
    using DevExpress.XtraBars;
    
    internal class DevExpressAuditReporting : IAuditReporting {

        public void ExportPreviewForAuditReport(AuditReportCategory reportCategory, AuditReportContextEventArgs reportingContext) {
            AuditReportBase report = null;

            try {
                report = GenerateReporting(reportCategory);
                report.ExportOptions.PrintPreview.DefaultFileName = reportingContext.ReportTitle;
                CustomizeExportOption(report.ExportOptions);
                // Initialize runs before the preview builds the document, because the BeforePrint
                // handler reads the context it stores.
                report.Initialize(reportingContext);
                var printTool = new ReportPrintTool(report);
                CustomizeForReportPreview(printTool);

                // The dialog is modal, so control returns here only after the window closes, and
                // the finally block then disposes the report.
                printTool.ShowPreviewDialog();
            } catch (NotImplementedException) {
                throw;
            } catch (Exception) {
            } finally {
                // The null check covers a failure inside GenerateReporting, when no report was
                // created.
                if (report != null) {
                    report.Dispose();
                }
            }
        }

        private AuditReportBase GenerateReporting(AuditReportCategory reportCategory) {
            switch (reportCategory) {
                case AuditReportCategory.User:
                    return new UserManagementAuditReport();
                case AuditReportCategory.Protocol:
                    return new ProtocolAuditReport();
                default:
                    throw new NotImplementedException("New AuditReportCategory is supported and needs to update the code.");
            }
        }

        #region Customizations for report preview
        private void CustomizeForReportPreview(ReportPrintTool printTool) {
            CustomizeCommandsVisibility(printTool.PrintingSystem);

            CustomizePreviewForm(printTool.PreviewForm);

            CustomizePrintBarManager(printTool.PreviewForm.PrintBarManager);
        }

        /// <summary>Customize the appearance, default behavior when show print preview window.</summary>
        private void CustomizePreviewForm(PrintPreviewFormEx previewForm) {
            // With state saving off and the window maximized, each preview opens full screen,
            // however the last one was left.
            previewForm.SaveState = false;
            previewForm.StartPosition = FormStartPosition.Manual;
            previewForm.WindowState = FormWindowState.Maximized;
            // The default look and feel has to be turned off, or the named skin would not take
            // effect.
            previewForm.LookAndFeel.UseDefaultLookAndFeel = false;
            previewForm.LookAndFeel.SkinName = "Office 2010 Black";
        }

        /// <summary>Remove some commands from report preview window.</summary>
        private void CustomizeCommandsVisibility(PrintingSystemBase printingSystem) {
            var commands = new PrintingSystemCommand[]  {
                PrintingSystemCommand.Open, 
                PrintingSystemCommand.SetupPage, 
                PrintingSystemCommand.FileMenu,
                PrintingSystemCommand.Scale,
                PrintingSystemCommand.ScaleToFit, 
                PrintingSystemCommand.Background,
                PrintingSystemCommand.WatermarkText,
                PrintingSystemCommand.ViewMenu,
                PrintingSystemCommand.PageOptions, 
                PrintingSystemCommand.MultiplePages, 
                PrintingSystemCommand.ZoomMenu,
                PrintingSystemCommand.FitToPage,
                PrintingSystemCommand.ZoomOut,
                PrintingSystemCommand.Zoom,
                PrintingSystemCommand.ZoomIn, 
                PrintingSystemCommand.ZoomToPageWidth,
                PrintingSystemCommand.ZoomToTextWidth,
                PrintingSystemCommand.Print, 
                PrintingSystemCommand.PrintDirect
            };

            // CommandVisibility.None hides these commands from both the menus and the toolbars,
            // which removes printing, page setup, zoom and file opening from the preview.
            printingSystem.SetCommandVisibility(commands, CommandVisibility.None);
        }

        /// <summary>Customize the appearance, default behavior of report preview window.</summary>
        private void CustomizePrintBarManager(global::DevExpress.XtraPrinting.Preview.PrintBarManager printBarManager) {
            // These flags lock the toolbar layout so bars cannot be rearranged, customized or
            // hidden, and the main menu is hidden.
            printBarManager.AllowCustomization = false;
            printBarManager.AllowMoveBarOnToolbar = false;
            printBarManager.AllowShowToolbarsPopup = false;
            printBarManager.AllowQuickCustomization = false; 
            printBarManager.DockingEnabled = true;
            printBarManager.MainMenu.Visible = false;

            // The preview bar fills its whole row and shows no drag border and no quick-customize
            // button.
            printBarManager.PreviewBar.OptionsBar.UseWholeRow = true;
            printBarManager.PreviewBar.OptionsBar.DisableCustomization = true;
            printBarManager.PreviewBar.OptionsBar.DrawDragBorder = false;
            printBarManager.PreviewBar.OptionsBar.AllowQuickCustomization = false;   
        }
        #endregion

        #region Export customizations
        private static void CustomizeExportOption(ExportOptions exportOptions) {
            var options = new ExportOptionKind[] {
                ExportOptionKind.Excel_AllowAdjustedColumnWidth,
                ExportOptionKind.Excel_ExportMode,
                ExportOptionKind.Excel_FitToPrintedPageWidth,
                ExportOptionKind.Excel_ShowGridLines,
                ExportOptionKind.HtmlDocument_ExportMode,
                ExportOptionKind.HtmlDocument_RemoveSecondarySymbols,
                ExportOptionKind.HtmlDocument_TitleFormat,
                ExportOptionKind.Image_ExportMode,
                ExportOptionKind.Mht_ExportMode,
                ExportOptionKind.Mht_TitleFormat,
                ExportOptionKind.PlainText_ExportMode,
                ExportOptionKind.PlainText_Separator,
                ExportOptionKind.RichText_ExportMode,
                ExportOptionKind.RichText_PasteOptions,
                ExportOptionKind.RichText_WordPrinterType,
            };

            // Passing false hides these option kinds in the export dialogs, so their current
            // values stay in effect.
            exportOptions.SetOptionsVisibility(options, false);
        }
        #endregion
    }
}
