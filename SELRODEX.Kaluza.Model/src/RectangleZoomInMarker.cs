using System;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Two-axis zoom marker. The X bounds use the base axis and the Y bounds use CurrentYAxis.
    /// </summary>
    public class RectangleZoomInMarker : ZoomInMarker
    {
        #region Fields

        private double _X0;
        private double _X1;
        private double _Y0;
        private double _Y1;
        private double _PreviousY0 ;
        private double _PreviousY1; 
        private double _WorldY0;
        private double _WorldY1; 
        /// <summary>
        /// Separate from the base CurrentAxis. The X and Y axes are attached independently.
        /// </summary>
        private IPlotAxis _CurrentYAxis;
        #endregion



        #region Public Properties
        /// <summary>
        /// Position of the Left marker
        /// </summary>
        public double X0
        {
            get { return _X0; }
            set { _X0 = value; }
        }


        /// <summary>
        /// Position of the right marker
        /// </summary>
        public double X1
        {
            get {
                return _X1; 
            }
            set { _X1 = value; }
        }



        public double Y0
        {
            get { return _Y0; }
            set { _Y0 = value; }
        }


         public double Y1
         {
             get { return _Y1; }
             set { _Y1 = value; }
         }

        public double WorldY0
        {
            get { return _WorldY0; }
            set { _WorldY0 = value; }
        }
        public  double WorldY1
        {
            get { return _WorldY1; }
            set { _WorldY1 = value; }
        }

        public double PreviousY0
        {
             get { return _PreviousY0; }
            set { _PreviousY0 = value; }
        }
        public double PreviousY1
        {
            get { return _PreviousY1; }
            set { _PreviousY1 = value; }
        }

        public IPlotAxis CurrentYAxis
        {
            get { return _CurrentYAxis; }
            set { _CurrentYAxis = value; }
        }


        /// <summary>
        /// Gives null when no Y axis is attached, in the same way as the base Measurement.
        /// </summary>
        public Measurement YAxisMeasurement
        {
            get
            {
                if (CurrentYAxis == null)
                {
                    return null;
                }

                return CurrentYAxis.Measurement;
            }
        }



        internal string YAxisMeasurementName
        {
            get;
            set;
        }


        #endregion






        #region IEquatable<RectangleZoomInMarker> Members

        /// <summary>
        /// Copies flags and the four bounds only. The Previous and World values, axes and ID stay
        /// as they were on the target.
        /// </summary>
        public void CopyTo(RectangleZoomInMarker other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            this.BitField.CopyTo(other.BitField);
            other._X0 = this._X0; 
            other._X1 = this._X1; 
            other._Y0 = this._Y0; 
            other._Y1 = this._Y1; 
        }
        /// <summary>
        /// Compares flags and the four bounds. ID and world values are not part of equality.
        /// </summary>
        public virtual bool Equals(RectangleZoomInMarker other)
        {
            return (other != null) &&
                 object.Equals(this.BitField, other.BitField) &&

                                   object.Equals(this._X0, other._X0) &&
                object.Equals(this._X1, other._X1) &&
                                 object.Equals(this._Y0, other._Y0) &&
                object.Equals(this._Y1, other._Y1)
                ; 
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
            return Equals(obj as RectangleZoomInMarker);
        }


        /// <summary>
        /// Serves as a hash function for a particular type, suitable for use in hashing algorithms and data structures 
        /// like a hash table.
        /// </summary>
        /// <returns>A hash code for the current <see cref="Object"/>.</returns>
        public override int GetHashCode()
        {
            // Leaves ID out, as Equals does, so equal markers with different IDs hash alike.
            return this.BitField.GetHashCode() ^
                 _X0.GetHashCode() ^
                _X1.GetHashCode() ^
                 _Y0.GetHashCode() ^
                 _Y1.GetHashCode();  
        }

        /// <summary>
        /// Orders the marker bounds so that the smaller value comes first on each axis.
        /// </summary>
        public override void Normalize()
        {
            // Each axis is ordered independently. For example, (X0 = 5, X1 = 2, Y0 = 1, Y1 = 4)
            // becomes (2, 5, 1, 4).
            if (this.X0 > this.X1)
            {
                var tmp = this.X0;
                this.X0 = this.X1;
                this.X1 = tmp;
            }


            if (this.Y0 > this.Y1)
            {
                var tmp = this.Y0;
                this.Y0 = this.Y1;
                this.Y1 = tmp;
            }
        }

        #endregion





        #region Constructor and Cleanup Functions


        public RectangleZoomInMarker(ZoomInMarkerCollection owner, int iID)
            : base(owner, iID, ZoomInMarkerType.Rectangle)

        {
        }

        #endregion

        #region public
        public void SetYAxisInformation(IPlotAxis pYAxis)
        {
            _CurrentYAxis = pYAxis;
        }

        public void SetYMeasurementName(string sName)
        {
            this.YAxisMeasurementName = sName;
        }

        #endregion
    }
}
