/*
 * Presenter for the read-only view of the QC report that forwards IsProtocolTemplateConfigured and
 * HasQCInputs from the wrapped QCReportPresenter. While linked, it listens to that presenter's
 * PropertyChanged and re-raises every change with an empty property name. WPF bindings read an
 * empty name as all properties changed, so both forwarded flags are re-read.
 */
using System;
using System.ComponentModel;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using System.Windows;
using SELRODEX.Kaluza.UI.Worklist.QCReport;

namespace SELRODEX.Kaluza.UI.Worklist.QCReport
{
    /// <summary>
    /// this class is only used in the Accelerator(快速视图|Readonly View) mode of qc report module;
    /// </summary>
    public class QCReportAssistiveViewPresenter : Kaluza.Core.BasePresenter, INotifyPropertyChanged
    {
        private QCReportPresenter _QCReportPresenter;

        public QCReportAssistiveViewPresenter(QCReportPresenter presenter)
        {
            _QCReportPresenter = presenter;
        }

        /// <summary>
        /// The wrapped presenter is fixed at construction; OnLinked and OnUnlinked subscribe to and
        /// unsubscribe from that same instance.
        /// </summary>
        public QCReportPresenter QCReportPresenter
        {
            get { return _QCReportPresenter; }
        }

        /// <summary>
        /// 获取protocol template是否已完成配置.
        /// </summary>
        public bool IsProtocolTemplateConfigured
        {
            get
            {
                return this.QCReportPresenter.IsProtocolTemplateConfigured;
            }
        }

        public bool HasQCInputs
        {
            get
            {
                return this.QCReportPresenter.HasQCInputs;
            }
        }

        protected override void OnLinked(EventArgs e)
        {
            // Observe presenter property changes.
            this.QCReportPresenter.PropertyChanged += new PropertyChangedEventHandler(QCReportPresenterPropertyChanged);
            base.OnLinked(e);
        }

        protected override void OnUnlinked(EventArgs e)
        {
            // Unsubscribing with a new delegate works because delegates compare equal on target
            // and method; without this the wrapped presenter would keep holding this one through
            // its event.
            this.QCReportPresenter.PropertyChanged -= new PropertyChangedEventHandler(QCReportPresenterPropertyChanged);
            base.OnUnlinked(e);
        }

        private void QCReportPresenterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Use property change from QC report presenter to update this presenter.
            OnChanged(string.Empty);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

    }
}
