/*
 * Supplies default brushes for plot drawing: fixed named WPF colors, system-theme brushes looked
 * up through PlotUtilities, and a few custom colors. The custom colors are built on first read,
 * frozen when possible and kept in static fields, so later reads return the same instance.
 * DefaultThumbFill is the exception: it builds a new frozen brush on every read.
 */
namespace SELRODEX.Kaluza.Plot
{
    using System.Windows;
    using System.Windows.Media;

    public static class PlotBrushes
    {
        /// <summary>
        /// Each field is null until its property is first read, and afterwards holds that frozen
        /// brush for the life of the process.
        /// </summary>
        private static Brush _MajorGridStroke;
        private static Brush _MinorGridStroke;

        private static Brush _HighContrastMajorGridStroke;
        private static Brush _HighContrastMinorGridStroke;
        private static Brush _HighContrastOutlineStroke;

        /// <summary>
        /// Alpha-blended label backgrounds, cached the same way as the grid strokes.
        /// </summary>
        private static Brush _DefaultLabelBackground;
        private static Brush _DefaultHighContrastLabelBackground;

        /// <summary>
        /// Named members of Brushes are frozen shared WPF brushes, so they are returned as they
        /// are.
        /// </summary>
        public static Brush DefaultLineStroke
        {
            get { return Brushes.Black; }
        }

        public static Brush DefaultHighContrastLineStroke
        {
            get { return Brushes.White; }
        }

        public static Brush DefaultErrorHighlight
        {
            get { return Brushes.Red; }
        }

        public static Brush DefaultRolloverHighlight
        {
            get { return Brushes.Blue; }
        }

        public static Brush DefaultHistogramFill
        {
            get { return Brushes.LightGray; }
        }

        public static Brush DefaultHandleFill
        {
            get { return Brushes.LightGray; }
        }

        public static Brush DefaultTitleRowFill
        {
            get { return Brushes.LightGray; }
        }

        public static Brush DefaultRowHighlight
        {
            get { return Brushes.Beige; }
        }

        public static Brush WindowText
        {
            // Every read calls GetSystemBrush again, passing both the resource key and the current
            // SystemColors brush; nothing is cached here.
            get { return PlotUtilities.GetSystemBrush(SystemColors.WindowTextBrushKey, SystemColors.WindowTextBrush); }
        }

        public static Brush DefaultHighContrastText
        {
            get { return Brushes.White; }
        }

        public static Brush HighlightText
        {
            get { return PlotUtilities.GetSystemBrush(SystemColors.HighlightTextBrushKey, SystemColors.HighlightTextBrush); }
        }

        public static Brush HighlightBackground
        {
            get { return PlotUtilities.GetSystemBrush(SystemColors.HighlightBrushKey, SystemColors.HighlightBrush); }
        }

        public static Brush WindowBackground
        {
            get { return PlotUtilities.GetSystemBrush(SystemColors.WindowBrushKey, SystemColors.WindowBrush); }
        }

        public static Brush DefaultBorder
        {
            get { return PlotUtilities.GetSystemBrush(SystemColors.ControlDarkDarkBrushKey, SystemColors.ControlDarkDarkBrush); }
        }

        public static Brush DefaultHighContrastBorder
        {
            get { return Brushes.White; }
        }

        public static Brush DefaultOddRowBackground
        {
            get { return PlotUtilities.GetSystemBrush(SystemColors.ControlLightBrushKey, SystemColors.ControlLightBrush); }
        }

        public static Brush DefaultThumbFill
        {
            get
            {
                // Color is a struct, so setting alpha changes only this local copy. An alpha of
                // 165 out of 255 gives about 65% opacity.
                var color = PlotUtilities.GetSystemColor(SystemColors.ControlDarkColorKey, SystemColors.ControlDarkColor);
                color.A = 165;

                // Not cached: each read builds a fresh brush from the current color lookup.
                var thumbFill = new SolidColorBrush(color);

                // Freeze throws on an object that cannot be frozen, so CanFreeze is checked first.
                if (thumbFill.CanFreeze)
                {
                    thumbFill.Freeze();
                }

                return thumbFill;
            }
        }

