/*
 * Builds and maintains the on-screen parts of one legend entry: a Rectangle swatch and a PlotText
 * label, both added to the owning legend's Children. The entry's Changed and VisibleChanged events
 * drive re-syncing of text, colours, tooltip and visibility. The legend's font, highlight and
 * rollover settings flow into the label through one-way bindings. Mouse handlers on both elements
 * manage rollover and the hand cursor, and clicks are reported back through Legend.OnHitLegend.
 * Clear undoes everything the constructor attached, so it must run before the visual is dropped.
 */
namespace SELRODEX.Kaluza.Plot {
	using System;
	using System.Collections.Generic;

  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Data;
  using System.Windows.Input;
  using System.Windows.Media;
  using System.Windows.Shapes;

	/// <summary>
	/// Provides the visual element for a <see cref="LegendEntry"/>.
	/// </summary>
	public sealed class LegendVisual {
		private readonly Legend _Legend;
		private readonly LegendEntry _Entry;
		private readonly Rectangle _Color;
		private readonly PlotText _Label;

		#region internal LegendVisual(Legend legend, LegendEntry entry)
		/// <summary>
		/// The event subscriptions made here keep this visual reachable from the entry until Clear
		/// removes them.
		/// </summary>
		internal LegendVisual(Legend legend, LegendEntry entry) {
			_Legend = legend;
			_Entry = entry;
			_Entry.Changed += this.EntryChanged;
			_Entry.VisibleChanged += this.EntryVisibleChanged;

			_Color = new Rectangle();
			_Label = new PlotText();

			_Color.MouseEnter += this.ColorOrLabelMouseEnter;
			_Color.MouseMove += this.ColorOrLabelMouseMove;
			_Color.MouseLeave += this.ColorOrLabelMouseLeave;
			_Color.MouseLeftButtonUp += this.ColorMouseLeftButtonUp;

			_Label.MouseEnter += this.ColorOrLabelMouseEnter;
			_Label.MouseMove += this.ColorOrLabelMouseMove;
			_Label.MouseLeave += this.ColorOrLabelMouseLeave;
			_Label.MouseLeftButtonUp += this.LabelMouseLeftButtonUp;
			_Label.ToolTipOpening += this.LabelToolTipOpening;

			SetLabelProperties();
			SetColorProperties();
			// VisibleChanged fires only on a change, so the entry's current visibility is applied
			// once by hand here.
			EntryVisibleChanged(_Entry, EventArgs.Empty);

			// The scale is read once, and one ScaleTransform is shared by the swatch and the
			// label. The transform is not bound to the legend, so it keeps the value read here.
			double scale = _Legend.Scale;
			ScaleTransform scaleTransform = new ScaleTransform(scale, scale);
			_Label.LayoutTransform = scaleTransform;
			_Color.LayoutTransform = scaleTransform;

			_Legend.Children.Add(_Color);
			_Legend.Children.Add(_Label);

			_Label.TextWrapping = TextWrapping.Wrap;
			_Label.TextTrimming = TextTrimming.CharacterEllipsis;

			// These copies give the label the legend's values right away. The bindings below then
			// keep those values following the legend.
			_Label.Highlight = this._Legend.Highlight;
			_Label.IsRolloverEnabled = _Legend.IsRolloverEnabled;

			_Label.FontFamily = _Legend.FontFamily;
			_Label.FontSize = _Legend.FontSize;
			_Label.FontStretch = _Legend.FontStretch;
			_Label.FontStyle = _Legend.FontStyle;
			_Label.FontWeight = _Legend.FontWeight;

			// Foreground is not bound. Each later entry change re-applies it through
			// SetLabelProperties.
			_Label.SetForegroundColor(_Legend.Foreground);
			SetLabelProperties();

			// Each binding targets the legend by property name. Clear removes all seven with
			// matching ClearBinding calls.
			PlotUtilities.BindOneWay(_Label, PlotText.HighlightProperty, _Legend, Legend.HighlightProperty.Name);
			PlotUtilities.BindOneWay(_Label, PlotText.IsRolloverEnabledProperty, _Legend, Legend.IsRolloverEnabledProperty.Name);
			PlotUtilities.BindOneWay(_Label, TextBlock.FontFamilyProperty, _Legend, Legend.FontFamilyProperty.Name);
			PlotUtilities.BindOneWay(_Label, TextBlock.FontSizeProperty, _Legend, Legend.FontSizeProperty.Name);
			PlotUtilities.BindOneWay(_Label, TextBlock.FontStretchProperty, _Legend, Legend.FontStretchProperty.Name);
			PlotUtilities.BindOneWay(_Label, TextBlock.FontStyleProperty, _Legend, Legend.FontStyleProperty.Name);
			PlotUtilities.BindOneWay(_Label, TextBlock.FontWeightProperty, _Legend, Legend.FontWeightProperty.Name);
		}
		#endregion

