/*
 * Lets the user recolor each series of one selected comparison plot from the radial menu. Update
 * takes the selection state and shows a warning when several sheet items are selected or the item
 * has no series. Otherwise it syncs one SeriesColoringInfo row per series into SeriesDisplay,
 * reusing rows in place and trimming extras. ColorChanged turns a picker's new selection into a
 * SetComparisonPlotSeriesColorAction run on the host model, using the picker's Tag, cast to int,
 * as the series number. The shared Updating flag stops changes raised while Update refreshes rows
 * from being sent back as actions.
 */
using System;
using System.ComponentModel;
using System.Linq;

using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.Selections;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Interaction logic for ComparisonPlotColoringPage.xaml
    /// </summary>
    public partial class ComparisonPlotColoringPage : BaseColorRadialPage
    {
        /// <summary>
        /// Last state given to Update; while it is null, ColorChanged does nothing.
        /// </summary>
        private SelectionState CurrentState;
        /// <summary>
        /// True only while Update runs, so ColorChanged ignores selection changes that come from
        /// refreshing bound rows.
        /// </summary>
        private bool Updating;

        #region Constructor

        public ComparisonPlotColoringPage()
        {
            InitializeComponent();

            // Mark click and selection events as handled so they do not reach the radial menu
            AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new System.Windows.RoutedEventHandler(BubblingEventHandler));
            AddHandler(System.Windows.Controls.Primitives.Selector.SelectionChangedEvent, new System.Windows.RoutedEventHandler(BubblingEventHandler));
        }

        #endregion



        #region Event Handlers

        private void BubblingEventHandler(object sender, System.Windows.RoutedEventArgs e)
        {
            e.Handled = true;
        }


        private void ColorChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Skipping during Update keeps programmatic color refreshes from executing actions on
            // the model.
            if (CurrentState == null || Updating)
                return;

            ColorPicker picker = sender as ColorPicker;
            if (picker != null)
            {
                // The picker's Tag is unboxed to int, so a Tag that is not a boxed int throws
                // InvalidCastException here.
                ComparisonPlotSeriesSelection selection = new ComparisonPlotSeriesSelection(CurrentState.SheetItemSelection, (int)picker.Tag);
                SetComparisonPlotSeriesColorAction action = new SetComparisonPlotSeriesColorAction(selection, true, (ColorPattern)picker.SelectedItem);
                CurrentState.Host.Model.Execute(action);
                // Marking the event handled stops the color change from bubbling further up the
                // tree.
                e.Handled = true;
            }
        }

        #endregion



        #region Update

        public override void Update(SelectionState state)
        {
            CurrentState = state;
            // The background component gets every state, including null, before the null check
            // below.
            _backgroundComponent.Update(state);
            if (CurrentState == null)
                return;

            // The finally block resets Updating even if an exception is thrown; otherwise
            // ColorChanged would ignore every later change.
            try
            {
                Updating = true;
                if (CurrentState.SheetItems.Count > 1)
                {
                    WarningText.Text = Properties.Resources.Sheet_MultipleSelectedSeriesColorError;
                    WarningText.Visibility = System.Windows.Visibility.Visible;
                    SeriesDisplay.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    // With a single item selected, its item is read as a CorrelationSheetItem
                    // whose series fill the list.
                    CorrelationSheetItem presenter = CurrentState.SheetItems[0].Item as CorrelationSheetItem;

                    if (presenter.CorrelationSeries.Count > 0)
                    {
                        WarningText.Visibility = System.Windows.Visibility.Collapsed;
                        SeriesDisplay.Visibility = System.Windows.Visibility.Visible;

                        // A deferred LINQ query shared by every row; it is evaluated again each
                        // time it is enumerated, so it reflects the series colors at that moment.
                        var usedColors = presenter.CorrelationSeries.Select(series => series.LineColor).Distinct();
                        // Existing rows are updated in place and new rows are appended with their
                        // index. For example, 3 rows and 5 series update rows 0 to 2 and add rows
                        // 3 and 4.
                        for (int i = 0; i < presenter.CorrelationSeries.Count; i++)
                        {
                            if (i < SeriesDisplay.Items.Count)
                            {
                                var scInfo = SeriesDisplay.Items[i] as SeriesColoringInfo;
                                scInfo.Update(presenter.CorrelationSeries[i], usedColors);
                            }
                            else
                            {
                                SeriesDisplay.Items.Add(new SeriesColoringInfo(presenter.CorrelationSeries[i], i, usedColors));
                            }
                        }

                        // Surplus rows are removed from the end. For example, 5 rows and 2 series
                        // remove index 2 three times, leaving rows 0 and 1.
                        while (SeriesDisplay.Items.Count > presenter.CorrelationSeries.Count)
                        {
                            SeriesDisplay.Items.RemoveAt(presenter.CorrelationSeries.Count);
                        }
                    }
                    else
                    {
                        WarningText.Text = Properties.Resources.Sheet_NoSeriesDefined;
                        WarningText.Visibility = System.Windows.Visibility.Visible;
                        SeriesDisplay.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }
            finally
            {
                Updating = false;
            }
        }

        #endregion



        #region SeriesColoringInfo class

        /// <summary>
        /// Row model for one series: its color, index, label and the colors in use, raising
        /// PropertyChanged for bindings.
        /// </summary>
        private class SeriesColoringInfo : INotifyPropertyChanged
        {
            public ColorPattern CurrentColor
            {
                get { return _CurrentColor; }
                set
                {
                    // Notifies only on a real change, so Update re-setting the same color causes
                    // no binding refresh.
                    if (value != _CurrentColor)
                    {
                        _CurrentColor = value;
                        NotifyChanged("CurrentColor");
                    }
                }
            }
            private ColorPattern _CurrentColor;


            /// <summary>
            /// Set only in the constructor; reused rows keep their index because row i always maps
            /// to series i.
            /// </summary>
            public int SeriesIndex
            {
                get { return _SeriesIndex; }
            }
            private int _SeriesIndex;

            public string SeriesTitle
            {
                get { return _SeriesTitle; }
                set
                {
                    // Ordinal comparison; two nulls compare equal, so no notification is raised.
                    if (String.Compare(value, _SeriesTitle, StringComparison.Ordinal) != 0)
                    {
                        _SeriesTitle = value;
                        NotifyChanged("SeriesTitle");
                    }
                }
            }
            private string _SeriesTitle;

            public System.Collections.Generic.IEnumerable<ColorPattern> UsedColors
            {
                get { return _UsedColors; }
                // Always notifies, since each Update passes a new query object.
                set { _UsedColors = value; NotifyChanged("UsedColors"); }
            }
            private System.Collections.Generic.IEnumerable<ColorPattern> _UsedColors;

            /// <summary>
            /// Writes backing fields directly, so construction raises no PropertyChanged events.
            /// </summary>
            public SeriesColoringInfo(CorrelationSeries series, int index, System.Collections.Generic.IEnumerable<ColorPattern> usedColors)
            {
                _CurrentColor = series.LineColor;
                _SeriesIndex = index;
                _SeriesTitle = ComparisonPlotSheetItemPresenter.CreateSeriesLabel(series);
                _UsedColors = usedColors;
            }

            public void Update(CorrelationSeries series, System.Collections.Generic.IEnumerable<ColorPattern> usedColors)
            {
                CurrentColor = series.LineColor;
                SeriesTitle = ComparisonPlotSheetItemPresenter.CreateSeriesLabel(series);
                UsedColors = usedColors;
            }



            #region INotifyPropertyChanged

            public event PropertyChangedEventHandler PropertyChanged;

            private void NotifyChanged(string propertyName)
            {
                // Skips raising when no listener has subscribed.
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

            #endregion
        }

        #endregion
    }
}
