namespace SELRODEX.Kaluza.UI.Common
{
    using System;

    /// <summary>
    /// a pair of objects.
    /// </summary>
    /// <typeparam name="T">The first type.</typeparam>
    /// <typeparam name="R">The second type.</typeparam>
    [Serializable]
    public class Pair<T, R>
    {
        /// <summary>
        /// Creates a pair with first and second elements.
        /// </summary>
        /// <param name="first">The first T.</param>
        /// <param name="second">The second R.</param>
        public Pair(T first, R second)
        {
            // Both members stay mutable after construction.
            First = first;
            Second = second;
        }

        /// <summary>
        /// Gets or sets the first T.
        /// </summary>
        public T First { get; set; }

        /// <summary>
        /// Gets or sets the second R.
        /// </summary>
        public R Second { get; set; }
    }
}
