using System;
using System.Collections.Generic;
using System.Threading;

namespace SELRODEX.Kaluza.Core {
	/// <summary>
	/// Manage a thread on execute requests.
	/// </summary>
	/// <typeparam name="T">A type to enable method chaining.</typeparam>
	public class ThreadedWorker<T> {
		private Thread WorkerThread;
		private Queue<Func<T, T>> Requests;
		private EventWaitHandle QueueEvent;
		private bool Continue;
		private T State;
		/// <summary>
		/// Used as the timeout in milliseconds for each wait; -1 waits forever, so the default
		/// constructor never calls TimeoutFunc.
		/// </summary>
		private Func<T, int> ComputeTimeout;
		private Func<T, T> TimeoutFunc;

		/// <summary>
		/// If an exception is thrown while executing the thread, this event conveys
		/// the exception to the client for handling. If the client fails to handle
		/// the exception then the exception terminates the thread (this is also
		/// executed in the case of an unhandled exception).
		/// </summary>
		public EventHandler<ThreadExceptionOccurredEventArgs> ExceptionOccurred;

		/// <summary>
		/// Initializes a new instance of the ThreadedWorker class.
		/// </summary>
		public ThreadedWorker() : this(s => -1, s => s) { }

		/// <summary>
		/// Initializes a new instance of the ThreadedWorker class.
		/// </summary>
		/// <param name="computeTimeout">A function that computes the idle thread timeout.</param>
		/// <param name="timeoutFunc">
		/// A function to run when the queue has been idle for the timeout.
		/// </param>
		public ThreadedWorker(Func<T, int> computeTimeout, Func<T, T> timeoutFunc) {
			this.Requests = new Queue<Func<T, T>>();
			// Manual reset keeps the event signaled while any requests remain. Only DequeueRequest
			// clears it, once the queue is empty.
			this.QueueEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
			this.ComputeTimeout = computeTimeout;
			this.TimeoutFunc = timeoutFunc;
		}

		/// <summary>
		/// Start the thread.
		/// </summary>
		/// <param name="threadName">The name of the thread.</param>
		/// <param name="initialState">The initial thread state.</param>
		public void Start(string threadName, T initialState) {
			this.State = initialState;
			this.Continue = true;
			this.WorkerThread = new Thread(this.SafeThreadLoop);
			this.WorkerThread.Name = threadName;
			// A background thread does not keep the process alive if Stop is never called.
			this.WorkerThread.IsBackground = true;
			this.WorkerThread.Start();
		}

		/// <summary>
		/// Stop the thread and return the final state.
		/// </summary>
		/// <returns>Final thread state.</returns>
		public T Stop() {
			if (this.WorkerThread == null) {
				return this.State; // Already stopped.
			}

			// Stopping is queued like any other request, so all work queued before it runs first.
			this.EnqueueRequest(
				s => {
					this.Continue = false;
					return s;
				});
			try {
				// If the thread has not ended within 5 seconds, a TimeoutException is thrown. The
				// handle is closed anyway, and the worker cannot be restarted without a new
				// instance.
				if (!this.WorkerThread.Join(5000)) {
					throw new TimeoutException();
				}
			} finally {
				this.WorkerThread = null;
				this.QueueEvent.Close();
			}

			return this.State;
		}

		private void SafeThreadLoop() {
			try {
				this.ThreadLoop();
			} catch (ThreadAbortException) {
			} catch (Exception ex) {
				if (this.ExceptionOccurred != null) {
					this.ExceptionOccurred(
						this, new ThreadExceptionOccurredEventArgs(ex));
				} else {
					// If no handler is attached, the exception is rethrown and escapes the thread.
					throw;
				}
			}
		}

		private void ThreadLoop() {
			while (this.Continue) {
				// If the wait times out with no request, the idle function runs and the timeout is
				// recomputed from the new state.
				if (!this.QueueEvent.WaitOne(this.ComputeTimeout(this.State), false)) {
					this.State = this.TimeoutFunc(this.State);
					continue;
				}

				this.State = this.DequeueRequest()(this.State);
			}
		}

		/// <summary>
		/// Add a function to the queue for the worker thread.
		/// </summary>
		/// <param name="request">The request to add to the queue.</param>
		public void EnqueueRequest(Func<T, T> request) {
			lock (this) {
				this.Requests.Enqueue(request);
				this.QueueEvent.Set();
			}
		}

		private Func<T, T> DequeueRequest() {
			Func<T, T> request;

			lock (this) {
				request = this.Requests.Dequeue();
				// The event is reset under the same lock as Enqueue, so a request added in between
				// is never left without a signal.
				if (this.Requests.Count == 0) {
					this.QueueEvent.Reset();
				}
			}

			return request;
		}
	}

	/// <summary>
	/// Represents information of the exception that occurs while running the thread.
	/// </summary>
	public class ThreadExceptionOccurredEventArgs : EventArgs {
		/// <summary>
		/// The exception that occurs while running the thread.
		/// </summary>
		public readonly Exception Exception;

		/// <summary>
		/// Creates an object that represents a ThreadExceptionOccurredEventArgs.
		/// </summary>
		/// <param name="e">The exception that occurred.</param>
		public ThreadExceptionOccurredEventArgs(Exception e) {
			this.Exception = e;
		}
	}
}
