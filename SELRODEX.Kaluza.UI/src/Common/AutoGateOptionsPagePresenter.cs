/*
 * Options-page presenter for auto-gate sensitivity and movement. It loads both values from user
 * settings and lets the bound view edit them, raising a change notification on each edit. Apply
 * writes both values back, RestoreDefaults reloads them from the default settings, and HasErrors
 * reports when either value falls outside 0 to 100.
 */
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Common
{
    internal class AutoGateOptionsPagePresenter : BaseOptionsPagePresenter
    {
        private int _sensitivity;
        private int _movement;

        public int Sensitivity
        {
            get { return _sensitivity; }
            set
            {
                _sensitivity = value;
                // OnChanged raises PropertyChanged with an empty property name, which tells
                // bindings to refresh every property, HasErrors included.
                OnChanged();
            }
        }

        public int Movement
        {
            get { return _movement; }
            set
            {
                _movement = value;
                OnChanged();
            }
        }

        public AutoGateOptionsPagePresenter()
        {
            this.Sensitivity = Settings.Default.User_Options_AutoGate_Sensitivity;
            this.Movement = Settings.Default.User_Options_AutoGate_Movement;
        }

        public override string CategoryName
        {
            get
            {
                return Properties.Resources.Common_Options_AutoGate;
            }
        }

        public override void Apply()
        {
            // Apply does not check HasErrors itself and does not call Save on the settings; it
            // only assigns the two values.
            Settings.Default.User_Options_AutoGate_Sensitivity = this.Sensitivity;
            Settings.Default.User_Options_AutoGate_Movement = this.Movement;
        }

        public override void RestoreDefaults()
        {
            this.Sensitivity = Settings.Default.Default_Options_AutoGate_Sensitivity;
            this.Movement = Settings.Default.Default_Options_AutoGate_Movement;
        }

        public override bool HasErrors
        {
            get
            {
                return this.CheckSensitivity() || this.CheckMovement();
            }
        }

        private bool CheckSensitivity()
        {
            // Both ends are inclusive: 0 and 100 pass, while -1 or 101 flags an error.
            if (this._sensitivity < 0 || this._sensitivity > 100)
            {
                return true;
            }

            return false;
        }

        private bool CheckMovement()
        {
            // Same inclusive 0 to 100 rule as sensitivity, checked on the backing field.
            if (this._movement < 0 || this._movement > 100)
            {
                return true;
            }

            return false;
        }
    }
}
