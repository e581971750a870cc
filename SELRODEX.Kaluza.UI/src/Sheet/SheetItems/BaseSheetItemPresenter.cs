using System.Windows.Documents;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet.Output;
using SELRODEX.Kaluza.UI.Properties;

using System.Diagnostics;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    /// Supports user-interaction for <see cref="BaseSheetItemView" /> descendants.
    /// </summary>
    public abstract class BaseSheetItemPresenter : BasePresenter
    {
        #region Constants and Fields

        private const double Default_Height = 240d;

        private const double Default_Width = 240d;

        private SheetItemNode _Node;

        private ISheetItemHost _Host;

        protected BaseSheetItemPresenter(ISheetItemHost host, SheetItemNode node)
        {
            _Node = node;
            _Host = host;
        }

        #endregion

        #region Public Methods and Properties

        /// <summary>
        /// Create a tool used to select/size this SheetItem
        /// </summary>
        protected internal virtual BaseTool CreateInteractionTool()
        {
            return null;
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="BaseSheetItemPresenter"/> can be used for the current active tool.
        /// </summary>
        /// <value><c>true</c> if supports active tool; otherwise, <c>false</c>.</value>
        public virtual bool SupportsActiveTool
        {
            // The base item reacts only to the selection tool; plot items widen this list.
            get { return Host.CurrentSheetToolType == SheetTool.Selection; }
        }

        public SheetItemNode Node
        {
            get
            {
                return _Node;
            }
        }

        public ISheetItemHost Host
        {
            get { return _Host; }
        }

        /// <summary>
        /// Gets the desired height of this item.
        /// </summary>
        public double Height
        {
            get { return _Height; }
            set
            {
                // Values within DoubleUtilities tolerance count as unchanged, so repeated layout
                // passes do not trigger a resize of the view.
                if (!DoubleUtilities.AreClose(_Height, value))
                {
                    _Height = value;

                    // Before the view is linked only the stored size changes; the view picks up
                    // both dimensions later through Resize.
                    if (IsMVPLinked)
                    {
                        // Resize takes height first and then width, which is the reverse of how
                        // the properties are declared.
                        View.Resize(_Height, _Width);
                    }
                }
            }
        }
        /// <summary>
        /// Starts at Default_Height, so a new item asks for a 240 by 240 area until the host sets a
        /// size.
        /// </summary>
        private double _Height = Default_Height;

        /// <summary>
        /// Gets the desired width of this item.
        /// </summary>
        public double Width
        {
            get { return _Width; }
            set
            {
                // Same tolerance check as Height, so setting both in turn resizes the view at most
                // twice.
                if (!DoubleUtilities.AreClose(_Width, value))
                {
                    _Width = value;

                    if (IsMVPLinked)
                    {
                        View.Resize(_Height, _Width);
                    }
                }
            }
        }
        private double _Width = Default_Width;


        /// <summary>
        /// Gets if the item is maximized.
        /// </summary>
        public bool IsMaximized
        {
            get;
            internal set;
        }

        public bool IsSheetItemDisplayed
        {
            get
            {
                return _IsSheetItemDisplayed;
            }
            set
            {
                // Refresh runs only when the flag actually flips, so setting the same value again
                // costs nothing.
                if (_IsSheetItemDisplayed != value)
                {                    
                    _IsSheetItemDisplayed = value;

                    if (IsMVPLinked)
                        View.Refresh(); 
                }
            }
        }

        private bool _IsSheetItemDisplayed;

        /// <summary>
        /// The cast throws if the base view is some other type, so CreateView must return a
        /// BaseSheetItemView.
        /// </summary>
        public new BaseSheetItemView View
        {
            get { return (BaseSheetItemView)base.View; }
        }

        /// <summary>
        /// Update the presentation to match the current model data.
        /// </summary>
        public void Update()
        {
            Stopwatch sw = Stopwatch.StartNew();
            // Model properties are pulled before the refresh so the view never draws values that
            // are out of date.
            UpdatePropertiesFromModel();
            sw.Stop();
            Stopwatch sw2 = Stopwatch.StartNew();

            if (IsMVPLinked)
            {
                View.Refresh();
            }
            sw2.Stop();

        }

        /// <summary>
        /// Calculates the statistics for this presenter.
        /// </summary>
        /// <returns><see cref="StatisticsAccumulationInput"/> object, or null</returns>
        /// <remarks>
        /// If null is returned, the no stats are assumed present.
        /// </remarks>
        public virtual StatisticsAccumulationInput ExportStatistics()
        {
            // A null result means the item has no statistics, and callers skip it.
            return null;
        }

        public virtual StatisticsAccumulationInput ExportCellCycle()
        {
            return null;
        }

        public virtual StatisticsAccumulationInput ExportInformation()
        {
            return null;
        }

        public virtual StatisticsAccumulationInput ExportComparison()
        {
            return null;
        }

        /// <summary>
        /// Update the presentation to match the current model data.
        /// </summary>
        protected virtual void UpdatePropertiesFromModel()
        {
        }

        /// <summary>
        /// Each concrete item type supplies its own view; the View property relies on the returned
        /// type.
        /// </summary>
        protected internal abstract BaseSheetItemView CreateView();

        public virtual Adorner CreateSelectionAdorner(BaseSheetItemView itemView)
        {
            return Host.CreateSelectionAdorner(itemView);
        }
        #endregion
    }
}
