using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    /// Implements a call back host used to service an editor context.
    /// </summary>
    /// <remarks>
    /// This class may be derived from or may simply be used as is.
    /// You could use a subclass to span a data model across several
    /// editor contexts, thereby enforcing the right coordination
    /// between them, as wells as applying the right set of business
    /// rules to any given editor.
    /// </remarks>
    public abstract class FormulaEditorContext
    {
        /// <summary>
        /// Only an editor created by CreateEditor may be closed by this context; one passed in
        /// through the constructor leaves this false, so CloseEditor, CommitEditor and AbortEditor
        /// neither remove it nor return true.
        /// </summary>
        private bool CanClose;

        protected FormulaEditorContext(IFormulaEditorHost host)
        {
            Host = host;
        }

        /// <summary>
        /// The supplied editor is opened on this context at once, but it is not added to the host's
        /// children and no host events are hooked, because CanClose stays false.
        /// </summary>
        protected FormulaEditorContext(IFormulaEditorHost host, FormulaEditor editor)
            : this(host)
        {
            Editor = editor;
            Editor.Open(this);
        }

        /// <summary>
        /// Gets the host that owns this vontext.
        /// </summary>
        public IFormulaEditorHost Host
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the editor control, if any, embedded within this context.
        /// </summary>
        public FormulaEditor Editor
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the value associated with this context.
        /// </summary>
        public abstract string Value { get; set; }

        /// <summary>
        /// Gets the position of the editor relative to its host control.
        /// </summary>
        public abstract Rect Position { get; }

        /// <summary>
        /// Gets the context menu used to host the commands exposed by FormulaEditor.
        /// </summary>
        public virtual ContextMenu ContextMenu
        {
            get
            {
                // A new menu is built on every read, so each caller gets its own instance and
                // items that are not focusable, so opening the menu does not take the keyboard
                // focus away from the editor.
                ContextMenu contextMenu = new ContextMenu();
                contextMenu.Focusable = false;

                MenuItem cutMenuItem = new MenuItem();
                cutMenuItem.Header = PlotConstants.EditCutCommand;
                cutMenuItem.Command = ApplicationCommands.Cut;
                // The commands are routed to the editor itself rather than to whatever holds focus
                // when the menu is used.
                cutMenuItem.CommandTarget = Editor;
                cutMenuItem.Focusable = false;
                contextMenu.Items.Add(cutMenuItem);

                MenuItem copyMenuItem = new MenuItem();
                copyMenuItem.Header = PlotConstants.EditCopyCommand;
                copyMenuItem.Command = ApplicationCommands.Copy;
                copyMenuItem.CommandTarget = Editor;
                copyMenuItem.Focusable = false;
                contextMenu.Items.Add(copyMenuItem);

                MenuItem pasteMenuItem = new MenuItem();
                pasteMenuItem.Header = PlotConstants.EditPasteCommand;
                pasteMenuItem.Command = ApplicationCommands.Paste;
                pasteMenuItem.CommandTarget = Editor;
                pasteMenuItem.Focusable = false;
                contextMenu.Items.Add(pasteMenuItem);

                return contextMenu;
            }
        }

        /// <summary>
        /// Gets the feature arguments associated with the help system.
        /// </summary>
        /// <param name="path">The help path.</param>
        /// <returns>The arguments specific to the help path, if any.</returns>
        public abstract string GetFormulaHelpArguments(string path);

        /// <summary>
        /// Creates and opens the editor control.
        /// </summary>
        /// <returns>true if the editor control is successfully opened.</returns>
        public virtual bool CreateEditor()
        {
            // Calling this while an editor already exists does nothing and reports success.
            if (null == Editor)
            {
                // Create the editor control.
                Editor = new FormulaEditor();
                // Set before anything that can fail, so the CloseEditor call below can tear down a
                // half-built editor.
                CanClose = true;

                // Add the new editor to the host controls children.
                Host.Children.Add(Editor);

                // Ensure that the context has been established for this
                // editor. This will ensure that the context menu for the
                // editor is correctly initialized, and will be combined
                // with the standard editor commands.
                Editor.Open(this);

                // Explicitly position the editor over the host items panel.
                PositionEditor();

                // Transfer the current value into the editor.
                Editor.Text = Value;
                // The whole value is selected so that typing replaces it rather than appending to
                // it.
                Editor.SelectAll();

                // Register for releavant host control events.
                Host.Unloaded += new RoutedEventHandler(HostUnloaded);
                // Layout updates keep the editor over the host as the host resizes; these handlers
                // are removed again in CloseEditor.
                Host.LayoutUpdated += new EventHandler(HostLayoutUpdated);

                // Ensure that the editor has the keyboard focus.
                if (!Editor.Focus() || null == Editor)
                {
                    // When the editor cannot take focus it is removed again, the host handlers are
                    // detached and the call reports failure.
                    CloseEditor();
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Closes the editor control and releases reference to it with causing
        /// a fetch of the underlying formula.
        /// </summary>
        public virtual void CloseEditor()
        {
            // Guarded so that repeated calls, or calls on an editor this context does not own, do
            // nothing.
            if (CanClose && null != Editor)
            {
                // The editor is closed before the handlers are removed and before it leaves the
                // host's children.
                Editor.Close();

                Host.Unloaded -= new RoutedEventHandler(HostUnloaded);
                Host.LayoutUpdated -= new EventHandler(HostLayoutUpdated);
                Host.Children.Remove(Editor);
                Editor = null;
            }
        }

        /// <summary>
        /// Commits the value entered in the editor to the model.
        /// </summary>
        /// <param name="restoreFocus">true to explicitly set the host focus; otherwise, false.</param>
        /// <returns>
        /// This function returns true if the editor contract has been met true,
        /// or false to prevent the editor from being closed
        /// </returns>
        public virtual bool CommitEditor(bool restoreFocus)
        {
            if (null != Editor)
            {
                // The editor is closed even when the Value setter throws; the exception still
                // reaches the caller.
                try
                {
                    Value = Editor.Text;
                }
                finally
                {
                    CloseEditor();
                }

                if (restoreFocus)
                {
                    Host.Focus();
                }
            }

            // Returns false when no editor was created by this context, which can keep a caller
            // from closing it.
            return CanClose;
        }

        /// <summary>
        /// Discards any value entered in the editor control and closes it.
        /// </summary>
        /// <returns>
        /// This function returns true if the editor contract has been met true,
        /// or false to prevent the editor from being closed
        /// </returns>
        public virtual bool AbortEditor()
        {
            CloseEditor();
            return CanClose;
        }

        /// <summary>
        /// Explicitly sets the location and size of the editor control
        /// relative to its host control.
        /// </summary>
        protected void PositionEditor()
        {
            if (null != Editor)
            {
                // Position is read once so that left, top, width and height all come from the same
                // rectangle.
                Rect position = Position;

                Canvas.SetLeft(Editor, position.X);
                Canvas.SetTop(Editor, position.Y);

                Editor.Width = position.Width;
                Editor.Height = position.Height;
            }
        }

        /// <summary>
        /// Called when the control receives a request to navigate.
        /// </summary>
        /// <param name="forwards">true of the navigation is to be in the forwards direction; otherwise, false.</param>
        public virtual bool OnNavigate(bool forwards)
        {
            return CommitEditor(false);
        }

        /// <summary>
        /// Called when the control loses the keyboard focus.
        /// </summary>
        internal virtual void OnLostKeyboardFocus()
        {
            CommitEditor(false);
        }

        /// <summary>
        /// Called when the context menu associated with the host is opened.
        /// </summary>
        internal virtual void OnContextMenuOpening()
        {
            // Editor is not checked for null here, so this may only run while an editor is open.
            Editor.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Called when the state of the editor text changes.
        /// </summary>
        public virtual void OnTextChanged()
        {
        }

        /// <summary>
        /// Called when the host control is unloaded.
        /// </summary>
        protected virtual void OnHostUnloaded()
        {
            AbortEditor();
        }

        /// <summary>
        /// Called when the host children change.
        /// </summary>
        protected virtual void OnHostLayoutUpdated()
        {
            PositionEditor();
        }

        private void HostUnloaded(object sender, RoutedEventArgs e)
        {
            OnHostUnloaded();
        }

        private void HostLayoutUpdated(object sender, EventArgs e)
        {
            OnHostLayoutUpdated();
        }
    }
}
