using System;
using System.Collections.Generic;
using System.Linq;

namespace SELRODEX.Kaluza.Core {
	/// <summary>
	/// Generic extension methods.
	/// </summary>
	public static class Extensions {
		#region Static methods
		/// <summary>
		/// Searches for an element that matches the conditions defined by the
		/// specified predicate, and returns the zero-based index of the first
		/// occurrence within the entire <see cref="System.Collections.Generic.IEnumerable&lt;T&gt;" />.
		/// </summary>
		/// <typeparam name="TSource">The type of the items being enumerated.</typeparam>
		/// <param name="source">The enumerable to search.</param>
		/// <param name="predicate">
		/// The predicate that defines whether the element matches or not.
		/// </param>
		/// <returns>The index of the first match, or <c>-1</c> if no match exists.</returns>
		/// <exception cref="System.ArgumentNullException"><para>The value of <paramref name="source"/> cannot be <c>null</c>.</para>
		/// <para>The value of <paramref name="predicate"/> cannot be <c>null</c>.</para></exception>
		public static int FirstIndex<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate) {
			if(source == null) {
				throw new ArgumentNullException(nameof(source));
			}
			if (predicate == null) {
				throw new ArgumentNullException(nameof(predicate));
			}
			int index = 0;
			foreach (var item in source) {
				if(predicate(item)) {
					return index;
				}
				++index;
			}
			return -1;
		}

		/// <summary>
		/// Tests if two enumerables contain the same items. The order of items is not important.
		/// </summary>
		/// <typeparam name="T">The type of the items being enumerated.</typeparam>
		/// <param name="a">The first enumerable.</param>
		/// <param name="b">The second enumerable.</param>
		/// <param name="itemEquals">The function that decides whether two items are equal.</param>
		/// <returns><c>true</c> if <paramref name="a"/> and <paramref name="b"/> are equal or both <c>null</c>.</returns>
		public static bool SetEquals<T>(this IEnumerable<T> a, IEnumerable<T> b, Func<T, T, bool> itemEquals) {
			if(a == null && b == null) {
				return true;
			}
			if(a == null || b == null) {
				return false;
			}
			// Count() enumerates both sequences, and the loops below enumerate them again, so lazy
			// sources run several times. The check is O(n·m).
			if(a.Count() != b.Count()) {
				return false;
			}
			// Matching is checked in both directions without counting, so duplicates are not
			// tallied: {x,x,y} and {x,y,y} compare equal.
			foreach(var aItem in a) {
				if(!b.Any(bItem => itemEquals(aItem, bItem))) {
					return false;
				}
			}
			foreach(var bItem in b) {
				if(!a.Any(aItem => itemEquals(aItem, bItem))) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Given a specific value selector, returns true only when all the values of the enumerable are the same.
		/// </summary>
		/// <typeparam name="TSource">The type of the elements of source</typeparam>
		/// <typeparam name="TValue">The type of the value returned by function represented by value selector.</typeparam>
		/// <param name="source">A sequence of values to test for their similarity.</param>
		/// <param name="valueSelector">A transform function to apply to each element.</param>
		/// <returns><see langword="true" /> when all the specified values in the enumerable are the same; otherwise, <see langword="false" />.</returns>
		public static bool Uniform<TSource, TValue>(this IEnumerable<TSource> source, Func<TSource, TValue> valueSelector) {
			var firstItem = source.FirstOrDefault();
			// An empty source, or a first element that is null (or default for value types),
			// returns true without testing the other elements.
			if(firstItem == null) {
				return true;
			}
			var firstValue = valueSelector(firstItem);
			return source.All(item => {
				// An item whose selected value is null never matches, even when the first value is
				// also null.
				return valueSelector(item)?.Equals(firstValue) ?? false;
			});
		}
		#endregion

		#region String methods
		/// <summary>
		/// The value as a cell of a CSV export, as <see cref="CsvFormatter.FormatExportString"/> makes it.
		/// </summary>
		public static string FormatExportString(this string value, bool wrapQuotes) {
			return CsvFormatter.FormatExportString(value, wrapQuotes);
		}
		#endregion

		#region List methods
		/// <summary>
		/// Returns a new list of items sorted by their hash codes.
		/// </summary>
		/// <typeparam name="T">The type of the items.</typeparam>
		/// <param name="originalList">The list to copy and sort.</param>
		/// <returns>A list of items which are sorted by their hash codes.</returns>
		public static List<T> SortedByHashCode<T>(this List<T> originalList) {
			// The copy is shallow; the original list is left unsorted. Equal hash codes are left
			// in no guaranteed order, because List.Sort is not stable, and a null item throws.
			var newList = new List<T>(originalList);
			newList.Sort((a, b) => {
				return a.GetHashCode().CompareTo(b.GetHashCode());
			});
			return newList;
		}
		#endregion
	}
}
