/*
 * Holds the LIS sample ID for the cytometer chosen in the options dialog, reading it from
 * CurrentCyto when one is set and from the user setting otherwise. The SampleID setter writes
 * through to CurrentCyto at once and raises OnChanged.
 */
using SELRODEX.Kaluza.Model.Utility;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Common.Options
{
    class LISCytOptionsPagePresenter : CytBaseOptionsPagePresenter
    {
        string _SampleID;
        public LISCytOptionsPagePresenter()
        {
            if (null != CurrentCyto)
            {
                _SampleID = CurrentCyto.SampleID;
            }
            else
            {
                _SampleID = Settings.Default.User_Options_LISSampleID;
            }
        }

        public string SampleID
        {
            get { return _SampleID; }
            set
            {
                _SampleID = value;
                if (null != CurrentCyto)
                {
                    CurrentCyto.SampleID = value;
                }
                OnChanged();
            }
        }

        /// <summary>
        /// A null argument leaves the ID unchanged; otherwise the value goes through the SampleID
        /// setter, so CurrentCyto is updated and a change is raised.
        /// </summary>
        protected override void UpdateDisplay(CytInformation cytPara)
        {
            if (null != cytPara)
            {
                SampleID = cytPara.SampleID;
            }
        }

        public override string CategoryName
        {
            get { return Properties.Resources.Common_Options_LIS; }
        }

        public override void RestoreDefaults()
        {
            if (null != CurrentCyto)
            {
                CurrentCyto.SampleID = Settings.Default.Default_Options_LISSampleID;
            }
            SampleID = Settings.Default.Default_Options_LISSampleID;
        }
    }
}
