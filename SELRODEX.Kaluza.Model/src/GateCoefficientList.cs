using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace SELRODEX.Kaluza.Model {

   /// <summary>
   /// Represents an ordered group of coefficients "parameterize" a gate to provide more specific information
   /// about the location(s) of its geometric features in its coordinate space.
   /// <para>The exact meaning of the coefficients depends on the type of the owning Gate instance, e.g.,
   /// an ellipse gate has four coefficients defined (i.e., center, radius x, radius y, and angle).
   /// The traditional coefficients are all related to the units of the coordinate space geography 
   /// (i.e., linear, log, or other).</para>
   /// </summary>
   public class GateCoefficientList : IList<Double>, IReadOnlyCollectionSource<Double>, IEquatable<GateCoefficientList> {
      private List<Double> _List;
      private Gate _Owner;
      /// <summary>
      /// Exposed as MaximumCount but not enforced by Add or Insert in this class; callers must
      /// check it themselves.
      /// </summary>
      private const Int32 _MaximumCount = 2;

      /// <summary>
      /// Gets the number of coefficients in  the list.
      /// </summary>
      public Int32 Count { get { return _List.Count; } }
      /// <summary>
      /// Gets a value indicating whether this list is read only. So it always returns False.
      /// </summary>
      public Boolean IsReadOnly { get { return false; } }
      /// <summary>
      /// Gets or sets the coefficient at the specified index. A get operation gets the
      /// coefficient from the list. A set operation sets the coefficient in the list.
      /// </summary>
      /// <param name="index">The zero-based index of the coefficient to get or set.</param>
      /// <returns>The coefficient at the specified index.</returns>
      public Double this[Int32 index] {
         get { return _List[index]; }
         set { 
            if (index < 0 || index >= _List.Count) {
               throw new ArgumentOutOfRangeException("index");
            }
            // Index setting is routed through the owning gate's Constrained, unlike Add, Insert,
            // RemoveAt and Clear, which change the list directly. The bounds check comes first so
            // an invalid index never reaches the gate.
            Constrained(a => a._List[index] = value); 
         }
      }

      /// <summary>
      /// Returns the maximum allowed coefficient count.
      /// </summary>
      public static Int32 MaximumCount { get { return _MaximumCount; } }

      /// <summary>
      /// Gets the gate that owns this list.
      /// </summary>
      public Gate Owner { get { return _Owner; } }

      internal GateCoefficientList(Gate owner) {
         _List = new List<Double>();
         _Owner = owner;
      }

      /// <summary>
      /// Returns a read only wrapper for the gate's coefficient list.
      /// </summary>
      /// <returns>A read only collection of the coefficients.</returns>
      public ReadOnlyCollection<Double> AsReadOnly() {
         return _List.AsReadOnly();
      }

      /// <summary>
      /// Determines whether the specified gate coefficient list is equal to the current gate list.
      /// </summary>
      /// <param name="obj">The object to compare to the current gate coefficient list.</param>
      /// <returns>True if the specified gate coefficient list is equal to the current gate coefficient list;
      /// otherwise, false.</returns>
      public override Boolean Equals(Object obj) {
         return Equals(obj as GateCoefficientList);
      }

      /// <summary>
      /// Determines whether the specified gate coefficient list is equal to the current gate list.
      /// </summary>
      /// <param name="other">The gate coefficient list to compare to the current gate coefficient list.</param>
      /// <returns>True if the specified gate coefficient list is equal to the current gate coefficient list;
      /// otherwise, false.</returns>
      public Boolean Equals(GateCoefficientList other) {
         if (other == null) {
            return false;
         }
         // Exact double comparison in order, so NaN equals NaN (Double.Equals), while 0.0 and -0.0
         // are also equal.
         return _List.SequenceEqual(other._List);
      }

      /// <summary>
      /// Returns an enumerator that iterates through the gate coefficients.
      /// </summary>
      /// <returns>An enumerator for the gate coefficients.</returns>
      public IEnumerator<Double> GetEnumerator() {
         return _List.GetEnumerator();
      }

      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
         return GetEnumerator();
      }

      /// <summary>
      /// Serves as the default hash function. 
      /// Hash functions are guaranteed to be the same for the same values.
      /// </summary>
      /// <returns>The hash code for the current gate coefficient list.</returns>
      public override Int32 GetHashCode() {
         Int32 hash = 0;
         for (Int32 i = 0; i < _List.Count; i++) {
            Int32 next = _List[i].GetHashCode();
            // XOR is best for hashes since it is symmetric and does not clobber high-order bits
            // This hash is also position aware
            hash = hash ^ next >> i % 4;
         }
         return hash;
      }

      /// <summary>
      /// Returns the index of the first occurrence of the specified coefficient in the gate's coefficient list.
      /// </summary>
      /// <param name="item">Returns the index of the first occurrence of this coefficient to find.</param>
      /// <returns>The index of the first occurrence of the specified coefficient to find.</returns>
      public Int32 IndexOf(Double item) {
         // Uses Double.Equals, so searching for NaN finds a stored NaN.
         return _List.IndexOf(item);
      }

      /// <summary>
      /// Inserts the specified coefficient into the gate's coefficient list at the specified index.
      /// </summary>
      /// <param name="index">The zero-based index at which the specified coefficient should be inserted.</param>
      /// <param name="item">The coefficient to insert into the gate's coefficient list.</param>
      public void Insert(Int32 index, Double item) {
         _List.Insert(index, item);
      }

      /// <summary>
      /// Removes the coefficient at the specified index in the gate's coefficient list.
      /// </summary>
      /// <param name="index">The zero-based index of the gate's coefficient list to remove.</param>
      public void RemoveAt(Int32 index) {
         _List.RemoveAt(index);
      }

      /// <summary>
      /// Adds a coefficient to the end of the gate's coefficient list.
      /// </summary>
      /// <param name="item">The coefficient to add to the end of the gate's coefficient list.</param>
      public void Add(Double item) {
         _List.Add(item);
      }

      /// <summary>
      /// Removes all the coefficients from the gate's coefficient list.
      /// </summary>
      public void Clear() {
         _List.Clear();
      }

      /// <summary>
      /// Determines whether the gate's coefficient list contains the specified coefficient.
      /// </summary>
      /// <param name="item">The coefficient to look for in the gate's coefficient list.</param>
      /// <returns>True if the gate's coefficient list contains the specified coefficient; otherwise, false.</returns>
      public Boolean Contains(Double item) {
         return _List.Contains(item);
      }

      /// <summary>
      /// Copies the coefficients of the gate's coefficient list to a one-dimensional array,
      /// starting at the specified index of the target array.
      /// </summary>
      /// <param name="array">The one-dimensional array that is the destination of the coefficients copied from
      /// the gate's coefficient list.</param>
      /// <param name="arrayIndex">The zero-based index in the array at which copying begins.</param>
      public void CopyTo(Double[] array, Int32 arrayIndex) {
         _List.CopyTo(array, arrayIndex);
      }

      /// <summary>
      /// Copies the coefficients of the gate's coefficient list to the specified gate's coefficient list.
      /// </summary>
      /// <param name="other">The gate's coefficient list where coefficients should be copied to.</param>
      /// <exception cref="ArgumentNullException">Thrown if the specified gate's list is null.</exception>
      public void CopyTo(GateCoefficientList other) {
         if (other == null) {
            throw new ArgumentNullException("other");
         }
         // The target is replaced wholesale, not merged, and bypasses the target gate's
         // Constrained path.
         other._List.Clear();
         other._List.AddRange(_List);
      }

      /// <summary>
      /// Removes the first occurrence of the specified coefficient from the gate's coefficient list.
      /// </summary>
      /// <param name="item">The coefficient to remove from the gate's coefficient list.</param>
      /// <returns>True if item was successfully removed from the gate's coefficient list; otherwise, false.
      /// This method also returns false if item is not found in the gate's coefficient list.</returns>
      public Boolean Remove(Double item) {
         return _List.Remove(item);
      }

      /// <summary>
      /// Returns a string representation of this object's state. This method is used by the debugger.
      /// </summary>
      /// <returns>A string representation of this object's state.</returns>
      public override String ToString() {
         StringBuilder result = new StringBuilder();
         result.Append("Count = ");
         result.Append(_List.Count);
         return result.ToString();
      }

      private void Constrained(Action<GateCoefficientList> action) {
         // The action is applied to the list the gate passes in (a.Coefficients), not necessarily
         // this instance, so the gate decides which list is changed.
         _Owner.Constrained(a => action(a.Coefficients));
      }
   }
}
