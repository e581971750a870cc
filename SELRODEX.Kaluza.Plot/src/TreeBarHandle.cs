using System.Windows;

namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    /// Represents an interactive element of a plot gate.
    /// </summary>
    /// <remarks>
    /// Interactive plot elements are bound to manipulate plot elements directly. Normally
    /// that combined with either <see cref="Select"/> or <see cref="Track"/> but can also
    /// be acted upon directly through the keyboard by setting the focus and then processing
    /// arrow keys accordingly.
    /// </remarks>
    public class TreeBarHandle : PlotElementHandle
    {
        /// <summary>
        /// Bar handles have no index and are transparent, as set by the base constructor.
        /// </summary>
        public TreeBarHandle(TreeBarElement bar)
            : base(bar, PlotElementHandleType.Bar)
        {
        }

        public new TreeBarElement Element => (TreeBarElement) base.Element;
    }
}
