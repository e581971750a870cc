using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Point = System.Windows.Point;
using System.Collections;

namespace SELRODEX.Kaluza.UI.Common.Controls
{
	#region class EnhancedContextMenu

	/// <summary>
	/// A context menu that supports title headers and arbitrary additional content.
	/// </summary>
	[TemplatePart(Name = "PART_CloseButton1", Type = typeof(Button))]
	[TemplatePart(Name = "PART_CloseButton2", Type = typeof(Button))]
	[TemplatePart(Name = "PART_Background", Type = typeof(Border))]
	public class EnhancedContextMenu : ContextMenu
	{
		#region Constructors

		/// <summary>
		/// Static constructor.
		/// </summary>
		static EnhancedContextMenu()
		{
			// Without this override the control would pick up the plain ContextMenu style and
			// never get a template holding the PART_ elements, so dragging and the close buttons
			// would not work.
			DefaultStyleKeyProperty.OverrideMetadata(
				typeof(EnhancedContextMenu), new FrameworkPropertyMetadata(typeof(EnhancedContextMenu)));

			// Registered once for the class rather than per instance, so every menu runs
			// MenuLostMouseCapture before the base class can close the popup.
			EventManager.RegisterClassHandler(
				typeof(EnhancedContextMenu),
				Mouse.LostMouseCaptureEvent,
				new RoutedEventHandler(MenuLostMouseCapture));
		}

		/// <summary>
		/// Initializes a new instance of this type.
		/// </summary>
		public EnhancedContextMenu()
			: base()
		{
			// Registered on the menu, so clicks and selection changes from controls in the
			// additional content stop here instead of bubbling up to whatever hosts the menu.
			AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(BubblingEventHandler));
			AddHandler(Selector.SelectionChangedEvent, new RoutedEventHandler(BubblingEventHandler));
		}

		#endregion // Constructors

		/// <summary>
		/// Represents additional UI content to be displayed above the menu options.
		/// </summary>
		public FrameworkElement AdditionalContent
		{
			get { return (FrameworkElement)GetValue(AdditionalContentProperty); }
			set { SetValue(AdditionalContentProperty, value); }
		}

		/// <summary>
		/// Handles a change to the AdditionalContent property.
		/// </summary>
		private static void AdditionalContentChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			// The callback is only registered for this type, so the cast is expected to succeed.
			EnhancedContextMenu pContextMenu = o as EnhancedContextMenu;

			if (e.OldValue != null)
			{
				pContextMenu.RemoveLogicalChild(e.OldValue);
			}

