/*
 * Stores an offset ratio for the angled thumb of overlay histograms and assigns it to each overlay
 * item in a sheet-item selection when executed. Repeated offsets on the same selection merge into
 * one action unless the incoming action starts a new interaction.
 */
using System;
using System.Linq;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    #region Class SetOverlayHistogramAngledThumb

    [Serializable]
    public class SetOverlayHistogramAngledThumb : BaseAction
    {
        #region Constructors

        /// <summary>
        /// The constructor accepts any ISelection, but only a SheetItemSelection has an effect in
        /// Execute.
        /// </summary>
        public SetOverlayHistogramAngledThumb( ISelection selection, PointM angledThumbOffset, bool startsNewInteraction ) : base( selection )
        {
            _AngledThumbOffset = angledThumbOffset;
            StartsNewInteraction = startsNewInteraction;
        }

        #endregion

        #region BaseCommand Implementation

        public override string Description
        {
            get { return Properties.Resources.Sheet_SetOverlayThumbOffsetActionDescription; }
        }

        public SheetItemSelection SheetItemSelection
        {
            get { return Selection as SheetItemSelection; }
        }

        #endregion
        #region Overrides of BaseAction
        public override bool Coalesce( IAction action )
        {
            SetOverlayHistogramAngledThumb cast = action as SetOverlayHistogramAngledThumb;
            // The selection is compared before the interaction flag. The result is the same as
            // checking the flag first, but IsSameSelection runs even when the incoming action
            // starts a new interaction.
            return cast != null && Selection.IsSameSelection( cast.Selection ) && !cast.StartsNewInteraction;
        }

        protected override void Execute( IModel model )
        {
            // Selections of other kinds are ignored, and OfType drops non-overlay items, so a
            // mixed selection changes only its overlays.
            if( SheetItemSelection != null )
            {
                // The explicit cast requires an AnalysisModel; any other model throws
                // InvalidCastException.
                foreach( OverlaySheetItem sheetItem in SheetItemSelection.GetSheetItems( (AnalysisModel)model ).OfType<OverlaySheetItem>() )
                {
                    sheetItem.AngledThumbOffsetRatio = _AngledThumbOffset;
                }
            }
        }

        #endregion
        #region Private

        private PointM _AngledThumbOffset;
        private Boolean StartsNewInteraction;
        #endregion
    }

    #endregion
}
