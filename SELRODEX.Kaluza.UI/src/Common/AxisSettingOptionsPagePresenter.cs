/*
 * Options-page presenter for axis display ranges. It holds six display strings with fixed starting
 * values, one min and max pair each for the linear, log and logicle scales. Apply and
 * RestoreDefaults do nothing and HasErrors is always false, so edits to these strings stay in this
 * object and reach no settings.
 */
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Common
{
    public class AxisSettingOptionsPagePresenter : BaseOptionsPagePresenter
    {
        /// <summary>
        /// Values are kept as text formatted with comma group separators, as in the maximum
        /// strings; nothing in this class parses them.
        /// </summary>
        private string _DisplayMin = "0";
        public string DisplayMin
        {
            get { return _DisplayMin; }
            // These setters do not call OnChanged, so the view is not notified of changes made
            // from code.
            set { _DisplayMin = value; }
        }

        private string _DisplayMax = "1,048,576";
        public string DisplayMax
        {
            get { return _DisplayMax; }
            set { _DisplayMax = value; }
        }

        private string _DisplayMinLog = "1";
        public string DisplayMinLog
        {
            get { return _DisplayMinLog; }
            set { _DisplayMinLog = value; }
        }

        private string _DisplayMaxLog = "1,048,576";
        public string DisplayMaxLog
        {
            get { return _DisplayMaxLog; }
            set { _DisplayMaxLog = value; }
        }

        private string _DisplayMinLogicle = "-346";
        public string DisplayMinLogicle
        {
            get { return _DisplayMinLogicle; }
            set { _DisplayMinLogicle = value; }
        }

        private string _DisplayMaxLogicle = "1,048,576";
        public string DisplayMaxLogicle
        {
            get { return _DisplayMaxLogicle; }
            set { _DisplayMaxLogicle = value; }
        }

        public AxisSettingOptionsPagePresenter()
        {
        }

        public override string CategoryName
        {
            get
            {
                return Properties.Resources.Common_Options_AxisSetting;
            }
        }

        public override void Apply()
        {
        }

        public override void RestoreDefaults()
        {
        }

        public override bool HasErrors
        {
            get
            {
                return false;
            }
        }
    }
}
