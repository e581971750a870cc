/*
 * Sets the same description on every measurement, or on every detector, of a selection. Each
 * constructor validates the text with the matching CheckDescription method and stores the
 * description resource for its target kind. Only the measurement form sets ModifiesWorklistEntry
 * to true. Execute tells the two forms apart by casting the stored selection with as, and throws
 * InvalidOperationException if it is neither kind.
 */
namespace SELRODEX.Kaluza.Model
{
    using System;

    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model.Properties;

    [Serializable]
    public class SetDescription : BaseAction
    {
        private string _Description;

        /// <summary>
        /// Stays false when the detector constructor is used, since only the measurement
        /// constructor sets it.
        /// </summary>
        private bool _ModifiesWorklistEntry;

        internal string NewDescription { get; set; }

        public SetDescription(DetectorSelection selection, string description)
            : base(selection)
        {
            if (selection == null)
            {
                throw new ArgumentNullException("selection");
            }

            Detector.CheckDescription(description);

            this.NewDescription = description;
            this._Description = Resources.SetDetectorDescriptionActionDescription;
        }

        public SetDescription(MeasurementSelection selection, string description)
            : base(selection)
        {
            if (selection == null)
            {
                throw new ArgumentNullException("selection");
            }

            this._ModifiesWorklistEntry = true;

            Measurement.CheckDescription(description);

            this.NewDescription = description;
            this._Description = Resources.SetDescriptionActionDescription;
        }

        public override string Description
        {
            get
            {
                return this._Description;
            }
        }

        public override bool ModifiesWorklistEntry
        {
            get
            {
                return this._ModifiesWorklistEntry;
            }
        }

        public MeasurementSelection MeasurementSelection
        {
            // Returns null instead of throwing when the selection is another kind; Execute relies
            // on this to choose a branch.
            get { return base.Selection as MeasurementSelection; }
        }

        public DetectorSelection DetectorSelection
        {
            get { return base.Selection as DetectorSelection; }
        }

        protected override void Execute(IModel model)
        {
            if (this.MeasurementSelection == null && this.DetectorSelection == null)
            {
                throw new InvalidOperationException("invalid target reference.");
            }

            // The measurement branch is tested first; the detector branch runs only when the
            // selection is not a MeasurementSelection.
            if (this.MeasurementSelection != null)
            {
                foreach (var measurement in this.MeasurementSelection.Measurements)
                {
                    measurement.Description = this.NewDescription;
                }
            }
            else if (this.DetectorSelection != null)
            {
                foreach (var detector in this.DetectorSelection.Detectors)
                {
                    detector.Description = this.NewDescription;
                }
            }
        }
    }
}