		#region public LegendEntry Entry
		/// <summary>
		/// Gets the <see cref="LegendEntry"/>.
		/// </summary>
		/// <value>The <see cref="LegendEntry"/>.</value>
		public LegendEntry Entry {
			get {
				return _Entry;
			}
		}
		#endregion

		#region public PlotText Label
		/// <summary>
		/// Gets the label.
		/// </summary>
		/// <value>The label.</value>
		public PlotText Label {
			get {
				return _Label;
			}
		}
		#endregion

		#region public Rectangle Color
		/// <summary>
		/// Gets the color rectangle.
		/// </summary>
		/// <value>The color rectangle.</value>
		public Rectangle Color {
			get {
				return _Color;
			}
		}
		#endregion

		#region public void Invalidate()
		/// <summary>
		/// Requires the sub-elements to redraw themselves during the
		/// next call to <see cref="PlotControl.Draw"/>.
		/// </summary>
		public void Invalidate() {
			// Both elements are invalidated for measure and for rendering, so a size change from
			// new text or a new stroke is picked up as well.
			_Color.InvalidateMeasure();
			_Color.InvalidateVisual();

			_Label.InvalidateMeasure();
			_Label.InvalidateVisual();
		}
		#endregion

		#region internal void Clear()
		/// <summary>
		/// Reverses the constructor step by step: entry events, the legend's children, the
		/// bindings, and the mouse and tooltip handlers. Once it has run, changes to the entry no
		/// longer reach these elements.
		/// </summary>
		internal void Clear() {
			_Entry.Changed -= this.EntryChanged;
			_Entry.VisibleChanged -= this.EntryVisibleChanged;

			_Legend.Children.Remove(_Color);
			_Legend.Children.Remove(_Label);

			BindingOperations.ClearBinding(_Label, PlotText.HighlightProperty);
			BindingOperations.ClearBinding(_Label, PlotText.IsRolloverEnabledProperty);
			BindingOperations.ClearBinding(_Label, TextBlock.FontFamilyProperty);
			BindingOperations.ClearBinding(_Label, TextBlock.FontSizeProperty);
			BindingOperations.ClearBinding(_Label, TextBlock.FontStretchProperty);
			BindingOperations.ClearBinding(_Label, TextBlock.FontStyleProperty);
			BindingOperations.ClearBinding(_Label, TextBlock.FontWeightProperty);

			_Color.MouseEnter -= this.ColorOrLabelMouseEnter;
			_Color.MouseMove -= this.ColorOrLabelMouseMove;
			_Color.MouseLeave -= this.ColorOrLabelMouseLeave;
			_Color.MouseLeftButtonUp -= this.ColorMouseLeftButtonUp;

			_Label.MouseEnter -= this.ColorOrLabelMouseEnter;
			_Label.MouseMove -= this.ColorOrLabelMouseMove;
			_Label.MouseLeave -= this.ColorOrLabelMouseLeave;
			_Label.MouseLeftButtonUp -= this.LabelMouseLeftButtonUp;
			_Label.ToolTipOpening -= this.LabelToolTipOpening;
		}
		#endregion

		#region private void SetLabelProperties()
		/// <summary>
		/// The label state follows a fixed priority. An error wins, then the entry's own Highlight,
		/// then the plain legend foreground.
		/// </summary>
		private void SetLabelProperties() {
			_Label.Text = _Entry.Label;
			_Label.TextEffects = _Entry.TextEffects;

			// In the error case only IsError is set. Foreground and rollover keep whatever values
			// they already had.
			if (_Entry.IsError) {
				_Label.IsError = _Entry.IsError;
			}
			else if (_Entry.Highlight) {
				// A highlighted entry forces rollover off and uses the highlight text brush
				// instead of the legend foreground.
				_Label.IsError = false;
				_Label.Rollover = false;
				_Label.SetForegroundColor(PlotBrushes.HighlightText);
			}
			else if (_Label.Highlight || _Label.Rollover) {
				_Label.IsError = false;
				_Label.SetForegroundColor(_Legend.Foreground);
			}
			else {
				_Label.IsError = false;
				_Label.SetForegroundColor(_Legend.Foreground);
			}

			// A null or empty tooltip clears the local value rather than assigning an empty
			// string.
			if (string.IsNullOrEmpty(_Entry.ToolTip)) {
				_Label.ClearValue(FrameworkElement.ToolTipProperty);
			}
			else {
				_Label.ToolTip = _Entry.ToolTip;
			}
		}
		#endregion

