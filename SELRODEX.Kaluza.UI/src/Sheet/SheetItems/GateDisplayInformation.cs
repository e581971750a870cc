using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    /// Stores and manages the display information for Gate combination.
    /// </summary>
    public class GateDisplayInformation
    {
        /// <summary>
        /// Constructs a Data Display of the given gate.
        /// </summary>
        /// <param name="source">
        /// Gate use to construct the GateDisplayInformation.
        /// Specify <e>null</e> to construct an ungated display.
        /// </param>
        public GateDisplayInformation( Gate source )
        {
            // A null gate stands for the "ungated" entry rather than an error.
            if( source != null )
            {
                ActualName = source.Name;
                DisplayName = source.Name;
                IsColorEnabled = source.IsColorEnabled;
                if( source.IsColorEnabled )
                    Color = source.Color;
                else
                    Color = null;
            }
            else
            {
                // ActualName holds the identifier that marks the ungated option, and DisplayName
                // holds the localized label. Code that matches the ungated entry must compare
                // ActualName, never DisplayName.
                ActualName = Ungated_Identifier;
                DisplayName = Properties.Resources.Sheet_Ungated;
                Color = null;
                IsColorEnabled = false;
            }
        }

        /// <summary>
        /// Gets the actual name of the gate. 
        /// This may be Ungated_Identifier if no gate is assigned to this display.
        /// </summary>
        public string ActualName { get; private set; }
        /// <summary>
        /// Gets the name that should be used to display in a user interface.
        /// </summary>
        public string DisplayName { get; private set; }
        /// <summary>
        /// Gets the common color for the gate and all combined gates.
        /// This may be null if no color is defined or the gates have differning colors.
        /// </summary>
        public ColorPattern? Color { get; private set; }
        /// <summary>
        /// Indicates whether this gate display should be highlighted.
        /// </summary>
        public bool Highlight { get; set; }
        /// <summary>
        /// Gets whether color is enabled for all used gates.
        /// </summary>
        public bool? IsColorEnabled { get; private set; }
        public const string Ungated_Identifier = ""; // Do not change this string; used to ID the Ungated option

        /// <summary>
        /// Folds one more gate into the combined colour state. Call it once per extra gate after
        /// constructing from the first. For example, start with a red enabled gate, then merge a
        /// blue enabled gate: Color becomes null and IsColorEnabled stays true. Merging a disabled
        /// gate after that sets IsColorEnabled to null. otherGate must not be null.
        /// </summary>
        public void MergeColorInfo( Gate otherGate )
        {
            if( otherGate.IsColorEnabled )
            {
                // When IsColorEnabled is null this branch is skipped, and a colour that differs
                // from the current one is cleared.
                if( IsColorEnabled == false )
                    Color = otherGate.Color; // If the previous gates were not color enabled, use this gate's color
                else if( Color != otherGate.Color ) // If this gate is color enabled and is different than previous gates, then clear the color property
                    Color = null;
            }

            // Once IsColorEnabled becomes null it stays null, because no gate's bool ever equals
            // null.
            if( otherGate.IsColorEnabled != IsColorEnabled )
                IsColorEnabled = null; // If gate colors were present but are not consistent
        }
    } // class GateDisplayInformation
} // namespace
