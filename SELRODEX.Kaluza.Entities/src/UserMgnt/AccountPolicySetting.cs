namespace SELRODEX.Kaluza.Entities.UserMgnt
{
    /// <summary>
    /// One account policy value, stored as text under its name.
    /// </summary>
    public class AccountPolicySetting
    {
        public string PropertyName { get; set; }

        public string PropertyValue { get; set; }
    }
}
