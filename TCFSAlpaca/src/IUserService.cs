/*
 * Declares one asynchronous method that takes a username and password and yields a bool.
 */
using System.Threading.Tasks;

namespace TCF_S.Alpaca
{
    public interface IUserService
    {
        Task<bool> Authenticate(string username, string password);
    }
}
