/*
 * Extension methods that map each SheetItemType value to per-type defaults for new sheet items: a
 * default size, a starting data set index, singular and plural display text, and a count phrase.
 * Each method is a single switch over the enum with a default branch for values not listed, so
 * adding a new enum member means checking every switch. CountedDescription builds on Description
 * and PluralDescription to pick the right text for a number. The methods keep no state, but some
 * size cases build a new sheet item object on every call to estimate its size.
 */
using System;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;
using System.Globalization;

namespace SELRODEX.Kaluza.UI.Common.Actions
{
    /// <summary>
    /// Being static with extension methods, these are called on the enum value itself, as in
    /// type.DefaultSize() or type.CountedDescription(2).
    /// </summary>
    public static class SheetItemTypeExtensions
    {
        /// <summary>
        /// Returns the size a new item of this type gets; types not listed fall back to the scatter
        /// plot size.
        /// </summary>
        public static SizeM DefaultSize(this SheetItemType value)
        {
            // Several types share one size source: Dot, Density and Contour all use the scatter
            // plot size, the three overlay types share the overlay size, and Information and
            // InformationEx share the information item size.
            switch (value)
            {
                case SheetItemType.Histogram:
                    return HistogramPlotSheetItem.DefaultSize;
                case SheetItemType.Dot:
                    return ScatterPlotSheetItem.DefaultSize;
                case SheetItemType.Density:
                    return ScatterPlotSheetItem.DefaultSize;
                case SheetItemType.Contour:
                    return ScatterPlotSheetItem.DefaultSize;
                case SheetItemType.Tree:
                    return TreePlotSheetItem.DefaultSize;
                case SheetItemType.Radar:
                    return RadarPlotSheetItem.DefaultSize;
                case SheetItemType.OverlayHistogram:
                    return OverlaySheetItem.DefaultSize;
                case SheetItemType.OverlayDot:
                    return OverlaySheetItem.DefaultSize;
                case SheetItemType.OverlayDensity:
                    return OverlaySheetItem.DefaultSize;
                case SheetItemType.Information:
                    return InformationSheetItem.DefaultSize;
                case SheetItemType.InformationEx:
                    return InformationSheetItem.DefaultSize;
                case SheetItemType.Statistics:
                    return StatisticsSheetItem.DefaultSize;
                case SheetItemType.Image:
                    return ImageSheetItem.DefaultSize;
                case SheetItemType.Text:
                    return TextSheetItem.DefaultSize;
                case SheetItemType.DateTime:
                    // The date-time and signature sizes are estimated from a freshly built
                    // DateTimeSheetItem with default settings, not read from a constant.
                    return DateTimeFormatUtilities.EstimateSize(new DateTimeSheetItem());
                case SheetItemType.Signature:
                    return DateTimeFormatUtilities.EstimateSize(new DateTimeSheetItem());
                case SheetItemType.QcSignature:
                    // The QC signature uses the text item's QcSignSize, not the date-time estimate
                    // used by Signature.
                    return TextSheetItem.QcSignSize;
                // A new PageNumberSheetItem with default settings is built on each call and
                // measured, so this size follows that item's defaults rather than a stored
                // constant.
                case SheetItemType.PageNumber:
                    return PageNumberFormatUtilities.EstimateSize(new PageNumberSheetItem());
                // Comparison takes its size from CorrelationSheetItem.
                case SheetItemType.Comparison:
                    return CorrelationSheetItem.DefaultSize;
                case SheetItemType.CytoSettings:
                    return CytoSettingsSheetItem.DefaultSize;
                case SheetItemType.CellCycle:
                    return CellCyclePlotSheetItem.DefaultSize;
                // LeveyJenning takes its size from QCSheetItem.
                case SheetItemType.LeveyJenning:
                    return QCSheetItem.DefaultSize;
                // Any value without a case, including an integer cast to the enum that matches no
                // named member, gets the scatter plot size.
                default:
                    return ScatterPlotSheetItem.DefaultSize;
            }
        }

