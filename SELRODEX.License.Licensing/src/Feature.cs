namespace SELRODEX.License.Licensing
{
    /// <summary>
    /// 被许可证保护特性类。
    /// </summary>
    public class Feature
    {
        /// <summary>
        /// 获取或设置特性编码。
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 获取或设置特性描述。
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 获取或设置特性备忘（研发人员使用）。
        /// </summary>
        public string DevelopMemo { get; set; }
    }
}
