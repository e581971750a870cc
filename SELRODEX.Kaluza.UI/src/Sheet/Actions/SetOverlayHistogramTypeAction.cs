/*
 * Changes the histogram type of every overlay item in a sheet-item selection. A null type leaves
 * each item's current type in place.
 */
using System;
using System.Linq;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class SetOverlayHistogramTypeAction : BaseAction
    {
        #region Constructors

        /// <summary>
        /// The constructor accepts any ISelection, but only a SheetItemSelection has an effect when
        /// executed.
        /// </summary>
        public SetOverlayHistogramTypeAction( ISelection selection, OverlayHistogramType? overlayHistogramType )
            : base( selection )
        {
            _OverlayHistogramType = overlayHistogramType;
        }
        #endregion

        #region Properties

        public override string Description
        {
            get { return Properties.Resources.Sheet_SetOverlayHistogramTypeActionDescription; }
        }

        public SheetItemSelection SheetItemSelection
        {
            get { return Selection as SheetItemSelection; }
        }

        public OverlayLayerSelection OverlayLayerSelection
        {
            get { return Selection as OverlayLayerSelection; }
        }

        #endregion

        #region Overridden Methods

        protected override void Execute( IModel model )
        {
            if( SheetItemSelection != null )
            {
                // OfType skips items that are not OverlaySheetItem, and the explicit cast makes a
                // non-analysis model throw.
                foreach( OverlaySheetItem sheetItem in SheetItemSelection.GetSheetItems( (AnalysisModel) model ).OfType<OverlaySheetItem>() )
                {
                    // With a null _OverlayHistogramType, each item keeps its own type, so items of
                    // differing types stay different.
                    sheetItem.OverlayHistogramType = _OverlayHistogramType ?? sheetItem.OverlayHistogramType;
                }
            }
        }

        #endregion

        private OverlayHistogramType? _OverlayHistogramType;
    }
}
