using Unity;

namespace Torritix.Services.SupportAssist.DriverManager
{
    // Registered by the agent's containers (040, 011); no file of the agent describes their work.
    public interface ICsvReader
    {
    }

    public class CsvReader : ICsvReader
    {
    }

    public interface IDriverManager
    {
    }

    public class DriverManager : IDriverManager
    {
    }

    public interface IDnDOperation
    {
    }

    public class DnDOperation : IDnDOperation
    {
    }

    public interface IBradburyOperation
    {
    }

    public class BradburyOperation : IBradburyOperation
    {
    }

    public interface IDriverFilter
    {
    }

    public class DriverFilter : IDriverFilter
    {
    }

    /// <summary>
    /// The container the driver classes resolve from (set by the agent's container configuration).
    /// </summary>
    public static class DriverManagerUnityResolver
    {
        public static IUnityContainer UnityContainer { get; set; }
    }
}
