/*
 * Radial menu page that hosts an EventSourceConfigurationComponent and passes on whether data set
 * and input gate choices are wanted. When neither choice applies to the current selection, it
 * shows a message instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Interaction logic for EventSourceDataPage.xaml
    /// </summary>
    public partial class EventSourceDataPage
    {
        public EventSourceDataPage(Boolean showDataSet, Boolean showInputGate)
        {
            InitializeComponent();

            EventSourceConfiguration.ShowDataSet = showDataSet;
            EventSourceConfiguration.ShowInputGate = showInputGate;
        }

        public override void Update(SelectionState state)
        {
            EventSourceConfiguration.Update(state);

            // These flags are read after Update, so both hold their values coerced for the current
            // selection.
            NoAvailableOperationsMessage.Visibility = (EventSourceConfiguration.ShowDataSet || EventSourceConfiguration.ShowInputGate)
                                                      ? Visibility.Collapsed // => Don't show the message
                                                      : Visibility.Visible; // => Show the message
        }
    }
}
