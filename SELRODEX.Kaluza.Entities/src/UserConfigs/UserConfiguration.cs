namespace SELRODEX.Kaluza.Entities.UserConfigs
{
    /// <summary>
    /// One serialized setting of one user, in the settings group that ConfigId names.
    /// </summary>
    public class UserConfiguration
    {
        public string UserId { get; set; }

        public string ConfigId { get; set; }

        public string ConfigName { get; set; }

        public string ConfigValue { get; set; }
    }
}
