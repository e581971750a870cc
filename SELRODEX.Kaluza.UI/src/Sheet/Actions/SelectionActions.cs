/*
 * Copies text formatting onto selected sheet items or annotations, and sets how selected images
 * fit. SetFormatOptionsAction stores each requested format as its Canonical string and rebuilds a
 * TextFormat from it whenever it is read. Execute visits each selected sheet item as an
 * ISheetItemVisitor, so each item type receives only the title, axis, content and statistics
 * formats it has. Only properties that are set on a requested format are copied, and most plot
 * items then have background, italic and underline cleared from their text format.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class SetFormatOptionsAction : BaseAction, ISheetItemVisitor
    {
        /// <summary>
        /// Each format is kept as its Canonical string rather than as a TextFormat object. A null
        /// field means that format was not requested and leaves the matching item format untouched.
        /// </summary>
        private string _ContentFormat;
        private string _AxisFormat;
        private string _TitleFormat; 
        private string _StatisticsFormat;
        private bool _NewInteraction;

        /// <summary>
        /// Each read builds a fresh TextFormat from the stored string, so changing the returned
        /// object never alters the action, and every read creates a new object.
        /// </summary>
        private TextFormat ContentFormat
        {
            get
            {
                return ReconstituteTextFormat( _ContentFormat );
            }
        }

        private TextFormat AxisFormat
        {
            get
            {
                return ReconstituteTextFormat( _AxisFormat );
            }
        }

        private TextFormat TitleFormat
        {
            get
            {
                return ReconstituteTextFormat( _TitleFormat );
            }
        }

        private TextFormat StatisticsFormat
        {
            get
            {
                return ReconstituteTextFormat( _StatisticsFormat );
            }
        }

        /// <summary>
        /// Coalesce reads newInteraction on the action passed to it, and when it is true that
        /// action is never coalesced. Null formats stay as null fields, so nothing is applied for
        /// them.
        /// </summary>
        public SetFormatOptionsAction( ISelection selection, TextFormat titleFormat, TextFormat contentFormat, TextFormat axisFormat, TextFormat statisticsFormat, bool newInteraction ) : base( selection )
        {
            _NewInteraction = newInteraction;

            if( titleFormat != null )
            {
                _TitleFormat = titleFormat.Canonical;
            }

            if( contentFormat != null )
            {
                _ContentFormat = contentFormat.Canonical;
            }

            if( axisFormat != null )
            {
                _AxisFormat = axisFormat.Canonical;
            }

            if( statisticsFormat != null )
            {
                _StatisticsFormat = statisticsFormat.Canonical;
            }
        }

        public override string Description
        {
            get
            {
                return Resources.Sheet_SetFormatOptionsActionDescription;
            }
        }
        public SheetItemSelection SheetItemSelection
        {
            get
            {
                return Selection as SheetItemSelection;
            }
        }
        public AnnotationSelection AnnotationSelection
        {
            get
            {
                return Selection as AnnotationSelection;
            }
        }
        /// <summary>
        /// Sheet-item selections take priority: if the selection is a SheetItemSelection,
        /// annotations are never examined. Any other selection type makes Execute do nothing.
        /// </summary>
        protected override void Execute(IModel model)
        {
            AnalysisModel analysisModel = model as AnalysisModel;

            // A model that is not an AnalysisModel, not only a null one, ends here with an
            // ArgumentNullException.
            if( analysisModel == null )
            {
                throw new ArgumentNullException( "model" );
            }

            if( this.SheetItemSelection != null )
            {
                IEnumerable<SheetItem> sheetItems = this.SheetItemSelection.GetSheetItems( analysisModel );

                foreach( SheetItem sheetItem in sheetItems )
                {
                    // Accept dispatches back into the matching Visit overload below, which decides
                    // which of the four formats apply.
                    sheetItem.Accept( this );
                }
            }
            else if( this.AnnotationSelection != null )
            {
                // Read once before the loop, since each read of ContentFormat builds a new
                // TextFormat. Annotations receive only the content format.
                TextFormat contentFormat = ContentFormat;

                IEnumerable<Annotation> annotations = this.AnnotationSelection.GetAnnotations( model );
                foreach( Annotation annotation in annotations )
                {
                    PopulateFormat( annotation.TextFormat, contentFormat );
                }
            }
        }

        /// <summary>
        /// Returns true only when the given action is also a SetFormatOptionsAction, is not flagged
        /// as a new interaction and targets the same selection according to IsSameSelection. For
        /// example, two successive size changes on one plot merge, but a change flagged as a new
        /// interaction does not.
        /// </summary>
        public override bool Coalesce( IAction action )
        {
            SetFormatOptionsAction setFormatAction = action as SetFormatOptionsAction;
            if( setFormatAction == null || setFormatAction._NewInteraction || Selection.IsSameSelection( setFormatAction.Selection ) == false )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies only the properties that are set on source. A source with just Bold = true
        /// changes the target's Bold and leaves its colours, italic, underline, size and family as
        /// they were. A null source changes nothing.
        /// </summary>
        private static void PopulateFormat( TextFormat target, TextFormat source )
        {
            if( source == null )
            {
                return;
            }

            if( source.BackgroundColor != null )
            {
                target.BackgroundColor = new ColorPattern?( source.BackgroundColor.Value );
            }
            if( source.ForegroundColor != null )
            {
                target.ForegroundColor = new ColorPattern?( source.ForegroundColor.Value );
            }
            if( source.Italic != null )
            {
                target.Italic = new bool?( source.Italic.Value );
            }
            if( source.Underline != null )
            {
                target.Underline = new bool?( source.Underline.Value );
            }
            if( source.Bold != null )
            {
                target.Bold = new bool?( source.Bold.Value );
            }
            if( source.FontSize != null )
            {
                target.FontSize = new double?( source.FontSize.Value );
            }
            if( source.FontFamily != null )
            {
                target.FontFamily = source.FontFamily;
            }
        }

        private static TextFormat ReconstituteTextFormat( string canonical )
        {
            // Null means the format was never supplied, and it must stay null so that
            // PopulateFormat skips it.
            if( canonical == null )
            {
                return null;
            }

            return new TextFormat() { Canonical = canonical };
        }

        #region ISheetItemVisitor Members

        public void Visit( DateTimeSheetItem item )
        {
            // The size is re-estimated after the format is copied, and only then is the item
            // handed to the sheet to constrain its position, so the constraint works with the new
            // size.
            PopulateFormat( item.TextFormat, ContentFormat );

            item.Size = DateTimeFormatUtilities.EstimateSize( item );

            item.Owner.Sheet.ConstrainItemPosition( item );
        }

        public void Visit( TextSheetItem item )
        {
            PopulateFormat( item.TextFormat, ContentFormat );
        }

        public void Visit( PageNumberSheetItem item )
        {
            PopulateFormat( item.TextFormat, ContentFormat );

            item.Size = PageNumberFormatUtilities.EstimateSize( item );
            item.Owner.Sheet.ConstrainItemPosition( item );
        }

        /// <summary>
        /// Tree plots take title, axis and statistics formats but no content format, and their text
        /// format is left untouched.
        /// </summary>
        public void Visit( TreePlotSheetItem item )
        {
            PopulateFormat( item.TitleFormat, TitleFormat );
            PopulateFormat( item.AxisFormat, AxisFormat );
            PopulateFormat( item.StatisticsFormat, StatisticsFormat );
        }

        public void Visit( HistogramPlotSheetItem item )
        {
            PopulateFormat( item.TitleFormat, TitleFormat );
            PopulateFormat( item.AxisFormat, AxisFormat );
            PopulateFormat( item.TextFormat, ContentFormat );
            PopulateFormat( item.StatisticsFormat, StatisticsFormat );
            // Clearing runs after copying, so background colour, italic and underline from the
            // content format never stay on this item's text format. Foreground colour, bold, size
            // and family do stay.
            ClearUnusedValues( item.TextFormat );
        }

        public void Visit( CellCyclePlotSheetItem item )
        {
            PopulateFormat( item.AxisFormat, AxisFormat );
            PopulateFormat( item.TextFormat, ContentFormat );
            ClearUnusedValues( item.TextFormat );
        }

        /// <summary>
        /// Only the title is formatted here, yet the text format is still cleared of background,
        /// italic and underline.
        /// </summary>
        public void Visit( InformationExSheetItem item )
        {
            PopulateFormat( item.TitleFormat, TitleFormat );
            ClearUnusedValues( item.TextFormat );
        }

        public void Visit( OverlaySheetItem item )
        {
            PopulateFormat( item.TitleFormat, TitleFormat );
            PopulateFormat( item.AxisFormat, AxisFormat );
            PopulateFormat( item.TextFormat, ContentFormat );
            PopulateFormat( item.StatisticsFormat, StatisticsFormat );
            ClearUnusedValues( item.TextFormat );
        }

        public void Visit( RadarPlotSheetItem item )
        {
            PopulateFormat( item.TitleFormat, TitleFormat );
            PopulateFormat( item.TextFormat, ContentFormat );
            PopulateFormat( item.StatisticsFormat, StatisticsFormat );
            ClearUnusedValues( item.TextFormat );
        }

        public void Visit( ScatterPlotSheetItem item )
        {
            PopulateFormat( item.TitleFormat, TitleFormat );
            PopulateFormat( item.AxisFormat, AxisFormat );
            PopulateFormat( item.TextFormat, ContentFormat );
            PopulateFormat( item.StatisticsFormat, StatisticsFormat );
            ClearUnusedValues( item.TextFormat );
        }

        /// <summary>
        /// Image and QC items take no text formatting, so these visits change nothing.
        /// </summary>
        public void Visit( ImageSheetItem item )
        {
        }

        public void Visit( QCSheetItem item )
        {
        }

        public void Visit( CytoSettingsSheetItem item )
        {
            PopulateFormat( item.TitleFormat, TitleFormat );
            PopulateFormat( item.TextFormat, ContentFormat );
            ClearUnusedValues( item.TextFormat );
        }

        public void Visit( InformationSheetItem item )
        {
            PopulateFormat( item.TitleFormat, TitleFormat );
            PopulateFormat( item.StatisticsFormat, StatisticsFormat );
            ClearUnusedValues( item.TextFormat );
        }

        public void Visit( StatisticsSheetItem item )
        {
            PopulateFormat( item.TitleFormat, TitleFormat );
            PopulateFormat( item.StatisticsFormat, StatisticsFormat );
            ClearUnusedValues( item.TextFormat );
        }

        public void Visit( CorrelationSheetItem item )
        {
            PopulateFormat( item.TitleFormat, TitleFormat );
            PopulateFormat( item.AxisFormat, AxisFormat );
            PopulateFormat( item.StatisticsFormat, StatisticsFormat );
        }

        /// <summary>
        /// Sets these three properties to null and leaves foreground colour, bold, font size and
        /// family as they are.
        /// </summary>
        private static void ClearUnusedValues( TextFormat textFormat )
        {
            textFormat.BackgroundColor = null;
            textFormat.Italic = null;
            textFormat.Underline = null;
        }

        #endregion
    }

    /// <summary>
    /// Sets one FitStyle on the image items within a sheet-item selection. Other selected items are
    /// skipped.
    /// </summary>
    [Serializable]
    public class SetFitStyleAction : BaseAction
    {
        private FitStyle _Style;

        public SetFitStyleAction( SheetItemSelection selection, FitStyle style ) : base( selection )
        {
            _Style = style;
        }

        public override string Description
        {
            get
            {
                return string.Format( CultureInfo.CurrentCulture, Resources.Sheet_SetFitStyleActionDescription, this._Style.Description() );
            }
        }

        public SheetItemSelection Selection
        {
            get
            {
                return (SheetItemSelection)base.Selection;
            }
        }

        protected override void Execute( IModel model )
        {
            // The model is cast directly to AnalysisModel, so any other model type throws. OfType
            // filters the selection down to image items.
            IEnumerable<ImageSheetItem> sheetItems = Selection.GetSheetItems( (AnalysisModel)model ).OfType<ImageSheetItem>();

            foreach( ImageSheetItem sheetItem in sheetItems )
            {
                sheetItem.FitStyle = _Style;
            }
        }
    }
}
