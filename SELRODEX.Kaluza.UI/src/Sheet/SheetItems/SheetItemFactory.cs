using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    /// Utility class for creating <see cref="BaseSheetItemPresenter"/> objects.
    /// </summary>
    public static class SheetItemFactory
    {
        /// <summary>
        /// Constructs the approrpriate <see cref="BaseSheetItemPresenter"/> for the
        /// <see cref="SheetItem"/> contained within the node.
        /// </summary>
        /// <param name="sheet">The sheet containing the sheet item.</param>
        /// <param name="node">The node containing the item to construct a presenter for.</param>
        /// <returns>The presenter.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="sheet"/> is null.</exception>
        public static BaseSheetItemPresenter ConstructSheetItemPresenter(ISheetItemHost sheet, SheetItemNode node)
        {
            // Only the sheet is checked; a null node or item is valid and gets a placeholder.
            if (sheet == null)
            {
                throw new ArgumentNullException("sheet");
            }

            if (node == null || node.Item == null)
            {
                return new PlaceholderSheetItemPresenter(sheet, node);
            }

            var visitor = new PresenterConstructionSheetItemVisitor(sheet, node);
            // Double dispatch: the visitor overload for the item's runtime type sets Result.
            node.Item.Accept(visitor);
            return visitor.Result;
        }

        /// <summary>
        /// Constructs the MVP views and presenters for the sheet item.
        /// This will also create the default selection overlay.
        /// </summary>
        /// <param name="presenter">The presenter containing the sheet item model.</param>
        /// <returns>
        /// A <see cref="FrameworkElement"/> that is actually represents the view,
        /// and is cast to <see cref="FrameworkElement"/> and is suitable for placement
        /// into the display element of a <see cref="SheetItemHost"/>. If the presenter
        /// does not have a MVP view (such as for placeholders), this returns null.
        /// </returns>
        public static FrameworkElement ConstructSheetItemView(BaseSheetItemPresenter presenter)
        {
            BaseSheetItemView view = presenter.CreateView();
            if (view != null)
            {
                LinkSheetItem(presenter, view);
                view.SelectionAdorner = presenter.CreateSelectionAdorner(view);
                view.Tool = presenter.CreateInteractionTool();
                // Maximized items skip the host's scale transform so they are not scaled by the
                // sheet zoom.
                if (!presenter.IsMaximized)
                {
                    view.LayoutTransform = view.Presenter.Host.ScaleTransform;
                }
            }

            // The returned element is the view's display content, which may differ from the view
            // itself.
            return view != null ? view.DisplayContent : null;
        }

        /// <summary>
        /// Links the presenter to its view.
        /// </summary>
        /// <param name="presenter">The target presenter.</param>
        /// <param name="view">The target view.</param>
        public static void LinkSheetItem(BaseSheetItemPresenter presenter, BaseSheetItemView view)
        {
            // Break an existing link to some other view first, so neither side keeps a stale
            // partner.
            if (presenter.IsMVPLinked && presenter.View != view)
            {
                presenter.View.Unlink();
                presenter.Unlink();
            }
            // The same rule from the view side: a view already bound to another presenter is
            // released before relinking.
            if (view.IsMVPLinked && view.Presenter != presenter)
            {
                view.Presenter.Unlink();
                view.Unlink();
            }

            Factory.Link(presenter.Host.Model, view, presenter);
        }

        /// <summary>
        /// Unlinks the presenter from its view.
        /// </summary>
        /// <param name="presenter">The target presenter.</param>
        public static void UnlinkSheetItem(BaseSheetItemPresenter presenter)
        {
            if (presenter.IsMVPLinked)
            {
                BaseSheetItemView view = presenter.View;
                view.Unlink();
                presenter.Unlink();
            }
        }

        /// <summary>
        /// Refreshes gate ranges on every plot whose axis uses one of the named measurements. A
        /// null protocol does nothing.
        /// </summary>
        public static void UpdateGateRange(Protocol protocol, HashSet<string> measurementNames)
        {
            if (protocol == null)
            {
                return;
            }

            List<TransformationPlotSheetItem> sheetItems = SearchReferenceItem(protocol, measurementNames);

            foreach (TransformationPlotSheetItem plot in sheetItems)
            {
                var visitor = new SetGateRangeVisitor(plot);
                plot.VisibleGates.VisitAll(visitor);
            }
        }

        /// <summary>
        /// Update gates converting to center gate, if needed.
        /// </summary>
        /// <param name="protocol">The protocol.</param>
        /// <param name="measurementNames">list of channel names changed</param>
        public static void ConvertGateType(Protocol protocol, HashSet<string> measurementNames)
        {
            if (protocol == null)
            {
                return;
            }

            List<TransformationPlotSheetItem> sheetItems = SearchReferenceItem(protocol, measurementNames);

            foreach (TransformationPlotSheetItem plot in sheetItems)
            {
                var visitor = new ConvertGateVisitor(plot);
                plot.VisibleGates.VisitAll(visitor);
                // Called after every visible gate has been visited, so the visitor sees all of
                // them before converting.
                visitor.Convert(true);
            }
        }

        /// <summary>
        /// Collects scatter plots with either axis, and histograms with their axis, on a listed
        /// measurement. measurementNames must not be null.
        /// </summary>
        private static List<TransformationPlotSheetItem> SearchReferenceItem(Protocol protocol, HashSet<string> measurementNames)
        {
            var modifiedInternalProtocol = new List<TransformationPlotSheetItem>();
            foreach (SheetItemNode node in protocol.Sheets.AllNodes)
            {
                var scatterNode = node.Item as ScatterPlotSheetItem;
                if (scatterNode != null)
                {
                    if (measurementNames.Contains(scatterNode.XAxis.MeasurementName) ||
                        measurementNames.Contains(scatterNode.YAxis.MeasurementName))
                    {
                        modifiedInternalProtocol.Add(scatterNode);
                        // Continue skips the histogram check, which cannot match an item already
                        // known to be a scatter plot.
                        continue;
                    }
                }

                var histogramNode = node.Item as HistogramPlotSheetItem;
                if (histogramNode != null)
                {
                    if (measurementNames.Contains(histogramNode.Axis.MeasurementName))
                    {
                        modifiedInternalProtocol.Add(histogramNode);
                    }
                }
            }

            return modifiedInternalProtocol;
        }

        /// <summary>
        /// Maps each sheet item type to its presenter; histogram and scatter plots share
        /// BasicPlotSheetItemPresenter and correlation uses the comparison presenter.
        /// </summary>
        private class PresenterConstructionSheetItemVisitor : ISheetItemVisitor
        {
            private ISheetItemHost Host;
            private SheetItemNode Node;

            /// <summary>
            /// Gets the result of the creating the presenter during visitation.
            /// </summary>
            public BaseSheetItemPresenter Result { get; private set; }

            /// <summary>
            /// Constructions the visitor.
            /// </summary>
            /// <param name="host">The sheet item host that this presenter is for.</param>
            /// <param name="node">The target sheet item node.</param>
            public PresenterConstructionSheetItemVisitor(ISheetItemHost host, SheetItemNode node)
            {
                Host = host;
                Node = node;
            }

            public void Visit(CorrelationSheetItem item)
            {
                Result = new ComparisonPlotSheetItemPresenter(Host, Node);
            }


            public void Visit(DateTimeSheetItem item)
            {
                Result = new DateTimeSheetItemPresenter(Host, Node);
            }

            public void Visit(HistogramPlotSheetItem item)
            {
                Result = new BasicPlotSheetItemPresenter(Host, Node);
            }

            public void Visit(CellCyclePlotSheetItem item)
            {
                Result = new CellCyclePlotSheetItemPresenter(Host, Node);
            }

            public void Visit(ImageSheetItem item)
            {
                Result = new ImageSheetItemPresenter(Host, Node);
            }

            public void Visit(CytoSettingsSheetItem item)
            {
                Result = new CytoSettingsSheetItemPresenter(Host, Node);
            }

            public void Visit(QCSheetItem item)
            {
                Result = new QCSheetItemPresenter(Host, Node);
            }

            public void Visit(InformationSheetItem item)
            {
                Result = new InformationPlotSheetItemPresenter(Host, Node);
            }

            public void Visit(InformationExSheetItem item)
            {
                Result = new InformationExPlotSheetItemPresenter(Host, Node);
            }

            public void Visit(OverlaySheetItem item)
            {
                Result = new OverlayPlotSheetItemPresenter(Host, Node);
            }

            public void Visit(PageNumberSheetItem item)
            {
                Result = new PageNumberSheetItemPresenter(Host, Node);
            }

            public void Visit(RadarPlotSheetItem item)
            {
                Result = new RadarPlotSheetItemPresenter(Host, Node);
            }

            public void Visit(ScatterPlotSheetItem item)
            {
                Result = new BasicPlotSheetItemPresenter(Host, Node);
            }

            public void Visit(StatisticsSheetItem item)
            {
                Result = new StatisticsSheetItemPresenter(Host, Node);
            }

            public void Visit(TextSheetItem item)
            {
                Result = new TextSheetItemPresenter(Host, Node);
            }

            public void Visit(TreePlotSheetItem item)
            {
                Result = new TreePlotSheetItemPresenter(Host, Node);
            }
        }
    }
}
