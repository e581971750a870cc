/*
 * Base for sheet panels that host item views and supply their own scrolling to a ScrollViewer.
 * HookToParent attaches the panel to a sheet view and keeps RegularChildren in step with that
 * view's presenter Items through collection change events. Derived panels set Extent while
 * measuring and call VerifyScrollData while arranging; it records the viewport, clamps the offset,
 * computes the extent reported to the ScrollViewer and notifies it. The line, wheel and page
 * commands and MakeRectangleVisible all scroll through SetHorizontalOffset or SetVerticalOffset,
 * which clamp and invalidate arrange. BringSelectedIntoView makes later arrange passes scroll the
 * selected item into view, for at most two passes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet
{
	public abstract class SheetItemPanel : Panel, IScrollInfo
	{
		#region Properties
		#region ItemMargin Property

		/// <summary>
		/// The base class inflates item rectangles by this for hit testing and for bringing items
		/// into view.
		/// </summary>
		public abstract double ItemMargin { get; }

		#endregion
		#region RetainScrollArea Property

		/// <summary>
		/// When true, VerifyScrollData lets the offset reach the extent less two line sizes,
		/// instead of stopping when the viewport's far edge meets the extent.
		/// </summary>
		protected abstract bool RetainScrollArea { get; }

		#endregion
		#region BringSelectedIntoView Property

		public bool BringSelectedIntoView
		{
			get { return _BringSelectedIntoView; }
			// Turning this on resets the pass count and requests an arrange. The Loaded handler
			// requests one more, because KeepSelectedScrolledInView does nothing until the panel
			// is loaded.
			set
			{
				if(_BringSelectedIntoView != value)
				{
					_BringSelectedIntoView = value;
					if(_BringSelectedIntoView)
					{
						this.Loaded += new RoutedEventHandler(SheetItemPanel_Loaded);
						this.BringIntoViewPasses = 0;

						this.InvalidateArrange();
					}
				}
			}
		}

		#endregion
		#region FocusSelected Property
		//<summary>
		//Gets or sets a value indicating whether to set the focus
		//to the selected sheet item if it is found.
		//</summary>
		//<remarks>
		//The default value is <see langword="false"/> which means
		//that the selected item will be scrolled into view but
		//won't get the focus.
		//</remarks>
		public bool FocusSelected
		{
			get { return _FocusSelected; }
			set
			{
				if(_FocusSelected != value)
				{
					_FocusSelected = value;
				}
			}
		}
		#endregion
		#endregion
		
		#region Methods
		#region SheetItemPanel_Loaded

		/// <summary>
		/// Runs once, detaching itself after requesting the arrange.
		/// </summary>
		private void SheetItemPanel_Loaded(object sender, RoutedEventArgs e)
		{
			if(this.BringSelectedIntoView)
				this.InvalidateArrange();

			this.Loaded -= new RoutedEventHandler(SheetItemPanel_Loaded);
		}
		#endregion
		#region HookOverride

		protected virtual void HookOverride(SheetBaseView view)
		{
		}
		#endregion
		#region HookToParent

		/// <summary>
		/// The old collection must be unhooked before _Parent changes, because Items is read
		/// through SheetParent. HookOverride runs after the children are cleared while SheetParent
		/// still returns the old view. Passing null leaves the panel detached and childless.
		/// </summary>
		public void HookToParent(SheetBaseView view)
		{
			if(view == _Parent)
				return;

			if(_Parent != null)
				Items.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(ItemsCollectionChanged);

			this.RegularChildren.Clear();
			this.HookOverride(view);

			_Parent = view;

			if (_Parent != null)
			{
				foreach (RegularNodeWrapper node in this.Items)
					this.RegularChildren.Add(node.Element);

				this.Items.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(ItemsCollectionChanged);
			}
		}
		#endregion
		#region ItemsCollectionChanged

		/// <summary>
		/// Applies each collection change to RegularChildren at the indices the event gives. Before
		/// removing or replacing an element that holds keyboard focus, focus moves to the sheet
		/// view, so it does not stay on a detached element.
		/// </summary>
		private void ItemsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
					for(int indexOffset = 0; indexOffset < e.NewItems.Count; ++indexOffset)
						this.RegularChildren.Insert(indexOffset + e.NewStartingIndex, ((RegularNodeWrapper)e.NewItems[indexOffset]).Element);
					break;

				case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
					for(int indexOffset = 0; indexOffset < e.OldItems.Count; ++indexOffset)
					{
						var child = this.RegularChildren[e.OldStartingIndex + indexOffset];
						this.RegularChildren.RemoveAt(e.OldStartingIndex + indexOffset);
						this.RegularChildren.Insert(e.NewStartingIndex + indexOffset, child);
					}
					break;

				case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
					for(int indexOffset = 0; indexOffset < e.OldItems.Count; ++indexOffset)
					{
						if(this.RegularChildren[e.OldStartingIndex + indexOffset].IsKeyboardFocusWithin)
							SheetParent.Focus();
						this.RegularChildren.RemoveAt(e.OldStartingIndex + indexOffset);
					}
					break;

				case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
					for(int indexOffset = 0; indexOffset < e.NewItems.Count; ++indexOffset)
					{
						if(this.RegularChildren[e.OldStartingIndex + indexOffset].IsKeyboardFocusWithin)
							SheetParent.Focus();
						this.RegularChildren[e.OldStartingIndex + indexOffset] = ((RegularNodeWrapper)e.NewItems[indexOffset]).Element;
					}
					break;

				case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
					if (this.IsKeyboardFocusWithin)
						SheetParent.Focus();
					this.RegularChildren.Clear();
					foreach (RegularNodeWrapper node in this.Items)
						this.RegularChildren.Add(node.Element);
					break;
			}
		}
		#endregion
		#region HitTest

		[SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification="This method behaves like a function not a property.")]
		public virtual IEnumerable<NodeWrapper> HitTest(Rect rect)
		{
			// Tests the items' content coordinate rectangles, with no scroll offset or margin
			// inflation applied.
			return Items.Where(item => rect.IntersectsWith(item.Rectangle)).Cast<NodeWrapper>();
		}

		/// <summary>
		/// One rectangle per item in Items order, widened by ItemMargin, in the form
		/// FlowPanel.HitTest takes.
		/// </summary>
		public IList<Rect> CurrentItemRectangles
		{
			get
			{
				List<Rect> rects = new List<Rect>(Items.Count);
				foreach (RegularNodeWrapper item in Items)
				{
					Rect rect = item.Rectangle;
					rect.Inflate(ItemMargin, ItemMargin);
					rects.Add(rect);
				}
				return rects;
			}
		}
		#endregion

		#region SheetParent

		public SheetBaseView SheetParent
		{
			get { return _Parent; }
		}
		#endregion
		#region Items
		/// <summary>
		/// Without a parent or presenter, every read returns a new empty collection, so nothing
		/// added to it is kept.
		/// </summary>
		internal ObservableCollection<RegularNodeWrapper> Items
		{
			get
			{
				if (SheetParent == null || SheetParent.Presenter == null)
					return new ObservableCollection<RegularNodeWrapper>();

				return SheetParent.Presenter.Items;
			}
		}
		#endregion
		#region Entry
		/// <summary>
		/// Needs SheetParent and its Presenter to be set; unlike Items, it has no fallback.
		/// </summary>
		internal WorklistEntry Entry
		{
			get { return SheetParent.Presenter.WorklistEntry; }
		}
		#endregion
		#region RegularChildren
		/// <summary>
		/// Gets the children without the background cell.
		/// </summary>
		internal virtual UIElementCollection RegularChildren
		{
			get { return this.Children; }
		}
		#endregion
		#region ExtentHeight
		/// <summary>
		/// Reports the computed extent, which can be larger than the content so that the current
		/// offset stays in range.
		/// </summary>
		public double ExtentHeight
		{
			get { return _ComputedExtent.Height; }
		}

		#endregion
		#region ExtentWidth
		public double ExtentWidth
		{
			get { return _ComputedExtent.Width; }
		}

		#endregion
		#region HorizontalOffset
		public double HorizontalOffset
		{
			get { return _Offset.X; }
		}

		#endregion
		#region VerticalOffset
		public double VerticalOffset
		{
			get { return _Offset.Y; }
		}

		#endregion
		#region ViewportHeight
		public double ViewportHeight
		{
			get { return _Viewport.Height; }
		}

		#endregion
		#region ViewportWidth
		public double ViewportWidth
		{
			get { return _Viewport.Width; }
		}

		#endregion
		#region LineDown
		/// <summary>
		/// Line steps move by LineSize (16) times the count, wheel steps by WheelSize (48) and page
		/// steps by the viewport size; the offset setters clamp every result.
		/// </summary>
		public void LineDown()
		{
			this.SetVerticalOffset(this.VerticalOffset + LineSize);
		}
		#endregion
		#region LinesDown
		public void LinesDown(int lines)
		{
			this.SetVerticalOffset(this.VerticalOffset + LineSize * lines);
		}
		#endregion
		#region LineUp
		public void LineUp()
		{
			this.SetVerticalOffset(this.VerticalOffset - LineSize);
		}
		#endregion
		#region LinesUp
		public void LinesUp(int lines)
		{
			this.SetVerticalOffset(this.VerticalOffset - LineSize * lines);
		}
		#endregion
		#region LineLeft
		public void LineLeft()
		{
			this.SetHorizontalOffset(this.HorizontalOffset - LineSize);
		}
		#endregion
		#region LinesLeft
		public void LinesLeft(int lines)
		{
			this.SetHorizontalOffset(this.HorizontalOffset - LineSize * lines);
		}
		#endregion
		#region LineRight
		public void LineRight()
		{
			this.SetHorizontalOffset(this.HorizontalOffset + LineSize);
		}
		#endregion
		#region LinesRight
		public void LinesRight(int lines)
		{
			this.SetHorizontalOffset(this.HorizontalOffset + LineSize * lines);
		}
		#endregion
		#region MouseWheelDown
		public void MouseWheelDown()
		{
			this.SetVerticalOffset(this.VerticalOffset + WheelSize);
		}
		#endregion
		#region MouseWheelUp
		public void MouseWheelUp()
		{
			this.SetVerticalOffset(this.VerticalOffset - WheelSize);
		}
		#endregion
		#region MouseWheelLeft
		public void MouseWheelLeft()
		{
			this.SetHorizontalOffset(this.HorizontalOffset - WheelSize);
		}
		#endregion
		#region MouseWheelRight
		public void MouseWheelRight()
		{
			this.SetHorizontalOffset(this.HorizontalOffset + WheelSize);
		}
		#endregion
		#region PageDown
		public void PageDown()
		{
			this.SetVerticalOffset(this.VerticalOffset + this.ViewportHeight);
		}
		#endregion
		#region PageUp
		public void PageUp()
		{
			this.SetVerticalOffset(this.VerticalOffset - this.ViewportHeight);
		}
		#endregion
		#region PageLeft
		public void PageLeft()
		{
			this.SetHorizontalOffset(this.HorizontalOffset - this.ViewportWidth);
		}
		#endregion
		#region PageRight
		public void PageRight()
		{
			this.SetHorizontalOffset(this.HorizontalOffset + this.ViewportWidth);
		}
		#endregion

		#region ScrollOwner
		[DefaultValue(null)]
		public ScrollViewer ScrollOwner
		{
			get { return _ScrollOwner; }
			set { _ScrollOwner = value; }
		}
		#endregion
		#region CanHorizontallyScroll

		public bool CanHorizontallyScroll
		{
			get { return _CanHorizontallyScroll; }
			set
			{
				if(_CanHorizontallyScroll == value)
					return;

				_CanHorizontallyScroll = value;
				this.InvalidateMeasure();
			}
		}
		#endregion
		#region CanVerticallyScroll

		public bool CanVerticallyScroll
		{
			get { return _CanVerticallyScroll; }
			set
			{
				if(_CanVerticallyScroll == value)
					return;

				_CanVerticallyScroll = value;
				this.InvalidateMeasure();
			}
		}
		#endregion
		#region MakeVisible
		/// <summary>
		/// Returns Rect.Empty for an empty rectangle, a null visual, the panel itself or a visual
		/// outside it. Otherwise the rectangle is mapped into panel coordinates and widened by
		/// ItemMargin, so the item's margin scrolls into view too.
		/// </summary>
		public Rect MakeVisible(Visual visual, Rect rectangle)
		{
			if (rectangle.IsEmpty || visual == null || visual == this || !this.IsAncestorOf(visual))
				return Rect.Empty;

			Rect itemRectangle = visual.TransformToAncestor(this).TransformBounds(rectangle);
			itemRectangle.Inflate(ItemMargin, ItemMargin);
			return this.MakeRectangleVisible(itemRectangle);
        }
        #endregion
        #region MakeRectangleVisible
        /// <summary>
        /// The incoming rectangle is in viewport coordinates; adding the offset turns it into
        /// content coordinates for the per-axis minimal scroll. The part inside the new view is
        /// returned in viewport coordinates again.
        /// </summary>
        protected Rect MakeRectangleVisible(Rect rectangle)
        {
            Rect viewRect = new Rect(this.HorizontalOffset, this.VerticalOffset, this.ViewportWidth, this.ViewportHeight);

            // Account for bringing a selected child into view that is beyond the scrollable area.
            rectangle.X += viewRect.X;
            rectangle.Y += viewRect.Y;

            double newX = ComputeScrollOffsetWithMinimalScroll(viewRect.Left, viewRect.Right, rectangle.Left, rectangle.Right);
            double newY = ComputeScrollOffsetWithMinimalScroll(viewRect.Top, viewRect.Bottom, rectangle.Top, rectangle.Bottom);

            this.SetHorizontalOffset(newX);
            this.SetVerticalOffset(newY);

            viewRect.X = newX;
            viewRect.Y = newY;

            // consider part of the child view rectangle that can only be within the visible area
            rectangle.Intersect(viewRect);

            // Re-adjust size for scrolling
            rectangle.X -= viewRect.X;
            rectangle.Y -= viewRect.Y;

            return rectangle;
        }
        #endregion
        #region SetHorizontalOffset
        public void SetHorizontalOffset(double offset)
        {
			// The upper bound uses the computed extent. Math.Max is applied last, so a viewport
			// larger than the extent gives 0. Arrange is invalidated only for a change beyond
			// DoubleUtilities tolerance.
			double newHorizontalOffset = Math.Max(0, Math.Min(offset, this.ExtentWidth - this.ViewportWidth));
			if (!DoubleUtilities.AreClose(_Offset.X, newHorizontalOffset))
			{
				_Offset.X = newHorizontalOffset;
				this.InvalidateArrange();
			}
		}
		#endregion
		#region SetVerticalOffset
		public void SetVerticalOffset(double offset)
		{
			double newVerticalOffset = Math.Max(0, Math.Min(offset, this.ExtentHeight - this.ViewportHeight));
			if (!DoubleUtilities.AreClose(_Offset.Y, newVerticalOffset))
			{
				_Offset.Y = newVerticalOffset;
				this.InvalidateArrange();
			}
		}
		#endregion

		#region KeepSelectedScrolledInView

		/// <summary>
		/// Called from a derived arrange pass. A pass that scrolled requests a new measure and
		/// returns true, and at most two passes run before the flags are cleared. When nothing is
		/// selected or nothing moved, the flags and the count reset at once.
		/// </summary>
		protected virtual bool KeepSelectedScrolledInView()
		{
			if(!this.IsLoaded)
				return false;

			if(this.BringSelectedIntoView)
			{
				if(BringIntoViewPasses >= 2)
				{
					BringSelectedIntoView = false;
					FocusSelected = false;
					return false;
				}
				++BringIntoViewPasses;

				if(BringSelectedItemIntoView(FocusSelected))
				{
					this.InvalidateMeasure();
					return true;
				}
			}
			BringSelectedIntoView = false;
			FocusSelected = false;
			BringIntoViewPasses = 0;
			return false;
		}
		#endregion
		#region BringSelectedItemIntoView

		/// <summary>
		/// Asks to make the first selected item's whole view visible, optionally focuses it, and
		/// returns true only when either offset actually changed.
		/// </summary>
		protected virtual bool BringSelectedItemIntoView(bool focusSelected)
		{
			var selected = Items.FirstOrDefault(I => I.IsSelected);
			if(selected != null)
			{
				double prevXOffset = this.HorizontalOffset;
				double prevYOffset = this.VerticalOffset;

				this.MakeVisible(
					selected.Presenter.View,
					new Rect(0, 0, selected.Presenter.View.ActualWidth, selected.Presenter.View.ActualHeight));

				if(focusSelected)
					Keyboard.Focus(selected.Presenter.View);

				if(!SELRODEX.Kaluza.Core.DoubleUtilities.AreClose(prevXOffset, this.HorizontalOffset) ||
					!SELRODEX.Kaluza.Core.DoubleUtilities.AreClose(prevYOffset, this.VerticalOffset))
					return true;
			}						
			return false;
		}
		#endregion
		#endregion

        #region Variables
        /// <summary>
        /// Lets items be measured at their natural size.
        /// </summary>
        public static readonly Size InfiniteSize = new Size(double.PositiveInfinity, double.PositiveInfinity);
        public const double GridSize = 0.125;
        private const double LineSize = 16;
        private const double WheelSize = 48;
        private bool _CanHorizontallyScroll;
        private bool _CanVerticallyScroll;
        private ScrollViewer _ScrollOwner;
        /// <summary>
        /// _Extent is the content size set by derived measure code; _ComputedExtent is what the
        /// ScrollViewer is told; _Viewport and _Offset are the visible size and the scroll
        /// position.
        /// </summary>
        private Vector _Offset;
        private Size _Extent;
        private Size _ComputedExtent;
        private Size _Viewport;
        private SheetBaseView _Parent;
        private bool _BringSelectedIntoView;
        private bool _FocusSelected;
        /// <summary>
        /// Counts bring-into-view passes since BringSelectedIntoView was last turned on.
        /// </summary>
        private int BringIntoViewPasses;
        #endregion

        #region ScrollInfo Helpers
        internal Size Extent
		{
			get { return _Extent; }
			set { _Extent = value; }
		}

		/// <summary>
		/// Infinite viewport sizes are replaced by the extent. Example for height with extent 500,
		/// viewport 400 and offset 300: with RetainScrollArea the limit is 500 - 32 = 468, so 300
		/// stays and the computed height is max(500, 700) = 700. Without it, the offset drops to
		/// 100 and the computed height is 500.
		/// </summary>
		protected void VerifyScrollData(Size viewport)
		{
			if (double.IsInfinity(viewport.Width))
				viewport.Width = _Extent.Width;
			if (double.IsInfinity(viewport.Height))
				viewport.Height = _Extent.Height;

			_Viewport = viewport;

			if (DoubleUtilities.LessThanOrClose(_Extent.Width, 0.0) && DoubleUtilities.LessThanOrClose(_Extent.Height, 0.0))
				_Offset.X = _Offset.Y = 0.0;
			else
			{
				_Offset.X = Math.Max(0.0, Math.Min(_Offset.X, _Extent.Width - (RetainScrollArea ? LineSize * 2 : _Viewport.Width)));
				_Offset.Y = Math.Max(0.0, Math.Min(_Offset.Y, _Extent.Height - (RetainScrollArea ? LineSize * 2 : _Viewport.Height)));
			}
			_ComputedExtent = new Size(Math.Max(_Extent.Width, _Viewport.Width + _Offset.X), Math.Max(_Extent.Height, _Viewport.Height + _Offset.Y));

			if (ScrollOwner != null)
			{
				ScrollOwner.InvalidateScrollInfo();
			}
		}

		/// <summary>
		/// Returns the new offset along one axis. Example with the view from 100 to 300: a child
		/// from 50 to 120 gives 50; a child from 350 to 400 gives 400 - 200 = 200, aligning the
		/// bottoms; a child from 150 to 250 gives 100, so no scroll.
		/// </summary>
		private static double ComputeScrollOffsetWithMinimalScroll(
			double topView, double bottomView, double topChild, double bottomChild)
		{
			bool childAbove = DoubleUtilities.LessThan(topChild, topView) && DoubleUtilities.LessThan(bottomChild, bottomView);
			bool childBelow = DoubleUtilities.GreaterThan(bottomChild, bottomView) && DoubleUtilities.GreaterThan(topChild, topView);
			bool largerThanViewport = (bottomChild - topChild) > (bottomView - topView);

			// Child is above and fits: align top edge of child with top edge of viewport
			if (childAbove && !largerThanViewport)
				return topChild;

			// Child is below and does not fit: align top edge of child with top edge of viewport
			if (childBelow && largerThanViewport)
				return topChild;

			if (!childAbove && !childBelow)
			{
				// Child spans the viewport and does not fit: align top edges
				if (largerThanViewport)
					return topChild;

				// Child already visible
				return topView;
			}

			// Align bottom edge of child with bottom edge of viewport
			return bottomChild - (bottomView - topView);
		}
        #endregion
	}
}
