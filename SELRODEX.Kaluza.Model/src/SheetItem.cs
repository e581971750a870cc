/*
 * Defines the abstract base for items placed on a sheet, and its plot subtype. Each item gets its
 * owner node at construction. When that owner is present, the item also gets the protocol reached
 * through the owner's sheet. Each item keeps a list of constraints, which constraint objects add
 * and remove by reference. Size requests pass through ConstrainSize, which clamps them against the
 * subclass's limits. Constrained applies an action to every linked item of the same type. The
 * default text formats and the high-contrast flag are static, so all instances share them.
 */
namespace SELRODEX.Kaluza.Model
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    public abstract class SheetItem : IEquatable<SheetItem>, ISelectable
    {
        private ZoomInMarkerCollection _Markers;
        private static readonly TextFormat _DefaultAxisFormat = new TextFormat();
        private static readonly TextFormat _DefaultTextFormat = new TextFormat();
        private static readonly TextFormat _DefaultTitleFormat = new TextFormat();
        private static readonly TextFormat _DefaultStatisticsFormat = new TextFormat();
        private static bool _DefaultIsHighContrast;
        /// <summary>
        /// Lists the constraints this item belongs to. AddConstraint keeps duplicate references out
        /// of it, and IsLinked and Constrained read it.
        /// </summary>
        private List<SheetItemConstraint> _Constraints;
        private SheetItemNode _Owner;
        private Protocol _Protocol;

        public abstract TextFormat AxisFormat { get; }
        public abstract TextFormat StatisticsFormat { get; }
        public IEnumerable<SheetItemConstraint> Constraints { get { return _Constraints; } }
        public static TextFormat DefaultAxisFormat { get { return _DefaultAxisFormat; } }
        public static bool DefaultIsHighContrast { get { return _DefaultIsHighContrast; } set { _DefaultIsHighContrast = value; } }
        public static TextFormat DefaultTextFormat { get { return _DefaultTextFormat; } }
        public static TextFormat DefaultTitleFormat { get { return _DefaultTitleFormat; } }
        public static TextFormat DefaultStatisticsFormat { get { return _DefaultStatisticsFormat; } }
        public virtual IEnumerable<ISelectable> Elements { get { return new ISelectable[ 0 ]; } }
        public abstract bool IsSelected { get; set; }
        public abstract bool IsAlignFocus { get; set; }
        /// <summary>
        /// True as soon as any of the item's constraints is a linked one. The linking code uses
        /// this to refuse items that are already linked.
        /// </summary>
        public bool IsLinked { get { return _Constraints.OfType<LinkedSheetItemConstraint>().Any(); } }
        public abstract int Layer { get; set; }
        public abstract PointM Location { get; set; }
        public static int MaximumTitleLength { get { return 16384; } }
        public SheetItemNode Owner { get { return _Owner; } }
        public abstract int Page { get; set; }
        public Protocol Protocol { get { return _Protocol; } }
        public abstract SizeM Size { get; set; }
        public abstract TextFormat TextFormat { get; }
        public abstract string Title { get; set; }
        public abstract TextFormat TitleFormat { get; }

        public abstract void Accept( ISheetItemVisitor visitor );
        /// <summary>
        /// Applies the maximums first and the minimums last, so if a minimum exceeds its maximum,
        /// the minimum wins. Example: with height limits of 20 to 100, a height of 150 becomes 100
        /// and a height of 5 becomes 20. Width is handled the same way.
        /// </summary>
        public SizeM ConstrainSize( SizeM size ) {

            if (size.Height > this.GetMaximumHeight())
                size.Height = this.GetMaximumHeight();

            if (size.Width > this.GetMaximumWidth())
                size.Width = this.GetMaximumWidth();

            if (size.Height < this.GetMinimumHeight())
                size.Height = this.GetMinimumHeight();

            if (size.Width < this.GetMinimumWidth())
                size.Width = this.GetMinimumWidth();

            return size;
        }

        public abstract bool CheckSize( SizeM size );
        public abstract bool Equals( SheetItem other );

        public override int GetHashCode() {

            return 0;
        }

        public ZoomInMarkerCollection ZoomMarkers {
            get {
                return _Markers;
            }
        }

        public abstract double GetMaximumHeight();

        public abstract double GetMaximumWidth();

        public abstract double GetMinimumHeight();

        public abstract double GetMinimumWidth();

        public virtual IPlotAxis GetXAxis() {
            return null;
        }

        public virtual IPlotAxis GetYAxis() {
            return null;
        }

        /// <summary>
        /// Returns the exception instead of throwing it, and a null result means the title is
        /// acceptable. A 16385-character title returns an ArgumentException, while an empty title
        /// passes.
        /// </summary>
        public static Exception IsValidTitle( string value ) {

            if (value == null)
                return new ArgumentNullException( "value" );
            if (value.Length > MaximumTitleLength)
                return new ArgumentException( "value too large" );

            return null;
        }

        /// <summary>
        /// With a null owner, Protocol stays null. Otherwise Protocol is read through the owner
        /// chain of the owner node's sheet.
        /// </summary>
        protected SheetItem( SheetItemNode owner ) {

            _Markers = new ZoomInMarkerCollection( this );
            _Constraints = new List<SheetItemConstraint>(); _Owner = owner;

            if (owner != null) {
                _Protocol = owner.Sheet._Owner._Owner;
            }
        }

        /// <summary>
        /// Duplicates are detected by reference, not by Equals, so two distinct constraints that
        /// hold the same items can both be recorded.
        /// </summary>
        internal void AddConstraint( SheetItemConstraint constraint ) {
            if (!_Constraints.Any( c => ReferenceEquals( c, constraint ) )) {
                _Constraints.Add( constraint );
            }
        }

        /// <summary>
        /// Runs the action on every item of type T in each linked constraint of the source. This
        /// includes the source itself, because linking registers the constraint on all of its
        /// items. Linked items of other types are skipped. With no linked constraint, the action
        /// runs on the source alone. Linking refuses items that are already linked, so an item
        /// normally has only one linked constraint.
        /// </summary>
        internal static void Constrained<T>( T source, Action<T> action ) where T : SheetItem {

            bool unconstrained = true;
            var linkedTypes = source.Constraints.OfType<LinkedSheetItemConstraint>();

            foreach( var linked in linkedTypes ) { 
                unconstrained = false;

                var types = linked.SheetItems.OfType<T>();
                foreach( var linkedSource in types ) {
                    action.Invoke( linkedSource );
                }
            }
            if (unconstrained)
                action.Invoke( source );
        }

        internal virtual void GateRenamed( DataSetRef ds, string source, string target ) {
        }

        internal abstract SheetItem Clone( SheetItemNode owner );

        /// <summary>
        /// Removes every entry that is this exact instance. An absent constraint leaves the list
        /// unchanged.
        /// </summary>
        internal void RemoveConstraint( SheetItemConstraint constraint ) {

            _Constraints.RemoveAll( c => ReferenceEquals( c, constraint ) );
        }
    }

    /// <summary>
    /// Adds the data-bound parts of a plot item: annotations, lines, data set, input gate,
    /// statistics and title options.
    /// </summary>
    public abstract class PlotSheetItem : SheetItem, IDefinesAnnotations, IDisplaysGatedEvents, IDisplaysEvents, IDisplaysStatistics, IDefinesLines, IEquatable<PlotSheetItem>
    {
        public abstract AnnotationList Annotations { get; }
        public abstract LineItemList Lines { get; }
        public abstract DataSetRef DataSetRef { get; set; }
        public abstract Gate InputGate { get; set; }
        public abstract bool IsHighContrast { get; set; }
        public abstract bool ShowDataSetNameInTitle { get; set; }
        public abstract bool ShowInputGateNameInTitle { get; set; }
        public virtual bool ShowTheAllItem {get; set;}
        public abstract bool ShowStatistics { get; set; }
        public abstract PopulationStatistics Statistics { get; }

        public abstract bool Equals( PlotSheetItem other );

        protected PlotSheetItem( SheetItemNode owner )
            : base( owner ) {
            // Starts empty, so callers can add entries without a null check.
            ColorEventDisabledGateList = new List<string>();
        }
        public List<string> ColorEventDisabledGateList { get; set; }
    }
}
