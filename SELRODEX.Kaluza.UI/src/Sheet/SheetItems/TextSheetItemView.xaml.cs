using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    /// Creates a visual representation of a model <see cref="TextSheetItem"/>.
    /// </summary>
    public partial class TextSheetItemView : BaseSheetItemView
    {
        /// <summary>
        /// Commands that indicate the text editor should be committed
        /// </summary>
        private static HashSet<ICommand> CommitCommands = new HashSet<ICommand> 
        {
            ApplicationCommands.Close, 
            ApplicationCommands.New, 
            ApplicationCommands.Print, 
            ApplicationCommands.Save 
        };

        /// <summary>
        /// For catching clicks outside of the window.
        /// </summary>
        private Window EditWatchWindow;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextSheetItemView"/> class.
        /// </summary>
        public TextSheetItemView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets the presenter.
        /// </summary>
        public new TextSheetItemPresenter Presenter { get { return (TextSheetItemPresenter)base.Presenter; } }

        /// <inheritdoc />
        public override bool CanBeDragged { get { return !IsEditing; } }

        /// <inheritdoc />
        public override Boolean DisplaysContextMenu { get { return IsEditing; } }

        /// <summary>
        /// Gets a value indicating whether we are in edit mode
        /// </summary>
        public Boolean IsEditing
        {
            // Edit mode is stored as the editor's IsEnabled flag, so enabling or disabling the
            // text box elsewhere changes edit mode too.
            get { return TextEditor.IsEnabled; }
            private set { TextEditor.IsEnabled = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the current text is valid
        /// </summary>
        public Boolean IsTextValid { get { return SELRODEX.Kaluza.Model.SheetItem.IsValidTitle(TextEditor.Text) == null; } }

        /// <inheritdoc />
        protected override void RefreshOverride()
        {
            Background = Presenter.Background;
            TextEditor.Background = Presenter.Background;

            // With no text, local values are cleared so the hint shows in the control's default
            // look, not in an earlier item's font.
            if (String.IsNullOrEmpty(Presenter.Text))
            {
                //hard to reset things without hardcoding defaults.
                //Failing to clear the values means that if a font was previously set or a format in a "connecting" textitem (one that we edited)
                //Then even after the edit value is cleared it will still display the old values
                TextEditor.ClearValue(Control.FontFamilyProperty);
                TextEditor.ClearValue(Control.FontSizeProperty);
                TextEditor.ClearValue(Control.FontStyleProperty);
                TextEditor.ClearValue(Control.FontWeightProperty);
                TextEditor.ClearValue(TextBox.TextDecorationsProperty);

                TextEditor.ClearValue(Control.ForegroundProperty);
            }
            else
            {
                TextEditor.Foreground = Presenter.Foreground;
                TextEditor.FontFamily = Presenter.FontFamily;
                TextEditor.FontSize = Presenter.FontSize;
                TextEditor.FontStyle = Presenter.FontStyle;
                TextEditor.FontWeight = Presenter.FontWeight;

                if (Presenter.IsUnderlined)
                    TextEditor.TextDecorations = TextDecorations.Underline;
                else TextEditor.TextDecorations = null;
            }

            // When not editing, empty text shows the hint. While editing the typed text is kept,
            // unless the item is maximized.
            if (!IsEditing && String.IsNullOrEmpty(Presenter.Text))
                TextEditor.Text = SELRODEX.Kaluza.UI.Properties.Resources.Sheet_TextItemHint;
            else if (!IsEditing || Presenter.IsMaximized)
                TextEditor.Text = Presenter.Text;

            base.RefreshOverride();
        }

        /// <summary>
        /// Starts editing.
        /// </summary>
        public void StartEditing()
        {
            // Text items on QC plot sheets are never edited in place.
            if (Presenter.Host.Sheet.IsQCPlotSheet)
            {
                this.TextEditor.IsEnabled = false;
                return;
            }

            Presenter.Host.Sheet.ReplaceSheetItemSelection(Presenter.Node, Model);

            // An empty item is showing the hint in default styling; the hint is cleared and the
            // item's own font applied before typing.
            if (String.IsNullOrEmpty(Presenter.Text))
            {
                TextEditor.Text = String.Empty;
                TextEditor.Foreground = Presenter.Foreground;
                TextEditor.FontFamily = Presenter.FontFamily;
                TextEditor.FontSize = Presenter.FontSize;
                TextEditor.FontStyle = Presenter.FontStyle;
                TextEditor.FontWeight = Presenter.FontWeight;

                if (Presenter.IsUnderlined)
                    TextEditor.TextDecorations = TextDecorations.Underline;
                else TextEditor.TextDecorations = null;
            }

            // Edit mode is set before Focus so the now enabled text box can take focus.
            IsEditing = true;
            TextEditor.Focus();

            // Handlers go on the whole window so clicks and commands outside this item can end the
            // edit.
            EditWatchWindow = Window.GetWindow(this);
            Mouse.AddPreviewMouseDownHandler(EditWatchWindow, PreviewMouseButtonDown);
            CommandManager.AddPreviewExecutedHandler(EditWatchWindow, PreviewCommandExecuted);
            EditWatchWindow.Deactivated += HostWindowDeactivated;
        }

        /// <summary>
        /// Stops editing.
        /// </summary>
        public void StopEditing()
        {
            if (IsEditing)
            {
                // Cleared first so the LostFocus caused by Focus() below, or by the commit, does
                // not enter this block again.
                IsEditing = false;
                // Invalid text is dropped and the stored text redisplayed by the refresh.
                if (IsTextValid)
                {
                    Presenter.CommitText(TextEditor.Text);
                }
                else
                {
                    Refresh();
                }

                Focus();
            }

            // Runs even when not editing so window handlers are always removed and never stacked.
            if (EditWatchWindow != null)
            {
                Mouse.RemovePreviewMouseDownHandler(EditWatchWindow, PreviewMouseButtonDown);
                CommandManager.RemovePreviewExecutedHandler(EditWatchWindow, PreviewCommandExecuted);
                EditWatchWindow.Deactivated -= HostWindowDeactivated;
                EditWatchWindow = null;
            }
        }

        /// <summary>
        /// Cancels editing.
        /// </summary>
        public void CancelEditing()
        {
            if (IsEditing)
            {
                IsEditing = false;
                Refresh();
                Focus();
            }

            if (EditWatchWindow != null)
            {
                Mouse.RemovePreviewMouseDownHandler(EditWatchWindow, PreviewMouseButtonDown);
                CommandManager.RemovePreviewExecutedHandler(EditWatchWindow, PreviewCommandExecuted);
                EditWatchWindow.Deactivated -= HostWindowDeactivated;
                EditWatchWindow = null;
            }

        }

        /// <summary>
        /// Stops editing if a command was executed
        /// </summary>
        private void PreviewCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (CommitCommands.Contains(e.Command))
                StopEditing();

            // Left unhandled so the command still runs after the edit has been committed.
            e.Handled = false;
        }

        /// <summary>
        /// The editor lost focus
        /// </summary>
        private void EditorLostFocus(object sender, RoutedEventArgs e)
        {
            StopEditing();
        }

        /// <summary>
        /// Handles the host window being deactivated.
        /// </summary>
        private void HostWindowDeactivated(object sender, EventArgs e)
        {
            StopEditing();
        }

        /// <summary>
        /// The preview mouse button down event.
        /// </summary>
        private void PreviewMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Ends the edit before the click is handled elsewhere; which of commit or cancel runs
            // is decided by the shared helper.
            if (IsEditing)
                MouseUtilities.HandleMousePreview(this, e, () => StopEditing(), () => CancelEditing());

            base.OnPreviewMouseDown(e);
        }
    }
}
