namespace ComputeEngine
{
    /// <summary>
    /// A contour edge as the native compute core lays it out: x0, y0, x1, y1 and the level.
    /// </summary>
    internal struct CEContourEdge
    {
        internal float X0;
        internal float Y0;
        internal float X1;
        internal float Y1;
        internal int Level;
    }
}
