using System;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Plot;

namespace SELRODEX.Kaluza.UI.Common.DragDropUtilities
{
    /// <summary>
    /// Drag and Drop manager class.
    /// </summary>
    public static class DragDropManager
    {
        #region class DragDropManagerEventInfo

        /// <summary>
        /// Class that handles the implementation of IDragDropManagerEventInfo.
        /// </summary>
        internal class DragDropManagerEventInfo : IDragDropManagerEventInfo
        {
            #region Private Fields

            /// <summary>
            /// Static, so the data object seen by the last event is shared by every instance and
            /// carries across events of one drag.
            /// </summary>
            private static IDataObject _CurrentDataObj;
            /// <summary>
            /// Static, so the tag lives across events for as long as the same data object is being
            /// dragged.
            /// </summary>
            private static object _DropTag;
            private DragEventArgs _EventArgs;
            private MousePosition _MousePosition;
            private Point? _DragStartPoint;

            #endregion //Private Fields

            #region Constructor

            public DragDropManagerEventInfo(DragEventArgs e, Point? dragStartPoint)
            {
                _EventArgs = e;
                _MousePosition = MousePosition.GetMousePosition();
                // A different data object means a new drag, so the tag left from the previous drag
                // is cleared and disposed.
                if( _EventArgs.Data != _CurrentDataObj )
                {
                    _CurrentDataObj = _EventArgs.Data;
                    Tag = null;
                }

                _DragStartPoint = dragStartPoint;
            }

            #endregion // Constructor

            #region IDragDropManagerEventInfo Members

            /// <summary>
            /// Gets the position of the mouse relative to a specified element.
            /// </summary>
            public Point GetPosition(Visual relativeTo)
            {
                return _MousePosition.GetPosition(relativeTo);
            }

            /// <summary>
            /// Gets the DragDropEffects movement operations that are allowed by the drag source.
            /// </summary>
            public DragDropEffects AllowedEffects
            {
                get { return _EventArgs.AllowedEffects; }
            }

            /// <summary>
            /// Gets/Sets the target drag-and-drop operation and visual feedback to provide during a drag-and-drop operation.
            /// </summary>
            public DragDropEffects Effects
            {
                get { return _EventArgs.Effects; }
                set { _EventArgs.Effects = value; }
            }

            /// <summary>
            /// Gets a flag that indicates which mouse buttons are pressed, and which modifier keys (SHIFT, CTRL , and ALT) are pressed.
            /// </summary>
            public DragDropKeyStates KeyStates
            {
                get { return _EventArgs.KeyStates; }
            }

            /// <summary>
            /// Gets the DataObject that contains the data for the drag-and-drop operation.
            /// </summary>
            public IDataObject Data
            {
                get { return _EventArgs.Data; }
            }

            /// <summary>
            /// Get the original source reported by the Windows system.
            /// </summary>
            public object OriginalSource
            {
                get { return _EventArgs.OriginalSource; }
            }

            /// <summary>
            /// Gets or sets the drop tag.
            /// </summary>
            /// <remarks>
            /// This is to keep track of what part of the drop target is being used. 
            /// This is also important to determine if two DragDropManager drags have been initiated.
            /// Once a drag is used, the Tag becomes null and is ready for another use.
            /// </remarks>
            public object Tag 
            {
                get
                {
                    return _DropTag;
                }
                set
                {
                    // The old tag is disposed before it is replaced, so whoever sets a tag hands
                    // its ownership to this class.
                    if ( _DropTag is IDisposable )
                        ( (IDisposable)_DropTag ).Dispose();
                    _DropTag = value;
                }
            }

