/*
 * Sheet action that aligns or resizes the selected items of a report sheet to match the one item
 * flagged as the align focus. Execute gets the sheet from the selection and picks the reference
 * item. It passes each other selected item to ResetItemPosOrSize, which acts according to
 * ComposeType. It then constrains the position of every item and master node and refreshes layer
 * values. The reference item is kept in a non-serialized field, so Execute sets it before any
 * reset runs. The Visit overloads send single items through the same reset, except that
 * page-number items are left out of the size-matching modes.
 */
#region Imports
using System;
using System.Linq;
using System.Windows;
using SELRODEX.Kaluza.UI.Sheet;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Core;
#endregion

namespace SELRODEX.Kaluza.UI.Sheet.Actions {
    [Serializable]
    public class AutoAlignAction : BaseAction, ISheetItemVisitor {
        /// <summary>
        /// Chosen mode; it decides which branch of ResetItemPosOrSize runs, and in Execute whether
        /// date-time and page-number items are touched.
        /// </summary>
        SheetItemComposeType ComposeType;        
        /// <summary>
        /// Item the others are matched against; it is not serialized with the action, so Execute
        /// has to find it again.
        /// </summary>
        [NonSerialized]
        SheetItem ReferencedSheetItem;

        public AutoAlignAction(SheetSelection selection, SheetItemComposeType composeType)
            : base(selection) {
            this.ComposeType = composeType;
            this.ReferencedSheetItem = null;
        }

        public new SheetSelection Selection {
            get { return (SheetSelection)base.Selection; }
        }

        protected override void Execute(IModel model) {
            // Only report sheets support this action; any other result, including no sheet, raises
            // a KaluzaException.
            if (!(Selection.GetSheet(model) is ReportSheet sheet)) {
                throw new KaluzaException(SheetMessages.ReportOnlyError);
            }
            var Results = sheet.GetSelectedItems();
            // The first selected item flagged IsAlignFocus becomes the reference; when none is
            // flagged, the field is not assigned here.
            foreach (SheetItemNode node in Results) {
                if (node.Item.IsAlignFocus) {
                    ReferencedSheetItem = node.Item;
                    break;
                }
            }

            foreach (SheetItemNode node in Results) {
                if (node.Item != ReferencedSheetItem) {
                    // Date-time and page-number items are reset only for modes that compare below
                    // Align_Center in the enum; every other item is reset in all modes.
                    if (!(node.Item is DateTimeSheetItem || node.Item is PageNumberSheetItem) ||
                         ComposeType < SheetItemComposeType.Align_Center) {
                        this.ResetItemPosOrSize(node.Item);
                    }
                }
            }
            // Positions of all regular and master nodes are constrained, not just the moved ones,
            // and only after every move is done.
            foreach (SheetItemNode node in sheet.Concat(sheet.MasterNodes)) {
                sheet.ConstrainItemPosition(node.Item);
            }
            SetSheetItemsLayerAction.UpdateLayerValues(sheet, model);
        }

        void ResetItemPosOrSize(SheetItem item) {
            // With no reference there is nothing to match against, and the reference itself never
            // moves.
            if (ReferencedSheetItem == null || item == ReferencedSheetItem) {
                return;
            }
            // Modes without a case here leave the item unchanged.
            switch (ComposeType) {
                case SheetItemComposeType.Align_Left:
                    item.Location = new PointM(this.ReferencedSheetItem.Location.X, item.Location.Y);
                    break;
                case SheetItemComposeType.Align_Right:
                    // Right edges line up: with the reference at X=10 and width 50, an item 20
                    // wide moves to X=40, so both end at 60.
                    item.Location = new PointM(this.ReferencedSheetItem.Location.X + this.ReferencedSheetItem.Size.Width - item.Size.Width, item.Location.Y);
                    break;
                case SheetItemComposeType.Align_Top:
                    item.Location = new PointM(item.Location.X, this.ReferencedSheetItem.Location.Y);
                    break;
                case SheetItemComposeType.Align_Bottom:
                    // Bottom edges line up the same way, using Y and Height.
                    item.Location = new PointM(item.Location.X, this.ReferencedSheetItem.Location.Y + this.ReferencedSheetItem.Size.Height - item.Size.Height);
                    break;

                case SheetItemComposeType.Same_Height:
                    // The reference height is clamped into the item's own limits: a reference of
                    // 30 with an item minimum of 40 gives 40, and an item maximum below the
                    // reference caps it.
                    item.Size = new SizeM(item.Size.Width, Math.Min(Math.Max(this.ReferencedSheetItem.Size.Height, item.GetMinimumHeight()), item.GetMaximumHeight()));
                    break;

                case SheetItemComposeType.Same_Width:
                    item.Size = new SizeM(Math.Min(Math.Max(this.ReferencedSheetItem.Size.Width, item.GetMinimumWidth()), item.GetMaximumWidth()), item.Size.Height);
                    break;

                case SheetItemComposeType.Same_Size:
                    // Both dimensions use the same clamping as Same_Width and Same_Height.
                    item.Size = new SizeM(Math.Min(Math.Max(this.ReferencedSheetItem.Size.Width, item.GetMinimumWidth()), item.GetMaximumWidth()), Math.Min(Math.Max(this.ReferencedSheetItem.Size.Height, item.GetMinimumHeight()), item.GetMaximumHeight()));
                    break;
            }
        }

        public override string Description { get { return Properties.Resources.Sheet_AutoAlignActionDescription; } }

        public void Visit(CorrelationSheetItem item) {
            ResetItemPosOrSize(item);
        }

        public void Visit(DateTimeSheetItem item) {
            ResetItemPosOrSize(item);
        }

        public void Visit(HistogramPlotSheetItem item) {
            ResetItemPosOrSize(item);
        }

        public void Visit(CellCyclePlotSheetItem item) {
            ResetItemPosOrSize(item);
        }

        public void Visit(ImageSheetItem item) {
            ResetItemPosOrSize(item);
        }

        public void Visit(CytoSettingsSheetItem item) {
            ResetItemPosOrSize(item);
        }

        public void Visit(InformationSheetItem item) {
            ResetItemPosOrSize(item);
        }

        public void Visit(InformationExSheetItem item) {
            ResetItemPosOrSize(item);
        }

        public void Visit(OverlaySheetItem item) {
            ResetItemPosOrSize(item);
        }

        public void Visit(PageNumberSheetItem item) {
            // Page-number items are never resized through this path; only modes other than the
            // three size-matching ones reach ResetItemPosOrSize.
            if (this.ComposeType == SheetItemComposeType.Same_Height || this.ComposeType == SheetItemComposeType.Same_Width || this.ComposeType == SheetItemComposeType.Same_Size)
                return;
            ResetItemPosOrSize(item);
        }

        public void Visit(RadarPlotSheetItem item) {
            ResetItemPosOrSize(item);
        }

        public void Visit(ScatterPlotSheetItem item) {
            ResetItemPosOrSize(item);
        }

        public void Visit(StatisticsSheetItem item) {
            ResetItemPosOrSize(item);
        }

        public void Visit(TextSheetItem item) {
            ResetItemPosOrSize(item);
        }

        public void Visit(TreePlotSheetItem item) {
            ResetItemPosOrSize(item);
        }

        public void Visit(QCSheetItem item) {
            ResetItemPosOrSize(item);
        }
    }
}
