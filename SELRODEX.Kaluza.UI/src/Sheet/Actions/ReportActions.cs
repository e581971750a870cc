/*
 * Report-sheet page actions change the margins, the page-number format, the orientation and the
 * page size, each applied by Execute against the sheet or items its selection names. The margin,
 * orientation and size actions require the selected sheet to be a ReportSheet and throw a
 * KaluzaException otherwise. The orientation and size actions follow the same order after changing
 * the page size. They pull every page and master item back inside the page, then re-fit the
 * existing margins through SetPageMarginsAction.SetMargins, then recompute stacking layers through
 * SetSheetItemsLayerAction.UpdateLayerValues.
 */
using System;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    using System.Linq;
    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model;
    using SELRODEX.Kaluza.UI.Common;

    [Serializable]
    public class SetPageMarginsAction : BaseAction
    {
        #region Variables
        /// <summary>
        /// The requested margins are stored as given; they are clamped and fitted to the page only
        /// when the action executes.
        /// </summary>
        private double _Left;
        private double _Top;
        private double _Right;
        private double _Bottom;
        #endregion Variables

        #region Construction
        public SetPageMarginsAction(SheetSelection selection, double left, double top, double right, double bottom) : base(selection)
        {
            _Left = left;
            _Top = top;
            _Right = right;
            _Bottom = bottom;
        }
        #endregion Construction

        #region Public Properties/Methods
        public override string Description => UI.Properties.Resources.Sheet_SetPageMarginsActionDescription;

        /// <summary>
        /// Fits one opposing pair of margins into pageSize. Both sides are first floored at zero,
        /// so a requested -5 becomes 0. Then remainder is the space left after both margins and
        /// minSize.
        /// </summary>
        private static void ConstrainMargins(ref double sideA, ref double sideB, double pageSize, double minSize, double originalSideA)
        {
            sideA = Math.Max(sideA, 0.0);
            sideB = Math.Max(sideB, 0.0);
            var remainder = pageSize - sideA - sideB - minSize;

            // Nothing is trimmed while room remains. If sideA still equals its original value,
            // sideB is taken to be the edited side and absorbs the overflow. Otherwise sideA
            // absorbs it. Example: page 100, left 10 unchanged, right 95 gives remainder -5, so
            // right becomes 90.
            if (DoubleUtilities.LessThanOrClose(remainder, 0.0))
            {
                if (DoubleUtilities.AreClose(sideA, originalSideA))
                {
                    // If sideB goes negative, the excess is taken from sideA. Example: page 100,
                    // left 150 unchanged, right 20 gives remainder -70, so right becomes -50 and
                    // left becomes 100. The final clamp then sets right to 0.
                    sideB += remainder;
                    if (sideB < 0.0)
                    {
                        sideA += sideB;
                    }
                }
                else
                {
                    sideA += remainder;
                    if (sideA < 0.0)
                    {
                        sideB += sideA;
                    }
                }
            }

            // Spillover can leave the donor side negative, so both sides are floored at zero once
            // more.
            sideA = Math.Max(sideA, 0.0);
            sideB = Math.Max(sideB, 0.0);
        }


        /// <summary>
        /// Page width bounds left and right, and page height bounds top and bottom, with a minimum
        /// content size of zero. The sheet's current left and top margins decide which side gives
        /// way. All four results are written back to the sheet.
        /// </summary>
        internal static void SetMargins(ReportSheet sheet, double left, double top, double right, double bottom)
        {
            var pageSize = sheet.PageSize;
            ConstrainMargins(ref left, ref right, pageSize.Width, 0.0, sheet.LeftMargin);
            ConstrainMargins(ref top, ref bottom, sheet.PageSize.Height, 0.0, sheet.TopMargin);

            sheet.LeftMargin = left;
            sheet.TopMargin = top;
            sheet.RightMargin = right;
            sheet.BottomMargin = bottom;
        }

        public new SheetSelection Selection => (SheetSelection)base.Selection;

        #endregion Public Properties/Methods

        #region Protected Properties/Methods
        protected override void Execute(IModel model)
        {
            // Margins exist only on report sheets; any other sheet type throws.
            if (Selection.GetSheet(model) is not ReportSheet sheet)
            {
                throw new KaluzaException(SheetMessages.ReportOnlyError);
            }

            SetMargins(sheet, _Left, _Top, _Right, _Bottom);
        }
        #endregion Protected Properties/Methods
    }

    [Serializable]
    public class SetPageNumberFormatAction : BaseAction
    {
        #region Variables
        private readonly PageNumberFormat _Format;
        #endregion Variables

        #region Construction
        public SetPageNumberFormatAction(SheetItemSelection selection, PageNumberFormat format) : base(selection)
        {
            _Format = format;
        }
        #endregion Construction

        #region Public Properties/Methods
        /// <summary>
        /// The description text embeds the chosen format's own Description().
        /// </summary>
        public override string Description => string.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                                UI.Properties.Resources.Sheet_SetPageNumberFormatActionDescription, _Format.Description());

        public new SheetItemSelection Selection => (SheetItemSelection)base.Selection;

        #endregion Public Properties/Methods

        #region Protected Properties/Methods
        protected override void Execute(IModel model)
        {
            // Only page-number items in the selection are changed. The format is set first because
            // the size estimate depends on it. The size is set before the position check so that
            // the new bounds are kept inside the sheet.
            foreach (var sheetItem in Selection.GetSheetItems((AnalysisModel)model).OfType<PageNumberSheetItem>())
            {
                sheetItem.PageNumberFormat = _Format;
                sheetItem.Size = PageNumberFormatUtilities.EstimateSize(sheetItem);
                sheetItem.Owner.Sheet.ConstrainItemPosition(sheetItem);
            }

            // Layers are recomputed after resizing because stacking depends on which item
            // rectangles overlap.
            SetSheetItemsLayerAction.UpdateLayerValues(Selection.GetSheet(model), model);
        }

        #endregion Protected Properties/Methods
    }

    [Serializable]
    public class SetPageOrientationAction : BaseAction
    {
        #region Variables
        private readonly PageOrientation _Orientation;
        #endregion Variables

        #region Construction
        public SetPageOrientationAction(SheetSelection selection, PageOrientation orientation) : base(selection)
        {
            _Orientation = orientation;
        }
        #endregion Construction

        #region Public Properties/Methods
        public override string Description => string.Format(System.Globalization.CultureInfo.CurrentCulture,
                                                                UI.Properties.Resources.Sheet_SetPageOrientationActionDescription,
                                                                _Orientation == PageOrientation.Landscape ? UI.Properties.Resources.Sheet_PageLandscape : UI.Properties.Resources.Sheet_PagePortrait
                                                            );

        public new SheetSelection Selection => (SheetSelection)base.Selection;
        #endregion Public Properties/Methods

        #region Protected Properties/Methods
        protected override void Execute(IModel model)
        {
            if (Selection.GetSheet(model) is not ReportSheet sheet)
            {
                throw new KaluzaException(SheetMessages.ReportOnlyError);
            }

            // If the sheet already has this orientation, Execute returns without touching size,
            // positions, margins or layers.
            if (_Orientation == sheet.PageOrientation)
            {
                return;
            }

            sheet.PageOrientation = _Orientation;
            // Width and height swap, so a 210 x 297 page becomes 297 x 210.
            sheet.PageSize = new SizeM(sheet.PageSize.Height, sheet.PageSize.Width);

            // Enumerating the sheet yields its page nodes. The master nodes are appended so they
            // are also kept within the new bounds.
            foreach (var node in sheet.Concat(sheet.MasterNodes))
            {
                sheet.ConstrainItemPosition(node.Item);
            }

            // The current margins are re-fitted to the swapped size. Left and top equal their
            // originals, so right and bottom give way first when the margins no longer fit.
            SetPageMarginsAction.SetMargins(sheet, sheet.LeftMargin, sheet.TopMargin, sheet.RightMargin, sheet.BottomMargin);

            SetSheetItemsLayerAction.UpdateLayerValues(sheet, model);
        }
        #endregion Protected Properties/Methods
    }

    [Serializable]
    public class SetPageSizeAction : BaseAction
    {
        #region Variables
        /// <summary>
        /// Width and height are stored in portrait terms; Execute swaps them for a landscape sheet.
        /// </summary>
        private readonly double _Width;
        private readonly double _Height;
        #endregion Variables

        #region Construction
        /// <summary>
        /// Construct a Set page size command that triggers a model change event when executed.
        /// </summary>
        /// <param name="selection">The Worklist selection where the Command will be executed.</param>
        /// <param name="width">Sheet page size.</param>
        /// <param name="height">Sheet page size.</param>
        public SetPageSizeAction(SheetSelection selection, double width, double height) : base(selection)
        {
            _Height = height;
            _Width = width;
        }
        #endregion Construction

        #region Public Properties/Methods
        public override string Description => UI.Properties.Resources.Sheet_SetPageSizeActionDescription;

        public new SheetSelection Selection => (SheetSelection)base.Selection;
        #endregion Public Properties/Methods

        #region Protected Properties/Methods
        protected override void Execute(IModel model)
        {
            if (Selection.GetSheet(model) is not ReportSheet sheet)
            {
                throw new KaluzaException(SheetMessages.ReportOnlyError);
            }

            // For example, width 210 and height 297 on a landscape sheet give SizeM(297, 210), and
            // on a portrait sheet SizeM(210, 297).
            var newPageSize = sheet.PageOrientation == PageOrientation.Landscape ? new SizeM(_Height, _Width) : new SizeM(_Width, _Height);
            // An unchanged size returns early, skipping repositioning, margin fitting and the
            // layer update.
            if (sheet.PageSize == newPageSize)
            {
                return;
            }

            sheet.PageSize = newPageSize;

            foreach (var node in sheet.Concat(sheet.MasterNodes))
            {
                sheet.ConstrainItemPosition(node.Item);
            }

            SetPageMarginsAction.SetMargins(sheet, sheet.LeftMargin, sheet.TopMargin, sheet.RightMargin, sheet.BottomMargin);

            SetSheetItemsLayerAction.UpdateLayerValues(sheet, model);
        }
        #endregion Protected Properties/Methods
    }
}
