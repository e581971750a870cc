namespace SELRODEX.Kaluza.UI.Common
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Resources;

    /// <summary>
    /// Provides helpers to locate named elements.
    /// </summary>
    public static class NamedElementUtilities
    {
        /// <summary>
        /// Finds a named element of type T at runtime.
        /// </summary>
        /// <typeparam name="T">The type of element to look for.</typeparam>
        /// <param name="obj">This FrameworkElement.</param>
        /// <param name="elementName">The element name to look for.</param>
        /// <returns>An element of type T.</returns>
        public static T FindName<T>(FrameworkElement obj, string elementName)
            where T : DependencyObject
        {
            // Returns null when the name is missing or the element is not a T.
            return obj.FindName(elementName) as T;
        }

        /// <summary>
        /// Finds a named element of type T at runtime.
        /// </summary>
        /// <typeparam name="T">The type of element to look for.</typeparam>
        /// <param name="obj">The FrameworkTemplate.</param>
        /// <param name="elementName">The element name to look for.</param>
        /// <param name="templatedParent">The namescope to use.</param>
        /// <returns>An element of type T.</returns>
        public static T FindName<T>(FrameworkTemplate obj, string elementName, FrameworkElement templatedParent)
            where T : DependencyObject
        {
            // The templated parent supplies the name scope where the template's parts were
            // created.
            return obj.FindName(elementName, templatedParent) as T;
        }
    }
}
