/*
 * Sets the display label formula on the data sets of the selected worklist entries. A single
 * entry's own data set is set directly; for a container, either one child or every child is set.
 * The child index supplied at construction applies only when the selection holds a single entry.
 */
using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Worklist
{
    [Serializable]
    public class EditSelectedDataSetLabelFormulaAction : BaseAction
    {
        /// <summary>
        /// The label formula assigned as given, with no check on its content.
        /// </summary>
        string Formula;
        /// <summary>
        /// Child row to edit inside a container, or a negative value to edit every child.
        /// </summary>
        int CompositeChildIndex;

        public EditSelectedDataSetLabelFormulaAction(WorklistModelSelection selection, string formula, int compositeChildIndex)
            : base(selection)
        {
            Formula = formula;
            CompositeChildIndex = compositeChildIndex;
        }

        #region BaseAction
        public override string Description
        {
            get { return Resources.Worklist_ActionDescription_EditSelectedDataSetLabelFormula; }
        }
        #endregion BaseAction

        public WorklistModelSelection Selection
        {
            get { return (WorklistModelSelection)(base.Selection); }
        }

        protected override void Execute(IModel model)
        {
            // don't let multiple selections cause problems
            if (Selection.IsMultipleSelection)
            {
                // With several entries selected, one child index cannot apply to all of them, so
                // every child of each container is edited instead. The field itself is
                // overwritten, so the change persists on this action.
                CompositeChildIndex = -1;
            }

            // use the selection, since we're edting the selected datasets
            foreach (var entry in Selection.Entries)
            {
                // only edit the selected datasets
                if (!entry.IsSelected)
                {
                    continue;
                }

                if (ContainerType.None == entry.ContainerType)
                {
                    // single datasets are simple
                    EditDataSetLabelFormula(entry.DataSet);
                }
                else
                {
                    if (0 <= CompositeChildIndex)
                    {
                        // this guarentees that children make sense (we work hard to keep them in sync)
                        EditDataSetLabelFormula(entry.Children[System.Math.Min(CompositeChildIndex, entry.Children.Count - 1)].DataSet);
                    }
                    else
                    {
                        // edit the data sets of all children
                        foreach (var childEntry in entry.Children)
                        {
                            EditDataSetLabelFormula(childEntry.DataSet);
                        }
                    }
                }
            }
        }

        void EditDataSetLabelFormula(DataSet dataSet)
        {
            dataSet.DisplayFormula = Formula;
        }
    }
}
