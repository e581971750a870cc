/*
 * Lets the user edit a list of custom QC index formulas. The page builds a presenter from the
 * selection state, makes it the DataContext, and keeps both holding the same state. Statistics
 * picked from a popup menu are rewritten to cover all entries and put into the expression box.
 * Each text change is syntax-checked through the presenter and any error is shown on the box.
 * Closing is refused while any index has an empty name; otherwise the presenter applies the
 * pending changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Documents;
using System.ComponentModel;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
	/// <summary>
	/// QC Custom index editor
	/// </summary>
	public partial class QcCustomIndexPage
	{
		private QcCustomIndexPagePresenter _presenter;
		private RadialMenu.SelectionState _currentState;
		public RadialMenu.SelectionState CurrentState
		{
			get { return _currentState; }
			set { _currentState = value; }
		}

		private QCStatisticsMenu menuStatistic;

		public QcCustomIndexPage(RadialMenu.SelectionState currentState)
		{
			InitializeComponent();

			_currentState = currentState;

		    Title = Properties.QCReportResources.Custom_Index_Settings_Header;
			
			_presenter = new QcCustomIndexPagePresenter(currentState);
			DataContext = _presenter;
		}

		public void Update(RadialMenu.SelectionState state)
		{
			CurrentState = state;
			_presenter.CurrentState = state;

			if (CurrentState == null)
				return;

			SheetItem item = CurrentState.SheetItems[0].Item;
		}

		private void AddStatisticsClick(object sender, RoutedEventArgs e)
		{
			GetStatistics(tbExpression, InformationResultCategory.Value);
			e.Handled = true;
		}

		private void GetStatistics(object parent, InformationResultCategory ivType)
		{
			// Detach the previous menu's handler before replacing it, so a stale menu can no
			// longer write into the expression box.
			if (menuStatistic != null)
			{
				menuStatistic.ResultValueCalculated -= StatisticResultValueCalculated;
				menuStatistic = null;
			}

			menuStatistic = new QCStatisticsMenu(CurrentState, true, false, ivType);
			menuStatistic.ResultValueCalculated += StatisticResultValueCalculated;
			menuStatistic.DisableCombo();
			menuStatistic.Display(parent as FrameworkElement, PlacementMode.Bottom);
		}
		private void StatisticResultValueCalculated(string sValue)
		{
			GiveResultValueFunction(sValue);
		}

		private void GiveResultValueFunction(string value)
		{
			if (!String.IsNullOrEmpty(value))
			{
				if (!String.IsNullOrEmpty(tbExpression.Text))
				{//formula already has some content
					// The leading "=" is dropped only when the box already has text, because the
					// formula there already has its own "=".
					if (value.StartsWith("="))
					{
						value = value.Substring(1);
					}
				}

				// Keeps everything before the last comma and closes with ", all)". For example,
				// "MEAN(x, 3)" becomes "MEAN(x, all)".
				string sFunction = value.Substring(0, value.LastIndexOf(",")) + ", all)";

				int iIndex;
				if (String.IsNullOrEmpty(tbExpression.SelectedText))
				{//no text is selected, insert pValue
					iIndex = tbExpression.SelectionStart;

					tbExpression.Text = tbExpression.Text.Insert(iIndex, sFunction);
					// Selecting the inserted text shows the user exactly what was added.
					tbExpression.Select(iIndex, sFunction.Length);
				}
				else
				{//update selected text with the pValue
					iIndex = tbExpression.SelectionStart;
					string strselectedText = tbExpression.SelectedText;
					// A selection starting at 0 includes the leading "=". The "=" is kept, so the
					// start moves to 1 and one fewer character is removed. For example, selecting
					// all of "=A+B" removes "A+B".
					if (iIndex == 0 && tbExpression.Text.StartsWith("="))
					{//keep "=" unchanged
						iIndex = 1;
						strselectedText = tbExpression.SelectedText.Substring(1);
					}

					// Replaces only the selected text itself.
					string sText = tbExpression.Text.Remove(iIndex, strselectedText.Length).Insert(iIndex, sFunction);

					tbExpression.Text = sText;

					tbExpression.Select(iIndex, sFunction.Length);
				}
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			if (_presenter.SelectedColumn == null)
				return;

			List<CustomQCIndex> lst = _presenter.CustomQCIndexList.ToList();
			// Any index with an empty name blocks closing, not only the selected one.
			int idx = lst.FindIndex(ci => String.IsNullOrEmpty(ci.Name));
			if (idx >= 0)
			{
				Common.ThemedMessageBox.Show(null, false, "", Properties.QCReportResources.QC_Custom_Index_Name_Null_Prompt,
				Properties.Resources.Confirm_Dialog_Title,
				MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);

				// Cancelling keeps the window open so the user can name the index.
				e.Cancel = true;
				return;
			}

			_presenter.UpdateCustomIndex(_presenter.SelectedColumn);

			base.OnClosing(e);
		}

		private InterpreterError CheckSyntax(string expression)
		{
			InterpreterError ie = _presenter.CheckSyntax(expression);
			DisplayError(ie);

			return ie;
		}
		public void DisplayError(InterpreterError error)
		{
			if (error != null)
			{
				tbExpression.Style = SELRODEX.Kaluza.Plot.FormulaEditor.ErrorStyle;
				tbExpression.ToolTip = error.Messages.ToolTip();
			}
			else
			{
				// ClearValue falls back to the default style and tooltip instead of setting new
				// ones.
				tbExpression.ClearValue(StyleProperty);
				tbExpression.ClearValue(ToolTipProperty);
			}
		}

		private void TbExpression_OnTextChanged(object sender, TextChangedEventArgs e)
		{
			// The presenter reads the host's model, so no check runs without a host.
			if (CurrentState == null || CurrentState.Host == null) return;

			string expression = tbExpression.Text;
			if (e.Changes.Count > 0)
				CheckSyntax(expression);
		}

		private void TbExpression_OnLostFocus(object sender, RoutedEventArgs e)
		{
			// The presenter's toolbar insertions use this saved caret position, because focus has
			// moved to the toolbar button by then.
			_presenter.CursorStartPosition = tbExpression.SelectionStart;
		}
	}
}
