using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Permissions;

namespace SELRODEX.Kaluza.Core {
	/// <summary>
	/// A stack of <see cref="UndoableAction"/> objects.
	/// </summary>
	/// <remarks>
	/// <para>
	/// This structure has the disadvantage that it stores each previous state of the
	/// experiment on disk, but it has the advantage that it can store an infinite
	/// number of undo/redo steps, whereas others will by necessity obey memory constraints.
	/// </para>
	/// <para>
	/// By storing the top stack item in memory, the stack can be efficiently used for checks
	/// like "does the experiment have pending changes", which simply compare the top stack
	/// item against the last-saved index.
	/// </para>
	/// </remarks>
	public class UndoableActionStack : IDisposable
	{
		/// <summary>
		/// Holds only file offsets and presenters. Only the top action is kept as a live object;
		/// the older ones are read back from the temporary file on Pop.
		/// </summary>
		private Stack<UndoableActionLink> Stack;
		private TemporaryFile File;
		private UndoableAction _Top;
		/// <summary>
		/// The file offset where the next action will be written. After Pop it is not moved back,
		/// so popped entries stay in the file and their space is not reused.
		/// </summary>
		private long Position;

		/// <summary>
		/// Create an UndoableActionStack.
		/// </summary>
		public UndoableActionStack()
		{
			Stack = new Stack<UndoableActionLink>();
			File = TemporaryFile.Open();
		}

		/// <summary>
		/// Destructor of UndoableActionStack.
		/// </summary>
		~UndoableActionStack()
		{
			Dispose(false);
		}

		/// <summary>
		/// Return the possible number of undo.
		/// </summary>
		public int Count
		{
			get
			{
				return Stack.Count;
			}
		}

		/// <summary>
		/// Gets the top action of the stack.
		/// </summary>
		public UndoableAction Top
		{
			get
			{
				// An empty stack throws instead of returning null, so check Count before calling
				// Peek.
				if (_Top == null) {
					throw new InvalidOperationException();
				}

				return _Top;
			}
		}

		/// <summary>
		/// Add an action to the stack.
		/// </summary>
		/// <param name="undoableAction">The action to add.</param>
		public void Push(UndoableAction undoableAction)
		{
			if (undoableAction == null) {
				throw new ArgumentNullException("undoableAction");
			}

			UndoableAction disposableTop = null;
			try {
				// The action is written before the in-memory stack changes. If serialization
				// throws, the stack, Top and Position stay as they were.
				var link = UndoableActionLink.Serialize(undoableAction, File.Stream, Position);

				// Find out where the serialized action ends
				long endOfStreamPosition = File.Stream.Seek(0, SeekOrigin.Current);

				// Enter the link to the disk-bound action
				Stack.Push(link);

				// Remember the old top, so we can dispose the only in-core 
				// instance of the object.
				disposableTop = _Top;

				_Top = undoableAction;
				// The next action is written right after this one. For example, if this record
				// spans offsets 0 to 1200, the next one starts at 1200.
				Position = endOfStreamPosition;
			} finally {
				// Dispose early because it saves memory early
				if (disposableTop != null) {
					// The previous top already exists in the file, so its in-memory copy can be
					// dropped. It is disposed even if Serialize throws.
					disposableTop.Dispose();
				}
			}
		}

		/// <summary>
		/// Examine the top action in the stack without undoing it.
		/// </summary>
		/// <returns>The last action.</returns>
		public UndoableAction Peek()
		{
			return Top;
		}

		/// <summary>
		/// Undo the last action in the stack.
		/// </summary>
		/// <returns>The last action.</returns>
		public UndoableAction Pop()
		{
			UndoableAction poppedTop = _Top;
			// On an empty stack this throws InvalidOperationException from Stack.Pop. The caller
			// owns the returned action and must dispose it.
			Stack.Pop();

			// Update _Top
			if (Stack.Count == 0) {
				_Top = null;
			} else {
				UndoableActionLink newTopLink = Stack.Peek();

				// The new top is a fresh deserialized copy, not the instance that was pushed
				// earlier.
				_Top = newTopLink.Deserialize(File.Stream);
			}

			return poppedTop;
		}

		#region IDisposable Members

		/// <summary>
		/// Releases all resources used by UndoableActionStack.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Dispose(bool disposing) executes in two distinct scenarios.
		/// If disposing equals true, the method has been called directly
		/// or indirectly by a user's code. Managed and unmanaged resources
		/// can be disposed.
		/// If disposing equals false, the method has been called by the 
		/// runtime from inside the finalizer and you should not reference 
		/// other objects. Only unmanaged resources can be disposed.
		/// </summary>
		/// <param name="disposing">Whether managed resources are released too.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing) {
				// Clean up all managed resources
				if (File != null) {
					File.Close();
					File.Dispose();
					File = null;
				}

				if (_Top != null) {
					_Top.Dispose();
					_Top = null;
				}
			}
		}

		#endregion

		private class UndoableActionLink
		{
			private readonly long Position;
			/// <summary>
			/// The presenter is kept in memory beside the offset and is attached to the selection
			/// again after deserializing.
			/// </summary>
			private readonly IPresenter Presenter;
			private static readonly BinaryFormatter Formatter = new BinaryFormatter();

			private UndoableActionLink(UndoableAction undoableAction, long position)
			{
				if (undoableAction.Action.Selection != null) {
					Presenter = undoableAction.Action.Selection.Presenter;
				}

				Position = position;
			}

			public static UndoableActionLink Serialize(UndoableAction undoableAction, Stream stream, long position)
			{
				var link = new UndoableActionLink(undoableAction, position);

				stream.Seek(position, SeekOrigin.Begin);
				Formatter.Serialize(stream, undoableAction);

				return link;
			}

			public UndoableAction Deserialize(Stream stream)
			{
				stream.Seek(Position, SeekOrigin.Begin);
				UndoableAction actionToUndo = (UndoableAction)Formatter.Deserialize(stream);

				if (Presenter != null) {
					actionToUndo.Action.Selection.Presenter = Presenter;
				}

				return actionToUndo;
			}
		}
	}
}
