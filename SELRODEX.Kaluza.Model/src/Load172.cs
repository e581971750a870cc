/*
 * Loads an overlay sheet item by reading its child elements in a fixed order. The markers, layers
 * and statistics are handed to their own readers.
 */
using System;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
    internal class Load172 : Load173
    {
        protected override void OverlaySheetItem(String tag, Object value)
        {
            OverlaySheetItem Value = (OverlaySheetItem)((SheetItemNode)value).Item;
            Struct(tag, delegate
            {
                BooleanA("IsSelected", Value);
                Int("Layer", Value);
                PointM("Location", Value);
                Int("Page", Value);
                SizeM("Size", Value);
                Value.Title = FormattedFormula("Title");
                Byte("Alpha", Value);
                Annotations("Annotations", Value);
                Boolean("ComputeYAxisMaximum", Value);
                Markers("Markers", Value);
                OverlayLayers("OverlayLayers", Value);
                Boolean("ShowGrid", Value);
                Boolean("ShowLegend", Value);
                Boolean("ShowStatistics", Value);
                Boolean("ShowTickMarks", Value);
                Boolean("ShowYAxisLabel", Value);
                PopulationStatistics("Statistics", Value);
                ScaleStatistics("TransformationStatistics", "ScaleStatistics", Value);
                Double("YAxisMaximum", Value);
                Double("YAxisMinimum", Value);
                Enumeration("YAxisScale", Value);
                // After the elements are read, high contrast is always forced off and each of the
                // three format objects is passed to TextFormat.
                Value.IsHighContrast = false;
                TextFormat(Value.AxisFormat);
                TextFormat(Value.TextFormat);
                TextFormat(Value.TitleFormat);
            });
        }
    }
}
