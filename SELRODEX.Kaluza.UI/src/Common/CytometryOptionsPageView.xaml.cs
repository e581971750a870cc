/*
 * Customizes mouse, focus and keyboard handling for the scale settings grid, where each row is
 * bound to a ScaleSettingsMember. A left click on a cell is taken over entirely: the cell is
 * focused and selected, then either the Default column's flag is toggled or the cell under the
 * pointer is put into edit mode. Focus entering a cell may start editing, depending on its column
 * and the row's enable flags, and focus leaving a cell commits. The committing handler parses the
 * edited text into Min, Max, Decades or Width by column display index, and Enter moves the current
 * cell one column to the right.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Windows.Controls;
using SELRODEX.Kaluza.UI;
using SELRODEX.Kaluza.UI.Common;
using KaluzaModel = SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Common
{
	public partial class CytometryOptionsPageView : BaseOptionsView
	{
		public CytometryOptionsPageView()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Marking the event handled stops the grid's own click handling from running after
		/// OnDefaultChecked, so the focus, selection and edit state set there is what remains.
		/// </summary>
		private void DataGridCell_PreviewMouseLeftButtonDown( object sender, MouseButtonEventArgs e ) {
			this.OnDefaultChecked(sender, e);
			e.Handled = true;
		}

		private void OnDefaultChecked(object sender, MouseButtonEventArgs e)
		{
			DataGridCell cell = sender as DataGridCell;
			if (cell != null) {
				// Focus and selection are set before either branch below, so the clicked cell
				// becomes current whether it is toggled or edited.
				if (!cell.IsFocused) {
					cell.Focus();
				}
				if (cell.IsSelected == false) {
					cell.IsSelected = true;
				}
				//如果鼠标点下的时候cell.Column.Header是Default，则就是要把scaleSetting设置为了Default。
				if (cell.Column.Header.Equals(UI.Properties.Resources.Common_Options_Default))
				{
					// The header is matched against the localized resource text, so the Default
					// column is found by its displayed caption. A click there flips IsDefault and
					// returns without entering edit mode.
					ScaleSettingsMember scaleSetting = cell.DataContext as ScaleSettingsMember;
					scaleSetting.IsDefault = !scaleSetting.IsDefault;
					return;
				}

				//如果鼠标点下去的时候cell.column.header不是Default，则就是要编辑Cell
				//MouseButtonEventArgs’s Source is the DataGrid containing the control and not the DataGridCell
				//So, we need to resolve this issue. Instead we use its OriginalSource from Args.
				DependencyObject dep = e.OriginalSource as DependencyObject;

				// iteratively traverse the visual tree
				while ((dep != null) && !(dep is DataGridCell))
				{
					// Walks up from the element actually hit until a DataGridCell is reached. If
					// none is found, dep ends as null and no edit starts.
					dep = VisualTreeHelper.GetParent(dep);
				}

				DataGridCell editCell = null;
				DataGrid owner = null;

				if (dep != null)
				{
					editCell = dep as DataGridCell;
				}

				// Cells already editing or read-only are left alone, so repeated clicks do not
				// restart an edit.
				if (editCell != null && !editCell.IsEditing && !editCell.IsReadOnly)
				{
					// fetch the owner DataGrid control
					if (!editCell.IsFocused) {
						editCell.Focus();
					}

					// BeginEdit is called on the grid that owns the cell, using the original mouse
					// args, and then the cell is flagged as editing.
					owner = FindVisualParent<DataGrid>(editCell);
					if (owner != null)
					{
						owner.BeginEdit(e);
						editCell.IsEditing = true;
					}
				}
			}
		}

		/// <summary>
		/// Returns the element itself when it is already a T, otherwise the nearest visual ancestor
		/// of type T. The search stops with null at the root or at any parent that is not a
		/// UIElement.
		/// </summary>
		private static T FindVisualParent<T>(UIElement element) where T : UIElement
		{
			UIElement parent = element;
			while (parent != null)
			{
				T correctlyTyped = parent as T;
				if (correctlyTyped != null)
				{
					return correctlyTyped;
				}

				parent = VisualTreeHelper.GetParent(parent) as UIElement;
			}
			return null;
		}

		/// <summary>
		/// Depth-first search: each child is tested before its own subtree is searched, so the
		/// first match in tree order wins; returns null when nothing matches.
		/// </summary>
		private static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
		{
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(obj, i);
				if (child != null && child is T)
				{
					return (T)child;
				}

				T childOfChild = FindVisualChild<T>(child);
				if (childOfChild != null)
				{
					return childOfChild;
				}
			}
			return null;
		}

		private void DataGrid_CellGotFocus(object sender, RoutedEventArgs e)
		{
			// Only reacts when focus lands on a cell itself, not on an element inside it.
			if (e.OriginalSource.GetType() == typeof(DataGridCell))
			{
				DataGrid grid = e.Source as DataGrid;
				DataGridCellInfo cellInfo = grid.CurrentCell;

				int displayIndex = cellInfo.Column.DisplayIndex;
				ScaleSettingsMember scaleSetting = cellInfo.Item as ScaleSettingsMember;
				bool bCellReadOnly = true;

				// bCellReadOnly starts true, and editing begins below only while it stays true.
				// Column 0 never starts editing on focus. Columns 2 to 5 start it only when the
				// row's matching MinEnable, MaxEnable, DecadesEnable or WidthEnable is true, and
				// any other column, such as 1, always starts it. Example: focusing column 3 on a
				// row whose MaxEnable is false returns without editing.
				switch (displayIndex)
				{
					case 0:
						bCellReadOnly = false;
						break;

					case 2:
						bCellReadOnly = scaleSetting.MinEnable;
						break;

					case 3:
						bCellReadOnly = scaleSetting.MaxEnable;
						break;

					case 4:
						bCellReadOnly = scaleSetting.DecadesEnable;
						break;

					case 5:
						bCellReadOnly = scaleSetting.WidthEnable;
						break;
				}

				if (!bCellReadOnly)
				{
					return;
				}

				DataGrid dataGrid = (DataGrid)sender;
				dataGrid.BeginEdit(e);
			}
		}

		/// <summary>
		/// Same depth-first, first-match search as FindVisualChild, skipping null children.
		/// </summary>
		private T GetFirstChildByType<T>(DependencyObject prop) where T : DependencyObject
		{
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(prop); i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(prop, i);
				if (child != null)
				{
					T typedChild = child as T;
					if (typedChild != null)
					{
						return typedChild;
					}

					typedChild = this.GetFirstChildByType<T>(child);
					if (typedChild != null)
					{
						return typedChild;
					}
				}
			}

			return null;
		}

		private void dgScaleSetting_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			DataGrid dg = sender as DataGrid;

			if (e.AddedItems != null && e.AddedItems.Count > 0)
			{
				// ContainerFromItem returns null when the selected row has no generated container,
				// and in that case nothing is done.
				DataGridRow dataGridRow = (DataGridRow)dg.ItemContainerGenerator.ContainerFromItem(e.AddedItems[0]);

				if (dataGridRow != null)
				{
					// The cells presenter inside the row generates one container per column, so
					// index 0 is the first cell.
					DataGridCellsPresenter presenter = GetVisualChild<DataGridCellsPresenter>(dataGridRow);

					DataGridCell cell = presenter.ItemContainerGenerator.ContainerFromIndex(0) as DataGridCell;
					if (cell != null)
					{
						Console.WriteLine(((System.Windows.Controls.TextBlock)cell.Content).Text);
					}
				}
			}
		}

		/// <summary>
		/// Stops at the first match, testing each child before recursing into it, and returns
		/// default(T) when no descendant matches.
		/// </summary>
		private static T GetVisualChild<T>(Visual parent) where T : Visual
		{
			T child = default(T);
			int numVisuals = VisualTreeHelper.GetChildrenCount(parent);

			for (int i = 0; i < numVisuals; i++)
			{
				Visual visual = (Visual)VisualTreeHelper.GetChild(parent, i);
				child = visual as T;
				if (child == null)
				{
					child = GetVisualChild<T>(visual);
				}

				if (child != null)
				{
					break;
				}
			}

			return child;
		}

		private void dgScaleSetting_LostFocus(object sender, RoutedEventArgs e)
		{
			// Commits when focus leaves a cell itself, so an edit in progress is committed as the
			// user moves away.
			if (e.OriginalSource.GetType() == typeof(DataGridCell))
			{
				DataGrid item = (DataGrid)sender;

				if (item != null)
				{
					item.CommitEdit();
				}
			}
		}

		void Grid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
		{
		}

		void Grid_CommittingEdit(object sender, DataGridEndingEditEventArgs e)
		{
			try
			{
				// Returns early, leaving the model unchanged, unless the committed editor is a
				// TextBox in a row that is still editing.
				if (e.EditingElement == null)
				{
					return;
				}

				if (!e.Row.IsEditing)
				{
					return;
				}

				System.Windows.Controls.TextBox edittingTextBox = e.EditingElement as System.Windows.Controls.TextBox;
				if (edittingTextBox == null)
				{
					return;
				}

				var ssMember = edittingTextBox.Tag;
				double retValue;
				string newValueText = edittingTextBox.Text;

				// The localized invalid-number marker shown in the cell is swapped for the
				// culture's NaN text before parsing, so the marker itself is never fed to the
				// parse.
				if(newValueText.Equals(UI.Properties.Resources.Common_Options_InvalidNum))
				{
					newValueText = Double.NaN.ToString();
				}

				// Parses with current-culture separators. If parsing fails, the model keeps its
				// previous value.
				bool ret = Double.TryParse(newValueText, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out retValue);

				if (ret)
				{
					{
						var column = e.Column;
						ScaleSettingsMember scaleSetting = e.Row.Item as ScaleSettingsMember;

						// The display index picks the field: 2 Min, 3 Max, 4 Decades, 5 Width, and
						// other columns are ignored. Example: typing 1.5 in the column at display
						// index 3 sets Max to 1.5.
						switch (column.DisplayIndex)
						{
							case 2:
								scaleSetting.Min = retValue;
								break;

							case 3:
								scaleSetting.Max = retValue;
								break;

							case 4:
								scaleSetting.Decades = retValue;
								break;

							case 5:
								scaleSetting.Width = retValue;
								break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception during commit is only traced, so it does not escape the grid's
				// commit event.
				System.Diagnostics.Trace.WriteLine(ex.Message);
			}
		}

		private void dgScaleSetting_KeyDown( object sender, KeyEventArgs e ) {
			DataGrid dg = (DataGrid) sender;
			if( e.Key == Key.Return || e.Key == Key.Return ) {
				if( dg.SelectedCells.Count == 0 ) return;

				var pos = dg.SelectedCells[0];
				// Moves to the next column by display order within the current row. Example: Enter
				// on the cell at display index 2 makes index 3 current. On the last column the
				// event is left unhandled and nothing moves.
				int index = pos.Column.DisplayIndex + 1;
				if( index < dg.Columns.Count ) {
					var column = dg.ColumnFromDisplayIndex(index);
					e.Handled = true;
					dg.CurrentCell = new DataGridCellInfo( dg.CurrentItem, column );
				}
			}
		}

	}
}
