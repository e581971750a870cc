/*
 * Opens a protocol template as one compound action run by the presenter's model: the worklist is
 * cleared, the first QC entry of the given file is opened and appended, and row 0 is then
 * selected. Instances are made only through the static Execute, as the constructor is private.
 */
using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Worklist.QCReport.Actions;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Worklist.QCReport;

namespace SELRODEX.Kaluza.UI.Worklist.QCReport
{
    [Serializable]
    public sealed class OpenProtocolTemplateAction : BaseQCCompoundAction
    {
        public override bool ModifiesWorklistEntry
        {
            get { return false; }
        }

        public static void Execute(QCReportPresenter presenter, string fileName, Action<Exception> displayUnloadableFiles)
        {
            if (presenter == null)
            {
                throw new ArgumentNullException("presenter");
            }
            OpenProtocolTemplateAction action = new OpenProtocolTemplateAction(presenter, fileName, displayUnloadableFiles);
            presenter.Model.Execute(action);
        }

        private OpenProtocolTemplateAction(QCReportPresenter presenter, string fileName, Action<Exception> displayUnloadableFiles)
            : base(SELRODEX.Kaluza.UI.Properties.QCReportResources.QC_ActionDescription_OpenProtocolTemplate)
        {
            // Order matters: clearing first means the selection of index 0 added last refers to
            // the first row after the append, not a row left from before.
            this.Add(new ClearWorklistAction());
            this.Add(new OpenAndAppendFirstQCEntryAction(presenter, fileName, displayUnloadableFiles));
            this.Add(new SetWorklistSelectionAction(new List<int>() { 0 }, null));
        }
    }
}
