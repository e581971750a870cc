using System.Runtime.Serialization;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model.Utility
{
    ///<summary> Linear axis info.</summary>
    [DataContract]
    public class LinearAxisInfo
    {
        private double _Min;
        private double _Max;

        /// <summary>
        /// Gets or sets the min of the line axis.
        /// </summary>
        /// <value>The min.</value>
        [DataMember]
        public double Min
        {
            get { return _Min; }
            set { _Min = value; }
        }

        /// <summary>
        /// Gets or sets the max of the line axis.
        /// </summary>
        /// <value>The max.</value>
        [DataMember]
        public double Max
        {
            get { return _Max; }
            set { _Max = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LinearAxisInfo"/> class.
        /// </summary>
        public LinearAxisInfo()
        {
            // Min and Max start at the shared linear defaults; the subclasses below overwrite Min
            // after this runs.
            _Min = Constants.MinimumLinearValue;
            _Max = Constants.DefaultMeasurementRange;
        }

        /// <summary>
        /// Copies to the linear info.
        /// </summary>
        /// <param name="linearOther">The linear other.</param>
        public void CopyTo(LinearAxisInfo linearOther)
        {
            // Only the two bounds are copied; when a subclass instance is passed through this
            // signature, its extra members stay unchanged.
            linearOther.Min = Min;
            linearOther.Max = Max;
        }
    }
}
