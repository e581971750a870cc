/*
 * A TextBox for editing formulas that hands key, focus, text and context-menu handling to a
 * FormulaEditorContext while one is open. Open attaches the context, copies its menu and the
 * host's scaled font, and raises a TextChanged event. Close detaches the context, after which the
 * box behaves like a plain TextBox apart from F1. F1 raises a bubbling FormulaHelp routed event.
 * CheckSyntax applies an error style and tooltip from a caller-supplied checker.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using SELRODEX.Kaluza.Model;
using System.Windows.Media;

namespace SELRODEX.Kaluza.Plot
{
	public class FormulaEditor : TextBox
	{
		public FormulaEditor( )
		{
		}

		public event RoutedEventHandler FormulaHelp
		{
			add
			{
				AddHandler( FormulaHelpEvent, value );
			}
			remove
			{
				RemoveHandler( FormulaHelpEvent, value );
			}
		}

		internal virtual void OnFormulaHelp( RoutedEventArgs e )
		{
			// Marks the coming focus loss as expected. If focus then moves to no element,
			// OnLostKeyboardFocus passes it to the base class without telling the context.
			IgnoreFocusChange = true;

			RaiseEvent( e );
		}

		public FormulaEditorContext Context
		{
			get;
			private set;
		}

		private FormulaEditorAdorner Adorner;

		public void Open( FormulaEditorContext context )
		{
			Context = context;

			Tag = context;
			ContextMenu = context.ContextMenu;

			InitializeFont( );

			// Raises a TextChanged event with no undo action so TextChanged listeners react to the
			// newly opened content.
			RaiseEvent( new TextChangedEventArgs( TextBox.TextChangedEvent, UndoAction.None ) );
		}

		public void Close( )
		{
			Context = null;
			IgnoreFocusChange = false;
		}

		private bool IgnoreFocusChange;

		private static Style _ErrorStyle;

		public static Style ErrorStyle
		{
			get
			{
				// The style is resolved once from application resources and cached for all
				// editors. When there is no Application, or the lookup yields null, it returns
				// null and tries again on the next read.
				if( _ErrorStyle == null )
				{
					if( Application.Current != null )
					{
						_ErrorStyle = Application.Current.FindResource( "txtErrorStyle" )
							as Style;
					}
				}

				return _ErrorStyle;
			}
		}

		public void CheckSyntax(Func<string, InterpreterError> formulaSyntaxChecker)
		{
			// A null checker counts as no error. ClearValue then restores the default style and
			// tooltip instead of leaving the error ones set.
			var error = formulaSyntaxChecker != null ? formulaSyntaxChecker(Text) : null;

			if (error != null)
			{
				Style = ErrorStyle;
				ToolTip = error.Messages.ToolTip();

				return;
			}

			ClearValue(FrameworkElement.StyleProperty);
			ClearValue(FrameworkElement.ToolTipProperty);
			
		}

		public static readonly RoutedEvent FormulaHelpEvent =
			EventManager.RegisterRoutedEvent( "FormulaHelp", 
				RoutingStrategy.Bubble, typeof( RoutedEventHandler ), typeof( FormulaEditor ) );

		public string GetFormulaHelpArguments( string path )
		{
			if( Context == null )
			{
				return path;
			}

			return Context.GetFormulaHelpArguments( path );
		}

		protected override void OnKeyDown( KeyEventArgs e )
		{
			// F1 is handled even without a context. Repeats from a held key are swallowed, so
			// holding F1 raises FormulaHelp only once.
			if( e.Key == Key.F1 )
			{
				if( !e.IsRepeat )
				{
					OnFormulaHelp(
						new RoutedEventArgs( FormulaHelpEvent, this ) );
				}

				e.Handled = true;

				return;
			}

			if( Context == null )
			{
				base.OnKeyDown( e );
				return;
			}

			// Escape, Return and Tab never reach the base TextBox while a context is open. The
			// event is marked handled only when the context reports that it acted.
			if( e.Key == Key.Escape )
			{
				if( Context.AbortEditor( ) )
				{
					e.Handled = true;
				}
			}
			else if( e.Key == Key.Return )
			{
				if( Context.CommitEditor( true ) )
				{
					e.Handled = true;
				}
			}
			else if( e.Key == Key.Tab )
			{
				// The argument is true (move forward) when Shift is not held; Shift+Tab passes
				// false.
				if( Context.OnNavigate(
					( Keyboard.Modifiers & ModifierKeys.Shift ) == 0 ) )
				{
					e.Handled = true;
				}
			}
			else
			{
				base.OnKeyDown( e );
			}
		}

		protected override void OnContextMenuOpening( ContextMenuEventArgs e )
		{
			// The context supplies the menu behaviour and the default opening is suppressed.
			// Without a context the event is left unhandled.
			if( Context != null )
			{
				Context.OnContextMenuOpening( );
				e.Handled = true;
			}
		}

		protected override Size MeasureOverride( Size constraint )
		{
			// The adorner is created on the first measure pass after an adorner layer exists.
			// Until one does, each measure tries again.
			if( Adorner == null )
			{
				AdornerLayer layer = AdornerLayer.GetAdornerLayer( this );

				if( layer != null )
				{
					Adorner = new FormulaEditorAdorner( this );
					layer.Add( Adorner );
				}
			}

			return base.MeasureOverride( constraint );
		}

		protected override void OnLostKeyboardFocus(
			KeyboardFocusChangedEventArgs e )
		{
			if( Context == null )
			{
				base.OnLostKeyboardFocus( e );
				return;
			}

			// A focus loss flagged by OnFormulaHelp, or a move into this editor's own context
			// menu, does not count as leaving the editor.
			if( ( IgnoreFocusChange == true ) &&
				( e.NewFocus == null ) )
			{
				base.OnLostKeyboardFocus( e );
				return;
			}

			if( e.NewFocus == ContextMenu )
			{
				base.OnLostKeyboardFocus( e );
				return;
			}

			IgnoreFocusChange = false;

			Context.OnLostKeyboardFocus( );

			e.Handled = true;
		}

		protected override void OnTextChanged( TextChangedEventArgs e )
		{
			if( Context != null )
			{
				Context.OnTextChanged( );
			}

			base.OnTextChanged( e );
		}

		private void InitializeFont( )
		{
			 IFormulaEditorHost host = Context.Host;

			// The font size is scaled by the host, for example 12 × 1.5 = 18. Each property is
			// assigned only when it differs, so unchanged fonts cause no property change.
			double fontSize = host.FontSize * host.Scale;

			if( FontFamily != host.FontFamily )
			{
				FontFamily = host.FontFamily;
			}

			if( FontSize != fontSize )
			{
				FontSize = fontSize;
			}

			if( FontStretch != host.FontStretch )
			{
				FontStretch = host.FontStretch;
			}

			if( FontStyle != host.FontStyle )
			{
				FontStyle = host.FontStyle;
			}

			if( FontWeight != host.FontWeight )
			{
				FontWeight = host.FontWeight;
			}
		}
	}
}
