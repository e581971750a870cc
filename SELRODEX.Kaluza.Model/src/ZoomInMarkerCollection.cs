/*
 * Keeps the zoom markers of one SheetItem in insertion order, with at most
 * Constants.MaxZoomMarkersCount of them. Add(id, type) first checks CanAdd, so the count limit and
 * unique IDs hold. It then builds the marker inside Constrained, which goes through
 * SheetItem.Constrained on the owner against its ZoomMarkers collection. Create(type) instead
 * picks the lowest free ID and adds directly. Equality compares the markers in order, and CopyTo
 * rebuilds another collection marker by marker through that collection's own Add.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SELRODEX.Kaluza.Core;
using System.Collections;
using System.Collections.ObjectModel;

namespace SELRODEX.Kaluza.Model
{
    public class ZoomInMarkerCollection : IEnumerable<ZoomInMarker>, System.IEquatable<ZoomInMarkerCollection>, IReadOnlyCollectionSource<ZoomInMarker>
    {
        #region Static Fields

        /// <summary>
        /// Read once from the same constant that the internal Add and Create check directly.
        /// </summary>
        private static readonly int _MaximumCount = Kaluza.Core.Constants.MaxZoomMarkersCount;

        #endregion


        #region Public Static Properties


        /// <summary>
        /// Defines the maximum number of a allowable markers that can 
        /// reside on a chart.
        /// </summary>
        public static int MaximumCount
        {
            get { return _MaximumCount; }
        }


        #endregion


        #region Public Properties
        /// <summary>
        /// Defines the sheet item that owns this collection.
        /// </summary>
        public SheetItem Owner
        {
            get { return _Owner; }
        }

        #endregion



        #region Public Function

        /// <summary>
        /// An index outside 0 to Count - 1 gives null rather than an exception.
        /// </summary>
        public ZoomInMarker GetZoomMarker(int index)
        {
            if (index >= _List.Count || index < 0)
            {
                return null;
            }

            return _List[index];
        }

        public ZoomInMarker GetLastMarker()
        {
            if (_List.Count == 0) return null;
            int iIndex = _List.Count - 1; 
            return _List[iIndex]; 
        }
        public void Remove(ZoomInMarker marker)
        {
            // A null marker is ignored, and a marker not in the list leaves it unchanged.
            if (marker == null) return;

            _List.Remove(marker); 
        }

        public void RemoveLastMarker()
        {
            if (_List.Count == 0) return;
            int iIndex = _List.Count - 1;
            _List.RemoveAt(iIndex);
        }
        #endregion

        public int GetCount()
        { return _List.Count; 
        }

        #region zoom marker creation


        /// <summary>
        /// Adds a new marker to the collection.
        /// </summary>
        /// <param name="iPara">identifier</param>
        /// <param name="zmtObj">type </param>
        /// <returns>marker.</returns>
        public ZoomInMarker Add(int iPara, ZoomInMarkerType zmtObj)
        {
            // A non-null message means the marker can't be added. Add drops the message and
            // returns null, so a caller that needs the reason has to call CanAdd itself.
            var result = CanAdd(iPara);


            if (result != null)
            {
                return null;
            }
            // Rectangle and any value not listed both produce a RectangleZoomInMarker.
            switch (zmtObj)
            {
                case ZoomInMarkerType.Default:
                    // The lambda's parameter is the collection that Constrained passes in, and it
                    // becomes the new marker's owner.
                    Constrained(a => a.Add(new ZoomInMarker(a, iPara, ZoomInMarkerType.Default)));
                    break;

                case ZoomInMarkerType.Linear:
                    Constrained(a => a.Add(new LinearZoomInMarker(a, iPara)));
                    break;

                case ZoomInMarkerType.Rectangle:
                default:
                    Constrained(a => a.Add(new RectangleZoomInMarker(a, iPara)));
                    break;
            }

            // Returns the last marker in this list, taken to be the one just added by the
            // constrained action.
            return _List[_List.Count - 1];
        }


        /// <summary>
        /// Over the cap the marker is dropped without any error, so the caller can't tell from this
        /// method that nothing was added.
        /// </summary>
        internal void Add(ZoomInMarker marker)
        {
            if (_List.Count >= Constants.MaxZoomMarkersCount)
            {

                return; 
            }
            _List.Add(marker);
        }


        /// <summary>
        /// Runs the action through SheetItem.Constrained on the owner, passing it the owner's
        /// ZoomMarkers rather than this collection directly.
        /// </summary>
        internal void Constrained(Action<ZoomInMarkerCollection> action)
        {
            SheetItem.Constrained(_Owner, a => action(a.ZoomMarkers));
        }
        #endregion


        /// <summary>
        /// Unlike Add, this skips Constrained and CanAdd. It takes its ID from GenerateNextID, so
        /// the ID is never already in use, and returns null when the list is full. The result is
        /// typed object.
        /// </summary>
        public object Create(ZoomInMarkerType zmtPara)
        {
            if (_List.Count >= Constants.MaxZoomMarkersCount)
                return null;
            if (ZoomInMarkerType.Linear == zmtPara)
            {
                LinearZoomInMarker linearmarker = new LinearZoomInMarker(this, GenerateNextID());
                 _List.Add(linearmarker);
                return linearmarker;
            }
            else if (ZoomInMarkerType.Rectangle == zmtPara)
            {
                RectangleZoomInMarker rectmarker = new RectangleZoomInMarker(this, GenerateNextID());
                _List.Add(rectmarker);
                return rectmarker;
            }
            else
            {
                ZoomInMarker marker = new ZoomInMarker(this, GenerateNextID(), ZoomInMarkerType.Default);
                _List.Add(marker);
                return marker;

            }
        }
        /// <summary>
        /// Determines if a <see cref="Marker"/> will be added to the 
        /// collection.
        /// </summary>
        /// <param name="iPara">the marker id that the user wishes to add.</param>
        /// <returns>the error if the marker can't be added; othwerwise, <c>null</c>.</returns>
        public KaluzaMessage CanAdd(int iPara)
        {
            // The count is checked first, so a full list reports TooManyMarkers even when the ID
            // is also a duplicate.
            if (_List.Count >= _MaximumCount)
                return ModelMessages.TooManyMarkers();

            if (Find(iPara) != null)
                return ModelMessages.MarkerAlreadyExists(iPara.ToString());

            return null;
        }

        /// <summary>
        /// Linear scan returning the first marker with that ID, or null when none has it.
        /// </summary>
        public ZoomInMarker Find(int iPara)
        {
            ZoomInMarker marker = null;
            foreach (ZoomInMarker item in _List)
            {
                if (item.ID == iPara)
                {
                    marker = item;
                    break;
                }
            }
            return marker;
        }


        /// <summary>
        /// Parses the text after the first "=", as in ToString's "ID = 5", and looks up the marker
        /// with that ID. Text with no number there makes Int32.Parse throw.
        /// </summary>
        public ZoomInMarker FindByName(string sName)
        {
            if(string.IsNullOrEmpty(sName))
                    return null ;
            // With no "=", IndexOf gives -1 and the whole string is parsed, so "7" also finds ID
            // 7. For "ID = 5" the text parsed is " 5", which Int32.Parse accepts with its leading
            // space.
            int index = sName.IndexOf("=");
           int iRealID = Int32.Parse(sName.Substring(index + 1));
            return Find(iRealID); 

       }
 
        /// <summary>
        /// Copies all of the <see cref="Marker"/> objects into another collection.
        /// </summary>
        /// <param name="other">the other collection.</param>
        public void CopyTo(ZoomInMarkerCollection other)
        {
            // Clears the target first, then gives it a marker of its own for each of these, with
            // the same id, type, flags, bounds, previous and world values and measurement names,
            // bound to the target plot's axes as the loader binds them. The target's cap still
            // applies.
            if (other == null)
                throw new ArgumentNullException("other");

            // Because the target is cleared first, its Add rejects an ID here only if the source
            // itself holds that ID twice, or when the cap is reached.
            other.Clear();
            foreach (ZoomInMarker item in this._List)
            {
                // Add returns null for an ID already added or a full target, and that source
                // marker is then skipped.
                ZoomInMarker marker = other.Add(item.ID, item.Type);
                if (marker == null)
                    continue;
                marker.MeasurementName = item.MeasurementName;
                marker.PreviousX0 = item.PreviousX0;
                marker.PreviousX1 = item.PreviousX1;
                marker.WorldX0 = item.WorldX0;
                marker.WorldX1 = item.WorldX1;
                marker.CurrentAxis = other.Owner.GetXAxis();
                // other.Add builds the subclass that matches item.Type, so these casts line up.
                // LinearZoomInMarker.CopyTo carries the flags, X0, X1 and Y.
                if (item is LinearZoomInMarker)
                    ((LinearZoomInMarker)item).CopyTo((LinearZoomInMarker)marker);
                // RectangleZoomInMarker.CopyTo copies only the flags and the four bounds, so the Y
                // previous, world and measurement values are set one by one below.
                RectangleZoomInMarker rectangle = item as RectangleZoomInMarker, target = marker as RectangleZoomInMarker;
                if (rectangle == null)
                    continue;
                rectangle.CopyTo(target);
                target.YAxisMeasurementName = rectangle.YAxisMeasurementName;
                target.PreviousY0 = rectangle.PreviousY0;
                target.PreviousY1 = rectangle.PreviousY1;
                target.WorldY0 = rectangle.WorldY0;
                target.WorldY1 = rectangle.WorldY1;
                target.CurrentYAxis = other.Owner.GetYAxis();
            }
        }

       
        /// <summary>
        /// Removes all of the <see cref="Marker"/> objects from the collection.
        /// </summary>
        public void Clear()
        {
            this.Constrained(a => a._List.Clear()); 
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ZoomInMarkerCollection);
        }
        public bool Equals(ZoomInMarkerCollection other)
        {
            if (other == null)
                return false;


            // True only when both hold the same number of markers and each pair in the same
            // position is equal by the markers' Equals; the same markers in another order compare
            // unequal.
            return _List.SequenceEqual(other);
        }

        #region constructor and cleanup
        internal ZoomInMarkerCollection(SheetItem owner)
        {
            _List = new List<ZoomInMarker>();
            _Owner = owner;
        }

        #endregion


        #region private


        /// <summary>
        /// Returns the smallest non-negative ID not in use: with IDs 0, 1 and 3 present, it returns
        /// 2. Each step calls Find, so the cost grows with the square of the marker count.
        /// </summary>
        public int GenerateNextID()
        {
            for (int i = 0; i < int.MaxValue; i++)
            {
             ZoomInMarker mObj =    Find(i);
                if  (mObj == null)
                {
                    return i ;
                }
                

            }

            throw new NotSupportedException("no marker id available");
        }

        #endregion


        #region IEnumerable<Marker> Members

        public IEnumerator<ZoomInMarker> GetEnumerator()
        {
            return _List.GetEnumerator();
        }

        #endregion


        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

        #region object overried methods

        public override int GetHashCode()
        {
            // XOR ignores order, and two markers with equal hashes cancel out: two plain markers
            // with ID 4 give 4 ^ 4 = 0.
            return _List.Aggregate(0, (hash, next) => hash ^= next.GetHashCode());
        }
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();

            sb.Append("Count = ");
            sb.Append(_List.Count);
            
            return sb.ToString();
        }

        #endregion

        #region Private Fields

        private List<ZoomInMarker  > _List;
        private SheetItem _Owner;

        #endregion
        #region IReadOnyCollection
        /// <summary>
        /// Same value as GetCount.
        /// </summary>
        public int Count
        {
            get { return _List.Count; }
        }

        /// <summary>
        /// A read-only view over the live list, so later adds and removes show through it.
        /// </summary>
        public ReadOnlyCollection<ZoomInMarker> AsReadOnly()
        {
            return _List.AsReadOnly();
        }
        #endregion

    }
}
