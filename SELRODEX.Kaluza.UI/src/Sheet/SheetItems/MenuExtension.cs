/*
 * Adds a menu item with the given data set content as its header. configItem runs before the item
 * joins the collection, so it can set handlers and state first.
 */
using System;
using System.Windows.Controls;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    /// Util static class for contextual menu settings.
    /// </summary>
    static class MenuExtension
    {
        internal static void AddItem(this ItemCollection items, DataSetContent menuItemContent, Action<MenuItem> configItem)
        {
            MenuItem item = new MenuItem()
            {
                Header = menuItemContent,
            };

            configItem(item);

            items.Add(item);
        }
    }
}
