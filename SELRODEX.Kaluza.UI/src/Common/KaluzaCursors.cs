/*
 * Loads a fixed set of custom mouse cursors from the application's packed resources into one
 * shared instance. Each public property returns either the plain or the wait variant of a cursor,
 * depending on the application's busy state. Every cursor file is read into a readonly field while
 * that instance is built, so a missing resource prevents the type from initializing at all. The
 * instance raises a change notification for all of its properties whenever the application state
 * reports that IsBusy changed. SetCursor binds an element's Cursor to one of these properties, so
 * the element follows the busy state by itself; ClearCursor removes that binding.
 */
namespace SELRODEX.Kaluza.UI.Common
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Resources;
    using SELRODEX.Kaluza.Plot;

    /// <summary>
    /// The constructor is private, so the static _Cursors field holds the only instance there is.
    /// Inside any instance method, this and CurrentCursors therefore refer to the same object.
    /// </summary>
    public class KaluzaCursors : ICursorProvider, INotifyPropertyChanged
    {
        /// <summary>
        /// Pack URI prefix for cursor files compiled as resources into the Kaluza.UI assembly.
        /// GetCursor appends a bare file name to it, so the prefix must keep its trailing slash.
        /// </summary>
        private const string BaseCursorPath = @"pack://application:,,,/Kaluza.UI;Component/Common/Images/Cursors/";
        
        /// <summary>
        /// Each field is loaded once by GetCursor when the instance is constructed, and it is never
        /// replaced. A .cur file is a static cursor, while each -Wait.ani file is the animated
        /// counterpart that the public properties return while the application is busy.
        /// </summary>
        private readonly Cursor _ArrowCursor = GetCursor(@"Arrow.cur");
        private readonly Cursor _ArrowWaitCursor = GetCursor(@"Arrow-Wait.ani");
        
        private readonly Cursor _HandCursor = GetCursor(@"Hand.cur");
        private readonly Cursor _HandWaitCursor = GetCursor(@"Hand-Wait.ani");
        
        private readonly Cursor _BeamCursor = GetCursor(@"Beam.cur");
        private readonly Cursor _BeamWaitCursor = GetCursor(@"Beam-Wait.ani");
        
        /// <summary>
        /// Busy has no wait pair of its own; the Busy property returns it whatever the application
        /// state is.
        /// </summary>
        private readonly Cursor _BusyCursor = GetCursor(@"Busy.ani");
        
        private readonly Cursor _NoCursor = GetCursor(@"No.cur");
        private readonly Cursor _NoWaitCursor = GetCursor(@"No-Wait.ani");
        
        private readonly Cursor _MoveCursor = GetCursor(@"Move.cur");
        private readonly Cursor _MoveWaitCursor = GetCursor(@"Move-Wait.ani");
        
        private readonly Cursor _SizeNsCursor = GetCursor(@"SizeNS.cur");
        private readonly Cursor _SizeNsWaitCursor = GetCursor(@"SizeNS-Wait.ani");
        
        private readonly Cursor _SizeEwCursor = GetCursor(@"SizeEW.cur");
        private readonly Cursor _SizeEwWaitCursor = GetCursor(@"SizeEW-Wait.ani");
        
        private readonly Cursor _SizeNeswCursor = GetCursor(@"SizeNESW.cur");
        private readonly Cursor _SizeNeswWaitCursor = GetCursor(@"SizeNESW-Wait.ani");
        
        private readonly Cursor _SizeNwseCursor = GetCursor(@"SizeNWSE.cur");
        private readonly Cursor _SizeNwseWaitCursor = GetCursor(@"SizeNWSE-Wait.ani");

        private readonly Cursor _LinearCursor = GetCursor(@"Linear.cur");
        private readonly Cursor _LinearWaitCursor = GetCursor(@"Linear-Wait.ani");

        /// <summary>
        /// The -No fields hold a separate cursor for each tool, so a No property keeps its tool's
        /// look in both the plain and the busy state.
        /// </summary>
        private readonly Cursor _LinearNoCursor = GetCursor(@"Linear-No.cur");
        private readonly Cursor _LinearNoWaitCursor = GetCursor(@"Linear-No-Wait.ani");

        private readonly Cursor _VerticalCursor = GetCursor(@"Vertical.cur");
        private readonly Cursor _VerticalWaitCursor = GetCursor(@"Vertical-Wait.ani");

        private readonly Cursor _VerticalNoCursor = GetCursor(@"Vertical-No.cur");
        private readonly Cursor _VerticalNoWaitCursor = GetCursor(@"Vertical-No-Wait.ani");

        private readonly Cursor _RectangleCursor = GetCursor(@"Rectangle.cur");
        private readonly Cursor _RectangleWaitCursor = GetCursor(@"Rectangle-Wait.ani");

        private readonly Cursor _RectangleNoCursor = GetCursor(@"Rectangle-No.cur");
        private readonly Cursor _RectangleNoWaitCursor = GetCursor(@"Rectangle-No-Wait.ani");

        private readonly Cursor _PolygonCursor = GetCursor(@"Polygon.cur");
        private readonly Cursor _PolygonWaitCursor = GetCursor(@"Polygon-Wait.ani");

        private readonly Cursor _PolygonNoCursor = GetCursor(@"Polygon-No.cur");
        private readonly Cursor _PolygonNoWaitCursor = GetCursor(@"Polygon-No-Wait.ani");

        private readonly Cursor _FreehandCursor = GetCursor(@"Freehand.cur");
        private readonly Cursor _FreehandWaitCursor = GetCursor(@"Freehand-Wait.ani");

        private readonly Cursor _FreehandNoCursor = GetCursor(@"Freehand-No.cur");
        private readonly Cursor _FreehandNoWaitCursor = GetCursor(@"Freehand-No-Wait.ani");

        private readonly Cursor _EllipseCursor = GetCursor(@"Ellipse.cur");
        private readonly Cursor _EllipseWaitCursor = GetCursor(@"Ellipse-Wait.ani");

        private readonly Cursor _EllipseNoCursor = GetCursor(@"Ellipse-No.cur");
        private readonly Cursor _EllipseNoWaitCursor = GetCursor(@"Ellipse-No-Wait.ani");

        private readonly Cursor _MarkerCursor = GetCursor(@"Marker.cur");
        private readonly Cursor _MarkerWaitCursor = GetCursor(@"Marker-Wait.ani");

        private readonly Cursor _MarkerNoCursor = GetCursor(@"Marker-No.cur");
        private readonly Cursor _MarkerNoWaitCursor = GetCursor(@"Marker-No-Wait.ani");

        private readonly Cursor _QuadrantCursor = GetCursor(@"Quadrant.cur");
        private readonly Cursor _QuadrantWaitCursor = GetCursor(@"Quadrant-Wait.ani");

        private readonly Cursor _QuadrantNoCursor = GetCursor(@"Quadrant-No.cur");
        private readonly Cursor _QuadrantNoWaitCursor = GetCursor(@"Quadrant-No-Wait.ani");
        
        private readonly Cursor _HingedCursor = GetCursor(@"Hinged.cur");
        private readonly Cursor _HingedWaitCursor = GetCursor(@"Hinged-Wait.ani");

        private readonly Cursor _HingedNoCursor = GetCursor(@"Hinged-No.cur");
        private readonly Cursor _HingedNoWaitCursor = GetCursor(@"Hinged-No-Wait.ani");

        private readonly Cursor _AnnotationCursor = GetCursor(@"Annotation.cur");
        private readonly Cursor _AnnotationWaitCursor = GetCursor(@"Annotation-Wait.ani");

        private readonly Cursor _AnnotationNoCursor = GetCursor(@"Annotation-No.cur");
        private readonly Cursor _AnnotationNoWaitCursor = GetCursor(@"Annotation-No-Wait.ani");
        
        private readonly Cursor _ZoomInCursor = GetCursor(@"ZoomIn.cur");
        /// <summary>
        /// The zoom and pan cursors reuse shared files here: Busy.ani serves as the zoom wait
        /// cursor, No.cur and No-Wait.ani as their No variants, and Move-Wait.ani as the pan wait
        /// cursor. Each GetCursor call still builds its own Cursor object, even when two fields
        /// name the same file.
        /// </summary>
        private readonly Cursor _ZoomInWaitCursor = GetCursor(@"Busy.ani");

        private readonly Cursor _ZoomInNoCursor = GetCursor(@"No.cur");
        private readonly Cursor _ZoomInNoWaitCursor = GetCursor(@"No-Wait.ani");
        
        private readonly Cursor _ZoomOutCursor = GetCursor(@"ZoomOut.cur");
        private readonly Cursor _ZoomOutWaitCursor = GetCursor(@"Busy.ani");

        private readonly Cursor _ZoomOutNoCursor = GetCursor(@"No.cur");
        private readonly Cursor _ZoomOutNoWaitCursor = GetCursor(@"No-Wait.ani");
        
        private readonly Cursor _PanCursor = GetCursor(@"Pan.cur");
        private readonly Cursor _PanWaitCursor = GetCursor(@"Move-Wait.ani");

        private readonly Cursor _PanNoCursor = GetCursor(@"No.cur");
        private readonly Cursor _PanNoWaitCursor = GetCursor(@"No-Wait.ani");

        /// <summary>
        /// AutoGate loads the same four Polygon files as the polygon tool, so both tools look
        /// identical but hold distinct Cursor objects.
        /// </summary>
        private readonly Cursor _AutoGateCursor = GetCursor(@"Polygon.cur");
        private readonly Cursor _AutoGateWaitCursor = GetCursor(@"Polygon-Wait.ani");

        private readonly Cursor _AutoGateNoCursor = GetCursor(@"Polygon-No.cur");
        private readonly Cursor _AutoGateNoWaitCursor = GetCursor(@"Polygon-No-Wait.ani");

        private readonly Cursor _CrossCursor = GetCursor(@"Cross.cur");
        private readonly Cursor _CrossWaitCursor = GetCursor(@"Cross-Wait.ani");

        private readonly Cursor _RotateCursor = GetCursor(@"Rotate.cur");
        private readonly Cursor _RotateWaitCursor = GetCursor(@"Rotate-Wait.ani");

        private readonly Cursor _ShapeArrowCursor = GetCursor(@"Shape-Arrow.cur");
        private readonly Cursor _ShapeArrowWaitCursor = GetCursor(@"Shape-Arrow-Wait.ani");

        private readonly Cursor _ShapeArrowNoCursor = GetCursor(@"Shape-Arrow-No.cur");
        private readonly Cursor _ShapeArrowNoWaitCursor = GetCursor(@"Shape-Arrow-No-Wait.ani");

        /// <summary>
        /// Subscribes the shared instance to the application state's property changes. It never
        /// unsubscribes, so the handler stays attached for the lifetime of the application.
        /// ApplicationState.CurrentState must already be usable when the static _Cursors field is
        /// first initialized.
        /// </summary>
        private KaluzaCursors()
        {
            ApplicationState.CurrentState.PropertyChanged += CurrentState_PropertyChanged;
        }
        
        /// <summary>
        /// Filters the application state's notifications down to IsBusy, the only property name
        /// that triggers a refresh here. A change to IsAcquisition alone raises nothing, so
        /// bindings read it again only the next time IsBusy changes.
        /// </summary>
        private void CurrentState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // String.Equals does an ordinal, case-sensitive comparison here, so the property name
            // has to match "IsBusy" exactly.
            if (String.Equals(e.PropertyName, @"IsBusy"))
            {
                OnChanged();
            }
        }
        
        /// <summary>
        /// Builds the full pack URI from the file name, opens the resource stream and wraps it in a
        /// WPF Cursor. For example, "Arrow.cur" becomes BaseCursorPath followed by Arrow.cur.
        /// </summary>
        private static Cursor GetCursor(string name)
        {
            var uri = new Uri(BaseCursorPath + name);
            // Application.GetResourceStream returns null rather than throwing when no resource
            // exists at that URI, which is why the result is checked before use.
            StreamResourceInfo sri = Application.GetResourceStream(uri);
            if (sri == null)
            {
                # pragma warning disable spell
                string message = String.Format(CultureInfo.CurrentCulture, @"Cursor resource '{0}' not found!", name);
                # pragma warning restore spell
                // This runs inside an instance field initializer, which in turn runs inside the
                // static initializer of _Cursors. A single missing file therefore surfaces as a
                // TypeInitializationException the first time anything touches KaluzaCursors, and
                // the type cannot be used for the rest of the run.
                throw new ArgumentException(message);
            }

            // The Cursor constructor reads the cursor data from the resource stream, which handles
            // both the .cur and .ani formats listed above.
            return new Cursor(sri.Stream);
        }

        /// <summary>
        /// The internal properties expose each raw variant without any busy check, for code in this
        /// assembly that needs a specific one. Bindings made through SetCursor go through the
        /// public properties instead.
        /// </summary>
        internal Cursor ArrowCursor
        {
            get { return _ArrowCursor; }
        }

        internal Cursor ArrowWaitCursor
        {
            get { return _ArrowWaitCursor; }
        }

        internal Cursor HandCursor
        {
            get { return _HandCursor; }
        }

        internal Cursor HandWaitCursor
        {
            get { return _HandWaitCursor; }
        }

        internal Cursor BeamCursor
        {
            get { return _BeamCursor; }
        }

        internal Cursor BeamWaitCursor
        {
            get { return _BeamWaitCursor; }
        }

        internal Cursor BusyCursor
        {
            get { return _BusyCursor; }
        }

        internal Cursor NoCursor
        {
            get { return _NoCursor; }
        }

        internal Cursor NoWaitCursor
        {
            get { return _NoWaitCursor; }
        }

        internal Cursor MoveCursor
        {
            get { return _MoveCursor; }
        }

        internal Cursor MoveWaitCursor
        {
            get { return _MoveWaitCursor; }
        }

        internal Cursor SizeNsCursor
        {
            get { return _SizeNsCursor; }
        }

        internal Cursor SizeNsWaitCursor
        {
            get { return _SizeNsWaitCursor; }
        }

        internal Cursor SizeEwCursor
        {
            get { return _SizeEwCursor; }
        }

        internal Cursor SizeEwWaitCursor
        {
            get { return _SizeEwWaitCursor; }
        }

        internal Cursor SizeNeswCursor
        {
            get { return _SizeNeswCursor; }
        }

        internal Cursor SizeNeswWaitCursor
        {
            get { return _SizeNeswWaitCursor; }
        }

        internal Cursor SizeNwseCursor
        {
            get { return _SizeNwseCursor; }
        }

        internal Cursor SizeNwseWaitCursor
        {
            get { return _SizeNwseWaitCursor; }
        }

        internal Cursor LinearCursor
        {
            get { return _LinearCursor; }
        }

        internal Cursor LinearWaitCursor
        {
            get { return _LinearWaitCursor; }
        }

        internal Cursor LinearNoCursor
        {
            get { return _LinearNoCursor; }
        }

        internal Cursor LinearNoWaitCursor
        {
            get { return _LinearNoWaitCursor; }
        }

        internal Cursor VerticalCursor
        {
            get { return _VerticalCursor; }
        }

        internal Cursor VerticalWaitCursor
        {
            get { return _VerticalWaitCursor; }
        }

        internal Cursor VerticalNoCursor
        {
            get { return _VerticalNoCursor; }
        }

        internal Cursor VerticalNoWaitCursor
        {
            get { return _VerticalNoWaitCursor; }
        }

        internal Cursor RectangleCursor
        {
            get { return _RectangleCursor; }
        }

        internal Cursor RectangleWaitCursor
        {
            get { return _RectangleWaitCursor; }
        }

        internal Cursor RectangleNoCursor
        {
            get { return _RectangleNoCursor; }
        }

        internal Cursor RectangleNoWaitCursor
        {
            get { return _RectangleNoWaitCursor; }
        }

        internal Cursor PolygonCursor
        {
            get { return _PolygonCursor; }
        }

        internal Cursor PolygonWaitCursor
        {
            get { return _PolygonWaitCursor; }
        }

        internal Cursor PolygonNoCursor
        {
            get { return _PolygonNoCursor; }
        }

        internal Cursor PolygonNoWaitCursor
        {
            get { return _PolygonNoWaitCursor; }
        }

        internal Cursor FreehandCursor
        {
            get { return _FreehandCursor; }
        }

        internal Cursor FreehandWaitCursor
        {
            get { return _FreehandWaitCursor; }
        }

        internal Cursor FreehandNoCursor
        {
            get { return _FreehandNoCursor; }
        }

        internal Cursor FreehandNoWaitCursor
        {
            get { return _FreehandNoWaitCursor; }
        }

        internal Cursor EllipseCursor
        {
            get { return _EllipseCursor; }
        }

        internal Cursor EllipseWaitCursor
        {
            get { return _EllipseWaitCursor; }
        }

        internal Cursor EllipseNoCursor
        {
            get { return _EllipseNoCursor; }
        }

        internal Cursor EllipseNoWaitCursor
        {
            get { return _EllipseNoWaitCursor; }
        }

        internal Cursor MarkerCursor
        {
            get { return _MarkerCursor; }
        }

        internal Cursor MarkerWaitCursor
        {
            get { return _MarkerWaitCursor; }
        }

        internal Cursor MarkerNoCursor
        {
            get { return _MarkerNoCursor; }
        }
        
        internal Cursor MarkerNoWaitCursor
        {
            get { return _MarkerNoWaitCursor; }
        }

        internal Cursor QuadrantCursor
        {
            get { return _QuadrantCursor; }
        }

        internal Cursor QuadrantWaitCursor
        {
            get { return _QuadrantWaitCursor; }
        }

        internal Cursor QuadrantNoCursor
        {
            get { return _QuadrantNoCursor; }
        }

        internal Cursor QuadrantNoWaitCursor
        {
            get { return _QuadrantNoWaitCursor; }
        }
        
        internal Cursor HingedCursor
        {
            get { return _HingedCursor; }
        }

        internal Cursor HingedWaitCursor
        {
            get { return _HingedWaitCursor; }
        }

        internal Cursor HingedNoCursor
        {
            get { return _HingedNoCursor; }
        }

        internal Cursor HingedNoWaitCursor
        {
            get { return _HingedNoWaitCursor; }
        }

        internal Cursor AnnotationCursor
        {
            get { return _AnnotationCursor; }
        }

        internal Cursor AnnotationWaitCursor
        {
            get { return _AnnotationWaitCursor; }
        }

        internal Cursor AnnotationNoCursor
        {
            get { return _AnnotationNoCursor; }
        }

        internal Cursor AnnotationNoWaitCursor
        {
            get { return _AnnotationNoWaitCursor; }
        }

        internal Cursor CrossCursor
        {
            get { return _CrossCursor; }
        }

        internal Cursor CrossWaitCursor
        {
            get { return _CrossWaitCursor; }
        }

        internal Cursor RotateCursor
        {
            get { return _RotateCursor; }
        }

        internal Cursor RotateWaitCursor
        {
            get { return _RotateWaitCursor; }
        }

        internal Cursor ZoomInCursor
        {
            get { return _ZoomInCursor; }
        }

        internal Cursor ZoomInWaitCursor
        {
            get { return _ZoomInWaitCursor; }
        }

        internal Cursor ZoomInNoCursor
        {
            get { return _ZoomInNoCursor; }
        }

        internal Cursor ZoomInNoWaitCursor
        {
            get { return _ZoomInNoWaitCursor; }
        }

        internal Cursor ZoomOutCursor
        {
            get { return _ZoomOutCursor; }
        }

        internal Cursor ZoomOutWaitCursor
        {
            get { return _ZoomOutWaitCursor; }
        }

        internal Cursor ZoomOutNoCursor
        {
            get { return _ZoomOutNoCursor; }
        }

        internal Cursor ZoomOutNoWaitCursor
        {
            get { return _ZoomOutNoWaitCursor; }
        }

        internal Cursor PanCursor
        {
            get { return _PanCursor; }
        }

        internal Cursor PanWaitCursor
        {
            get { return _PanWaitCursor; }
        }

        internal Cursor PanNoCursor
        {
            get { return _PanNoCursor; }
        }

        internal Cursor PanNoWaitCursor
        {
            get { return _PanNoWaitCursor; }
        }

        internal Cursor AutoGateCursor
        {
            get { return _AutoGateCursor; }
        }
        
        internal Cursor AutoGateWaitCursor
        {
            get { return _AutoGateWaitCursor; }
        }
        
        internal Cursor AutoGateNoCursor
        {
            get { return _AutoGateNoCursor; }
        }
        
        internal Cursor AutoGateNoWaitCursor
        {
            get { return _AutoGateNoWaitCursor; }
        }

        internal Cursor ShapeArrowCursor
        {
            get { return _ShapeArrowCursor; }
        }

        internal Cursor ShapeArrowWaitCursor
        {
            get { return _ShapeArrowWaitCursor; }
        }

        internal Cursor ShapeArrowNoCursor
        {
            get { return _ShapeArrowNoCursor; }
        }

        internal Cursor ShapeArrowNoWaitCursor
        {
            get { return _ShapeArrowNoWaitCursor; }
        }

        /// <summary>
        /// Entry point to the single shared instance; it is the same object that SetCursor uses as
        /// its binding source.
        /// </summary>
        public static KaluzaCursors CurrentCursors
        {
            get { return _Cursors; }
        }

        /// <summary>
        /// True while an acquisition is running, even if the application is also busy, and
        /// otherwise true only when IsBusy is false. For example, IsAcquisition false with IsBusy
        /// true gives false, so the wait variants are chosen. IsAcquisition true with IsBusy true
        /// gives true, so the plain cursors stay.
        /// </summary>
        private static bool IsNotBusy
        {
            get
            { 
                // The state is read afresh on every property get and nothing is cached, so a
                // binding shows the new variant as soon as it re-reads the property after
                // OnChanged.
                return 
                    ApplicationState.CurrentState.IsAcquisition || 
                    ApplicationState.CurrentState.IsBusy == false;
            }
        }

        /// <summary>
        /// The only public cursor that ignores IsNotBusy; it always returns the animated busy
        /// cursor.
        /// </summary>
        public Cursor Busy
        {
            get { return BusyCursor; }
        }

        /// <summary>
        /// Each public property from here on picks between the plain and the wait field of one
        /// cursor through IsNotBusy. Its name is the string a caller passes to SetCursor.
        /// </summary>
        public Cursor Arrow
        {
            get { return IsNotBusy ? ArrowCursor : ArrowWaitCursor; }
        }

        public Cursor Hand
        {
            get { return IsNotBusy ? HandCursor : HandWaitCursor; }
        }

        public Cursor Beam
        {
            get { return IsNotBusy ? BeamCursor : BeamWaitCursor; }
        }

        public Cursor No
        {
            get { return IsNotBusy ? NoCursor : NoWaitCursor; }
        }        

        public Cursor Move
        {
            get { return IsNotBusy ? MoveCursor : MoveWaitCursor; }
        }

        public Cursor Cross
        {
            get { return IsNotBusy ? CrossCursor : CrossWaitCursor; }
        }

        public Cursor Rotate
        {
            get { return IsNotBusy ? RotateCursor : RotateWaitCursor; }
        }

        public Cursor SizeEW
        {
            get { return IsNotBusy ? SizeEwCursor : SizeEwWaitCursor; }
        }

        public Cursor SizeNS
        {
            get { return IsNotBusy ? SizeNsCursor : SizeNsWaitCursor; }
        }

        public Cursor SizeNESW
        {
            get { return IsNotBusy ? SizeNeswCursor : SizeNeswWaitCursor; }
        }

        public Cursor SizeNWSE
        {
            get { return IsNotBusy ? SizeNwseCursor : SizeNwseWaitCursor; }
        }

        public Cursor Linear
        {
            get { return IsNotBusy ? LinearCursor : LinearWaitCursor; }
        }

        public Cursor LinearNo
        {
            get { return IsNotBusy ? LinearNoCursor : LinearNoWaitCursor; }
        }

        public Cursor Vertical
        {
            get { return IsNotBusy ? VerticalCursor : VerticalWaitCursor; }
        }

        public Cursor VerticalNo
        {
            get { return IsNotBusy ? VerticalNoCursor : VerticalNoWaitCursor; }
        }

        public Cursor Rectangle
        {
            get { return IsNotBusy ? RectangleCursor : RectangleWaitCursor; }
        }

        public Cursor RectangleNo
        {
            get { return IsNotBusy ? RectangleNoCursor : RectangleNoWaitCursor; }
        }

        public Cursor Ellipse
        {
            get { return IsNotBusy ? EllipseCursor : EllipseWaitCursor; }
        }

        public Cursor EllipseNo
        {
            get { return IsNotBusy ? EllipseNoCursor : EllipseNoWaitCursor; }
        }

        public Cursor Polygon
        {
            get { return IsNotBusy ? PolygonCursor : PolygonWaitCursor; }
        }

        public Cursor PolygonNo
        {
            get { return IsNotBusy ? PolygonNoCursor : PolygonNoWaitCursor; }
        }

        public Cursor Freehand
        {
            get { return IsNotBusy ? FreehandCursor : FreehandWaitCursor; }
        }

        public Cursor FreehandNo
        {
            get { return IsNotBusy ? FreehandNoCursor : FreehandNoWaitCursor; }
        }        

        public Cursor Quadrant
        {
            get { return IsNotBusy ? QuadrantCursor : QuadrantWaitCursor; }
        }

        public Cursor QuadrantNo
        {
            get { return IsNotBusy ? QuadrantNoCursor : QuadrantNoWaitCursor; }
        }

        public Cursor Hinged
        {
            get { return IsNotBusy ? HingedCursor : HingedWaitCursor; }
        }

        public Cursor HingedNo
        {
            get { return IsNotBusy ? HingedNoCursor : HingedNoWaitCursor; }
        }

        public Cursor Marker
        {
            get { return IsNotBusy ? MarkerCursor : MarkerWaitCursor; }
        }
        
        public Cursor MarkerNo
        {
            get { return IsNotBusy ? MarkerNoCursor : MarkerNoWaitCursor; }
        }

        public Cursor Annotation
        {
            get { return IsNotBusy ? AnnotationCursor : AnnotationWaitCursor; }
        }

        public Cursor AnnotationNo
        {
            get { return IsNotBusy ? AnnotationNoCursor : AnnotationNoWaitCursor; }
        }

        /// <summary>
        /// While the application is busy, ZoomIn and ZoomOut both return a cursor loaded from
        /// Busy.ani, so the two zoom tools are indistinguishable during that time.
        /// </summary>
        public Cursor ZoomIn
        {
            get { return IsNotBusy ? ZoomInCursor : ZoomInWaitCursor; }
        }

        public Cursor ZoomInNo
        {
            get { return IsNotBusy ? ZoomInNoCursor : ZoomInNoWaitCursor; }
        }

        public Cursor ZoomOut
        {
            get { return IsNotBusy ? ZoomOutCursor : ZoomOutWaitCursor; }
        }

        public Cursor ZoomOutNo
        {
            get { return IsNotBusy ? ZoomOutNoCursor : ZoomOutNoWaitCursor; }
        }

        /// <summary>
        /// While busy, Pan shows a cursor loaded from Move-Wait.ani, the same file that
        /// MoveWaitCursor uses.
        /// </summary>
        public Cursor Pan
        {
            get { return IsNotBusy ? PanCursor : PanWaitCursor; }
        }

        public Cursor PanNo
        {
            get { return IsNotBusy ? PanNoCursor : PanNoWaitCursor; }
        }

        /// <summary>
        /// AutoGate and AutoGateNo return cursors loaded from the polygon files, so they match
        /// Polygon and PolygonNo in both states.
        /// </summary>
        public Cursor AutoGate
        {
            get { return IsNotBusy ? AutoGateCursor : AutoGateWaitCursor; }
        }

        public Cursor AutoGateNo
        {
            get { return IsNotBusy ? AutoGateNoCursor : AutoGateNoWaitCursor; }
        }

        public Cursor ShapeArrow
        {
            get { return IsNotBusy ? ShapeArrowCursor : ShapeArrowWaitCursor; }
        }

        public Cursor ShapeArrowNo
        {
            get { return IsNotBusy ? ShapeArrowNoCursor : ShapeArrowNoWaitCursor; }
        }

        /// <summary>
        /// Raised only from OnChanged, and always with an empty property name, never with the name
        /// of one cursor property.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// An empty property name tells WPF bindings that every property of the source may have
        /// changed, so each cursor bound through SetCursor re-reads its property at once. This is
        /// how a single IsBusy change moves every bound element between its plain and wait variant.
        /// </summary>
        private void OnChanged()
        {
            // The delegate is copied into a local first, so a handler removed by another thread
            // between the null check and the call cannot cause a null invocation.
            var changed = PropertyChanged;
            if (changed != null)
            {
                changed(this, new PropertyChangedEventArgs(String.Empty));
            }
        }

        /// <summary>
        /// Binds the target's Cursor to the shared instance, using the public property whose name
        /// is passed in, such as "Polygon" or "ZoomInNo". If the name matches no public property,
        /// WPF reports a binding error instead of throwing, and the cursor is not set from this
        /// source.
        /// </summary>
        public void SetCursor(FrameworkElement target, string cursor)
        {
            // The source is the static shared instance rather than this, but the two are the same
            // object because the private constructor is only called once.
            var binding = new Binding
                {
                    Source = CurrentCursors, 
                    Path = new PropertyPath(cursor)
                };
            
            // SetBinding replaces any earlier local value or binding on CursorProperty, so calling
            // SetCursor again with a different name simply switches the target to that cursor.
            target.SetBinding(FrameworkElement.CursorProperty, binding);
        }

        /// <summary>
        /// Removes the local value, including a binding made by SetCursor, so the element's cursor
        /// falls back to whatever a style, inheritance or the default supplies.
        /// </summary>
        public void ClearCursor(FrameworkElement target)
        {
            target.ClearValue(FrameworkElement.CursorProperty);
        }

        /// <summary>
        /// Created by the static field initializer when the type is first used. All cursor files
        /// are loaded at that moment, and the constructor subscribes to the application state then.
        /// </summary>
        private static readonly KaluzaCursors _Cursors = new KaluzaCursors();
    }
}
