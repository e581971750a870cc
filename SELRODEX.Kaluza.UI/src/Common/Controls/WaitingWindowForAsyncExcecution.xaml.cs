/*
 * Runs a function on a worker task while showing this window as a modal dialog, and returns the
 * function's result once it finishes. The worker records any exception and success flag, then
 * queues a callback on the window's dispatcher. That callback stores the result and sets
 * DialogResult, which closes the dialog and lets ExecuteAndWait return.
 */
using System;
using System.Windows;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace SELRODEX.Kaluza.UI.Common.Controls
{
	/// <summary>
	/// Interaction logic for WaitingWindowForAsyncExcecution.xaml
	/// </summary>
	public partial class WaitingWindowForAsyncExcecution : Window
	{
		public WaitingWindowForAsyncExcecution()
		{
            this.InitializeComponent();
		}

		public TReturnType ExecuteAndWait<TReturnType>(Window owner, string operationDescription, Func<TReturnType> functionTorunInAnotherThread)
		{
			_TextBlockOperation.Text = operationDescription;
			// The task starts before ShowDialog, but its completion callback is queued on this
			// window's dispatcher. The callback can therefore run only once ShowDialog's message
			// loop is pumping.
			ExecuteAsync(functionTorunInAnotherThread, OnFinishCallback);
			Owner = owner;
			ShowDialog();
			// If the function threw, the result is default(TReturnType) and ExecutionException
			// holds the error.
			return (TReturnType)_ExecutionResult;
		}

        public void SetOperationDescription(string operationDescription)
        {
            _TextBlockOperation.Text = operationDescription;
        }

		public Exception ExecutionException { get; private set; }

		public bool? IsSuccessfullyExecuted { get; private set; }

		private bool? ShowDialog()
		{
			return base.ShowDialog();
		}

		private void Show()
		{
		}

		private void OnFinishCallback<TReturnType>(TReturnType executeResult)
		{
			Action<TReturnType> showResult = resultIn =>
			{
				_ExecutionResult = resultIn;
				// Setting DialogResult closes the modal window; it is true only when no exception
				// was recorded.
				DialogResult = ExecutionException == null;
			};

			_CurrentDispatcher.BeginInvoke(showResult, DispatcherPriority.Input, executeResult);
		}

		private void ExecuteAsync<TReturnType>(Func<TReturnType> functionToRunInAnotherThread, Action<TReturnType> onFinishCallback)
		{
			var factory = new TaskFactory();
			factory.StartNew(() => Execute(functionToRunInAnotherThread, onFinishCallback));
		}

		private void Execute<TReturnType>(Func<TReturnType> functionToRunInAnotherThread, Action<TReturnType> onFinishCallback)
		{
			var returnResult = default(TReturnType);
			try
			{
				returnResult = functionToRunInAnotherThread();
			}
			catch (Exception ex)
			{
				ExecutionException = ex;
				IsSuccessfullyExecuted = false;
			}
			finally
			{
				// A false value set in the catch block survives; otherwise the run is marked
				// successful.
				if (!IsSuccessfullyExecuted.HasValue)
				{
					IsSuccessfullyExecuted = true;
				}

				// Runs after both success and failure, so the dialog always closes.
				onFinishCallback(returnResult);
			}
		}

		/// <summary>
		/// Captured when the window is constructed, so the window must be created on the UI thread
		/// that later shows it.
		/// </summary>
		private Dispatcher _CurrentDispatcher = Dispatcher.CurrentDispatcher;
		private object _ExecutionResult;
	}
}
