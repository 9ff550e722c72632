using Unity;

namespace pelveRex.Common.Client.Service.Core
{
    /// <summary>
    /// Holds the agent's container, handed in by the host at start.
    /// </summary>
    public static class DependencyResolver
    {
        public static IUnityContainer Container { get; set; }
    }
}
