/*
 * Links the protocols of several selected worklist entries to the protocol of the first entry. The
 * constructor records the first entry's protocol name and location, plus a comma-separated list of
 * the other entries' locations, all formatted with the current culture. Description can therefore
 * be built from these stored strings without reading the selection again. Execute treats the first
 * entry's protocol as master and calls LinkProtocolTo on each remaining protocol.
 */
namespace SELRODEX.Kaluza.Model
{
    using System;
    using System.Globalization;
    using System.Linq;

    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model.Properties;

    [Serializable]
    public class LinkProtocolsAction : BaseAction
    {
        private string MasterProtocolName;

        private string MasterLocation;

        private string SlaveLocations;

        public LinkProtocolsAction(WorklistModelSelection selection)
            : base(selection)
        {
            // A single selection is rejected because there would be no second entry to link to the
            // first.
            if (selection == null || !selection.IsMultipleSelection)
            {
                throw new ArgumentException("Selection must be non null and must contain multiple entries.", "selection");
            }

            this.MasterProtocolName = selection.Entry.Protocol.Name;
            this.MasterLocation = selection.Entry.Location.ToString(CultureInfo.CurrentCulture);
            this.SlaveLocations = string.Empty;
            // Example: entries whose locations format as A1, A2 and A3 give MasterLocation "A1"
            // and SlaveLocations "A2, A3"; the separator is written only between items, never
            // after the last.
            var siblings = selection.Entries.Skip(1).ToList();

            for (int i = 0; i < siblings.Count; i++)
            {
                var sibling = siblings[i];
                this.SlaveLocations += sibling.Location.ToString(CultureInfo.CurrentCulture);
                if (i < siblings.Count - 1)
                {
                    this.SlaveLocations += ", ";
                }
            }
        }

        public override bool CanUndo
        {
            get
            {
                return true;
            }
        }

        public override string Description
        {
            get
            {
                return string.Format(CultureInfo.CurrentCulture, Resources.LinkProtocolsActionDescription, this.MasterProtocolName, this.MasterLocation, this.SlaveLocations);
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
            var master = this.Selection.Entries.First().Protocol;
            // The protocols are gathered into a list before any linking starts, and each slave is
            // linked to the same master object.
            var slaves = this.Selection.Entries.Skip(1).Select(we => we.Protocol).ToList();

            foreach (var slave in slaves)
            {
                slave.LinkProtocolTo(master);
            }
        }
    }
}
