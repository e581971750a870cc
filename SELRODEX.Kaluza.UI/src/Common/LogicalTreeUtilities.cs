namespace SELRODEX.Kaluza.UI.Common
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Security.Permissions;

    /// <summary>
    /// Provides an abstraction of common logical tree operations for the application.
    /// </summary>
    public static class LogicalTreeUtilities
    {
        /// <summary>
        /// Walks the logical tree invoking the provided delegate on each element.
        /// </summary>
        /// <param name="current">The logical tree to move down.</param>
        /// <param name="action">The delegate to invoke on each element encountered.</param>
        public static void WalkLogicalTree(object current, Action<DependencyObject> action)
        {
            // Non-DependencyObject children, such as plain strings, are skipped with their
            // subtrees.
            DependencyObject dO = current as DependencyObject;
            if (dO != null)
            {
                // Parents are visited before children, depth first.
                action(dO);

                foreach (object child in LogicalTreeHelper.GetChildren(dO))
                {
                    WalkLogicalTree(child, action);
                }
            }
        }


        /// <summary>
        /// Walks the logical tree backwards until reaching a parent accepted by the specified predicate.
        /// </summary>
        /// <param name="obj">The object to start from.</param>
        /// <param name="predicate">The predicate to test.</param>
        /// <returns>Returns the first element accepted by the predicate.</returns>
        public static DependencyObject FindLogicalParent(this DependencyObject obj, Predicate<DependencyObject> predicate)
        {
            // Ends the upward walk at the root, where GetParent returns null.
            if (obj == null)
            {
                return null;
            }
            // The start object itself is tested first, so it can be the result.
            if (predicate(obj))
            {
                return obj;
            }
            return FindLogicalParent(LogicalTreeHelper.GetParent(obj), predicate);
        }

        /// <summary>
        /// Walks the logical tree backwards until reaching a parent of the specified type.
        /// </summary>
        /// <typeparam name="T">The type to look for.</typeparam>
        /// <param name="obj">The object to start from.</param>
        /// <returns>Returns the first element of the sepcified type.</returns>
        public static T FindLogicalParent<T>(this DependencyObject obj) where T : DependencyObject
        {
            // Returns null when no ancestor, including the start object, is of type T.
            return FindLogicalParent(obj, parent => parent is T) as T;
        }
    }

}
