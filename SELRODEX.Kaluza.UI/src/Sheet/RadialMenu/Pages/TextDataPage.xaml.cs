/*
 * Shows and edits the text of the selected text sheet items, or of the selected annotations
 * whenever any are selected. Update merges every selected text into one value through
 * RadialMenuUtilities.MergeValues and loads it into the text box while _Updating is set, so
 * TextCommitted ignores the change that load causes. TextCommitted sends the edited value back as
 * a SetTextAction on the same kind of selection Update read.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using System.Windows;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{

	/// <summary>
	/// Interaction logic for TextDataPage.xaml
	/// </summary>
	public partial class TextDataPage : BaseDataRadialPage
	{
		private SelectionState _CurrentState;
		private bool _Updating = false;

		public TextDataPage()
		{
			InitializeComponent();

			_TextBox.MaxLength = SheetItem.MaximumTitleLength;
			_TextBox.TextBox.AcceptsReturn = true;
			_TextBox.TextBox.AcceptsTab = true;
			_TextBox.TextBox.TextWrapping = TextWrapping.Wrap;
			_TextBox.TextBox.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto;
		}

		public override void Update(SelectionState state)
		{
			_CurrentState = state;

			if (state == null)
			{
				return;
			}

			string text = null;

			// Annotations take precedence over sheet items; each sheet item is cast to
			// TextSheetItem, so a non-text item throws here.
			if (_CurrentState.Annotations.Count == 0)
			{
				text = ((TextSheetItem)state.SheetItems[0].Item).Text;

				foreach (var item in state.SheetItems)
				{
					text = RadialMenuUtilities.MergeValues(text, ((TextSheetItem)item.Item).Text);
				}
			}
			else
			{
				text = state.Annotations[0].Text;

				foreach (var item in state.Annotations)
				{
					text = RadialMenuUtilities.MergeValues(text, item.Text);
				}
			}

			// The finally block resets _Updating even if setting Value throws.
			try
			{
				_Updating = true;
				_TextBox.Value = text;
			}
			finally
			{
				_Updating = false;
			}
		}

		private void TextCommitted(object sender, RoutedPropertyChangedEventArgs<string> e)
		{
			if (_CurrentState == null || _Updating)
			{
				return;
			}

			_CurrentState.Host.Model.Execute(
				new SetTextAction(_CurrentState.Annotations.Count == 0 ? _CurrentState.SheetItemSelection : _CurrentState.AnnotationSelection, _TextBox.Value));
		}
	}
}
