/*
 * Disables each measurement of a selection in its protocol's acquisition settings. It then lets
 * the protocol drop measurements it no longer uses, refresh its measurement list and invalidate
 * its compensation.
 */
namespace SELRODEX.Kaluza.Model
{
    using System;

    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model.Properties;

    [Serializable]
    public class DisableMeasurement : BaseAction
    {
        public DisableMeasurement(MeasurementSelection selection)
            : base(selection)
        {
            // The base constructor has already received the selection, but a null selection still
            // ends construction with ArgumentNullException.
            if (selection == null)
            {
                throw new ArgumentNullException("selection");
            }
        }

        public override string Description
        {
            get
            {
                return Resources.DisableMeasurementActionDescription;
            }
        }

        public MeasurementSelection Selection
        {
            get { return (MeasurementSelection)base.Selection; }
        }

        protected override void Execute(IModel model)
        {
            var acquisitionSettings = this.Selection.Protocol.AcquisitionSettings;
            foreach (var measurement in this.Selection.Measurements)
            {
                acquisitionSettings.DisableMeasurement(measurement);
            }

            // These three calls run once after the loop and in this order: unused measurements are
            // removed before UpdateMeasurements, and compensation is invalidated last.
            this.Selection.Protocol.RemoveUnusedMeasurements();
            this.Selection.Protocol.UpdateMeasurements();
            this.Selection.Protocol.Compensation.Invalidate();
        }
    }
}
