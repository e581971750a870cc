using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model {
   /// <summary>
   /// Represents an ordered group of "axes" that define the domain of a gate.
   /// <para>The exact meaning of the axes depends on the type of the owning Gate instance.
   /// In general, each gate is defined by a set of axes that are implicitly summed. One axis 
   /// for each display dimension in the subset or tree that contains the gate, e.g., a scatter 
   /// plot gate has two axes defined (i.e., x axis and y axis).
   /// Gates with multiple axes are associated with a "scale" value to specify how to interpret 
   /// the parameter (i.e., whether it should be a linear, log, or other scale).
   ///</para>
   /// </summary>
   public class GateAxisList : IEnumerable<GateAxis>, IReadOnlyCollectionSource<GateAxis>, IEquatable<GateAxisList> {
      private List<GateAxis> _List;
      private Gate _Owner;
      
      /// <summary>
      /// Gets the number of gate axes in the list.
      /// </summary>
      public Int32 Count { get { return _List.Count; } }
      /// <summary>
      /// Gets the specified gate axis from the list.
      /// </summary>
      /// <param name="index">The zero-based index of the gate axis to get.</param>
      /// <returns>The specified gate axis.</returns>
      public GateAxis this[Int32 index] { get { return _List[index]; } }

      /// <summary>
      /// Gets the gate that owns this list.
      /// </summary>
      public Gate Owner { get { return _Owner; } }

      internal Protocol Protocol { get { return _Owner.Protocol; } }
      
      internal GateAxisList(Gate owner) {
         _List = new List<GateAxis>();
         _Owner = owner;
      }

      ///<summary>
      ///Returns the first gate axis defined in this instance that defines the specified measurement
      ///using the specified scale.
      ///</summary>
      ///<param name="measurement">The measurement to search in the groups of axes.</param>
      ///<param name="scale">The measurement's scale.</param>
      ///<returns>The matching gate axis if the specified measurement is a member of the groups of axes
      ///defined in this instance using the specified scale; otherwise, null.</returns>
      public GateAxis Find(Measurement measurement, Scale scale) {
         if (measurement == null) {
            throw new ArgumentNullException("measurement");
         }
         // Matching is by reference equality on the measurement and exact scale. An equal-looking
         // measurement from another protocol will not match here; use the three-argument overload
         // for name-and-type matching.
         return _List.Find(a => (a.Measurement == measurement && a.Scale == scale));
      }
      
      ///<summary>
      ///Returns the first gate axis defined in this instance that defines the specified measurement
      ///using the specified scale.
      ///</summary>
      ///<param name="measurement">The measurement to search in the groups of axes.</param>
      ///<param name="scale">The measurement's scale.</param>
      ///<param name="notLogLogicleSensitive">
      /// If true, then: A Measurement is treated as the same if it is the same type and name.
      /// If true, then: A Scale.Log is treated as the same as a Scale.Logicle.
      /// else, use vanilla .Find() on this method.
      /// 
      /// This flag is actually evaluated at the ProtocolGatesGraph level, but the offending 
      /// .Find() calls can be found here, and a hack-fix at the .Find() level to clean it up 
      /// for now.</param>
      ///<returns>The matching gate axis if the searched for measurement is a member of the groups of axes 
      /// defined in this instance using the specified scale; otherwise, null.</returns>
      public GateAxis Find(Measurement measurement, Scale scale, bool notLogLogicleSensitive) {
         if (measurement == null) {
            throw new ArgumentNullException("measurement");
         }
         // With the flag false this is exactly the two-argument Find, including its reference
         // comparison of measurements.
         if (notLogLogicleSensitive == false) { return Find(measurement, scale); }

         // Use this rare explicit iterator for the new logic.
         GateAxis result = null;
         foreach (var next in _List) {
            // Axes whose measurement is null are skipped rather than compared, so a
            // half-initialised axis never matches.
            if (next.Measurement != null && next.Measurement.NameTypeEquals(measurement)) {
               // A linear request matches only a linear axis. Any other requested scale matches
               // the first Log or Logicle axis, so Log and Logicle are interchangeable here but
               // never match Linear.
               if (scale == Scale.Linear) {
                  if (next.Scale == Scale.Linear) { result = next; break; }
               }
               else {
                  if (next.Scale == Scale.Log || next.Scale == Scale.Logicle) { result = next; break; }
               }
            }
         }
         return result ;
      }

      ///<summary>
      ///Returns a list of gate axes defined in this instance that define the specified measurement
      ///using the specified scale.
      ///</summary>
      ///<param name="measurement">The measurement to search for in the groups of axes.</param>
      ///<param name="scale">The measurement's scale.</param>
      ///<returns>A list of gate axes that define the specified measurement
      ///using the specified scale.</returns>
      public List<GateAxis> FindAll(Measurement measurement, Scale scale) {
         if (measurement == null) {
            throw new ArgumentNullException("measurement");
         }
         // Returns a new list; changing it does not change this gate's axes. An empty list means
         // no match, never null.
         return _List.FindAll(a => (a.Measurement == measurement && a.Scale == scale));
      }
      
      ///<summary>
      ///Adds a new gate axis to the end of the list of gate axes defined in this instance.
      ///</summary>
      ///<returns>A new gate axis added to the list.</returns>
      public GateAxis Add() {
         // The new axis is created with this list as its parent, so axes always belong to the list
         // that made them.
         _List.Add(new GateAxis(this));
         return _List[_List.Count -1];
      }

      ///<summary>
      ///Returns a read only wrapper for the list of gate axes.
      ///</summary>
      ///<returns>A read only collection of the gate axes.</returns>
      public ReadOnlyCollection<GateAxis> AsReadOnly() {
         // The wrapper reflects later additions and removals, because it views the same underlying
         // list.
         return _List.AsReadOnly();
      }

      ///<summary>
      ///Removes all the gate axes from the list that define the specified measurement using
      ///the specified scale.
      ///</summary>
      ///<param name="measurement">The measurement to look for in the list.</param>
      ///<param name="scale">The measurement's scale.</param>
      ///<returns>True if items were removed from the list; otherwise, false.</returns>
      public Boolean Remove(Measurement measurement, Scale scale) {
         if (measurement == null) {
            throw new ArgumentNullException("measurement");
         }
         Int32 before = _List.Count;
         _List.RemoveAll(a => (a.Measurement == measurement && a.Scale == scale));
         // The measurement is offered for removal from the protocol even when no axis was removed.
         // This reaches the protocol through DataSetRef, not through the Protocol property.
         Protocol protocol = _Owner.DataSetRef.Protocol;
         if (protocol != null) {
            protocol.RemoveUnusedMeasurement(measurement);
         }
         // The result is based on the count change, so it is false when nothing matched, whatever
         // the protocol call did.
         return (_List.Count < before);
      }

      ///<summary>
      ///Clears the gate axes from the list.
      ///</summary>
      public void Clear() {
         _List.Clear();
      }
      
      ///<summary>
      ///Returns an enumerator that iterates through the list of gate axes.
      ///</summary>
      ///<returns>An iterator for the list of gate axes.</returns>
      public IEnumerator<GateAxis> GetEnumerator() {
         return _List.GetEnumerator();
      }
      
      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
         return GetEnumerator();
      }

      /// <summary>
      /// Copies gate axes to the specified gate axis list. 
      /// Copying may be from deeper to less deeply nested or vice versa.
      /// </summary>
      /// <param name="other">The gate axis list where the gate axes are to be copied.</param>
      public void CopyTo(GateAxisList other) {
         if (other == null) {
            throw new ArgumentNullException("other");
         }
         // Existing target axes are overwritten in place and missing ones appended, so target axis
         // objects at shared positions keep their identity.
         for (Int32 i = 0; i < _List.Count; i++) {
            GateAxis gateAxis = _List[i];
            if (i >= other._List.Count) {
               gateAxis.CopyTo(other.Add());
            }
            else {
               gateAxis.CopyTo(other._List[i]);
            }
         }
         // Extra trailing axes in the target are removed from the end backwards, so both lists end
         // with equal counts. For example, copying 2 axes onto 3 leaves the target with 2.
         for (Int32 i = other._List.Count - 1; i >= _List.Count; i--) {
            other._List.RemoveAt(i);
         }
      }

      /// <summary>
      /// Determines whether the specified gate axis list is equal to the current gate axis list.
      /// </summary>
      /// <param name="obj">The object to compare to the current gate axis list.</param>
      /// <returns>True if the specified gate axis list is equal to the current gate axis list;
      /// otherwise, false.</returns>
      public override Boolean Equals(Object obj) {
         return Equals(obj as GateAxisList);
      }

      /// <summary>
      /// Determines whether the specified gate axis list is equal to the current gate axis list.
      /// </summary>
      /// <param name="other">The gate axis list to compare to the current gate axis list.</param>
      /// <returns>True if the specified gate axis list is equal to the current gate axis list;
      /// otherwise, false.</returns>
      public Boolean Equals(GateAxisList other) {
         if (other == null) {
            return false;
         }
         // Order matters: two lists with the same axes in a different order are not equal.
         // Comparison uses GateAxis.Equals element by element.
         return _List.SequenceEqual(other);
      }

      /// <summary>
      /// Serves as the default hash function. 
      /// Hash functions are guaranteed to be the same for the same values.
      /// </summary>
      /// <returns>The hash code for the current gate axis list.</returns>
      public override Int32 GetHashCode() {
         // Seeding with the count lets empty lists and lists of different lengths hash
         // differently. XOR ignores order, so reordered lists share a hash, which is still
         // consistent with Equals.
         Int32 hash = _List.Count;
         foreach (GateAxis next in _List) {
            // XOR is best for hashes since it is symmetric and does not clobber high-order bits
            hash = hash ^ next.GetHashCode();
         }
         return hash;
      }
   }
}
