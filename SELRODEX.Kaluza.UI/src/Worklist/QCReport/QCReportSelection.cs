/*
 * Selection object that ties a command to a QCReportPresenter and, optionally, the ribbon tab to
 * show, which it exposes as its Hint. Drag data is read from the presenter's view. Associated
 * protocols come from the presenter's current selection when that selection implements
 * IProtocolSelection. Two selections count as the same when they share a presenter.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using System;
using System.Collections.Generic;

namespace SELRODEX.Kaluza.UI.Worklist.QCReport
{
    [Serializable]
    public class QCReportSelection : BaseSelection, IProtocolSelection
    {
        public QCReportSelection(QCReportPresenter presenter)
            : base(presenter)
        {
        }

        public new QCReportPresenter Presenter
        {
            get
            {
                // The as cast gives null when the base presenter is of another type.
                return base.Presenter as QCReportPresenter;
            }
        }

        public QCReportSelection(QCReportPresenter presenter, RibbonTabType tabToSelect)
            : this(presenter)
        {
            this.TabToSelect = tabToSelect;
        }

        public QCReportView View
        {
            get
            {
                return this.Presenter.View;
            }
        }

        public WorklistDragData DragData
        {
            get
            {
                // Read afresh from the view on every access.
                return WorklistDragData.GetDraggedData(View);
            }
        }

        public override void Highlight()
        {
        }

        public IEnumerable<Protocol> GetAssociatedProtocols(IModel model)
        {
            // Delegates to the presenter's current selection. When that selection does not handle
            // protocols, it returns an empty list rather than null.
            var protocolSelection = this.Presenter.Selection as IProtocolSelection;
            if (protocolSelection == null)
            {
                return new List<Protocol>();
            }
            return protocolSelection.GetAssociatedProtocols(model);
        }

        public override object Hint
        {
            get
            {
                return this.TabToSelect;
            }
        }

        /// <summary>
        /// Keeps the enum's default value when the one-argument constructor is used.
        /// </summary>
        private RibbonTabType TabToSelect { get; set; }

        public override bool IsSameSelection(SELRODEX.Kaluza.Core.ISelection otherSelection)
        {
            var qcReportSelection = otherSelection as QCReportSelection;
            // Compares presenters by reference and ignores the tab to select.
            return qcReportSelection != null && this.Presenter == qcReportSelection.Presenter;
        }
    }
}
