/*
 * Records one mouse interaction with a plot element (the button, the grabbed handle and where it
 * started) and drives that handle's tracking on its layer. A constructed instance expects mouse
 * capture until StartTracking is called, and Idle stands for no interaction at all.
 */
namespace SELRODEX.Kaluza.UI.Sheet.SheetItems {
  using System;
  using System.Windows;
  using System.Windows.Input;
  using System.Xml.Serialization;

  using Plot;
  using UI.Common;

  public class PlotInteractionInfo {
    /// <summary>
    /// This is a single shared instance, so setting its writable properties changes it for every
    /// caller holding Idle.
    /// </summary>
    private static PlotInteractionInfo _Idle = new PlotInteractionInfo {
      Button = null, ExpectsMouseCapture = false, Handle = PlotElementHandle.Empty
    };


    private PlotInteractionInfo() {
    }

    public PlotInteractionInfo(MouseButton button, PlotElementHandle handle, bool deferSelectionChange, Point startDisplayLocation) {
      Button = button;
      if (handle == null) {
        throw new ArgumentNullException("handle");
      }
      Handle = handle;
      ExpectsMouseCapture = true;
      DeferSelectionUpdate = deferSelectionChange;
      // The screen position comes from the live mouse, separate from the display-space point later
      // passed to Track.
      StartLocation = MousePosition.CurrentScreenPoint;
      StartingDisplayLocation = startDisplayLocation;
    }

    public static PlotInteractionInfo Idle {
      get { return _Idle; }
    }

    public MouseButton? Button { get; private set; }

    public bool ExpectsMouseCapture { get; set; }

    public PlotElementHandle Handle { get; private set; }

    public bool IsTrackable {
      // Bar handles are never tracked.
      get { return !Handle.IsEmpty && Handle.HandleType != PlotElementHandleType.Bar; }
    }

    public bool DeferSelectionUpdate { get; set; }

    public Point StartLocation { get; private set; }
    public Point StartingDisplayLocation { get; private set; }

    public bool IsIdle {
      get { return !Button.HasValue && Handle.IsEmpty; }
    }

    public bool IsTracking {
      // This reads the handle's layer tracker, so CancelTracking and EndTracking do nothing unless
      // that layer is actively tracking.
      get { return !Handle.IsEmpty && Handle.Element.Layer.Tracker.IsTracking; }
    }

    public void CancelTracking() {
      if (IsTracking) {
        Handle.Element.Layer.CancelTrackingElementHandle();
      }
    }

    public void EndTracking() {
      if (IsTracking) {
        Handle.Element.Layer.StopTrackingElementHandle();
      }
    }

    public void StartTracking(int timestamp) {
      if (Handle.IsEmpty) {
        throw new InvalidOperationException();
      }
      // Capture is no longer expected even when the handle is not trackable, such as a bar.
      ExpectsMouseCapture = false;
      if (IsTrackable) {
        Handle.Track(StartingDisplayLocation, timestamp);
      }
    }
  }
}
