/*
 * Works out the gate for one overlay statistics row and collects the row's errors. For an
 * input-gate row, UpdateComputeEngineDefinitions takes the overlay parameter's gate as it is. For
 * any other row, a StatisticsMarkerGate turns the row's marker into a compute-engine range gate
 * and its id becomes GateId. IgnoreClear is raised while that id is assigned, so ClearValues does
 * not delete the gate that was just built. Failures from building the gate go into a separate
 * ErrorContainer, which is merged with the base row's errors.
 */
using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Plot
{
    internal class OverlayStatisticsRow : GateStatisticsRow
    {
        /// <summary>
        /// True only while SetGateIdWithoutClear is running; while it is set, ClearValues keeps
        /// MarkerGate's engine gate.
        /// </summary>
        private bool IgnoreClear;

        /// <summary>
        /// Holds only failures from building the marker's engine gate; base.Errors holds the rest.
        /// </summary>
        private readonly PlotErrorContainer ErrorContainer;

        public OverlayStatisticsRow(IStatisticsHost host)
            : base(host)
        {
            MarkerGate = new StatisticsMarkerGate();
            ErrorContainer = new PlotErrorContainer();
        }

        public OverlayParameter OverlayParameter { get; set; }
        public StatisticsMarkerGate MarkerGate { get; private set; }
        public StatisticsGate StatisticsGate { get; set; }
        
        public override void UpdateComputeEngineDefinitions()
        {
            // Clearing first means an error from an earlier failed build does not stay after a
            // build that succeeds.
            ErrorContainer.Clear(Host);
            Exception exception = null;
            if (IsInputGate)
                GateId = OverlayParameter.Gate;
            else
            {
                try
                {
                    // If StatisticsGate.Gate is not a MarkerGate, the cast gives null and Update
                    // deletes any held engine gate and returns null, so the row ends up with no
                    // gate id.
                    SetGateIdWithoutClear(MarkerGate.Update(StatisticsGate.Gate as MarkerGate, OverlayParameter));
                }
                catch (Exception ex)
                {
                    GateId = null;
                    // The exception is kept until after the base update, so the base still runs
                    // with the null GateId before the error is recorded.
                    exception = ex;
                }
            }
            base.UpdateComputeEngineDefinitions();
            if (exception != null)
                ErrorContainer.Add(Host, exception);
        }

        public override void ClearValues()
        {
            // Skipped during SetGateIdWithoutClear, so clearing values then does not delete the
            // marker gate that the new GateId points to.
            if (!IgnoreClear)
                MarkerGate.Clear();
            base.ClearValues();
        }

        /// <summary>
        /// Overlay row colors depend on gate color. So in this class we cannot update row color using Protocol color
        /// Hence we are overriding row color update to return false.
        /// It returns false always.
        /// </summary>
        /// <returns>false, always</returns>
        public override bool UpdateColor()
        {
            return false;
        }

        /// <summary>
        /// Either there is an error in the layouted StatisticsRow or in the measured one
        /// </summary>
        public override bool HasErrors
        {
            get { return ErrorContainer.HasErrors || base.HasErrors; }
        }

        public override IEnumerable<KaluzaException> Errors
        {
            get
            {
                // If only one side has errors, that side's list is returned as it is; only when
                // both have errors are they copied into a new container.
                if (!base.HasErrors) return ErrorContainer.Errors;
                if (!ErrorContainer.HasErrors) return base.Errors;
                var errorContainer = new PlotErrorContainer();
                errorContainer.Add(base.Errors);
                errorContainer.Add(ErrorContainer.Errors);
                return errorContainer.Errors;
            }
        }

        private void SetGateIdWithoutClear(int? gateId)
        {
            // The earlier flag value is restored in finally, so an exception from the GateId
            // setter or a nested call still leaves IgnoreClear as it was.
            bool ignoreClear = IgnoreClear;
            IgnoreClear = true;
            try
            {
                GateId = gateId;
            }
            finally
            {
                IgnoreClear = ignoreClear;
            }
        }
    }
}
