using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// Encapsulates any commands that are shared between different parts of the application.
    /// </summary>
    public static class CommonCommands
    {

        #region Fields & Constants

        /// <summary>
        /// Routed Command used to toggle (i.e. disable/enable) compensation when a user invokes this command
        /// and the active element in simultaneously in focus (and/or is the source of) a layout viewer.
        /// </summary>
        public static readonly RoutedCommand ToggleCompensationCommand = new RoutedCommand("ToggleCompensation", typeof(CommonCommands));

        /// <summary>
        /// Routed Command used to toggle (i.e. disable/enable) voltage when a user invokes this command
        /// and the active element in simultaneously in focus (and/or is the source of) a layout viewer.
        /// </summary>
        public static readonly RoutedCommand ToggleVoltageCommand = new RoutedCommand("ToggleVoltage", typeof(CommonCommands));

        /// <summary>
        /// Routed Command used to import the compensation for the ExperientViewModel that launched this command.
        /// </summary>
        public static readonly RoutedCommand ImportCompensation = new RoutedCommand("ImportCompensation", typeof(CommonCommands));

        /// <summary>
        /// Routed Command used to export the compensation for the ExperientViewModel that launched this command.
        /// </summary>
        public static readonly RoutedCommand ExportCompensation = new RoutedCommand("ExportCompensation", typeof(CommonCommands));

        /// <summary>
        /// Routed Command used to launch a dialog containing the available options for KaluzaPre (e.g. Options->Optium
        /// to change a regression setting).
        /// </summary>
        public static readonly RoutedCommand LaunchOptionsDialog = new RoutedCommand("LaunchOptionsDialog", typeof(CommonCommands));

        /// <summary>
        /// Routed Command used to add the CommandParameter objects (DISACPlotModels) to a
        /// new container DataSetModel.
        /// </summary>
        public static readonly RoutedCommand AddSelectedToNewContainer = new RoutedCommand("AddSelectedToNewContainer", typeof(CommonCommands));

        /// <summary>
        /// Routed Command used to merge the CommandParameter objects (DataSetModels) into a
        /// a newly created DataSetModel.
        /// </summary>
        public static readonly RoutedCommand MergeSelectedDataSets = new RoutedCommand("MergeSelectedDataSets", typeof(CommonCommands));

        /// <summary>
        /// Routed Command used to export statistics from the Statistics window.
        /// </summary>
        public static readonly RoutedCommand ExportStatisticsCommand = new RoutedCommand("ExportStatistics", typeof(CommonCommands));

        /// <summary>
        /// Routed Command used to export statistics from the Statistics window, to currently selected Excel sheet.
        /// </summary>
        public static readonly RoutedCommand ExportStatisticsInCurrentSheetCommand = new RoutedCommand("ExportStatisticsInCurrentSheet",
            typeof(CommonCommands));

        /// <summary>
        /// Routed Command to export the current Excel sheet to a file
        /// </summary>
        public static readonly RoutedCommand ExportSheetToFile = new RoutedCommand("ExportSheetToFile", typeof(CommonCommands));

        /// <summary>
        /// Routed Command to export the current document to LIS
        /// </summary>
        public static readonly RoutedCommand ExportToLIS = new RoutedCommand("ExportToLIS", typeof(CommonCommands));

        /// <summary>
        /// Routed Command to add all plots.
        /// </summary>
        public static readonly RoutedCommand AddAllPlotsCommand = new RoutedCommand("AddAllPlots", typeof(CommonCommands));

        /// <summary>
        /// Routed Command to clear all batch input items.
        /// </summary>
        public static readonly RoutedCommand ClearBatchInputList = new RoutedCommand("ClearBatchInputList", typeof(CommonCommands));

        /// <summary>
        /// Routed Command Close active activity which in simultaneously in focus (and/or is the source of) a dashboard.
        /// </summary>
        public static readonly RoutedCommand CloseActivity = new RoutedCommand("CloseActivity", typeof(CommonCommands));

        /// <summary>
        /// Routed Command to display Open Batch Analysis Template File dialog 
        /// </summary>
        public static readonly RoutedCommand OpenBatchAnalysisTemplate =
          new RoutedCommand("OpenBatchAnalysisTemplate", typeof(CommonCommands));

        /// <summary>
        /// Routed Command to display Open QC Protocol Template File dialog 
        /// </summary>
        public static readonly RoutedCommand OpenQCProtocolTemplate =
          new RoutedCommand("OpenQCProtocolTemplate", typeof(CommonCommands));

        /// <summary>
        /// Routed Command to display Open QC Data Files dialog 
        /// </summary>
        public static readonly RoutedCommand OpenQCDataFiles =
            new RoutedCommand("OpenQCDataFiles", typeof(CommonCommands));

        /// <summary>
        /// Routed Command to save as QC Report 
        /// </summary>
        public static readonly RoutedCommand SaveAsQCR =
          new RoutedCommand("SaveAsQCR", typeof(CommonCommands));

        public static readonly RoutedCommand SaveQCR =
          new RoutedCommand("SaveQCR", typeof(CommonCommands));

        /// <summary>
        /// Routed Command to save as QC Protocol 
        /// </summary>
        public static readonly RoutedCommand SaveAsQCProtocol =
          new RoutedCommand("SaveAsQCProtocol", typeof(CommonCommands));

        /// <summary>
        /// Routed Command to reset the QC Report to its factory setting.
        /// </summary>
        public static readonly RoutedCommand NewQCReport = new RoutedCommand("NewQCReport", typeof(CommonCommands));

        /// <summary>
        /// Routed Command to Create and save batch output file
        /// </summary>
        public static readonly RoutedCommand ProcessBatchInputs = new RoutedCommand("ProcessBatchInputs", typeof(CommonCommands));

        /// <summary>
        /// Routed Command to Reset the current setting
        /// </summary>
        public static readonly RoutedCommand Reset = new RoutedCommand("Reset", typeof(CommonCommands));

        #endregion

        #region Methods

        /// <summary>
        /// Begins committing text edits in a TextBox (i.e. force an update of the underlying TwoWay binding). It does this
        /// by sending a KeyDown and KeyUp event (KeyCode 6) to the textbox that is currently focused.  This command only applies
        /// to textboxes, and thus does nothing if the focused UI element is not (or is not within) a TextBox.
        /// </summary>
        /// <param name="commandSender">The DependencyObject that would be the CommandSender</param>
        public static void CommitTextBoxChanges(DependencyObject commandSender)
        {
            // Passing false selects Return, which commits the edit and pushes the text through the
            // TwoWay binding.
            CommonCommands.CommitOrCancelTextBoxEdit(commandSender, false); //false == don't cancel
        }

        /// <summary>
        /// Begins canceling TextBox edits (i.e. disregard text entry/changes). It does this by sending a KeyDown and KeyUp event
        /// (KeyCode 13) to the textbox that is currently focused. This command only applies to textboxes, and thus does nothing if
        /// the focused UI element is not (or is not within) a TextBox.
        /// </summary>
        /// <param name="commandSender">The DependencyObject that would be the CommandSender</param>
        public static void CancelTextBoxChanges(DependencyObject commandSender)
        {
            // Passing true selects Escape, which discards the pending text instead of writing it
            // to the source.
            CommonCommands.CommitOrCancelTextBoxEdit(commandSender, true);  //true == cancel
        }

        /// <summary>
        /// This helper method is used to both commit (i.e. confirm and apply) and cancel (i.e. disregard)
        /// an edit currently being made in a textbox. As mentioned, it does this by sending a KeyDown event for
        /// the associated key code to the textbox.
        /// </summary>
        /// <param name="commandSender">The command sender</param>
        /// <param name="cancel">Whether to cancel (true) or commit (false) the current text</param>
        private static void CommitOrCancelTextBoxEdit(DependencyObject commandSender, bool cancel)
        {
            #region Key Selection

            //deterine which key we want to send to the textbox be default: Return (commit) or Escape (cancel)
            Key key = cancel ? Key.Escape : Key.Return;

            #endregion

            #region Find Element to Send Key Event to

            /*
             * There are 2 ways we can pass along this event to the TextBox UI element: we can either
             * find it via the FocusManager (using the command sender), or we can force it (e.g. if focus was lost)
             * via the Keyboard.  Whichever it is, we want to do the appropriate null checks to make sure we can cast
             * it to a TextBox.
             * */

            IInputElement viaFocusManager = commandSender == null ? null : FocusManager.GetFocusedElement(FocusManager.GetFocusScope(commandSender));
            // This is a fallback for when the focus scope's focused element is not a TextBox, for
            // example when logical focus has moved but keyboard focus is still inside the text
            // box.
            IInputElement viaKeyboard = Keyboard.FocusedElement;

            // The focus-scope result is preferred. Keyboard focus is used only if that result is
            // null or not a TextBox. If neither is a TextBox, no key is sent, but the drag and
            // mouse-capture cleanup below still runs.
            TextBox textbox = viaFocusManager as TextBox ?? viaKeyboard as TextBox;

            #endregion

            #region Send Keydown/Keyup event

            /* if the textbox is non null AND the keyboard has an active input source  (this is a hack fix for when two textboxes are bound to the same property, one converting the experient propert to people-friendly text and one converting the friendly-text to an experient property. What happens is when you tab over to one of the textboxes when developer tools are visible, it sends an Enter, and sepparately sends one via the Loaded event, so the output is:
             * Enter
               Enter
               Loaded Enter <- the bug
             * */
            if (textbox != null && Keyboard.PrimaryDevice.ActiveSource != null)
            {
                // we have to first check if we're commiting/canceling a combobox's current edit first
                // (i.e. that the "textbox" we are getting sending keydown events to is combobox)
                //
                // if the parent combobox has its dropdown open, then we don't want to break that behavior
                // and we don't want to send text-based events, just exit (return) out
                // we do this check because a textbox is present in a combobox.
                //
                // if we did fire/raise these events, the combobox would de-sync and disregard the drop-down window

                ComboBox comboBox = VisualTreeUtilities.FindVisualParent<ComboBox>(textbox);

                // prevents combobox item text from disappearing w/ dropdown open
                if (comboBox != null && comboBox.IsDropDownOpen)
                {
                    // Returning here also skips the drag cancel and the mouse-capture release
                    // below. While a combo box dropdown is open, this method does nothing at all.
                    return;
                }

                // KeyEventArgs needs an input source, which is why ActiveSource is checked for
                // null above. The timestamp of 0 only marks the event as synthetic; no handler
                // shown here reads it.
                KeyEventArgs e = new KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, key);
                // The order copies a real key press: tunnelling preview first, then the bubbling
                // KeyDown, then KeyUp. Handlers that commit on KeyDown see the key only after
                // preview handlers have had the chance to veto it.
                RoutedEvent[] eventRoutes = new RoutedEvent[] { UIElement.PreviewKeyDownEvent, UIElement.KeyDownEvent, UIElement.KeyUpEvent };

                // One args object is reused for all three routes. If a handler sets Handled on an
                // earlier route, it stays set, so later-route handlers registered without
                // handledEventsToo are skipped.
                foreach (RoutedEvent route in eventRoutes)
                {
                    // RoutedEvent must be reassigned before each raise, because RaiseEvent
                    // dispatches on the event stored in the args.
                    e.RoutedEvent = route;
                    // The event is raised directly on the text box. It does not go through the
                    // input manager, so keyboard focus does not have to be on this element.
                    textbox.RaiseEvent(e);
                }
            }

            #endregion

            #region Cancel Drag and Drop if Active (Misc.)

            
            // If a drag and drop operation was occuring and it was "rejected",
            // mouse everything unregistered and could not be clicked...
            if(DragDropUtilities.DragDropManager.IsDragging)
            {
                // This runs whether or not a text box was found, so pressing the commit or cancel
                // key also clears a rejected drag that left the mouse unresponsive.
                DragDropUtilities.DragDropManager.CancelDrag();
            }

            #endregion

            #region Reset Mouse Capture and Focus

            // FIXES ISSSUE: WITH RIBBON MULTIPAGE - when releasing the mouse, the performance suffers and
            // eventually ends in a script time-out message.  Invoking this command, (e.g. pressing ESC),
            // unsets the mouse binding operations and allows the application to continue.
            // PLEASE WATCH THIS: http://stackoverflow.com/questions/1755372/wpf-toolbar-breaks-after-mouse-down-event-while-dragging-mouse-out-of-parent-gri#1800444

            // Checks if the mouse is indeed captured and if so then...
            IInputElement element = Mouse.Captured; 
            //sometimes we get a reason why it could be null is when we're using tooltips
            //that are calling an ancestral ribbon bar. AbstractRibbon.ShowTooltip()
            if (element != null && !(element is DevComponents.WpfRibbon.RibbonBar))
            {
                // Releasing capture returns mouse input to normal hit testing. A RibbonBar that
                // holds capture is left alone, so ribbon tooltip or popup handling that relies on
                // capture is not cut off.
                Mouse.Capture(null);
            }

            #endregion
        }

        #endregion
    }
}
