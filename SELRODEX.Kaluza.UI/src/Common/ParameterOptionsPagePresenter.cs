/*
 * Presents a four-slot priority order of signal measurements for the options dialog. The array
 * comes from the current cytometer when it has one, otherwise from user settings, with slot 3
 * filled by the first measurement not already used. Property setters go through MeasurementSetter,
 * raise OnChanged and mirror each slot into the current cytometer's priority. UpdateDisplay
 * reloads the slots from a given cytometer, and RestoreDefaults resets the first three.
 */
using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Core.Utilities;
using SELRODEX.Kaluza.Model.Utility;

namespace SELRODEX.Kaluza.UI.Common
{
    public class ParameterOptionsPagePresenter : CytBaseOptionsPagePresenter
    {
        public ParameterOptionsPagePresenter()
            : base()
        {
            if( CurrentCyto != null && CurrentCyto.Priority != null )
            {
                // Arrays are reference types, so this shares the cytometer's array: later writes
                // to Priority also change CurrentCyto.Priority.
                this.Priority = CurrentCyto.Priority;
                return;
            }

            // No cytometer has been opened - use application defaults
            this.Priority[0] = Properties.Settings.Default.User_Options_FirstSignalMeasurement;
            this.Priority[1] = Properties.Settings.Default.User_Options_SecondSignalMeasurement;
            this.Priority[2] = Properties.Settings.Default.User_Options_ThirdSignalMeasurement;
            // Slot 3 takes the first value, in Enum.GetValues order, that is neither Unknown nor
            // in slots 0 to 2; with Height, Area and Width in the first three, it gets the next
            // remaining measurement. If none remains, slot 3 keeps its default value.
            foreach( SignalMeasurement measurement in Enum.GetValues( typeof( SignalMeasurement ) ) )
            {
                if( measurement != SignalMeasurement.Unknown
                    && ( measurement != this.Priority[0] )
                    && ( measurement != this.Priority[1] )
                    && ( measurement != this.Priority[2] ) )
                {
                    this.Priority[3] = measurement;
                    break;
                }
            }
        }

        private string _selectedCyt = null;

        public override string CategoryName
        {
            get { return Properties.Resources.Common_Options_Parameter; }
        }

        /// <summary>
        /// Slots 0 to 2 back the three public properties; slot 3 holds the remaining measurement.
        /// </summary>
        private SignalMeasurement[] Priority = new SignalMeasurement[4];

        /// <summary>
        /// Fills priValue from the Default_ settings rather than the User_ ones. It is passed by
        /// ref so that a null array can be replaced with a new four-slot one. Slot 3 is picked the
        /// same way as in the constructor.
        /// </summary>
        private void InitPriority(ref SignalMeasurement[] priValue)
        {
            if (priValue == null)
            {
                priValue = new SignalMeasurement[4];
            }

            priValue[0] = Properties.Settings.Default.Default_Options_FirstSignalMeasurement;
            priValue[1] = Properties.Settings.Default.Default_Options_SecondSignalMeasurement;
            priValue[2] = Properties.Settings.Default.Default_Options_ThirdSignalMeasurement;
            foreach (SignalMeasurement measurement in Enum.GetValues(typeof(SignalMeasurement)))
            {
                if (measurement != SignalMeasurement.Unknown
                    && (measurement != priValue[0])
                    && (measurement != priValue[1])
                    && (measurement != priValue[2]))
                {
                    priValue[3] = measurement;
                    break;
                }
            }
        }

        public override void RestoreDefaults()
        {
            // Cytometers that CytKeyWords.IsBDCyt accepts get a fixed Height, Area, Width order,
            // which is also written straight into CurrentCyto.Priority; all others take the
            // Default_ settings. Slot 3 is not recomputed in either case.
            if( CurrentCyto != null && CytKeyWords.IsBDCyt( CurrentCyto.CytometerType ) )
            {
                this.FirstSignalMeasurement = SignalMeasurement.Height;
                this.SecondSignalMeasurement = SignalMeasurement.Area;
                this.ThirdSignalMeasurement = SignalMeasurement.Width;
                CurrentCyto.Priority[0] = FirstSignalMeasurement;
                CurrentCyto.Priority[1] = SecondSignalMeasurement;
                CurrentCyto.Priority[2] = ThirdSignalMeasurement;
            }
            else
            {
                this.FirstSignalMeasurement = Properties.Settings.Default.Default_Options_FirstSignalMeasurement;
                this.SecondSignalMeasurement = Properties.Settings.Default.Default_Options_SecondSignalMeasurement;
                this.ThirdSignalMeasurement = Properties.Settings.Default.Default_Options_ThirdSignalMeasurement;
            }
            
        }

        public SignalMeasurement FirstSignalMeasurement
        {
            get { return Priority[0]; }
            // Each setter updates the local array through SetAndSwap and raises OnChanged. It then
            // copies the value into the same slot of the current cytometer's priority when a
            // cytometer is open.
            set
            {
                this.MeasurementSetter( 0, value );
                if (CurrentCyto != null)
                {
                    CurrentCyto.Priority[0] = value;
                }
            }
        }

        public SignalMeasurement SecondSignalMeasurement
        {
            get { return Priority[1]; }
            set
            {
                this.MeasurementSetter( 1, value );
                if (CurrentCyto != null)
                {
                    CurrentCyto.Priority[1] = value;
                }
            }
        }

        public SignalMeasurement ThirdSignalMeasurement
        {
            get { return Priority[2]; }
            set
            {
                this.MeasurementSetter( 2, value );
                if (CurrentCyto != null)
                {
                    CurrentCyto.Priority[2] = value;
                }
            }
        }

        private void MeasurementSetter(
            int index,
            SignalMeasurement value )
        {
            BaseOptionsPagePresenter.SetAndSwap<SignalMeasurement>( Priority, index, value );
            this.OnChanged();
        }

        protected override void UpdateDisplay(CytInformation cytPara )
        {
            // A null cytometer leaves the page unchanged.
            if( cytPara == null )
            {
                return;
            }

            // A cytometer without a priority array gets one built from the Default_ settings, and
            // that array is stored back on cytPara.
            if (cytPara.Priority == null)
            {
                SignalMeasurement[] temp = new SignalMeasurement[4];
                InitPriority( ref temp);
                cytPara.Priority = temp;
            }

            // Priority now shares cytPara's array; reassigning the three slots through the setters
            // raises OnChanged and mirrors them to CurrentCyto.
            this.Priority = cytPara.Priority;
            this.FirstSignalMeasurement = this.Priority[0];
            this.SecondSignalMeasurement = this.Priority[1];
            this.ThirdSignalMeasurement = this.Priority[2];
        }
    }
}
