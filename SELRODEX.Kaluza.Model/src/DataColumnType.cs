namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The kind of a data column.
    /// </summary>
    public enum DataColumnType
    {
        Normal,
        Customized,
        Characteristic,
        CustomizedParameter,
        Raw,

        /// <summary>
        /// A column of the data set's own, read from its file, as the engine loader names it.
        /// </summary>
        Source = Normal,

        /// <summary>
        /// A customized column, computed from its formula, as the engine loader names it.
        /// </summary>
        Signal = Customized,

        /// <summary>
        /// A column of the data set's own, as the loaded parameters dialog names it.
        /// </summary>
        Standard = Normal,
    }
}
