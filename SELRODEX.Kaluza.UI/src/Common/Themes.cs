/*
 * Switches the application between normal and large font resource dictionaries according to the
 * user setting, and defines the FontTheme attached property that applies a named font style to an
 * element. Setting that property to a FontThemes value looks up a FontTheme resource by key and
 * copies its family, size, weight and style onto the element's TextElement properties, while None
 * clears them. The static constructor sets both dictionaries' sources, publishes the attached
 * property and applies the current setting once.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using SELRODEX.Kaluza.UI.Properties;
using System.Windows.Documents;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// A common class to theme the fonts in the application
    /// </summary>
    public sealed class Themes
    {
        /// <summary>
        /// Each dictionary is kept as a single instance so that UpdateFontTheme can remove exactly
        /// the one it added earlier.
        /// </summary>
        private static ResourceDictionary NormalFonts = new ResourceDictionary();
        private static ResourceDictionary LargeFonts = new ResourceDictionary();

        /// <summary>
        /// Field initializers run before the static constructor body, so FontThemeProperty can be
        /// copied from this object there.
        /// </summary>
        private static readonly FontProperties FontTheme = new FontProperties(
            "FontTheme",
            TextElement.FontFamilyProperty,
            TextElement.FontSizeProperty,
            TextElement.FontWeightProperty,
            TextElement.FontStyleProperty);

        private Themes()
        {
        }

        static Themes()
        {
            NormalFonts.Source = new Uri("pack://application:,,,/Kaluza.UI;component/Common/Resources/NormalFonts.xaml");
            LargeFonts.Source = new Uri("pack://application:,,,/Kaluza.UI;component/Common/Resources/LargeFonts.xaml");

            FontThemeProperty = FontTheme.FontThemeProperty;

            UpdateFontTheme();
        }

        /// <summary>
        /// Updates the fonts gloal theme based to large or normal depending upon the user settings
        /// </summary>
        public static void UpdateFontTheme()
        {
            // Without a running application, as in tests, nothing is merged. The chosen dictionary
            // is added before the other is removed, so the font keys stay defined throughout the
            // switch.
            if (Application.Current == null || Application.Current.Resources == null || Application.Current.Resources.MergedDictionaries == null)
            {
                return;
            }

            if (Settings.Default.User_Options_Display_UseLargeFonts == true)
            {
                Application.Current.Resources.MergedDictionaries.Add(LargeFonts);
                Application.Current.Resources.MergedDictionaries.Remove(NormalFonts);
            }
            else
            {
                Application.Current.Resources.MergedDictionaries.Add(NormalFonts);
                Application.Current.Resources.MergedDictionaries.Remove(LargeFonts);
            }
        }

        /// <summary>
        /// Class for font properties
        /// </summary>
        private class FontProperties
        {
            /// <summary>
            /// Public attached property holding a FontThemes value.
            /// </summary>
            public DependencyProperty FontThemeProperty { get; private set; }
            /// <summary>
            /// Companion attached property holding the resolved FontTheme object; its change
            /// callback is what applies the fonts.
            /// </summary>
            public DependencyProperty FontThemeObjectProperty { get; private set; }

            /// <summary>
            /// Any of the four target properties may be null, which leaves that part of the font
            /// untouched.
            /// </summary>
            public FontProperties(string name, DependencyProperty fontFamily, DependencyProperty fontSize, DependencyProperty fontWeight, DependencyProperty fontStyle)
            {
                FontThemeProperty = DependencyProperty.RegisterAttached(
                    name,
                    typeof(FontThemes),
                    typeof(Themes),
                    new FrameworkPropertyMetadata(
                        FontThemes.None,
                        new PropertyChangedCallback((obj, e) =>
                        {
                            // A named theme becomes a dynamic reference to the resource keyed
                            // FontTheme.<name>, so the companion property follows dictionary
                            // changes such as a switch to large fonts; a value named V uses the
                            // key FontTheme.V.
                            if (e.NewValue == null || (FontThemes)e.NewValue == FontThemes.None)
                            {
                                obj.ClearValue(FontThemeObjectProperty);
                            }
                            else
                            {
                                obj.SetValue(
                                    FontThemeObjectProperty,
                                    new DynamicResourceExtension("FontTheme." + e.NewValue.ToString()).ProvideValue(null));
                            }
                        })));

                FontThemeObjectProperty = DependencyProperty.RegisterAttached(
                    name + "Object",
                    typeof(FontTheme),
                    typeof(FontProperties),
                    new FrameworkPropertyMetadata(
                        null,
                        new PropertyChangedCallback((obj, e) =>
                        {
                            // A null object clears the targeted font properties back to inherited
                            // or styled values; otherwise each targeted property is set from the
                            // FontTheme.
                            if (e.NewValue == null)
                            {
                                if (fontFamily != null)
                                {
                                    obj.ClearValue(fontFamily);
                                }

                                if (fontSize != null)
                                {
                                    obj.ClearValue(fontSize);
                                }

                                if (fontWeight != null)
                                {
                                    obj.ClearValue(fontWeight);
                                }

                                if (fontStyle != null)
                                {
                                    obj.ClearValue(fontStyle);
                                }
                            }
                            else
                            {
                                FontTheme font = (FontTheme)e.NewValue;

                                if (fontFamily != null)
                                {
                                    obj.SetValue(fontFamily, font.FontFamily);
                                }

                                if (fontSize != null)
                                {
                                    obj.SetValue(fontSize, font.FontSize);
                                }

                                if (fontWeight != null)
                                {
                                    obj.SetValue(fontWeight, font.FontWeight);
                                }

                                if (fontStyle != null)
                                {
                                    obj.SetValue(fontStyle, font.FontStyle);
                                }
                            }
                        })));
            }
        }

        /// <summary>
        /// Sets the theme to apply on an object
        /// </summary>
        /// <param name="obj">The object to theme</param>
        /// <param name="value">Theme to set on the object</param>
        public static void SetFontTheme(DependencyObject obj, FontThemes value)
        {
            obj.SetValue(FontTheme.FontThemeProperty, value);
        }

        /// <summary>
        /// Gets the theme on an object
        /// </summary>
        /// <param name="obj">The object to theme</param>
        /// <returns>The theme on the object</returns>
        public static FontThemes GetFontTheme(DependencyObject obj)
        {
            return (FontThemes)obj.GetValue(FontTheme.FontThemeProperty);
        }

        /// <summary>
        /// Gets the theme
        /// </summary>
        /// <param name="value">The current theme</param>
        /// <returns>The current FontTheme object</returns>
        public static FontTheme FindFontTheme(FontThemes value)
        {
            // Resolves the theme directly from application resources without an element, and needs
            // Application.Current. Returns null when the resource is not a FontTheme; FindResource
            // throws when the key is missing.
            return Application.Current.FindResource("FontTheme." + value.ToString()) as FontTheme;
        }

        /// <summary>
        /// Gets the font theme property
        /// </summary>
        public static DependencyProperty FontThemeProperty
        {
            get;
            private set;
        }
    }
}
