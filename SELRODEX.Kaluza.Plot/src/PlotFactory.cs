namespace SELRODEX.Kaluza.Plot
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    /// <summary>
    /// This attribute marks the methods as being plot type registrators.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class RegisterPlotTypeAttribute : Attribute
    {
    }

    /// <summary>
    /// Plot factory creates plots of all types.
    /// </summary>
    internal sealed class PlotFactory
    {
        /// <summary>
        /// The registered plot types.
        /// </summary>
        private static Dictionary<PlotType, PlotConstructor> RegisteredPlotTypes;

        /// <summary>
        /// Initializes static members of the <see cref="PlotFactory"/> class.
        /// </summary>
        static PlotFactory()
        {
            // Built once, when the type is first used. Every registration happens inside this
            // loop, before the first CreatePlot lookup.
            RegisteredPlotTypes = new Dictionary<PlotType, PlotConstructor>();

            // use reflection to find all plot types
            var thisAssembly = Assembly.GetExecutingAssembly();

            // Only types in this assembly are scanned. A plot type that lives in another assembly
            // has to call RegisterPlotType itself.
            foreach (var type in thisAssembly.GetTypes())
            {
                // Inherited attributes are not counted, so each type that registers must carry the
                // attribute itself.
                foreach (var attribute in type.GetCustomAttributes(false))
                {
                    if (attribute is RegisterPlotTypeAttribute)
                    {
                        // Each marked type must declare a non-public static RegisterPlotType
                        // method with no parameters. If a marked type lacks it, InvokeMember
                        // throws MissingMethodException, and that exception fails the static
                        // constructor for the whole factory.
                        type.InvokeMember("RegisterPlotType", BindingFlags.InvokeMethod | BindingFlags.NonPublic | BindingFlags.Static, null, null, null, System.Globalization.CultureInfo.CurrentCulture);
                    }
                }
            }
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="PlotFactory"/> class from being created.
        /// </summary>
        private PlotFactory()
        {
        }

        /// <summary>
        /// Registers a plot type.
        /// </summary>
        /// <param name="plotType">
        /// The plot type.
        /// </param>
        /// <param name="plotConstructor">
        /// The plot constructor.
        /// </param>
        public static void RegisterPlotType(PlotType plotType, PlotConstructor plotConstructor)
        {
            if (plotConstructor == null)
            {
                throw new ArgumentNullException("plotConstructor");
            }

            // Uses the indexer instead of Add, so registering the same PlotType again quietly
            // replaces the earlier constructor.
            RegisteredPlotTypes[plotType] = plotConstructor;
        }

        /// <summary>
        /// Creates a new plot.
        /// </summary>
        /// <param name="plotSurface">
        /// The plot surface.
        /// </param>
        public static void CreatePlot(PlotSurface plotSurface)
        {
            if (plotSurface == null)
            {
                throw new ArgumentNullException("plotSurface");
            }

            // An unregistered PlotType throws KeyNotFoundException.
            var plotConstructor = RegisteredPlotTypes[plotSurface.PlotType];
            // The constructor fills the surface it is given. CreatePlot itself returns nothing.
            plotConstructor(plotSurface);
        }
    }
}
