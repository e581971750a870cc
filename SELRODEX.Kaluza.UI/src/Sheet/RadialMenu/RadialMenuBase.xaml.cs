/*
 * Shows one leaf's page in a second popup placed beside the radial menu's ring of items. ShowPage
 * switches the current leaf: it detaches the old leaf's page, then either closes an open popup,
 * after which PagePopupClosed queues OpenPopup, or queues OpenPopup directly. OpenPopup fills the
 * page from State, attaches it, positions it with SetPagePos and opens the popup; SetPagePos runs
 * again whenever the page's size changes. Update refreshes the shown page from State, and
 * RepositionPopup lets the host move the page along while the menu is dragged.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu
{
    public partial class RadialMenuBase
    {
        private const int CornerPopupPadding = 10;
        private const int MenuMargin = 5;

        private SelectionState _State;
        private RadialMenuLeaf _CurrentLeaf;
        /// <summary>
        /// Non-public Popup members, looked up by name in the constructor, that RepositionPopup
        /// uses to make an open popup recompute its position.
        /// </summary>
        private readonly MethodInfo _PopupReposition;
        private readonly PropertyInfo _DropOpposite;

        public RadialMenuBase()
        {
            this.InitializeComponent();
            // The page popup is placed relative to the ring of items, so SetPagePos builds its
            // rectangles in RadialItems coordinates.
            this._PagePopup.PlacementTarget = this.RadialItems;

            this._PopupReposition = typeof (Popup).GetMethod("Reposition", BindingFlags.Instance | BindingFlags.NonPublic);
            this._DropOpposite = typeof (Popup).GetProperty("DropOpposite", BindingFlags.Instance | BindingFlags.NonPublic);
        }

        public void RepositionPopup()
        {
            // A closed popup is left alone; an open one has DropOpposite cleared and then
            // Reposition invoked, so it picks up the offsets the host has just changed.
            if (!this._PagePopup.IsOpen)
            {
                return;
            }

            this._DropOpposite.SetValue(this._PagePopup, false, null);
            this._PopupReposition.Invoke(this._PagePopup, null);
        }

        public SelectionState State
        {
            get { return this._State; }
            set { this._State = value; }
        }

        public ItemsControl RadialItems
        {
            get { return this._RadialItems; }
        }

        public void ShowPage(RadialMenuLeaf leaf)
        {
            // Selecting the leaf already shown does nothing. Passing null clears the current leaf,
            // and OpenPopup then returns without opening anything.
            if (leaf == this._CurrentLeaf)
            {
                return;
            }

            // The old leaf loses focus within its focus scope, loses its highlight and size
            // tracking, and its page content is updated with null.
            if (this._CurrentLeaf != null)
            {
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this._CurrentLeaf), null);

                this._CurrentLeaf.PageShowing = false;
                this._CurrentLeaf.Page.SizeChanged -= this.CurrentPageSizeChanged;
                this._CurrentLeaf.Page.PageContent.Update(null);
            }

            this._CurrentLeaf = leaf;

            // When the popup is open, the swap waits for the close, because PagePopupClosed queues
            // OpenPopup for the new leaf. Otherwise OpenPopup is queued on the dispatcher rather
            // than called directly.
            if (this._PagePopup.IsOpen)
            {
                this._PagePopup.IsOpen = false;
                this._PagePopup.Child = null;
            }
            else
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(this.OpenPopup));
            }
        }

        public void Update()
        {
            if (this._CurrentLeaf == null)
            {
                return;
            }

            // Affected data sets are recalculated before the page reads State. Pages implementing
            // IDelayUpdate have IsUpdatingFromModel set only for the length of this Update call.
            this.State.RecalculateAffectedDataSets();
            var page = this._CurrentLeaf.Page.PageContent as Pages.IDelayUpdate;
            if (page != null)
            {
                page.IsUpdatingFromModel = true;
            }

            this._CurrentLeaf.Page.PageContent.Update(this.State);

            if (page != null)
            {
                page.IsUpdatingFromModel = false;
            }
        }

        private void PagePopupClosed(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(this.OpenPopup));
        }

        private void OpenPopup()
        {
            if (this._CurrentLeaf == null)
            {
                return;
            }

            // The content is filled from State before the page becomes the popup child and is
            // positioned, so it holds current data when shown.
            this._CurrentLeaf.Page.PageContent.Update(this.State);

            this._CurrentLeaf.PageShowing = true;
            this._CurrentLeaf.Page.SizeChanged += this.CurrentPageSizeChanged;
            this._PagePopup.Child = this._CurrentLeaf.Page;
            this.SetPagePos();

            this._PagePopup.IsOpen = true;

            // IDelayUpdate pages get a second pass, UpdateAfterShown, only once the popup is open;
            // command states are then requeried.
            var page = this._CurrentLeaf.Page.PageContent as Pages.IDelayUpdate;
            if (page != null)
            {
                page.UpdateAfterShown(this.State);
            }
            CommandManager.InvalidateRequerySuggested();
        }

        private void CurrentPageSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.SetPagePos();
        }

        private void SetPagePos()
        {
            if (this._CurrentLeaf == null)
            {
                return;
            }

            var placement = PlacementMode.Custom;
            var rect = new Rect();

            var pageSize = this._CurrentLeaf.Page.RenderSize;
            var leafRect = new Rect(this._CurrentLeaf.TranslatePoint(new Point(0, 0), this.RadialItems), this._CurrentLeaf.RenderSize);
            var menuWindow = new Rect(
                0, 
                0,
                this.RadialItems.RenderSize.Width,
                this.RadialItems.RenderSize.Height);

            Point mid = new Point(this.RadialItems.RenderSize.Width / 2, this.RadialItems.RenderSize.Height / 2);
            Point leaf = this._CurrentLeaf.TranslatePoint(new Point(this._CurrentLeaf.RenderSize.Width / 2, this._CurrentLeaf.RenderSize.Height / 2), this.RadialItems);

            // Leaf centred horizontally: the page is centred across the ring's width and opens
            // below or above it.
            if (DoubleUtilities.AreClose(mid.X, leaf.X))
            {
                rect = new Rect(((menuWindow.Width - pageSize.Width) / 2), 0, pageSize.Width, menuWindow.Height);
                placement = mid.Y < leaf.Y ? PlacementMode.Bottom : PlacementMode.Top;
            }
            else if (DoubleUtilities.AreClose(mid.Y, leaf.Y))
            {
                // Leaf centred vertically: the page is centred in height and opens to the right or
                // left.
                rect = new Rect(0, ((menuWindow.Height - pageSize.Height) / 2), menuWindow.Width, pageSize.Height);
                placement = mid.X < leaf.X ? PlacementMode.Right : PlacementMode.Left;
            }
            else
            {
                // Diagonal leaf: cd is half the ring width less MenuMargin, and dy becomes the
                // half-width of that circle at the leaf's near edge. For example, a ring width of
                // 205 gives cd 100. With mid.Y 100 and a leaf below whose Top is 160, dy is 60 and
                // then sqrt(10000 - 3600) = 80, so the rectangle starts at mid.X - 80 with width
                // 165.
                placement = mid.X < leaf.X ? PlacementMode.Right : PlacementMode.Left;

                var cd = (this.RadialItems.RenderSize.Width - MenuMargin) / 2;
                var dy = Math.Abs(mid.Y - (mid.Y < leaf.Y ? leafRect.Top : leafRect.Bottom));
                dy = Math.Sqrt(cd * cd - dy * dy);

                // Below the centre, the page top lines up with the leaf top; above it, the page
                // bottom lines up with the leaf bottom plus MenuMargin.
                rect = new Rect(
                    mid.X - dy,
                    mid.Y < leaf.Y ? leafRect.Top : leafRect.Bottom - pageSize.Height + MenuMargin,
                    dy * 2 + MenuMargin,
                    pageSize.Height);
            }

            this._PagePopup.Placement = placement;
            this._PagePopup.PlacementRectangle = rect;
        }
    }
}
