using System;
using System.Windows;
using System.Windows.Controls;

namespace SELRODEX.Kaluza.Plot {
	/// <summary>
	/// Plot layer that renders the background colour of the plot
	/// control.
	/// </summary>
	public class BackgroundLayer : PlotLayer {

		internal override void InitializeBindings() {
			base.InitializeBindings();

			// The value is set before binding so the layer shows the right state at once; the
			// two-way binding then keeps it in step with ShowBackground.
			Visibility = (Parent.ShowBackground) ? Visibility.Visible : Visibility.Collapsed;

			PlotUtilities.BindTwoWay(
				this,
				UIElement.VisibilityProperty,
				Parent,
				PlotSurface.ShowBackgroundProperty.Name,
				new BooleanToVisibilityConverter());
		}

		/// <summary>
		/// Instructs the plot layer to visit another object.
		/// </summary>
		/// <param name="visitor">The visitor object.</param>
		public override void Accept(IPlotLayerVisitor visitor) {
			if (visitor == null) {
				throw new ArgumentNullException("visitor");
			}

			visitor.Visit(this);
		}
	}

}
