/*
 * A zoom marker on a chart. It holds an ID, a fixed type, a selection flag kept in a BitField,
 * world and previous X bounds, a measurement name, and an optional X axis used to convert values
 * between logical and world space. Markers are built only through the internal constructor, which
 * ties each one to the ZoomInMarkerCollection that owns it. At this level, equality and hashing
 * use the ID alone; LinearZoomInMarker and RectangleZoomInMarker add bounds and compare those
 * instead.
 */
using System;
using SELRODEX.Kaluza.Core;




namespace SELRODEX.Kaluza.Model
{
    public class ZoomInMarker : ISelectable
    {
        #region Fields

        /// <summary>
        /// Bit within _BitField that backs IsSelected.
        /// </summary>
        private const int IS_SELECTED = 0x00000001;

        private IPlotAxis _CurrentAxis;
        /// <summary>
        /// Created with no masks, so every flag starts off; the subclasses copy and compare it in
        /// their own CopyTo and Equals.
        /// </summary>
        private readonly BitField _BitField  ;
        private ZoomInMarkerCollection _Owner;
        private PointM _LabelOffset;
        private int _id;
        /// <summary>
        /// These previous and world values are plain storage; nothing here derives them, and the
        /// collection's CopyTo carries them over to copied markers.
        /// </summary>
        private double _PreviousX0;
        private double _PreviousX1;
        private double _WorldX0;
        private double _WorldX1;
        #endregion



        #region Public Properties

        public double WorldX0
        {
            get { return _WorldX0; }
            set { _WorldX0 = value; }
        }
        public double WorldX1
        {
            get { return _WorldX1; }
            set { _WorldX1 = value; }
        }


        public double PreviousX0
        {
             get { return _PreviousX0; }
            set { _PreviousX0 = value; }
        }
        public double PreviousX1
        {
            get { return _PreviousX1; }
            set { _PreviousX1 = value; }
        }


        public bool IsSelected
        {
            get { return _BitField.Get(IS_SELECTED); }
            set { _BitField.Set(IS_SELECTED, value); }
        }


        public PointM LabelOffset
        {
            get { return _LabelOffset; }
            set { _LabelOffset = value;  }
        }



        public ZoomInMarkerCollection Owner
        {
            get { return _Owner; }
        }



         public IPlotAxis CurrentAxis
         {
             get { return _CurrentAxis; }
             set { _CurrentAxis = value; }
         }










        public int ID 
        {
            get { return _id; }
            set { _id = value; }
        }

        public ZoomInMarkerType Type
        {
            get { return _type; }
        }




        /// <summary>
        /// Null whenever no X axis is set, even if MeasurementName holds a name.
        /// </summary>
        public Measurement Measurement
        {
            get
            {
                if (CurrentAxis == null)
                {
                    return null;
                }

                return CurrentAxis.Measurement;
            }
        }

  


        internal string MeasurementName
        {
            get;
            set;
        }

        #endregion

        #region Protected Properties

        internal BitField BitField
        {
            get { return _BitField; }
        }



      


        #endregion





        #region Constructor and Cleanup  Functions

       
        /// <summary>
        /// iPara becomes the ID and zitPara the Type, which has no setter and so stays fixed for
        /// the marker's life.
        /// </summary>
        internal ZoomInMarker(ZoomInMarkerCollection owner, int iPara, ZoomInMarkerType zitPara)
        {
            _Owner = owner;
            _BitField = new BitField();
            _id = iPara;
            _type = zitPara;
        }

        #endregion





        #region IEquatable<Marker> Members


        /// <summary>
        /// Copies nothing. The subclasses' CopyTo methods take their own types and are overloads,
        /// so a call whose argument is typed ZoomInMarker resolves to this one.
        /// </summary>
        public virtual void CopyTo(ZoomInMarker other)
        {
          }


        /// <summary>
        /// Two markers with the same ID are equal here whatever their bounds or flags; GetHashCode
        /// uses the ID to match.
        /// </summary>
        public virtual bool Equals(ZoomInMarker other)
        {
            return (other != null) && (this.ID == other.ID) ;
        }

        #endregion








        #region Object Virtual Functions Overrides


        /// <summary>
        /// Implements value-based equality semantics for <see cref="Object.Equals"/>.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns><c>True</c> is the specified object is equal to the current object; othwerwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as ZoomInMarker);
        }


        /// <summary>
        /// Serves as a hash function for a particular type, suitable for use in hashing algorithms and data structures 
        /// like a hash table.
        /// </summary>
        /// <returns>A hash code for the current <see cref="Object"/>.</returns>
        public override int GetHashCode()
        {
            return ID.GetHashCode();  
        }
        /// <summary>
        /// Orders the marker bounds so that the smaller value comes first.
        /// </summary>
        public virtual void Normalize()
        {
           
        }


        /// <summary>
        /// The "ID = n" form is what ZoomInMarkerCollection.FindByName parses back into an ID.
        /// </summary>
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("ID = "); 
            sb.Append(ID);
           
            return sb.ToString();
        }




        #endregion
        #region backup string

        /// <summary>
        /// The initializer runs first, but the constructor always overwrites it with the type it is
        /// given.
        /// </summary>
        private ZoomInMarkerType _type = ZoomInMarkerType.Default;

        #endregion
        /// <summary>
        /// With no axis set, the value passes through unchanged; WorldToLogical does the same.
        /// </summary>
        public double LogicalToWorld(double logicalValue)
        {
            if (_CurrentAxis == null)
                return logicalValue;
            return _CurrentAxis.LogicalToWorld(logicalValue); 
        }
        public double WorldToLogical(double worldValue)
        {
            if (_CurrentAxis == null)
                return worldValue;
            return _CurrentAxis.WorldToLogical(worldValue); 
        }

        /// <summary>
        /// Same effect as setting CurrentAxis.
        /// </summary>
        public void SetXAxisInformation(IPlotAxis paCurrentAxis)
        {
            _CurrentAxis = paCurrentAxis;
        }

        public void SetMeasurementName(string sName)
        {
            this.MeasurementName = sName;
        }
    }
}
