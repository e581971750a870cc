/*
 * Moves every measurement in a selection onto a detector named at construction, creating that
 * detector in the protocol if it does not exist. The target is stored only as a name plus an
 * optional source type. Execute resolves or adds the detector in the selection's protocol, calls
 * ChangeDetector for each measurement, and then removes measurements the protocol no longer uses.
 */
namespace SELRODEX.Kaluza.Model
{
    using System;
    using System.Linq;

    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model.Properties;

    [Serializable]
    public class SetDetector : BaseAction
    {
        private string TargetDetectorName;

        private SourceType? DetectorType;

        public SetDetector(MeasurementSelection selection, Detector newDetector)
            : base(selection)
        {
            if (selection == null)
            {
                throw new ArgumentNullException("selection");
            }

            if (newDetector == null)
            {
                throw new ArgumentNullException("newDetector");
            }

            this.TargetDetectorName = newDetector.Name;
            this.DetectorType = newDetector.SourceType;
        }

        public SetDetector(MeasurementSelection selection, string newDetector)
            : base(selection)
        {
            if (selection == null)
            {
                throw new ArgumentNullException("selection");
            }

            Detector.CheckName(newDetector);

            this.TargetDetectorName = newDetector;
            // The source type is kept only when all selected measurements share one: a single
            // shared type is stored, an empty selection gives null, and more than one distinct
            // type makes SingleOrDefault throw.
            this.DetectorType = selection.Measurements.Select(m => m.Detector.SourceType).Distinct().SingleOrDefault();
        }

        public override string Description
        {
            get
            {
                return Resources.SetDetectorActionDescription;
            }
        }

        public MeasurementSelection Selection
        {
            get { return (MeasurementSelection)base.Selection; }
        }

        protected override void Execute(IModel model)
        {
            var targetDetector = this.EnsureTargetDetectorExists(this.Selection.Protocol);

            foreach (var measurement in this.Selection.Measurements)
            {
                measurement.ChangeDetector(targetDetector);
            }

            this.Selection.Protocol.RemoveUnusedMeasurements();
        }

        private Detector EnsureTargetDetectorExists(Protocol targetProtocol)
        {
            if (!targetProtocol.Detectors.Contains(this.TargetDetectorName))
            {
                // A missing source type falls back to SourceType.Unknown when the detector has to
                // be created.
                targetProtocol.AddDetector(this.TargetDetectorName, this.DetectorType ?? SourceType.Unknown);
            }

            // The detector is looked up by name after the optional add, so an existing detector
            // with that name is reused, not replaced.
            return targetProtocol.Detectors[this.TargetDetectorName];
        }
    }
}
