/*
 * Selection object for a batch presenter: it highlights nothing, and two selections are the same
 * only when both are BatchSelection instances with the same presenter.
 */
using System;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Worklist.Batch {
	[Serializable()]
	public class BatchSelection : BaseSelection {
		#region Construction

		public BatchSelection( BatchPresenter presenter )
			: base( presenter ) {
		}
		#endregion

		#region Properties

		public BatchPresenter Presenter {
			// Null if the base presenter is not a BatchPresenter.
			get { return base.Presenter as BatchPresenter; }
		}
		#endregion

		#region BaseSelection Implementation

        public override void Highlight() {
        }

		public override bool IsSameSelection( ISelection otherSelection ) {
            var varOtherSelection = otherSelection as BatchSelection;
            return varOtherSelection != null && this.Presenter == varOtherSelection.Presenter;
        }
        #endregion
    }
}
