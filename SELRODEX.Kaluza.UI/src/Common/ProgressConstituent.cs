using System;
using System.Windows.Controls;
using System.Collections.Generic;

namespace SELRODEX.Kaluza.UI.Common
{
	/// <summary>
	/// The base type for progress constituents registered to a progress dialog.  Progress constituents are self-containing,
	/// self-operating objects performing a long operation, and such constituents get registered so that <see cref="ProgressDialog"/>
	/// can monitor their progress reports and completion.
	/// </summary>
	public abstract class ProgressConstituent : IDisposable
	{
		/// <summary>
		/// A directive to the component to do its work.
		/// </summary>
		public abstract void DoWork();

		/// <summary>
		/// A directive to the component to cease its work.
		/// </summary>
		public abstract void Cancel();

		// Protected

		/// <summary>
		/// Creates a new <see cref="ProgressConstituent"/> instance.
		/// </summary>
		/// <param name="allowsCancel">A value indicating whether to allow the user to cancel this operation.</param>
		protected ProgressConstituent(bool allowsCancel)
		{
			AllowsCancel = allowsCancel;
		}

		/// <summary>
		/// An event raised when this instance detects a change in task progress.
		/// </summary>
		public event EventHandler<ProgressDialogEventArgs> ProgressUpdate;

		/// <summary>
        /// An event raised when this instance has finished its work.
		/// </summary>
		public event EventHandler<EventArgs> Complete;

		/// <summary>
        /// Raises the <see cref="ProgressUpdate"/> event.
		/// </summary>
		protected void OnProgressUpdate(ProgressDialogEventArgs args)
		{
			// The Complete and ProgressUpdate events are raised on whichever thread the subclass
			// calls from, so subscribers that touch the UI must handle that.
			if (ProgressUpdate != null)
			{
				ProgressUpdate(this, args);
			}
		}

		/// <summary>
        /// Raises the <see cref="Complete"/> event.
		/// </summary>
		protected void OnComplete()
		{
			if (Complete != null)
			{
				Complete(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets a value indicating whether the user may cancel this operation.
		/// </summary>
		public bool AllowsCancel
		{
            get;
			private set;
		}

#region IDisposable Implemention

		public void Dispose()
        {
            Dispose(true);
            // Dispose(true) and SuppressFinalize follow the standard pattern, so an overridden
            // Dispose(bool) runs once, from Dispose or from the finalizer.
            GC.SuppressFinalize(this);
        }

        ~ProgressConstituent()
        {
            Dispose(false);
        }

        /// <summary>
        /// Subclasses override this to release resources; when disposing is false it runs from the
        /// finalizer, where other managed objects should not be touched.
        /// </summary>
        protected virtual void Dispose(bool disposing) 
        {
        }

#endregion

		/// <summary>
		/// A directive from <see cref="ProgressDialog"/> to enact the work performed by this operator.
		/// </summary>
		internal void PerformLengthyOperation()
        {
            try
            {
                DoWork();
            }
            catch (Exception fault)
            {
                // Exceptions from DoWork are passed to ProgressDialog.HandleError rather than
                // thrown, so this call returns normally even when the work fails.
                ProgressDialog.HandleError(this, fault);
            }
        }
	}

	/// <summary>
	/// An event args type containing progress information for an associated <see cref="ProgressConstituent.ProgressUpdate"/>
	/// event.
	/// </summary>
	public class ProgressDialogEventArgs : EventArgs
	{
		/// <summary>
		/// Gets/sets the string to appear in the progress display on the left side of the status bar.
		/// </summary>
		public string LeftText
		{
			get;
            set;
		}

		/// <summary>
		/// Gets/sets the string to appear in the progress display on the right side of the status bar.
		/// </summary>
		public string RightText
		{
			get;
            set;
		}

		/// <summary>
		/// Gets/sets the minimum value that <see cref="ProgressValue"/> should take when setting progress values.
		/// </summary>
		public double ProgressMinimum
		{
			get;
            set;
		}

		/// <summary>
		/// Gets/sets the maximum value that <see cref="ProgressValue"/> should take when setting progress values.
		/// </summary>
		public double ProgressMaximum
		{
			get;
            set;
		}

        /// <summary>
        /// Gets/sets the progress value to use when displaying the progress of the operation being run by the 
        /// associated <see cref="ProgressConstituent"/>.
        /// </summary>
        public double ProgressValue
        {
            get;
            // Meant to fall between ProgressMinimum and ProgressMaximum; these args do not check
            // that.
            set;
        }

		/// <summary>
		/// Gets/sets a value indicating whether the progress displayed on the dialog is determinate or indeterminate.
		/// </summary>
		public bool IsIndeterminate
		{
			get;
            set;
		}

		/// <summary>
		/// Gets/sets the trim setting of the progress display.
		/// </summary>
		public ProgressDialogTrim Trim
		{
			get;
            set;
		}

		/// <summary>
		/// Gets/sets the segment widths of the progress display.
		/// </summary>
		public IEnumerable<long> SegmentWidths
		{
            get;
            // Left null unless a subclass sets it.
            set;
		}
	}
}
