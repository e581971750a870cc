/*
 * Event data holding the indexes of the rows chosen for deletion.
 */
using System;
using System.Collections.Generic;

namespace SELRODEX.Kaluza.Plot.Layers.InformationExPlot
{
    /// <summary>
    /// 删除选中行事件参数
    /// </summary>
    public class DeleteSelectedRowsEventArgs : EventArgs
    {
        public IReadOnlyList<int> SelectedRowsIndexList { get; private set; }

        /// <summary>
        /// 创建类型 DeleteSelectedRowsEventArgs 的新实例。
        /// </summary>
        public DeleteSelectedRowsEventArgs(IReadOnlyList<int> selectedRowsIndexList)
        {
            // The list is stored as given, without copying or sorting.
            SelectedRowsIndexList = selectedRowsIndexList;
        }
    }
}
