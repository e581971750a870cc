namespace SELRODEX.Kaluza.Entities.UserMgnt
{
    /// <summary>
    /// A right that roles grant; its id is what HasPermission is asked about.
    /// </summary>
    public class Permission
    {
        public string Id { get; set; }
    }
}
