// Stand-in for ASCOM's ILogger, which no registry here serves: only the members this project calls.
namespace ASCOM.Standard.Interfaces
{
    public interface ILogger
    {
        void LogError(string message);
    }
}
