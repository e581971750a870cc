/*
 * Carries column widths for a routed event. It holds either one column's id and width or all
 * columns' widths as a dictionary keyed by column id, and each constructor fills only its own
 * members.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace SELRODEX.Kaluza.Plot.Layers.InformationExPlot
{
    /// <summary>
    /// 列宽改变路由事件参数
    /// </summary>
    public class ColumnWidthChangedRoutedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// 列 ID
        /// </summary>
        public Guid ColumnId { get; private set; }

        /// <summary>
        /// 列宽
        /// </summary>
        public double ColumnWidth { get; private set; }

        /// <summary>
        /// 所有列的宽度信息字典
        /// </summary>
        public Dictionary<Guid, double> ColumnsWidthDictionary { get; private set; }

        /// <summary>
        /// 创建类型 ColumnWidthChangedRoutedEventArgs 的新实例。
        /// </summary>
        public ColumnWidthChangedRoutedEventArgs(RoutedEvent routedEvent, object source, Guid columnId, double columnWidth)
            : base(routedEvent, source)
        {
            // The single-column form leaves ColumnsWidthDictionary null.
            this.ColumnId = columnId;
            this.ColumnWidth = columnWidth;
        }


        /// <summary>
        /// 创建类型 ColumnWidthChangedRoutedEventArgs 的新实例。
        /// </summary>
        public ColumnWidthChangedRoutedEventArgs(RoutedEvent routedEvent, object source, Dictionary<Guid, double> columnsWidthDictionary)
            : base(routedEvent, source)
        {
            // The whole-table form leaves ColumnId and ColumnWidth at their default values. The
            // dictionary is stored as passed, not copied.
            ColumnsWidthDictionary = columnsWidthDictionary;
        }
    }
}
