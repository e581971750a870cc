using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// Auto generate compensation sheet
    /// </summary>
    [Serializable]
    public class CreateCompensationProtocolAction : BaseAction
    {
        /// <summary>
        /// Forward scatter
        /// </summary>
        private const string Forward = "FS";

        /// <summary>
        /// Side scatter
        /// </summary>
        private const string Side = "SS";

        /// <summary>
        /// Initializes a new instance of the <see cref="CreateCompensationProtocolAction"/> class.
        /// </summary>
        public CreateCompensationProtocolAction()
        {
        }

        /// <inheritdoc />
        public override string Description
        {
            get { return Properties.Resources.CreateCompensationProtocolAction_Description; }
        }

        /// <inheritdoc />
        protected override void Execute(IModel model)
        {
            Execute(model as AnalysisModel);
        }

        /// <summary>
        /// Execute the action
        /// </summary>
        /// <param name="model">The model to execute action</param>
        private static void Execute(AnalysisModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            // Assumes SelectedEntryIndex points to a valid entry; an index of -1 would throw here.
            WorklistEntry selected = model.Worklist[model.Worklist.SelectedEntryIndex];
            // A long-operation cursor is started here, and this method never ends it on any path,
            // including the early returns.
            MouseUtilities.BeginLongOperation();
            // The chosen algorithm is remembered as the default before any early return, so it is
            // saved even when no sheets are built.
            Settings.Default.LastUsedCompensationAlgorithm = selected.CompensationAlgorithm; // Save the current algorithm so next time the default algorithm uses this one.
            // The master is the first child that is not a sample slide; with no such child the
            // compensation is left untouched.
            int masterIndex = FindMaster(selected);
            if (masterIndex == -1)
            {
                return;
            }

            // The parent takes the master's data set before compensation is cleared on the parent
            // and on every child.
            selected.Children[masterIndex].DataSet.CopyTo(selected.DataSet, true);
            selected.Protocol.Compensation.Clear();
            foreach (WorklistEntry child in selected.Children)
            {
                child.Protocol.Compensation.Clear();
            }

            // Detector names come from the master's protocol before the clear loop, which did
            // clear them too. The list is copied with ToList, so it is taken at this point.
            List<string> fluorochromes = selected.Children[masterIndex].Protocol.Compensation.CompensatedDetectorNames.ToList();
            if (fluorochromes.Count == 0)
            {
                return;
            }

            int firstControlIndex = -1;
            AnalysisCompensationProtocolGenerator helper = new AnalysisCompensationProtocolGenerator(selected, fluorochromes);
            List<Gate> controlPopulationGates = new List<Gate>();
            for (int i = 0; i < fluorochromes.Count; i++)
            {
                Gate controlPopulationGate = null;
                // Returns -1 when no detector control matches; Find is then called with -1, and a
                // null result causes a skip.
                int controlIndex = GetDetectorControlIndex(selected, fluorochromes[i]);
                DataSetRef dsRef = selected.Protocol.DataSetRefs.Find(controlIndex);
                if (dsRef == null) // For a single stain control there might be no previously written data for another control
                {
                    continue;
                }

                // Records the first control that has data, which becomes the selected child unless
                // an autofluorescence or retained control takes priority.
                if (firstControlIndex == -1)
                {
                    firstControlIndex = controlIndex;
                }

                switch (selected.CompensationAlgorithm)
                {
                    case CompensationAlgorithm.NewPeakAlign:
                        controlPopulationGate = helper.CreateSpilloverSheetPositiveNegative(fluorochromes[i], dsRef);
                        break;
                    case CompensationAlgorithm.PeakAlign:
                    case CompensationAlgorithm.LogMedian:
                        controlPopulationGate = helper.CreateSpilloverSheetPositiveOnly(fluorochromes[i], dsRef);
                        break;
                    default:
                        // Any algorithm added to the enum must be handled here, or every sheet
                        // generation will throw.
                        throw new NotImplementedException("Invalid enum value");
                }

                if (controlPopulationGate != null)
                {
                    controlPopulationGates.Add(controlPopulationGate);
                }
            }

            LinkControlPopulationGates(selected, controlPopulationGates);

            // If there exists an autofluorescence control, that DataSetRef gets processed.
            var autofluorControl = selected.Children.Where(WE => WE.ComponentType == ComponentType.Autofluorescence);
            // The autofluorescence sheet is built only when there is exactly one such control;
            // none or several are skipped.
            if (autofluorControl.Count() == 1)
            {
                int autofluorIndex = selected.Children.IndexOf(autofluorControl.First());
                helper.CreateAutofluorescenceSheet(selected.Protocol.DataSetRefs.Find(autofluorIndex));

                if (firstControlIndex == -1)
                {
                    firstControlIndex = autofluorIndex;
                }
            }

            int verificationIndex = -1;
            for (int i = 0; i < selected.Children.Count; i++)
            {
                if (selected.Children[i].ComponentType == ComponentType.Retained)
                {
                    verificationIndex = i;
                    // A retained control always wins the selection over the detector and
                    // autofluorescence choices made earlier.
                    firstControlIndex = i;
                    break;
                }
            }

            if (firstControlIndex != -1)
            {
                for (int i = 0; i < selected.Children.Count; i++)
                {
                    // Exactly one child ends up selected; when no candidate was found the existing
                    // selection is kept.
                    selected.Children[i].IsSelected = i == firstControlIndex;
                }
            }

            if (verificationIndex != -1)
            {
                helper.CreateVerificationSheet(selected.Protocol.DataSetRefs.Find(verificationIndex));
            }
        }

        /// <summary>
        /// Link the control population gates with a linked gate constraint
        /// </summary>
        /// <param name="selected">Gates' Worklist</param>
        /// <param name="controlPopulationGates">Gates in controls</param>
        private static void LinkControlPopulationGates(WorklistEntry selected, List<Gate> controlPopulationGates)
        {
            // Linking needs at least two gates: the constraint is built from the first pair and
            // every later gate is joined to it.
            if (controlPopulationGates.Count >= 2)
            {
                // Setup a gate constraint to force the gates to share the same definition
                LinkedGateConstraint lgc = selected.Protocol.GateConstraints.AddLinkedGateConstraint(controlPopulationGates[0], controlPopulationGates[1]);
                for (int i = 2; i < controlPopulationGates.Count; i++)
                {
                    lgc.Link(controlPopulationGates[i]);
                }
            }
        }

        /// <summary>
        /// Find the index of the master control inside the worklist entry's children collection
        /// Searches from the first child going towards last
        /// </summary>
        /// <param name="selected">Selected worklist entry</param>
        /// <returns>Index of master control, starting from 0</returns>
        private static int FindMaster(WorklistEntry selected)
        {
            int masterIndex = -1;
            for (int i = 0; i < selected.Children.Count; i++)
            {
                if (selected.Children[i].ComponentType != ComponentType.SampleSlide)
                {
                    masterIndex = i;
                    break;
                }
            }

            return masterIndex;
        }

        /// <summary>
        /// Get detector control index
        /// </summary>
        /// <param name="parent">Parent worklist entry</param>
        /// <param name="detector">Detector name</param>
        /// <returns>Index of the single stain control worklist entry, starting from 0</returns>
        private static int GetDetectorControlIndex(WorklistEntry parent, string detector)
        {
            for (int i = 0; i < parent.Children.Count; i++)
            {
                WorklistEntry worklistEntry = parent.Children[i];
                if (worklistEntry.ComponentType == ComponentType.Detector && worklistEntry.ControlDetector == detector)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
