/*
 * Reads color and metadata entries. The classifier color and metadata readers are called once per
 * item and return a CollectionItem for the element they recognize, or null when the reader is on
 * something else. ColorBand reads one color and its threshold and appends them to a band list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
    internal class Load167 : Load168
    {
        protected override CollectionItem ClassifierColorsItem(Object user, Object value)
        {
            // Returns null when the current element is not a Color, without consuming it.
            if (Serializer.IsStartElement("Color"))
            {
                IList<ColorPattern> Colors = (IList<ColorPattern>)value;
                ColorPattern Color = new ColorPattern();
                // Enum.Parse is case-sensitive and throws on an unknown pattern name, and
                // Int32.Parse with the invariant culture throws on non-integer text.
                Color.Color = Int32.Parse(Serializer.GetAttribute("Color"), CultureInfo.InvariantCulture);
                Color.Pattern = (Pattern)Enum.Parse(typeof(Pattern), Serializer.GetAttribute("Pattern"));
                Colors.Add(Color);
                return new CollectionItem("Color", Color, Empty);
            }
            return null;
        }

        protected override void ColorBand(String tag, Object user, CollectionItem item)
        {
            ColorBandList Colors = (ColorBandList)item.Value;
            ColorPattern Color = new ColorPattern();
            Color.Color = Int32.Parse(Serializer.GetAttribute("Color"), CultureInfo.InvariantCulture);
            Color.Pattern = (Pattern)Enum.Parse(typeof(Pattern), Serializer.GetAttribute("Pattern"));
            // The attributes belong to the Color start tag, so they are read before the reader
            // moves past it.
            Serializer.ReadStartElement("Color");
            ColorBand ColorBand = new ColorBand();
            ColorBand.Color = Color;
            // Threshold is read after the Color element, so the file must keep that order.
            ColorBand.Threshold = Int32.Parse(LoadString("Threshold"), CultureInfo.InvariantCulture);
            Colors.Add(ColorBand);
        }

        protected override CollectionItem MetadataItem(Object user, Object value)
        {
            CollectionItem Item = null;
            // Both the key and the value come from attributes of the Entry element.
            if (Serializer.IsStartElement("Entry"))
            {
                MetadataCollection Metadata = (MetadataCollection)value;
                String Key = Serializer.GetAttribute("Key");
                Metadata[Key] = Serializer.GetAttribute("Value");
                Item = new CollectionItem("Entry", value, Empty);
            }
            return Item;
        }
    }
}