			// Called even when the new value is null, which happens when the content is cleared.
			pContextMenu.AddLogicalChild(e.NewValue);
		}

		/// <summary>
		/// Identifies the AdditionalContent dependency property.
		/// </summary>
		public static readonly DependencyProperty AdditionalContentProperty =
			DependencyProperty.Register(
				"AdditionalContent",
				typeof(FrameworkElement),
				typeof(EnhancedContextMenu),
				new UIPropertyMetadata(null, new PropertyChangedCallback(AdditionalContentChanged)));

		/// <summary>
		/// Gets/sets the title string that is displayed immediately above the additional content
		/// (the topmost content in the menu).
		/// </summary>
		public string AdditionalContentTitle
		{
			get { return (string)GetValue(AdditionalContentTitleProperty); }
			set { SetValue(AdditionalContentTitleProperty, value); }
		}

		/// <summary>
		/// Identifies the AdditionalContentTitle dependency property.
		/// </summary>
		public static readonly DependencyProperty AdditionalContentTitleProperty =
			DependencyProperty.Register(
				"AdditionalContentTitle",
				typeof(string),
				typeof(EnhancedContextMenu),
				new UIPropertyMetadata(null));

		/// <summary>
		/// Gets/sets a value indicating whether to allow the user to drag the menu by its title bar.
		/// </summary>
		public bool IsMovable
		{
			get { return (bool)GetValue(IsMovableProperty); }
			set { SetValue(IsMovableProperty, value); }
		}

		/// <summary>
		/// Identifies the IsMovableProperty dependency property.
		/// </summary>
		public static readonly DependencyProperty IsMovableProperty =
			DependencyProperty.Register(
				"IsMovable",
				typeof(bool),
				typeof(EnhancedContextMenu),
				new UIPropertyMetadata(false));

		/// <summary>
		/// Gets an enumerator for this menu's logical content children in the order they should be shown.
		/// </summary>
		protected override System.Collections.IEnumerator LogicalChildren
		{
			get
			{
				if (AdditionalContent != null)
				{
					// Additional content comes first, ahead of the items, matching its place above
					// the menu options.
					yield return AdditionalContent;
				}

				foreach (object o in Items)
				{
					yield return o;
				}
			}
		}

		/// <summary>
		/// Gets/sets the title string that is displayed at the menu's "tear-away" point or top.
		/// </summary>
		public string MenuTitle
		{
			get { return (string)GetValue(MenuTitleProperty); }
			set { SetValue(MenuTitleProperty, value); }
		}

		/// <summary>
		/// Identifies the MenuTitle dependency property.
		/// </summary>
		public static readonly DependencyProperty MenuTitleProperty =
			DependencyProperty.Register(
				"MenuTitle",
				typeof(string),
				typeof(EnhancedContextMenu),
				new UIPropertyMetadata(null));

		/// <summary>
		/// Gets/sets a value indicating whether to show the menu's additional content.
		/// </summary>
		public bool ShowAdditionalContent
		{
			get { return (bool)GetValue(ShowAdditionalContentProperty); }
			set { SetValue(ShowAdditionalContentProperty, value); }
		}

		/// <summary>
		/// Identifies the ShowAdditionalContent dependency property.
		/// </summary>
		public static readonly DependencyProperty ShowAdditionalContentProperty =
			DependencyProperty.Register(
				"ShowAdditionalContent",
				typeof(bool),
				typeof(EnhancedContextMenu),
				new UIPropertyMetadata(true));

		/// <summary>
		/// Occurs when the user clicks on the menu's background area.
		/// </summary>
		private void BackgroundMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Both points are in screen coordinates, so the offset measured during a drag applies
			// directly to the absolute placement set in OnPreviewMouseMove.
			MouseDownPoint = MousePosition.CurrentWpfScreenPoint(PresentationSource.FromVisual(this));
			OriginalPosition = WindowUtilities.GetWindowRect(this).TopLeft;
		}

		/// <summary>
		/// Marks click and selection-changed events raised by nested controls as handled, except those coming from
		/// menu items.
		/// </summary>
		private void BubblingEventHandler(object sender, RoutedEventArgs e)
		{
			// Events raised by menu items keep bubbling so the base menu can still act on item
			// clicks; everything else is stopped.
			if (sender is MenuItem)
			{
				return;
			}

			e.Handled = true;
		}

		/// <summary>
		/// When the user clicks on a close button, close the context menu.
		/// </summary>
		private void CloseButtonClicked(object sender, RoutedEventArgs e)
		{
			IsOpen = false;
			e.Handled = true;
		}

		/// <summary>
		/// Forces all submenus on the top-level context menu to close.
		/// </summary>
		private void CloseSubmenus()
		{
			// If the menu isn't open, exit right away.
			if (IsOpen == false)
			{
				return;
			}

			foreach (object item in Items)
			{
				MenuItem mi = item as MenuItem;
				if (mi != null)
				{
					// Only top-level items are closed; nested submenus are left to close with
					// their parents.
					mi.IsSubmenuOpen = false;
				}
			}
		}

		/// <summary>
		/// When mouse capture is lost, the context menu will close if the system believes the user released the captured
		/// mouse over some inactive area (the usual condition of the mouse going up too fast, for example).  Here we prevent
		/// the context menu from closing when the user releases the mouse over the menu itself.
		/// </summary>
		private static void MenuLostMouseCapture(object sender, RoutedEventArgs e)
		{
			EnhancedContextMenu menu = sender as EnhancedContextMenu;

			// We're only interested in when the user releases the mouse button over the popup (and its as-yet-uncollapsed submenus).
			if (menu != e.OriginalSource && menu.IsAncestorOf(e.OriginalSource as DependencyObject) && Mouse.Captured == null)
			{
				// Find the popup that is playing host to this menu and toggle StaysOpen to prevent it from going away.
				Popup popup = LogicalTreeUtilities.FindLogicalParent<Popup>(menu);
				// Setting StaysOpen to true and back to false keeps the popup from closing on this
				// capture loss while keeping its normal close-on-outside-click behaviour.
				popup.StaysOpen = true;
				popup.StaysOpen = false;

				// Marking this handled keeps the base ContextMenu from running its own close
				// logic.
				e.Handled = true;
			}
		}

		/// <summary>
		/// Overriden. Applies the control template to this control and binds event handlers to events.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// Every template part is optional; a template that leaves one out just loses that
			// feature.
			BackgroundPart = GetTemplateChild("PART_Background") as Border;
			if (BackgroundPart != null)
			{
				BackgroundPart.MouseLeftButtonDown += BackgroundMouseLeftButtonDown;
			}

			Button pButton = GetTemplateChild("PART_CloseButton1") as Button;
			if (pButton != null)
			{
				pButton.Click += CloseButtonClicked;
			}

			pButton = GetTemplateChild("PART_CloseButton2") as Button;
			if (pButton != null)
			{
				pButton.Click += CloseButtonClicked;
			}
		}

		/// <summary>
		/// Overriden. Used to revert UI drag states.
		/// </summary>
		protected override void OnClosed(RoutedEventArgs e)
		{
			// The drag state is cleared on close so the next open cannot resume a stale drag using
			// old points.
			DragStarted = false;
			MouseDownPoint = null;
			OriginalPosition = null;

			base.OnClosed(e);
		}

		/// <summary>
		/// Overriden. Used to keep keyboard focus on menus when the menu is open.
		/// </summary>
		protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
		{
			bool gainedFocus = (bool)e.NewValue;

			// While the menu is open, losing keyboard focus pulls it straight back to the menu,
			// and the base handler is skipped in that case.
			if (IsOpen == true && gainedFocus == false)
			{
				Keyboard.Focus(this);
			}
			else
			{
				base.OnIsKeyboardFocusWithinChanged(e);
			}
		}

		/// <summary>
		/// Overriden. Used to complete a drag-and-drop operation.
		/// </summary>
		protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			// This runs whenever a background press was recorded, even if the drag never passed
			// the tolerance, so a plain click on the background is also swallowed.
			if (MouseDownPoint.HasValue == true)
			{
				if (Mouse.Captured == BackgroundPart)
				{
					// Capture is only taken once the drag has actually started, so it is released
					// only when the background still holds it.
					BackgroundPart.ReleaseMouseCapture();
				}

				DragStarted = false;
				MouseDownPoint = null;
				OriginalPosition = null;

				e.Handled = true;
			}

			base.OnPreviewMouseLeftButtonUp(e);
		}

		/// <summary>
		/// Overriden. Handles a drag operation.
		/// </summary>
		protected override void OnPreviewMouseMove(MouseEventArgs e)
		{
			if (IsMovable == false)
			{
				base.OnPreviewMouseMove(e);
				return;
			}

			if (MouseDownPoint.HasValue == true)
			{
				Point pCurr = MousePosition.CurrentWpfScreenPoint(PresentationSource.FromVisual(this));
				// The menu moves by the same amount as the mouse. For example, a press at
				// (100,100) on a menu whose top-left is (50,60), then a move to (130,110), gives
				// an offset of (30,10) and places the menu at (80,70).
				Vector diff = pCurr - MouseDownPoint.Value;

				if (DragStarted == false)
				{
					// Small jitters below the drag tolerance leave the menu in place, so a plain
					// click does not move it.
					if (Common.DragDropUtilities.DragDropManager.DragToleranceExceeded(MouseDownPoint.Value, pCurr))
					{
						DragStarted = true;
						// Capturing the mouse keeps move events coming when the pointer leaves the
						// menu during a fast drag.
						BackgroundPart.CaptureMouse();
						CloseSubmenus();

						// Offsets are treated as screen coordinates only under absolute placement,
						// which is why placement is switched before they are set.
						Placement = PlacementMode.Absolute;
						this.HorizontalOffset = OriginalPosition.Value.X + diff.X;
						this.VerticalOffset = OriginalPosition.Value.Y + diff.Y;

						e.Handled = true;
					}
				}
				else
				{
					this.HorizontalOffset = OriginalPosition.Value.X + diff.X;
					this.VerticalOffset = OriginalPosition.Value.Y + diff.Y;

					e.Handled = true;
				}
			}
		}

		// Private members

		private Border BackgroundPart;
		private bool DragStarted;
		private Point? MouseDownPoint;
		private Point? OriginalPosition;
	}

	#endregion // class EnhancedContextMenu
}
