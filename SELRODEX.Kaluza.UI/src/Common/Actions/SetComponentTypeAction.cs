using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;
using System;

namespace SELRODEX.Kaluza.UI.Common.Actions
{
    /// <summary>
    /// Sets the component type and control detector of a child of a worklist entry.
    /// </summary>
    [Serializable]
    public class SetComponentTypeAction : BaseAction
    {
        /// <summary>
        /// The child is identified by its position, so the index must still be valid for the entry
        /// when Execute runs.
        /// </summary>
        private readonly int ChildIndex;
        private readonly ComponentType NewComponentType;
        private readonly string ControlDetector;

        /// <summary>
        /// Constructor for a SetComponentTypeAction
        /// </summary>
        /// <param name="selection">The selection that identified what this action will change. (A worklist entry)</param>
        /// <param name="childIndex">The index of the child (i.e. a sample/control within the entry) that the component type
        /// should be set to newComponentType</param>
        /// <param name="newComponentType">The requested component type for the child specified.</param>
        /// <param name="controlDetector">The control detector string that should be tied to this action - deleting or changing component</param>
        public SetComponentTypeAction(WorklistModelSelection selection, int childIndex, ComponentType newComponentType, string controlDetector)
            : base(selection)
        {
            ChildIndex = childIndex;
            NewComponentType = newComponentType;
            ControlDetector = controlDetector; 
        }

        /// <summary>
        /// Gets the description of this action
        /// </summary>
        public override string Description
        {
            get { return Properties.Resources.SetComponentTypeAction_Description; }
        }

        /// <summary>
        /// Gets the current selection let back as a WorklistModelSelection type.
        /// (base.Selection is type ISelection)
        /// </summary>
        public WorklistModelSelection Selection
        {
            get { return (WorklistModelSelection)base.Selection; }
        }

        /// <summary>
        /// Instructs the action to perform as it was intended to.
        /// In this case set the component types for the indicated child of a given worklist entry.
        /// </summary>
        /// <param name="model">the model the action is to perform upon.</param>
        protected override void Execute(IModel model)
        {
            WorklistEntry entry = Selection.Entry;

            //Giving a control detector string implies this is a control.
            //Giving an empty string implies this is a sample.
            entry.Children[ChildIndex].ComponentType = NewComponentType;
            // The detector is set even for non-control types; callers pass an empty string for a
            // sample.
            entry.Children[ChildIndex].ControlDetector = ControlDetector;

            // Assume that only one Shot-Set is allowed to exist, flip the others to sample status as they are changed.
            // Ditto for negative and single shots.
            for (int i = 0; i < entry.Children.Count; i++)
            {
                // The child being changed is skipped, so it keeps the type and detector it was
                // just given.
                if(i != ChildIndex)
                {
                    // Only one shot-set control per detector is kept. Another shot-set control on
                    // a different detector is left alone.
                    if (NewComponentType == ComponentType.ShotSetControl)
                    {
                        // The detector comparison is ordinal string equality.
                        if (entry.Children[i].ComponentType == ComponentType.ShotSetControl &&
                            entry.Children[i].ControlDetector == ControlDetector)
                        {
                            entry.Children[i].ControlDetector = string.Empty;
                            entry.Children[i].ComponentType = ComponentType.Sample;
                        }
                    }
                    else if (NewComponentType != ComponentType.Sample)
                    {
                        // For any other control type, one child at most may hold it. Setting
                        // Sample never demotes other children.
                        if (entry.Children[i].ComponentType == NewComponentType)
                        {   //Can't have more than one of these alone. Change it to sample.
                            //Don't need to change its control detector because that only
                            //applies to shot set and is therefore not applicable to this case.
                            entry.Children[i].ComponentType = ComponentType.Sample;
                        }
                    }
                }
            }
        }
    }
}
