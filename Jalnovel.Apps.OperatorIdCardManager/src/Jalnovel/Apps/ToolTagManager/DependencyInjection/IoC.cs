using StructureMap;

namespace Jalnovel.Apps.ToolTagManager.DependencyInjection
{
    /// <summary>
    /// Provides a common access to the IoC container.
    /// </summary>
    public static class IoC
    {
        /// <summary>
        ///  Returns a new instance of the IoC container.
        /// </summary>
        public static IContainer Initialize()
        {
            // Each call builds a separate container, so singletons are only shared among objects
            // resolved from the same container.
            return new Container(c =>
            {
                // Register all 
                c.AddRegistry<DefaultRegistry>();
            });
        }
    }
}
