/*
 * A QC report action whose only effect is to set the presenter's cascaded values store to null;
 * its description comes from QCReportResources.
 */
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Worklist.QCReport.Actions
{
    [System.Serializable]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    internal class ClearQCCascadedValuesAction : BaseQCAction
    {
        public ClearQCCascadedValuesAction(QCReportPresenter presenter) :
            base(presenter)
        {
        }
        public override string Description
        {
            get
            {
                return QCReportResources.QC_ActionDescription_ClearCascaded;
            }
        }
        public QCReportSelection Selection
        {
            get
            {
                // The selection from the base class is cast to QCReportSelection to reach the
                // presenter; a selection of any other type throws InvalidCastException.
                return (QCReportSelection)base.Selection;
            }
        }
        protected override void Execute(IModel model)
        {
            Selection.Presenter.CascadedValuesStore = null;
        }
    }
}
