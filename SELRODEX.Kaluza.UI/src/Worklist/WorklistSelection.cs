/*
 * A serializable selection for a worklist presenter that remembers which ribbon tab to restore. It
 * exposes the presenter's view and the data dragged from it, and passes protocol lookups on to the
 * presenter's current selection. Two selections match when both are worklist selections holding
 * equal tabs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Core;
using System.Windows;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Worklist
{
    [Serializable]
    public class WorklistSelection : BaseSelection, IProtocolSelection
    {
        /// <summary>
        /// When the one-argument constructor is used, this keeps the enum's default value.
        /// </summary>
        RibbonTabType TabToSelect;
        public WorklistSelection(WorklistPresenter presenter)
            : base(presenter)
        {
            if (presenter == null)
                throw new ArgumentNullException(nameof(presenter));
        }
        public WorklistSelection(WorklistPresenter presenter, RibbonTabType tabToSelect)
            : this(presenter)
        {
            TabToSelect = tabToSelect;
        }

        public WorklistView View
        {
            get
            {
                return ((WorklistPresenter)Presenter).View;
            }
        }

        public WorklistDragData DragData
        {
            get
            {
                return WorklistDragData.GetDraggedData(View);
            }
        }
        public override void Highlight()
        {
        }

        public IEnumerable<Protocol> GetAssociatedProtocols(IModel model)
        {
            IProtocolSelection protocolSel = this.Presenter.Selection as IProtocolSelection;
            // The lookup falls back to the empty list whenever the presenter's current selection
            // does not implement IProtocolSelection, so callers never receive null from this path.
            if (protocolSel == null)
            {
                return new List<Protocol>(); //return empty list if none found
            }
            return protocolSel.GetAssociatedProtocols(model);
        }

        public override object Hint
        {
            get
            {
                // Record the previously selected tab. When the user returns
                // to this selection the ribbon will revert to this tab
                return TabToSelect;
            }
        }

        public override bool IsSameSelection(ISelection otherSelection)
        {
            WorklistSelection worklistSelection = otherSelection as WorklistSelection;
            // A null or differently typed selection yields false. Two worklist selections
            // remembering different tabs also count as distinct.
            return worklistSelection != null
                && TabToSelect == worklistSelection.TabToSelect;
        }
    }

}
