using System;
using System.Linq;
using System.Windows;

namespace SELRODEX.Kaluza.Plot.Layers.InformationExPlot
{
    /// <summary>
    /// DataGridColumn ID
    /// <para>DataGridColumnId.Id</para>
    /// <para>设置或获取 DataGridColumn 的 ID</para>
    /// </summary>
    public static class DataGridColumnId
    {
        /// <summary>
        /// Using a DependencyProperty as the backing store for Id.  This enables animation, styling, binding, etc...
        /// <para>名称：Id</para>
        /// <para>类型：DataGridColumn ID</para>
        /// </summary>
        public static readonly DependencyProperty IdProperty =
            DependencyProperty.RegisterAttached("Id", typeof(Guid), typeof(DataGridColumnId), new FrameworkPropertyMetadata(null));

        #region IdProperty
        /// <summary>
        /// Gets the value of the IdProperty attached property for a specified System.Windows.DependencyObject.
        /// </summary>
        /// <param name="dependencyObject">The object from which the property value is read.</param>
        /// <returns>The column ID.</returns>
        public static Guid GetColumnId(DependencyObject dependencyObject)
        {
            // The cast unboxes the stored value, so the value read must be a Guid.
            return (Guid)dependencyObject.GetValue(IdProperty);
        }

        /// <summary>
        /// Sets the value of the IdProperty attached property to a specified System.Windows.DependencyObject.
        /// </summary>
        /// <param name="dependencyObject">The object to which the attached property is written.</param>
        /// <param name="value">The column Id.</param>
        public static void SetColumnId(DependencyObject dependencyObject, Guid value)
        {
            dependencyObject.SetValue(IdProperty, value);
        }
        #endregion
    }
}
