/*
 * Builds a context menu for picking a data set keyword and turning it into sheet formulas. The
 * menu stacks four panels in one fixed-width column: a data set selector, a label format choice, a
 * filter box and a keyword list. Each call to Display or SyncDisplay refills the data set combo
 * and the keyword list before opening the menu. Changes to the combo or the filter rebuild the
 * list. Selecting a list item calls AddKeyword. It builds label and value formulas for each
 * targeted data set, then either runs one compound action that adds information table rows or
 * passes the text to ResultValueCalculated.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Controls;
using SELRODEX.Kaluza.UI.Common.Resources;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;

#endregion

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// Context menu used to pick a data set keyword and add it to the sheet
    /// as a label, a value or an information table row.
    /// </summary>
    internal class InformationKeywordsMenu
    {
        #region Constants

        /// <summary>
        /// Width of the single grid column that holds every panel, so all four rows share this
        /// width.
        /// </summary>
        public const double KeywordMenuWidth = 375.0;
        public const double PanelMargin = 4.0;
        /// <summary>
        /// MaxHeight of the keyword list; taller content scrolls inside the ListBox instead of
        /// growing the menu.
        /// </summary>
        public const double KeywordsListHeight = 350.0;
        /// <summary>
        /// Right margin after the keyword name, separating it from the grey value text in each list
        /// row.
        /// </summary>
        public const double KeywordValueMargin = 10.0;

        #endregion

        #region Fields

        /// <summary>
        /// The popup that hosts the built panel as its additional content; exposed through Menu and
        /// opened by Display or SyncDisplay.
        /// </summary>
        private SELRODEX.Kaluza.UI.Common.Controls.EnhancedContextMenu _Menu;

        // User selections in drop-downs etc
        private RadialMenu.SelectionState CurrentState;
        /// <summary>
        /// Controls whether the data set label and combo are visible. It also controls whether
        /// generated formulas carry a "[data set]" prefix and a 1-based data set argument.
        /// </summary>
        private bool ShowDataSetSelection;
        private ComboBox DataSetComboBox;
        /// <summary>
        /// Set while PopulateDataSets fills the combo, so that programmatic selection changes do
        /// not run DataSetComboBoxSelectionChanged.
        /// </summary>
        private bool InitializingDataSets;
        /// <summary>
        /// Null means all data sets. SelectedDataSetRefs and PopulateKeywords both branch on this.
        /// </summary>
        private DataSetRef SelectedDataSet;

        // How to label keywords.
        private static KeywordLabelFormat LabelFormat = KeywordLabelFormat.Description;
        /// <summary>
        /// Static, so the chosen label format carries over to later menu instances and is read when
        /// the radio buttons are created.
        /// </summary>
        private RadioButton ShowKeyword;
        private RadioButton ShowDescription;
        private RadioButton ShowBoth;

        // The keyword layout
        private TextBox Filter;
        /// <summary>
        /// Trimmed filter text; null or empty lets every key through IsKeyLikeFilter.
        /// </summary>
        private string FilterText;
        private ListBox KeywordsList;
        /// <summary>
        /// Kept in the same order as KeywordsList items after sorting, so a list index can be used
        /// directly as an index into this list.
        /// </summary>
        private List<KeyValuePair<String, string>> Keywords;
        /// <summary>
        /// Decides whether the all-data-sets combo entry exists, whether the format panel is built,
        /// and whether AddKeyword adds table rows or produces a result string.
        /// </summary>
        private readonly InformationResultCategory _resultCategory;

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="InformationKeywordsMenu"/> class.
        /// </summary>
        /// <param name="state">The selection state.</param>
        /// <param name="isMovable">if set to <c>true</c> [is movable].</param>
        /// <param name="showDataSetSelection">if set to <c>true</c> the data set selection is shown.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public InformationKeywordsMenu(
            RadialMenu.SelectionState state,
            bool isMovable,
            bool showDataSetSelection)
        {
            // State is required because SourceEntry, DataSetRefs and the model used by AddKeyword
            // are all reached through CurrentState.Host.
            if (state == null)
            {
                throw new ArgumentNullException("state");
            }
            CurrentState = state;
            ShowDataSetSelection = showDataSetSelection;

            // Starts with the data set whose index is 0; PopulateDataSets later maps it to a combo
            // position.
            SelectedDataSet = DataSetRefs.Find(0);

            // Four auto-height rows in order: data set selector, format radios, filter box,
            // keyword list. Row 1 stays empty when the format panel is skipped.
            var panel = new Grid();
            panel.ColumnDefinitions.Add(
                new ColumnDefinition
                {
                    Width = new GridLength(KeywordMenuWidth)
                });
            panel.RowDefinitions.Add(
                new RowDefinition
                {
                    Height = new GridLength(1.0, GridUnitType.Auto)
                });
            panel.RowDefinitions.Add(
                new RowDefinition
                {
                    Height = new GridLength(1.0, GridUnitType.Auto)
                });
            panel.RowDefinitions.Add(
                new RowDefinition
                {
                    Height = new GridLength(1.0, GridUnitType.Auto)
                });
            panel.RowDefinitions.Add(
                new RowDefinition
                {
                    Height = new GridLength(1.0, GridUnitType.Auto)
                });

            var child = this.CreateDataSetSelectionPanel();
            Grid.SetRow(child, 0);
            Grid.SetColumn(child, 0);
            panel.Children.Add(child);

            // The format radios only affect label text, so they are left out when only values are
            // produced.
            if (_resultCategory != InformationResultCategory.Value)
            {
                child = CreateFormatSelectionPanel();
                Grid.SetRow(child, 1);
                Grid.SetColumn(child, 0);
                panel.Children.Add(child);
            }

            child = CreateFilterPanel();
            Grid.SetRow(child, 2);
            Grid.SetColumn(child, 0);
            panel.Children.Add(child);

            child = CreateKeywordsPanel();
            Grid.SetRow(child, 3);
            Grid.SetColumn(child, 0);
            panel.Children.Add(child);

            // The menu is built only after the panels exist, and it gets its content through
            // AdditionalContent rather than menu items.
            this._Menu = new EnhancedContextMenu();
            this._Menu.AdditionalContent = panel;
            this._Menu.ShowAdditionalContent = true;
            this._Menu.IsMovable = isMovable;
            this._Menu.AdditionalContentTitle = Resources.Sheet_InformationAddKeywordsMenuTitle;
            this._Menu.MenuTitle = null;
            this._Menu.Items.Clear();
            // Marks bubbling MenuItem clicks as handled inside this menu; see MenuItemClicked.
            this._Menu.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(this.MenuItemClicked));
            _resultCategory = InformationResultCategory.Both;
        }

        /// <summary>
        /// Same layout as the other constructor, but the category is assigned first so the
        /// format-panel check and later population see the caller's value.
        /// </summary>
        public InformationKeywordsMenu(
            RadialMenu.SelectionState state,
            bool isMovable,
            bool showDataSetSelection,
            InformationResultCategory resultCategory)
        {
            // Assigned before anything else because the check below and PopulateDataSets read it.
            _resultCategory = resultCategory;
            if (state == null)
            {
                throw new ArgumentNullException("state");
            }
            CurrentState = state;
            ShowDataSetSelection = showDataSetSelection;

            SelectedDataSet = DataSetRefs.Find(0);

            var panel = new Grid();
            panel.ColumnDefinitions.Add(
                new ColumnDefinition
                {
                    Width = new GridLength(KeywordMenuWidth)
                });
            panel.RowDefinitions.Add(
                new RowDefinition
                {
                    Height = new GridLength(1.0, GridUnitType.Auto)
                });
            panel.RowDefinitions.Add(
                new RowDefinition
                {
                    Height = new GridLength(1.0, GridUnitType.Auto)
                });
            panel.RowDefinitions.Add(
                new RowDefinition
                {
                    Height = new GridLength(1.0, GridUnitType.Auto)
                });
            panel.RowDefinitions.Add(
                new RowDefinition
                {
                    Height = new GridLength(1.0, GridUnitType.Auto)
                });

            var child = this.CreateDataSetSelectionPanel();
            Grid.SetRow(child, 0);
            Grid.SetColumn(child, 0);
            panel.Children.Add(child);

            if (_resultCategory != InformationResultCategory.Value)
            {
                child = CreateFormatSelectionPanel();
                Grid.SetRow(child, 1);
                Grid.SetColumn(child, 0);
                panel.Children.Add(child);
            }

            child = CreateFilterPanel();
            Grid.SetRow(child, 2);
            Grid.SetColumn(child, 0);
            panel.Children.Add(child);

            child = CreateKeywordsPanel();
            Grid.SetRow(child, 3);
            Grid.SetColumn(child, 0);
            panel.Children.Add(child);

            this._Menu = new EnhancedContextMenu();
            this._Menu.AdditionalContent = panel;
            this._Menu.ShowAdditionalContent = true;
            this._Menu.IsMovable = isMovable;
            this._Menu.AdditionalContentTitle = Resources.Sheet_InformationAddKeywordsMenuTitle;
            this._Menu.MenuTitle = null;
            this._Menu.Items.Clear();
            this._Menu.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(this.MenuItemClicked));
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the menu.
        /// </summary>
        internal SELRODEX.Kaluza.UI.Common.Controls.EnhancedContextMenu Menu
        {
            get
            {
                return this._Menu;
            }
        }

        /// <summary>
        /// Gets the source entry.
        /// </summary>
        /// <value>The source entry.</value>
        public WorklistEntry SourceEntry
        {
            get
            {
                // Read anew on each access, so SourceEntry and DataSetRefs follow whatever entry
                // the host currently has.
                return this.CurrentState.Host.WorklistEntry;
            }
        }

        /// <summary>
        /// Gets the data set refs.
        /// </summary>
        /// <value>The data set refs.</value>
        public DataSetRefCollection DataSetRefs
        {
            get { return this.SourceEntry.Protocol.DataSetRefs; }
        }

        /// <summary>
        /// Gets the currently selected data set.
        /// </summary>
        /// <value>The selected data set.</value>
        private IEnumerable<DataSetRef> SelectedDataSetRefs
        {
            get
            {
                // A single selected data set yields a one-element sequence. Otherwise every data
                // set is returned, and AddKeyword emits one formula per data set.
                if (this.SelectedDataSet != null)
                {
                    return new DataSetRef[] { this.SelectedDataSet };
                }
                else
                {
                    return this.DataSetRefs;
                }
            }
        }
        #endregion

        #region Result Value
        /// <summary>
        /// Rebuilt by each AddKeyword call; holds concatenated label or value formulas when the
        /// category is Description or Value.
        /// </summary>
        public string ResultValue { get; set; }
        /// <summary>
        /// Raised at the end of AddKeyword when no compound action was executed.
        /// </summary>
        public event Action<string> ResultValueCalculated;
        #endregion

        #region Rendering

        /// <summary>
        ///  Displays the specified parent.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="desiredPlacement">The desired placement.</param>
        public void Display(FrameworkElement parent, System.Windows.Controls.Primitives.PlacementMode desiredPlacement)
        {
            // Opens the menu without a name.
            this.Display(parent, desiredPlacement, string.Empty);
        }

        /// <summary>
        /// Displays the specified parent.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="desiredPlacement">The desired placement.</param>
        /// <param name="menuName">Name of the menu.</param>
        public void Display(FrameworkElement parent, System.Windows.Controls.Primitives.PlacementMode desiredPlacement, string menuName)
        {
            // Queued at Input priority rather than run inline. The combo and list are refilled on
            // every display so they reflect the current data sets, selection and filter.
            this.Menu.Dispatcher.BeginInvoke(
                DispatcherPriority.Input,
                new Action(
                    delegate
                    {
                        this._Menu.Name = menuName;
                        this.PopulateDataSets();
                        this.PopulateKeywords();
                        this._Menu.Placement = desiredPlacement;
                        this._Menu.PlacementTarget = parent;
                        this._Menu.IsOpen = true;
                        // Runs after the menu is opened, once per display, so each display adds
                        // another hint adorner to the filter's adorner layer.
                        CreateKeywordFilterAdorner();
                    }));
        }

        /// <summary>
        /// Sync Displays the specified parent.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="desiredPlacement">The desired placement.</param>
        /// <param name="menuName">Name of the menu.</param>
        public void SyncDisplay(FrameworkElement parent, System.Windows.Controls.Primitives.PlacementMode desiredPlacement, string menuName)
        {
            // Same steps as Display, but Invoke blocks the caller until the menu has been
            // populated and opened.
            this.Menu.Dispatcher.Invoke(
                DispatcherPriority.Input,
                new Action(
                    delegate
                    {
                        this._Menu.Name = menuName;
                        this.PopulateDataSets();
                        this.PopulateKeywords();
                        this._Menu.Placement = desiredPlacement;
                        this._Menu.PlacementTarget = parent;
                        this._Menu.IsOpen = true;
                        CreateKeywordFilterAdorner();
                    }));
        }

        /// <summary>
        /// Creates the data set selection panel.
        /// </summary>
        /// <returns>Data set UI element.</returns>
        private UIElement CreateDataSetSelectionPanel()
        {
            // Two columns: the label sizes to its text and the combo takes the rest of the width.
            var panel = new Grid { Margin = new Thickness(PanelMargin, 0, PanelMargin, 0) };
            panel.ColumnDefinitions.Add(
                new ColumnDefinition
                {
                    Width = new GridLength(1.0, GridUnitType.Auto)
                });
            panel.ColumnDefinitions.Add(
                new ColumnDefinition
                {
                    Width = new GridLength(1.0, GridUnitType.Star)
                });
            panel.RowDefinitions.Add(
                new RowDefinition
                {
                    Height = new GridLength(1.0, GridUnitType.Auto)
                });

            // Both the label and the combo are collapsed rather than removed when the selector is
            // hidden. PopulateDataSets still fills the combo and checks its Visibility.
            var label = new TextBlock
            {
                Name = "DataSetLabel",
                Text = Resources.Sheet_InputDataSet,
                Visibility = ShowDataSetSelection ? Visibility.Visible : Visibility.Collapsed
            };

            Grid.SetRow(label, 0);
            Grid.SetColumn(label, 0);
            panel.Children.Add(label);

            DataSetComboBox = new ComboBox
            {
                Name = "DataSetComboBox",
                Focusable = false,
                Visibility = ShowDataSetSelection ? Visibility.Visible : Visibility.Collapsed
            };
            // Fires for both user and programmatic changes; the handler uses InitializingDataSets
            // to tell them apart.
            DataSetComboBox.SelectionChanged += DataSetComboBoxSelectionChanged;

            Grid.SetRow(DataSetComboBox, 0);
            Grid.SetColumn(DataSetComboBox, 1);
            panel.Children.Add(DataSetComboBox);

            return panel;
        }

        /// <summary>
        /// Creates the format selection panel.
        /// </summary>
        /// <returns>Format UI element.</returns>
        private UIElement CreateFormatSelectionPanel()
        {
            var panel = new WrapPanel { Margin = new Thickness(PanelMargin, 0, 0, 0) };

            // Each radio is checked from the static LabelFormat. The three share the same
            // WrapPanel parent, so WPF groups them and checking one unchecks the others.
            ShowKeyword = new RadioButton
            {
                Name = "ShowKeyword",
                Content = Resources.Sheet_InformationShowKeywordLabel,
                IsChecked = (LabelFormat == KeywordLabelFormat.Name),
                Padding = new Thickness(0, 0, PanelMargin, 0)
            };
            // Checked handlers write the choice back to the static LabelFormat; AddKeyword reads
            // it when a keyword is picked.
            ShowKeyword.Checked += ShowKeywordChecked;
            panel.Children.Add(ShowKeyword);

            ShowDescription = new RadioButton
            {
                Name = "ShowDescription",
                Content = Resources.Sheet_InformationShowDescriptionLabel,
                IsChecked = (LabelFormat == KeywordLabelFormat.Description),
                Padding = new Thickness(0, 0, PanelMargin, 0)
            };
            ShowDescription.Checked += ShowDescriptionChecked;
            panel.Children.Add(ShowDescription);

            ShowBoth = new RadioButton
            {
                Name = "ShowBoth",
                Content = Resources.Sheet_InformationShowBothLabel,
                IsChecked = (LabelFormat == KeywordLabelFormat.Both),
                Padding = new Thickness(0, 0, PanelMargin, 0)
            };
            ShowBoth.Checked += ShowBothChecked;
            panel.Children.Add(ShowBoth);

            return panel;
        }

        /// <summary>
        /// Creates the filter panel.
        /// </summary>
        /// <returns>Filter UI element.</returns>
        private UIElement CreateFilterPanel()
        {
            Filter = new TextBox
            {
                Name = "Filter",
                Margin = new Thickness(PanelMargin, 0, PanelMargin, 0),
            };

            // Every text change re-filters and rebuilds the keyword list.
            Filter.TextChanged += this.FilterTextChanged;
            return Filter;
        }

        /// <summary>
        /// Create and add filter adorner, which is used to show hint text.
        /// </summary>
        private void CreateKeywordFilterAdorner()
        {
            // Adds a hint-text adorner over the filter box. It needs the filter to be in a visual
            // tree with an adorner layer, which is why it is called after the menu opens.
            var filterAdorner = new KeywordFilterAdorner(Filter);
            AdornerLayer.GetAdornerLayer(Filter).Add(filterAdorner);
        }

        /// <summary>
        /// Creates the keywords panel.
        /// </summary>
        /// <returns>Keywords UI element.</returns>
        private UIElement CreateKeywordsPanel()
        {
            // Created here so PopulateKeywords and FillKeywordsList always have a list to clear.
            Keywords = new List<KeyValuePair<string, string>>();

            KeywordsList = new ListBox
            {
                Name = "KeywordsList",
                MaxHeight = KeywordsListHeight,
                Margin = new Thickness(PanelMargin)
            };
            // Picking an item adds the keyword immediately; there is no separate confirm step.
            KeywordsList.SelectionChanged += this.KeywordsListSelectionChanged;
            // Clearing the selection on focus loss also lets the same keyword be picked again and
            // raise SelectionChanged.
            KeywordsList.LostKeyboardFocus += this.KeywordsListLostKeyboardFocus;

            return KeywordsList;

        }

        /// <summary>
        /// Populates and selects from the list of DataSets available in the WorklistEntry.
        /// </summary>
        private void PopulateDataSets()
        {
            // Set inside try/finally so the guard is cleared even if filling the combo throws.
            InitializingDataSets = true;
            try
            {
                DataSetComboBox.Items.Clear();
                // In Both mode, combo index 0 is the all-data-sets entry, so data set i sits at
                // combo index i + 1. In the other modes, data set i sits at index i.
                if (_resultCategory == InformationResultCategory.Both)
                {
                    DataSetComboBox.Items.Add(Resources.Sheet_Information_AllDataSets);
                }

                foreach (var dataSetRef in this.DataSetRefs)
                {
                    DataSetComboBox.Items.Add(PlotTitleSettings.GenerateDataSetTitleText(dataSetRef));
                }

                if (_resultCategory == InformationResultCategory.Both)
                {
                    // For example, a selected data set with Index 2 selects combo index 3, and no
                    // selection selects the all-data-sets entry at 0.
                    DataSetComboBox.SelectedIndex =
                        (this.SelectedDataSet == null) ? 0 : this.SelectedDataSet.Index + 1;
                }
                else
                {
                    // Outside Both mode, the first data set entry is selected whatever
                    // SelectedDataSet holds.
                    DataSetComboBox.SelectedIndex = 0;
                }

                // In QC mode with the selector visible, the selection is forced to the worklist's
                // selected child entry and the combo is disabled.
                var imo = CurrentState.Host.Model;
                if (DataSetComboBox.Visibility == Visibility.Visible && imo.IsQCMode)
                {
                    if (imo.Worklist.Count > 0)
                    {
                        // The +1 applies only when the all-data-sets entry is at index 0.
                        var qcIndex = imo.Worklist[0].Children.SelectedEntryIndex;
                        // For example, qcIndex 1 gives combo index 2 in Both mode and 1 otherwise.
                        // SelectedDataSet becomes Find(1) directly because the guard suppresses
                        // the change handler.
                        DataSetComboBox.SelectedIndex =
                            (_resultCategory == InformationResultCategory.Both) ? qcIndex + 1 : qcIndex;
                        this.SelectedDataSet = this.DataSetRefs.Find(qcIndex);
                    }

                    DataSetComboBox.IsEnabled = false;
                }

                this.UpdateDataSetToolTip();
            }
            finally
            {
                InitializingDataSets = false;
            }
        }

        /// <summary>
        /// Updates the data set selection tool tip.
        /// </summary>
        private void UpdateDataSetToolTip()
        {
            // Index 0 (the first entry) or -1 (no selection) gets no tooltip. Any later index
            // shows the selected title as a tooltip, which helps when the combo truncates long
            // titles.
            if (DataSetComboBox.SelectedIndex <= 0)
            {
                DataSetComboBox.ClearValue(FrameworkElement.ToolTipProperty);
            }
            else
            {
                DataSetComboBox.ToolTip = DataSetComboBox.SelectedItem;
            }
        }

        /// <summary>
        /// Populates the keywords.
        /// </summary>
        private void PopulateKeywords()
        {
            // One data set: its metadata pairs whose keys pass the filter, with values shown. All
            // data sets: only keys present in every data set, shown with empty values.
            Keywords.Clear();

            if (this.SelectedDataSet != null)
            {
                Keywords.AddRange(
                    this.SelectedDataSet.DataSet.Metadata.Where(this.IsKeyLikeFilter));
            }
            else
            {
                // Starts from the first data set's keys and intersects with each later one. For
                // example, keys {A, B} and {B, C} leave {B}. With no data sets, the set stays
                // empty and the list shows the no-keywords text.
                var keys = new HashSet<string>();
                var first = true;
                foreach (var dataSetRef in this.DataSetRefs)
                {
                    if (first)
                    {
                        first = false;
                        keys.UnionWith(dataSetRef.DataSet.Metadata.Keys.Where(this.IsKeyLikeFilter));
                    }
                    else
                    {
                        keys.IntersectWith(dataSetRef.DataSet.Metadata.Keys.Where(this.IsKeyLikeFilter));
                    }
                }
                // The all-data-sets view has no single value to show, so the value part of each
                // pair is empty.
                Keywords.AddRange(keys.Select(a => new KeyValuePair<string, string>(a, string.Empty)));
            }

            this.FillKeywordsList();
        }

        /// <summary>
        /// Fills the list of currently valid keywords.
        /// </summary>
        private void FillKeywordsList()
        {
            KeywordsList.Items.Clear();
            KeywordsList.SelectedIndex = -1;

            var grayBrush = AllStyles.FindGlobalResource<Brush>(SystemColors.GrayTextBrushKey);
            // With nothing to show, one disabled placeholder row is added. Keywords stays empty,
            // so no selection can reach AddKeyword.
            if (this.Keywords.Count == 0)
            {
                var emptyText = new TextBlock
                {
                    Name = "NoKeywordsFound",
                    Text = Resources.Sheet_InformationNoKeywordsFoundText,
                    Foreground = grayBrush,
                    FontStyle = FontStyles.Italic,
                };
                KeywordsList.Items.Add(new ListBoxItem { Content = emptyText });
                KeywordsList.IsEnabled = false;
                return;
            }

            // Sorts Keywords in place, case-insensitively in the current culture, before the rows
            // are built. This keeps list indexes aligned with Keywords indexes.
            this.Keywords.Sort((l, r) => string.Compare(l.Key, r.Key, true, CultureInfo.CurrentCulture));

            foreach (var keyword in Keywords)
            {
                var fullLabel = new StackPanel { Orientation = Orientation.Horizontal };
                fullLabel.Children.Add(
                    new TextBlock
                    {
                        Text = keyword.Key,
                        Margin = new Thickness(0, 0, KeywordValueMargin, 0)
                    });
                fullLabel.Children.Add(
                    new TextBlock
                    {
                        Text = keyword.Value,
                        Foreground = grayBrush,
                        FontStyle = FontStyles.Italic
                    });

                // Keys with a known description get it as a tooltip; other keys get none.
                if (KeywordDescriptions.Descriptions.Contains(keyword.Key))
                {
                    fullLabel.ToolTip = KeywordDescriptions.Descriptions[keyword.Key];
                }

                KeywordsList.Items.Add(new ListBoxItem { Content = fullLabel });
            }

            KeywordsList.IsEnabled = true;
        }

        /// <summary>
        /// Determines whether the specified keyword is visible given the filter.
        /// </summary>
        /// <param name="keyValue">The keyword.</param>
        /// <returns>
        /// <c>true</c> if this keyword should be visible; otherwise, <c>false</c>.
        /// </returns>
        private bool IsKeyLikeFilter(KeyValuePair<string, string> keyValue)
        {
            return this.IsKeyLikeFilter(keyValue.Key);
        }

        /// <summary>
        /// Determines whether the specified keyword is visible given the filter.
        /// </summary>
        /// <param name="key">The keyword key.</param>
        /// <returns>
        /// <c>true</c> if this keyword should be visible; otherwise, <c>false</c>.
        /// </returns>
        private bool IsKeyLikeFilter(string key)
        {
            // Case-insensitive substring match using upper case in the current culture. For
            // example, filter "date" matches "StudyDate"; an empty filter matches every key.
            return string.IsNullOrEmpty(FilterText) ||
                   key.ToUpper(CultureInfo.CurrentCulture).Contains(FilterText.ToUpper(CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// Implements logic for adding a keyword to the sheet.
        /// </summary>
        /// <param name="key">The selected keyword key.</param>
        private void AddKeyword(string key)
        {
            // Cleared first because the loop below appends one formula per data set.
            ResultValue = string.Empty;
            var labelFormat = LabelFormat;
            // Falls back to showing the keyword name when no description exists for the key, so a
            // Description or Both label never refers to a missing description.
            if (labelFormat == KeywordLabelFormat.Description ||
                labelFormat == KeywordLabelFormat.Both)
            {
                if (!KeywordDescriptions.Descriptions.Contains(key))
                {
                    labelFormat = KeywordLabelFormat.Name;
                }
            }

            // Only the Both category adds table rows. It gathers one row per targeted data set
            // into a single action that is executed once at the end.
            CompoundAction compound = null;
            if (_resultCategory == InformationResultCategory.Both)
            {
                compound = new CompoundAction(Resources.Sheet_AddInformationTableKeywordActionDescription);
            }

            foreach (var dataSetRef in this.SelectedDataSetRefs)
            {
                // If the equal sign is not added, the label will be cut by the input box next time the sheet is opened
                var label = "=";
                // With the selector shown, the label formula begins by concatenating a bracketed
                // data set header. The header comes from Common_HeaderAndIndex with the 1-based
                // data set number.
                if (ShowDataSetSelection)
                {
                    label +=
                        string.Format(
                            CultureInfo.CurrentCulture,
                            "\"[\" & \"{0}\" & \"] \" & ",
                            string.Format(
                                CultureInfo.CurrentCulture,
                                Resources.Common_HeaderAndIndex,
                                Resources.Common_DataSet,
                                dataSetRef.Index + 1));
                }

                if (labelFormat == KeywordLabelFormat.Description ||
                    labelFormat == KeywordLabelFormat.Both)
                {
                    // With the Both format, data set Index 1 and the selector shown, the finished
                    // label reads: ="[" & "<header 2>" & "] " & KEYDESCRIPTION("K") & " (" &
                    // KEYNAME("K", 2) & ")".
                    label += string.Format(
                        CultureInfo.CurrentCulture,
                        "KEYDESCRIPTION(\"{0}\")",
                        key);

                    if (labelFormat == KeywordLabelFormat.Both)
                    {
                        label += " & \" (\" & ";
                    }
                }

                if (labelFormat == KeywordLabelFormat.Name ||
                    labelFormat == KeywordLabelFormat.Both)
                {
                    label += this.EmitKeywordFunction("KEYNAME", key, dataSetRef);

                    if (labelFormat == KeywordLabelFormat.Both)
                    {
                        label += " & \")\"";
                    }
                }

                // The value formula starts with "=" as part of the function name. For example, key
                // K on data set Index 0 with the selector shown gives =KEYVALUE("K", 1).
                var value = this.EmitKeywordFunction("=KEYVALUE", key, dataSetRef);

                // Both adds a label/value row action. Description and Value append their formula
                // to ResultValue, so several data sets are joined with no separator.
                switch (_resultCategory)
                {
                    case InformationResultCategory.Both:
                        if (compound != null)
                        {
                            compound.Add(new AddInformationTableRowAction(this.CurrentState.SheetItemSelection, label, value));
                        }
                        break;
                    case InformationResultCategory.Description:
                        ResultValue += label;
                        break;
                    case InformationResultCategory.Value:
                        ResultValue += value;
                        break;
                    default:
                        // Any other category value throws.
                        throw new NotImplementedException();

                }

            }

            // Either the compound row action runs through the model, or subscribers receive the
            // accumulated string.
            if (_resultCategory == InformationResultCategory.Both && compound != null)
            {
                this.CurrentState.Host.Model.Execute(compound);
            }
            else
            {
                if (ResultValueCalculated != null)
                    ResultValueCalculated(ResultValue);
            }
        }

        /// <summary>
        /// Builds function("key"[, n]). The data set argument is added only when the selector is
        /// shown, and n is the 1-based data set index. The key is inserted as-is between quotes.
        /// </summary>
        private string EmitKeywordFunction(string function, string key, DataSetRef dataSetRef)
        {
            var dataSetArg = this.ShowDataSetSelection ?
                string.Format(CultureInfo.CurrentCulture, ", {0}", dataSetRef.Index + 1) :
                string.Empty;

            return string.Format(
                CultureInfo.CurrentCulture,
                "{0}(\"{1}\"{2})",
                function,
                key,
                dataSetArg);
        }
        #endregion
        #region Event Handlers

        /// <summary>
        /// Maps a combo index back to a data set, the inverse of PopulateDataSets. In Both mode
        /// index 0 means all data sets (null) and index 3 means Find(2); otherwise index i means
        /// Find(i).
        /// </summary>
        private void DataSetComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (InitializingDataSets)
            {
                return;
            }
            if (_resultCategory == InformationResultCategory.Both)
            {
                this.SelectedDataSet = (DataSetComboBox.SelectedIndex == 0) ? null
                    : this.DataSetRefs.Find(DataSetComboBox.SelectedIndex - 1);
            }
            else
            {
                this.SelectedDataSet = this.DataSetRefs.Find(DataSetComboBox.SelectedIndex);
            }
            this.UpdateDataSetToolTip();
            // The keyword list depends on the selected data set, so it is rebuilt after each
            // change.
            this.PopulateKeywords();
        }

        /// <summary>
        /// Stops clicks from menu items in this menu from bubbling further as handled-elsewhere
        /// events.
        /// </summary>
        private void MenuItemClicked(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        private void ShowKeywordChecked(object sender, RoutedEventArgs e)
        {
            // Writes the static format; only later AddKeyword calls and future menus see it.
            // Existing sheet items keep their labels.
            LabelFormat = KeywordLabelFormat.Name;
        }

        private void ShowDescriptionChecked(object sender, RoutedEventArgs e)
        {
            LabelFormat = KeywordLabelFormat.Description;
        }

        private void ShowBothChecked(object sender, RoutedEventArgs e)
        {
            LabelFormat = KeywordLabelFormat.Both;
        }

        private void FilterTextChanged(object sender, TextChangedEventArgs e)
        {
            // Surrounding spaces are ignored, so "  id " filters as "id".
            FilterText = Filter.Text.Trim();
            this.PopulateKeywords();
        }

        private void KeywordsListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection, as the focus handler does, raises this with -1, which is
            // ignored here.
            if (KeywordsList.SelectedIndex >= 0)
            {
                // Safe to index Keywords directly because FillKeywordsList adds rows in the same
                // sorted order.
                this.AddKeyword(Keywords[KeywordsList.SelectedIndex].Key);
            }
        }

        /// <summary>
        /// Prevents the keyword from remaining highlighted after we lose focus, making it
        /// difficult to see where we are.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.KeyboardFocusChangedEventArgs"/> instance containing the event data.</param>
        private void KeywordsListLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            KeywordsList.SelectedIndex = -1;
        }
        #endregion
    }
}
