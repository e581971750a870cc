/*
 * Code-behind for a view whose constructor loads its XAML; once linked, the view makes itself its
 * own DataContext so its bindings resolve against its own properties.
 */
namespace SELRODEX.Kaluza {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using SELRODEX.Kaluza.UI.Common;

    /// <summary>
    /// Interaction logic for EmptyQCAssistiveView.xaml
    /// </summary>
    public partial class EmptyQCAssistiveView : BaseView {
        public EmptyQCAssistiveView() { InitializeComponent(); }

        protected override void OnLinked(EventArgs e) {
            this.DataContext = this;
            base.OnLinked(e);
        }
    }
}