		#region private void SetColorProperties()
		/// <summary>
		/// Copies the entry's brushes and stroke thickness straight onto the swatch.
		/// </summary>
		private void SetColorProperties() {
			_Color.Fill = _Entry.Fill;
			_Color.Stroke = _Entry.Stroke;
			_Color.StrokeThickness = _Entry.StrokeThickness;
		}
		#endregion

		#region private void UpdateRollover(bool rollover)
		/// <summary>
		/// Label rollover is suppressed while the label is highlighted. The hand cursor still
		/// follows the requested rollover flag on both elements.
		/// </summary>
		private void UpdateRollover(bool rollover) {
			_Label.Rollover = _Label.Highlight ? false : rollover;

			if (rollover) {
				PlotControl.CursorProvider.SetCursor(_Label, PlotConstants.HandCursor);
				PlotControl.CursorProvider.SetCursor(_Color, PlotConstants.HandCursor);
			}
			else {
				PlotControl.CursorProvider.ClearCursor(_Label);
				PlotControl.CursorProvider.ClearCursor(_Color);
			}
		}
		#endregion

    #region private void EntryChanged(object sender, EventArgs e)
    /// <summary>
    /// Any entry change refreshes both the label and the swatch, whichever property changed.
    /// </summary>
    private void EntryChanged(object sender, EventArgs e) {
			SetLabelProperties();
			SetColorProperties();
		}
		#endregion

    #region private void EntryVisibleChanged(object sender, EventArgs e)
    /// <summary>
    /// Collapsed, rather than Hidden, so a hidden entry also takes no layout space.
    /// </summary>
    private void EntryVisibleChanged(object sender, EventArgs e) {
      if (_Entry.IsVisible) {
        _Color.Visibility = Visibility.Visible;
        _Label.Visibility = Visibility.Visible;
      } else {
        _Color.Visibility = Visibility.Collapsed;
        _Label.Visibility = Visibility.Collapsed;
      }
    }
    #endregion

    #region private void ColorOrLabelMouseMove(object sender, MouseEventArgs e)
    /// <summary>
    /// Every mouse move re-applies rollover, so a change to IsRolloverEnabled takes effect while
    /// the pointer is still inside.
    /// </summary>
    private void ColorOrLabelMouseMove(object sender, MouseEventArgs e) {
			UpdateRollover(_Label.IsRolloverEnabled);
		}
		#endregion

    #region private void ColorOrLabelMouseLeave(object sender, MouseEventArgs e)
    /// <summary>
    /// Leaving either element clears rollover and the cursor, even when the pointer moves straight
    /// from the swatch to the label.
    /// </summary>
    private void ColorOrLabelMouseLeave(object sender, MouseEventArgs e) {
			UpdateRollover(false);
		}
		#endregion

    #region private void ColorOrLabelMouseEnter(object sender, MouseEventArgs e)
    private void ColorOrLabelMouseEnter(object sender, MouseEventArgs e) {
			UpdateRollover(_Label.IsRolloverEnabled);
		}
		#endregion

    #region private void LabelToolTipOpening(object sender, ToolTipEventArgs e)
    // If the LegendEntry is still rolled over, then this will have no effect.
    private void LabelToolTipOpening(object sender, ToolTipEventArgs e) {
			// Marking the event handled cancels the tooltip when the pointer is no longer over the
			// label.
			if (!_Label.IsMouseOver) {
				e.Handled = true;
			}
		}
		#endregion

    #region private void ColorMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    /// <summary>
    /// The swatch and the label report the same click with different HitLegendLocation values, so
    /// the legend can tell them apart.
    /// </summary>
    private void ColorMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			_Legend.OnHitLegend(sender, e, this, HitLegendLocation.Color);
		}
		#endregion

    #region private void LabelMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    private void LabelMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			_Legend.OnHitLegend(sender, e, this, HitLegendLocation.Label);
		}
		#endregion
	}
}
