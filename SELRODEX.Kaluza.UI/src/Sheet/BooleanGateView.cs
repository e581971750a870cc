/*
 * Provides the editing view for a list of boolean gates, where each gate has a name text box and a
 * logic text box. Edits are pushed to BooleanGatePresenter uncommitted on every keystroke and
 * committed when focus is lost, before certain global commands run, and when the view is hidden.
 * Popup menus let the user create a gate for a data set or insert an existing gate's name into the
 * logic text. The view saves and later restores mouse capture around those popups. It also sizes
 * its ResizableContainer once per display and focuses the logic box of the gate that was just
 * added.
 */
namespace SELRODEX.Kaluza.UI.Sheet
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Linq;
  using System.Text.RegularExpressions;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Data;
  using System.Windows.Input;
  using System.Windows.Media.Imaging;
  using System.Windows.Threading;
  using SELRODEX.Kaluza.Model;
  using SELRODEX.Kaluza.UI.Common;
  using SELRODEX.Kaluza.UI.Common.Actions;
  using SELRODEX.Kaluza.UI.Sheet.SheetItems;
  using DevComponents.WpfRibbon;

  public partial class BooleanGateView : global::SELRODEX.Kaluza.UI.Common.BaseView
  {
    /// <summary>
    /// Inserts an operator or parenthesis into the focused logic box; the command parameter must be
    /// a BooleanGateTerm.
    /// </summary>
    public static readonly RoutedCommand AddTerm =
      new RoutedCommand("AddTerm", typeof(SheetCommands));

    /// <summary>
    /// Opens the gate picker and inserts the chosen gate's name into the focused logic box.
    /// </summary>
    public static readonly RoutedCommand AddAvailableGate =
      new RoutedCommand("AddAvailableGate", typeof(SheetCommands));

    /// <summary>
    /// Element names inside each gate's item template, resolved with FindName on the template's
    /// Grid.
    /// </summary>
    private const string NameTextBox = "tbGateName";

    private const string LogicTextBox = "tbGateLogic";

    private const string FadeImage = "imgFade";

    /// <summary>
    /// Popup used by ExecuteAddAvailableGate; GateSelectionChanged receives its result.
    /// </summary>
    private IGateSelectionPopup GateSelectionDisplay;

    private DataSetSelectionMenu DataSetSelectionMenu = new DataSetSelectionMenu();

    /// <summary>
    /// The most recently focused name or logic box, committed by CommitChangesBeforeTeardown so the
    /// last edit is not lost.
    /// </summary>
    private TextBox LastFocusedTextBox;

    /// <summary>
    /// Name of a gate just added, set through SetAddedName; the next container generation focuses
    /// that gate's entry instead of the first one.
    /// </summary>
    private string AddedName;

    /// <summary>
    /// True once the container height has been set for the current display, so
    /// ContentPresenterLoaded resizes only once; reset when the view is hidden.
    /// </summary>
    private bool DropDownSizeAdjusted;

    // For fade animation when entered gate name is invalid
    private Image FadingImage;

    private CommandBinding AddTermBinding;

    private CommandBinding AddAvailableGateBinding;

    /// <summary>
    /// Logic box that was focused when the gate picker opened; GateSelectionChanged inserts into it
    /// and then clears it.
    /// </summary>
    private TextBox AddAvailableGateTextBox;

    /// <summary>
    /// Mouse capture saved when a text box context menu opens, restored when that menu loses
    /// capture.
    /// </summary>
    private IInputElement Captured;

    public BooleanGateView()
    {
      this.InitializeComponent();
      this.GateSelectionDisplay = new GateSelectionMenu();
    }

    /// <summary>
    /// Casts the base presenter, so linking any other presenter type makes this throw
    /// InvalidCastException.
    /// </summary>
    public new BooleanGatePresenter Presenter
    {
      get
      {
        return (BooleanGatePresenter)base.Presenter;
      }
    }

    /// <summary>
    /// Moves keyboard focus to the logic box of the entry for the given selection, doing nothing if
    /// there is no such entry or its container has not been generated.
    /// </summary>
    internal void BringIntoView(GateSelection selection)
    {
      int entryIndex = this.Presenter.GetObservableBooleanGateIndex(selection);
      if (entryIndex == -1)
      {
        return;
      }

      DependencyObject item = this.icGates.ItemContainerGenerator.ContainerFromIndex(entryIndex);
      if (item == null)
      {
        return;
      }

      // since virtualization is used, we may or may not have a visual yet
      ContentPresenter description = VisualTreeUtilities.FindVisualChild<ContentPresenter>(item);
      TextBox tb = FindTextBox(description, LogicTextBox);
      if (tb != null)
      {
        Keyboard.Focus(tb);
      }
    }

    /// <summary>
    /// Clears the pending focus state before closing, so a later commit does not act on a box from
    /// this session.
    /// </summary>
    public void Close()
    {
      this.LastFocusedTextBox = null;
      this.AddedName = string.Empty;
      ResizableContainer container = this.FindResizableContainer();
      container.Close();
    }

    protected override void OnLinked(EventArgs e)
    {
      // Bindings in the markup resolve against the view itself, for example its Presenter
      // property.
      this.DataContext = this;
      // Both commands share one CanExecute handler, so they are enabled only while a logic box has
      // keyboard focus.
      this.AddTermBinding = new CommandBinding(AddTerm, this.ExecuteAddTerm, this.CanEditLogicUsingButtons);
      this.AddAvailableGateBinding = new CommandBinding(AddAvailableGate, this.ExecuteAddAvailableGate, this.CanEditLogicUsingButtons);
      this.CommandBindings.Add(this.AddTermBinding);
      this.CommandBindings.Add(this.AddAvailableGateBinding);
      // Container generation drives the focusing and resizing done in
      // ItemContainerGeneratorStatusChanged and ContentPresenterLoaded.
      this.icGates.ItemContainerGenerator.StatusChanged += this.ItemContainerGeneratorStatusChanged;
      base.OnLinked(e);
    }

    protected override void OnUnlinked(EventArgs e)
    {
      this.AddedName = string.Empty;
      this.LastFocusedTextBox = null;
      // Removes every command binding on the view, not only the two added in OnLinked.
      this.CommandBindings.Clear();
      this.icGates.ItemContainerGenerator.StatusChanged -= this.ItemContainerGeneratorStatusChanged;
      base.OnUnlinked(e);
    }

    private void BooleanGateViewLoaded(object sender, RoutedEventArgs e)
    {
      // The handler is registered only when running on the application's dispatcher thread;
      // Unloaded removes it under the same condition.
      if (Application.Current != null &&
        Application.Current.Dispatcher == Dispatcher.CurrentDispatcher)
      {
        CommandManager.AddPreviewExecutedHandler(Application.Current.MainWindow, this.PreviewCommandExecuted);
      }
    }

    private void BooleanGateViewUnloaded(object sender, RoutedEventArgs e)
    {
      this.AddedName = string.Empty;
      if (Application.Current != null &&
        Application.Current.Dispatcher == Dispatcher.CurrentDispatcher)
      {
        CommandManager.RemovePreviewExecutedHandler(Application.Current.MainWindow, this.PreviewCommandExecuted);
      }
    }

    /// <summary>
    /// Before New, page navigation, Undo or Redo runs anywhere in the main window, pending gate
    /// edits are committed and the open container is closed. Handled stays false, so the command
    /// itself still executes.
    /// </summary>
    private void PreviewCommandExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      if (e.Command == ApplicationCommands.New ||
        e.Command == NavigationCommands.PreviousPage ||
        e.Command == NavigationCommands.NextPage ||
        e.Command == ApplicationCommands.Undo ||
        e.Command == ApplicationCommands.Redo)
      {
        this.CommitChangesBeforeTeardown();
        if (this.IsVisible)
        {
          ResizableContainer container = this.FindResizableContainer();
          container.Close();
        }

        e.Handled = false;
      }
    }

    private void NewGateClick(object sender, RoutedEventArgs e)
    {
      this.Presenter.NewGate();
    }

    /// <summary>
    /// Commits the focused box's edit first. Its selection is saved and restored around the commit
    /// so the caret stays put. It also remembers the current mouse capture, which PopupMenuClosed
    /// restores when the data set menu closes.
    /// </summary>
    private void NewGateForDataSetClick(object sender, RoutedEventArgs e)
    {
      TextBox tb = Keyboard.FocusedElement as TextBox;
      if (tb != null)
      {
        int selectionStart = tb.SelectionStart;
        int selectionLength = tb.SelectionLength;

        this.ChangeBooleanGate(tb, true);
        tb.SelectionStart = selectionStart;
        tb.SelectionLength = selectionLength;
      }

      IInputElement captured = Mouse.Captured;

      this.DataSetSelectionMenu.DataSets = this.Presenter.DataSets;
      this.DataSetSelectionMenu.DataSetSelectionMenuClosed = () => this.PopupMenuClosed(captured);
      this.DataSetSelectionMenu.DataSetChanged = this.DataSetSelected;
      this.DataSetSelectionMenu.Display(null, PlacementMode.Bottom, Ribbon.SysQatCustomizeContextMenu);
    }

    private void DataSetSelected(DataSetRef dsRef)
    {
      this.Presenter.NewGate(dsRef);
    }

    /// <summary>
    /// Capture is restored and the container kept open when nothing holds capture, when capture is
    /// inside this view, or when it is unchanged, and only while the main window is active. Any
    /// other case means the user clicked elsewhere, so the container closes.
    /// </summary>
    private void PopupMenuClosed(IInputElement captured)
    {
      if ((Mouse.Captured == null ||
        VisualTreeUtilities.FindVisualParent(Mouse.Captured as DependencyObject, parent => (parent == this), true) != null ||
        Mouse.Captured == captured) &&
        Application.Current.MainWindow.IsActive)
      {
        Mouse.Capture(captured, CaptureMode.SubTree);
        return;
      }

      ResizableContainer container = this.FindResizableContainer();
      container.Close();
    }

    internal void SetAddedName(string name)
    {
      this.AddedName = name;
    }

    private void DeleteButtonClick(object sender, RoutedEventArgs e)
    {
      Button button = sender as Button;
      this.Presenter.DeleteGate(button.DataContext as ObservableBooleanGate);
    }

    /// <summary>
    /// A valid name is committed. An invalid one shows a fading snapshot of the box and then
    /// reverts the text to the bound value.
    /// </summary>
    private void GateNameLostFocus(object sender, RoutedEventArgs e)
    {
      TextBox tb = sender as TextBox;
      ObservableBooleanGate bg = tb.DataContext as ObservableBooleanGate;
      if (bg != null)
      {
        if (bg.IsValidName)
        {
          this.ChangeBooleanGate(tb, true);
        }
        else
        {
          this.PerformFadeAnimation(tb);
          RevertText(tb);
        }
      }
    }

    private void GateLogicLostFocus(object sender, RoutedEventArgs e)
    {
      TextBox tb = sender as TextBox;
      this.ChangeBooleanGate(tb, true);
    }

    /// <summary>
    /// Focusing a box records it for later commits, pushes its current text uncommitted, and drops
    /// any pending added-gate name.
    /// </summary>
    private void TextBoxGotFocus(object sender, RoutedEventArgs e)
    {
      this.LastFocusedTextBox = sender as TextBox;
      this.ChangeBooleanGate(this.LastFocusedTextBox, false);
      this.AddedName = string.Empty;
    }

    private void TextBoxTextChanged(object sender, TextChangedEventArgs e)
    {
      // Every keystroke sends the text to the presenter uncommitted, which refreshes the error
      // styles while typing.
      this.ChangeBooleanGate(sender as TextBox, false);
    }

    /// <summary>
    /// Escape discards typing, and Tab and Shift+Tab are handled explicitly with wrapping
    /// traversal. Return in a name box moves to the next element. Return in a logic box jumps to
    /// the next gate's name box.
    /// </summary>
    private void TextBoxPreviewKeyDown(object sender, KeyEventArgs e)
    {
      TextBox tb = sender as TextBox;
      if (e.Key == Key.Escape)
      {
        RevertText(tb);
        e.Handled = true;
        return;
      }
      else if (Keyboard.Modifiers == ModifierKeys.Shift && e.Key == Key.Tab)
      {
        Focus(tb, FocusNavigationDirection.Previous);
        e.Handled = true;
        return;
      }
      else if (e.Key == Key.Tab)
      {
        Focus(tb, FocusNavigationDirection.Next);
        e.Handled = true;
        return;
      }
      else if (e.Key == Key.Return)
      {
        if (tb.Name == LogicTextBox)
        {
          DependencyObject container = this.icGates.ItemContainerGenerator.ContainerFromItem(tb.DataContext);
          int index = this.icGates.ItemContainerGenerator.IndexFromContainer(container);
          // Wraps to the first gate after the last one; with 3 gates, index 2 becomes 0.
          index = (index + 1) == this.icGates.Items.Count ? 0 : index + 1;
          ContentPresenter cp = this.icGates.ItemContainerGenerator.ContainerFromIndex(index) as ContentPresenter;
          if (cp != null)
          {
            tb = FindTextBox(cp, NameTextBox);
            if (tb != null)
            {
              Keyboard.Focus(tb);
            }
          }
        }
        else
        {
          Focus(tb, FocusNavigationDirection.Next);
        }

        e.Handled = true;
      }
    }

    private static void RevertText(TextBox tb)
    {
      // Pulling the value back from the binding source discards whatever was typed.
      BindingExpression viewBinding = BindingOperations.GetBindingExpression(tb, TextBox.TextProperty);
      viewBinding.UpdateTarget();
    }

    /// <summary>
    /// Reads both texts from the item's Grid and sends them to the presenter: the name from the
    /// Border at child index 1 and the logic from child index 3. This relies on that exact child
    /// order in the item template. commit=false is used while typing and commit=true on focus loss
    /// or teardown.
    /// </summary>
    private void ChangeBooleanGate(TextBox tb, bool commit)
    {
      // Returns before touching the visual tree when the box is not visible.
      if (!tb.IsVisible)
      {
        return;
      }

      Grid parent = VisualTreeUtilities.FindVisualParent<Grid>(tb);
      Border bd = parent.Children[1] as Border;
      TextBox tbNameGetter = bd.Child as TextBox;
      TextBox tbNameSetter = parent.Children[3] as TextBox;
      ObservableBooleanGate og = tb.DataContext as ObservableBooleanGate;

      this.Presenter.UpdateGateName(og, tbNameGetter.Text, commit);
      this.Presenter.UpdateGateLogic(og, tbNameSetter.Text, commit);
      this.UpdateTextBoxStyles();
    }

    /// <summary>
    /// Reapplies the default or error style to every generated entry based on the gate's validity
    /// flags. Entries without a generated container yield null from FindTextBox and are skipped.
    /// </summary>
    private void UpdateTextBoxStyles()
    {
      Style txtStyle = Application.Current.FindResource(typeof(TextBox)) as Style;
      Style txtErrorStyle = Application.Current.FindResource("txtErrorStyle") as Style;

      foreach (ObservableBooleanGate og in this.icGates.Items)
      {
        ContentPresenter cp = this.icGates.ItemContainerGenerator.ContainerFromItem(og) as ContentPresenter;
        TextBox nameTb = FindTextBox(cp, NameTextBox);
        TextBox logicTb = FindTextBox(cp, LogicTextBox);

        if (nameTb != null)
        {
          nameTb.Style = og.IsValidName ? txtStyle : txtErrorStyle;
        }

        if (logicTb != null)
        {
          logicTb.Style = og.IsValidLogic ? txtStyle : txtErrorStyle;
        }
      }
    }

    private static void Focus(UIElement element, FocusNavigationDirection direction)
    {
      TraversalRequest tRequest = new TraversalRequest(direction);
      // Wrapped lets Tab from the last element return to the first, and Shift+Tab from the first
      // go to the last.
      tRequest.Wrapped = true;
      element.MoveFocus(tRequest);
    }

    private void DeleteButtonPreviewKeyDown(object sender, KeyEventArgs e)
    {
      FrameworkElement fe = sender as FrameworkElement;
      if (Keyboard.Modifiers == ModifierKeys.Shift && e.Key == Key.Tab)
      {
        Focus(fe, FocusNavigationDirection.Previous);
        e.Handled = true;
        return;
      }
      else if (e.Key == Key.Tab)
      {
        Focus(fe, FocusNavigationDirection.Next);
        e.Handled = true;
        return;
      }
    }

    /// <summary>
    /// On show, pending text box edits in the main window are committed and the presenter
    /// refreshed. With no gates the height is set straight to the minimum, and the flag suppresses
    /// the later resize. On hide, edits are committed and the flag reset so the next display
    /// resizes again.
    /// </summary>
    private void BooleanGateViewIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
    {
      if (this.IsVisible)
      {
        if (Application.Current != null &&
          Application.Current.Dispatcher == Dispatcher.CurrentDispatcher)
        {
          CommonCommands.CommitTextBoxChanges(Application.Current.MainWindow);
        }

        this.Presenter.Update();
        if (this.Presenter.ObservableBooleanGates.Count == 0)
        {
          // no point in fancy resize animation more than once... set explicitly instead.
          ResizableContainer container = this.FindResizableContainer();
          container.Height = container.MinHeight;
          this.DropDownSizeAdjusted = true;
        }
      }
      else
      {
        this.CommitChangesBeforeTeardown();
        this.DropDownSizeAdjusted = false;

        // if the presenter is pulled away or disposed of while the mouse is captured,
        // then it can never be released even if the presenter comes right back
        // (i.e. no mouse events get to the application!).
        Mouse.Capture(null);
      }
    }

    /// <summary>
    /// Commits only the last focused box; boxes that never took focus have nothing pending.
    /// </summary>
    public void CommitChangesBeforeTeardown()
    {
      this.AddedName = string.Empty;
      if (this.LastFocusedTextBox != null)
      {
        this.ChangeBooleanGate(this.LastFocusedTextBox, true);
      }
    }

    /// <summary>
    /// Acts once containers exist: it targets the entry named by AddedName, or index 0 when no name
    /// is pending, the gate is not found, or it is not in Items. The hooked Loaded handler focuses
    /// that entry. AddedName is cleared so only the first generation after an add targets it.
    /// </summary>
    private void ItemContainerGeneratorStatusChanged(object sender, EventArgs e)
    {
      if (this.icGates.Items.Count > 0 &&
        this.icGates.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
      {
        int index = 0;
        if (!string.IsNullOrEmpty(this.AddedName))
        {
          ObservableBooleanGate og = this.Presenter.ObservableBooleanGates.FirstOrDefault(G => ((Gate)G.Gate).Name == this.AddedName);
          if (og != null)
          {
            index = this.icGates.Items.IndexOf(og);
            if (index == -1)
            {
              index = 0;
            }
          }
        }

        DependencyObject item = this.icGates.ItemContainerGenerator.ContainerFromIndex(index);
        ContentPresenter cp = VisualTreeUtilities.FindVisualChild<ContentPresenter>(item);
        if (cp != null)
        {
          cp.Loaded += this.ContentPresenterLoaded;
        }

        this.AddedName = string.Empty;
      }
    }

    /// <summary>
    /// Sizes the container once per display to fit the entries plus 200 for the label and header
    /// and footer, capped at the parent view's height minus 200. For example, entries 300 high give
    /// 500, but a 600-high view caps it at 400. It then unhooks itself and focuses the logic box.
    /// </summary>
    private void ContentPresenterLoaded(object sender, RoutedEventArgs e)
    {
      if (!DropDownSizeAdjusted)
      {
        // want to increase the size of the drop-down so that the gate entries fit.
        ResizableContainer container = this.FindResizableContainer();
        SingleSelectionView ssView = LogicalTreeUtilities.FindLogicalParent<SingleSelectionView>(container);
        if (ssView != null)
        {
          // + 125 gets us a bit more room for the label
          // + 75 gets us a bit more room for dialog header/footer
          container.Height = Math.Min(this.icGates.DesiredSize.Height + 125 + 75, ssView.RenderSize.Height - 200);
          this.DropDownSizeAdjusted = true;
        }
      }

      ContentPresenter cp = sender as ContentPresenter;
      cp.Loaded -= this.ContentPresenterLoaded;
      TextBox tb = FindTextBox(cp, LogicTextBox);
      if (tb != null)
      {
        Keyboard.Focus(tb);
      }
    }

    /// <summary>
    /// Returns null for a null presenter, an empty name, or a presenter with no Grid yet, for
    /// instance before its template is applied.
    /// </summary>
    private static TextBox FindTextBox(ContentPresenter cp, string name)
    {
      if (cp == null || string.IsNullOrEmpty(name))
      {
        return null;
      }

      Grid grid = VisualTreeUtilities.FindVisualChild<Grid>(cp);
      if (grid == null)
      {
        return null;
      }

      return grid.FindName(name) as TextBox;
    }

    private ResizableContainer FindResizableContainer()
    {
      return VisualTreeUtilities.FindVisualParent<ResizableContainer>(this);
    }

    /// <summary>
    /// Renders the element at 96 DPI into the imgFade image in the same Grid column, then fades the
    /// image's opacity from 1 to 0 over 150 ms. The text box itself can be reverted right away
    /// while the old text appears to fade.
    /// </summary>
    private void PerformFadeAnimation(FrameworkElement element)
    {
      int column = Grid.GetColumn(element);
      Grid parent = VisualTreeUtilities.FindVisualParent<Grid>(element);
      this.FadingImage = parent.FindName(FadeImage) as Image;
      var fade = new System.Windows.Media.Animation.DoubleAnimation(1, 0, new Duration(TimeSpan.FromMilliseconds(150)));
      fade.By = 0.1;
      fade.Completed += this.FadeAnimationCompleted;
      var targetBitmap = new RenderTargetBitmap((int)Math.Ceiling(element.ActualWidth), (int)Math.Ceiling(element.ActualHeight), 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
      targetBitmap.Render(element);
      this.FadingImage.Source = targetBitmap;
      this.FadingImage.Visibility = Visibility.Visible;
      this.FadingImage.Opacity = 1.0;
      this.FadingImage.Width = targetBitmap.Width;
      this.FadingImage.Height = targetBitmap.Height;
      Grid.SetColumn(this.FadingImage, column);
      this.FadingImage.BeginAnimation(Image.OpacityProperty, fade);
    }

    /// <summary>
    /// Hides the image and detaches this handler from the finished clock.
    /// </summary>
    private void FadeAnimationCompleted(object sender, EventArgs e)
    {
      this.FadingImage.Visibility = Visibility.Hidden;
      this.FadingImage = null;
      System.Windows.Media.Animation.AnimationClock clock = sender as System.Windows.Media.Animation.AnimationClock;
      clock.Completed -= this.FadeAnimationCompleted;
    }

    /// <summary>
    /// Handled is set so the query stops here instead of routing further up.
    /// </summary>
    private void CanEditLogicUsingButtons(object sender, CanExecuteRoutedEventArgs e)
    {
      TextBox tb = Keyboard.FocusedElement as TextBox;
      e.CanExecute = (tb != null && tb.Name == LogicTextBox);
      e.Handled = true;
    }

    private void ExecuteAddTerm(object sender, ExecutedRoutedEventArgs e)
    {
      TextBox tb = Keyboard.FocusedElement as TextBox;
      // BooleanGateTermToString turns the parameter into text, and InsertToken places it at the
      // caret.
      InsertToken(tb, BooleanGateView.BooleanGateTermToString((BooleanGateTerm)e.Parameter));
      e.Handled = true;
    }

    /// <summary>
    /// Commits the edit and keeps the selection, as in NewGateForDataSetClick. It then configures
    /// the picker for one gate from the edited gate's data set, with no ungated entry, recent gates
    /// from the protocol history, and nothing preselected.
    /// </summary>
    private void ExecuteAddAvailableGate(object sender, RoutedEventArgs e)
    {
      TextBox tb = Keyboard.FocusedElement as TextBox;
      int selectionStart = tb.SelectionStart;
      int selectionLength = tb.SelectionLength;

      this.ChangeBooleanGate(tb, true);
      tb.SelectionStart = selectionStart;
      tb.SelectionLength = selectionLength;

      IInputElement captured = Mouse.Captured;

      ObservableBooleanGate og = tb.DataContext as ObservableBooleanGate;
      this.GateSelectionDisplay.ShowUngatedEntry = false;
      this.GateSelectionDisplay.SupportsMultipleGateSelection = false;
      this.GateSelectionDisplay.SelectedDataSet = og.DataSetRef;
      this.GateSelectionDisplay.AvailableGates = this.Presenter.CurrentEntry.Protocol.Gates.GetGatesIn(og.DataSetRef).ToList();
      this.GateSelectionDisplay.RecentGates = this.Presenter.CurrentEntry.Protocol.GateHistory;
      this.GateSelectionDisplay.SelectedGates = new List<Gate>(0);
      this.GateSelectionDisplay.GateSelectionMenuClosed = () => this.PopupMenuClosed(captured);

      this.AddAvailableGateTextBox = tb;
      this.GateSelectionDisplay.GateSelectionChanged = this.GateSelectionChanged;
      this.GateSelectionDisplay.Display(null, PlacementMode.Bottom, Ribbon.SysQatCustomizeContextMenu);
      e.Handled = true;
    }

    /// <summary>
    /// Only the first selected gate is used, so the list must not be empty. Names with a space,
    /// quote or parenthesis, or equal to an operator keyword ignoring case, are quoted with inner
    /// quotes doubled; for example, the name a"b becomes "a""b".
    /// </summary>
    private void GateSelectionChanged(IList<Gate> gateSelection)
    {
      string selection = gateSelection[0].Name;
      string uppercaseSelection = selection.ToUpperInvariant();
      if (uppercaseSelection.Contains(' ') ||
        uppercaseSelection.Contains('\"') ||
        uppercaseSelection.Contains('(') ||
        uppercaseSelection.Contains(')') ||
        uppercaseSelection.Equals(BooleanGateTerm.AND.ToString().ToUpperInvariant(), StringComparison.OrdinalIgnoreCase) ||
        uppercaseSelection.Equals(BooleanGateTerm.NOT.ToString().ToUpperInvariant(), StringComparison.OrdinalIgnoreCase) ||
        uppercaseSelection.Equals(BooleanGateTerm.OR.ToString().ToUpperInvariant(), StringComparison.OrdinalIgnoreCase) ||
        uppercaseSelection.Equals(BooleanGateTerm.XOR.ToString().ToUpperInvariant(), StringComparison.OrdinalIgnoreCase))
      {
        selection = string.Format(CultureInfo.CurrentCulture, "\"{0}\"", Regex.Replace(selection, "\"", "\"\""));
      }

      InsertToken(this.AddAvailableGateTextBox, selection);
      this.AddAvailableGateTextBox = null;
    }

    /// <summary>
    /// Parentheses map to their symbols; every other term uses its enum name, so AND yields "AND".
    /// </summary>
    private static string BooleanGateTermToString(BooleanGateTerm term)
    {
      switch (term)
      {
      case BooleanGateTerm.LParen:
        return "(";
      case BooleanGateTerm.RParen:
        return ")";
      default:
        return term.ToString();
      }
    }

    /// <summary>
    /// Replaces the selection with the token, adding a leading space when the preceding text does
    /// not end in one and a trailing space unless the following text starts with one. The caret
    /// ends after the token. Example: text "A AND" with the caret at 5 and OR gives "A AND OR " and
    /// a caret at 9.
    /// </summary>
    private static void InsertToken(TextBox tb, string token)
    {
      int selectionStart = tb.SelectionStart;
      string beforeSelection = tb.Text.Substring(0, selectionStart);
      string afterSelection = tb.Text.Substring(selectionStart + tb.SelectionLength);

      if (beforeSelection.Length > 0 && !beforeSelection.EndsWith(" ", StringComparison.OrdinalIgnoreCase))
      {
        token = string.Concat(" ", token);
      }

      if (afterSelection.Length == 0 ||
        (afterSelection.Length > 0 && !afterSelection.StartsWith(" ", StringComparison.OrdinalIgnoreCase)))
      {
        token = string.Concat(token, " ");
      }

      tb.Text = beforeSelection + token + afterSelection;
      tb.SelectionStart = selectionStart + token.Length;
    }

    /// <summary>
    /// Saves the current capture and names the menu with the same Ribbon name used for the popups.
    /// It then listens once for loss of capture to restore it.
    /// </summary>
    private void TextBoxContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
      TextBox tb = sender as TextBox;
      this.Captured = Mouse.Captured;
      tb.ContextMenu.Name = Ribbon.SysQatCustomizeContextMenu;
      tb.ContextMenu.LostMouseCapture += this.ContextMenuLostMouseCapture;
    }

    /// <summary>
    /// Unsubscribes first so the restore happens once per opening, then clears the saved capture.
    /// </summary>
    private void ContextMenuLostMouseCapture(object sender, MouseEventArgs e)
    {
      ContextMenu cm = sender as ContextMenu;
      TextBox tb = cm.PlacementTarget as TextBox;
      tb.ContextMenu.LostMouseCapture -= this.ContextMenuLostMouseCapture;
      Mouse.Capture(this.Captured, CaptureMode.SubTree);
      this.Captured = null;
    }

    /// <summary>
    /// Recomputes the text block's tooltip through AdjustTextBlockToolTip each time its size
    /// changes.
    /// </summary>
    private void TextBlock_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      var tb = sender as TextBlock;
      if (tb == null)
      {
        return;
      }

      tb.AdjustTextBlockToolTip();
    }
  }
}
