/*
 * Edits how many decimal places compensation values use. The constructor reads the user setting,
 * Apply writes it back, and RestoreDefaults resets it from the default setting through the
 * property. The setter checks the value against the configured minimum and maximum and throws
 * InvalidOperationException when it is out of range.
 */
using System;
using SELRODEX.Kaluza.Model;
using System.Windows;

namespace SELRODEX.Kaluza.UI.Common
{
    public class CompensationOptionsPagePresenter : BaseOptionsPagePresenter
    {
        private int _NumberDecimalPlaces;

        public CompensationOptionsPagePresenter()
        {
            _NumberDecimalPlaces = SELRODEX.Kaluza.UI.Properties.Settings.Default.User_Options_Compensation_NumberDecimalPlaces;
        }

        public override string CategoryName
        {
            get
            {
                return SELRODEX.Kaluza.UI.Properties.Resources.Common_Options_Compensation;
            }
        }

        public override void Apply()
        {
            SELRODEX.Kaluza.UI.Properties.Settings.Default.User_Options_Compensation_NumberDecimalPlaces = NumberDecimalPlaces;
        }

        public override void RestoreDefaults()
        {
            // Goes through the setter, so a default outside the configured range would throw, and
            // OnChanged fires if the value differs.
            NumberDecimalPlaces = SELRODEX.Kaluza.UI.Properties.Settings.Default.Default_Options_Compensation_NumberDecimalPlaces;
        }

        public int NumberDecimalPlaces
        {
            get
            {
                return _NumberDecimalPlaces;
            }
            set
            {
                if (_NumberDecimalPlaces != value)
                {
                    // Both bounds are inclusive: with bounds 0 and 6, 6 is accepted and 7 throws.
                    // The check runs only on a real change, so assigning the current value never
                    // throws.
                    if ( (value < Properties.Settings.Default.Options_MinDecimalPlaces)
                        || (value > Properties.Settings.Default.Options_MaxDecimalPlaces)
                        )
                    {
                        throw new InvalidOperationException("Setting NumberDecimalPlaces outside of the allowable range");
                    }

                    _NumberDecimalPlaces = value;
                    OnChanged();
                }
            }
        }
    }
}
