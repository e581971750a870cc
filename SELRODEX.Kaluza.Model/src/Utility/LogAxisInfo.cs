using System;
using System.Runtime.Serialization;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model.Utility
{
    ///<summary>
    /// The LogAxisInfo contains the min and max range for log scale.
    ///</summary>
    [DataContract]
    public class LogAxisInfo : LinearAxisInfo
    {
        /// <summary>
        /// The field initializers run before the base constructor, and the constructor then assigns
        /// Decades again with the same constant.
        /// </summary>
        private double _Decades = Constants.DefaultLogDecade;

        private double _MaxLogDecade = Constants.MaximumLogDecades;

        /// <summary>
        /// Gets or sets the decades.
        /// </summary>
        /// <value>The decades.</value>
        [DataMember]
        public double Decades
        {
            get { return _Decades; }
            set { _Decades = value; }
        }

        /// <summary>
        /// Gets or sets the maximum log decade.
        /// </summary>
        /// <value>The maximum log decade.</value>
        [DataMember]
        public double MaxLogDecade
        {
            get { return _MaxLogDecade; }
            set { _MaxLogDecade = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogAxisInfo"/> class.
        /// </summary>
        public LogAxisInfo()
            : base()
        {
            _Decades = Constants.DefaultLogDecade;

            // Min is derived from Max so the axis spans exactly Decades decades; for example, Max
            // 1000 with 3 decades gives Min 1000 / 10^3 = 1.
            Min = Max / Math.Pow(10, _Decades);
        }

        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="logOther">The log other.</param>
        public void CopyTo(LogAxisInfo logOther)
        {
            // Unlike the base CopyTo, this copies the decade settings as well, so the target spans
            // the same range.
            logOther.Min = Min;
            logOther.Max = Max;
            logOther.Decades = Decades;

            logOther.MaxLogDecade = MaxLogDecade;
        }
    }
}
