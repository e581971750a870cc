using System.Runtime.Serialization;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model.Utility
{
    /// <summary>
    /// Logicle Axis Info.
    /// </summary>
    [DataContract]
    public class LogicleAxisInfo : LogAxisInfo
    {
        #region members
        private double _Width;
        #endregion

        #region properties
        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        /// <value>The width.</value>
        [DataMember]
        public double Width
        {
            get { return _Width; }
            set { _Width = value; }
        }
        #endregion
       
        #region operations
        /// <summary>
        /// Initializes a new instance of the <see cref="LogicleAxisInfo"/> class.
        /// </summary>
        public LogicleAxisInfo()
            : base()
        {
            // Runs after the LogAxisInfo constructor, so the derived Min = Max / 10^Decades is
            // replaced by the fixed logicle minimum, and Decades is not used to recompute Min
            // here.
            Min = Constants.DefaultLogicleMin;
            Decades = Constants.DefaultLogicleDecade;
            _Width = Constants.DefaultLogicleWidth;
        }

        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="logicleOther">The logicle other.</param>
        public void CopyTo(LogicleAxisInfo logicleOther)
        {
            // MaxLogDecade is not copied here, and this overload hides the LogAxisInfo one, so the
            // target keeps its own maximum decade.
            logicleOther.Min = Min;
            logicleOther.Max = Max;
            logicleOther.Decades = Decades;
            logicleOther.Width = Width;
        }
        #endregion
    }

    /// <summary>
    /// Scale Strategy
    /// </summary>
    public class ScaleStrategy
    {
        /// <summary>
        /// Gets the default linear max.
        /// </summary>
        /// <param name="sCyt">The cyt.</param>
        public static double GetDefaultLinearMax(string sCyt)
        {
            // The names are matched exactly and with case; any other string, including null, falls
            // to the default branch.
            double maxLinear;

            switch (sCyt)
            {
                case "MoFlo Astrios":
                case "MoFlo XDP":
                    maxLinear = Constants.MaximumLogicalValue;
                    break;
                default:
                    maxLinear = Constants.MaximumParamenterValue;
                    break;
            }
            return maxLinear;
        }

        /// <summary>
        /// Gets the default decades.
        /// </summary>
        /// <param name="sCyt">The cyt.</param>
        public static double GetDefaultDecades(string sCyt)
        {
            // The two instruments named below share one decade default; every other type uses the
            // general default.
            double defaultDecades;

            switch (sCyt)
            {
                case "MoFlo Astrios":
                case "MoFlo XDP":
                    defaultDecades = Constants.DefaultLogDecadeForAstrios;
                    break;
                default:
                    defaultDecades = Constants.DefaultLogDecade;
                    break;
            }
            return defaultDecades;
        }

        /// <summary>
        /// Gets the max decades.
        /// </summary>
        /// <param name="sCyt">The cyt.</param>
        public static double GetMaxDecades(string sCyt)
        {
            // Same case-sensitive name match as the two methods above.
            double maxDecades;
            switch (sCyt)
            {
                case "MoFlo Astrios":
                case "MoFlo XDP":
                    maxDecades = Constants.MaximumLogDecadeForAstrios;
                    break;
                default:
                    maxDecades = Constants.MaximumLogDecades;
                    break;
            }
            return maxDecades;
        }
    }
}
