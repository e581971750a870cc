namespace SELRODEX.Kaluza.UI.Common
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Security.Permissions;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Resources;
    using System.Windows.Threading;
    using SELRODEX.Kaluza.Compute;
    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.CytometerDriver;
    using SELRODEX.Kaluza.Model;
    using SELRODEX.Kaluza.UI.AnalysisLicense;
    using SELRODEX.Kaluza.UI.Common.Actions;
    using SELRODEX.Kaluza.UI.Properties;
    using SELRODEX.MicroMvvm;
    using DevComponents.WpfRibbon;

    /// <summary>
    /// Contains methods used elsewhere in the application.
    /// </summary>
    public static class CommonExtensionMethods
    {
        /// <summary>
        /// The largest value allowed for the filter minimum.
        /// </summary>
        private const int AxisMinUpperLimit = 100;

        #region DoEvents

        /// <summary>
        /// A replacement for the WinForms function with the same name.  
        /// This method manually runs the Dispatcher until all events up 
        /// to the Background priority have completed.
        /// </summary>
        /// <param name="currentDispatcher">The dispatcher to work with.</param>
        /// <param name="priority">The event priority to clear up until.</param>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public static void DoEvents(this Dispatcher currentDispatcher, DispatcherPriority priority)
        {
            // Pushes a nested message loop that keeps pumping until the queued callback runs. The
            // dispatcher takes queued operations in priority order, so everything at or above the
            // given priority that was already queued runs first.
            var nestedFrame = new DispatcherFrame();
            // The callback is queued at the requested priority. When it runs it clears Continue,
            // and that makes PushFrame return.
            currentDispatcher.BeginInvoke(priority, new DispatcherOperationCallback(obj =>
            {
                ((DispatcherFrame)obj).Continue = false;
                return null;
            }), nestedFrame);
            // Blocks here while the dispatcher processes messages. It has to be called on the
            // dispatcher's own thread, or the frame can never be released.
            Dispatcher.PushFrame(nestedFrame);
        }

        /// <summary>
        /// A replacement for the WinForms function with the same name.  
        /// This method manually runs the Dispatcher until all events up 
        /// to the Background priority have completed.
        /// </summary>
        /// <param name="currentDispatcher">The dispatcher to work with.</param>
        public static void DoEvents(this Dispatcher currentDispatcher)
        {
            // Background priority means input, render and data-binding work queued before this
            // call are processed before it returns.
            DoEvents(currentDispatcher, DispatcherPriority.Background);
        }

        #endregion

        #region ConvertAll implementation

        /// <summary>
        /// Converts an IEnumerable of TInput to a List of TOutput by means of converting each item.
        /// </summary>
        /// <typeparam name="TInput">The type of the input item.</typeparam>
        /// <typeparam name="TOutput">The type of the output.</typeparam>
        /// <param name="input">The enumerable to convert.</param>
        /// <param name="convert">The conversion function.</param>
        /// <returns>A list containing the converted items.</returns>
        public static List<TOutput> ConvertAll<TInput, TOutput>(this IEnumerable<TInput> input, Converter<TInput, TOutput> convert)
        {
            // Runs eagerly: every item is converted before returning, and an exception from
            // convert stops the whole conversion. Null input throws when the foreach starts.
            var result = new List<TOutput>();
            foreach (TInput m in input)
            {
                result.Add(convert(m));
            }

            return result;
        }

        #endregion

        #region Gate extensions

        /// <summary>
        /// Gets the type of the gate.
        /// </summary>
        /// <param name="gate">The gate.</param>
        /// <returns>The gate type.</returns>
        public static GateType GetGateType(this Gate gate)
        {
            // The constraint checks come first, so a gate of any shape that carries a
            // quadrant-style constraint is classed as Quadrant before its own type is considered.
            if (gate.Constraints != null)
            {
                foreach (GateConstraint constraint in gate.Constraints)
                {
                    if (constraint is QuadrantGateConstraint
                        || constraint is HingedGateConstraint
                        || constraint is StaggeredGateConstraint
                        || constraint is VerticalGateConstraint)
                    {
                        return GateType.Quadrant;
                    }
                }
            }

            if (gate is BooleanGate)
            {
                return GateType.Boolean;
            }

            // Any gate type not listed in the checks above falls through to the exception below. A
            // new gate class therefore has to be added here or to one of the earlier checks.
            if (gate is LinearGate || gate is RectangularGate || gate is EllipticalGate || gate is PolygonalGate ||
                gate is RadarRectangularGate || gate is RadarEllipticalGate || gate is RadarPolygonalGate)
            {
                return GateType.Common;
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Determines whether this gate is defined for the specified worklist entry.
        /// </summary>
        /// <param name="gate">The gate.</param>
        /// <param name="worklistEntry">The worklist entry.</param>
        /// <returns> True if it is applicable, false otherwise.</returns>
        public static bool IsDefinedFor(this Gate gate, WorklistEntry worklistEntry)
        {
            if (gate == null)
            {
                throw new ArgumentNullException("gate");
            }

            if (worklistEntry == null)
            {
                throw new ArgumentNullException("worklistEntry");
            }

            // Reference equality because a gate may be defined for more than one worklist entry with the same data set.
            return object.ReferenceEquals(gate.DataSetRef.DataSet, worklistEntry.DataSet);
        }

        /// <summary>
        /// Gets the full gate logic.
        /// </summary>
        /// <param name="gate">The gate.</param>
        /// <returns>The gate logic as text.</returns>
        public static string GetFullGateLogic(this Gate gate)
        {
            // ExpressionText being null is taken to mean the logic could not be built. The gate's
            // message text and error code are shown in its place.
            string logic = gate.Terms.ExpressionText;
            if (logic == null)
            {
                logic = string.Format(CultureInfo.CurrentCulture, Properties.Resources.Common_ErrorCode, gate.Message.Message, gate.Message.ErrorCode);
            }

            return logic;
        }

        /// <summary>
        /// Creates a unique sheet name.
        /// </summary>
        /// <param name="sheets">The sheets that must not contain the sheet name.</param>
        /// <param name="type">Sheet type</param>
        /// <returns>The given name if the list does not contain sheets with such name, a new one otherwise.</returns>
        public static string MakeUniqueSheetName(this SheetList sheets, SheetType type)
        {
            // Sheet types without a case here leave defaultName null. The loop below then formats
            // a null format string.
            string defaultName = null;
            switch (type)
            {
                case SheetType.Plot:
                    defaultName = Properties.Resources.Common_DefaultPlotSheetName;
                    break;
                case SheetType.Report:
                    defaultName = Properties.Resources.Common_DefaultReportSheetName;
                    break;
                case SheetType.ComparedReport:
                    defaultName = Properties.Resources.Common_DefaultComparedSheetName;
                    break;
                case SheetType.QCReport:
                    defaultName = Properties.Resources.Common_DefaultQCReportSheetName;
                    break;
            }

            // Numbering starts at 1 and goes up until the list no longer contains the name. For
            // example, if "Plot 1" and "Plot 2" exist, "Plot 3" is returned, assuming the resource
            // holds a {0} placeholder. If the resource has no placeholder, every try gives the
            // same name, and the loop never ends once that name is taken.
            var i = 1;
            string name;
            do
            {
                name = string.Format(CultureInfo.CurrentCulture, defaultName, i);
                i++;
            }
            while (sheets.ContainsName(name));

            return name;
        }
        #endregion

        #region Worklist/analysis/protocol

        /// <summary>
        /// Selects only one single entry.
        /// </summary>
        /// <param name="worklist">The worklist.</param>
        /// <param name="entry">The entry.</param>
        public static void SelectSingleEntry(this Worklist worklist, WorklistEntry entry)
        {
            // Everything currently selected is passed as the deselect set, so the result leaves
            // only this entry selected. Coalescing is off, so this step gets its own undo entry.
            SelectEntries(worklist, worklist.SelectedEntries, new List<WorklistEntry>() { entry}, false);
        }

        /// <summary>
        /// Selects the entries.
        /// </summary>
        /// <param name="worklist">The worklist.</param>
        /// <param name="deselect">The entries to deselect.</param>
        /// <param name="select">The entries to select.</param>
        /// <param name="allowCoalesce">Allow coalesce undo steps into one if true.</param>
        /// <returns>True if the selection changed, false if the selection stayed the same.</returns>
        public static bool SelectEntries(this Worklist worklist, IEnumerable<WorklistEntry> deselect, IEnumerable<WorklistEntry> select, bool allowCoalesce)
        {
            // The action is built first only to find out whether the selection would change.
            // Nothing is applied until Execute runs below.
            var action = new SetWorklistSelectionAction(worklist, deselect, select, allowCoalesce);

            // An unchanged selection returns false before any licence check, so the dongle or
            // licence is never queried when no change is made.
            if (!action.IsChanged)
            {
                return false;
            }


            // In acquisition state the hardware dongle decides. Otherwise the analysis licence
            // decides. In either case a failed check leaves the selection untouched and returns
            // false.
            if (ApplicationState.CurrentState.IsAcquisition)
            {
                if (!Dongle.Query())
                {
                    return false;
                }
            } 
            else
            {
                // If license is valid, this is a non nessesary call because the license status is cached.
                // if license is invalid, this required changes global state and returns dialog result.
                if (!SELRODEX.Kaluza.UI.AnalysisLicense.LicensesProvider.AppLicense.QueryStatus(true).HasValue) { return false; }
            }

            // execute out of here to avoid dead lock
            worklist.Analysis.Model.Execute(action);
            // True means the action was executed, not only that it was valid.
            return true;
        }

        /// <summary>
        /// Finds an entry by its unique id.
        /// </summary>
        /// <param name="worklist">The worklist to search in.</param>
        /// <param name="id">The unique id to find.</param>
        /// <returns>
        /// The worklist entry or null if it could not be found.
        /// </returns>
        public static WorklistEntry FindById(this Worklist worklist, Guid id)
        {
            // Depth-first search: each entry is tested before its children, and the first match in
            // that order is returned.
            foreach (WorklistEntry entry in worklist)
            {
                if (entry.UniqueId == id)
                {
                    return entry;
                }

                // Recursion goes through the Children collection, so nested groups of any depth
                // are searched.
                WorklistEntry found = FindById(entry.Children, id);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
        #endregion

        /// <summary>
        /// This method calls PerformChange method with an emty 
        /// ModelChangedEventArgs object. All SELRODEX.Kaluza.Core.BaseModel
        /// PerformChange children complain because they use null selection.
        /// It may be causing memory leak in the UI. may need to figure
        /// out why empty ModelChangedEventArgs object is cause of this problem.
        /// </summary>
        /// <param name="model">The autoupdateable compute engine model.</param>
        public static void PerformChange(this SELRODEX.Kaluza.Core.IModel model)
        {
            // The cast picks the ISelection constructor overload, since a bare null would be
            // ambiguous between overloads.
            model.PerformChange(new SELRODEX.Kaluza.Core.ModelChangedEventArgs((SELRODEX.Kaluza.Core.ISelection)null));
        }

        #region Font stuff
        /// <summary>
        /// Gets the display name with fallback to default language name if specified language is not available.
        /// </summary>
        /// <param name="family">The font family to query.</param>
        /// <returns>Info text in the best available language.</returns>
        public static string DisplayNameWithFallback(this FontFamily family)
        {
            // Uses the current UI culture. If that language has no family name, the font's Source
            // string is returned instead.
            return DisplayNameWithFallback(family, XmlLanguage.GetLanguage(CultureInfo.CurrentUICulture.IetfLanguageTag));
        }

        /// <summary>
        /// Gets the display name with fallback to default language name if specified language is not available.
        /// </summary>
        /// <param name="family">The font family to query.</param>
        /// <param name="language">The preferred language.</param>
        /// <returns>Info text in the best available language.</returns>
        public static string DisplayNameWithFallback(this FontFamily family, XmlLanguage language)
        {
            // An exact language-key match is required. No neutral or parent language is tried
            // before falling back to Source.
            if (family.FamilyNames.ContainsKey(language))
            {
                return family.FamilyNames[language];
            }
                
            return family.Source;
        }
        #endregion

        #region Named reference lists

        /// <summary>
        /// Check if given enumerable contains an object by its reference.
        /// </summary>
        /// <typeparam name="T">Type of the list.</typeparam>
        /// <param name="enumerable">Enumerable to check.</param>
        /// <param name="obj">Object to search for.</param>
        /// <returns><c>true</c> if the enumerable contain an object by reference.</returns>
        public static bool ContainsReference<T>(this IEnumerable<T> enumerable, T obj)
        {
            // Uses reference identity, not Equals, so two equal but separate objects do not count
            // as a match.
            foreach (T item in enumerable)
            {
                if (object.ReferenceEquals(obj, item))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region Print and report

        /// <summary>
        /// Determines whether the control should be enabled.
        /// </summary>
        /// <param name="printJobType">Type of the print job.</param>
        /// <param name="model">The analysis model</param>
        /// <returns>
        /// True if can execute.
        /// </returns>
        public static bool EnableSheetOutput(this PrintJobType printJobType, AnalysisModel model)
        {
            // For each job type, the command is enabled when at least one selected entry has
            // something to output for that job.
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            switch (printJobType)
            {
                case PrintJobType.AllSheets:
                    // An empty selection skips the loop and returns false below.
                    foreach (WorklistEntry item in model.Worklist.SelectedEntries)
                    {
                        if (item.Protocol.Sheets.Count > 0)
                        {
                            return true;
                        }
                    }

                    break;

                case PrintJobType.CurrentSheet:
                    // Only exactly one selected entry qualifies. IsValidSheet relies on this,
                    // because it reads First() without a check.
                    if (model.Worklist.SelectedEntryCount != 1)
                    {
                        return false;
                    }

                    return IsValidSheet(model);

                case PrintJobType.ReportSheets:
                    foreach (WorklistEntry item in model.Worklist.SelectedEntries)
                    {
                        foreach (Sheet sheet in item.Protocol.Sheets)
                        {
                            if (sheet is ReportSheet)
                            {
                                return true;
                            }
                        }
                    }

                    break;

                // Uses the same rule as AllSheets: any selected entry that has a sheet enables the
                // command.
                case PrintJobType.AllSheetsToOne:
                    foreach (WorklistEntry item in model.Worklist.SelectedEntries)
                    {
                        if (item.Protocol.Sheets.Count > 0)
                        {
                            return true;
                        }
                    }

                    break;

                case PrintJobType.ExportToLIS:
                    return IsExportToLISEnabled(model);

                default:
                    // A PrintJobType added later with no case here throws instead of quietly
                    // disabling the command.
                    throw new NotImplementedException();
            }

            return false;
        }

        private static bool IsValidSheet(AnalysisModel model)
        {
            // Called only after SelectedEntryCount has been confirmed as 1, so First() cannot fail
            // for an empty selection.
            Sheet sheet = model.Worklist.SelectedEntries.First().Protocol.Sheets.SelectedSheet;
            if (sheet == null)
            {
                return false;
            }

            // For compared reports, this function will be called separately for CurrentSheet command and AllSheetsInCurrent command.
            if (sheet is ComparedSheet)
            {
                return false;
            }

            return true;
        }

        private static bool IsExportToLISEnabled(AnalysisModel model)
        {
            // Export needs at most one selected entry. The zero case is caught by the
            // FirstOrDefault check below.
            if (model.Worklist.SelectedEntryCount > 1)
            {
                return false;
            }

            WorklistEntry worklistEntry = model.Worklist.SelectedEntries.FirstOrDefault();
            if (worklistEntry == null)
            {
                return false;
            }

            if (0 < worklistEntry.Protocol.Sheets.Count)
            {
                return true;
            }

            return false;
        }

        #endregion

        #region File safe names

        /// <summary>
        /// Gets an identifier of the data set that can be used as part of a file name.
        /// </summary>
        /// <param name="dataSet">The data set.</param>
        /// <returns>The file safe display name, or the data set name if the display name cannot be used.</returns>
        public static string GetFileSafeDataSetIdentifier(this DataSet dataSet)
        {
            // If the display name has an error, the raw data set name is used and returned as it
            // is, without being made file-safe or trimmed.
            if (dataSet.DisplayNameError != null)
            {
                return dataSet.Name;
            }

            string identifier = GetFileSafeString(dataSet.DisplayName);
            // A display name made only of underscores, for example one made entirely of invalid
            // characters, carries no useful name, so the data set name is used instead.
            if (string.IsNullOrEmpty(identifier) || Regex.IsMatch(identifier, "^_*$"))
            {
                identifier = dataSet.Name;
            }

            return identifier.Trim();
        }

        /// <summary>
        /// Replaces all characters that are not allowed in file names or paths with underscores.
        /// </summary>
        /// <param name="input">The text to convert.</param>
        /// <returns>The trimmed, file safe text.</returns>
        public static string GetFileSafeString(this string input)
        {
            // Combines the file-name and path character sets without duplicates so one character
            // class covers both. Regex.Escape keeps characters such as ']' or '\' from breaking
            // the class.
            char[] invalidChars = Path.GetInvalidFileNameChars().Concat(Path.GetInvalidPathChars()).Distinct().ToArray();
            // Each invalid character becomes one underscore, so the length is kept. For example,
            // "a/b:c" becomes "a_b_c".
            input = Regex.Replace(input, "[" + Regex.Escape(new string(invalidChars)) + "]", "_");
            return input.Trim();
        }

        #endregion

        /// <summary>
        /// Check if text in this textblock has been trimmed
        /// </summary>
        /// <param name="textBlock">TextBlock to measure</param>
        /// <returns>true if text is longer than the available size</returns>
        public static bool IsTextTrimmed(this TextBlock textBlock)
        {
            var typeface = new Typeface(
                                        textBlock.FontFamily,
                                        textBlock.FontStyle,
                                        textBlock.FontWeight,
                                        textBlock.FontStretch);

            var formattedText = new FormattedText(
                                                textBlock.Text,
                                                CultureInfo.CurrentCulture,
                                                textBlock.FlowDirection,
                                                typeface,
                                                textBlock.FontSize,
                                                textBlock.Foreground);

            // Compares the full unwrapped text width with the width the layout gave the block.
            // DesiredSize only has meaning after a measure pass, so the result is only meaningful
            // once the block has been measured.
            return (formattedText.Width > textBlock.DesiredSize.Width);
        }

        /// <summary>
        /// Add tool tip to this textblock if text is too long and is trimmed
        /// </summary>
        /// <param name="tb">TextBlock</param>
        public static void AdjustTextBlockToolTip(this TextBlock tb)
        {
            if (IsTextTrimmed(tb))
            {
                // The tooltip is bound to Text, not copied from it, so later text changes show in
                // the tooltip without running this again.
                var tbinding = new Binding();
                tbinding.Source = tb;
                tbinding.Path = new PropertyPath(TextBlock.TextProperty);
                tb.SetBinding(TextBlock.ToolTipProperty, tbinding);
            }
            else
            {
                // Clearing the binding removes the tooltip when the full text already fits.
                BindingOperations.ClearBinding(tb, TextBlock.ToolTipProperty);
            }
        }

        /// <summary>
        /// Is this entry a group entry?
        /// </summary>
        /// <param name="entry">this worklistentry</param>
        /// <returns>true if container type is ContainerType.None</returns>
        public static bool IsProtocol(this WorklistEntry entry)
        {
            return entry.ContainerType == ContainerType.None;
        }

        /// <summary>
        /// Is this entry a coposite entry?
        /// </summary>
        /// <param name="entry">this worklistentry</param>
        /// <returns>true if container type is ContainerType.Composite</returns>
        public static bool IsComposite(this WorklistEntry entry)
        {
            return entry.ContainerType == ContainerType.Composite;
        }

        /// <summary>
        /// Is this entry a coposensation?
        /// </summary>
        /// <param name="entry">this worklistentry</param>
        /// <returns>true if container type is ContainerType.Compensation</returns>
        public static bool IsCompensation(this WorklistEntry entry)
        {
            return entry.ContainerType == ContainerType.Compensation;
        }

        /// <summary>
        /// Insertion sort algorithm
        /// </summary>
        /// <typeparam name="T">Type of elements in the list</typeparam>
        /// <param name="list">A list to sort</param>
        /// <param name="comparison">The comparison</param>
        public static void InsertionSort<T>(this IList<T> list, Comparison<T> comparison)
        {
            int count = list.Count;
            for (int j = 1; j < count; j++)
            {
                // Standard insertion sort. Elements with equal keys are never moved past each
                // other because the loop only shifts while comparison is greater than 0, so the
                // sort is stable. It works in place through the indexer and takes O(n²)
                // comparisons in the worst case.
                T key = list[j];

                int i = j - 1;
                // Shifts larger elements one place to the right to open the slot for key.
                for (; i >= 0 && comparison(list[i], key) > 0; i--)
                {
                    list[i + 1] = list[i];
                }

                list[i + 1] = key;
            }
        }

        #region Protocol comparison methods

        /// <summary>
        /// Check for compensation matching between two protocols.
        /// </summary>
        /// <param name="protocol">This protocol.</param>
        /// <param name="other">The other protocol.</param>
        /// <returns><c>true</c> if protocol containers match.</returns>
        public static bool IsCompensationMatch(this Protocol protocol, Protocol other)
        {
            // Compared as sets, so detector order and duplicates are ignored. For example, {FL1,
            // FL2} matches {FL2, FL1, FL1}.
            var thisContainers = new HashSet<string>();
            foreach (string name in protocol.Compensation.CompensatedDetectorNames)
            {
                thisContainers.Add(name);
            }

            var otherContainers = new HashSet<string>();
            foreach (string containerId in other.Compensation.CompensatedDetectorNames)
            {
                otherContainers.Add(containerId);
            }

            return thisContainers.SetEquals(otherContainers);
        }
        #endregion

        #region Cursor setting helper

        /// <summary>
        /// Sets the main window normal cursor in WPF controls from ribbon popup dialogs. 
        /// </summary>
        /// <param name="current">The current dependency object.</param>
        public static void SetPopupParentCursor(this DependencyObject current)
        {
            DependencyObject last = current;

            // Walks up to the topmost visual ancestor. For content in a ribbon popup, that root is
            // the popup's own root, not the main window.
            while (current != null)
            {
                last = current;
                current = VisualTreeHelper.GetParent(current);
            }

            var parentControl = last as FrameworkElement;
            if (parentControl != null)
            {
                // The main window's cursor is left alone when this runs on the application thread.
                // The cursor is set only on other roots, or on any root when called from a
                // different thread.
                if (!Application.Current.CheckAccess() || !ReferenceEquals(parentControl, Application.Current.MainWindow))
                {
                    KaluzaCursors.CurrentCursors.SetCursor(parentControl, "Arrow");
                }
            }
        }
        #endregion

        #region Helper methods for Compute Engine objects

        #region Statistics
        #region StatisticsValuesProxy class

        /// <summary>
        /// Class used to await the retrieval of data and populate a values object before the plot is computed.
        /// </summary>
        private class StatisticsValuesProxy
        {
            /// <summary>
            /// Storage for protected Statistics property.
            /// </summary>
            private readonly IComputeEngineStatistics _Statistics;

            /// <summary>
            /// Storage for protected Values property.
            /// </summary>
            private IComputeEngineStatisticsValues _Values;

            /// <summary>
            /// Initializes a new instance of the <see cref="StatisticsValuesProxy"/> class.
            /// </summary>
            /// <param name="statistics">The statistics instance to work with.</param>
            public StatisticsValuesProxy(IComputeEngineStatistics statistics)
            {
                _Statistics = statistics;
            }

            /// <summary>
            /// Gets the values.
            /// </summary>
            public IComputeEngineStatisticsValues Values
            {
                get
                {
                    // Every read of Values starts a new retrieval and blocks until it finishes.
                    GetValues();
                    return _Values;
                }
            }

            /// <summary>
            /// The event handler for retrieval completion.
            /// </summary>
            /// <param name="sender">The object that raised the event.</param>
            /// <param name="e">Any event arguments passed by the caller.</param>
            private void GetDataCompleted(object sender, ComputeEngineGetDataCompletedEventArgs e)
            {
                _Values = e.Values;
            }

            /// <summary>
            /// Begins the retrieval process and blocks until it completes.
            /// </summary>
            private void GetValues()
            {
                try
                {
                    // The handler is attached before the async request, so a completion raised
                    // during GetDataAsync is not missed.
                    _Statistics.GetDataCompleted += this.GetDataCompleted;
                    _Statistics.GetDataAsync();
                    // Waits for the engine to go idle, which is when the completion handler is
                    // expected to have stored the values. If no completion fires, _Values stays
                    // null and null is returned.
                    _Statistics.Protocol.Analysis.Engine.Wait();
                }
                finally
                {
                    // Detached in finally so a throwing Wait cannot leave the handler attached to
                    // the statistics object.
                    _Statistics.GetDataCompleted -= this.GetDataCompleted;
                }
            }
        }
        #endregion

        /// <summary>
        /// Gets the current values of a statistics object.  Requires the compute engine to be idle.
        /// </summary>
        /// <param name="statistics">The analysis statistics.</param>
        /// <returns>The statistics values.</returns>
        public static IComputeEngineStatisticsValues GetValues(this IComputeEngineStatistics statistics)
        {
            if (statistics == null)
            {
                throw new ArgumentNullException("statistics");
            }

            // A new proxy is made per call, so concurrent callers do not share state.
            var proxy = new StatisticsValuesProxy(statistics);
            return proxy.Values;
        }

        #region StatisticsGetMaxValuesProxy

        /// <summary>
        /// Class used to return minimum and maximum values, asynchronously.
        /// </summary>
        private class StatisticsGetMaxValuesProxy
        {
            /// <summary>
            /// Storage for protected Statistics property.
            /// </summary>
            private readonly IComputeEngineStatistics _Statistics;

            /// <summary>
            /// Storage for protected Values property.
            /// </summary>
            private IComputeEngineStatisticsValues _Values;

            /// <summary>
            /// Gets or sets the measurement to retrieve the max value for.
            /// </summary>
            public Measurement Measurement { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="StatisticsGetMaxValuesProxy"/> class.
            /// </summary>
            /// <param name="statistics">
            /// The statistics item to retrieve the max value for.
            /// </param>
            public StatisticsGetMaxValuesProxy(IComputeEngineStatistics statistics)
            {
                _Statistics = statistics;
            }

            /// <summary>
            /// Handles the completion of the GetData to set property.
            /// </summary>
            /// <param name="sender">The sender object.</param>
            /// <param name="e">The arguments.</param>
            private void GetDataCompleted(object sender, ComputeEngineGetDataCompletedEventArgs e)
            {
                // Runs when the async request completes. The statistics object is then removed
                // from its protocol, so it is single-use and cannot be used after this callback.
                _Values = e.Values;
                double maxValue = _Values.Max;
                Measurement.UpdateRange(maxValue);
                this.RemoveEvent();
                _Statistics.Protocol.Statistics.Remove(_Statistics.Id);
            }

            /// <summary>
            /// Gets the values.  Requires the compute engine to be idle.
            /// </summary>
            public void GetValues()
            {
                // Returns at once. The result arrives later through GetDataCompleted, which also
                // unsubscribes and removes the statistics object.
                _Statistics.GetDataCompleted += this.GetDataCompleted;
                _Statistics.GetDataAsync();
            }

            /// <summary>
            /// Removes the event.
            /// </summary>
            public void RemoveEvent()
            {
                _Statistics.GetDataCompleted -= this.GetDataCompleted;
            }
        }

        /// <summary>
        /// Gets the max values of a statistics object.  Requires the compute engine to be idle.
        /// </summary>
        /// <param name="statistics">The analysis statistics.</param>
        /// <param name="measurement">The measurement to retrieve the max value for.</param>
        public static void UpdateMeasurementMaxValues(this IComputeEngineStatistics statistics, Measurement measurement)
        {
            if (statistics == null)
            {
                throw new ArgumentNullException("statistics");
            }

            var proxy = new StatisticsGetMaxValuesProxy(statistics);
            proxy.Measurement = measurement;
            // Fire-and-forget: nothing is returned to the caller, and the proxy stays alive only
            // through the event subscription until completion.
            proxy.GetValues();

        }
        #endregion

        #region StatisticsFilterMinMaxValuesProxy
        /// <summary>
        /// Class used to return filter minimum and maximum values, asynchronously.
        /// </summary>
        private class StatisticsFilterMinMaxValuesProxy
        {
            /// <summary>
            /// Storage for protected Statistics property.
            /// </summary>
            private readonly IComputeEngineStatistics _Statistics;

            /// <summary>
            /// Storage for protected Values property.
            /// </summary>
            private IComputeEngineStatisticsValues _Values;

            /// <summary>
            /// Gets or sets the measurement names to retrieve the values for.
            /// </summary>
            public IEnumerable<string> MeasurementNames { get; set; }

            /// <summary>
            /// Gets or sets the measurement to retrieve the values for.
            /// </summary>
            public Measurement[] Measurements { get; set; }

            /// <summary>
            /// Gets or sets the refresh plot action after we get filter minimum and maximum.
            /// </summary>
            /// <value>
            /// The refresh plot action.
            /// </value>
            public Action<IEnumerable<string>, Measurement[], double, double> RefreshPlotAction { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether [get filter value].
            /// </summary>
            /// <value>
            ///   <c>true</c> if [get filter value]; otherwise, <c>false</c>.
            /// </value>
            public bool GetFilterValue { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="StatisticsFilterMinMaxValuesProxy" /> class.
            /// </summary>
            /// <param name="statistics">
            /// The statistics item to retrieve the values for.
            /// </param>
            public StatisticsFilterMinMaxValuesProxy(IComputeEngineStatistics statistics)
            {
                _Statistics = statistics;
            }

            /// <summary>
            /// Handles the <see cref="GetDataCompleted" /> event.
            /// </summary>
            /// <param name="sender">The sender object.</param>
            /// <param name="e">The arguments.</param>
            private void GetDataCompleted(object sender, ComputeEngineGetDataCompletedEventArgs e)
            {
                // Chooses between the filter range and the plain data range, removes the temporary
                // statistics object, and refreshes the plot only when the range is valid.
                _Values = e.Values;
                double min = 0;
                double max = 0;

                if (GetFilterValue)
                {
                    min = _Values.FilterMin;
                    // The filter minimum is capped at AxisMinUpperLimit (100). For example, a
                    // FilterMin of 250 is used as 100, so the axis does not start too far right
                    // when all data lies at the low end.
                    if (min > AxisMinUpperLimit)
                    {
                        // It is too deep when data all at the left of the linear gate and min is the max lower limit.
                        min = AxisMinUpperLimit;
                    }

                    max = _Values.FilterMax;
                }
                else
                {
                    min = _Values.Min;
                    max = _Values.Max;
                }

                // Cleanup runs before the range check, so the statistics object is removed even
                // when no refresh follows.
                this.RemoveEvent();
                _Statistics.Protocol.Statistics.Remove(_Statistics.Id);

                // An empty or inverted range, for example min 100 and max 80 after the cap, skips
                // the refresh, and the plot keeps its current axis.
                if (min >= max)
                {
                    return;
                }

                // RefreshPlotAction must be set, or this throws once a valid range arrives.
                RefreshPlotAction(MeasurementNames, Measurements, min, max);
            }

            /// <summary>
            /// Gets the values.  Requires the compute engine to be idle.
            /// </summary>
            public void GetValues()
            {
                _Statistics.GetDataCompleted += this.GetDataCompleted;
                // UnhandledError is subscribed together with completion so that an engine error
                // during this retrieval is marked handled here and not raised further.
                _Statistics.UnhandledError += this.UnhandledError;
                _Statistics.GetDataAsync();
            }

            /// <summary>
            /// If log conversion error happened at the filter gate creation wizard, we need to cancel the process.
            /// </summary>
            /// <param name="sender">The sender object.</param>
            /// <param name="e">The arguments.</param>
            private void UnhandledError(object sender, ComputeEngineUnhandledErrorEventArgs e)
            {
                // Only marks the error as handled. If GetDataCompleted never fires, both handlers
                // stay attached and the statistics object is not removed.
                e.Handled = true;
            }

            /// <summary>
            /// Removes the event.
            /// </summary>
            public void RemoveEvent()
            {
                _Statistics.GetDataCompleted -= this.GetDataCompleted;
                _Statistics.UnhandledError -= this.UnhandledError;
            }
        }

        /// <summary>
        /// Gets the filter minimum and maximum values of a statistics object.  Requires the compute engine to be idle.
        /// </summary>
        /// <param name="statistics">The analysis statistics.</param>
        /// <param name="measurementNames">The measurement names to retrieve the values for.</param>
        /// <param name="measurements">The measurements to retrieve the values for.</param>
        /// <param name="getFilterValue">if set to <c>true</c> [get filter value].</param>
        /// <param name="refreshPlotAction">The refresh plot action.</param>
        public static void GetValues(
                                    this IComputeEngineStatistics statistics,
                                    IEnumerable<string> measurementNames,
                                    Measurement[] measurements,
                                    bool getFilterValue,
                                    Action<IEnumerable<string>, Measurement[], double, double> refreshPlotAction)
        {
            if (statistics == null)
            {
                throw new ArgumentNullException("statistics");
            }

            var proxy = new StatisticsFilterMinMaxValuesProxy(statistics);
            proxy.MeasurementNames = measurementNames;
            proxy.Measurements = measurements;
            proxy.RefreshPlotAction = refreshPlotAction;
            proxy.GetFilterValue = getFilterValue;
            // Returns before any values exist. refreshPlotAction is called later, and only when a
            // valid range is found.
            proxy.GetValues();
        }
        #endregion
        #endregion
        #endregion

        /// <summary>
        /// Check if a flag exists in this enum
        /// </summary>
        /// <typeparam name="T">type of this enumerator</typeparam>
        /// <param name="type">enumerator</param>
        /// <param name="value">flags to checked</param>
        /// <returns>true if the flag exist</returns>
        public static bool Has<T>(this System.Enum type, T value)
        {
            try
            {
                // Works only for enums whose values fit in an int. A long-based or other non-int
                // underlying type fails the unboxing cast and returns false instead of testing the
                // bits. A value of 0 always returns true.
                return (((int)(object)type & (int)(object)value) == (int)(object)value);
            }
            catch (InvalidCastException)
            {
                return false;
            }
        }

        /// <summary>
        /// Measures and waits for the compute engine to finish calculating and measure again.
        /// Allows us to measure correctly for plots that compute data.
        /// </summary>
        /// <param name="element">The element to measure.</param>
        /// <param name="constraint">The layout slot avaiable.</param>
        public static void MeasureWithComputedData(this UIElement element, Size constraint)
        {
            // The first measure starts any plot computation. The waits let it finish, and the
            // second measure then sizes the element with the computed data.
            element.Measure(constraint);
            if (KaluzaComputeEngine.Current != null)
            {
                // Waiting twice allows for work queued as a result of the first wait finishing.
                KaluzaComputeEngine.Current.Wait(DispatcherPriority.Loaded);
                KaluzaComputeEngine.Current.Wait(DispatcherPriority.Loaded);
            }

            element.Measure(constraint);
        }

        /// <summary>
        /// Returns color value base on wavelength of laser.
        /// </summary>
        /// <param name="laserInformation">
        /// The laser Information.
        /// </param>
        /// <returns>
        /// A Color value.
        /// </returns>
        public static Color ResolveColor(this LaserInformation laserInformation)
        {
            int wavelength = laserInformation.Wavelength;

            double red = 0;
            double green = 0;
            double blue = 0;

            // Approximates visible-spectrum colours piecewise from 380 to 780 nm. Anything outside
            // that range stays black. For example, 488 nm gives green (488-440)/50 = 0.96, which
            // is RGB (0,245,255).
            if (wavelength >= 380 && wavelength < 440)
            {
                red = -1D * (wavelength - 440D) / (440D - 380D);
                green = 0D;
                blue = 1D;
            }
            else if (wavelength >= 440 && wavelength < 490)
            {
                red = 0D;
                green = (wavelength - 440D) / (490D - 440D);
                blue = 1D;
            }
            else if (wavelength >= 490 && wavelength < 510)
            {
                red = 0D;
                green = 1D;
                blue = -1D * (wavelength - 510D) / (510D - 490D);
            }
            else if (wavelength >= 510 && wavelength < 580)
            {
                red = (wavelength - 510D) / (580D - 510D);
                green = 1D;
                blue = 0D;
            }
            else if (wavelength >= 580 && wavelength < 645)
            {
                red = 1D;
                green = -1D * (wavelength - 645D) / (645D - 580D);
                blue = 0D;
            }
            else if (wavelength >= 645 && wavelength < 780)
            {
                red = 1D;
                green = 0D;
                blue = 0D;
            }

            // Each channel lies between 0 and 1, so 255 times it is at most 255 and fits a byte
            // without overflow.
            byte r = (byte)Math.Round(255D * red);
            byte g = (byte)Math.Round(255D * green);
            byte b = (byte)Math.Round(255D * blue);

            return Color.FromRgb(r, g, b);
        }

        /// <summary>
        /// Gets the function parameter count.
        /// </summary>
        /// <param name="sText">The s text.</param>
        /// <param name="iPosition">The position.</param>
        /// <param name="iFunctionEndPosition">The function end position.</param>
        /// <returns>number of parameters.</returns>
        public static int GetFunctionParameterCount(string sText, int iPosition, out int iFunctionEndPosition)
        {
            // Counts the parameters of the innermost function call around iPosition. It scans
            // right for the first ')', left for the nearest '(', and counts commas between them.
            // For example, "f(a,b)" with iPosition 3 gives 2, and iFunctionEndPosition is 0, the
            // character just before '('.
            int count = 0;
            iFunctionEndPosition = 0;
            int iEndPosition = 0;
            int iBeginPosition = 0;
            for (int idx = iPosition; idx < sText.Length; idx++)
            {
                char ch = sText[idx];

                if (ch == ')')
                {
                    iEndPosition = idx;
                    break;
                }
            }

            // Starts at iPosition itself, which must be less than sText.Length, or the indexer
            // throws.
            for (int idx = iPosition; idx >= 0; idx--)
            {
                char ch = sText[idx];

                if (ch == '(')
                {
                    iFunctionEndPosition = idx - 1;
                    iBeginPosition = idx;
                    break;
                }
            }

            // If no ')' is found, iEndPosition stays 0 and no commas are counted, so the result is
            // 1. The minimum result is always 1, even for empty parentheses.
            for (int idx = iBeginPosition; idx < iEndPosition; idx++)
            {
                char ch = sText[idx];

                if (ch == ',')
                {
                    count++;
                }
            }

            return count + 1;
        }

        /// <summary>
        /// Applies the user's text format options to the default sheet item text formats.
        /// </summary>
        public static void SetDefaultTextFormatsFromSettings()
        {
            // Writes to shared static defaults, so sheet items that use the defaults pick up these
            // settings from then on.
            SheetItem.DefaultTitleFormat.Bold = Settings.Default.User_Options_TitleIsBold;
            SheetItem.DefaultAxisFormat.Bold = Settings.Default.User_Options_AxisIsBold;
            SheetItem.DefaultTextFormat.Bold = Settings.Default.User_Options_ContentIsBold;
            SheetItem.DefaultStatisticsFormat.Bold = Settings.Default.User_Options_StatisticsIsBold;

            SheetItem.DefaultTitleFormat.FontSize = Settings.Default.User_Options_TitleFontSize;
            SheetItem.DefaultAxisFormat.FontSize = Settings.Default.User_Options_AxisFontSize;
            SheetItem.DefaultTextFormat.FontSize = Settings.Default.User_Options_ContentFontSize;
            SheetItem.DefaultStatisticsFormat.FontSize = Settings.Default.User_Options_StatisticsFontSize;

            SheetItem.DefaultTitleFormat.FontFamily = Settings.Default.User_Options_TitleFontFamily;
            SheetItem.DefaultAxisFormat.FontFamily = Settings.Default.User_Options_AxisFontFamily;
            SheetItem.DefaultTextFormat.FontFamily = Settings.Default.User_Options_ContentFontFamily;
            SheetItem.DefaultStatisticsFormat.FontFamily = Settings.Default.User_Options_StatisticsFontFamily;

            // A new solid ColorPattern is built for each format so the four formats never share
            // one instance.
            SheetItem.DefaultTitleFormat.ForegroundColor = new ColorPattern { Color = Settings.Default.User_Options_TitleFontColor, Pattern = Pattern.Solid };
            SheetItem.DefaultAxisFormat.ForegroundColor = new ColorPattern { Color = Settings.Default.User_Options_AxisFontColor, Pattern = Pattern.Solid };
            SheetItem.DefaultTextFormat.ForegroundColor = new ColorPattern { Color = Settings.Default.User_Options_ContentFontColor, Pattern = Pattern.Solid };
            SheetItem.DefaultStatisticsFormat.ForegroundColor = new ColorPattern { Color = Settings.Default.User_Options_StatisticsFontColor, Pattern = Pattern.Solid };
        }

        /// <summary>
        /// Caches the FontFamily objects for better performance
        /// </summary>
        private static Dictionary<string, FontFamily> FontFamilyMap = new Dictionary<string, FontFamily>();

        /// <summary>
        /// Converts a string to FontFamily.  Uses a static map to avoid expensive calls to FontFamilyConverter
        /// </summary>
        /// <param name="familyName">Name of a font family to convert</param>
        /// <returns>converted FontFamily</returns>
        public static FontFamily FontFamilyClass(this string familyName)
        {
            // Null or empty names return null and are never added to the cache.
            if (string.IsNullOrEmpty(familyName))
            {
                return null;
            }

            // The cache is a plain Dictionary with no locking, so it is meant to be used from one
            // thread. Entries are never evicted, and a name the converter cannot map would be
            // cached as null.
            if (!FontFamilyMap.ContainsKey(familyName))
            {
                var ffc = new FontFamilyConverter();
                FontFamilyMap[familyName] = ffc.ConvertFromInvariantString(familyName) as FontFamily;
            }
            
            return FontFamilyMap[familyName];
        }

        /// <summary>
        /// Given a textformat struct, convert the fontfamily field into a FontFamily type.
        /// </summary>
        /// <param name="format">A TextFormat struct</param>
        /// <returns>Converted FontFamily or null if the fontfamily field is null</returns>
        public static FontFamily FontFamilyClass(this TextFormat format)
        {
            return format.FontFamily.FontFamilyClass();
        }
    }
}
