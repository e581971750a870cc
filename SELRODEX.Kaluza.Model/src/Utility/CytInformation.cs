using System;
using System.Runtime.Serialization;
using SELRODEX.Kaluza.Core;
using CoreSettings = SELRODEX.Kaluza.Core.Properties.Settings;

namespace SELRODEX.Kaluza.Model.Utility
{
    /// <summary>
    /// Cytometer Information
    /// </summary>
    [DataContract]
    public class CytInformation
    {
        #region members
        private string _CytometerType;
        private double _ParameterRange;
        private double _LogParameterRange;
        private bool _IsDefaultLineScale;
        private bool _IsDefaultLogScale;
        private bool _IsDefaultLogicleScale;
        private LinearAxisInfo _LinearAxis;
        private LogAxisInfo _LogAxis;
        private LogicleAxisInfo _LogicleAxis;
        private ScaleModeType _CytScaleMode;
        private string _CustomizedScale;
        private bool _IsDefaultScaleMode;
        private SignalMeasurement[] _Priority;
        private string _DataSetIdentifier;
        private bool _IsCytExpert;

        /// <summary>
        /// Built once on first use of the type with the DefaultCytoName key and the default
        /// measurement range; every caller of DefaultCyto shares this one instance, so changing its
        /// members changes them for all callers.
        /// </summary>
        private static readonly CytInformation _DefaultCyto = new CytInformation(Constants.DefaultCytoName);
        private QuaGateNameInfo _QuadrantGateName;

        private string _CytoAbsCntCalibrationFactor;

        private string _SampleId;
        #endregion

        #region properties
        /// <summary>
        /// Gets the default cytometer.
        /// </summary>
        /// <value>The default cyto.</value>
        public static CytInformation DefaultCyto
        {
            get
            {
                return _DefaultCyto;
            }
        }

        ///<summary>
        /// Gets or sets the Sample Id.
        ///</summary>
        [DataMember]
        public string SampleID
        {
            get { return _SampleId; }
            set { _SampleId = value; }
        }
        /// <summary>
        /// Gets or sets the cytometer type.
        /// </summary>
        /// <value>The type of the cyt.</value>
        [DataMember]
        public string CytometerType
        {
            get { return _CytometerType; }
            set { _CytometerType = value; }
        }

        /// <summary>
        /// Gets or sets the parameter range. 
        /// </summary>
        [DataMember]
        public double ParameterRange
        {
            get { return _ParameterRange; }
            set { _ParameterRange = value; }
        }

