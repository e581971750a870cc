namespace SELRODEX.Kaluza.Database.Repositories.AccountPolicy
{
    /// <summary>
    /// One account policy value to store, as text.
    /// </summary>
    public class AccountPolicySettingItem
    {
        public AccountPolicySettingItem(AccountPolicySettingItemId id, string value)
        {
            this.Id = id;
            this.Value = value;
        }

        public AccountPolicySettingItemId Id { get; private set; }

        public string Value { get; private set; }
    }
}
