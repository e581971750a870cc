/*
 * Shows or hides the names of the selected overlay markers as one undoable action. A null value
 * leaves every marker as it is, and the description includes the requested value.
 */
using System;
using System.Globalization;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{

   [Serializable]
   public class SetOverlayMarkerNameVisibleAction : BaseAction
   {
      /// <summary>
      /// Null means no change; the action still runs but sets nothing.
      /// </summary>
      private Boolean? _ShowName;

      public SetOverlayMarkerNameVisibleAction(OverlayMarkerSelection selection, Boolean? newValue)
         : base(selection)
      {
         _ShowName = newValue;
      }

      public override String Description
      {
         get
         {
            return String.Format(CultureInfo.CurrentCulture, Resources.Sheet_SetOverlayMarkerNameVisibleActionDescription, _ShowName);
         }
      }

      public new OverlayMarkerSelection Selection
      {
         get { return (OverlayMarkerSelection)base.Selection; }
      }

      protected override void Execute(IModel model)
      {
         foreach (OverlayMarker marker in Selection.GetMarkers(model))
         {
            // Checked inside the loop, so a null value walks all markers and sets nothing on any
            // of them.
            if (_ShowName.HasValue)
            {
               marker.ShowName = _ShowName.Value;
            }
         }
      }
   }
}
