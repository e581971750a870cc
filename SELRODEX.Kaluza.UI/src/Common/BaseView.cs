using System;
using System.Windows.Controls;
using System.Windows.Input;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// Implements a transparent base view of IView. Does nothing by itself but
    /// redirecting events to current InteractionTool.
    /// </summary>
    public class BaseView : UserControl, IView, IDisposable
    {
        #region Private fields

        /// <summary>
        /// Null whenever the view is not linked; IsMVPLinked tests this field and _Presenter
        /// together, so both are set and cleared as a pair.
        /// </summary>
        private IModel _Model; // Linked model
        private IPresenter _Presenter; // Linked presenter
        private BaseTool _Tool; // Current tool

        /// <summary>
        /// Created once in the constructor and kept so that assigning a null Tool restores this
        /// same instance instead of leaving _Tool null.
        /// </summary>
        private BaseTool NullTool; // The "do-nothing" interaction tool

        #endregion

        #region Constructor and Destructor

        /// <summary>
        /// Constructs a new instance of BaseView.
        /// ModelView and InteractionTool are not
        /// linked.
        /// </summary>
        public BaseView()
        {
            // The null tool is built before any input can arrive, so every forwarding override can
            // call InputTool without a null check.
            NullTool = new NullInteractionTool(this);
            _Tool = NullTool;
        }

        /// <summary>
        /// Destructs this instance of BaseView, calling
        /// Dispose(false).
        /// </summary>
        ~BaseView()
        {
            // On finalization only Dispose(false) runs, which does nothing here; unlinking from
            // the model happens only through an explicit Dispose.
            Dispose(false);
        }

        #endregion

        #region Input tools

        /// <summary>
        /// Tool class for the "do-nothing" tool
        /// </summary>
        private class NullInteractionTool : BaseTool
        {
            /// <summary>
            /// Creates a new instance of NullInteraction tool
            /// </summary>
            /// <param name="view"></param>
            public NullInteractionTool(BaseView view) : base(view) { }
        }

        #endregion

        #region Public interface

        /// <summary>
        /// Model property
        /// </summary>
        public virtual IModel Model
        {
            get
            {
                // Throws rather than returning null, so callers must test IsMVPLinked before
                // reading Model outside a linked state.
                if (!IsMVPLinked)
                    throw new InvalidOperationException("View not linked in a MVP triad.");
                return _Model;
            }
        }

        /// <summary>
        /// Presenter property
        /// </summary>
        public virtual IPresenter Presenter
        {
            get 
            { 
                // Same rule as Model: reading Presenter on an unlinked view throws instead of
                // returning null.
                if (!IsMVPLinked)
                    throw new InvalidOperationException("View not linked in a MVP triad.");
                return _Presenter;
            }
        }

        /// <summary>
        /// Tool property
        /// </summary>
        public virtual ITool Tool
        {
            get { return _Tool; }
            set
            {
                // Null is accepted and means "no tool"; the getter then returns the do-nothing
                // tool, never null.
                if (null == value)
                    _Tool = NullTool;
                else
                {
                    // Only BaseTool instances can receive the forwarded input calls, so any other
                    // ITool implementation is rejected with an ArgumentException.
                    BaseTool bt = value as BaseTool;
                    if (null == bt)
                        throw new ArgumentException("Invalid tool.", "value");
                    _Tool = bt;
                }
            }
        }

        /// <summary>
        /// Saves view state
        /// </summary>
        public virtual void SaveState()
        {
            // Do nothing.
        }

        /// <summary>
        /// Loads view state
        /// </summary>
        public virtual void LoadState()
        {
            // Do nothing.
        }

        /// <summary>
        /// Links to model and presenter
        /// </summary>
        /// <param name="model">Model</param>
        /// <param name="presenter">Presenter</param>
        public void Link(IModel model, IPresenter presenter)
        {
            // Both arguments are checked before any state changes, so a failed call leaves the
            // view unlinked.
            if (null == model)
                throw new ArgumentNullException("model");
            if (null == presenter)
                throw new ArgumentNullException("presenter");
            // A second Link without an Unlink in between throws; without this check the handler
            // would be attached to a second model and the first subscription lost.
            if (IsMVPLinked)
                throw new InvalidOperationException("View already linked in a MVP triad.");
            this._Model = model;
            this._Presenter = presenter;
            // Model is read through the property here, which succeeds only because both fields
            // were assigned just above.
            this.Model.Changed += new EventHandler<ModelChangedEventArgs>(ModelChanged);
            // Linked is raised after the subscription, so handlers see a fully linked view.
            OnLinked(EventArgs.Empty);
        }

        /// <summary>
        /// Unlink view from model and presenter
        /// </summary>
        public void Unlink()
        {
            // Unlink on an unlinked view is a no-op, which lets Dispose call it unconditionally.
            if (IsMVPLinked)
            {
                // Removing a fresh delegate works because delegate equality compares target and
                // method, so this detaches the handler added in Link.
                Model.Changed -= new EventHandler<ModelChangedEventArgs>(ModelChanged);
                // Unlinked is raised before the fields are cleared, so handlers can still read
                // Model and Presenter.
                OnUnlinked(EventArgs.Empty);
                _Model = null;
                _Presenter = null;
            }
        }

        #endregion

        #region Support for Presenter Property

        /// <summary>
        /// Returns <c>true</c> if view is linked to the MVP triad.
        /// </summary>
        public bool IsMVPLinked { get { return null != _Model && null != _Presenter; } }

        #endregion

        #region Support for InteractionTool Property

        /// <summary>
        /// Current tool that input events are forwarded to.
        /// </summary>
        private BaseTool InputTool { get { return _Tool; } }

        #endregion

        #region Model events

        /// <summary>
        /// ModelChanged callback.
        /// </summary>
        /// <param name="e"><c>ModelChangedEventArgs</c></param>
        protected virtual void ModelChanged(ModelChangedEventArgs e)
        {
        }

        #endregion

        #region Linking events

        /// <summary>
        /// Called when link with model and presenter.
        /// </summary>
        public event EventHandler<EventArgs> Linked;

        /// <summary>
        /// Invokes the <c>Linked</c> event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnLinked(EventArgs e)
        {
            if (null != Linked)
            {
                Linked(this, e);
            }
        }

        /// <summary>
        /// Called when unlinked from model and presenter.
        /// </summary>
        public event EventHandler<EventArgs> Unlinked;

        /// <summary>
        /// Invokes the <c>Unlinked</c> event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnUnlinked(EventArgs e)
        {
            if (null != Unlinked)
            {
                Unlinked(this, e);
            }
        }

        #endregion
       
        #region Forward events to interaction tools

        /// <summary>
        /// Forwards changed events to <c>ModelChanged</c>
        /// </summary>
        /// <param name="sender">Unused.</param>
        /// <param name="e">ModelChangedEventArgs</param>
        private void ModelChanged(Object sender, ModelChangedEventArgs e)
        {
            // Drops the sender and hands the event to the overridable single-argument
            // ModelChanged.
            this.ModelChanged(e);
        }

        /// <summary>
        /// Forwards OnKeyDown event to InputTool
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // The tool sees every input event before the base UserControl handling; the same
            // tool-then-base order is kept in each override below.
            this.InputTool.OnKeyDown(e);
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Forwards OnKeyUp event to InputTool
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            this.InputTool.OnKeyUp(e);
            base.OnKeyUp(e);
        }

        /// <summary>
        /// Forwards OnGotKeyboardFocus to InputTool
        /// </summary>
        /// <param name="e"></param>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            this.InputTool.OnGotKeyboardFocus(e);
            base.OnGotKeyboardFocus(e);
        }

        /// <summary>
        /// Forwards OnLostKeyboardFocus to InputTool
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            this.InputTool.OnLostKeyboardFocus(e);
            base.OnLostKeyboardFocus(e);
        }

        /// <summary>
        /// Forwards OnGotFocus to InputTool
        /// </summary>
        /// <param name="e"></param>
        protected override void OnGotFocus(System.Windows.RoutedEventArgs e)
        {
            this.InputTool.OnGotFocus(e);
            base.OnGotFocus(e);
        }

        /// <summary>
        /// Forwards OnLostFocus to InputTool
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLostFocus(System.Windows.RoutedEventArgs e)
        {
            this.InputTool.OnLostFocus(e);
            base.OnLostFocus(e);
        }

        /// <summary>
        /// Forwards OnTextInput event to InputTool
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            this.InputTool.OnTextInput(e);
            base.OnTextInput(e);
        }

        /// <summary>
        /// Forwards OnMouseDoubleClick event to InputTool
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            this.InputTool.OnMouseDoubleClick(e);
            base.OnMouseDoubleClick(e);
        }

        /// <summary>
        /// Forwards OnMouseDown event to InputTool
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            this.InputTool.OnMouseDown(e);
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Forwards OnPreviewMouseDown event to InputTool
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            this.InputTool.OnPreviewMouseDown(e);
            base.OnPreviewMouseDown(e);
        }

        /// <summary>
        /// Forwards OnMouseEnter event to InputTool
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            this.InputTool.OnMouseEnter(e);
            base.OnMouseEnter(e);
        }

        /// <summary>
        /// Forwards OnMouseLeave event to InputTool
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            this.InputTool.OnMouseLeave(e);
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Forwards OnMouseLeftButtonDown event to InputTool
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            this.InputTool.OnMouseLeftButtonDown(e);
            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Forwards OnMouseLeftButtonUp event to InputTool
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            this.InputTool.OnMouseLeftButtonUp(e);
            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Forwards OnMouseMove event to InputTool
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            this.InputTool.OnMouseMove(e);
            base.OnMouseMove(e);
        }

        /// <summary>
        /// Forwards OnMouseRightButtonDown event to InputTool
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            this.InputTool.OnMouseRightButtonDown(e);
            base.OnMouseRightButtonDown(e);
        }

        /// <summary>
        /// Forwards OnMouseRightButtonUp event to InputTool
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            this.InputTool.OnMouseRightButtonUp(e);
            base.OnMouseRightButtonUp(e);
        }

        /// <summary>
        /// Forwards OnMouseUp event to InputTool
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            this.InputTool.OnMouseUp(e);
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Forwards OnMouseWheel event to InputTool
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            this.InputTool.OnMouseWheel(e);
            base.OnMouseWheel(e);
        }

        /// <summary>
        /// Forwards OnGotMouseCapture event to InputTool
        /// </summary>
        /// <param name="e"></param>
        protected override void OnGotMouseCapture(MouseEventArgs e)
        {
            this.InputTool.OnGotMouseCapture(e);
            base.OnGotMouseCapture(e);
        }

        /// <summary>
        /// Forwards OnLostMouseCapture event to InputTool
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            this.InputTool.OnLostMouseCapture(e);
            base.OnLostMouseCapture(e);
        }

        /// <summary>
        /// Forwards OnQueryCursor event to InputTool
        /// </summary>
        /// <param name="e"></param>
        protected override void OnQueryCursor(QueryCursorEventArgs e)
        {
            this.InputTool.OnQueryCursor(e);
            base.OnQueryCursor(e);
        }

        /// <summary>
        /// Forwards OnContextMenuOpening event to InputTool
        /// </summary>
        /// <param name="e"></param>
        protected  override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            this.InputTool.OnContextMenuOpening(e);
            base.OnContextMenuOpening(e);
        }

        /// <summary>
        /// Forwards OnContextMenuClosing event to InputTool
        /// </summary>
        /// <param name="e"></param>
        protected override void OnContextMenuClosing(ContextMenuEventArgs e)
        {
            this.InputTool.OnContextMenuClosing(e);
            base.OnContextMenuClosing(e);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Implements IDispose.Dispose
        /// </summary>
        public void Dispose()
        {
            // Suppressing finalization is valid only because Dispose(true) has already done all
            // the cleanup.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Use in sub-classes to gracefully clean-up instances before being destroyed.
        /// </summary>
        /// <param name="disposing">True if the instance is being explicitly disposed, false if it is being finalized.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The presenter is unlinked first, then the view; Unlink below skips its work if
                // the presenter's unlink already cleared this view's fields.
                if (null != _Presenter)
                    _Presenter.Unlink();
                Unlink();
            }
        }

        #endregion
    }
}
