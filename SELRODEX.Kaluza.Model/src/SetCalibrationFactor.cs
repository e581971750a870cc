/*
 * Applies one calibration factor to every entry of a worklist selection. The value is stored when
 * the action is built, and Execute writes it to each entry through SetCalibrationFactor after
 * calling CheckNotDisposed on that entry. ModifiesWorklistEntry returns false for this action.
 */
namespace SELRODEX.Kaluza.Model
{
    using System;

    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model.Properties;

    [Serializable]
    public class SetCalibrationFactor : BaseAction
    {
        private int CalibrationFactor;

        public SetCalibrationFactor(WorklistModelSelection selection, int calibrationFactor)
            : base(selection)
        {
            if (selection == null)
            {
                throw new ArgumentNullException("selection");
            }

            this.CalibrationFactor = calibrationFactor;
        }

        public override string Description
        {
            get
            {
                return Resources.SetCalibrationFactorActionDescription;
            }
        }

        public override bool ModifiesWorklistEntry
        {
            get
            {
                return false;
            }
        }

        public WorklistModelSelection Selection
        {
            get { return (WorklistModelSelection)base.Selection; }
        }

        protected override void Execute(IModel model)
        {
            foreach (var entry in this.Selection.Entries)
            {
                // The disposal check runs per entry just before the write, so entries earlier in
                // the loop are already updated if a later one throws.
                entry.CheckNotDisposed();
                entry.SetCalibrationFactor(this.CalibrationFactor);
            }
        }
    }
}
