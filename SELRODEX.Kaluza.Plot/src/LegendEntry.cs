namespace SELRODEX.Kaluza.Plot {
	using System;

  using System.Windows;
  using System.Windows.Media;

	/// <summary>
	/// Represents an entry in a <see cref="Legend"/>.
	/// </summary>
	public sealed class LegendEntry : PlotItem {
		private string _Label;
		private Brush _Fill;
		private Brush _Stroke;
		private double _StrokeThickness;
		private bool _IsError;
		private bool _Highlight;
		private string _ToolTip;
		private TextEffectCollection _TextEffects;

		#region public LegendEntry()
		/// <summary>
		/// Initializes a new instance of the <see cref="LegendEntry"/> class.
		/// </summary>
		public LegendEntry()
			: this(null, null) {
		}
		#endregion

		#region public LegendEntry(string label, Brush fill)
		/// <summary>
		/// Initializes a new instance of the <see cref="LegendEntry"/> class.
		/// </summary>
		/// <param name="label">The label.</param>
		/// <param name="fill">The color fill.</param>
		public LegendEntry(string label, Brush fill)
			: this(label, fill, PlotBrushes.DefaultLineStroke, PlotConstants.DefaultStrokeThickness) {
		}
		#endregion

    /// <summary>
    /// Defaults to visible, so an entry only raises VisibleChanged once it is first hidden.
    /// </summary>
    private bool _isVisible = true;

		#region public LegendEntry(string label, Brush fill, Brush stroke, double strokeThickness)
		/// <summary>
		/// Initializes a new instance of the <see cref="LegendEntry"/> class.
		/// </summary>
		/// <param name="label">The label.</param>
		/// <param name="fill">The color fill.</param>
		/// <param name="stroke">The color stroke.</param>
		/// <param name="strokeThickness">The color stroke thickness.</param>
		public LegendEntry(string label, Brush fill, Brush stroke, double strokeThickness) {
			// Each setter below compares against the field's default and may raise Changed, so
			// construction can notify before any LegendVisual has subscribed.
			this.Label = label;
			this.Fill = fill;
			this.Stroke = stroke;
			this.StrokeThickness = strokeThickness;
		}
		#endregion

    #region public event EventHandler VisibleChanged
    /// <summary>
    /// Occurs when Visibility of a LegendEntry is changed.
    /// </summary>
    public event EventHandler VisibleChanged;

    /// <summary>
    /// Raises the <see cref="VisibleChanged"/> event.
    /// </summary>
    private void OnVisibleChanged() {
      if (VisibleChanged != null) {
        VisibleChanged(this, EventArgs.Empty);
      }
    }
    #endregion

    #region public bool IsVisible
    /// <summary>
    /// Gets or sets a value indicating whether the entry is visible.
    /// </summary>
    public bool IsVisible {
      get { return _isVisible; }
      set {
        // Setting the same value is a no-op, so VisibleChanged fires only on a real change and
        // listeners never see repeated notifications.
        if (_isVisible == value) {
          return;
        }

        _isVisible = value;

        // Visibility is reported through its own event rather than Changed, so hiding an entry
        // does not trigger a full refresh of label and colour.
        OnVisibleChanged();
      }
    }
    #endregion

		#region public string Label
		/// <summary>
		/// Gets or sets the label.
		/// </summary>
		/// <value>The label.</value>
		public string Label {
			get {
				return _Label;
			}
			set {
				if (_Label == value) {
					return;
				}

				_Label = value;

				OnChanged();
			}
		}
		#endregion

		#region public Brush Fill
		/// <summary>
		/// Gets or sets the fill brush.
		/// </summary>
		/// <value>The fill brush.</value>
		public Brush Fill {
			get {
				return _Fill;
			}
			set {
				// Brushes are compared with object.Equals, so assigning an equal brush is a no-op
				// and raises no Changed.
				if (object.Equals(_Fill, value)) {
					return;
				}

				_Fill = value;

				OnChanged();
			}
		}
		#endregion

		#region public Brush Stroke
		/// <summary>
		/// Gets or sets the stroke brush.
		/// </summary>
		/// <value>The stroke brush.</value>
		public Brush Stroke {
			get {
				return _Stroke;
			}
			set {
				if (object.Equals(_Stroke, value)) {
					return;
				}

				_Stroke = value;

				OnChanged();
			}
		}
		#endregion

		#region public double StrokeThickness
		/// <summary>
		/// Gets or sets the stroke thickness.
		/// </summary>
		/// <value>The stroke thickness.</value>
		public double StrokeThickness {
			get {
				return _StrokeThickness;
			}
			set {
				if (_StrokeThickness == value) {
					return;
				}

				_StrokeThickness = value;

				OnChanged();
			}
		}
		#endregion

		#region public bool IsError
		/// <summary>
		/// Gets or sets whether this entry is in an error state.
		/// </summary>
		/// <value><see langword="true"/> if this item is in an error state; otherwise, <see langword="false"/>.</value>
		public bool IsError {
			get {
				return _IsError;
			}
			set {
				if (_IsError == value) {
					return;
				}

				_IsError = value;

				OnChanged();
			}
		}
		#endregion

		#region public bool Highlight
		/// <summary>
		/// Gets or sets whether this entry's label is highlighted.
		/// </summary>
		/// <remarks><value>true</value> if this entry's label is highlighted; otherwise, <value>false</value>.</remarks>
		public bool Highlight {
			get {
				return _Highlight;
			}
			set {
				if (_Highlight == value) {
					return;
				}

				_Highlight = value;

				OnChanged();
			}
		}
		#endregion

		#region public string ToolTip
		/// <summary>
		/// Gets or sets the tooltip for the <see cref="LegendEntry"/>.
		/// </summary>
		public string ToolTip {
			get {
				return _ToolTip;
			}
			set {
				if (_ToolTip == value) {
					return;
				}

				_ToolTip = value;

				OnChanged();
			}
		}
		#endregion

		#region public TextEffectCollection TextEffects
		/// <summary>
		/// Gets or sets the text effects.
		/// </summary>
		/// <value>The text effects.</value>
		public TextEffectCollection TextEffects {
			get {
				return _TextEffects;
			}
			set {
				// Unhook the old collection before swapping it; otherwise edits to a collection
				// that is no longer used would still raise Changed on this entry.
				if (object.Equals(_TextEffects, value)) {
					return;
				}

				if (_TextEffects != null) {
					_TextEffects.Changed -= this.TextEffectsChanged;
				}
				
				_TextEffects = value;
				
				if (_TextEffects != null) {
					_TextEffects.Changed += this.TextEffectsChanged;
				}

				OnChanged();
			}
		}
		#endregion

		#region private void TextEffectsChanged(object sender, EventArgs e)
		/// <summary>
		/// Forwards edits made inside the current text-effects collection as a change of the entry
		/// itself, passing the original event args through.
		/// </summary>
		private void TextEffectsChanged(object sender, EventArgs e) {
			OnChanged(e);
		}
		#endregion
	}
}
