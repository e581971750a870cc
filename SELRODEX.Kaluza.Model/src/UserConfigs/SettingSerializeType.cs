namespace SELRODEX.Kaluza.Model.UserConfigs
{
    /// <summary>
    /// How a user setting's value is stored; written as the one-digit prefix of the stored text.
    /// </summary>
    public enum SettingSerializeType
    {
        String = 0,
        Binary = 1,
        Xml = 2,
    }
}
