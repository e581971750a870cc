/*
 * Tracks a plugin installation on a progress bar. The constructor sets the bar maximum to the
 * package size, subscribes to the plugin manager's static progress event, and then runs the
 * supplied action synchronously inside the constructor. Progress events from other threads are
 * marshalled to the UI thread at Send priority. The dialog closes itself once the reported
 * progress equals the reported total.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;using DevComponents.WpfRibbon;


namespace SELRODEX.Kaluza.Plugin.UI
{
    public partial class InstallationStatusDialog : AdvWindow
    {
        public InstallationStatusDialog(Action action, long totalSize)
        {
            this.InitializeComponent();
            this.InstallProgressBar.Maximum = totalSize;

            Management.PluginManager.InstallStatusHandler += new EventHandler<Management.InstallProgressEventArgs>(InstallStatusCallBack);

            action.Invoke();
        }

        private void InstallStatusCallBack(object sender, Management.InstallProgressEventArgs e)
        {
            UpdateProgress(e.TotalProgress, e.TotalEvents);
        }

        private delegate void SetProcessDelegate(long value, long total);
        private void UpdateProgress(long value, long total)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                // Invoke blocks the raising thread until the UI thread re-enters this method,
                // which then takes the direct branch.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new SetProcessDelegate(UpdateProgress), value, total);
            }
            else
            {
                InstallProgressBar.Value = value;

                // Compares against the event's TotalEvents, not the Maximum set from totalSize.
                if (value == total)    // close the status when finished
                {
                    this.Close();
                }
            }
        }
    }
}
