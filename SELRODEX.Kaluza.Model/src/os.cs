namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// A gate paired with its copy while a gate list is copied to another protocol.
    /// </summary>
    internal sealed class os<TSource, TTarget>
    {
        public os(TSource source, TTarget target)
        {
            Source = source;
            Target = target;
        }

        public TSource Source { get; private set; }

        public TTarget Target { get; private set; }
    }
}
