namespace SELRODEX.Kaluza.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The InformationExUtils class gives static methods for 
    /// InformationEx-based windows (view and viewmodel),
    /// including assay information, sample information, compensation beads, cell standard beads, etc.
    /// </summary>
    public static class InformationExUtils
    {
        /// <summary>
        /// Return true if the left list equals to the right list (count and each element).
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        public static bool CollectionEquals(IReadOnlyList<InformationExColumnDefinition> left, IReadOnlyList<InformationExColumnDefinition> right)
        {
            if (left == null && right == null)
            {
                return true;
            }

            // A null list and an empty list count as equal. This check must come before the
            // general null check, or that case would return false.
            if ((left == null && !right.Any()) || (right == null && !left.Any()))
            {
                return true;
            }

            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return false;
            }

            if (left.Count != right.Count)
            {
                return false;
            }

            for (int i = 0; i < left.Count; i++)
            {
                var itemOne = left[i];
                var itemTwo = right[i];

                // Each element's own Equals decides equality, in positional order. A null element
                // on the left throws NullReferenceException.
                if (!itemOne.Equals(itemTwo))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Deep clone the given collection and return a new list with the contents of the input collection.
        /// </summary>
        /// <param name="original">The original collection.</param>
        /// <returns>The new list.</returns>
        public static List<InformationExColumnDefinition> CloneNewCollection(IReadOnlyList<InformationExColumnDefinition> original)
        {
            var value = new List<InformationExColumnDefinition>();

            if (original != null)
            {
                foreach (var eachItem in original)
                {
                    // Each definition is copied through CloneAs, so later edits to the copy do not
                    // change the original. A null element throws.
                    var newItem = eachItem.CloneAs();
                    value.Add(newItem);
                }
            }

            return value;
        }

        /// <summary>
        /// Return true if the left dictionary equals to the right dictionary (count and each element).
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        public static bool DictionariesEqual(Dictionary<Guid, string> left, Dictionary<Guid, string> right)
        {
            if (left == null && right == null)
            {
                return true;
            }

            // A null dictionary and an empty dictionary count as equal, just as null and empty
            // lists do.
            if ((left == null && !right.Any()) || (right == null && !left.Any()))
            {
                return true;
            }

            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return false;
            }

            if (left.Count != right.Count)
            {
                return false;
            }

            // When the counts are equal, an empty set difference means every key/value pair
            // matches. Except compares KeyValuePair values by key and by ordinal string value, and
            // the equal counts rule out a smaller left dictionary passing as a subset.
            var difference = left.Except(right);
            return !difference.Any();
        }

        /// <summary>
        /// Return true if the left list equals to the right list (count and each element).
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        public static bool CollectionEquals(IReadOnlyList<Dictionary<Guid, string>> left, IReadOnlyList<Dictionary<Guid, string>> right)
        {
            if (left == null && right == null)
            {
                return true;
            }

            // A null list and an empty list count as equal. A null entry inside the lists is
            // handled by DictionariesEqual.
            if ((left == null && !right.Any()) || (right == null && !left.Any()))
            {
                return true;
            }

            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
            {
                return false;
            }

            if (left.Count != right.Count)
            {
                return false;
            }

            for (int i = 0; i < left.Count; i++)
            {
                var itemOne = left[i];
                var itemTwo = right[i];
                bool value = DictionariesEqual(itemOne, itemTwo);

                if (!value)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Deep clone the given collection and return a new list with the contents of the input collection.
        /// </summary>
        /// <param name="original">The original collection.</param>
        /// <returns>The new list.</returns>
        public static List<Dictionary<Guid, string>> CloneNewCollection(IReadOnlyList<Dictionary<Guid, string>> original)
        {
            var value = new List<Dictionary<Guid, string>>();

            if (original != null)
            {
                foreach (var eachItem in original)
                {
                    // A new dictionary is made per row, and string values can be shared because
                    // they are immutable. A null row makes this constructor throw
                    // ArgumentNullException.
                    var newItem = new Dictionary<Guid, string>(eachItem);
                    value.Add(newItem);
                }
            }

            return value;
        }

        /// <summary>
        /// Move an element from the old index to the new index in a list.
        /// </summary>
        /// <typeparam name="T">The type of the element.</typeparam>
        /// <param name="dataList">The data list.</param>
        /// <param name="oldIndex">The old index.</param>
        /// <param name="newIndex">The new index.</param>
        /// <exception cref="System.ArgumentException">The data list is null or does not contain any elements.</exception>
        public static void Move<T>(List<T> dataList, int oldIndex, int newIndex)
        {
            // Equal indices return before validation, so a null list with equal indices does not
            // throw.
            if (oldIndex == newIndex)
            {
                return;
            }

            if ((dataList == null) || !dataList.Any())
            {
                throw new ArgumentException("The data list is null or does not contain any elements.");
            }

            var dataListSize = dataList.Count;

            if ((oldIndex >= dataListSize) || (newIndex >= dataListSize) || (oldIndex < 0) || (newIndex < 0))
            {
                throw new ArgumentException("The old index or new index is out of the range.");
            }

            // RemoveAt followed by Insert puts the element at exactly newIndex in the final list,
            // whether it moves up or down. For example, in [a,b,c,d], Move(0,2) gives [b,c,a,d].
            var element = dataList[oldIndex];
            dataList.RemoveAt(oldIndex);
            dataList.Insert(newIndex, element);
        }

        /// <summary>
        /// Move the selected rows (e.g. columns, decks, events, well groups) in data list up.
        /// </summary>
        /// <typeparam name="T">The type of the element.</typeparam>
        /// <param name="highlightedRowsIndexList">The highlighted rows index list.</param>
        /// <param name="dataList">The data list.</param>
        public static void MoveSelectedRowsUp<T>(IReadOnlyList<int> highlightedRowsIndexList, List<T> dataList)
        {
            var minIndex = highlightedRowsIndexList.Min();

            // If the first row is already selected, the whole block stays where it is, so the
            // selection keeps its shape.
            if (minIndex == 0)
            {
                return;
            }

            // Rows are moved in ascending order, so each row moves into the slot just left by a
            // row that has already moved or by an unselected row. With an unsorted list, a later
            // move could push an earlier one back down.
            foreach (var oldIndex in highlightedRowsIndexList)
            {
                var newIndex = oldIndex - 1;
                Move(dataList, oldIndex, newIndex);
            }
        }

        /// <summary>
        /// Move the selected rows (e.g. columns, decks, events, well groups) in data list to the top row.
        /// </summary>
        /// <typeparam name="T">The type of the element.</typeparam>
        /// <param name="highlightedRowsIndexList">The highlighted rows index list.</param>
        /// <param name="dataList">The data list.</param>
        public static void MoveSelectedRowsToTop<T>(IReadOnlyList<int> highlightedRowsIndexList, List<T> dataList)
        {
            var minIndex = highlightedRowsIndexList.Min();

            if (minIndex == 0)
            {
                return;
            }

            var count = highlightedRowsIndexList.Count;

            // The i-th selected row goes to position i. For example, with rows 2 and 4 selected,
            // row 2 moves to 0, which shifts nothing below it, and row 4 moves to 1. This only
            // holds when the list is sorted ascending, because moving a lower index to the top
            // shifts every row above it down by one.
            for (int i = 0; i < count; i++)
            {
                var oldIndex = highlightedRowsIndexList[i];
                var newIndex = i;
                Move(dataList, oldIndex, newIndex);
            }
        }

        /// <summary>
        /// Move the selected rows (e.g. columns, decks, events, well groups) in data list down.
        /// </summary>
        /// <typeparam name="T">The type of the element.</typeparam>
        /// <param name="highlightedRowsIndexList">The highlighted rows index list.</param>
        /// <param name="dataList">The data list.</param>
        public static void MoveSelectedRowsDown<T>(IReadOnlyList<int> highlightedRowsIndexList, List<T> dataList)
        {
            var dataListCount = dataList.Count;
            var maxIndex = highlightedRowsIndexList.Max();

            // If the last row is already selected, nothing moves.
            if (maxIndex == dataListCount - 1)
            {
                return;
            }

            // Rows are moved from the last selected to the first. Moving a lower row down first
            // would take the slot that the row above it is about to move into. This relies on the
            // index list being sorted ascending.
            for (int i = highlightedRowsIndexList.Count - 1; i >= 0; i--)
            {
                var oldIndex = highlightedRowsIndexList[i];
                var newIndex = oldIndex + 1;
                Move(dataList, oldIndex, newIndex);
            }
        }

        /// <summary>
        /// Move the selected rows (e.g. columns, decks, events, well groups) in data list to the bottom row.
        /// </summary>
        /// <typeparam name="T">The type of the element.</typeparam>
        /// <param name="highlightedRowsIndexList">The highlighted rows index list.</param>
        /// <param name="dataList">The data list.</param>
        public static void MoveSelectedRowsToBottom<T>(IReadOnlyList<int> highlightedRowsIndexList, List<T> dataList)
        {
            var dataListCount = dataList.Count;
            var maxIndex = highlightedRowsIndexList.Max();

            if (maxIndex == dataListCount - 1)
            {
                return;
            }

            var tempList = new List<T>();

            // Indices are removed from highest to lowest so each removal leaves the positions of
            // the lower selected rows unchanged. This assumes the list is sorted ascending.
            // Inserting each element at the front of tempList restores the original relative
            // order; for example, with rows 1 and 3 of five selected, rows 3 and then 1 are
            // removed and tempList ends as [row1, row3].
            foreach (var oldIndex in highlightedRowsIndexList.Reverse())
            {
                var element = dataList[oldIndex];
                dataList.RemoveAt(oldIndex);
                tempList.Insert(0, element);
            }

            dataList.AddRange(tempList);
        }

        /// <summary>
        /// Deletes the selected rows.
        /// </summary>
        /// <typeparam name="T">The type of the element.</typeparam>
        /// <param name="highlightedRowsIndexList">The selected rows' index list.</param>
        /// <param name="dataList">The data list.</param>
        public static void DeleteSelectedRows<T>(IReadOnlyList<int> highlightedRowsIndexList, List<T> dataList)
        {
            // Min and Max on an empty index list throw InvalidOperationException, so every caller
            // of these row helpers must pass at least one index. Only the upper bound is checked
            // here; a negative index fails inside RemoveAt.
            var maxRowIndex = highlightedRowsIndexList.Max();

            if (maxRowIndex >= dataList.Count)
            {
                throw new ArgumentException(string.Format("The row index '{0}' is out of range (0 - {1}).", maxRowIndex, dataList.Count - 1));
            }

            // Deletion goes from the highest index to the lowest so that earlier removals do not
            // shift the indices still waiting to be removed. The index list must be sorted
            // ascending and free of duplicates, or the wrong rows are removed.
            foreach (var rowIndex in highlightedRowsIndexList.Reverse())
            {
                dataList.RemoveAt(rowIndex);
            }
        }

        /// <summary>
        /// Pastes (appends) selected rows.
        /// </summary>
        /// <param name="highlightedRowsIndexList">The highlighted rows index list.</param>
        /// <param name="dataList">The data list.</param>
        public static void PasteSelectedRows(IReadOnlyList<int> highlightedRowsIndexList, List<Dictionary<Guid, string>> dataList)
        {
            var maxRowIndex = highlightedRowsIndexList.Max();

            if (maxRowIndex >= dataList.Count)
            {
                throw new ArgumentException(string.Format("The row index '{0}' is out of range (0 - {1}).", maxRowIndex, dataList.Count - 1));
            }

            var tempList = new List<Dictionary<Guid, string>>();

            // Copies are collected first and appended afterwards, so growing the list does not
            // disturb the indices being read. Each new dictionary is a shallow copy of its row,
            // which is enough because the values are strings.
            foreach (var rowIndex in highlightedRowsIndexList)
            {
                var rowToPaste = dataList[rowIndex];
                var pasteRowValue = new Dictionary<Guid, string>(rowToPaste);
                tempList.Add(pasteRowValue);
            }

            dataList.AddRange(tempList);
        }
    }
}
