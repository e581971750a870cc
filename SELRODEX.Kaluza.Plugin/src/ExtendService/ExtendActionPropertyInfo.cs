/*
 * Holds the name, declared type and value of one property of an extension action.
 */
using SELRODEX.Kaluza.Core.Properties;
using System;

namespace SELRODEX.Kaluza.Plugin.ExtendService
{
    internal class ExtendActionPropertyInfo
    {
        public string Name { get; set; }
        public Type Type { get; set; }
        public object Value { get; set; }
    }
}
