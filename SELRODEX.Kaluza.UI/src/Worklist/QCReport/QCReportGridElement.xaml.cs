/*
 * Picks a per-column control template for a QC report grid cell whenever its data context becomes
 * a protocol or composite row. The column must be set before the data context changes, since it is
 * read only at that moment. Any other row, or a column outside the five handled, keeps the
 * template it already had.
 */
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Worklist.QCReport
{
    public partial class QCReportGridElement : UserControl
    {
        public QCReportGridElement()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Read only in the data-context handler, so setting it later does not swap the template.
        /// </summary>
        public QClistColumn Column { get; set; }

        /// <summary>
        /// Templates are swapped only for protocol or composite rows; other rows, or a null data
        /// context, keep the default template.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs eventArgs)
        {
            QCReportEntryWrapper entry = eventArgs.NewValue as QCReportEntryWrapper;
            // A context that is not a row casts to null and fails both checks; a row whose entry
            // has been cleared throws ObjectDisposedException here.
            if (IsProtocol(entry) || IsComposite(entry))
            {
                if (Column == QClistColumn.Index)
                {
                    Template = GetTemplate("ct_IndexCol_Protocol");
                }
                else if (Column == QClistColumn.DataSet)
                {
                    Template = GetTemplate("ct_DataCol_Protocol");
                }
                else if (Column == QClistColumn.Date)
                {
                    // Protocol and composite rows share this date-column template.
                    Template = GetTemplate("ct_DateCol_ProtocolAndComposite");
                }
                else if (Column == QClistColumn.IsLocked)
                {
                    Template = GetTemplate("ct_LockedCol");
                }
                else if (Column == QClistColumn.Flag)
                {
                    Template = GetTemplate("ct_FlagCol");
                }


            }
        }

        /// <summary>
        /// FindResource throws if the named template is not found.
        /// </summary>
        private ControlTemplate GetTemplate(string name)
        {
            // A resource that is not a ControlTemplate yields null, which then clears the cell's
            // template.
            return FindResource(name) as ControlTemplate;
        }

        private static bool IsProtocol(QCReportEntryWrapper QCReportEntryWrapper)
        {
            return QCReportEntryWrapper != null && QCReportEntryWrapper.Entry.IsProtocol();
        }

        private static bool IsComposite(QCReportEntryWrapper QCReportEntryWrapper)
        {
            return QCReportEntryWrapper != null && QCReportEntryWrapper.Entry.IsComposite();
        }

        private static bool IsCompensation(QCReportEntryWrapper QCReportEntryWrapper)
        {
            return QCReportEntryWrapper != null && QCReportEntryWrapper.Entry.IsCompensation();
        }
    }
}