            /// <summary>
            /// Get the Drag Start Point
            /// </summary>
            /// <param name="relativeTo">Element, usually the drop target, the returned Drag Start Point will be relative to.</param>
            /// <returns>Drag Start Point relative to the drop target visual.</returns>
            /// <remarks>
            /// If the drag is initiated from outside the application (like a folder from belongings) this method will return
            /// null since there would be no way to know the point. Checks must account for the version where the Drag Start Point
            /// is not available.
            /// </remarks>
            public Point? GetDragStartPoint(Visual relativeTo)
            {
                if ( _DragStartPoint.HasValue )
                {
                    // Without a presentation source PointFromScreen would throw, so an element not
                    // yet shown gives no start point.
                    if ( PresentationSource.FromVisual( relativeTo ) == null )
                        return null;
                    return relativeTo.PointFromScreen( _DragStartPoint.Value );
                }

                return null;
            }

            #endregion //IDragDropManagerEventInfo Members
        }

        #endregion //class DragDropManagerEventInfo

        #region Private Fields
        private static readonly DependencyProperty DragSourceAdvisorProperty =
            DependencyProperty.RegisterAttached( "DragSourceAdvisor",
            typeof(IDragSourceAdvisor),
            typeof(DragDropManager),
            new FrameworkPropertyMetadata( new PropertyChangedCallback( OnDragSourceAdvisorChanged ) ) );

        /// <summary>
        /// Only one drag can run at a time, because all drag state here is static and shared across
        /// the application.
        /// </summary>
        private static bool _CurrentlyDragging = false;

        private static Point _DragStartPoint;

        private static System.Windows.DependencyObject _DraggedDependencyObject;

        private static UIElement _DragSource;

        private static DragDropEffects _Effects = DragDropEffects.None;

        private static bool _CancelDrag = false;

        private static DragDropAdorner _DragAdorner;

        private static DragDropAdorner _DropAdorner;

        private static readonly DependencyProperty DropTargetAdvisorProperty =
            DependencyProperty.RegisterAttached( "DropTargetAdvisor", typeof(IDropTargetAdvisor), typeof(DragDropManager) );

        private static IDropTargetAdvisor _DropTargetAdvisor;
        private static DependencyObject _LastValidDropAdvisorSource;
        #endregion //Private Fields
        #region Public methods on UIElement/DependencyObject/Window

        /// <summary>
        /// Registers the DragSourceAdvisor for a particular UIElement.
        /// </summary>
        /// <param name="obj">UIElement that this DragDataAdvisor will be registered to.</param>
        /// <param name="dragAdvisor">IDragSourceAdvisor for the specified UIElement.</param>
        public static void RegisterDragSourceAdvisor( UIElement obj, IDragSourceAdvisor dragAdvisor )
        {
            if (obj == null)
            {
                throw new ArgumentNullException( "obj" );
            }

            if (dragAdvisor == null)
            {
                throw new ArgumentNullException( "dragAdvisor" );
            }

            // Registering a second advisor is refused rather than letting it silently replace the
            // first.
            if (ResolveDragSourceAdvisor( obj ) != null)
            {
                throw new NotSupportedException( "Cannot register two Drag Source Advisors on the same element." );
            }

            obj.SetValue( DragSourceAdvisorProperty, dragAdvisor );
        }

        /// <summary>
        /// Removes the DragSourceAdvisor registered with a UIElement.
        /// </summary>
        /// <param name="obj">UIElement for which to remove the registered DragSourceAdvisor.</param>
        public static void UnregisterDragSourceAdvisor( UIElement obj )
        {
            if (obj == null)
            {
                throw new ArgumentNullException( "obj" );
            }
            obj.SetValue( DragSourceAdvisorProperty, null );
        }

        /// <summary>
        /// Registers the DropTargetAdvisor on a specified object
        /// </summary>
        /// <param name="obj">DependencyObject for which to register the DropDataAdvisor.</param>
        /// <param name="dropAdvisor">IDropTargetAdvisor to register.</param>
        public static void RegisterDropTargetAdvisor( DependencyObject obj, IDropTargetAdvisor dropAdvisor )
        {
            if (obj == null)
            {
                throw new ArgumentNullException( "obj" );
            }

            if (dropAdvisor == null)
            {
                throw new ArgumentNullException( "dropAdvisor" );
            }

            if (ResolveDropTargetAdvisor( obj ) != null)
            {
                throw new NotSupportedException( "Cannot register two Drop Target Advisors on the same element." );
            }

            obj.SetValue( DropTargetAdvisorProperty, dropAdvisor );
        }

