using SELRODEX.Kaluza.Core;
using System;
using System.Reflection;

namespace SELRODEX.Kaluza.Plugin.ExtendService
{
    internal partial class ExtendPluginAction
    {
        private const BindingFlags MemberFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Creates the action named by AssemblyName, NameSpaceName and ActionName through its
        /// parameterless constructor, then applies every listed property and field value by name.
        /// </summary>
        private IAction ConstructAction()
        {
            Type actionType = Assembly.Load(AssemblyName).GetType(NameSpaceName + "." + ActionName, true);
            object action = Activator.CreateInstance(actionType, true);

            foreach (ExtendActionPropertyInfo property in PropertyList)
            {
                actionType.GetProperty(property.Name, MemberFlags).SetValue(action, property.Value, null);
            }

            foreach (ExtendActionFeildInfo field in FeildList)
            {
                actionType.GetField(field.Name, MemberFlags).SetValue(action, field.Value);
            }

            return (IAction)action;
        }
    }
}
