/*
 * Handle that stands for nothing hit: it reports IsEmpty and a null cursor, and every tracking,
 * moving or coordinate-conversion member throws InvalidOperationException, so callers must check
 * IsEmpty before using a handle.
 */
using System;
using System.Windows;

namespace SELRODEX.Kaluza.Plot
{
	public class EmptyPlotGateHandle : PlotGateHandle
	{
		/// <summary>
		/// EllipsePlotGate.HitTest checks this to decide whether to go on testing.
		/// </summary>
		public override bool IsEmpty {
			get {
				return true;
			}
		}
		public override string Cursor {
			get {
				return null;
			}
		}
		protected override Rect GetMoveLimits(Point trackingOrigin, Point trackingPosition, Rect handleRectangle)
		{
			throw new InvalidOperationException();
		}
		public override void Track(Point displayPoint, int timestamp)
		{
			throw new InvalidOperationException();
		}
		public override void Move(Vector moveAmount)
		{
			throw new InvalidOperationException();
		}
		public override Point LogicalToDisplay(Point point)
		{
			throw new InvalidOperationException();
		}
		public override Rect LogicalToDisplay(Rect rect)
		{
			throw new InvalidOperationException();
		}
		public override Point DisplayToLogical(Point point)
		{
			throw new InvalidOperationException();
		}
		public override Rect DisplayToLogical(Rect rect)
		{
			throw new InvalidOperationException();
		}
	}
}