        /// <summary>
        /// Remove the DropTargetAdvisor for a specified Dependency object.
        /// </summary>
        /// <param name="obj">DepedencyObject for which to unregister the DropTargetAdvisor.</param>
        public static void UnregisterDropTargetAdvisor( DependencyObject obj )
        {
            if (obj == null)
            {
                throw new ArgumentNullException( "obj" );
            }
            obj.SetValue( DropTargetAdvisorProperty, null );
        }

        /// <summary>
        /// RegisterDropWindow for a specific window instance.
        /// </summary>
        /// <param name="window">The window for which to register the Drop Events.</param>
        /// <remarks>
        /// <para>
        /// This method needs to be called so that the classes methods can register to listen to 
        /// the DragEnter, DragOver, DragLeave, and Drop events on the specified window.
        /// </para>
        /// <para>
        /// These are listeners for the Tunneling events.
        /// </para>
        /// </remarks>
        public static void RegisterDropWindow( Window window )
        {
            if (window == null)
            {
                throw new ArgumentNullException( "window" );
            }

            // Passing true means the handlers run even for events that a child has already marked
            // as handled.
            window.AddHandler( DragDrop.DragEnterEvent, new DragEventHandler( WindowDragEnter ), true );
            window.AddHandler( DragDrop.DragOverEvent, new DragEventHandler( WindowDragOver ), true );
            window.AddHandler( DragDrop.DragLeaveEvent, new DragEventHandler( WindowDragLeave ), true );
            window.AddHandler( DragDrop.DropEvent, new DragEventHandler( WindowDrop ), true );

            window.AllowDrop = true;
        }

        /// <summary>
        /// Unregisters the Drag and Drop events from a window.
        /// </summary>
        /// <param name="window">Window that events will be removed from.</param>
        public static void UnregisterDropWindow( Window window )
        {
            if (window == null)
            {
                throw new ArgumentNullException( "window" );
            }

            // RemoveHandler is matched by the method, so these new delegates remove the handlers
            // added in RegisterDropWindow.
            window.RemoveHandler( DragDrop.DragEnterEvent, new DragEventHandler( WindowDragEnter ) );
            window.RemoveHandler( DragDrop.DragOverEvent, new DragEventHandler( WindowDragOver ) );
            window.RemoveHandler( DragDrop.DragLeaveEvent, new DragEventHandler( WindowDragLeave ) );
            window.RemoveHandler( DragDrop.DropEvent, new DragEventHandler( WindowDrop ) );

            window.AllowDrop = false;
        }

        /// <summary>
        /// Gets the registered drag source advisor given the underlying UIElement.
        /// </summary>
        /// <param name="obj">UIElement for which to find the registered advisor.</param>
        /// <returns>IDragSourceAdvisor associated with the source.</returns>
        public static IDragSourceAdvisor ResolveDragSourceAdvisor( UIElement obj )
        {
            return obj == null ? null : obj.GetValue( DragSourceAdvisorProperty ) as IDragSourceAdvisor;
        }

        /// <summary>
        /// Gets the registered drop advisor for a specified DependencyObject
        /// </summary>
        /// <param name="obj">DependencyObject for which to find the DropTargetAdvisor.</param>
        /// <returns>IDropTargetAdvisor registered or null if not.</returns>
        public static IDropTargetAdvisor ResolveDropTargetAdvisor( DependencyObject obj )
        {
            return obj == null ? null : obj.GetValue( DropTargetAdvisorProperty ) as IDropTargetAdvisor;
        }

        /// <summary>
        /// DragSourceAdvisor Changed
        /// </summary>
        private static void OnDragSourceAdvisorChanged( DependencyObject obj, DependencyPropertyChangedEventArgs args )
        {
            UIElement elem = obj as UIElement;
            // The mouse-down handler is attached only on a change from null to non-null and
            // detached only on non-null to null, so swapping one advisor for another keeps exactly
            // one subscription.
            if (args.NewValue != null && args.OldValue == null)
            {
                elem.PreviewMouseLeftButtonDown += DragSourcePreviewMouseLeftButtonDown;
            }
            else if (args.NewValue == null && args.OldValue != null)
            {
                elem.PreviewMouseLeftButtonDown -= DragSourcePreviewMouseLeftButtonDown;
            }
        }

