/*
 * Renames the selected overlay markers as one undoable action, and offers a static check that a
 * proposed name is valid and unused. Both the constructor and CanExecute trim the name, so the
 * name that gets checked and the name that gets stored agree.
 */
using System;
using System.Globalization;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{

   [Serializable]
   public class SetOverlayMarkerNameAction : BaseAction
   {
      private String _NewName;

      public SetOverlayMarkerNameAction(OverlayMarkerSelection selection, String newName)
         : base(selection)
      {
         // Trimmed here so that both the stored name and the description text omit leading and
         // trailing whitespace.
         _NewName = newName.Trim();
      }
      
      public override String Description
      {
         get
         {
               // The new name is shown in the undo description.
               return String.Format(CultureInfo.CurrentCulture, Resources.Sheet_SetOverlayMarkerNameActionDescription, _NewName);
         }
      }

      public new OverlayMarkerSelection Selection
      {
         get { return (OverlayMarkerSelection)base.Selection; }
      }

      protected override void Execute(IModel model)
      {
         // Every selected marker gets the same name; CanExecute checks only a single marker, so
         // uniqueness across several selected markers is not checked here.
         foreach (OverlayMarker marker in Selection.GetMarkers(model))
         {
            marker.Name = _NewName;
         }
      }

      /// <summary>
      /// Returns false when the trimmed name fails OverlayMarker.IsValidName, which reports a
      /// problem by returning non-null, or when another marker of the same owner already has that
      /// name.
      /// </summary>
      public static Boolean CanExecute(OverlayMarker marker, String newName)
      {
         newName = newName.Trim();
         if (OverlayMarker.IsValidName(newName) != null)
         {
            return false;
         }

         OverlayMarker foundMarker = marker.Owner.Find(newName);
         // Finding the marker itself is allowed, so renaming a marker to its current name
         // succeeds.
         if (foundMarker != null && foundMarker != marker)
         {
            return false;
         }

         return true;
      }
   }
}