        /// <summary>
        /// Gets or sets the log scale measurement maximum.
        /// </summary>
        [DataMember]
        public double LogParameterRange
        {
            get { return _LogParameterRange; }
            set { _LogParameterRange = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is default line scale.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is default line scale; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsDefaultLineScale
        {
            get { return _IsDefaultLineScale; }
            set { _IsDefaultLineScale = value; }
        }

        /// <summary>
        /// Gets or sets the linear axis.
        /// </summary>
        /// <value>The linear axis.</value>
        [DataMember]
        public LinearAxisInfo LinearAxis
        {
            get { return _LinearAxis; }
            set { _LinearAxis = value; }
        }

        /// <summary>
        /// Indicate the log scale has the same range as line scale.
        /// </summary>
        [DataMember]
        public bool IsDefaultLogScale
        {
            get { return _IsDefaultLogScale; }
            set { _IsDefaultLogScale = value; }
        }

        /// <summary>
        /// Gets or sets the log axis.
        /// </summary>
        [DataMember]
        public LogAxisInfo LogAxis
        {
            get { return _LogAxis; }
            set { _LogAxis = value; }
        }

        /// <summary>
        /// Indicate the logicle scale has the same range as line scale.
        /// </summary>
        [DataMember]
        public bool IsDefaultLogicleScale
        {
            get { return _IsDefaultLogicleScale; }
            set { _IsDefaultLogicleScale = value; }
        }

        /// <summary>
        /// Gets or sets the logicle axis.
        /// </summary>
        /// <value>The logicle axis.</value>
        [DataMember]
        public LogicleAxisInfo LogicleAxis
        {
            get { return _LogicleAxis; }
            set { _LogicleAxis = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is default scale mode. 
        /// If true, it means that the scale mode is the same as window setting, 
        /// otherwise, use this mode while opening file or applying file to other analysis.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is default scale mode; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsDefaultScaleMode
        {
            get { return _IsDefaultScaleMode; }
            set { _IsDefaultScaleMode = value; }
        }

        /// <summary>
        /// Gets or sets the cyt scale mode.
        /// </summary>
        [DataMember]
        public ScaleModeType CytScaleMode
        {
            get { return _CytScaleMode; }
            set { _CytScaleMode = value; }
        }

        /// <summary>
        /// Gets or sets the customized scale. PL720DXY,DXCY.
        /// </summary>
        public string CustomizedScale
        {
            get { return _CustomizedScale; }
            set { _CustomizedScale = value; }
        }

        /// <summary>
        /// Gets or sets the priority to decide xy scatter plot x-axis/y-axis.
        /// </summary>
        /// <value>The priority.</value>
        [DataMember]
        public SignalMeasurement[] Priority
        {
            get { return _Priority; }
            set { _Priority = value; }
        }

        /// <summary>
        /// the data set name for statistics options to get em.
        /// for example : "Day 1",  "Photobleaching 17-Oct-2008 9:13:11". 
        /// </summary>
        [DataMember]
        public string DataSetIdentifier
        {
            get { return _DataSetIdentifier; }
            set { _DataSetIdentifier = value; }
        }

        /// <summary>
        /// Gets or sets the quadrant gate names.
        /// </summary>
        /// <value>The names of the quadrant gates.</value>
        [DataMember]
        public QuaGateNameInfo QuadrantGateName
        {
            get { return _QuadrantGateName; }
            set { _QuadrantGateName = value; }
        }

        /// <summary>
        /// Gets or sets the cyt abs cnt calibration factor.
        /// </summary>
        /// <value>The cyt abs cnt calibration factor.</value>
        [DataMember]
        public string CytoAbsCntCalibrationFactor
        {
            get { return _CytoAbsCntCalibrationFactor; }
            set { _CytoAbsCntCalibrationFactor = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is cyt expert.
        /// </summary>
        /// <value><c>true</c> if this instance is cyt expert; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool IsCytExpert
        {
            get { return _IsCytExpert; }
            set { _IsCytExpert = value; }
        }
        #endregion

        #region operations

        /// <summary>
        /// Initializes a new instance of the <see cref="CytInformation"/> class.
        /// </summary>
        public CytInformation()
            : this(string.Empty, Constants.DefaultMeasurementRange, 0.0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CytInformation"/> class.
        /// </summary>
        /// <param name="cytKey">The cyt key.</param>
        public CytInformation(string cytKey)
            : this(cytKey, Constants.DefaultMeasurementRange, 0.0)
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CytInformation"/> class.
        /// </summary>
        /// <param name="cytKey">The cyt key.</param>
        /// <param name="paraRange">The parameter range.</param>
        public CytInformation(string cytKey, double paraRange)
            : this(cytKey, paraRange, paraRange)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CytInformation"/> class.
        /// Params: cyt type, parameter range, log's parameter range.
        /// </summary>
        /// <param name="cytKey">The cyt key.</param>
        /// <param name="paraRange">The parameter range.</param>
        /// <param name="logParaRange">The log parameter range.</param>
        public CytInformation(string cytKey, double paraRange, double logParaRange)
        {
            //Cytometer info part
            _CytometerType = cytKey;

            //cytometer min and max
            _ParameterRange = paraRange;
            // With the one-argument and parameterless constructors the log range is 0.0, while the
            // two-argument constructor sets it equal to the parameter range.
            _LogParameterRange = logParaRange;

            // Each axis object starts from its own constructor defaults, not from paraRange, so
            // ParameterRange and the axis maxima can disagree until a caller sets them.
            _LinearAxis = new LinearAxisInfo();
            _LogAxis = new LogAxisInfo();
            _LogicleAxis = new LogicleAxisInfo();

            _IsDefaultLineScale = true;
            _IsDefaultLogScale = true;
            _IsDefaultLogicleScale = true;
            // Scale mode, signal priority, sample ID keyword and calibration factor keyword are
            // taken from the user settings at construction time; later changes to the settings do
            // not reach existing instances.
            _CytScaleMode = CoreSettings.Default.User_Options_ScaleMode;
            _CustomizedScale = string.Empty;
            _IsDefaultScaleMode = true;

            _DataSetIdentifier = Constants.DataSetIdentifier;
            // Priority always has exactly four entries here, filled in order from the first to the
            // fourth signal measurement setting.
            _Priority = new SignalMeasurement[4];

            //use the default priority
            _Priority[0] = CoreSettings.Default.User_Options_FirstSignalMeasurement;
            _Priority[1] = CoreSettings.Default.User_Options_SecondSignalMeasurement;
            _Priority[2] = CoreSettings.Default.User_Options_ThirdSignalMeasurement;
            _Priority[3] = CoreSettings.Default.User_Options_FourthSignalMeasurement;

            _QuadrantGateName = new QuaGateNameInfo();

            _SampleId = CoreSettings.Default.User_Options_LISSampleID;
            _CytoAbsCntCalibrationFactor = CoreSettings.Default.User_Options_AbsCntFactorKeyword;

            _IsCytExpert = false;
        }

        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="otherCyt">The other cyt.</param>
        public void CopyTo(CytInformation otherCyt)
        {
            // CustomizedScale has no DataMember, so it survives CopyTo but not data contract
            // serialization.
            otherCyt.CustomizedScale = CustomizedScale;
            otherCyt.CytometerType = CytometerType;
            otherCyt.CytScaleMode = CytScaleMode;
            otherCyt.IsDefaultLineScale = IsDefaultLineScale;
            otherCyt.IsDefaultLogicleScale = IsDefaultLogicleScale;
            otherCyt.IsDefaultLogScale = IsDefaultLogScale;
            otherCyt.IsDefaultScaleMode = IsDefaultScaleMode;

            // The axes are copied member by member into the target's existing axis objects, so
            // otherCyt's axes must not be null, and the two instances keep separate axis objects.
            LinearAxis.CopyTo(otherCyt.LinearAxis);
            LogAxis.CopyTo(otherCyt.LogAxis);
            LogicleAxis.CopyTo(otherCyt.LogicleAxis);

            otherCyt.ParameterRange = ParameterRange;
            otherCyt.LogParameterRange = LogParameterRange;

            // The array reference is assigned, so both instances share one Priority array and an
            // edit to an element shows in both.
            otherCyt.Priority = Priority;
            otherCyt.DataSetIdentifier = DataSetIdentifier;

            // The copy is skipped when the source has no gate names; the target must still have
            // its own QuadrantGateName object when the source does.
            if (null != QuadrantGateName)
            {
                QuadrantGateName.CopyTo(otherCyt.QuadrantGateName);
            }

            otherCyt.CytoAbsCntCalibrationFactor = CytoAbsCntCalibrationFactor;

            // IsCytExpert is not copied, so the target keeps its own value.
            otherCyt.SampleID = SampleID;

        }
        #endregion
    }
}