        /// <summary>
        /// Gets or sets the DragSource UIElement.
        /// </summary>
        private static UIElement DragSource
        {
            get { return _DragSource; }
            set
            {
                // Setting the same source again returns early, so its handlers are never attached
                // twice.
                if (value == _DragSource)
                return;

                if (_DragSource != null)
                {
                    _DragSource.RemoveHandler( Mouse.MouseMoveEvent, new MouseEventHandler( DragSourceMouseMove ) );
                    _DragSource.PreviewMouseUp -= DragSourcePreviewMouseUp;
                }

                _DragSource = value;

                if (_DragSource != null)
                {
                    // Passing true lets mouse moves reach this handler even when a child has
                    // already handled them.
                    _DragSource.AddHandler( Mouse.MouseMoveEvent, new MouseEventHandler( DragSourceMouseMove ), true );
                    _DragSource.PreviewMouseUp += DragSourcePreviewMouseUp;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether a drag is currently happenning.
        /// </summary>
        public static bool IsDragging
        {
            get { return _CurrentlyDragging; }
        }

        /// <summary>
        /// PreviewMouseLeftButtonDown for DragSource.
        /// </summary>
        private static void DragSourcePreviewMouseLeftButtonDown( object sender, RoutedEventArgs e )
        {
            UIElement elem = sender as UIElement;
            IDragSourceAdvisor DSA = ResolveDragSourceAdvisor( elem );
            DependencyObject OriginalSource = e.OriginalSource as DependencyObject;

            // DSA is used without a null check; this handler is only attached while an advisor is
            // registered.
            if (DSA.IsDraggable( OriginalSource ) == false)
            {
                return;
            }

            // The start point is in screen coordinates so it can be compared with later moves and
            // mapped to any element.
            _DragStartPoint = MousePosition.CurrentScreenPoint;
            _DraggedDependencyObject = OriginalSource;
            DragSource = elem;
        }

        /// <summary>
        /// DragSource PreviewMouseUp Callback
        /// </summary>
        private static void DragSourcePreviewMouseUp( object sender, MouseButtonEventArgs e )
        {
            ResetDragSourceVariables();
        }

        /// <summary>
        /// DragSource MouseMove Callback
        /// </summary>
        private static void DragSourceMouseMove( object sender, MouseEventArgs e )
        {
            try
            {
                if (_DraggedDependencyObject != null)
                {
                    FrameworkElement frameworkElement = _DraggedDependencyObject as FrameworkElement;
                    OverlayChangeAngleThumb overlayChangeAngleThumb = new OverlayChangeAngleThumb();
                    if (frameworkElement != null)
                    {
                        overlayChangeAngleThumb = frameworkElement.TemplatedParent as OverlayChangeAngleThumb;
                    }

                    // Moving the angled-view thumb must not start a drag, so the move is handled
                    // here and the drag is skipped.
                    if (overlayChangeAngleThumb != null && overlayChangeAngleThumb.Name == PlotConstants.AngledViewThumbName)
                    {
                        e.Handled = true;
                        return;
                    }
                }
            }
            catch (KaluzaException)
            {
                throw;
            }
            catch (Exception drgSorEx)
            {
                //throw with the custom kaluza exception
                throw new KaluzaException(CommonMessages.DragDropExternalErrorMessage(), drgSorEx);
            }

            if (_CurrentlyDragging == false &&
                _DraggedDependencyObject != null &&
                DragSource != null)
            {
                // If the button was released without a mouse-up reaching the source, the pending
                // drag is dropped.
                if (Mouse.LeftButton != MouseButtonState.Pressed)
                {
                    ResetDragSourceVariables();

                    return;
                }

                // A drag starts only once the mouse has moved at least the system minimum on
                // either axis from the press point.
                if (DragToleranceExceeded( _DragStartPoint, MousePosition.CurrentScreenPoint ))
                {
                    StartDrag();
                }
            }
        }

        /// <summary>
        /// Starts the drag action.
        /// </summary>
        private static void StartDrag()
        {
            if (_CurrentlyDragging == true)
            {
                return;
            }

            DataObject dataObj = null;
            try
            {
                // The flag is set before anything that can return early; the finally block always
                // clears it again.
                _CurrentlyDragging = true;
                _Effects = DragDropEffects.None;

                IDragSourceAdvisor DSA = ResolveDragSourceAdvisor( DragSource );
                if (DSA == null)
                {
                    return;
                }

                PresentationSource presentationSource = PresentationSource.FromVisual( DragSource );
                if (presentationSource == null)
                {
                    return;
                }

                dataObj = DSA.GetDataObject( _DraggedDependencyObject );
                // The advisor can change state inside GetDataObject, so the source and dragged
                // object are checked again after the call.
                if (dataObj == null || DragSource == null || _DraggedDependencyObject == null)
                {
                    return;
                }

                DSA.DragStarting( _DraggedDependencyObject, dataObj, DragSource.PointFromScreen( _DragStartPoint ) );

                DragSource.QueryContinueDrag += DragSourceQueryContinueDrag;
                // DoDragDrop blocks until the drag ends, so the code after it runs only after the
                // drop or the cancel.
                _Effects = DragDrop.DoDragDrop( DragSource, dataObj, DSA.SupportedEffects );
            }
            catch (KaluzaException)
            {
                throw;
            }
            catch (Exception drgSorEx)
            {
                //throw with the custom kaluza exception
                throw new KaluzaException(CommonMessages.DragDropExternalErrorMessage(), drgSorEx);
            }
            finally
            {
                if (dataObj != null)
                {
                    // Every format whose data can be disposed is disposed once the drag ends, so
                    // data handed to a drop target must not be used after the drop returns.
                    string[] formats = dataObj.GetFormats( false );
                    if (formats != null)
                        foreach (IDisposable data in formats.Select( format => dataObj.GetData( format, false ) ).OfType<IDisposable>())
                            data.Dispose();
                }

				// Cleanup runs on every path, including early returns and exceptions.
				ResetDragSourceVariables();
            }
        }

        /// <summary>
        /// Cancels the drag and drop.
        /// </summary>
        public static void CancelDrag()
        {
            if (_CurrentlyDragging == false)
            {
                return;
            }

            // The cancel is only flagged here; it takes effect on the next QueryContinueDrag
            // callback.
            _CancelDrag = true;
        }

        /// <summary>
        /// DragSource.QueryContinueDrag Callback
        /// </summary>
        private static void DragSourceQueryContinueDrag( object sender, QueryContinueDragEventArgs e )
        {
            if (e.EscapePressed || _CancelDrag)
            {
                e.Action = DragAction.Cancel;
                e.Handled = true;
            }
        }

        /// <summary>
        /// DragDrop Cleanup.
        /// </summary>
        private static void ResetDragSourceVariables()
        {
            RemoveAdorners();

            if (DragSource != null)
            {
                DragSource.QueryContinueDrag -= DragSourceQueryContinueDrag;

                if (_DraggedDependencyObject != null)
                {
                    // DragFinished is called with the final effects, or None if no drop happened.
                    IDragSourceAdvisor advisor = ResolveDragSourceAdvisor( DragSource );
                    if (advisor != null)
                    {
                        advisor.DragFinished( _DraggedDependencyObject, _Effects );
                    }
                }
            }

            DragSource = null;
            _DraggedDependencyObject = null;
            // Reset to the origin, which the drag handlers never read while DragSource is null.
            _DragStartPoint = new Point( 0.0, 0.0 );
            _CurrentlyDragging = false;
            _CancelDrag = false;
            _Effects = DragDropEffects.None;
        }
        /// <summary>
        /// Determins if the distance between two points exceeds the tolerance set by Windows.
        /// </summary>
        public static bool DragToleranceExceeded( Point pt1, Point pt2 )
        {
            return (
                VerticalDragToleranceExceeded( pt1, pt2 ) ||
                HorizontalDragToleranceExceeded( pt1, pt2 )
            );
        }

        /// <summary>
        /// Determines if the vertical distance between to points is greater then the tolerance set by Windows.
        /// </summary>
        private static bool VerticalDragToleranceExceeded( Point pt1, Point pt2 )
        {
            // Close to the minimum counts as reaching it; for example, a move of 3.9999999 against
            // a minimum of 4 already starts the drag.
            return DoubleUtilities.GreaterThanOrClose( Math.Abs( pt1.Y - pt2.Y ), SystemParameters.MinimumVerticalDragDistance );
        }

        /// <summary>
        /// Determins if the horizontal distance between to points is greater then the tolarance set by Windows
        /// </summary>
        private static bool HorizontalDragToleranceExceeded( Point pt1, Point pt2 )
        {
            return DoubleUtilities.GreaterThanOrClose( Math.Abs( pt1.X - pt2.X ), SystemParameters.MinimumHorizontalDragDistance );
        }

        #endregion //static methods on UIElement/DependencyObject/Window

        #region Public methods on Drop Target Advisors

        /// <summary>
        /// Gets the current drop target advisor.
        /// </summary>
        private static IDropTargetAdvisor DropTargetAdvisor
        {
            get { return _DropTargetAdvisor; }
        }

        /// <summary>
        /// Sets the current DropTargetAdvisor.
        /// </summary>
        /// <param name="newAdvisor">The new advisor to set as current.</param>
        /// <param name="info">IDragDropManagerEventInfo associated with the current event.</param>
        private static void SetDropTargetAdvisor( IDropTargetAdvisor newAdvisor, DragDropManagerEventInfo info )
        {
            // Setting the same advisor again raises no leave or enter callbacks.
            if (newAdvisor == _DropTargetAdvisor)
            {
                return;
            }

            if (_DropTargetAdvisor != null)
            {
                // The old advisor is given its leave callback before the new one gets its enter
                // callback.
                _DropTargetAdvisor.OnDragLeave( info );
            }

            _DropTargetAdvisor = newAdvisor;

            if (_DropTargetAdvisor != null)
            {
                _DropTargetAdvisor.OnDragEnter( info );
                info.Effects = _DropTargetAdvisor.IsValidDragData( info );
            }
            else
            {
                info.Effects = DragDropEffects.None;
            }


        }

        #endregion //Public methods on Drop Target Advisors

        #region Private Window Drag Events
        /// <summary>
        /// Generic Logic for handling window drag events.
        /// </summary>
        /// <param name="e">DragEventArgs</param>
        /// <param name="specificLogic">Call back method that does took specfic to the event.</param>
        private static void GenericWindowDragEvent( DragEventArgs e, Action<DragDropManagerEventInfo> specificLogic )
        {
            // The start point is passed only while a drag from this application is pending; drags
            // from outside get null.
            DragDropManagerEventInfo args = new DragDropManagerEventInfo( e, DragSource != null ? (Point?)_DragStartPoint : null );

            try
            {
                // While a file dialog is open, drops are refused unless that dialog allows
                // dragging from it.
                if ( FileDialogUtilities.IsDialogOpen && !FileDialogUtilities.AllowDragFromDialog )
                {
                    SetDropTargetAdvisor( null, args );
                    e.Effects = System.Windows.DragDropEffects.None;
                    RemoveAdorners();
                    e.Handled = true;
                    return;
                }

                // If an inner handler already accepted the event, this manager gives up its target
                // and feedback.
                if ( e.Handled && e.Effects != System.Windows.DragDropEffects.None )
                {
                    SetDropTargetAdvisor( null, args );
                    RemoveAdorners();
                    return;
                }

                // Cleared so that the handled flag at the end reflects only this manager's work.
                e.Handled = false;

                specificLogic( args );

                if ( DropTargetAdvisor != null )
                {
                    DropTargetAdvisor.DropTargetMessageLoop( args );
                    UpdateAdorners();
                }
                else
                {
                    e.Effects = System.Windows.DragDropEffects.None;
                    RemoveAdorners();
                }

                e.Handled = true;
            }
            catch (Exception ex)
            {
                SetDropTargetAdvisor( null, args );
                RemoveAdorners();
                KaluzaExceptionLogger.AppendExceptionToLogFile( ex );
                // State is cleared and the exception logged before it is thrown again to the
                // caller.
                throw;
            }
        }

        /// <summary>
        /// DragEnter Window Event
        /// </summary>
        private static void WindowDragEnter( object sender, DragEventArgs e )
        {
            GenericWindowDragEvent( e, ( mArgs ) =>
            {
                //Cleat when the mouse is not pressed
                if ( MousePosition.GetButtonState( MouseButton.Left ) == MouseButtonState.Released )
                {
                    SetDropTargetAdvisor( null, mArgs );
                    return;
                }

                Window window = sender as Window;
                // Activates the main window no matter which registered window raised the event.
                if ( window != null )
                    Application.Current.MainWindow.Activate();

                IDropTargetAdvisor advisor = FindAdvisor( mArgs );

                if ( advisor != DropTargetAdvisor && advisor != null )
                {
                    SetDropTargetAdvisor( advisor, mArgs );
                }

                // The effect is recomputed after any change of advisor, and an advisor that
                // refuses the data is dropped.
                e.Effects = DropTargetAdvisor == null ? System.Windows.DragDropEffects.None : DropTargetAdvisor.IsValidDragData( mArgs );

                if (e.Effects == DragDropEffects.None)
                {
                    SetDropTargetAdvisor( null, mArgs );
                }
            } );
        }

        /// <summary>
        /// DragLeave Window Event
        /// </summary>
        private static void WindowDragLeave( object sender, DragEventArgs e )
        {
            // The handled flag is cleared before the shared logic runs, so its early exit for
            // handled events does not apply to leave events.
            e.Handled = false;
            GenericWindowDragEvent( e, ( mArgs ) =>
            {
                if ( DropTargetAdvisor == null )
                    return;

                //Clear Advisor when the mouse goes outside the application
                if ( mArgs.KeyStates == DragDropKeyStates.None )
                {
                    SetDropTargetAdvisor( null, mArgs );
                    mArgs.Tag = null;
                    return;
                }

                Window window = sender as Window;
                PointHitTestResult resultHitTest = null;
                if ( window != null )
                {
                    // Adorner layers are skipped, so the feedback visuals never count as the
                    // element under the mouse.
                    VisualTreeHelper.HitTest( window, b => (b is AdornerLayer) ? HitTestFilterBehavior.ContinueSkipSelfAndChildren : HitTestFilterBehavior.Continue,
                        a =>
                        {
                            resultHitTest = a as PointHitTestResult;
                            return HitTestResultBehavior.Stop;
                        }, new PointHitTestParameters( mArgs.GetPosition( window ) ) );
                }
                //clear if the mouse goes over a control not allowed to drop (AllowDrop property)
                if ( resultHitTest != null && resultHitTest.VisualHit != null && VisualTreeUtilities.FindVisualParent( resultHitTest.VisualHit, a => (bool)a.GetValue( UIElement.AllowDropProperty ) == true, true ) != null )
                {
                    return;
                }

                SetDropTargetAdvisor( null, mArgs );
                mArgs.Tag = null;
            } );
        }

        /// <summary>
        /// DragOver Window Event 
        /// </summary>
        private static void WindowDragOver( object sender, DragEventArgs e )
        {
            GenericWindowDragEvent( e, ( mArgs ) =>
            {
                // The current advisor keeps the drag while it accepts the data; only when it
                // refuses is a new one looked up.
                e.Effects = DropTargetAdvisor == null ? System.Windows.DragDropEffects.None : DropTargetAdvisor.IsValidDragData( mArgs );

                if (e.Effects == DragDropEffects.None)
                {
                    SetDropTargetAdvisor( FindAdvisor( mArgs ), mArgs );
                }
            } );
        }

        /// <summary>
        /// Drop Window Event
        /// </summary>
        private static void WindowDrop( object sender, DragEventArgs e )
        {
            GenericWindowDragEvent( e, ( mArgs ) =>
            {
                if ( DropTargetAdvisor == null )
                    return;

                // The loop runs once more before OnDropCompleted so the advisor sees the final
                // position.
                DropTargetAdvisor.DropTargetMessageLoop( mArgs );
                DropTargetAdvisor.OnDropCompleted( mArgs );

                SetDropTargetAdvisor( null, mArgs );
            } );
        }

        /// <summary>
        /// Find Drop Target Advisor
        /// </summary>
        private static IDropTargetAdvisor FindAdvisor( DragDropManagerEventInfo info )
        {
            // The nearest ancestor whose advisor accepts the data wins.
            DependencyObject advisorObj = VisualTreeUtilities.FindVisualParent( info.OriginalSource as DependencyObject, obj =>
            {
                IDropTargetAdvisor advisor = ResolveDropTargetAdvisor( obj );
                return advisor != null && advisor.IsValidDragData( info ) != DragDropEffects.None;
            } );

            if ( advisorObj == null )
            {
                // When no ancestor accepts, the last accepting target is reused if it still
                // accepts, which keeps the target while the cursor is over gaps.
                IDropTargetAdvisor advisor = ResolveDropTargetAdvisor( _LastValidDropAdvisorSource );
                if ( advisor != null && advisor.IsValidDragData( info ) != DragDropEffects.None )
                {
                    advisorObj = _LastValidDropAdvisorSource;
                }
            }
            else
            {
                _LastValidDropAdvisorSource = advisorObj;
            }


            return ResolveDropTargetAdvisor( advisorObj );
        }

        #endregion //Private Window Drag Events

        #region Private helper methods
        /// <summary>
        /// helper method for adorner creation
        /// </summary>
        private static void UpdateAdorners()
        {
            // The drop feedback is added first, so the drag feedback is placed on top of it.
            ShowAdorner( ref _DropAdorner, () => DropTargetAdvisor.DropVisualFeedback, () => DropTargetAdvisor.DropVisualLocation );
            ShowAdorner( ref _DragAdorner, () => DropTargetAdvisor.DragVisualFeedback, () => DropTargetAdvisor.DragVisualLocation );
        }

        /// <summary>
        /// create given adorner
        /// </summary>
        private static void ShowAdorner( ref DragDropAdorner adorner, Func<Visual> getVisual, Func<Point> getLocation )
        {
            // create adorner, if necessary
            Visual visual = getVisual();
            // A changed visual needs a new adorner, because the adorner's content is fixed when it
            // is created.
            if ( adorner != null && adorner.Visual != visual )
            {
                RemoveAdorner( ref adorner );
            }

            if ( visual != null )
            {
                if ( adorner == null )
                {
                    // With no adorner element or no adorner layer, no feedback is shown and no
                    // error is raised.
                    var adornerElem = DropTargetAdvisor.AdornerLayerSource;
                    if ( adornerElem == null )
                        return;
                    AdornerLayer layer = AdornerLayer.GetAdornerLayer( adornerElem );
                    if ( layer == null )
                        return;
                    adorner = new DragDropAdorner( visual, adornerElem, layer );
                }

                // set position
                adorner.SetPosition( getLocation() );
            }
        }

        /// <summary>
        /// remove given adorner
        /// </summary>
        private static void RemoveAdorner( ref DragDropAdorner adorner )
        {
            if ( adorner == null )
                return;

            adorner.Detach();
            adorner = null;
        }

        /// <summary>
        /// remove both adorners
        /// </summary>
        private static void RemoveAdorners()
        {
            RemoveAdorner( ref _DragAdorner );
            RemoveAdorner( ref _DropAdorner );
        }
        #endregion //Private helper methods

    } // DragDropManager
}
