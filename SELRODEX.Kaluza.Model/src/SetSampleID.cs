/*
 * Writes one sample ID value at a given index to every entry of a worklist selection. Index and
 * value are stored as given when the action is built. Execute calls CheckNotDisposed and then
 * SetSampleID on each entry in selection order, so entries before a failing one keep the new
 * value.
 */
namespace SELRODEX.Kaluza.Model
{
    using System;

    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model.Properties;

    [Serializable]
    public class SetSampleID : BaseAction
    {
        private int Index;

        private string Value;

        public SetSampleID(WorklistModelSelection selection, int index, string value)
            : base(selection)
        {
            if (selection == null)
            {
                throw new ArgumentNullException("selection");
            }

            this.Index = index;
            this.Value = value;
        }

        public override string Description
        {
            get
            {
                return Resources.SetSampleIDActionDescription;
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
                entry.CheckNotDisposed();
                // Every entry receives the same Index and Value pair, whether the selection holds
                // one entry or many.
                entry.SetSampleID(this.Index, this.Value);
            }
        }
    }
}
