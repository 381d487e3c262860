using ASCOM.Standard.Interfaces;

namespace TCF_S.Alpaca
{
    /// <summary>
    /// Hands the focuser library's errors to the server's log.
    /// </summary>
    internal class SerilogLogger : ILogger
    {
        public void LogError(string message) => Serilog.Log.Error(message);
    }
}
