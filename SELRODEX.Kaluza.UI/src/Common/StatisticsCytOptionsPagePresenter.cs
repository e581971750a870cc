/*
 * Backs the statistics options page, which edits the keyword for the absolute count calibration
 * factor. The value starts from the current cytometer when there is one, otherwise from the user
 * setting, and each assignment is mirrored into the current cytometer.
 */
using SELRODEX.Kaluza.Model.Utility;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Common
{
    internal class StatisticsCytOptionsPagePresenter : CytBaseOptionsPagePresenter
    {
        private string _CytoAbsCntCalibrationFactor;

        public StatisticsCytOptionsPagePresenter()
        {
            if (CurrentCyto != null)
            {
                CytoAbsCntCalibrationFactor = CurrentCyto.CytoAbsCntCalibrationFactor;
                return;
            }

            CytoAbsCntCalibrationFactor = Settings.Default.User_Options_AbsCntFactorKeyword;
        }

        /// <summary>
        /// Stores, mirrors and raises OnChanged on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public string CytoAbsCntCalibrationFactor
        {
            get { return _CytoAbsCntCalibrationFactor; }
            set
            {
                _CytoAbsCntCalibrationFactor = value;

                if (CurrentCyto != null)
                {
                    CurrentCyto.CytoAbsCntCalibrationFactor = value;
                }

                OnChanged();
            }
        }

        public override string CategoryName
        {
            get { return Properties.Resources.Common_Options_Statistics_Title; }
        }

        /// <summary>
        /// The default keyword is written to the cytometer here and again by the setter below,
        /// which also updates the page and raises OnChanged.
        /// </summary>
        public override void RestoreDefaults()
        {
            if (CurrentCyto != null)
            {
                CurrentCyto.CytoAbsCntCalibrationFactor = Settings.Default.Default_Options_AbsCntFactorKeyword;
            }

            CytoAbsCntCalibrationFactor = Settings.Default.Default_Options_AbsCntFactorKeyword;
        }

        /// <summary>
        /// A null cytometer leaves the current value in place.
        /// </summary>
        protected override void UpdateDisplay(CytInformation cytPara)
        {
            if (cytPara != null)
            {
                CytoAbsCntCalibrationFactor = cytPara.CytoAbsCntCalibrationFactor;
            }
        }
    }
}
