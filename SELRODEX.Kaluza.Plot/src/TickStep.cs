namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    /// Provides information about the spacing between major axis ticks.
    /// </summary>
    internal class TickStep
    {
        /// <summary>
        /// Instantiates a new instance of the TickStep class.
        /// </summary>
        /// <param name="length">The distance between ticks, in mm</param>
        /// <param name="shouldCullMiddle">Whether the middle tick should be excluded
        /// for this length due to it having already appeared in the previous scale.</param>
        public TickStep(double length, bool shouldCullMiddle)
        {
            // Length is in mm. ShouldCullMiddle marks a step whose middle tick already appeared at
            // the previous scale.
            this.Length = length;
            this.ShouldCullMiddle = shouldCullMiddle;
        }

        /// <summary>
        /// Gets the distance between ticks, in mm.
        /// </summary>
        public double Length { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the axis
        /// ticks should be excluded due to the middle 
        /// layer (smaller, but bolder ticks) being contained
        /// within the parent layer (the larger, and lighter
        /// ticks).
        /// </summary>
        public bool ShouldCullMiddle { get; private set; }
    }
}
