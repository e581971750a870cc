/*
 * Shared base for option pages that edit per-cytometer settings. The constructor loads every
 * stored cytometer record into a static list that all instances share. Setting CurrentCytValue
 * picks the matching record and hands it to the derived class's UpdateDisplay. Apply reconciles
 * storage with that list: it deletes stored records whose type is no longer listed, then writes
 * each listed record back and saves. For the default cytometer it also copies axis, signal
 * priority, scale mode, quadrant naming and other values into the UI and core application
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Model.Utility;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Common
{
    public abstract class CytBaseOptionsPagePresenter : BaseOptionsPagePresenter
    {
        /// <summary>
        /// generate an event for updating logical status (the presenter's task) outside the class
        /// </summary>
        public ScaleModeChanged FireScaleModeChangedEvent;
        public delegate void ScaleModeChanged(ScaleModeType mode);

        /// <summary>
        /// Starts empty, so no cytometer is selected and CurrentCyto stays null until
        /// CurrentCytValue is assigned.
        /// </summary>
        private string _selectedCyt = string.Empty;

        #region Properties

        /// <summary>
        /// Derived pages refresh their fields from the chosen record here; they can receive null if
        /// no record has ever matched.
        /// </summary>
        protected abstract void UpdateDisplay(CytInformation cytPara);

        protected CytInfoList CytInfoListManager
        {
            get; private set;
        }

        protected CytInformation CurrentCyto
        {
            get; set;
        }

        public string CurrentCytValue
        {
            get { return this._selectedCyt; }
            set
            {
                this._selectedCyt = value;
                // Each assignment re-runs the lookup and calls UpdateDisplay, even when the value
                // is unchanged.
                this.SetCurentCyt(this._selectedCyt);
            }
        }

        /// <summary>
        /// Static: all instances read the same list, and constructing any instance replaces it with
        /// a fresh load from storage, discarding unapplied edits held in the previous list.
        /// </summary>
        private static List<CytInformation> _cytometerList;
        public List<CytInformation> CytInformationList
        {
            get { return _cytometerList; }
        }

        #endregion

        protected CytBaseOptionsPagePresenter()
        {
            // The manager belongs to each instance while the list is static; Apply uses this
            // instance's manager to write the shared list.
            this.CytInfoListManager = new CytInfoList();
            CytBaseOptionsPagePresenter._cytometerList = new List<CytInformation>();
            List<CytInformation> cytList = this.CytInfoListManager.RetrieveAllCytoInfos();
            CytBaseOptionsPagePresenter._cytometerList.AddRange(cytList);
        }

        /// <summary>
        /// set the current one we are using. 
        /// note: currently this code really only works if the user changes
        /// the axis settings for the DEFAULT instrument type (this is all the instruments dropdown box in the user options supports right now)
        /// </summary>
        /// <param name="sCytType"></param>
        private void SetCurentCyt(string sCytType)
        {
            // Matching here is exact and case-sensitive. If nothing matches, CurrentCyto keeps its
            // previous value and UpdateDisplay receives that older record.
            foreach (CytInformation cyt in CytBaseOptionsPagePresenter._cytometerList)
            {
                if (cyt.CytometerType.Equals(sCytType))
                {
                    this.CurrentCyto = cyt;
                    break;
                }
            }

            this.UpdateDisplay(this.CurrentCyto);
        }

        /// <summary>
        /// apply the user options
        /// </summary>
        public override void Apply()
        {
            // Reloads from storage instead of using the in-memory list, so deletions are judged
            // against what is actually stored.
            List<CytInformation> cytSettings = this.CytInfoListManager.RetrieveAllCytoInfos();
            // copy because we are going to delete from this list in our loop below
            List<CytInformation> cytSettingsListCopy = new List<CytInformation>(cytSettings.ToArray());
            foreach (CytInformation cytInfo in cytSettingsListCopy)
            {
                //Delete the cytometer if it is not available in the cytometer list
                CytInformation cyt = _cytometerList.Find(cytParams => cytParams.CytometerType.Equals(cytInfo.CytometerType, StringComparison.InvariantCultureIgnoreCase));
                // The match is case-insensitive. For example, with stored types "X" and "Y" and a
                // list holding only "x", "Y" is deleted and "X" is kept.
                if (cyt == null)
                {
                    this.CytInfoListManager.DeleteCytoInfo(cytInfo.CytometerType);
                }
            }

            // Every listed cytometer is written back here, not only the default one.
            foreach (CytInformation cytInfo in _cytometerList)
            {
                // The default is found by exact, case-sensitive Equals against the constant, and
                // the settings block below runs for that entry only.
                if (cytInfo.CytometerType.Equals(Constants.DefaultCytoName))
                {
                    //Default cytometer setting write back to UI level
                    Settings.Default.User_Options_LinearMin = cytInfo.LinearAxis.Min;
                    Settings.Default.User_Options_LinearMax = cytInfo.LinearAxis.Max;
                    Settings.Default.User_Options_LogMin = cytInfo.LogAxis.Min;
                    Settings.Default.User_Options_LogMax = cytInfo.LogAxis.Max;
                    Settings.Default.User_Options_LogDecades = cytInfo.LogAxis.Decades;
                    Settings.Default.User_Options_LogicleMin = cytInfo.LogicleAxis.Min;
                    Settings.Default.User_Options_LogicleMax = cytInfo.LogicleAxis.Max;
                    Settings.Default.User_Options_LogicleDecades = cytInfo.LogicleAxis.Decades;
                    Settings.Default.User_Options_LogicleWidth = cytInfo.LogicleAxis.Width;

                    // Requires Priority to hold at least three entries here and four for the call
                    // below; fewer would throw IndexOutOfRangeException.
                    Settings.Default.User_Options_FirstSignalMeasurement = cytInfo.Priority[0];
                    Settings.Default.User_Options_SecondSignalMeasurement = cytInfo.Priority[1];
                    Settings.Default.User_Options_ThirdSignalMeasurement = cytInfo.Priority[2];

                    // The global default priority gets four measurements followed by
                    // SignalMeasurement.Unknown, while only the first three go into the UI
                    // settings.
                    Analysis.SetDefaultSignalPriority(new SignalMeasurement[] { cytInfo.Priority[0], cytInfo.Priority[1], cytInfo.Priority[2], cytInfo.Priority[3], SignalMeasurement.Unknown });
                    Settings.Default.User_Options_DataSetFormula = cytInfo.DataSetIdentifier;

                    // Scale mode is stored as text in the UI settings and set as the live global
                    // mode, then converted back from that text into the core settings. The core
                    // settings are saved right away, but nothing in this method saves the UI
                    // settings.
                    Settings.Default.User_Options_ScaleMode = ScaleModeOptionsPagePresenter.ConvertToTextFromScaleMode(cytInfo.CytScaleMode);
                    ScaleModeGlobal.CurrentMode = cytInfo.CytScaleMode;
                    Core.Properties.Settings.Default.User_Options_ScaleMode = ScaleModeGlobal.ConvertToScaleModeFromText(Settings.Default.User_Options_ScaleMode);                    
                    Core.Properties.Settings.Default.Save();

                    // Quadrant naming goes to the UI settings here, and to the core settings
                    // through SaveforCore after the record is stored.
                    Settings.Default.User_Options_Quadrant_IsDefault = cytInfo.QuadrantGateName.IsDefault;
                    Settings.Default.User_Options_Quadrant_BaseName = cytInfo.QuadrantGateName.BaseName;
                    Settings.Default.User_Options_Quadrant_LeftUp = cytInfo.QuadrantGateName.LeftUpName;
                    Settings.Default.User_Options_Quadrant_LeftDown = cytInfo.QuadrantGateName.LeftDownName;
                    Settings.Default.User_Options_Quadrant_RightUp = cytInfo.QuadrantGateName.RightUpName;
                    Settings.Default.User_Options_Quadrant_RightDown = cytInfo.QuadrantGateName.RightDownName;
                    Settings.Default.User_Options_Quadrant_IncrementWay = cytInfo.QuadrantGateName.ConvertToTextFromIncrementMode(cytInfo.QuadrantGateName.IncrementWay);

                    Settings.Default.User_Options_CytoAbsCntCalibrationFactor = cytInfo.CytoAbsCntCalibrationFactor;
                    
                    Settings.Default.User_Options_LISSampleID = cytInfo.SampleID;
                }

                // UpdateCytoInfo and SaveSettings run once per cytometer, so storage is saved
                // after every entry.
                this.CytInfoListManager.UpdateCytoInfo(cytInfo);
                this.CytInfoListManager.SaveSettings();
                // Quadrant names are written to the core settings only for the default cytometer,
                // so they match the UI settings.
                if (cytInfo.CytometerType.Equals(Constants.DefaultCytoName))
                {
                    this.SaveforCore(cytInfo);
                }
            }
        }

        /// <summary>
        /// Copies quadrant naming into the core project's settings; like the UI settings, these
        /// are written for the default cytometer only.
        /// </summary>
        private void SaveforCore(CytInformation cytInfo)
        {
            // The core base-name key is User_Options_Quadrant_Base. No Save follows these
            // assignments in this method, because the core Save in Apply runs before SaveforCore
            // is called.
            Core.Properties.Settings.Default.User_Options_Quadrant_Base = cytInfo.QuadrantGateName.BaseName;
            Core.Properties.Settings.Default.User_Options_Quadrant_LeftUp = cytInfo.QuadrantGateName.LeftUpName;
            Core.Properties.Settings.Default.User_Options_Quadrant_LeftDown = cytInfo.QuadrantGateName.LeftDownName;
            Core.Properties.Settings.Default.User_Options_Quadrant_RightUp = cytInfo.QuadrantGateName.RightUpName;
            Core.Properties.Settings.Default.User_Options_Quadrant_RightDown = cytInfo.QuadrantGateName.RightDownName;
            Core.Properties.Settings.Default.User_Options_Quadrant_IncrementWay = cytInfo.QuadrantGateName.ConvertToTextFromIncrementMode(cytInfo.QuadrantGateName.IncrementWay);
            Core.Properties.Settings.Default.User_Options_Quadrant_IsDefault = cytInfo.QuadrantGateName.IsDefault;
        }
    }
}
