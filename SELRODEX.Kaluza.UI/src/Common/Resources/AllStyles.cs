using System;
using System.Windows;

namespace SELRODEX.Kaluza.UI.Common.Resources
{
    /// <summary>
    /// The program's shared styles, brushes and templates (AllStyles.xaml), and lookups of them
    /// from code.
    /// </summary>
    public static class AllStyles
    {
        private static readonly Uri StylesUri = new Uri("/Kaluza.UI;component/Common/Resources/AllStyles.xaml", UriKind.Relative);

        /// <summary>
        /// Merges the shared dictionary into the given resources once; every window calls this.
        /// </summary>
        public static void LoadApplicationResources(ResourceDictionary resources)
        {
            foreach (ResourceDictionary merged in resources.MergedDictionaries)
            {
                if (merged.Source == StylesUri)
                    return;
            }

            resources.MergedDictionaries.Add(new ResourceDictionary { Source = StylesUri });
        }

        /// <summary>
        /// Looks a resource up in the application's resources; null when it is missing or of
        /// another type.
        /// </summary>
        public static T FindGlobalResource<T>(object key) where T : class
        {
            return Application.Current == null ? null : Application.Current.TryFindResource(key) as T;
        }

        /// <summary>
        /// Looks a resource up from an element outwards to the application; null when it is
        /// missing or of another type.
        /// </summary>
        public static T FindResource<T>(this FrameworkElement element, object key) where T : class
        {
            return element.TryFindResource(key) as T;
        }
    }
}
