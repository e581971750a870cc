/*
 * Host for mouse tracking: it captures and releases the mouse and receives begin, start, end,
 * abort and per-position callbacks.
 */
namespace SELRODEX.Kaluza.Plot
{
	public interface ITrackerHost
	{
		bool IsMouseCaptured
		{
			get;
		}

		bool CaptureMouse();

		void ReleaseMouseCapture();

		void OnBeginTracking();

		void OnStartTracking();

		void OnEndTracking();

		void OnAbortTracking();

		void OnTrackPosition(TrackEventType eventType);
	}
}
