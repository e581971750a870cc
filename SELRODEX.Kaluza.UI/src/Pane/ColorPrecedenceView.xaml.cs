/*
 * Runs the view that lists enabled and disabled gates, lets the user reorder the enabled gates,
 * rename them, recolor them, enable or disable them and delete them, and keeps a list of colors in
 * use. Each user action copies the selected gate names into GateCache, hands them to the
 * presenter, then looks the same names up again in the presenter's EnabledGates or DisabledGates
 * to restore the selection. Model changes flow back through ModelChanged, which re-sorts the
 * disabled view, rebuilds UsedColors and mirrors a GateSelection from this presenter. Rows of
 * gridMain are switched between star and pixel heights by the expander, size and splitter
 * handlers, with the Cache field carrying the disabled row's height between collapse and expand.
 * Rename and disable feedback comes from a snapshot image and a glow rectangle animated on a
 * canvas.
 */
namespace SELRODEX.Kaluza.UI.Pane
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model;
    using SELRODEX.Kaluza.UI.Common;
    using SELRODEX.Kaluza.UI.Common.Actions;
    using SELRODEX.Kaluza.UI.Common.Resources;
    using SELRODEX.Kaluza.UI.Properties;

    /// <summary>
    /// Interaction logic for ColorPrecedenceView.xaml
    /// </summary>
    public partial class ColorPrecedenceView : BaseView
    {
        /// <summary>
        /// Minimum height for the disabled gates list when expanded.
        /// </summary>
        public static readonly double DisabledExpandedMinHeight = 70;

        /// <summary>
        /// The default event color first, then one entry per enabled gate's color in list order;
        /// UpdateUsedColors keeps it in that shape.
        /// </summary>
        private ObservableCollection<ColorPattern> _UsedColors = new ObservableCollection<ColorPattern>();

        /// <summary>
        /// Created in OnLinked and detached in OnUnlinked; the enabled and disabled lists each get
        /// their own advisor.
        /// </summary>
        private EnabledPrecedenceDragAndDropAdvisor EnabledDragDrop;

        private DisabledPrecedenceDragAndDropAdvisor DisabledDragDrop;

        /// <summary>
        /// Disabled row height to restore on expand. A GridLength that was never assigned is Auto,
        /// so the first expansion computes it with CalculateCache.
        /// </summary>
        private System.Windows.GridLength Cache;

        /// <summary>
        /// Names of the gates the current action works on, shared by the move, enable or disable
        /// and animation handlers; names are kept rather than gate objects so the same gates can be
        /// found again after the presenter changes its collections.
        /// </summary>
        private Collection<string> GateCache = new Collection<string>();

        /// <summary>
        /// Set false when a shrink storyboard starts and true on its first Completed, so
        /// ChangeEnabledState runs once per disable animation.
        /// </summary>
        private bool ShrinkCompleted;

        /// <summary>
        /// True only while Expander_Loaded restores a saved state, so SetExpanderState does not
        /// write that restore back into ExpanderStates.
        /// </summary>
        private bool UpdatingExpanders;

        /// <summary>
        /// Last expanded state of each group expander in the disabled list, keyed by the group's
        /// Name, so groups keep their state when their expanders are recreated.
        /// </summary>
        private Dictionary<object, bool> ExpanderStates = new Dictionary<object, bool>();

        /// <summary>
        /// The rename fade animation in flight, kept so its Completed handler can be detached
        /// before a new one replaces it or when the view is unlinked.
        /// </summary>
        private DoubleAnimation Fadeout;

        /// <summary>
        /// Initializes a new instance of the ColorPrecedenceView class.
        /// </summary>
        public ColorPrecedenceView()
        {
            this.InitializeComponent();
            // XAML bindings resolve against the view itself, for example against UsedColors.
            this.DataContext = this;
        }

        /// <summary>
        /// Disables all controls while the program is using the accelerated path to look for conflicts.
        /// This cannot be done through MVP bindings because input to the controls is pumping the
        /// message queue while editing and we may have to disable fairly deep in that before we can get
        /// the new<see cref="SELRODEX.Kaluza.Model.Attributes"/> loaded.
        /// </summary>
        public void DisableControls()
        {
            this.DefaultEventColor.IsEnabled = false;
            this.DataSetBox.IsEnabled = false;
            this.lbEnabled.IsEnabled = false;
            this.PreBtns.IsEnabled = false;
            this.EnableDisable.IsEnabled = false;
            // The disabled list is switched off through its own DisabledContent flag instead of
            // IsEnabled. Nothing in this class turns these controls back on.
            this.lbDisabled.DisabledContent = true;
        }

        public ObservableCollection<ColorPattern> UsedColors
        {
            get { return this._UsedColors; }
        }

        /// <summary>
        /// Exposes the named list controls and expander to other types in the assembly.
        /// </summary>
        internal ListBox EnabledList { get { return this.lbEnabled; } }
        internal ListBox DisabledList { get { return this.lbDisabled; } }
        internal Expander DisabledHeader { get { return this.ExpDisabled; } }

        #region Architecture

        /// <summary>
        /// Does any preparational operations needed on the view side
        /// after it has been linked to the presentation.
        /// </summary>
        /// <param name="e">Event params provided by the base</param>
        protected override void OnLinked(EventArgs e)
        {
            base.OnLinked(e);

            // Both generators share one handler, which re-evaluates both lists whichever of them
            // raised the event.
            this.lbEnabled.ItemContainerGenerator.StatusChanged += new EventHandler(this.ItemContainerGenerator_StatusChanged);
            this.lbDisabled.ItemContainerGenerator.StatusChanged += new EventHandler(this.ItemContainerGenerator_StatusChanged);

            // The advisors need the presenter, so they can only be built once the view is linked.
            this.EnabledDragDrop = new EnabledPrecedenceDragAndDropAdvisor(this.Presenter, this);
            this.DisabledDragDrop = new DisabledPrecedenceDragAndDropAdvisor(this.Presenter, this);

            this.DataSetBox.AttributesPresenter = this.Presenter;

            // UsedColors reads the presenter's default color and enabled gates, so it is first
            // filled here rather than in the constructor.
            this.UpdateUsedColors();
        }

        /// <summary>
        /// Does any cleaning or similar needed when this view has been unlinked
        /// from the presentation - usually because it has been swapped out.
        /// </summary>
        /// <param name="e">Event params</param>
        protected override void OnUnlinked(EventArgs e)
        {
            // Removing a freshly created delegate works because delegates for the same method and
            // target compare equal.
            this.lbEnabled.ItemContainerGenerator.StatusChanged -= new EventHandler(this.ItemContainerGenerator_StatusChanged);
            this.lbDisabled.ItemContainerGenerator.StatusChanged -= new EventHandler(this.ItemContainerGenerator_StatusChanged);

            // Detaches any pending fade so its handler does not run against an unlinked view.
            if (this.Fadeout != null)
            {
                this.Fadeout.Completed -= this.Fadeout_Completed;
            }

            base.OnUnlinked(e);

            // The advisors are detached after the base unlink has run.
            this.EnabledDragDrop.Detach();
            this.DisabledDragDrop.Detach();
        }

        #endregion

        #region MVP Wire-up

        /// <summary>
        /// Gets the model object.
        /// </summary>
        /// <value>
        /// The <see cref="AnalysisModel"/> object, strongly typed.
        /// </value>
        /// <returns>
        /// The <see cref="AnalysisModel"/> object, strongly typed.
        /// </returns>
        public AnalysisModel Model
        {
            get
            {
                return (AnalysisModel)base.Model;
            }
        }

        /// <summary>
        /// Gets the presenter object.
        /// </summary>
        /// <value>
        /// The <see cref="ColorPrecedencePresenter"/> object, strongly typed.
        /// </value>
        /// <returns>
        /// The <see cref="ColorPrecedencePresenter"/> object, strongly typed.
        /// </returns>
        public ColorPrecedencePresenter Presenter
        {
            get
            {
                return (ColorPrecedencePresenter)base.Presenter;
            }
        }

        /// <summary>
        /// React to the model being changed where we need to such as refreshing
        /// the disabled gates collection view.
        /// </summary>
        /// <param name="e">
        /// The <see cref="SELRODEX.Kaluza.Core.ModelChangedEventArgs"/> instance containing information about the change.
        /// </param>
        protected override void ModelChanged(SELRODEX.Kaluza.Core.ModelChangedEventArgs e)
        {
            base.ModelChanged(e);

            // The disabled list's source is only refreshed when it is a CollectionView and its
            // items are no longer in sorted order, which avoids rebuilding the grouped view on
            // every model change.
            CollectionView view = this.lbDisabled.ItemsSource as CollectionView;

            if (view != null && this.RefreshNeededDisabled())
            {
                view.Refresh();
            }

            // Runs on every model change; UpdateUsedColors only clears and refills the collection
            // when its contents no longer match.
            this.UpdateUsedColors();

            // Only selections raised for this view's presenter are mirrored, and only when they
            // are GateSelection instances; other selections return without touching the lists.
            if (e != null && e.Selection != null && e.Selection.Presenter == this.Presenter)
            {
                GateSelection gateSelection = e.Selection as GateSelection;
                if (gateSelection == null)
                {
                    return;
                }

                this.AdjustSelection(gateSelection);
            }
        }

        /// <summary>
        /// Looks through the disabled list to see if it needs to refresh the view.
        /// </summary>
        /// <returns>True or false</returns>
        private bool RefreshNeededDisabled()
        {
            // Walks adjacent pairs and reports true at the first pair out of order, sorting by
            // GateType and then by case-insensitive Name under the current culture; an empty or
            // one-item list returns false. Equal names count as out of order: with two gates of
            // the same type named "b" then "a", or "a" then "a", the method returns true.
            for (int i = 1; i < this.lbDisabled.Items.Count; i++)
            {
                ObservableGate first = this.lbDisabled.Items[i - 1] as ObservableGate;
                ObservableGate second = this.lbDisabled.Items[i] as ObservableGate;

                if (first.GateType > second.GateType)
                {
                    return true;
                }
                else if (first.GateType == second.GateType && string.Compare(first.Name, second.Name, true, CultureInfo.CurrentCulture) >= 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Readjust this view's selection to match the one
        /// indicated.
        /// </summary>
        /// <param name="selection">The new selection</param>
        private void AdjustSelection(GateSelection selection)
        {
            // Each name is looked up in EnabledGates first and only then in DisabledGates, so it
            // lands in at most one list; names found in neither collection are dropped.
            List<ObservableGate> enabled = new List<ObservableGate>();
            List<ObservableGate> disabled = new List<ObservableGate>();

            foreach (string name in selection.GateNames)
            {
                ObservableGate gate = this.Presenter.EnabledGates.FirstOrDefault(G => G.Name == name);
                if (gate != null)
                {
                    enabled.Add(gate);
                    continue;
                }

                gate = this.Presenter.DisabledGates.FirstOrDefault(G => G.Name == name);
                if (gate != null)
                {
                    disabled.Add(gate);
                }
            }

            // Each list's selection is cleared and replaced only when at least one requested gate
            // belongs to it.
            if (enabled.Count != 0)
            {
                this.lbEnabled.SelectedItems.Clear();
                foreach (ObservableGate gate in enabled)
                {
                    this.lbEnabled.SelectedItems.Add(gate);
                }

                // ScrollIntoView is skipped while the list is not visible; the selection is still
                // applied.
                if (this.lbEnabled.IsVisible)
                {
                    this.lbEnabled.ScrollIntoView(this.lbEnabled.SelectedItems[0]);
                }
            }

            if (disabled.Count != 0)
            {
                this.lbDisabled.SelectedItems.Clear();
                foreach (ObservableGate gate in disabled)
                {
                    this.lbDisabled.SelectedItems.Add(gate);
                }

                if (this.lbDisabled.IsVisible)
                {
                    this.lbDisabled.ScrollIntoView(this.lbDisabled.SelectedItems[0]);
                }
            }
        }

        /// <summary>
        /// Updates the used colors list.
        /// </summary>
        private void UpdateUsedColors()
        {
            // Rebuilds UsedColors only when its contents no longer match the presenter, so bound
            // controls are not reset on every model change. A match needs the right count, the
            // default color at index 0, and the same number of each color as the enabled gates
            // plus one default. Example: enabled gates red and blue with default green give the
            // table {red:1, blue:1, green:1}, matched by [green, blue, red] as well as [green,
            // red, blue], because only index 0 is compared by position.
            bool rebuild = false;

            #region Check whether the Used Colors collection is already consistent.

            // An empty UsedColors gives Count - 1 = -1, which never equals an item count, so index
            // 0 is never read from an empty collection.
            if (this.lbEnabled.Items.Count != this.UsedColors.Count - 1)
            {
                rebuild = true;
            }
            else
            {
                if (!this.UsedColors[0].Equals(this.Presenter.DefaultEventColor))
                {
                    rebuild = true;
                }
                else
                {
                    // Counts how many times each color is wanted: once per enabled gate, plus one
                    // for the default event color.
                    Dictionary<ColorPattern, int> table = new Dictionary<ColorPattern, int>();
                    foreach (ObservableGate gate in this.Presenter.EnabledGates)
                    {
                        if (table.ContainsKey(gate.Color))
                        {
                            table[gate.Color]++;
                        }
                        else
                        {
                            table.Add(gate.Color, 1);
                        }
                    }

                    if (table.ContainsKey(this.Presenter.DefaultEventColor))
                    {
                        table[this.Presenter.DefaultEventColor]++;
                    }
                    else
                    {
                        table.Add(this.Presenter.DefaultEventColor, 1);
                    }

                    // Every wanted color must appear in UsedColors exactly as often as counted.
                    foreach (ColorPattern cp in table.Keys)
                    {
                        if (this.UsedColors.Count(C => C == cp) != table[cp])
                        {
                            rebuild = true;
                            break;
                        }
                    }

                    // Catches colors present in UsedColors that no enabled gate or default uses.
                    if (!rebuild)
                    {
                        for (int i = 0; i < this.UsedColors.Count; i++)
                        {
                            if (!table.ContainsKey(this.UsedColors[i]))
                            {
                                rebuild = true;
                                break;
                            }
                        }
                    }
                }
            }

            #endregion

            // Rebuilds in the fixed shape: default color first, then the enabled gates' colors in
            // list order.
            if (rebuild)
            {
                this.UsedColors.Clear();
                this.UsedColors.Add(this.Presenter.DefaultEventColor);
                foreach (ObservableGate gate in this.Presenter.EnabledGates)
                {
                    this.UsedColors.Add(gate.Color);
                }
            }
        }
        #endregion

        #region Event Handlers

        private void ExpDisabled_Expanded(object sender, RoutedEventArgs e)
        {
            // First expansion, or any expansion while the cached value is Auto, computes a star or
            // pixel height with CalculateCache.
            if (this.Cache.IsAuto)
            {
                this.Cache = this.CalculateCache();
            }

            this.rowDisabled.Height = this.Cache;
        }

        private void ExpDisabled_Collapsed(object sender, RoutedEventArgs e)
        {
            // A rename fade or disable glow still showing is stopped so the snapshot does not
            // linger over a collapsing list.
            if (this.Animator.IsVisible)
            {
                this.ClearAnimations();
            }

            // Remembers the current disabled row height, star or pixel, for the next expansion.
            this.Cache = new GridLength(this.rowDisabled.Height.Value, this.rowDisabled.Height.GridUnitType);

            // An Auto row lets the collapsed expander shrink to its header.
            this.rowDisabled.Height = new GridLength(0, GridUnitType.Auto);

            // Selected disabled gates are dropped while their list is hidden.
            this.lbDisabled.SelectedItems.Clear();
        }

        private void EnableDisable_Click(object sender, RoutedEventArgs e)
        {
            this.EnableDisableSelected();
        }

        private void EnableDisableSelected()
        {
            // The enabled list takes priority: when gates are selected there they are disabled,
            // otherwise selected disabled gates are enabled.
            if (this.lbEnabled.SelectedItems.Count > 0)
            {
                this.GateCache.Clear();
                foreach (ObservableGate g in this.lbEnabled.SelectedItems)
                {
                    this.GateCache.Add(g.Name);
                }

                // When the disabled list is collapsed, the disable runs as an animation and the
                // presenter call waits for Shrink_Completed, which reads the same GateCache names.
                if (!this.ExpDisabled.IsExpanded)
                {
                    this.DoDisableAnimation();
                    return;
                }

                // Only when the presenter reports a change are the moved gates reselected in the
                // other list and focus moved there.
                if (this.Presenter.ChangeEnabledState(this.GateCache))
                {
                    this.lbDisabled.SelectedItems.Clear();
                    foreach (string gname in this.GateCache)
                    {
                        // Relies on each cached name being present in DisabledGates after a
                        // successful change, since First throws when no gate matches.
                        this.lbDisabled.SelectedItems.Add(this.Presenter.DisabledGates.First(g => g.Name == gname));
                    }

                    this.lbDisabled.Focus();
                }

            }
            else if (this.lbDisabled.SelectedItems.Count > 0)
            {
                this.GateCache.Clear();
                foreach (ObservableGate g in this.lbDisabled.SelectedItems)
                {
                    this.GateCache.Add(g.Name);
                }

                // The mirror case: the gates just enabled are reselected in the enabled list,
                // found by name.
                if (this.Presenter.ChangeEnabledState(this.GateCache))
                {
                    this.lbEnabled.SelectedItems.Clear();
                    foreach (string gname in this.GateCache)
                    {
                        this.lbEnabled.SelectedItems.Add(this.Presenter.EnabledGates.First(g => g.Name == gname));
                    }

                    this.lbEnabled.Focus();
                }
            }
        }

        private void DoDisableAnimation()
        {
            // Stops any earlier snapshot or glow animation before starting this one.
            this.ClearAnimations();
            Storyboard st = new Storyboard();
            st.Completed += this.Shrink_Completed;
            // Reset so the next Completed of this storyboard triggers the presenter call.
            this.ShrinkCompleted = false;
            // Only realized containers can be animated; selected gates scrolled out of view have
            // no container and are skipped.
            foreach (object gate in this.lbEnabled.SelectedItems)
            {
                DependencyObject zz = this.lbEnabled.ItemContainerGenerator.ContainerFromItem(gate);
                ListBoxItem LBI = zz as ListBoxItem;
                if (LBI != null)
                {
                    // Each selected row's height goes from its current actual height to 0 over 200
                    // ms.
                    DoubleAnimation heightAnim = new DoubleAnimation(LBI.ActualHeight, 0, new Duration(TimeSpan.FromMilliseconds(200)));
                    st.Children.Add(heightAnim);
                    Storyboard.SetTarget(heightAnim, LBI);
                    Storyboard.SetTargetProperty(heightAnim, new PropertyPath(FrameworkElement.HeightProperty));
                }
            }

            // The glow rectangle fades in over one second and back out, because AutoReverse plays
            // the animation forward and then backward.
            DoubleAnimation glowAnim = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(1000)));
            glowAnim.By = 0.1;
            glowAnim.AutoReverse = true;

            this.rectGlow.BeginAnimation(System.Windows.UIElement.OpacityProperty, glowAnim);

            // Starting the storyboard with this view as the containing object lets the targets set
            // through SetTarget be resolved.
            st.Begin(this);
        }

        private void Shrink_Completed(object sender, EventArgs e)
        {
            // The sender is the storyboard's clock group; its handler is removed so it cannot fire
            // again for this storyboard.
            ClockGroup cg = sender as ClockGroup;
            cg.Completed -= this.Shrink_Completed;
            // A second completion for the same animation is ignored, so the gates in GateCache are
            // toggled once.
            if (this.ShrinkCompleted)
            {
                return;
            }

            this.ShrinkCompleted = true;
            // The real state change happens only here, after the rows have visually shrunk.
            this.Presenter.ChangeEnabledState(this.GateCache);
        }

        private void TxtName_TextChanged(object sender, TextChangedEventArgs e)
        { 
            // we don't want this firing while we're initializing
            if (this.Presenter.Updating)
            {
                return;
            }

            // Quickly validate while typing (rough idea.. could still be bad, but won't be unexpected),
            // and provide feedback to user (visually)
            TextBox te = sender as TextBox;
            
            // Validation runs on the trimmed text for the gate behind this text box; only the
            // style changes here, and the name itself is committed in TxtName_LostFocus.
            if (this.Presenter.ValidateGateName(GateFromControl(sender), te.Text.Trim()))
            {
                // A valid name restores the default TextBox style; an invalid one switches to the
                // error style.
                te.Style = Kaluza.UI.Common.Resources.AllStyles.FindResource<Style>(this, typeof(TextBox));
            }
            else
            {
                te.Style = Kaluza.UI.Common.Resources.AllStyles.FindResource<Style>(this, "txtPadlessErrorStyle");
            }
        }

        /// <summary>
        /// Catch the return key to trigger a LostFocus event.
        /// </summary>
        private void TxtName_KeyUp(object sender, KeyEventArgs e)
        {
            // Return commits the name by running the same path as losing focus, with null event
            // args, which that handler never reads.
            if (e.Key == Key.Return)
            {
                this.TxtName_LostFocus(sender, null);
                return;
            }

            if (e.Key == Key.Escape)
            {
                // Escape discards the edit: UpdateTarget copies the bound source value back into
                // the text box.
                BindingExpression be = BindingOperations.GetBindingExpression(sender as TextBox, TextBox.TextProperty);
                be.UpdateTarget();

                // Focus moves back to the row holding the text box.
                FocusListBoxItem(sender as DependencyObject);
            }
        }

        /// <summary>
        /// Update the gate name when the text field loses focus.
        /// Don't set the property unless the name is valid.
        /// </summary>
        private void TxtName_LostFocus(object sender, RoutedEventArgs e)
        {
            // Commits a rename. The box's screen position is captured before any change so the
            // fade snapshot can be drawn where the box was, then the name is validated, passed to
            // the presenter, the error style cleared, the fade started and, when the presenter
            // asks for it, the renamed gate reselected.
            TextBox box = sender as TextBox;

            if (!box.IsVisible)
            {
                // This can get fired for items going invisible as well
                // (in which case we should ignore it).
                return;
            }

            // Screen coordinates are later converted into the animation canvas's coordinates by
            // CreateFadeAnimation.
            Point p = box.PointToScreen(new Point(0, 0));
            string newName = box.Text.Trim();

            // The owning list is found before the presenter may change the collections.
            ListBox owner = box.FindVisualParent<ListBox>();
            bool needSelectionAdjustment = false;
            // An invalid trimmed name is rejected by restoring the bound value into the box.
            if (!this.Presenter.ValidateGateName(GateFromControl(sender), newName))
            {
                // Invalid names are rejected by setting the text back to the original value
                BindingExpression be = BindingOperations.GetBindingExpression(box, TextBox.TextProperty);
                be.UpdateTarget();     // Forces the binding to take effect - TwoWay bindings depend on the target control's value getting pushed back all the way to the model

                FocusListBoxItem(box);
            }
            else
            {
                // The presenter's result decides whether the list selection must be rebuilt around
                // the renamed gate; when it is false the box is reset from its binding and focus
                // returns to its row.
                needSelectionAdjustment = this.Presenter.GateNameLostFocus(GateFromControl(box), newName);
                if (!needSelectionAdjustment)
                {
                    BindingExpression be = BindingOperations.GetBindingExpression(box, TextBox.TextProperty);
                    be.UpdateTarget();     // Forces the binding to take effect - TwoWay bindings depend on the target control's value getting pushed back all the way to the model

                    FocusListBoxItem(box);
                }
            }
            
            // cancel the error coloring whether valid or not
            box.Style = Kaluza.UI.Common.Resources.AllStyles.FindResource<Style>(this, typeof(TextBox));

            // Detaches the previous fade's handler before the field is replaced so an older
            // animation cannot clear the new one.
            if (this.Fadeout != null)
            {
                this.Fadeout.Completed -= this.Fadeout_Completed;
            }

            // The snapshot of the edited box fades out from where the box was, whether or not the
            // name was accepted.
            this.Fadeout = this.CreateFadeAnimation(box, p);
            this.Animator.Visibility = Visibility.Visible;
            this.Animator.BeginAnimation(System.Windows.UIElement.OpacityProperty, this.Fadeout);

            // The renamed gate is found by its new name in the collection that matches the owning
            // list and becomes the only selection.
            if (needSelectionAdjustment)
            {
                owner.SelectedItems.Clear();

                ObservableGate gate;

                if (owner != this.lbEnabled)
                {
                    gate = this.Presenter.DisabledGates.First(G => G.Name == newName);
                }
                else
                {
                    gate = this.Presenter.EnabledGates.First(G => G.Name == newName);
                }
                owner.SelectedItems.Add(gate);

                FocusListBoxItem(gate, owner);
            }
        }

        private void ColorPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This is called when we are initializing Presenter
            if (this.Presenter.Updating)
            {
                return;
            }

            ColorPicker picker = sender as ColorPicker;

            // Passes the row's gate and the picked ColorPattern to the presenter; changes made
            // while the presenter is updating were returned from above.
            this.Presenter.ChangeGateColor(GateFromControl(sender), (ColorPattern)picker.SelectedItem);
        }

        private void ColorPicker_DropDownOpened(object sender, EventArgs e)
        {
            ColorPicker picker = sender as ColorPicker;

            // Only acts while the drop-down is actually open.
            if (!picker.IsDropDownOpen)
            {
                return;
            }

            // Finds the row that hosts this picker; pickers outside a row, or rows not from the
            // enabled list, are ignored.
            MultiselectListBoxItem selectedItem = picker.FindVisualParent<MultiselectListBoxItem>();
            if (selectedItem == null)
            {
                return;
            }

            // ItemFromContainer maps the row back to its gate; a row from another list does not
            // yield a gate here and the method returns.
            ObservableGate gate = this.lbEnabled.ItemContainerGenerator.ItemFromContainer(selectedItem) as ObservableGate;
            if (gate == null)
            {
                return;
            }

            // A gate already in the selection leaves a multi-selection intact; otherwise the
            // picker's gate becomes the only selected gate.
            if (!this.lbEnabled.SelectedItems.Contains(gate))
            {
                this.lbEnabled.SelectedItems.Clear();
                this.lbEnabled.SelectedItems.Add(gate); // don't use ChangeSelections or the ColorPicker won't be able to retain the selection focus
            }
        }

        private static void FocusListBoxItem(DependencyObject control)
        {
            // Finds the gate and its owning list from any control inside a row, then focuses that
            // row.
            ObservableGate gate = GateFromControl(control);
            ListBox owner = control.FindVisualParent<ListBox>();

            FocusListBoxItem(gate, owner);
        }

        private static void FocusListBoxItem(ObservableGate gate, ListBox box)
        {
            // Only realized containers can be focused; for an item without one this does nothing.
            ListBoxItem item = box.ItemContainerGenerator.ContainerFromItem(gate) as ListBoxItem;
            if (item != null)
            {
                item.Focus();                    // This is really just a backup so that user doesn't lose track of currently selected item, since validation fails
            }
        }

        /// <summary>
        /// Keeps each list from taking mouse input while its containers are being generated, and
        /// turns hit testing back on once the status is ContainersGenerated.
        /// </summary>
        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            // Disable list boxes until logic has regenerated the UI
            if (this.lbEnabled.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
            {
                this.lbEnabled.IsHitTestVisible = false;
            }
            else
            {
                this.lbEnabled.IsHitTestVisible = true;
            }
            if (this.lbDisabled.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
            {
                this.lbDisabled.IsHitTestVisible = false;
            }
            else
            {
                this.lbDisabled.IsHitTestVisible = true;
            }
        }

        /// <summary>
        /// Gets the ObservableGate that belongs to the control
        /// </summary>
        private static ObservableGate GateFromControl(object control)
        {
            // Walks up the visual tree to the nearest ListBox and ListBoxItem around the control
            // and asks the list for the data item behind that container; an item that is not an
            // ObservableGate yields null.
            DependencyObject element = control as DependencyObject;
            ListBox box = element.FindVisualParent<ListBox>();
            ListBoxItem item = element.FindVisualParent<ListBoxItem>();
            object gate = box.ItemContainerGenerator.ItemFromContainer(item);
            return gate as ObservableGate;
        }

        /// <summary>
        /// Clears animations on animator and its glow effect.
        /// </summary>
        private void ClearAnimations()
        {
            // Passing null to BeginAnimation removes the animation, so each property drops back to
            // its base value before the snapshot is hidden.
            this.Animator.BeginAnimation(Canvas.TopProperty, null);
            this.Animator.BeginAnimation(Canvas.LeftProperty, null);
            this.Animator.BeginAnimation(System.Windows.UIElement.OpacityProperty, null);
            this.rectGlow.BeginAnimation(System.Windows.UIElement.OpacityProperty, null);
            this.Animator.Visibility = Visibility.Hidden;
        }

        private DoubleAnimation CreateFadeAnimation(FrameworkElement fe, Point p)
        {
            // Fades from fully opaque to transparent over 150 ms; its completion hides the
            // snapshot through Fadeout_Completed.
            DoubleAnimation anim = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromMilliseconds(150)));
            anim.By = 0.1;
            anim.Completed += this.Fadeout_Completed;

            // Create bitmap
            var renderTargetBitmap = new RenderTargetBitmap((int)fe.ActualWidth, (int)fe.ActualHeight, 96d, 96d, PixelFormats.Pbgra32);
            // Draws the element into a bitmap at 96 DPI; the width and height are truncated to
            // whole pixels, so a box 120.6 wide gives a 120-pixel bitmap.
            renderTargetBitmap.Render(fe);

            // Converts the screen point captured before the edit into canvas coordinates so the
            // snapshot covers the box's old place.
            Point location = this.canvasAnimation.PointFromScreen(p);

            // Stops earlier animations before the image and its position are replaced.
            this.ClearAnimations();
            this.Animator.Source = renderTargetBitmap;
            this.Animator.Width = fe.ActualWidth;
            this.Animator.Height = fe.ActualHeight;
            Canvas.SetLeft(this.Animator, location.X);
            Canvas.SetTop(this.Animator, location.Y);

            return anim;
        }
             
        private void Fadeout_Completed(object sender, EventArgs e)
        {
            // The sender is the animation's clock; detaching from it means this handler runs at
            // most once for that clock.
            AnimationClock clock = sender as AnimationClock;
            clock.Completed -= this.Fadeout_Completed;
            this.ClearAnimations();
        }

        private void AllUp_Click(object sender, RoutedEventArgs e)
        {
            // Moves the selected enabled gates to the top, reselects them by name and scrolls to
            // the first cached name.
            if (this.lbEnabled.SelectedItems.Count == 0)
            {
                return;
            }

            this.GateCache.Clear();

            foreach (ObservableGate g in this.lbEnabled.SelectedItems)
            {
                this.GateCache.Add(g.Name);
            }

            // Index 0 asks the presenter to put the cached gates first.
            this.Presenter.MoveGatesToIndex(this.GateCache, 0);

            // Selection is rebuilt from names because the presenter reorders its collection; each
            // name is expected to still be in EnabledGates.
            this.lbEnabled.SelectedItems.Clear();
            foreach (string gname in this.GateCache)
            {
                this.lbEnabled.SelectedItems.Add(this.Presenter.EnabledGates.First(g => g.Name == gname));
            }

            this.lbEnabled.ScrollIntoView(this.Presenter.EnabledGates.First(g => g.Name == this.GateCache[0]));
        }

        private void Up_Click(object sender, RoutedEventArgs e)
        {
            if (this.lbEnabled.SelectedItems.Count == 0)
            {
                return;
            }

            this.GateCache.Clear();

            foreach (ObservableGate g in this.lbEnabled.SelectedItems)
            {
                this.GateCache.Add(g.Name);
            }

            // I'm precomputing the new index because it's kind of a pain to use indexes in a loop while 
            // in the middle of changing the indexes of some of the items at the same time
            // we start at Count+1 because we reduce it once at least... if there's no change, the value MUST be the original item.Count instead of item.Count-1
            int precomp = this.Presenter.EnabledGates.Count + 1;

            // Find highest index item
            foreach (ObservableGate item in this.lbEnabled.SelectedItems)
            {
                // Finds the smallest index among the selected gates, the one nearest the top.
                precomp = Math.Min(precomp, this.Presenter.EnabledGates.IndexOf(item));
            }

            // The target is one above the topmost selected gate. Example: selected gates at
            // indexes 3 and 5 give a minimum of 3 and a target of 2.
            precomp--;
            this.Presenter.MoveGatesToIndex(this.GateCache, precomp);

            this.lbEnabled.SelectedItems.Clear();
            foreach (string gname in this.GateCache)
            {
                this.lbEnabled.SelectedItems.Add(this.Presenter.EnabledGates.First(g => g.Name == gname));
            }

            this.lbEnabled.ScrollIntoView(this.Presenter.EnabledGates.First(g => g.Name == this.GateCache[0]));
        }

        private void Down_Click(object sender, RoutedEventArgs e)
        {
            if (this.lbEnabled.SelectedItems.Count == 0)
            {
                return;
            }

            this.GateCache.Clear();

            foreach (ObservableGate g in this.lbEnabled.SelectedItems)
            {
                this.GateCache.Add(g.Name);
            }

            // Starts below any real index so the first selected gate always sets the maximum.
            int precomp = -1;

            // Find highest index item
            foreach (ObservableGate item in this.lbEnabled.SelectedItems)
            {
                // Finds the largest index among the selected gates, the one nearest the bottom.
                precomp = Math.Max(precomp, this.Presenter.EnabledGates.IndexOf(item));
            }

            // The target is two past the bottommost selected gate, while Up_Click uses one above
            // the topmost. Example: selected gates at indexes 1 and 2 give a maximum of 2 and a
            // target of 4.
            precomp++;
            precomp++;
            this.Presenter.MoveGatesToIndex(this.GateCache, precomp);

            this.lbEnabled.SelectedItems.Clear();
            foreach (string gname in this.GateCache)
            {
                this.lbEnabled.SelectedItems.Add(this.Presenter.EnabledGates.First(g => g.Name == gname));
            }

            // Scrolls to the last cached name, which is expected to sit lowest after moving down.
            this.lbEnabled.ScrollIntoView(this.Presenter.EnabledGates.First(g => g.Name == this.GateCache[this.GateCache.Count - 1]));
        }

        private void AllDown_Click(object sender, RoutedEventArgs e)
        {
            if (this.lbEnabled.SelectedItems.Count == 0)
            {
                return;
            }

            this.GateCache.Clear();
            foreach (ObservableGate g in this.lbEnabled.SelectedItems)
            {
                this.GateCache.Add(g.Name);
            }

            // Passing the item count asks for a position past the last gate.
            this.Presenter.MoveGatesToIndex(this.GateCache, this.lbEnabled.Items.Count);

            this.lbEnabled.SelectedItems.Clear();
            foreach (string gname in this.GateCache)
            {
                this.lbEnabled.SelectedItems.Add(this.Presenter.EnabledGates.First(g => g.Name == gname));
            }

            this.lbEnabled.ScrollIntoView(this.Presenter.EnabledGates.First(g => g.Name == this.GateCache[this.GateCache.Count - 1]));
        }

        private void EnabledList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selecting enabled gates clears the disabled selection with the disabled handler
            // detached, so that handler does not run and clear the enabled selection in turn.
            if (this.lbEnabled.SelectedItems.Count > 0)
            {
                // The selection block is on its own so we don't activate the selection 
                // change handler on the disabled list.
                this.lbDisabled.SelectionChanged -= this.DisabledList_SelectionChanged;
                this.lbDisabled.SelectedItems.Clear();
                this.lbDisabled.SelectionChanged += this.DisabledList_SelectionChanged;
            }

            // Runs for every change, including one that empties the selection.
            this.UpdateButtons();
        }

        private void UpdateButtons()
        {
            // The enable or disable button needs a selection in either list; the four move buttons
            // need a selection in the enabled list.
            int selections = this.lbEnabled.SelectedItems.Count;

            if (selections == 0 && this.lbDisabled.SelectedItems.Count == 0)
            {
                this.EnableDisable.IsEnabled = false;
            }
            else
            {
                this.EnableDisable.IsEnabled = true;
            }

            if (this.lbEnabled.SelectedItems.Count == 0)
            {
                this.AllDown.IsEnabled = this.AllUp.IsEnabled = this.Down.IsEnabled = this.Up.IsEnabled = false;
                return;
            }

            // Up and All Up are turned off only when the selection is exactly the top block of the
            // list. Example: five gates with indexes 0 and 1 selected disable them; indexes 0 and
            // 2 leave them on because index 1 is not selected.
            bool allDone = true;
            for (int i = 0; i < selections; i++)
            {
                if (!this.lbEnabled.SelectedItems.Contains(this.lbEnabled.Items[i]))
                {
                    allDone = false;
                    break;
                }
            }

            if (allDone)
            {
                this.Up.IsEnabled = this.AllUp.IsEnabled = false;
            }
            else
            {
                this.Up.IsEnabled = this.AllUp.IsEnabled = true;
            }

            // The same check from the other end: with five gates and indexes 3 and 4 selected,
            // items 4 and 3 are both selected, so Down and All Down are turned off.
            allDone = true;
            int count = this.lbEnabled.Items.Count;

            for (int i = 0; i < selections; i++)
            {
                if (!this.lbEnabled.SelectedItems.Contains(this.lbEnabled.Items[count - i - 1]))
                {
                    allDone = false;
                    break;
                }
            }

            if (allDone)
            {
                this.Down.IsEnabled = this.AllDown.IsEnabled = false;
            }
            else
            {
                this.Down.IsEnabled = this.AllDown.IsEnabled = true;
            }
        }

        private void DisabledList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // While the disabled list is collapsed any selection in it is removed at once, with
            // this handler detached so clearing does not re-enter it.
            if (!this.ExpDisabled.IsExpanded)
            {
                this.lbDisabled.SelectionChanged -= this.DisabledList_SelectionChanged;
                this.lbDisabled.SelectedItems.Clear();
                this.lbDisabled.SelectionChanged += this.DisabledList_SelectionChanged;
            }
            else if (this.lbDisabled.SelectedItems.Count > 0)
            {
                // A selection in the expanded disabled list clears the enabled list without
                // running its handler, so the two lists never both keep a selection from this
                // path.
                this.lbEnabled.SelectionChanged -= this.EnabledList_SelectionChanged;
                this.lbEnabled.SelectedItems.Clear();
                this.lbEnabled.SelectionChanged += this.EnabledList_SelectionChanged;
            }

            // Only the enable or disable button is updated here; the move buttons are left as
            // UpdateButtons set them.
            int selections = this.lbDisabled.SelectedItems.Count;

            if (selections == 0 && this.lbEnabled.SelectedItems.Count == 0)
            {
                this.EnableDisable.IsEnabled = false;
            }
            else
            {
                this.EnableDisable.IsEnabled = true;
            }
        }

        private void DefaultEventColorPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // See note in ColorPicker_SelectionChanged
            if (this.IsMVPLinked && this.Model.Worklist.SelectedEntryCount == 1)
            {
                // The new default color reaches the presenter only once the view is linked and
                // exactly one worklist entry is selected.
                this.Presenter.ChangeDefaultEventColor((ColorPattern)this.DefaultEventColorPicker.SelectedItem);
            }
        }

        /// <summary>
        /// Fires when the text box is about to produce a tooltip.
        /// </summary>
        private void TxtName_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            TextBox box = sender as TextBox;

            // Fortunately there's enough debounce in the tooltip system to make this ok.
            MultiselectListBoxItem mbox = box.FindVisualParent<MultiselectListBoxItem>();
            if (mbox == null)
            {
                return;
            }

            MultiselectListBox mlbox = mbox.FindVisualParent<MultiselectListBox>();
            if (mlbox == null || (mlbox != this.lbEnabled && mlbox != this.lbDisabled))
            {
                return;
            }

            ObservableGate gate = mlbox.ItemContainerGenerator.ItemFromContainer(mbox) as ObservableGate;
            if (gate == null)
            {
                return;
            }

            box.ToolTip = this.Presenter.GetFullGateLogic(gate);
        }

        private void SetExpanderState(object expander, bool newValue)
        {
            // Changes caused by Expander_Loaded restoring a saved state are not recorded again.
            if (this.UpdatingExpanders)
            {
                return;
            }

            Expander toggledExpander = expander as Expander;

            // Toggles before the expander is loaded are ignored.
            if (!toggledExpander.IsLoaded)
            {
                // We don't care about toggles while it's not loaded....
                // Because it will always be odd!
                return;
            }

            // State is stored under the group's Name, the same key Expander_Loaded reads.
            CollectionViewGroup grp = toggledExpander.DataContext as CollectionViewGroup;
            this.ExpanderStates[grp.Name] = newValue;
        }

        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            this.SetExpanderState(sender, true);
            // After a group expands, the disabled list's DisableItems is called again.
            this.lbDisabled.DisableItems();
        }

        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            this.SetExpanderState(sender, false);
        }

        private void Expander_Loaded(object sender, RoutedEventArgs e)
        {
            Expander expander = sender as Expander;

            // Each expander is bound to the same property, so this works.
            CollectionViewGroup grp = expander.DataContext as CollectionViewGroup;

            // Set expanders the way we want them.
            if (!this.ExpanderStates.ContainsKey(grp.Name))
            {
                // A group seen for the first time records its current state; a known group gets
                // its saved state applied with UpdatingExpanders set, and the finally block clears
                // the flag even if setting IsExpanded throws.
                this.ExpanderStates.Add(grp.Name, expander.IsExpanded);
            }
            else
            {
                this.UpdatingExpanders = true;

                try
                {
                    expander.IsExpanded = this.ExpanderStates[grp.Name];
                }
                finally
                {
                    this.UpdatingExpanders = false;
                }
            }
        }

        private void DisabledList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Only Ctrl+A with no other modifier matches, since Modifiers must equal Control
            // exactly.
            if (e.Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control)
            {
                // Uses the first StackPanel found inside the disabled list; without one the
                // keystroke is ignored.
                StackPanel panel = this.lbDisabled.FindVisualChild<StackPanel>();

                if (panel == null)
                {
                    return;
                }

                // Every collapsed group is expanded so that select-all can reach items in every
                // group.
                foreach (UIElement elem in panel.Children)
                {
                    GroupItem item = elem as GroupItem;
                    if (item == null)
                    {
                        continue;
                    }

                    Expander exp = item.FindVisualChild<Expander>();
                    if (exp != null && !exp.IsExpanded)
                    {
                        // The multiselect listbox needs to be able to select all items, so force the expanding.
                        exp.IsExpanded = true;
                    }
                }
            }
        }

        private void ListBoxItem_KeyUp(object sender, KeyEventArgs e)
        {
            ListBoxItem item = sender as ListBoxItem;

            // Delete acts only when the row itself has keyboard focus, so pressing Delete inside a
            // row's text box does not remove gates.
            if (e.Key == Key.Delete && item.IsKeyboardFocused)
            {
                this.DeleteSelected();
            }
        }

        private void DeleteSelected()
        {
            // Gates selected in the enabled list are deleted first; the disabled list is used only
            // when the enabled list has no selection.
            if (this.lbEnabled.SelectedItems.Count > 0)
            {
                // Cast is lazy over the live SelectedItems collection, so DeleteGate sees the
                // selection as it stands when it enumerates the sequence.
                IEnumerable<ObservableGate> items = this.lbEnabled.SelectedItems.Cast<ObservableGate>();
                // SelectedIndex is read before deletion so a neighbouring row can be selected
                // afterwards.
                int index = this.lbEnabled.SelectedIndex;

                this.Presenter.DeleteGate(items);

                // Selection moves to the same position in the shrunken list.
                SelectAndFocusIndex(index, this.lbEnabled);
            }
            else if (this.lbDisabled.SelectedItems.Count > 0)
            {
                IEnumerable<ObservableGate> items = this.lbDisabled.SelectedItems.Cast<ObservableGate>();
                int index = this.lbDisabled.SelectedIndex;

                this.Presenter.DeleteGate(items);

                SelectAndFocusIndex(index, this.lbDisabled);
            }
        }

        private static void SelectAndFocusIndex(int index, ListBox box)
        {
            // Clamps the index to the last remaining item. Example: deleting index 4 from five
            // items leaves four, so index 3 is selected; an empty list gives -1.
            if (index >= box.Items.Count)
            {
                index = box.Items.Count - 1;
            }

            box.SelectedItems.Clear();
            // With -1 the selection stays empty; otherwise the item is selected and its container,
            // if realized, gets focus.
            if (index >= 0)
            {
                box.SelectedIndex = index;
                ListBoxItem item = box.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
                if (item != null)
                {
                    item.Focus();
                }
            }
        }

        private void MenuDelete_Click(object sender, RoutedEventArgs e)
        {
            this.DeleteSelected();
        }

        private void MenuEnableDisable_Click(object sender, RoutedEventArgs e)
        {
            this.EnableDisableSelected();
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            ContextMenu menu = sender as ContextMenu;
            // Relies on the menu's fixed layout: position 1 is the enable or disable entry and
            // position 2 the show-gate entry.
            MenuItem edItem = menu.Items[1] as MenuItem;
            MenuItem showGate = menu.Items[2] as MenuItem;

            // The header follows whichever list holds a selection; with neither it keeps its
            // previous text.
            if (this.lbEnabled.SelectedItems.Count > 0)
            {
                edItem.Header = Properties.Resources.ColorPrecedence_DisableMenuItemText;
            }
            else if (this.lbDisabled.SelectedItems.Count > 0)
            {
                edItem.Header = Properties.Resources.ColorPrecedence_EnableMenuItemText;
            }

            // Showing a gate needs exactly one gate selected in either list and the presenter
            // reporting sheets.
            showGate.IsEnabled = (this.lbEnabled.SelectedItems.Count == 1 || this.lbDisabled.SelectedItems.Count == 1) &&
                                 this.Presenter.HasSheets;
        }

        private void ShowGateItem_Click(object sender, RoutedEventArgs e)
        {
            // Asks the presenter to find the single selected gate, enabled list first.
            if (this.lbEnabled.SelectedItems.Count == 1)
            {
                ObservableGate gate = this.lbEnabled.SelectedItems[0] as ObservableGate;
                this.Presenter.FindGate(gate);
            }
            else if (this.lbDisabled.SelectedItems.Count == 1)
            {
                ObservableGate gate = this.lbDisabled.SelectedItems[0] as ObservableGate;
                this.Presenter.FindGate(gate);
            }
        }

        /// <summary>
        /// Event handler - fires when a text block has changed its size
        /// </summary>
        private void TextBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            TextBlock tb = sender as TextBlock;

            if (tb == null)
            {
                return;
            }

            // The extension method adjusts the text block's tooltip after each resize.
            tb.AdjustTextBlockToolTip();
        }

        /// <summary>
        /// Fires whenever the size of the control as a whole has changed.
        /// </summary>
        private void BaseView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Runs only when the main grid is taller than the view. The enabled row goes back to
            // one star; when the disabled group is open its height is recomputed, and a pixel
            // result is turned into star weights that keep the previous split.
            if (this.gridMain.ActualHeight > this.ActualHeight)
            {
                // Window overflowing!

                double enabledSize = this.rowEnabled.ActualHeight;

                // Try again...
                this.rowEnabled.Height = new GridLength(1, GridUnitType.Star);

                if (this.ExpDisabled.IsExpanded)
                {
                    double disabledSize = this.rowDisabled.ActualHeight;

                    // Recomputes Cache for the current grid height, as star or pixel.
                    this.Cache = this.CalculateCache();

                    if (this.Cache.IsAbsolute)
                    {
                        // Weights are taken from pixel heights. Example: enabled 200, disabled 100
                        // and a 70-pixel Cache give fullRoom 230, so the rows become 230 star and
                        // 70 star.
                        double fullRoom = enabledSize + disabledSize - this.Cache.Value;

                        // It's back to 0.33... if we need more space than that, switch to absolute mode
                        // so the window can shrink
                        this.Cache = new GridLength(this.Cache.Value, GridUnitType.Star);
                        this.rowEnabled.Height = new GridLength(fullRoom, GridUnitType.Star);
                    }

                    this.rowDisabled.Height = this.Cache;
                }
            }
        }

        /// <summary>
        /// Recalculates the height of the 'cache' field, which stores the value to use when
        /// the user expands the Disabled group.
        /// </summary>
        /// <returns> The new value </returns>
        private GridLength CalculateCache()
        {
            GridLength ret;

            // Space left for the star rows is the grid height minus rows 0, 1, 2 and 4.
            double totalstar = this.gridMain.ActualHeight;
            totalstar -= this.gridMain.RowDefinitions[0].ActualHeight;
            totalstar -= this.gridMain.RowDefinitions[1].ActualHeight;
            totalstar -= this.gridMain.RowDefinitions[2].ActualHeight;
            totalstar -= this.gridMain.RowDefinitions[4].ActualHeight;

            // 0.33 / 1.33 is the share a 0.33-star row gets beside a one-star row. Example: 300
            // left gives 0.33 × 225.6 ≈ 74.4, above 70, so 0.33 star is used; 250 left gives about
            // 62, so the row is fixed at 70 pixels.
            if (0.33 * (totalstar / 1.33) < DisabledExpandedMinHeight)
            {
                // Gone too small! Revert the cache to pixel mode.
                ret = new GridLength(DisabledExpandedMinHeight, GridUnitType.Pixel);
            }
            else
            {
                ret = new GridLength(0.33, GridUnitType.Star);
            }

            return ret;
        }

        private void GridSplitter_DragStarted(object sender, DragStartedEventArgs e)
        {
            // Each row's maximum is the combined height minus the other row's minimum. Example:
            // enabled 300, disabled 150 with a minimum of 50 cap the enabled row at 400.
            this.rowEnabled.MaxHeight = this.rowEnabled.ActualHeight + this.rowDisabled.ActualHeight - this.rowDisabled.MinHeight;
            this.rowDisabled.MaxHeight = this.rowDisabled.ActualHeight + this.rowEnabled.ActualHeight - this.rowEnabled.MinHeight;

            GridLength le = this.rowEnabled.Height;
            // Star rows are pinned to their current pixel heights so the splitter moves exact
            // pixels while dragging.
            if (!le.IsAbsolute)
            {
                this.rowEnabled.Height = new GridLength(this.rowEnabled.ActualHeight, GridUnitType.Pixel);
            }

            if (!this.rowDisabled.Height.IsAbsolute)
            {
                this.rowDisabled.Height = new GridLength(this.rowDisabled.ActualHeight, GridUnitType.Pixel);
            }
        }

        private void GridSplitter_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // A change that would shrink either row to or below its minimum fixes that row at its
            // minimum height.
            if (this.rowEnabled.ActualHeight + e.VerticalChange <= this.rowEnabled.MinHeight)
            {
                this.rowEnabled.Height = new GridLength(this.rowEnabled.MinHeight, GridUnitType.Pixel);
            }

            if (this.rowDisabled.ActualHeight - e.VerticalChange <= this.rowDisabled.MinHeight)
            {
                this.rowDisabled.Height = new GridLength(this.rowDisabled.MinHeight, GridUnitType.Pixel);
            }
        }

        private void GridSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // We want the drag of the splitter to change the ratio between enabled and disabled only.
            this.rowEnabled.Height = new GridLength(this.rowEnabled.ActualHeight, GridUnitType.Star);
            // Actual pixel heights become star weights, so later resizes keep the ratio set by the
            // drag.
            this.rowDisabled.Height = new GridLength(this.rowDisabled.ActualHeight, GridUnitType.Star);

            // The limits set for the drag are removed once it ends.
            this.rowEnabled.MaxHeight = double.PositiveInfinity;
            this.rowDisabled.MaxHeight = double.PositiveInfinity;
        }
        #endregion
    }
}
