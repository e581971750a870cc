namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The side of a flex.
    /// </summary>
    public enum FlexDirection
    {
        // Flex.RelationBetween tells the axis by shared bits: a pair on one axis shares bits, the
        // horizontal pair's shared bits are Left's, and perpendicular directions share none.
        Left = 1,
        Right = 3,
        Upper = 4,
        Lower = 12,
    }
}
