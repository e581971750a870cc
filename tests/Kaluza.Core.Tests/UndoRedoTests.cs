/*
 * Exercises undo and redo through BaseModel, CompoundAction and UndoableActionStack, using a model
 * whose whole state is a list of ints. ListModel snapshots by serializing that list and restores
 * by replacing it. AddAction appends one value and can then mark itself canceled or throw. The
 * tests trace execute, undo and redo order, the rollback of canceled and KaluzaException-failed
 * actions, the stack's top and pop rules, and the disposal and null-argument checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using SELRODEX.Kaluza.Core;
using Xunit;

namespace Kaluza.Core.Tests
{
    public class UndoRedoTests
    {
        /// <summary>
        /// A model whose state is a list of numbers; its snapshots are the serialized list.
        /// </summary>
        private sealed class ListModel : BaseModel
        {
            /// <summary>
            /// Restore assigns a new list to this field, so a reference taken before an undo or
            /// rollback points to the old list afterwards.
            /// </summary>
            public List<int> Values = new List<int>();
            /// <summary>
            /// Counts Changed events. In the first test, 3 executes, 3 undos and 2 redos give the
            /// expected 8, one per operation.
            /// </summary>
            public int Notifications;

            public ListModel()
            {
                Changed += (s, e) => Notifications++;
            }

            public override void Snapshot(Stream stream)
            {
                new BinaryFormatter().Serialize(stream, Values);
            }

            public override IDisposable Restore(Stream stream)
            {
                Values = (List<int>)new BinaryFormatter().Deserialize(stream);
                return null;
            }
        }

        [Serializable]
        private sealed class AddAction : BaseAction
        {
            private readonly int _Value;
            private readonly Func<Exception> _Failure;

            public AddAction(int value, Func<Exception> failure = null)
            {
                _Value = value;
                _Failure = failure;
            }

            public override string Description
            {
                get { return "Add " + _Value; }
            }

            public bool Cancel { get; set; }

            /// <summary>
            /// The value is appended before IsCanceled is set or the failure is thrown, so every
            /// cancel and failure case leaves a change that the model has to roll back.
            /// </summary>
            protected override void Execute(IModel model)
            {
                ((ListModel)model).Values.Add(_Value);
                IsCanceled = Cancel;
                if (_Failure != null)
                    throw _Failure();
            }
        }

        [Fact]
        public void ActionsAreUndoneAndRedoneInOrder()
        {
            using (var model = new ListModel())
            {
                model.Execute(new AddAction(1));
                // The compound runs its children in order and is kept as one undo entry under its
                // own description.
                model.Execute(new CompoundAction("Add 2 and 3", new IAction[] { new AddAction(2), new AddAction(3) }));
                Assert.Equal(new[] { 1, 2, 3 }, model.Values);
                Assert.Equal("Add 2 and 3", model.UndoDescription());

                // One undo removes the whole compound, taking the list from [1, 2, 3] back to [1].
                model.Undo();
                Assert.Equal(new[] { 1 }, model.Values);
                Assert.Equal("Add 1", model.UndoDescription());
                Assert.Equal("Add 2 and 3", model.RedoDescription());
                model.Undo();
                Assert.Empty(model.Values);
                Assert.False(model.CanUndo());

                // The two redos reapply 1, then the compound's 2 and 3, in the reverse order of
                // the undos.
                model.Redo();
                model.Redo();
                Assert.Equal(new[] { 1, 2, 3 }, model.Values);
                Assert.False(model.CanRedo());

                // A new action after an undo drops what could have been redone.
                model.Undo();
                // The undo above removed the compound, so 4 is appended to [1].
                model.Execute(new AddAction(4));
                Assert.Equal(new[] { 1, 4 }, model.Values);
                Assert.False(model.CanRedo());
                Assert.Equal(8, model.Notifications);
            }
        }

        [Fact]
        public void CanceledAndKaluzaFailedActionsAreRolledBackAndNotKept()
        {
            using (var model = new ListModel())
            {
                model.Execute(new AddAction(1));
                // The canceled action is rolled back and not kept, so the list stays [1] and the
                // undo entry stays "Add 1".
                model.Execute(new AddAction(2) { Cancel = true });
                Assert.Equal(new[] { 1 }, model.Values);

                // The first canceled child of a compound stops it and cancels the whole.
                var compound = new CompoundAction("two", new IAction[] { new AddAction(5) { Cancel = true }, new AddAction(6) });
                // The canceled child had appended 5; restoring the snapshot takes the list back to
                // [1].
                model.Execute(compound);
                Assert.True(compound.IsCanceled);
                Assert.Equal(new[] { 1 }, model.Values);

                // The KaluzaException reaches the caller after the list has been restored, and no
                // undo entry is added for the failed action.
                Assert.Throws<KaluzaException>(() => model.Execute(new AddAction(3, () => new KaluzaException("broken"))));
                Assert.Equal(new[] { 1 }, model.Values);
                Assert.Equal("Add 1", model.UndoDescription());

                // Other exceptions pass through without a rollback.
                Assert.Throws<InvalidOperationException>(() => model.Execute(new AddAction(7, () => new InvalidOperationException())));
                // With no rollback, the 7 appended before the throw stays in the list.
                Assert.Equal(new[] { 1, 7 }, model.Values);
            }
        }

        [Fact]
        public void StackKeepsOnlyItsTopInMemoryAndReadsTheRestBack()
        {
            using (var stack = new UndoableActionStack())
            {
                // Top on an empty stack throws instead of returning null.
                Assert.Throws<InvalidOperationException>(() => stack.Top);
                stack.Push(new UndoableAction(new AddAction(1)));
                var second = new UndoableAction(new AddAction(2));
                stack.Push(second);
                Assert.Same(second, stack.Top);
                // While an entry is on top, Pop returns the same instance that Push received.
                Assert.Same(second, stack.Pop());
                // The entry below the top is compared by its description, not by reference.
                Assert.Equal("Add 1", stack.Top.Action.Description);
                Assert.Equal(1, stack.Count);
                stack.Pop();
                // Popping an empty stack throws InvalidOperationException.
                Assert.Throws<InvalidOperationException>(() => stack.Pop());
            }
        }

        [Fact]
        public void DisposedActionsAndMissingArgumentsAreRefused()
        {
            var action = new AddAction(1);
            action.Dispose();
            // After Dispose, both Perform and CanUndo throw ObjectDisposedException.
            Assert.Throws<ObjectDisposedException>(() => action.Perform(new ListModel()));
            Assert.Throws<ObjectDisposedException>(() => action.CanUndo);
            // Perform checks its model argument for null.
            Assert.Throws<ArgumentNullException>(() => new AddAction(2).Perform(null));
            var compound = new CompoundAction("x");
            // A compound built with no children reports that it cannot be undone.
            Assert.False(compound.CanUndo);
            Assert.Throws<ArgumentNullException>(() => compound.Add(null));
        }
    }
}
