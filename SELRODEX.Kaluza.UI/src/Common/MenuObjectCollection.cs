using System.Collections.Generic;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// A list of menu objects.
    /// </summary>
    public class MenuObjectCollection : List<object>
    {
    }
}
