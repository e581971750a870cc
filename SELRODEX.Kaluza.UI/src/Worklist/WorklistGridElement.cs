/*
 * Grid cell element that picks its ControlTemplate whenever its data context changes. The choice
 * depends on the Column it was assigned and on whether the bound wrapper's entry is a protocol, a
 * composite or a compensation. Templates are looked up by resource key. The template is left
 * unchanged in these cases: the new data context is not a WorklistEntryWrapper or is null, the
 * entry is none of the three kinds, or the column has no mapping.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Worklist
{
    /// <summary>
    /// Interaction logic for WorklistGridElement.xaml
    /// </summary>
    public partial class WorklistGridElement
    {
        public WorklistGridElement()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Read only inside the data-context handler, so it has to be set before the data context
        /// arrives or the wrong template (or none) is chosen.
        /// </summary>
        public WorklistColumn Column
        {
            get; set;
        }

        /// <summary>
        /// Protocol is checked first, then composite, then compensation, and each branch returns
        /// after assigning. Composite and compensation share the index and data set templates and
        /// differ only in the protocol column. The modified-column template is the same for all
        /// three kinds.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs eventArgs)
        {
            WorklistEntryWrapper worklistEntryWrapper = eventArgs.NewValue as WorklistEntryWrapper;

            if (IsProtocol(worklistEntryWrapper))
            {
                if (Column == WorklistColumn.Index)
                {
                    this.Template = GetTemplate("ct_IndexCol_Protocol");
                    return;
                }
                if (Column == WorklistColumn.DataSet)
                {
                    this.Template = GetTemplate("ct_DataCol_Protocol");
                    return;
                }
                if (Column == WorklistColumn.Protocol)
                {
                    this.Template = GetTemplate("ct_ProtocolCol_ProtocolAndComposite");
                    return;
                }
                if (Column == WorklistColumn.IsModified)
                {
                    this.Template = GetTemplate("ct_ModifiedCol_ProtocolAndCompositeAndCompensation");
                    return;
                }
            }
            else if (IsComposite(worklistEntryWrapper))
            {
                if (Column == WorklistColumn.Index)
                {
                    this.Template = GetTemplate("ct_IndexCol_CompositeAndCompensation");
                    return;
                }
                if (Column == WorklistColumn.DataSet)
                {
                    this.Template = GetTemplate("ct_DataCol_CompositeAndCompensation");
                    return;
                }
                if (Column == WorklistColumn.Protocol)
                {
                    this.Template = GetTemplate("ct_ProtocolCol_ProtocolAndComposite");
                    return;
                }
                if (Column == WorklistColumn.IsModified)
                {
                    this.Template = GetTemplate("ct_ModifiedCol_ProtocolAndCompositeAndCompensation");
                    return;
                }
            }
            else if (IsCompensation(worklistEntryWrapper))
            {
                if (Column == WorklistColumn.Index)
                {
                    this.Template = GetTemplate("ct_IndexCol_CompositeAndCompensation");
                    return;
                }
                if (Column == WorklistColumn.DataSet)
                {
                    this.Template = GetTemplate("ct_DataCol_CompositeAndCompensation");
                    return;
                }
                if (Column == WorklistColumn.Protocol)
                {
                    this.Template = GetTemplate("ct_ProtocolCol_Compensation");
                    return;
                }
                if (Column == WorklistColumn.IsModified)
                {
                    this.Template = GetTemplate("ct_ModifiedCol_ProtocolAndCompositeAndCompensation");
                    return;
                }
            }
        }

        /// <summary>
        /// FindResource searches this element and its ancestors and throws if the key is missing;
        /// "as" gives null if the resource is not a ControlTemplate.
        /// </summary>
        private ControlTemplate GetTemplate(string name)
        {
            return FindResource(name) as ControlTemplate;
        }

        /// <summary>
        /// The null check covers data contexts that are not wrappers, because the handler's "as"
        /// cast turns them into null.
        /// </summary>
        private static bool IsProtocol(WorklistEntryWrapper worklistEntryWrapper)
        {
            return worklistEntryWrapper != null && worklistEntryWrapper.Entry.IsProtocol();
        }

        private static bool IsComposite(WorklistEntryWrapper worklistEntryWrapper)
        {
            return worklistEntryWrapper != null && worklistEntryWrapper.Entry.IsComposite();
        }

        private static bool IsCompensation(WorklistEntryWrapper worklistEntryWrapper)
        {
            return worklistEntryWrapper != null && worklistEntryWrapper.Entry.IsCompensation();
        }
    }
}
