using System;
using System.Windows.Documents.Serialization;
using System.Windows.Xps;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Sheet.Output
{
	/// <summary>
	/// Provides a XpsDocumentWriter with the ability to
	/// interrupt (cancel) a print operation.
	/// </summary>
	internal class CancelableXpsDocumentWriter : IDisposable
	{
		private WritingProgressChangedEventHandler _writingProgressChangedEvent;

		/// <summary>
		/// Occurs whenever progress is made writing.
		/// </summary>
		public event WritingProgressChangedEventHandler WritingProgressChanged
		{
			// Lock-free add: retries the compare-and-swap until no other thread has replaced the
			// handler list between the read and the write.
			add
			{
				WritingProgressChangedEventHandler expectedHandler;
				WritingProgressChangedEventHandler snapshot = _writingProgressChangedEvent;
				do
				{
					expectedHandler = snapshot;
					WritingProgressChangedEventHandler updatedHandler = (WritingProgressChangedEventHandler)Delegate.Combine(expectedHandler, value);
					snapshot = System.Threading.Interlocked.CompareExchange(
						ref _writingProgressChangedEvent,
						updatedHandler,
						expectedHandler);
				} while (snapshot != expectedHandler);
			}

			// Same compare-and-swap loop as add, so concurrent add and remove calls lose no
			// handler.
			remove
			{
				WritingProgressChangedEventHandler expectedHandler;
				WritingProgressChangedEventHandler snapshot = _writingProgressChangedEvent;
				do
				{
					expectedHandler = snapshot;
					WritingProgressChangedEventHandler updatedHandler = (WritingProgressChangedEventHandler)Delegate.Remove(expectedHandler, value);
					snapshot = System.Threading.Interlocked.CompareExchange(
						ref _writingProgressChangedEvent,
						updatedHandler,
						expectedHandler);
				} while (snapshot != expectedHandler);
			}
		}

		/// <summary>
		/// Gets the internally used XpsDocumentWriter.
		/// </summary>
		private XpsDocumentWriter Writer { get; set; }

		/// <summary>
		/// If true, the operation was canceled.
		/// </summary>
		private bool IsCanceled { get; set; }

		/// <summary>
		/// Initializes a new CancelableXpsDocumentWriter instance.
		/// </summary>
		public CancelableXpsDocumentWriter(XpsDocumentWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			Writer = writer;
			Writer.WritingProgressChanged += WriterWritingProgressChanged;
		}

		/// <summary>
		/// Intercepts the underlying class in order to determine whether
		/// to cancel the process or not.
		/// </summary>
		private void WriterWritingProgressChanged(object sender, WritingProgressChangedEventArgs e)
		{
			// Cancellation works by throwing from inside the writer's progress callback; this is
			// the only point where writing stops.
			if (IsCanceled)
			{
				throw new KaluzaException(SheetMessages.CancelPrinting());
			}

			if (_writingProgressChangedEvent != null)
			{
				_writingProgressChangedEvent(sender, e);
			}
		}

		/// <summary>
		/// Cancels the print operation.
		/// </summary>
		public void Cancel()
		{
			IsCanceled = true;
		}

		/// <summary>
		/// Executes the print operation.
		/// </summary>
		/// <returns>If true, the print operation was canceled.</returns>
		public bool Write(SheetPaginator paginator)
		{
			if (Writer == null)
			{
				throw new InvalidOperationException();
			}

			try
			{
				// Exceptions thrown from the progress callback arrive here wrapped by the writer.
				Writer.Write(paginator);
			}
			catch (Exception e)
			{
				// An exception with no Kaluza exception inside is rethrown as a print error,
				// keeping the original as its inner exception.
				KaluzaException ex = KaluzaException.GetKaluzaExceptionFromGenericException(e);

				if (ex == null)
				{
					// Throw the kaluza exception instead, keeping existing e as
					// inner exception
					throw new KaluzaException(SheetMessages.PrintError, e);
				}
				else
				{
					// Not an out of memory exception, rethrow.
					if (ex.Messages.Count != 1)
					{
						throw;
					}

					// Not the out of memory message, rethrow
					if (ex.Messages[0].ErrorCode != 19019)
					{
						throw;
					}
				}
			}

			return IsCanceled;
		}

		#region IDisposable Members

		/// <summary>
		/// Performs the finalization logic.
		/// </summary>
		~CancelableXpsDocumentWriter()
		{
			Dispose(false);
		}

		/// <summary>
		/// Releases any resources associated with this object.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases any resources associated with this object.
		/// </summary>
		/// <param name="disposing">If true, dispose of the managed resources as well.</param>
		protected virtual void Dispose(bool disposing)
		{
			// Unhooks from the writer only when disposing, because during finalization the writer
			// may already be collected.
			if (disposing && (Writer != null))
			{
				Writer.WritingProgressChanged -= WriterWritingProgressChanged;
				Writer = null;
			}
		}

		#endregion
	}
}
