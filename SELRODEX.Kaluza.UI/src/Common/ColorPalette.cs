/*
 * Builds the application's fixed colour palettes and turns ColorPattern values into WPF brushes.
 * The static constructor fills a 66-entry solid grid (11 columns by 6 rows: ten hue columns and
 * one grey column) and a 264-entry patterned set made of four such grids. Each solid generation
 * also refills the lists of colours suited to white and black backgrounds. Colours travel as
 * packed ARGB ints; IntToColor and ColorToInt convert them to and from WPF Color, and HLSToRGB
 * produces them from hue, lightness and saturation. The brush builders pick black or white pattern
 * marks from IsDark, and SelectAvailableColorPattern returns the least-used candidate, breaking
 * ties by position in the solid grid.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows;
using SELRODEX.Kaluza.Model;
using Geometry = System.Windows.Media.Geometry;

namespace SELRODEX.Kaluza.UI.Common
{
    public static class ColorPalette
    {
        /// <summary>
        /// Unpacks an int laid out as 0xAARRGGBB: the low byte becomes blue and the top byte alpha,
        /// so 0xFF102030 gives A=255, R=0x10, G=0x20, B=0x30. It reverses ColorToInt, including
        /// negative ints whose alpha is 128 or more.
        /// </summary>
        public static Color IntToColor(int input)
        {
            byte a = (byte)(input & 0x000000FF),
                 b = (byte)((input >> 8) & 0x000000FF),
                 c = (byte)((input >> 16) & 0x000000FF),
                 d = (byte)((input >> 24) & 0x000000FF);
            return Color.FromArgb(d, c, b, a);
        }

        public static int ColorToInt(Color input)
        {
            // Shifting the alpha byte into bit 31 makes any colour with alpha 128 or above a
            // negative int; IntToColor masks each byte back out, so the round trip still holds.
            return (input.A << 24) | (input.R << 16) | (input.G << 8) | input.B;
        }

        /// <summary>
        /// Split the alpha component from a color into a separate byte and set the master color's to fully opaque.  Used for
        /// bindings where we have a separate alpha control in the UI - puts the alpha stuff on a separate byte binding and ensures the color
        /// itself doesn't also have alpha.
        /// </summary>
        /// <param name="input">A color pattern with a full rgba int color.</param>
        /// <returns>A Pair with a ColorPattern with no alpha along with the alpha of the input as a separate byte.</returns>
        public static Pair<ColorPattern?, int> SplitAlpha(ColorPattern? input)
        {
            if (input == null)
            {
                // A null pattern yields a null colour paired with full opacity 255.
                return new Pair<ColorPattern?, int>(null, 255);
            }
            var color = IntToColor(input.Value.Color);
            var alpha = color.A;
            // Color is a struct, so setting A changes only this local copy and not the input.
            color.A = 255;
            // The pattern is carried over unchanged and only the packed colour loses its alpha,
            // e.g. 0x80FF0000 becomes 0xFFFF0000 with alpha 128 returned beside it.
            var retColor = new ColorPattern { Color = ColorToInt(color), Pattern = input.Value.Pattern };
            return new Pair<ColorPattern?, int>(retColor, alpha);
        }

        /// <summary>
        /// Take a color pattern and an alpha and return a new color pattern with the alpha the input alpha
        /// </summary>
        /// <param name="input">A color pattern with rgb but no alpha</param>
        /// <param name="alpha">Alpha in the resolution of a byte</param>
        /// <returns>A new color pattern with the input and alpha merged</returns>
        public static ColorPattern? MergeAlpha(ColorPattern? input, int alpha)
        {
            if (input == null)
            {
                return null;
            }
            var color = IntToColor(input.Value.Color);
            // The cast keeps only the low eight bits, so in an unchecked context an alpha of 256
            // becomes 0 and 300 becomes 44; callers are expected to pass 0 to 255.
            color.A = (byte)alpha;
            return new ColorPattern { Color = ColorToInt(color), Pattern = input.Value.Pattern };
        }
        /// <summary>
        /// Palette grid layout: index = column + 11 * row. Columns 0 to 9 hold the ten root hues
        /// and column 10 holds greys; the rows differ in lightness and saturation.
        /// </summary>
        private const int Columns = 11;
        private const int Rows = 6;

        /// <summary>
        /// _Colors is one 66-entry solid grid; _PatternedColors is four grids back to back in the
        /// order Solid, Circled, Hatched, XHatched, 264 entries in all. The static constructor
        /// fills both.
        /// </summary>
        private static readonly ColorPattern[] _Colors, _PatternedColors;

        /// <summary>
        /// Built lazily by the Sorted properties on first read and reused afterwards.
        /// </summary>
        private static List<ColorPattern> _SortedColors, _SortedPatternedColors;


        /// <summary>
        /// Returns the backing array itself. It is also the reference order used to break ties in
        /// SelectAvailableColorPattern and its first-gate comparer.
        /// </summary>
        public static IList<ColorPattern> Colors { get { return _Colors; } }
        public static IList<ColorPattern> PatternedColors { get { return _PatternedColors; } }

        public static IList<ColorPattern> SortedColors
        {
            get
            {
                // Only the first read sorts; later reads return the same list instance.
                if (_SortedColors == null) {
                    _SortedColors = SortColors(_Colors, 1);
                }
                return _SortedColors;
            }
        }

        public static IList<ColorPattern> SortedPatternedColors
        {
            get
            {
                if (_SortedPatternedColors == null)
                {
                    // Four repeats because the patterned array holds four 66-entry grids, one per
                    // pattern.
                    _SortedPatternedColors = SortColors(_PatternedColors, 4);
                }
                return _SortedPatternedColors;
            }
        }

        /// <summary>
        /// Reorders a grid row by row, lightest first: rows 2, 1, 0, 3, 4, 5 were made at lightness
        /// 0.8, 0.65, 0.5, 0.41, 0.28 and 0.23. Columns keep their order within each row, and each
        /// repeat is handled as a further block of six rows, so the patterned array keeps its
        /// grouping by pattern.
        /// </summary>
        private static List<ColorPattern> SortColors(ColorPattern[] colors, int repeats)
        {
            var order = new[] { 2, 1, 0, 3, 4, 5 };

            var newcolors = new List<ColorPattern>();

            //repeats is different, because the _Colors array has 6 rows and each row contains all the root hues.
            for (var r = 0; r < repeats; r++)
            {
                foreach (var row in order)
                {
                    for (var c = 0; c < Columns; c++)
                    {
                        // Worked index: repeat r=1, row 2, column 3 gives 3 + 11 * (2 + 6 * 1) =
                        // 91, the fourth entry of the third stored row in the second grid.
                        // order.Length serves as the row count here, so it must stay equal to
                        // Rows.
                        newcolors.Add(colors[c + Columns * (row + order.Length * r)]);
                    }
                }
            }
            return newcolors;
        }

        /// <summary>
        /// Ten hues in degrees, one per column 0 to 9. Generate writes each hue into its column of
        /// every row, so more entries would overwrite the grey column or run past the 66-entry
        /// array.
        /// </summary>
        private static List<double> RootHues = new List<double>(new[] { 0d, 120d, 240d, 60d, 288d, 34d, 200d, 80d, 300d, 180d });

        /// <summary>
        /// Fills one 66-entry grid for the given pattern. For each hue it computes six shades with
        /// HLSToRGB, then writes the grey column and one fixed override, and finally wraps every
        /// int in a ColorPattern with the same pattern. useBlackAndWhite only changes the darkest
        /// and lightest greys: pure black and white versus 50,50,50 and 212,208,200. Indices suited
        /// to white and black backgrounds are recorded along the way, but only a Solid call
        /// publishes them.
        /// </summary>
        private static ColorPattern[] Generate(Pattern pattern, bool useBlackAndWhite)
        {
            var colorInts = new int[Columns * Rows];

            // Indices are collected hue by hue, so the resulting background lists run by hue
            // rather than by row.
            var indiciesForWhiteBackground = new List<int>();
            var indiciesForBlackBackground = new List<int>();

            int c;

            for (c = 0; c < RootHues.Count; c++)
            {
                double h = RootHues[c];

                // Row 0 is full saturation at lightness 0.5, e.g. hue 0 gives pure red 255,0,0 and
                // hue 120 pure green.
                colorInts[c] = HLSToRGB(255, h, 0.5, 1);
                // In this row, hues 60 and 80 are left out of the white-background list and hue
                // 240 out of the black one; every other row-0 hue goes into both.
                if (h != 60 && h != 80)
                {
                    indiciesForWhiteBackground.Add(c);
                }
                if (h != 240)
                {
                    indiciesForBlackBackground.Add(c);
                }

                // Rows 5, 4 and 3 are the darker shades, and every one of them goes into the
                // white-background list.
                colorInts[c + 55] = HLSToRGB(255, h, 0.23, 0.8);
                indiciesForWhiteBackground.Add(c + 55);

                colorInts[c + 44] = HLSToRGB(255, h, 0.28, 1);
                indiciesForWhiteBackground.Add(c + 44);

                colorInts[c + 33] = HLSToRGB(255, h, 0.41, 0.8);
                indiciesForWhiteBackground.Add(c + 33);
                // Of row 3, only these five hues are also offered for black backgrounds.
                if (h == 120 || h == 60 || h == 34 || h == 80 || h == 180)
                {
                    indiciesForBlackBackground.Add(c + 33);
                }

                // Rows 1 and 2 are the lighter shades and go into the black-background list only.
                // For hue 0, row 1 works out to 228,103,103.
                colorInts[c + 11] = HLSToRGB(255, h, 0.65, 0.7);
                indiciesForBlackBackground.Add(c + 11);

                colorInts[c + 22] = HLSToRGB(255, h, 0.8, 0.5);
                indiciesForBlackBackground.Add(c + 22);
            }

            // Column 10 is filled with greys running from darkest in row 5 to lightest in row 2,
            // matching the lightness order of the hue rows. None of these indices enters either
            // background list.
            colorInts[65] = ColorToInt(useBlackAndWhite ? Color.FromArgb(255, 0, 0, 0) : Color.FromArgb(255, 50, 50, 50));
            colorInts[54] = ColorToInt(Color.FromArgb(255, 74, 74, 74));
            colorInts[43] = ColorToInt(Color.FromArgb(255, 128, 128, 128));
            colorInts[10] = ColorToInt(Color.FromArgb(255, 160, 160, 164));
            colorInts[21] = ColorToInt(Color.FromArgb(255, 192, 192, 192));
            colorInts[32] = ColorToInt(useBlackAndWhite ? Color.FromArgb(255, 255, 255, 255) : Color.FromArgb(255, 212, 208, 200));
            // Index 29 is row 2, column 7 (hue 80). It is replaced after its index was recorded,
            // so the black-background list receives this fixed colour rather than the computed
            // shade.
            colorInts[29] = ColorToInt(Color.FromArgb(255, 192, 220, 192));

            // Every entry of one grid gets the same pattern.
            var colors = colorInts.Select(C => new ColorPattern { Pattern = pattern, Color = C }).ToArray();

            // Both lists are cleared first, so each Solid call replaces them. The static
            // constructor makes two such calls, and the second one, with useBlackAndWhite false,
            // is the one left. The contents do not depend on that flag, because the grey column is
            // never listed.
            if (pattern == Pattern.Solid)
            {
                // for now these values are computed from the solid colors
                // if there's ever any reason to have intentionally circle or diag
                // line backgrounds that are different from the solid colors,
                // we can make these hard-coded lists instead of computed
                _WhiteBackgroundColors.Clear();
                foreach (var index in indiciesForWhiteBackground)
                {
                    _WhiteBackgroundColors.Add(colors[index]);
                }
                _BlackBackgroundColors.Clear();
                foreach (var index in indiciesForBlackBackground)
                {
                    _BlackBackgroundColors.Add(colors[index]);
                }
            }

            return colors;
        }

        /// <summary>
        /// Field initialisers run before the static constructor body, so this list exists by the
        /// time Generate clears it. It ends with 38 entries: eight of row 0 plus all thirty of rows
        /// 3 to 5.
        /// </summary>
        private static List<ColorPattern> _WhiteBackgroundColors = new List<ColorPattern>();

        public static IEnumerable<ColorPattern> WhiteBackgroundColors
        {
            get
            {
                return _WhiteBackgroundColors;
            }
        }

        /// <summary>
        /// It ends with 34 entries: nine of row 0, five of row 3 and all twenty of rows 1 and 2.
        /// </summary>
        private static List<ColorPattern> _BlackBackgroundColors = new List<ColorPattern>();

        public static IEnumerable<ColorPattern> BlackBackgroundColors
        {
            get
            {
                return _BlackBackgroundColors;
            }
        }

        /// <summary>
        /// Each Generate call runs as its argument is evaluated, in pattern order. ToArray then
        /// copies the four grids into one 264-entry array. The Solid call here rebuilds the
        /// background lists.
        /// </summary>
        private static ColorPattern[] GeneratePatterned()
        {
            IEnumerable<ColorPattern> colors = Generate(Pattern.Solid, false);
            colors = colors.Concat(Generate(Pattern.Circled, false));
            colors = colors.Concat(Generate(Pattern.Hatched, false));
            colors = colors.Concat(Generate(Pattern.XHatched, false));
            return colors.ToArray();
        }


        /// <summary>
        /// _Colors is built first with pure black and white greys. Colors must be filled before any
        /// tie-break in SelectAvailableColorPattern reads it.
        /// </summary>
        static ColorPalette()
        {
            _Colors = Generate(Pattern.Solid, true);
            _PatternedColors = GeneratePatterned();
        }




        /// <summary>
        /// Takes HSL lightness, the mean of the largest and smallest of R, G and B on a 0 to 1
        /// scale, and calls the colour dark at 0.45 or below. Alpha and pattern are ignored. Pure
        /// red gives (1 + 0) / 2 = 0.5, so it is not dark; a row-3 shade made at lightness 0.41 is
        /// dark.
        /// </summary>
        public static bool IsDark(ColorPattern color)
        {
            var c = IntToColor(color.Color);

            var r = ((double)c.R / 255.0);
            var g = ((double)c.G / 255.0);
            var b = ((double)c.B / 255.0);

            var max = Math.Max(r, Math.Max(g, b));
            var min = Math.Min(r, Math.Min(g, b));
            var l = (max + min) / 2;

            // These are the boundaries between what we consider "handleable" for how we choose to draw handles.
            // If you have a colour that falls between .45 and .5, you will have an appearance that probably isn't
            // ideal.  By adjusting these, probably farther down, you'll probably get something in between.  For now
            // we'll just take the chance.
            //
            // We / they care about this because we / they have to choose between greying the drawings or blackening
            // the gates when we / they want to draw.  Ideally you're not going to be able to tell under all the circumstances.
            if (l > .45)
                return false;

            return true;
        }

        /// <summary>
        /// Builds a new, uncached brush on each call. The colour's own alpha is replaced by
        /// opacity, so 0x80FF0000 with the default 255 draws opaque red. Darkness, and with it the
        /// mark colour, is judged on RGB only.
        /// </summary>
        public static Brush BrushFromPatternColorAndAlpha(ColorPattern color, byte opacity = 255)
        {
            Brush brush = null;

            Color clr = IntToColor(color.Color);
            clr.A = opacity;

            bool dark = IsDark(color);

            // Marks on patterned brushes contrast with the base colour: white on dark colours,
            // black on light ones. The Solid case does not use this brush.
            var fillBrush = new SolidColorBrush(dark ? System.Windows.Media.Colors.White : System.Windows.Media.Colors.Black);

            switch (color.Pattern)
            {
                case Pattern.Solid:
                    var solidColorBrush = new SolidColorBrush(clr);
                    // Freeze is guarded by CanFreeze because freezing an object that cannot be
                    // frozen throws.
                    if (solidColorBrush.CanFreeze) solidColorBrush.Freeze();
                    brush = solidColorBrush;

                    break;
                case Pattern.Circled:

                    // Canvas with a background and an ellipse

                    // Background is a rectangle (which will grow to be a grid when converted to a brush
                    // Ellipse is 25% larger than the rectangle

                    var visual = new Canvas();

                    var clr2 = clr;

                    var backgroundRectangle = new System.Windows.Shapes.Rectangle();
                    var backgroundBrush = new SolidColorBrush(clr2);
                    if (backgroundBrush.CanFreeze)
                        backgroundBrush.Freeze();

                    backgroundRectangle.Fill = backgroundBrush;
                    backgroundRectangle.Width = 4;
                    backgroundRectangle.Height = 4;


                    var ellipse = new Path();
                    // The 1 by 1 dot sits in the top-left corner of the 4 by 4 tile. With Viewport
                    // and Viewbox both 4 by 4 in absolute units, the tile is drawn at its own size
                    // and repeats every 4 units.
                    ellipse.Data = new EllipseGeometry(new Rect(0, 0, 1, 1));
                    if (ellipse.Data.CanFreeze)
                        ellipse.Data.Freeze();

                    ellipse.Stroke = fillBrush;
                    ellipse.Fill = fillBrush;
                    ellipse.StrokeEndLineCap = PenLineCap.Round;
                    ellipse.StrokeLineJoin = PenLineJoin.Round;
                    ellipse.StrokeStartLineCap = PenLineCap.Round;
                    ellipse.StrokeThickness = .5;

                    visual.Children.Add(backgroundRectangle);
                    visual.Children.Add(ellipse);

                    var visualBrush = new VisualBrush(visual);
                    visualBrush.TileMode = TileMode.Tile;
                    visualBrush.Viewport = new Rect(0, 0, 4, 4);
                    visualBrush.ViewportUnits = BrushMappingMode.Absolute;
                    visualBrush.Viewbox = new Rect(0, 0, 4, 4);
                    visualBrush.ViewboxUnits = BrushMappingMode.Absolute;

                    if (visualBrush.CanFreeze)
                        visualBrush.Freeze();

                    brush = visualBrush;

                    break;

                case Pattern.Hatched:

                    // Create an X/XX pattern

                    // Canvas with a background rectangle and a line

                    var hatchLine = new Path();
                    var converter = new GeometryConverter();
                    // The line runs corner to corner of the 10 by 10 square. The 6 by 6 Viewbox
                    // below crops the tile to its top-left part, where the line goes from 0,0 to
                    // 6,6, so tiled copies join into continuous diagonal stripes every 6 units.
                    hatchLine.Data = (Geometry)converter.ConvertFromString("M 0,0 L 10,10");
                    if (hatchLine.Data.CanFreeze)
                        hatchLine.Data.Freeze();

                    hatchLine.Stroke = fillBrush;
                    hatchLine.StrokeEndLineCap = PenLineCap.Round;
                    hatchLine.StrokeLineJoin = PenLineJoin.Round;
                    hatchLine.StrokeStartLineCap = PenLineCap.Round;
                    hatchLine.StrokeThickness = .5;


                    var background = new Canvas();

                    var clr1 = clr;

                    var backgroundRectangle2 = new System.Windows.Shapes.Rectangle();
                    var backgroundBrush2 = new SolidColorBrush(clr1);
                    if (backgroundBrush2.CanFreeze)
                        backgroundBrush2.Freeze();

                    backgroundRectangle2.Fill = backgroundBrush2;
                    // The square is larger than the 6 by 6 Viewbox, so the cropped tile is fully
                    // covered by the base colour.
                    backgroundRectangle2.Width = 10;
                    backgroundRectangle2.Height = 10;

                    background.Children.Add(backgroundRectangle2);
                    background.Children.Add(hatchLine);


                    var visualBrush2 = new VisualBrush(background);
                    visualBrush2.TileMode = TileMode.Tile;
                    visualBrush2.Viewport = new Rect(0, 0, 6, 6);
                    visualBrush2.ViewportUnits = BrushMappingMode.Absolute;
                    visualBrush2.Viewbox = new Rect(0, 0, 6, 6);
                    visualBrush2.ViewboxUnits = BrushMappingMode.Absolute;

                    if (visualBrush2.CanFreeze)
                        visualBrush2.Freeze();

                    brush = visualBrush2;

                    break;

                case Pattern.XHatched:

                    // Create an X/XX pattern

                    // Canvas with a background rectangle and a pair of lines

                    var hatchLineA = new Path();
                    var converterA = new GeometryConverter();
                    // Both lines span the 6 by 6 tile diagonal, so each one fits the Viewbox
                    // exactly.
                    hatchLineA.Data = (Geometry)converterA.ConvertFromString("M 0,0 L 6,6");
                    if (hatchLineA.Data.CanFreeze)
                        hatchLineA.Data.Freeze();

                    hatchLineA.Stroke = fillBrush;
                    hatchLineA.StrokeThickness = .5;
                    hatchLineA.StrokeEndLineCap = PenLineCap.Round;
                    hatchLineA.StrokeLineJoin = PenLineJoin.Round;
                    hatchLineA.StrokeStartLineCap = PenLineCap.Round;

                    var hatchLineB = new Path();
                    var converterB = new GeometryConverter();
                    hatchLineB.Data = (Geometry)converterB.ConvertFromString("M 0,0 L 6,6");
                    if (hatchLineB.Data.CanFreeze)
                        hatchLineB.Data.Freeze();

                    hatchLineB.Stroke = fillBrush;
                    // A quarter turn sets the second line across the first, which gives the
                    // crossed marks.
                    hatchLineB.LayoutTransform = new RotateTransform(90, .5, .5);
                    hatchLineB.StrokeEndLineCap = PenLineCap.Round;
                    hatchLineB.StrokeLineJoin = PenLineJoin.Round;
                    hatchLineB.StrokeStartLineCap = PenLineCap.Round;
                    hatchLineB.StrokeThickness = 0.5;


                    var background2 = new Canvas();

                    var clr3 = clr;

                    var backgroundRectangle3 = new System.Windows.Shapes.Rectangle();
                    var backgroundBrush3 = new SolidColorBrush(clr3);
                    if (backgroundBrush3.CanFreeze)
                        backgroundBrush3.Freeze();

                    backgroundRectangle3.Fill = backgroundBrush3;
                    backgroundRectangle3.Width = 10;
                    backgroundRectangle3.Height = 10;

                    background2.Children.Add(backgroundRectangle3);
                    background2.Children.Add(hatchLineA);
                    background2.Children.Add(hatchLineB);


                    var visualBrush3 = new VisualBrush(background2);
                    visualBrush3.TileMode = TileMode.Tile;
                    visualBrush3.Viewport = new Rect(0, 0, 6, 6);
                    visualBrush3.ViewportUnits = BrushMappingMode.Absolute;
                    visualBrush3.Viewbox = new Rect(0, 0, 6, 6);
                    visualBrush3.ViewboxUnits = BrushMappingMode.Absolute;

                    if (visualBrush3.CanFreeze)
                        visualBrush3.Freeze();

                    brush = visualBrush3;

                    break;
                // Any Pattern value outside these four throws NotSupportedException.
                default:
                    throw new NotSupportedException();
            }
            return brush;
        }

        /// <summary>
        /// Cache for BrushFromPatternColor, keyed by ColorPattern equality. Entries are never
        /// removed, so it grows with each distinct colour and pattern requested.
        /// </summary>
        private static Dictionary<ColorPattern, Brush> Brushes = new Dictionary<ColorPattern, Brush>();

        /// <summary>
        /// Builds the same brushes as BrushFromPatternColorAndAlpha, but keeps the colour's own
        /// alpha and caches the result. Repeated calls with an equal ColorPattern return the same
        /// brush instance, and the construction runs only on the first request.
        /// </summary>
        public static Brush BrushFromPatternColor(this ColorPattern color)
        {
            if (!Brushes.ContainsKey(color))
            {
                Color clr = IntToColor(color.Color);
                bool dark = IsDark(color);

                var fillBrush = new SolidColorBrush(dark ? System.Windows.Media.Colors.White : System.Windows.Media.Colors.Black);

                switch (color.Pattern)
                {
                    case Pattern.Solid:
                        var solidColorBrush = new SolidColorBrush(clr);
                        if (solidColorBrush.CanFreeze) solidColorBrush.Freeze();
                        Brushes[color] = solidColorBrush;

                        break;
                    case Pattern.Circled:

                        // Canvas with a background and an ellipse

                        // Background is a rectangle (which will grow to be a grid when converted to a brush
                        // Ellipse is 25% larger than the rectangle

                        var visual = new Canvas();

                        var clr2 = clr;

                        var backgroundRectangle = new System.Windows.Shapes.Rectangle();
                        var backgroundBrush = new SolidColorBrush(clr2);
                        if (backgroundBrush.CanFreeze)
                            backgroundBrush.Freeze();

                        backgroundRectangle.Fill = backgroundBrush;
                        backgroundRectangle.Width = 4;
                        backgroundRectangle.Height = 4;


                        var ellipse = new Path();
                        ellipse.Data = new EllipseGeometry(new Rect(0, 0, 1, 1));
                        if (ellipse.Data.CanFreeze)
                            ellipse.Data.Freeze();

                        ellipse.Stroke = fillBrush;
                        ellipse.Fill = fillBrush;
                        ellipse.StrokeEndLineCap = PenLineCap.Round;
                        ellipse.StrokeLineJoin = PenLineJoin.Round;
                        ellipse.StrokeStartLineCap = PenLineCap.Round;
                        ellipse.StrokeThickness = .5;

                        visual.Children.Add(backgroundRectangle);
                        visual.Children.Add(ellipse);

                        var visualBrush = new VisualBrush(visual);
                        visualBrush.TileMode = TileMode.Tile;
                        visualBrush.Viewport = new Rect(0, 0, 4, 4);
                        visualBrush.ViewportUnits = BrushMappingMode.Absolute;
                        visualBrush.Viewbox = new Rect(0, 0, 4, 4);
                        visualBrush.ViewboxUnits = BrushMappingMode.Absolute;

                        if (visualBrush.CanFreeze)
                            visualBrush.Freeze();

                        Brushes[color] = visualBrush;

                        break;

                    case Pattern.Hatched:

                        // Create an X/XX pattern

                        // Canvas with a background rectangle and a line

                        var hatchLine = new Path();
                        var converter = new GeometryConverter();
                        hatchLine.Data = (Geometry)converter.ConvertFromString("M 0,0 L 10,10");
                        if (hatchLine.Data.CanFreeze)
                            hatchLine.Data.Freeze();

                        hatchLine.Stroke = fillBrush;
                        hatchLine.StrokeEndLineCap = PenLineCap.Round;
                        hatchLine.StrokeLineJoin = PenLineJoin.Round;
                        hatchLine.StrokeStartLineCap = PenLineCap.Round;
                        hatchLine.StrokeThickness = .5;


                        var background = new Canvas();

                        var clr1 = clr;

                        var backgroundRectangle2 = new System.Windows.Shapes.Rectangle();
                        var backgroundBrush2 = new SolidColorBrush(clr1);
                        if (backgroundBrush2.CanFreeze)
                            backgroundBrush2.Freeze();

                        backgroundRectangle2.Fill = backgroundBrush2;
                        backgroundRectangle2.Width = 10;
                        backgroundRectangle2.Height = 10;

                        background.Children.Add(backgroundRectangle2);
                        background.Children.Add(hatchLine);


                        var visualBrush2 = new VisualBrush(background);
                        visualBrush2.TileMode = TileMode.Tile;
                        visualBrush2.Viewport = new Rect(0, 0, 6, 6);
                        visualBrush2.ViewportUnits = BrushMappingMode.Absolute;
                        visualBrush2.Viewbox = new Rect(0, 0, 6, 6);
                        visualBrush2.ViewboxUnits = BrushMappingMode.Absolute;

                        if (visualBrush2.CanFreeze)
                            visualBrush2.Freeze();

                        Brushes[color] = visualBrush2;

                        break;

                    case Pattern.XHatched:

                        // Create an X/XX pattern

                        // Canvas with a background rectangle and a pair of lines

                        var hatchLineA = new Path();
                        var converterA = new GeometryConverter();
                        hatchLineA.Data = (Geometry)converterA.ConvertFromString("M 0,0 L 6,6");
                        if (hatchLineA.Data.CanFreeze)
                            hatchLineA.Data.Freeze();

                        hatchLineA.Stroke = fillBrush;
                        hatchLineA.StrokeThickness = .5;
                        hatchLineA.StrokeEndLineCap = PenLineCap.Round;
                        hatchLineA.StrokeLineJoin = PenLineJoin.Round;
                        hatchLineA.StrokeStartLineCap = PenLineCap.Round;

                        var hatchLineB = new Path();
                        var converterB = new GeometryConverter();
                        hatchLineB.Data = (Geometry)converterB.ConvertFromString("M 0,0 L 6,6");
                        if (hatchLineB.Data.CanFreeze)
                            hatchLineB.Data.Freeze();

                        hatchLineB.Stroke = fillBrush;
                        hatchLineB.LayoutTransform = new RotateTransform(90, .5, .5);
                        hatchLineB.StrokeEndLineCap = PenLineCap.Round;
                        hatchLineB.StrokeLineJoin = PenLineJoin.Round;
                        hatchLineB.StrokeStartLineCap = PenLineCap.Round;
                        hatchLineB.StrokeThickness = 0.5;


                        var background2 = new Canvas();

                        var clr3 = clr;

                        var backgroundRectangle3 = new System.Windows.Shapes.Rectangle();
                        var backgroundBrush3 = new SolidColorBrush(clr3);
                        if (backgroundBrush3.CanFreeze)
                            backgroundBrush3.Freeze();

                        backgroundRectangle3.Fill = backgroundBrush3;
                        backgroundRectangle3.Width = 10;
                        backgroundRectangle3.Height = 10;

                        background2.Children.Add(backgroundRectangle3);
                        background2.Children.Add(hatchLineA);
                        background2.Children.Add(hatchLineB);


                        var visualBrush3 = new VisualBrush(background2);
                        visualBrush3.TileMode = TileMode.Tile;
                        visualBrush3.Viewport = new Rect(0, 0, 6, 6);
                        visualBrush3.ViewportUnits = BrushMappingMode.Absolute;
                        visualBrush3.Viewbox = new Rect(0, 0, 6, 6);
                        visualBrush3.ViewboxUnits = BrushMappingMode.Absolute;

                        if (visualBrush3.CanFreeze)
                            visualBrush3.Freeze();

                        Brushes[color] = visualBrush3;

                        break;
                    default:
                        throw new NotSupportedException();
                }

            }
            // Reached for every supported pattern once the cache holds it; an unsupported pattern
            // throws before anything is stored.
            return Brushes[color];
        }







        #region Color Conversion

        /// <summary>
        /// Maps 0 to 1 onto 0 to 255 and expects d in that range. Math.Round defaults to rounding
        /// halves to even, so 0.5 * 255 = 127.5 gives 128 and 0.65 * 255 = 165.75 gives 166.
        /// </summary>
        private static byte Flatten(double d)
        {
            return (byte)Math.Round(d * 255);
        }

        /// <summary>
        /// Converts a hue in degrees, with lightness and saturation on 0 to 1, into a packed ARGB
        /// int. Zero saturation gives a grey at the given lightness.
        /// </summary>
        private static int HLSToRGB(byte a, double h, double l, double s) /*alpha, hue, lightness, saturation*/
        {
            if (s == 0)
            {
                byte flat = Flatten(l);
                var clr = Color.FromArgb(a, flat, flat, flat);
                return ColorToInt(clr);
            }
            else
            {
                double m2;
                // m2 is the highest channel value and m1 the lowest: for l = 0.5 and s = 1 they
                // are 1 and 0; for l = 0.65 and s = 0.7 they are 0.895 and 0.405.
                if (l <= 0.5) { m2 = l * (1 + s); } else { m2 = l + s - l * s; }
                var m1 = 2 * l - m2;

                // Maps a hue to one channel. The hue is first wrapped into 0 to 360; the value
                // then ramps up over 0 to 60 degrees, holds the top value up to 180, ramps down up
                // to 240, and stays at the bottom value after that.
                Func<double, double> hue2rgb = delegate(double hue)
                {
                    while (hue > 360) { hue -= 360; }
                    while (hue < 0) { hue += 360; }
                    if (hue < 60) { return m1 + (m2 - m1) * hue / 60; }
                    if (hue < 180) { return m2; }
                    if (hue < 240) { return m1 + (m2 - m1) * (240 - hue) / 60; }
                    return m1;
                };

                // Red samples the hue 120 degrees ahead and blue 120 behind. For hue 0 at l 0.5
                // and s 1: red at 120 is 1, green at 0 is 0, and blue at -120 wraps to 240 and is
                // 0, giving 255,0,0.
                return ColorToInt(Color.FromArgb(a, Flatten(hue2rgb(h + 120)), Flatten(hue2rgb(h)), Flatten(hue2rgb(h - 120))));
            }
        }
        #endregion


        /// <summary>
        /// Reads the default gate colour as a packed int. The black-backgrounds option decides
        /// which of the two settings is used, and the settings are read again on each access.
        /// </summary>
        public static int DefaultGateColor
        {
            get
            {
                return Properties.Settings.Default.User_Options_UseBlackBackgrounds ?
                    Properties.Settings.Default.User_Options_DefaultGateColorInBlackBackground :
                    Properties.Settings.Default.User_Options_DefaultGateColorInWhiteBackground;
            }
        }

        /// <summary>
        /// Counts how often each candidate appears in usedColors and returns the least used. Used
        /// entries that are not candidates are ignored. Unavailable entries get int.MaxValue and
        /// are added even when they are not candidates, so they sort last but can still be returned
        /// when nothing else is left. Ties go to the entry earlier in Colors; with UseForFirstGate,
        /// the default gate colour wins ties first.
        /// </summary>
        public static ColorPattern SelectAvailableColorPattern(this IEnumerable<ColorPattern> colors, IEnumerable<ColorPattern> usedColors, IEnumerable<ColorPattern> unavailableColors = null, bool UseForFirstGate = false)
        {
            // Duplicate candidates collapse into one key with count 0.
            var dict = new Dictionary<ColorPattern, int>();
            foreach (var c in colors)
                dict[c] = 0;
            foreach (var c in usedColors)
            {
                if (dict.ContainsKey(c))
                    dict[c]++;
            }
            if (unavailableColors != null)
            {
                foreach (var c in unavailableColors)
                    dict[c] = int.MaxValue;
            }

            // An empty candidate set with no unavailable entries leaves this list empty, and
            // list[0] below then throws.
            var list = dict.ToList();
            if (!UseForFirstGate)
            {
                // Sorts by count, then by index in the solid Colors grid. Entries not in that
                // grid, such as patterned ones, have index -1 and so win ties; List.Sort is not
                // stable, so several such entries may come out in either order. Example:
                // candidates A, B, C with used A, A, B give counts 2, 1, 0, so C is returned.
                list.Sort((a, b) =>
                {
                    if (a.Value == b.Value)
                    {
                        var indexA = Colors.IndexOf(a.Key);
                        return indexA.CompareTo(Colors.IndexOf(b.Key));
                    }
                    else
                    {
                        return a.Value.CompareTo(b.Value);
                    }
                });
            }
            else
            {
                var comparer = new ColorPatternComparerForFirstGate();
                list.Sort(comparer);
            }

            return list[0].Key;
        }
    }

    /// <summary>
    /// Orders candidate counts for the first gate: lower count first. Among equal counts, the
    /// colour whose packed int equals DefaultGateColor comes first, then the one earlier in Colors.
    /// </summary>
    class ColorPatternComparerForFirstGate : IComparer<KeyValuePair<ColorPattern, int>>
    {
        public int Compare(KeyValuePair<ColorPattern, int> a, KeyValuePair<ColorPattern, int> b)
        {
            if (a.Value == b.Value)
            {
                // Matching uses only the packed int, so any pattern of the default colour
                // qualifies; DefaultGateColor is read from settings again on every comparison.
                if (a.Key.Color.Equals(ColorPalette.DefaultGateColor) && !b.Key.Color.Equals(ColorPalette.DefaultGateColor))
                {
                    return -1;
                }

                if (b.Key.Color.Equals(ColorPalette.DefaultGateColor) && !a.Key.Color.Equals(ColorPalette.DefaultGateColor))
                {
                    return 1;
                }

                // Both entries match the default or neither does, so grid order decides, as in the
                // sort used outside the first gate.
                var indexA = ColorPalette.Colors.IndexOf(a.Key);
                return indexA.CompareTo(ColorPalette.Colors.IndexOf(b.Key));
            }
            else
            {
                return a.Value.CompareTo(b.Value);
            }
        }
    }
}
