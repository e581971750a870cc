/*
 * Stages of a tracking operation passed to ITrackerHost.OnTrackPosition, from begin through button
 * events to end or abort.
 */
namespace SELRODEX.Kaluza.Plot
{
	public enum TrackEventType
	{
		BeginTracking,
		Tracking,
		TrackingButtonDown,
		TrackingButtonUp,
		EndTracking,
		AbortTracking
	}
}
