/*
 * Loads a radar plot sheet item by reading its child elements in a fixed order inside one Struct
 * call, resolving the input gate once the data set is known.
 */
using System;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
    internal class Load168 : Load169
    {
        protected override void RadarPlotSheetItem(String tag, Object value)
        {
            RadarPlotSheetItem Value = (RadarPlotSheetItem)((SheetItemNode)value).Item;
            Struct(tag, delegate
            {
                BooleanA("IsSelected", Value);
                Int("Layer", Value);
                PointM("Location", Value);
                Int("Page", Value);
                SizeM("Size", Value);
                Value.Title = FormattedFormula("Title");
                Double("AnimationRate", Value);
                Annotations("Annotations", Value);
                RadarPlotAxes("Axes", Value);
                Enumeration("ColorMode", Value);
                DataSetRef("DataSetRef", Value);
                // The gate is kept as a name until element reading ends, because the lookup needs
                // the DataSetRef read just above.
                String InputGateName = StringX("InputGate");
                PointM("Origin", Value);
                Boolean("ShowDataSetNameInTitle", Value);
                Boolean("ShowInputGateNameInTitle", Value);
                Boolean("ShowStatistics", Value);
                Boolean("ShowTransformationDescription", Value);
                Boolean("ShowTransformationName", Value);
                Boolean("ShowTransformationScale", Value);
                PopulationStatistics("Statistics", Value);
                Boolean("UseCustomLabel", Value);
                Double("Zoom", Value);
                // If the InputGate element is absent, the field is left untouched; an unknown name
                // throws NotSupportedException.
                if (InputGateName != null)
                {
                    Value.InputGate = Value.Protocol.Gates.Find(Value.DataSetRef, InputGateName);
                    if (Value.InputGate == null) throw new NotSupportedException("cannot find input gate");
                }
                // High contrast is always reset to false, and the three format objects are passed
                // to TextFormat after all elements have been read.
                Value.IsHighContrast = false;
                TextFormat(Value.AxisFormat);
                TextFormat(Value.TextFormat);
                TextFormat(Value.TitleFormat);
            });
        }
    }
}
