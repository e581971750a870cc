/*
 * Shows audit report messages on behalf of a report view model, owned by the window that created
 * it. Report windows build one around themselves and pass it to their view model as
 * IAuditReportViewInteraction, so the view model can show an empty-result message owned by that
 * window.
 */
using System;
using System.Windows;
using SELRODEX.Kaluza.CFR.AuditReport;
using SELRODEX.Kaluza.CFR.AuditReport.Properties;
using SELRODEX.Kaluza.CFR.AuditReport.View;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.AuditReport
{
	internal class AuditReportViewInteraction : IAuditReportViewInteraction
	{
		private Window OwnerWindow { get; set; }

		public AuditReportViewInteraction(Window owner)
        {
            this.OwnerWindow = owner;
        }

        /// <summary>
        /// Picks the caption from the report category. Only User and Protocol are
        /// handled; any other value throws, so a new category must be added here.
        /// </summary>
        public void ShowEmptyResultMessage(AuditReportCategory reportCategory)
        {
            string windowTitle;

            switch (reportCategory)
            {
                case AuditReportCategory.User:
                    windowTitle = Resources.WindowTitle_UserAuditTrailReport;
                    break;

                case AuditReportCategory.Protocol:
                    windowTitle = Resources.WindowTitle_ProtocolAuditTrailReport;
                    break;

                default:
                    throw new NotImplementedException("New AuditReportCategory type defined and code needs to be updated.");
            }

            // The header is left empty and the body is the shared no-matching-log text, so only
            // the window title differs between User and Protocol.
            ThemedMessageBox.Show(this.OwnerWindow, false, string.Empty, Resources.AuditReport_Common_NoMatchedLog, windowTitle,
                MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
        }
	}
}