        public static Brush DefaultLabelBackground
        {
            get
            {
                // Cached after the first read, so unlike DefaultThumbFill, the window color in
                // effect at that first read is used for the rest of the process.
                if (_DefaultLabelBackground == null)
                {
                    var color = PlotUtilities.GetSystemColor(SystemColors.WindowColorKey, SystemColors.WindowColor);
                    color.A = 165;

                    var labelbackground = new SolidColorBrush(color);

                    if (labelbackground.CanFreeze)
                    {
                        labelbackground.Freeze();
                    }

                    _DefaultLabelBackground = labelbackground;
                }

                return _DefaultLabelBackground;
            }
        }

        public static Brush DefaultHighContrastLabelBackground
        {
            get
            {
                if (_DefaultHighContrastLabelBackground == null)
                {
                    // A fixed dark gray with the same 165 alpha as the normal label background.
                    var color = Color.FromRgb(30, 30, 30);
                    color.A = 165;

                    var highContrastLabelBackground = new SolidColorBrush(color);

                    if (highContrastLabelBackground.CanFreeze)
                    {
                        highContrastLabelBackground.Freeze();
                    }

                    _DefaultHighContrastLabelBackground = highContrastLabelBackground;
                }

                return _DefaultHighContrastLabelBackground;
            }
        }

        public static Brush DefaultMajorGridStroke
        {
            get
            {
                if (_MajorGridStroke == null)
                {
                    // The normal minor stroke (240) is closer to white than the major (220). In
                    // the high-contrast pair, minor (65) is closer to black than major (90).
                    var majorGridStroke = new SolidColorBrush(Color.FromRgb(220, 220, 220));

                    if (majorGridStroke.CanFreeze)
                    {
                        majorGridStroke.Freeze();
                    }

                    _MajorGridStroke = majorGridStroke;
                }

                return _MajorGridStroke;
            }
        }

        public static Brush DefaultHighContrastOutlineStroke
        {
            get
            {
                if (_HighContrastOutlineStroke == null)
                {
                    // A near-white outline that, like the other custom brushes, is created once
                    // and frozen.
                    var highContrastOutlineStroke = new SolidColorBrush(Color.FromRgb(230, 230, 230));

                    if (highContrastOutlineStroke.CanFreeze)
                    {
                        highContrastOutlineStroke.Freeze();
                    }

                    _HighContrastOutlineStroke = highContrastOutlineStroke;
                }

                return _HighContrastOutlineStroke;
            }
        }

        public static Brush DefaultHighContrastMajorGridStroke
        {
            get
            {
                if (_HighContrastMajorGridStroke == null)
                {
                    var highContrastMajorGridStroke = new SolidColorBrush(Color.FromRgb(90, 90, 90));

                    if (highContrastMajorGridStroke.CanFreeze)
                    {
                        highContrastMajorGridStroke.Freeze();
                    }

                    _HighContrastMajorGridStroke = highContrastMajorGridStroke;
                }

                return _HighContrastMajorGridStroke;
            }
        }

        public static Brush DefaultHighContrastMinorGridStroke
        {
            get
            {
                if (_HighContrastMinorGridStroke == null)
                {
                    var highContrastMinorGridStroke = new SolidColorBrush(Color.FromRgb(65, 65, 65));

                    if (highContrastMinorGridStroke.CanFreeze)
                    {
                        highContrastMinorGridStroke.Freeze();
                    }

                    _HighContrastMinorGridStroke = highContrastMinorGridStroke;
                }

                return _HighContrastMinorGridStroke;
            }
        }

        public static Brush DefaultMinorGridStroke
        {
            get
            {
                if (_MinorGridStroke == null)
                {
                    var minorGridStroke = new SolidColorBrush(Color.FromRgb(240, 240, 240));

                    if (minorGridStroke.CanFreeze)
                    {
                        minorGridStroke.Freeze();
                    }

                    _MinorGridStroke = minorGridStroke;
                }

                return _MinorGridStroke;
            }
        }

        public static Brush DefaultHierarchyStroke
        {
            get { return Brushes.LightGray; }
        }

        public static Brush DefaultHighContrastBackground
        {
            get { return Brushes.Black; }
        }
    }
}
