/*
 * Code-behind for the assignment view, which hands user input to AssignmentPresenter. After
 * linking it becomes its own data context, and it forwards combobox selections and button clicks
 * to presenter methods. Each row combobox is traced back to its AssignmentEntryWrapper through the
 * container that icEntries generated for that row.
 */
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// Interaction logic for AssignmentView.xaml
    /// </summary>
    public partial class AssignmentView
    {
        public AssignmentView()
        {
            InitializeComponent();
        }

        public AnalysisModel Model
        {
            get { return (AnalysisModel)base.Model; }
        }

        public new AssignmentPresenter Presenter
        {
            get { return (AssignmentPresenter)base.Presenter; }
        }

        protected override void OnLinked(EventArgs e)
        {
            base.OnLinked(e);

            // Set after the base link so bindings resolve against this view's Model and Presenter.
            DataContext = this;
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            // A cleared selection is ignored rather than forwarded.
            if (cb.SelectedItem == null)
            {
                return;
            }

            AssignmentEntryWrapper we = EntryFromControl(cb);
            Presenter.ChangeCurrentOption(we, cb.SelectedItem.ToString());
        }

        private AssignmentEntryWrapper EntryFromControl(object control)
        {
            DependencyObject dObj = control as DependencyObject;
            // Walks up from the combobox to the row's ContentPresenter, then asks the items
            // generator which wrapper that container holds.
            ContentPresenter cp = dObj.FindVisualParent<ContentPresenter>();
            return icEntries.ItemContainerGenerator.ItemFromContainer(cp) as AssignmentEntryWrapper;
        }

        private void GenerateButton_Click(object sender, RoutedEventArgs e)
        {
            Presenter.GenerateProtocol();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Runs control assignment for the single selected worklist entry.
            Presenter.DoAssignment();
        }

        private void AlgorithmComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            if (cb.SelectedItem == null)
            {
                return;
            }

            Presenter.SetAlgorithm(cb.SelectedItem.ToString());
        }
    }
}
