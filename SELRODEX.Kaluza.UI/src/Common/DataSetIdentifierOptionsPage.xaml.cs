/*
 * Hosts a formula editor on an options page and routes its edits to the data-set identifier
 * presenter. The view implements IFormulaEditorHost by handing over its own WPF font properties
 * and forwarding Unloaded and LayoutUpdated subscriptions, and it builds an editor context over
 * its FormulaBox. The context writes each committed formula into the presenter, or restores the
 * defaults when the text is empty, and re-checks syntax on every text change through the
 * presenter's static checker.
 */
using System;
using System.Globalization;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Properties;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SELRODEX.Kaluza.UI.Common
{
    public partial class DataSetIdentifierOptionsPageView : BaseOptionsView, IFormulaEditorHost
    {
        private DataSetIdentifierOptionsPageFormulaEditorContext Context;

        public DataSetIdentifierOptionsPageView()
        {
            InitializeComponent();
            // Created after InitializeComponent, since FormulaBox is only assigned once the XAML
            // has loaded.
            this.Context = new DataSetIdentifierOptionsPageFormulaEditorContext(this, this.FormulaBox);
        }

        public new DataSetIdentifierPagePresenter Presenter
        {
            get { return (DataSetIdentifierPagePresenter)base.Presenter; }
        }

        public double Scale
        {
            get { return 1; }
        }

        FontFamily IFormulaEditorHost.FontFamily
        {
            get { return this.FontFamily; }
        }

        FontStretch IFormulaEditorHost.FontStretch
        {
            get { return this.FontStretch; }
        }

        FontStyle IFormulaEditorHost.FontStyle
        {
            get { return this.FontStyle; }
        }

        FontWeight IFormulaEditorHost.FontWeight
        {
            get { return this.FontWeight; }
        }

        double IFormulaEditorHost.FontSize
        {
            get { return this.FontSize; }
        }

        /// <summary>
        /// Subscriptions pass straight through to the control's own events, so handlers added by
        /// the editor fire on the page's real unload.
        /// </summary>
        event RoutedEventHandler IFormulaEditorHost.Unloaded
        {
            add { this.Unloaded += value; }
            remove { this.Unloaded -= value; }
        }

        event EventHandler IFormulaEditorHost.LayoutUpdated
        {
            add { this.LayoutUpdated += value; }
            remove { this.LayoutUpdated -= value; }
        }

        /// <summary>
        /// This host exposes no child collection; reading the property throws
        /// NotSupportedException.
        /// </summary>
        public UIElementCollection Children
        {
            get { throw new NotSupportedException(); }
        }
    }

    /// <summary>
    /// Editor context for this page that only accepts writes: both the Value and Position getters
    /// throw NotSupportedException.
    /// </summary>
    internal class DataSetIdentifierOptionsPageFormulaEditorContext : FormulaEditorContext
    {
        public DataSetIdentifierOptionsPageFormulaEditorContext(DataSetIdentifierOptionsPageView page, FormulaEditor editor)
            : base(page, editor)
        { }

        public new DataSetIdentifierOptionsPageView Host
        {
            get { return (DataSetIdentifierOptionsPageView)base.Host; }
        }

        public override string Value
        {
            get { throw new NotSupportedException(); }
            set
            {
                // Clearing the formula box restores the default formula rather than storing an
                // empty one; other values become the page's formula.
                if (string.IsNullOrEmpty(value))
                {
                    var presenter = this.Host.Presenter;
                    if (presenter != null)
                    {
                        presenter.RestoreDefaults();
                    }
                }
                else
                {
                    this.Host.Presenter.DataSetIdentifier = value;
                }
            }
        }

        public override Rect Position
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Inserts the path into the localized help format using the current culture.
        /// </summary>
        public override string GetFormulaHelpArguments(string path)
        {
            return string.Format(CultureInfo.CurrentCulture, Properties.Resources.Common_DataSetIdentifierFormulaHelpFormat, path);
        }

        public override void OnTextChanged()
        {
            // The editor checks against DataSet.CheckDisplayFormulaSyntax, the same rule the
            // presenter's HasErrors uses, so the editor's marks and the page's error state agree.
            this.Editor.CheckSyntax(formulaText => DataSetIdentifierPagePresenter.CheckSyntax(formulaText));
        }
    }
}
