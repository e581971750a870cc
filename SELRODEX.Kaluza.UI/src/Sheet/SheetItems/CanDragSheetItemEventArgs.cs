/*
 * Carries a drag-permission flag that event handlers may overwrite before the sender reads it
 * back.
 */
namespace SELRODEX.Kaluza.UI.Sheet.SheetItems {
  using System;

  public class CanDragSheetItemEventArgs : EventArgs {
    public CanDragSheetItemEventArgs(bool canBeDragged) {
      CanBeDragged = canBeDragged;
    }

    public bool CanBeDragged { get; set; }
  }
}
