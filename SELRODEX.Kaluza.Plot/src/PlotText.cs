/*
 * Shows plot text as a TextBlock that gets underlined and recoloured when highlighted, when
 * hovered with rollover enabled, or when flagged as an error, and raises TextChanged whenever Text
 * changes. Each dependency property callback copies its new value into a private field, and the
 * public getters read those fields rather than calling GetValue. UpdateHighlights rebuilds the
 * decorations and Foreground from those fields and from Rollover, which mouse enter and leave
 * drive. SetForegroundColor supplies the colour used when no highlight applies.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace SELRODEX.Kaluza.Plot
{
	public class PlotText : TextBlock
	{
		private bool _Rollover;

		private Brush _ErrorHighlight;

		private Brush _RolloverHighlight;

		private bool _Highlight;

		private bool _IsRolloverEnabled;

		private bool _IsError;

		private bool _HasNormalForeground;

		/// <summary>
		/// Reuses PlotControl's identifier with metadata of its own, so the callback below runs for
		/// PlotText instances and keeps _Highlight in step.
		/// </summary>
		public static readonly DependencyProperty HighlightProperty = PlotControl.HighlightProperty.AddOwner(typeof(PlotText), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, HighlightPropertyChangedCallback));

		public static readonly DependencyProperty IsRolloverEnabledProperty = PlotControl.IsRolloverEnabledProperty.AddOwner(typeof(PlotText), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, IsRolloverEnabledPropertyChangedCallback));

		public static readonly DependencyProperty IsErrorProperty = DependencyProperty.Register("IsError", typeof(bool), typeof(PlotText), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, IsErrorPropertyChangedCallback));

		/// <summary>
		/// A new brush is only stored by its callback; it reaches Foreground the next time
		/// UpdateHighlights runs.
		/// </summary>
		public static readonly DependencyProperty ErrorHighlightProperty = DependencyProperty.Register("ErrorHighlight", typeof(Brush), typeof(PlotText), new FrameworkPropertyMetadata(PlotBrushes.DefaultErrorHighlight, FrameworkPropertyMetadataOptions.AffectsRender, ErrorHighlightPropertyChangedCallback));

		public static readonly DependencyProperty RolloverHighlightProperty = DependencyProperty.Register("RolloverHighlight", typeof(Brush), typeof(PlotText), new FrameworkPropertyMetadata(PlotBrushes.DefaultRolloverHighlight, FrameworkPropertyMetadataOptions.AffectsRender, RolloverHighlightPropertyChangedCallback));

		private EventHandler _TextChanged;

		internal bool Rollover
		{
			get
			{
				return _Rollover;
			}
			set
			{
				// Only a real change updates the decorations and redraws, so repeated mouse events
				// with the same state cost nothing.
				if (_Rollover != value)
				{
					_Rollover = value;
					UpdateHighlights();
					InvalidateVisual();
				}
			}
		}

		/// <summary>
		/// Holds the Foreground captured in the constructor until SetForegroundColor replaces it.
		/// </summary>
		internal Brush NormalForeground
		{
			get;
			private set;
		}

		public bool Highlight
		{
			get
			{
				return _Highlight;
			}
			set
			{
				SetValue(HighlightProperty, value);
			}
		}

		public bool IsRolloverEnabled
		{
			get
			{
				return _IsRolloverEnabled;
			}
			set
			{
				SetValue(IsRolloverEnabledProperty, value);
			}
		}

		public bool IsError
		{
			get
			{
				return _IsError;
			}
			set
			{
				SetValue(IsErrorProperty, value);
			}
		}

		public Brush ErrorHighlight
		{
			get
			{
				return _ErrorHighlight;
			}
			set
			{
				SetValue(ErrorHighlightProperty, value);
			}
		}

		public Brush RolloverHighlight
		{
			get
			{
				return _RolloverHighlight;
			}
			set
			{
				SetValue(RolloverHighlightProperty, value);
			}
		}

		public event EventHandler TextChanged
		{
			add
			{
				// Lock-free subscribe: if another thread swaps _TextChanged between the read and
				// CompareExchange, the returned value differs from expectedHandler and the combine
				// is retried on the newer list.
				EventHandler currentHandler = _TextChanged;
				EventHandler expectedHandler;
				do
				{
					expectedHandler = currentHandler;
					EventHandler combinedHandler = (EventHandler)Delegate.Combine(expectedHandler, value);
					currentHandler = System.Threading.Interlocked.CompareExchange(ref _TextChanged, combinedHandler, expectedHandler);
				}
				while ((object)currentHandler != expectedHandler);
			}
			remove
			{
				EventHandler currentHandler = _TextChanged;
				EventHandler expectedHandler;
				do
				{
					expectedHandler = currentHandler;
					EventHandler remainingHandler = (EventHandler)Delegate.Remove(expectedHandler, value);
					currentHandler = System.Threading.Interlocked.CompareExchange(ref _TextChanged, remainingHandler, expectedHandler);
				}
				while ((object)currentHandler != expectedHandler);
			}
		}

		static PlotText()
		{
			PropertyMetadata metadata = TextBlock.TextProperty.GetMetadata(typeof(PlotText));
			// Keeps the inherited default but adds the layout and render flags and the callback
			// that raises TextChanged on every Text change.
			TextBlock.TextProperty.OverrideMetadata(typeof(PlotText), new FrameworkPropertyMetadata(metadata.DefaultValue, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsRender, TextPropertyChangedCallback));
		}

		public PlotText()
		{
			// Seeds the mirror fields from the property defaults, because the callbacks only run
			// on later changes.
			_ErrorHighlight = (Brush)GetValue(ErrorHighlightProperty);
			_RolloverHighlight = (Brush)GetValue(RolloverHighlightProperty);
			_Highlight = (bool)GetValue(HighlightProperty);
			_IsRolloverEnabled = (bool)GetValue(IsRolloverEnabledProperty);
			_IsError = (bool)GetValue(IsErrorProperty);
			// _HasNormalForeground stays false here, so until SetForegroundColor is called
			// UpdateHighlights clears the local Foreground instead of writing this value back.
			NormalForeground = Foreground;
		}

		private static void HighlightPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
		{
			PlotText plotText = (PlotText)d;
			plotText._Highlight = (bool)eventArgs.NewValue;
			// Queued on the dispatcher at Normal priority, so the visual update happens after the
			// current work, while _Highlight is already current.
			plotText.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(plotText.UpdateHighlights));
		}

		private static void IsRolloverEnabledPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
		{
			PlotText plotText = (PlotText)d;
			plotText._IsRolloverEnabled = (bool)eventArgs.NewValue;
			plotText.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(plotText.UpdateIsRolloverEnabled));
		}

		private static void IsErrorPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
		{
			PlotText plotText = (PlotText)d;
			plotText._IsError = (bool)eventArgs.NewValue;
			// Applied at once, unlike the Highlight and rollover callbacks.
			plotText.UpdateHighlights();
		}

		private static void ErrorHighlightPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
		{
			PlotText plotText = (PlotText)d;
			plotText._ErrorHighlight = (Brush)eventArgs.NewValue;
		}

		private static void RolloverHighlightPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
		{
			PlotText plotText = (PlotText)d;
			plotText._RolloverHighlight = (Brush)eventArgs.NewValue;
		}

		private static void TextPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
		{
			PlotText plotText = (PlotText)d;
			plotText.OnTextChanged(EventArgs.Empty);
		}

		public void Invalidate()
		{
			InvalidateMeasure();
			InvalidateVisual();
		}

		public void SetForegroundColor(Brush brush)
		{
			// A brush equal to the current NormalForeground, including the one captured at
			// construction, changes nothing and leaves _HasNormalForeground as it was.
			if (!object.Equals(NormalForeground, brush))
			{
				NormalForeground = brush;
				_HasNormalForeground = true;
				UpdateHighlights();
			}
		}

		private void UpdateHighlights()
		{
			// Clearing first keeps repeated calls from stacking underlines.
			TextDecorations.Clear();
			if (Highlight || Rollover)
			{
				TextDecorations.Add(System.Windows.TextDecorations.Underline);
			}
			// Error wins over rollover: with IsError and Highlight both true, the text is
			// underlined but drawn in ErrorHighlight, not RolloverHighlight.
			if (IsError)
			{
				Foreground = ErrorHighlight;
			}
			else if (Highlight || Rollover)
			{
				Foreground = RolloverHighlight;
			}
			else if (_HasNormalForeground)
			{
				Foreground = NormalForeground;
			}
			else
			{
				// Removes the local value so Foreground falls back to styles or inheritance.
				ClearValue(ForegroundProperty);
			}
		}

		private void UpdateIsRolloverEnabled()
		{
			// Recomputed from IsMouseOver, so enabling rollover while the pointer is already over
			// the text applies it at once, and disabling it removes the underline and hand cursor.
			Rollover = IsRolloverEnabled && IsMouseOver;
			if (Rollover)
			{
				PlotControl.CursorProvider.SetCursor(this, PlotConstants.HandCursor);
			}
			else
			{
				PlotControl.CursorProvider.ClearCursor(this);
			}
		}

		protected override void OnMouseEnter(MouseEventArgs e)
		{
			base.OnMouseEnter(e);
			// With rollover disabled, enter and leave leave Rollover and the cursor as they are.
			if (IsRolloverEnabled)
			{
				Rollover = true;
				PlotControl.CursorProvider.SetCursor(this, PlotConstants.HandCursor);
			}
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			base.OnMouseLeave(e);
			if (IsRolloverEnabled)
			{
				Rollover = false;
				PlotControl.CursorProvider.ClearCursor(this);
			}
		}

		protected virtual void OnTextChanged(EventArgs e)
		{
			// No subscribers means _TextChanged is null, so the event is not raised.
			if (_TextChanged != null)
			{
				_TextChanged(this, e);
			}
		}
	}
}
