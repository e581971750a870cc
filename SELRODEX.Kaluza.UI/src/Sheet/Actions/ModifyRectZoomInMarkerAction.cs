namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    using System;

    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model;
    using SELRODEX.Kaluza.UI.Common.Actions;
    using SELRODEX.Kaluza.UI.Properties;

    /// <summary>
    /// Action taken when the markers of a rectangle zoom gate are modified by moving the a marker's vertices.
    /// </summary>
    [Serializable]
    public class ModifyRectZoomInMarkerAction : BaseAction, IPlotItemModificationAction
    {
        /// <summary>
        /// The _Description.
        /// </summary>
        private string _Description;
        
        /// <summary>
        /// Whether or not this action should start a new atomic interaction.
        /// </summary>
        private bool _StartsNewInteraction;

        /// <summary>
        /// X position of the corner in world coordinates.
        /// </summary>
        private double X0;

        /// <summary>
        /// Y position of the corner in world coordinates.
        /// </summary>
        private double Y0;

        /// <summary>
        /// X position of the corner in world coordinates.
        /// </summary>
        private double X1;

        /// <summary>
        /// Y position of the corner in world coordinates.
        /// </summary>
        private double Y1;

        /// <summary>
        /// A container holding the settings of the <see cref="RectangleZoomInMarker"/> being tracked by the action.
        /// </summary>
        private RectangularZoomInMarkerSettings Settings;

        /// <summary>
        /// Initializes a new instance of the <see cref="ModifyRectZoomInMarkerAction"/> class.
        /// </summary>
        /// <param name="selection">
        /// The selection of gates to be modified.
        /// </param>
        /// <param name="newInteraction">
        /// Whether or not this action should start a new atomic interaction.
        /// </param>
        /// <param name="x0">
        /// The x value of the first position in world coordinates.
        /// </param>
        /// <param name="y0">
        /// The y value of the first position in world coordinates.
        /// </param>
        /// <param name="x1">
        /// The x value of the second position in world coordinates.
        /// </param>
        /// <param name="y1">
        /// The y value of the second position in world coordinates.
        /// </param>
        public ModifyRectZoomInMarkerAction(ZoomMarkerSelection selection, bool newInteraction, double x0, double y0, double x1, double y1)
            : base(selection)
        {
            // The Settings object keeps its own copy of the corners and carries Normalize; Execute
            // reads only the X0 to Y1 fields.
            this.Settings = new RectangularZoomInMarkerSettings(x0, y0, x1, y1);
            this._StartsNewInteraction = newInteraction;
            this.X0 = x0;
            this.Y0 = y0;
            this.X1 = x1;
            this.Y1 = y1;
            this._Description = Resources.Sheet_Action_ModifyZoomInMarker;
        }

        /// <summary>
        /// Gets a localized string describing the action.
        /// </summary>
        public override string Description
        {
            get { return this._Description; }
        }

        /// <summary>
        /// Gets the <see cref="ZoomMarkerSelection"/> to which this action is applied.
        /// </summary>
        public new ZoomMarkerSelection Selection
        {
            get { return base.Selection as ZoomMarkerSelection; }
        }

        /// <summary>
        /// Gets a value indicating whether or not this action should start a new atomic interaction.
        /// </summary>
        public bool StartsNewInteraction
        {
            get { return this._StartsNewInteraction; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not the new marker position should use Y values normalized to 0.0 to 1.0.
        /// </summary>
        public bool Normalize
        {
            // Normalize lives on Settings, so it must exist before this property is read, which
            // the constructor makes sure of.
            get { return this.Settings.Normalize; }
            set { this.Settings.Normalize = value; }
        }

        /// <summary>
        /// Sets the corner positions of the selected RectangleZoomInMarkers to the positions stored in this action.
        /// </summary>
        /// <param name="model">
        /// The model to change the gate in.
        /// </param>
        protected override void Execute(IModel model)
        {
            foreach (RectangleZoomInMarker marker in this.Selection.GetMarkers(model))
            {
                // Every selected marker gets the same absolute corners; nothing here is relative
                // to the position it had before.
                marker.X0 = this.X0;
                marker.Y0 = this.Y0;
                marker.X1 = this.X1;
                marker.Y1 = this.Y1;
            }
        }

        /// <summary>
        /// Determines whether or not this action can be coalesced with another action.
        /// Two move tracker actions on the same selection can be coalesced, provided the new action does
        /// not start a new interaction.
        /// </summary>
        /// <param name="action">
        /// The action to attempt to coalesce with.
        /// </param>
        /// <returns>
        /// Whether or not the given action and this one were coalesced.
        /// </returns>
        public override bool Coalesce(IAction action)
        {
            var otherAction = action as ModifyRectZoomInMarkerAction;
            // Markers are matched by selection alone, so a drag on one marker keeps being merged
            // until a step starts a new interaction.
            return otherAction != null && !otherAction.StartsNewInteraction && this.Selection.IsSameSelection(otherAction.Selection);
        }

        /// <summary>
        /// A container for the settings of a <see cref="RectangleZoomInMarker"/>.
        /// </summary>
        [Serializable]
        private class RectangularZoomInMarkerSettings
        {
            /// <summary>
            /// The x0.
            /// </summary>
            private double? X0;
            
            /// <summary>
            /// The x1.
            /// </summary>
            private double? X1;
            
            /// <summary>
            /// The y0.
            /// </summary>
            private double? Y0;
            
            /// <summary>
            /// The y1.
            /// </summary>
            private double? Y1;

            /// <summary>
            /// Initializes a new instance of the <see cref="RectangularZoomInMarkerSettings"/> class.
            /// </summary>
            /// <param name="x0">
            /// The x0.
            /// </param>
            /// <param name="y0">
            /// The y0.
            /// </param>
            /// <param name="x1">
            /// The x1.
            /// </param>
            /// <param name="y1">
            /// The y1.
            /// </param>
            public RectangularZoomInMarkerSettings(double? x0, double? y0, double? x1, double? y1)
            {
                this.X0 = x0;
                this.X1 = x1;
                this.Y0 = y0;
                this.Y1 = y1;
            }

            /// <summary>
            /// Gets or sets a value indicating whether or not the Y values are normalized to 0.0 and 1.0.
            /// </summary>
            public bool Normalize { get; set; }
        }
    }
}
