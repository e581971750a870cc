namespace SELRODEX.Kaluza.UI.Common
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using DevComponents.WpfRibbon;
    using SELRODEX.Kaluza.Model;
    using SELRODEX.Kaluza.Core;


    /// <summary>
    /// Represents helpers for managing mouse operations.
    /// </summary>
    public static class MouseUtilities
    {
        /// <summary>
        /// Begins a long operation.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Calling this method dispatches a message to clean up the cursor resources
        /// with <see cref="DispatcherPriority.Background " /> (that's a low priority).
        /// Which means the message is only processed when the application has processed pending
        /// work items (including force-paint work item) in the mean while the user may already 
        /// stop pressing the mouse-button. When the message queued with this method is 
        /// processed, it checks whether long operation is still in progress, if so, a clean-up attempt
        /// will be made. Otherwise it's a no-op.
        /// </para>
        /// <para>The call stack of <see cref="BeginLongOperation(bool)"/> should contain 
        /// <see cref="EndLongOperation()"/> to end long operation as soon as possible. 
        /// If 
        /// <see cref="EndLongOperation()"/> is not contained in the routing, and the application
        /// passed the pending work item processing, for example, quit the 'busy' phase, then 
        /// long operation will be ended so to avoid that the cursor being stuck in with 'busy' status.
        /// </para>
        /// </remarks>
        public static void BeginLongOperation()
        {
	        BeginLongOperation(true);
        }
	    
        /// <summary>
        /// Begins a long operation.
        /// </summary>
        /// <param name="cleanupCursor">Whether to reveal the cursor given to the application by the OS.</param>
        public static void BeginLongOperation(bool cleanupCursor) 
        {
            // Set before the cursor changes so the queued cleanup sees an operation in progress.
            LongOperationInProgress = true;

            // OverrideCursor holds the busy cursor across the whole application; SetCursor shows
            // it at once.
            Mouse.OverrideCursor = KaluzaCursors.CurrentCursors.Busy;
            Mouse.SetCursor(KaluzaCursors.CurrentCursors.Busy);

            if (cleanupCursor)
            {
                // Background priority runs after pending input and render work, ending the
                // operation even if the caller never calls EndLongOperation.
                Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
                {
                    EndLongOperation(); 
                }), DispatcherPriority.Background, null); 
                /* if the call stack contains Mouse click accompanying by this call, and 
                 * never invokes 'EndLongOperaion' to terminate long operation. 
                 * This queued method will be executed in future to avoid cursor being stuck.  
                 */
            }
        }

        /// <summary>
        /// Ends a long operation.
        /// </summary>
        /// <remarks>
        /// <para>
        /// It's recommended that every call to 
        /// <see cref="BeginLongOperation(bool)"/> to be 
        /// accompanied by a call to this method to restore the cursor view 
        /// as soon as possible. 
        /// </para>
        /// <para>
        /// If the call stack is quitting the 'busy' phase, yield(releasing mouse resource) 
        /// the cursor right immediately. 
        /// </para>
        /// </remarks>
        public static void EndLongOperation()
        {
            // The flag makes a second call, such as the queued cleanup after an explicit end, do
            // nothing.
            if (LongOperationInProgress)
            {
                LongOperationInProgress = false;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Starts true, so the first EndLongOperation clears the override even without a begin.
        /// </summary>
        private static bool LongOperationInProgress = true;

        /// <summary>
        /// Handles mouse preview events.
        /// </summary>
        public static void HandleMousePreview(Visual visual, MouseButtonEventArgs e, Action commit, Action cancel)
        {
            // Null when the source is not a DependencyObject.
            DependencyObject originalSource = e.OriginalSource as DependencyObject;

            //if mouse clicking on visual itself, do nothing
            if (visual == visual.FindCommonVisualAncestor(originalSource))
            {
                return;
            }

            //if clicking on undo or redo buttons, skip commit
            ICommandSource commandSource = VisualTreeUtilities.FindVisualParent<ButtonDropDown>(originalSource);
            // Undo and Redo cancel the pending edit instead of committing it before the command
            // runs.
            if (commandSource != null &&
                (commandSource.Command == ApplicationCommands.Undo || commandSource.Command == ApplicationCommands.Redo))
            {
                cancel();
                return;
            }

            //else do commit
            commit();
        }



        /// <summary>
        /// Calculates if mouse position in NXD is too close.
        /// Check Measurement and Gate power range
        /// </summary>
        /// <param name="mObject">The measurement object to check.</param>
        /// <param name="dStart">Start position</param>
        /// <param name="dEnd">End position</param>
        /// <param name="scaleAxis">The plotting pane / NXD scale axis.</param>
        /// <returns>False if the Measurement Rename textbox is too close.</returns>
        public static bool CheckPositionValid(Measurement mObject, double dStart, double dEnd, Scale scaleAxis)
        {
            // A null measurement is reported as invalid.
            bool pass = false;

            if (mObject == null)
                return pass;

            // Swapped so position2 is never left of position1 before converting.
            if (dStart > dEnd)
            {
                double t = dStart;
                dStart = dEnd;
                dEnd = t;
            }

            pass = true;

            double position1 = mObject.WorldToLogicalForRange(scaleAxis, dStart);
            double position2 = mObject.WorldToLogicalForRange(scaleAxis, dEnd);

            // A gap between 0 and 1 in logical units counts as too close; the check relies on the
            // conversion keeping the order.
            if (DoubleUtilities.IsBetweenZeroAndOne(position2 - position1))
            {
                pass = false;
            }
            return pass;
        }

    }
}
