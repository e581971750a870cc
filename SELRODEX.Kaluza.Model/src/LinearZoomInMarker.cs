using System;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Single-axis zoom marker spanning X0 to X1 at height Y.
    /// </summary>
    public class LinearZoomInMarker : ZoomInMarker, ILinearCoordinates
    {
        #region Fields

        private double _X0;
        private double _X1;
        private double _Y;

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
            get { return _X1; }
            set { _X1 = value; }
        }





        public double Y
        {
            get { return _Y; }
            set { _Y = value; }         
        }



        #endregion






        #region IEquatable<LinearZoomInMarker> Members


        /// <summary>
        /// Copies flags and coordinates but not ID, owner or axis, so the target keeps its own
        /// identity. A null target throws.
        /// </summary>
        public void CopyTo(LinearZoomInMarker other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            this.BitField.CopyTo(other.BitField);
            other._X0 = this._X0; 
            other._X1 = this._X1; 
            other._Y = this._Y; 
        }
        /// <summary>
        /// Unlike the base Equals, ID is not compared here, only flags and coordinates, so markers
        /// with different IDs can be equal.
        /// </summary>
        public virtual bool Equals(LinearZoomInMarker other)
        {
            return (other != null) &&
                 object.Equals(this.BitField, other.BitField) &&

                                   object.Equals(this._X0, other._X0) &&
                object.Equals(this._X1, other._X1) &&
                                    object.Equals(this._Y, other._Y)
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
            return Equals(obj as LinearZoomInMarker);
        }


        /// <summary>
        /// Serves as a hash function for a particular type, suitable for use in hashing algorithms and data structures 
        /// like a hash table.
        /// </summary>
        /// <returns>A hash code for the current <see cref="Object"/>.</returns>
        public override int GetHashCode()
        {
            // Leaves ID out, as Equals does, so markers equal by this Equals hash alike.
            return this.BitField.GetHashCode() ^ 
                 _X0.GetHashCode() ^
                _X1.GetHashCode() ^
                 _Y.GetHashCode()                            
                ; 
        }

        /// <summary>
        /// Orders the marker bounds so that the smaller value comes first.
        /// </summary>
        public override void Normalize()
        {
            // Swaps so that X0 <= X1. For example, X0 = 7 and X1 = 3 become X0 = 3 and X1 = 7.
            // Equal values are left unchanged.
            if (this.X0 > this.X1)
            {
                var tmp = this.X0;
                this.X0 = this.X1;
                this.X1 = tmp;
            }
        }
        #endregion
        #region Constructor and Cleanup Functions


        public LinearZoomInMarker(ZoomInMarkerCollection owner, int iID)
            : base(owner, iID, ZoomInMarkerType.Linear)

        {
        }

        #endregion        
    }}