        /// <summary>
        /// Gives the starting data set index for a new item of each type. Data-bound plots and
        /// tables start at 0, and overlays, free-standing items and some analysis items get
        /// int.MaxValue.
        /// </summary>
        public static int DefaultDataSetIndex(this SheetItemType value)
        {
            // Each listed type returns either 0 or int.MaxValue and nothing else, so callers only
            // need to tell these two values apart.
            switch (value)
            {
                case SheetItemType.Histogram:
                    return 0;
                case SheetItemType.Dot:
                    return 0;
                case SheetItemType.Density:
                    return 0;
                case SheetItemType.Contour:
                    return 0;
                case SheetItemType.Tree:
                    return 0;
                case SheetItemType.Radar:
                    return 0;
                case SheetItemType.OverlayHistogram:
                    // int.MaxValue is a marker value and not a real index, so callers must treat
                    // it specially before using it as an index.
                    return int.MaxValue;
                case SheetItemType.OverlayDot:
                    return int.MaxValue;
                case SheetItemType.OverlayDensity:
                    return int.MaxValue;
                // Information, InformationEx and Statistics start at index 0 like the data-bound
                // plots, while the text, image, date-time, signature and page number items get the
                // marker value.
                case SheetItemType.Information:
                    return 0;
                case SheetItemType.InformationEx:
                    return 0;
                case SheetItemType.Statistics:
                    return 0;
                case SheetItemType.Image:
                    return int.MaxValue;
                case SheetItemType.Text:
                    return int.MaxValue;
                case SheetItemType.DateTime:
                    return int.MaxValue;
                case SheetItemType.Signature:
                    return int.MaxValue;
                case SheetItemType.QcSignature:
                    return int.MaxValue;
                case SheetItemType.PageNumber:
                    return int.MaxValue;
                case SheetItemType.Comparison:
                    return int.MaxValue;
                // CytoSettings starts at 0, while Comparison before it and CellCycle after it get
                // int.MaxValue.
                case SheetItemType.CytoSettings:
                    return 0;
                // CellCycle and LeveyJenning both get the marker value rather than index 0.
                case SheetItemType.CellCycle:
                    return int.MaxValue;
                case SheetItemType.LeveyJenning:
                    return int.MaxValue;
                // Unlisted types start at index 0, which matches the data-bound plots rather than
                // the marker value.
                default:
                    return 0;
            }
        }
        /// <summary>
        /// Returns null for unlisted types, so callers must handle null text.
        /// </summary>
        public static string Description(this SheetItemType value)
        {
            // The three overlay types share one overlay text, and Signature and QcSignature share
            // the signature text, so the description alone cannot tell these types apart.
            switch (value)
            {
                case SheetItemType.Histogram: return Properties.Resources.Common_Histogram;
                case SheetItemType.Dot: return Properties.Resources.Common_DotPlot;
                case SheetItemType.Density: return Properties.Resources.Common_DensityPlot;
                case SheetItemType.Contour: return Properties.Resources.Common_ContourPlot;
                case SheetItemType.Tree: return Properties.Resources.Common_TreePlot;
                case SheetItemType.Radar: return Properties.Resources.Common_RadarPlot;
                case SheetItemType.OverlayHistogram: return Properties.Resources.Common_OverlayPlot;
                case SheetItemType.OverlayDot: return Properties.Resources.Common_OverlayPlot;
                case SheetItemType.OverlayDensity: return Properties.Resources.Common_OverlayPlot;
                case SheetItemType.Information: return Properties.Resources.Common_InfoItem;
                // InformationEx takes its text from InfoTableRes and not from Resources, unlike
                // the other types.
                case SheetItemType.InformationEx: return InfoTableRes.InfoExPlotTypeDescription;
                case SheetItemType.Statistics: return Properties.Resources.Common_StatsPlot;
                case SheetItemType.Image: return Properties.Resources.Common_ImageItem;
                case SheetItemType.Text: return Properties.Resources.Common_TextItem;
                case SheetItemType.DateTime: return Properties.Resources.Common_DateTimeItem;
                case SheetItemType.Signature: return Properties.Resources.Common_SignatureItem;
                case SheetItemType.QcSignature: return Properties.Resources.Common_SignatureItem;
                case SheetItemType.PageNumber: return Properties.Resources.Common_PageNumberItem;
                case SheetItemType.Comparison: return Properties.Resources.Common_ComparisonPlot;
                case SheetItemType.CytoSettings: return Properties.Resources.Common_CytoSettings;
                case SheetItemType.CellCycle: return Properties.Resources.Common_CellCycle;
                case SheetItemType.LeveyJenning: return Properties.Resources.Common_LeveyJenningsPlot;
                default:
                    return null;
            }
        }
        /// <summary>
        /// Mirrors Description case by case but returns the plural resource, and returns null for
        /// unlisted types in the same way.
        /// </summary>
        public static string PluralDescription(this SheetItemType value)
        {
            switch (value)
            {
                case SheetItemType.Histogram: return Properties.Resources.Common_Histogram_Plural;
                case SheetItemType.Dot: return Properties.Resources.Common_DotPlot_Plural;
                case SheetItemType.Density: return Properties.Resources.Common_DensityPlot_Plural;
                case SheetItemType.Contour: return Properties.Resources.Common_ContourPlot_Plural;
                case SheetItemType.Tree: return Properties.Resources.Common_TreePlot_Plural;
                case SheetItemType.Radar: return Properties.Resources.Common_RadarPlot_Plural;
                case SheetItemType.OverlayHistogram: return Properties.Resources.Common_OverlayPlot_Plural;
                case SheetItemType.OverlayDot: return Properties.Resources.Common_OverlayPlot_Plural;
                case SheetItemType.OverlayDensity: return Properties.Resources.Common_OverlayPlot_Plural;
                case SheetItemType.Information: return Properties.Resources.Common_InfoItem_Plural;
                case SheetItemType.InformationEx: return InfoTableRes.InfoExPlotTypeDescription_Plural;
                case SheetItemType.Statistics: return Properties.Resources.Common_StatsPlot_Plural;
                case SheetItemType.Image: return Properties.Resources.Common_ImageItem_Plural;
                case SheetItemType.Text: return Properties.Resources.Common_TextItem_Plural;
                case SheetItemType.DateTime: return Properties.Resources.Common_DateTimeItem_Plural;
                case SheetItemType.Signature: return Properties.Resources.Common_SignatureItem_Plural;
                case SheetItemType.QcSignature: return Properties.Resources.Common_SignatureItem_Plural;
                case SheetItemType.PageNumber: return Properties.Resources.Common_PageNumberItem_Plural;
                case SheetItemType.Comparison: return Properties.Resources.Common_ComparisonPlot_Plural;
                case SheetItemType.CytoSettings: return Properties.Resources.Common_CytoSettings_Plural;
                // CellCycle uses its singular text here as well.
                case SheetItemType.CellCycle: return Properties.Resources.Common_CellCycle;
                case SheetItemType.LeveyJenning: return Properties.Resources.Common_LeveyJenningsPlot_Plural;
                // Null here, like in Description, lets CountedDescription receive null text for an
                // unlisted type.
                default:
                    return null;
            }
        }
        /// <summary>
        /// Uses the plural text for any count other than 1, including 0 and negative counts; for
        /// example, 0 gives the plural and 1 gives the singular.
        /// </summary>
        public static string CountedDescription(this SheetItemType value, int count)
        {
            // The count fills format argument 0 and the chosen text fills argument 1 of
            // Common_Count_Format. For example, Histogram with count 3 passes 3 and the plural
            // histogram text, and with count 1 it passes 1 and the singular text; for an unlisted
            // type the text is null, which string.Format writes as an empty string.
            return string.Format(
             CultureInfo.CurrentCulture,
             Properties.Resources.Common_Count_Format,
             count,
             count != 1 ? value.PluralDescription() : value.Description());
        }

    }
}
