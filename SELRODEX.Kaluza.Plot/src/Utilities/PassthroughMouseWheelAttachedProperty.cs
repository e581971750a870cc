using System.Windows;
using System.Windows.Input;

namespace SELRODEX.Kaluza.Plot.Utilities
{
	/// <summary>
	/// An attached property that hands the mouse wheel of an element (a data grid that would
	/// scroll itself) on to its parent, so the surface around it scrolls instead.
	/// </summary>
	public static class PassthroughMouseWheelAttachedProperty
	{
		public static readonly DependencyProperty PassthroughMouseWheelProperty = DependencyProperty.RegisterAttached(
			"PassthroughMouseWheel", typeof(bool), typeof(PassthroughMouseWheelAttachedProperty),
			new FrameworkPropertyMetadata(false, PassthroughMouseWheelPropertyChangedCallback));

		public static void SetPassthroughMouseWheel(DependencyObject element, bool value)
		{
			element.SetValue(PassthroughMouseWheelProperty, value);
		}

		private static void PassthroughMouseWheelPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var element = d as UIElement;
			if (element == null)
			{
				return;
			}
			element.PreviewMouseWheel -= ElementPreviewMouseWheel;
			if ((bool)e.NewValue)
			{
				element.PreviewMouseWheel += ElementPreviewMouseWheel;
			}
		}

		/// <summary>
		/// The wheel is taken from the element and raised again on its parent.
		/// </summary>
		private static void ElementPreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			var element = sender as FrameworkElement;
			var parent = element == null ? null : element.Parent as UIElement;
			if (e.Handled || parent == null)
			{
				return;
			}
			e.Handled = true;
			parent.RaiseEvent(new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
			{
				RoutedEvent = UIElement.MouseWheelEvent,
				Source = sender
			});
		}
	}
}
