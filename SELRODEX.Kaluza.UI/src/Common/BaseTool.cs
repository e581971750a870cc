/*
 * Abstract base for tools bound to one view. The constructor requires the view, and View exposes
 * it both typed and through the ITool interface. Every input handler is an empty virtual method,
 * so a subclass overrides only the events it reacts to.
 */
#region Using

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

#endregion

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// Represents the base for a mouse tool.
    /// </summary>
    public abstract class BaseTool : SELRODEX.Kaluza.Core.ITool
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the BaseTool class.
        /// </summary>
        /// <param name="view">The view.</param>
        protected BaseTool(BaseView view)
        {
            // Rejecting null here means View is non-null unless a subclass overrides the getter.
            if (view == null)
            {
                throw new ArgumentNullException("view");
            }

            _View = view;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Assigned only by the constructor.
        /// </summary>
        private BaseView _View;
        /// <summary>
        /// Gets the view with which this tool is associated.
        /// </summary>
        public virtual BaseView View
        {
            // Virtual, so a subclass may return a different view.
            get { return _View; }
        }
        #endregion
        /// <summary>
        /// Explicit interface member that forwards to the virtual View, so an override also changes
        /// what ITool callers see.
        /// </summary>
        SELRODEX.Kaluza.Core.IView SELRODEX.Kaluza.Core.ITool.View
        {
            get { return View; }
        }
        #region ITool members

        /// <summary>
        /// The default is a no-op, so overrides need not call the base method.
        /// </summary>
        public virtual void OnKeyDown(KeyEventArgs e)
        {
        }
        public virtual void OnKeyUp(KeyEventArgs e)
        {
        }
        public virtual void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
        }
        public virtual void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
        }
        public virtual void OnGotFocus(RoutedEventArgs e)
        {
        }

        public virtual void OnLostFocus(RoutedEventArgs e)
        {
        }
        public virtual void OnTextInput(TextCompositionEventArgs e)
        {
        }

        public virtual void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
        }

        public virtual void OnMouseDown(MouseButtonEventArgs e)
        {
        }
        /// <summary>
        /// Tunnelling preview counterpart of OnMouseDown, kept separate so a tool can act on either
        /// or both.
        /// </summary>
        public virtual void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
        }

        public virtual void OnMouseEnter(MouseEventArgs e)
        {
        }

        public virtual void OnMouseLeave(MouseEventArgs e)
        {
        }

        public virtual void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
        }

        public virtual void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
        }

        public virtual void OnMouseMove(MouseEventArgs e)
        {
        }

        public virtual void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
        }

        public virtual void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
        }

        public virtual void OnMouseUp(MouseButtonEventArgs e)
        {
        }

        public virtual void OnMouseWheel(MouseWheelEventArgs e)
        {
        }

        public virtual void OnGotMouseCapture(MouseEventArgs e)
        {
        }

        public virtual void OnLostMouseCapture(MouseEventArgs e)
        {
        }

        /// <summary>
        /// Does nothing with e, so whatever cursor other handlers choose is kept.
        /// </summary>
        public virtual void OnQueryCursor(QueryCursorEventArgs e)
        {
        }

        /// <summary>
        /// Drag-and-drop hooks; without an override a tool leaves e.Effects and the handled state
        /// as they are.
        /// </summary>
        public virtual void OnDragEnter(DragEventArgs e)
        {
        }

        public virtual void OnDragLeave(DragEventArgs e)
        {
        }

        public virtual void OnDragOver(DragEventArgs e)
        {
        }

        public virtual void OnDrop(DragEventArgs e)
        {
        }

        public virtual void OnQueryContinueDrag(QueryContinueDragEventArgs e)
        {
        }

        /// <summary>
        /// Context-menu hooks also default to doing nothing.
        /// </summary>
        public virtual void OnContextMenuOpening(ContextMenuEventArgs e)
        {
        }

        public virtual void OnContextMenuClosing(ContextMenuEventArgs e)
        {
        }

        #endregion
    }

}
