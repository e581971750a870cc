namespace ComputeEngine
{
    /// <summary>
    /// Handle type of the native compute core, which is not part of this program: the wrapper
    /// only allocates and frees it, and the engine work runs in the managed classes.
    /// </summary>
    internal struct ICEComputeEngine
    {
    }
}
