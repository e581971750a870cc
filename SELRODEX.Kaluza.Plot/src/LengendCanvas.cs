/*
 * A Canvas whose drawing is supplied from outside: after the base Canvas rendering, OnRender calls
 * the DrawCanvas delegate, if one is set, with the drawing context and the current Offset.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SELRODEX.Kaluza.Plot
{
	public class LengendCanvas : Canvas
	{
		private Point _offset;
		public Action<DrawingContext, Point> DrawCanvas
		{
			get;
			set;
		}


		public Point Offset
		{
			get { return _offset; }
			set { _offset = value; }
		}

		protected override void OnRender(DrawingContext dc)
		{
			base.OnRender(dc);
			if (DrawCanvas != null)
				DrawCanvas(dc, Offset);
		}

	}
}
