using System;

namespace SELRODEX.Kaluza.UI.AuditTrail
{
    /// <summary>
    /// Names, at assembly level, an action type whose instances are kept when actions are
    /// persisted.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class RegisterForPersistenceAttribute : Attribute
    {
        public RegisterForPersistenceAttribute(Type actionType)
        {
            ActionType = actionType;
        }

        public Type ActionType { get; private set; }
    }
}
