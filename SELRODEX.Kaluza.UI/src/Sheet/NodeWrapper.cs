/*
 * Wraps a sheet item node, or a sized placeholder when there is no node, so that it can be shown
 * on a sheet host. The base class caches the size in units, position, page, layer and selection.
 * Its setters ignore unchanged values and then either call a subclass hook (sizes, layer, adorner)
 * or invalidate the host. Update copies these values from the model and then lets the subclass
 * refresh its presenters. RegularNodeWrapper drives one presenter/view pair held in a NodeTuple.
 * MasterNodeWrapper keeps a list of such tuples and applies every hook to each of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// Subclasses must create whatever their hooks touch before calling SetupNodeWrapper, because
    /// the size and layer setters run inside setup and call those hooks at once.
    /// </summary>
    public abstract class NodeWrapper : IDisposable, IUpdateable
    {
        private SheetItemNode   _Node;

        private ISheetItemHost  _Host;

        private Double          _BaseWidth;
        private Double          _BaseHeight;

        private Double          _XPos;
        private Double          _YPos;

        /// <summary>
        /// Null means no layer has been set yet, and the getter then reports 0. Because null never
        /// equals a value, the first assignment always reaches UpdateLayerValue, even when the
        /// value is 0.
        /// </summary>
        private Int32?          _Layer          = null;

        private Int32           _PageNumber     = 0;

        private Boolean         _IsSelected     = false;

        protected abstract void UpdateLayerValue(Int32 value);

        protected abstract void UpdateAdorner();

        protected abstract void UpdateSizes();

        protected abstract void UpdateOverride();

        public abstract void Arrange(Rect viewport, Double horizontalOffset, Double verticalOffset);

        protected abstract void Dispose(Boolean disposing);
        
        protected NodeWrapper()
        {
        }

        protected void SetupNodeWrapper(Double width, Double height, ISheetItemHost host)
        {
            _Host           = host;
            _Node           = null;

            // Width and height arrive in inches and are stored in units. Height is set before
            // width, so UpdateSizes can run twice during setup.
            BaseHeight      = UnitConverter.InchesToUnits(height);
            BaseWidth       = UnitConverter.InchesToUnits(width);

            // Int32.MaxValue becomes the Panel.ZIndex, which places the placeholder above normally
            // layered items.
            Layer           = Int32.MaxValue;

            // _Node is null here, so UpdateInternal returns at once and only UpdateOverride runs.
            // XPos and YPos therefore stay at 0.
            Update();

            return;
        }

        protected void SetupNodeWrapper(SheetItemNode node, ISheetItemHost host)
        {
            _Node       = node;
            _Host       = host;

            // Runs before Update so that UpdateInternal copies the re-estimated size and the
            // constrained position rather than the stored ones.
            InitializeNewlyWrappedNodes();

            Update();

            return;
        }

        private void InitializeNewlyWrappedNodes()
        {
            // Only DateTimeSheetItem items are adjusted; all other item types pass through
            // unchanged.
            DateTimeSheetItem datetime = _Node.Item as DateTimeSheetItem;

            if(datetime != null)
            {
                datetime.Size = DateTimeFormatUtilities.EstimateSize(datetime);

                // The position is constrained after the resize, so ConstrainItemPosition sees the
                // new size.
                datetime.Owner.Sheet.ConstrainItemPosition(datetime);
            }

            return;
        }



        #region Update methods

        /// <summary>
        /// Pulls model values into the wrapper. Sizes go through UnitConverter from inches, while
        /// locations go through the host's NominalValueToUnits. Each setter skips unchanged values,
        /// so repeated calls only fire hooks for real changes.
        /// </summary>
        private void UpdateInternal()
        {
            if(Node == null)
            {
                return;
            }

            BaseHeight      = UnitConverter.InchesToUnits(Item.Size.Height);
            BaseWidth       = UnitConverter.InchesToUnits(Item.Size.Width);

            XPos            = _Host.NominalValueToUnits(Item.Location.X);
            YPos            = _Host.NominalValueToUnits(Item.Location.Y);

            PageNumber      = Node.Item.Page;

            Layer           = Node.Item.Layer;

            IsSelected      = Node.Item.IsSelected;

            return;
        }

        #endregion



        #region Public Properties and Methods

        public SheetItemNode Node
        {
            get
            {
                return _Node;
            }
        }

        /// <summary>
        /// Dereferences _Node without a check, so it requires a wrapped node; placeholder wrappers
        /// have none.
        /// </summary>
        public SheetItem Item
        {
            get
            {
                return _Node.Item;
            }
        }

        public ISheetItemHost Host
        {
            get
            {
                return _Host;
            }
        }

        public Double BaseWidth
        {
            get
            {
                return _BaseWidth;
            }

            set
            {
                // Comparing with AreClose rather than == keeps tiny floating-point differences
                // from triggering UpdateSizes and a host invalidation.
                if(DoubleUtilities.AreClose(_BaseWidth, value))
                {
                    return;
                }

                _BaseWidth = value;

                UpdateSizes();
            }
        }

        public Double BaseHeight
        {
            get
            {
                return _BaseHeight;
            }

            set
            {
                if(DoubleUtilities.AreClose(_BaseHeight, value))
                {
                    return;
                }

                _BaseHeight = value;

                UpdateSizes();
            }
        }

        /// <summary>
        /// For example, a base width of 200 at a ScaleFactor of 1.5 reads as 300. Setting 300
        /// stores 200 through BaseWidth, so the same hooks fire.
        /// </summary>
        public Double ScaledWidth
        {
            get
            {
                return BaseWidth * _Host.ScaleFactor;
            }

            set
            {
                BaseWidth = value / _Host.ScaleFactor;
            }
        }

        public Double ScaledHeight
        {
            get
            {
                return BaseHeight * _Host.ScaleFactor;
            }

            set
            {
                BaseHeight = value / _Host.ScaleFactor;
            }
        }

        public Double XPos
        {
            get
            {
                return _XPos;
            }

            // Position changes only invalidate the host; no subclass hook is called.
            set
            {
                if(DoubleUtilities.AreClose(_XPos, value))
                {
                    return;
                }

                _XPos = value;

                _Host.Invalidate();
            }
        }

        public Double YPos
        {
            get
            {
                return _YPos;
            }

            set
            {
                if(DoubleUtilities.AreClose(_YPos, value))
                {
                    return;
                }

                _YPos = value;

                _Host.Invalidate();
            }
        }

        public Int32 PageNumber
        {
            get
            {
                return _PageNumber;
            }

            set
            {
                if(_PageNumber == value)
                {
                    return;
                }

                _PageNumber = value;

                _Host.Invalidate();
            }
        }

        /// <summary>
        /// Reads 0 until a layer is first assigned.
        /// </summary>
        public Int32 Layer
        {
            get
            {
                if(!_Layer.HasValue)
                {
                    return 0;
                }

                return _Layer.Value;
            }

            set
            {
                if(_Layer == value)
                {
                    return;
                }

                _Layer = value;

                UpdateLayerValue(_Layer.Value);
            }
        }

        public Boolean IsSelected
        {
            get
            {
                return _IsSelected;
            }

            set
            {
                if(_IsSelected == value)
                {
                    return;
                }

                _IsSelected = value;

                UpdateAdorner();
            }
        }

        #region IUpdateable implementation

        /// <summary>
        /// Does nothing; the work happens once, in EndSizeUpdates.
        /// </summary>
        public void BeginSizeUpdates()
        {
        }

        /// <summary>
        /// Runs a full Update so that model changes made since BeginSizeUpdates are copied in and
        /// pushed to the presenters.
        /// </summary>
        public void EndSizeUpdates()
        {
            Update();
        }

        #endregion

        #region Update methods (IDisposable implementation)

        /// <summary>
        /// Model values are copied first, so UpdateOverride refreshes presenters that already carry
        /// the new sizes, layer and selection.
        /// </summary>
        public void Update()
        {
            UpdateInternal();

            UpdateOverride();
        }

        /// <summary>
        /// Standard dispose pattern: subclass cleanup runs with disposing set to true, then
        /// finalization is suppressed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        #endregion
        
        #endregion Public Properties and Methods



        #region Finding wrappers from nodes and/or vice-versa

        /// <summary>
        /// Matches on node ID rather than reference and returns the first match. It searches the
        /// presenter's Items first and then, for a ReportSheetPresenter only, its MasterItems. It
        /// returns null when either argument is null or nothing matches.
        /// </summary>
        public static NodeWrapper FindWrapperByNode(SheetItemNode node, SheetBasePresenter presenter)
        {
            if((node      == null)    ||
               (presenter == null))
            {
                return null;
            }

            RegularNodeWrapper item = presenter.Items.FirstOrDefault(a => a.Node != null && a.Node.ID == node.ID);

            if(item != null)
            {
                return item;
            }

            ReportSheetPresenter reporter = presenter as ReportSheetPresenter;

            if(reporter != null)
            {
                return reporter.MasterItems.FirstOrDefault(a => a.Node != null && a.Node.ID == node.ID);
            }

            return null;
        }

        #endregion
    }

    /// <summary>
    /// Shows one node, or one placeholder, through a single presenter/view pair.
    /// </summary>
    public class RegularNodeWrapper : NodeWrapper
    {
        private NodeTuple           _NodeTuple  = new NodeTuple();



        #region Constructor and wrapper creation code

        public RegularNodeWrapper(SheetItemNode node, ISheetItemHost host)
        {
            // The presenter is built from host and node, then the view from that presenter. Both
            // exist before setup, whose size setters write into Presenter.
            _NodeTuple.Presenter = SheetItemFactory.ConstructSheetItemPresenter(host, node);
            _NodeTuple.Element   = SheetItemFactory.ConstructSheetItemView(Presenter);

            SetupNodeWrapper(node, host);
        }

        public RegularNodeWrapper(Double width, Double height, Int32 dsIndex, ISheetItemHost host)
        {
            // A placeholder presenter with no node, carrying the given dsIndex.
            _NodeTuple.Presenter = new PlaceholderSheetItemPresenter(host, null, dsIndex);
            _NodeTuple.Element   = SheetItemFactory.ConstructSheetItemView(Presenter);

            SetupNodeWrapper(width, height, host);
        }

        #endregion



        #region Public Properties

        public BaseSheetItemPresenter Presenter
        {
            get
            {
                return _NodeTuple.Presenter;
            }
        }

        public Rect Rectangle
        {
            get
            {
                return _NodeTuple.Rectangle;
            }

            set
            {
                _NodeTuple.Rectangle = value;
            }
        }

        public FrameworkElement Element
        {
            get
            {
                return _NodeTuple.Element;
            }
        }

        public NodeTuple Instance
        {
            get
            {
                return _NodeTuple;
            }
        }

        #endregion



        #region Update and cleanup methods

        protected override void UpdateLayerValue(Int32 value)
        {
            // The layer becomes the element's Panel.ZIndex; elements with higher values draw on
            // top within the panel.
            Element.SetValue(Panel.ZIndexProperty, value);
        }

        protected override void UpdateAdorner()
        {
            Presenter.View.UpdateAdorner();
        }

        protected override void UpdateOverride()
        {
            // Presenter is null after Dispose, so a later Update leaves the presenter alone.
            if(Presenter == null)
            {
                return;
            }

            Presenter.Update();
        }

        protected override void UpdateSizes()
        {
            // The presenter receives unscaled base sizes; scaling is applied in Arrange through
            // Host.ScaleFactor.
            Presenter.Width  = BaseWidth;
            Presenter.Height = BaseHeight;

            Host.Invalidate();
        }

        public override void Arrange(Rect viewport, Double horizontalOffset, Double verticalOffset)
        {
            _NodeTuple.Arrange(viewport, horizontalOffset, verticalOffset, Host.ScaleFactor);
        }

        /// <summary>
        /// The disposing flag is not consulted. Clearing both references after unlinking makes a
        /// second call do nothing.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if (Presenter != null)
            {
                SheetItemFactory.UnlinkSheetItem(Presenter);

                _NodeTuple.Presenter = null;
                _NodeTuple.Element   = null;
            }
        }

        #endregion
    }

    /// <summary>
    /// Shows one node, or one placeholder, as a list of presenter/view instances that can grow and
    /// shrink at the end. Index 0 is the base instance added by the constructor.
    /// </summary>
    public class MasterNodeWrapper : NodeWrapper, IEnumerable<NodeTuple>
    {
        List<NodeTuple>     _Instances  = new List<NodeTuple>();



        #region Constructor and wrapper creation code

        public MasterNodeWrapper(SheetItemNode node, ReportSheetPresenter host)
        {
            // The instance list is still empty during setup, so the size and layer hooks touch
            // nothing. AddNewInstance then copies the values already stored.
            SetupNodeWrapper(node, host);

            AddNewInstance(null); // Need one 'base' instance - if wrapping a non-dynamic item

            return;
        }

        public MasterNodeWrapper(Double width, Double height, ReportSheetPresenter host)
        {
            SetupNodeWrapper(width, height, host);

            AddNewInstance(null); // Need one 'base' instance - if wrapping a non-dynamic item

            return;
        }

        /// <summary>
        /// Builds one more presenter/view pair from the wrapper's current state. When there is no
        /// node it uses a placeholder presenter with dsIndex 0.
        /// </summary>
        public void AddNewInstance(UIElementCollection collection)
        {
            NodeTuple tuple = new NodeTuple();

            if(Node == null)
            {
                tuple.Presenter = new PlaceholderSheetItemPresenter(Host, null, 0);
                tuple.Element   = SheetItemFactory.ConstructSheetItemView(tuple.Presenter);
            }
            else
            {
                tuple.Presenter = SheetItemFactory.ConstructSheetItemPresenter(Host, Node);
                tuple.Element   = SheetItemFactory.ConstructSheetItemView(tuple.Presenter);
            }

            // The hooks only reach tuples already in the list, so a new tuple copies the current
            // size, layer and selection adorner itself.
            tuple.Presenter.Width  = BaseWidth;
            tuple.Presenter.Height = BaseHeight;

            tuple.Element.SetValue(Panel.ZIndexProperty, Layer);

            tuple.Presenter.View.UpdateAdorner();
            tuple.Presenter.Update();

            _Instances.Add(tuple);

            // When collection is null, as in the constructors, the element is built but not added
            // to any panel.
            if(collection != null)
            {
                collection.Add(tuple.Element);
            }

            return;
        }

        /// <summary>
        /// Removes the most recently added instance. It needs a non-null collection and at least
        /// one instance; with none, the index is -1 and the list access throws. Repeated calls can
        /// also remove the base instance.
        /// </summary>
        public void RemoveInstance(UIElementCollection collection)
        {
            Int32 instance = _Instances.Count - 1;

            // The element is taken off the panel before its presenter is unlinked and the tuple
            // dropped.
            collection.Remove(_Instances[instance].Element);

            SheetItemFactory.UnlinkSheetItem(_Instances[instance].Presenter);

            _Instances.RemoveAt(instance);

            return;
        }

        public Int32 InstanceCount
        {
            get
            {
                return _Instances.Count;
            }
        }

        /// <summary>
        /// Index 0 stays the base instance as long as any instance remains, because removal always
        /// happens at the end.
        /// </summary>
        public NodeTuple this[Int32 index]
        {
            get
            {
                return _Instances[index];
            }
        }

        #endregion



        #region Update and cleanup methods

        protected override void UpdateAdorner()
        {
            foreach(NodeTuple tuple in _Instances)
            {
                tuple.Presenter.View.UpdateAdorner();
            }
        }

        protected override void UpdateLayerValue(Int32 value)
        {
            foreach(NodeTuple tuple in _Instances)
            {
                tuple.Element.SetValue(Panel.ZIndexProperty, value);
            }
        }

        /// <summary>
        /// Every instance gets the same unscaled size, and the host is invalidated once after all
        /// of them are set.
        /// </summary>
        protected override void UpdateSizes()
        {
            foreach(NodeTuple tuple in _Instances)
            {
                tuple.Presenter.Width  = BaseWidth;
                tuple.Presenter.Height = BaseHeight;
            }

            Host.Invalidate();
        }

        protected override void UpdateOverride()
        {
            // _Instances is null after Dispose, so Update then skips the presenters.
            if(_Instances == null)
            {
                return;
            }

            foreach(NodeTuple tuple in _Instances)
            {
                tuple.Presenter.Update();
            }
        }

        public override void Arrange(Rect viewport, Double horizontalOffset, Double verticalOffset)
        {
            // Each tuple arranges itself against the same viewport, offsets and scale factor.
            foreach(NodeTuple tuple in _Instances)
            {
                tuple.Arrange(viewport, horizontalOffset, verticalOffset, Host.ScaleFactor);
            }
        }

        /// <summary>
        /// Unlinks every presenter, then drops the list so that a repeated Dispose does nothing.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if(_Instances != null)
            {
                foreach(NodeTuple tuple in _Instances)
                {
                    SheetItemFactory.UnlinkSheetItem(tuple.Presenter);
                }

                _Instances = null;
            }
        }

        #endregion

        #region Implementation of IEnumerable interface

        /// <summary>
        /// Enumerates the live list, so adding or removing instances during enumeration invalidates
        /// the enumerator.
        /// </summary>
        public IEnumerator<NodeTuple> GetEnumerator()
        {
            return _Instances.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _Instances.GetEnumerator();
        }

        #endregion Implementation of IEnumerable interface
    }
}
