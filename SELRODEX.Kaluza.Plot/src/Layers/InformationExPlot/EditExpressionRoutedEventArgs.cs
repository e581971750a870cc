using System.Windows;

namespace SELRODEX.Kaluza.Plot.Layers.InformationExPlot
{
    /// <summary>
    /// 编辑表达式路由事件参数
    /// </summary>
    public class EditExpressionRoutedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// 公式表达式
        /// </summary>
        public string FormulaExpression { get; private set; }

        /// <summary>
        /// 获取、设置聚焦 cell 行索引
        /// </summary>
        public int FocusedCellRowIndex { get; set; }

        /// <summary>
        /// 获取、设置聚焦 cell 列索引
        /// </summary>
        public int FocusedCellColumnIndex { get; set; }

        /// <summary>
        /// 创建类型 EditExpressionRoutedEventArgs 的新实例。
        /// </summary>
        public EditExpressionRoutedEventArgs(RoutedEvent routedEvent, object source, string formulaExpression)
            : base(routedEvent, source)
        {
            // The focused cell indexes are set separately by whoever raises the event. They stay 0
            // until then.
            FormulaExpression = formulaExpression;
        }
    }
}
