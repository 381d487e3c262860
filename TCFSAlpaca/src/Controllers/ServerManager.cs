/*
 * Holds a server-wide counter whose value each read returns and then advances by one.
 */
namespace TCF_S.Alpaca.Controllers
{
    internal static class ServerManager
    {
        static uint transactionID;
        internal static uint ServerTransactionID => transactionID++;
    }
}
