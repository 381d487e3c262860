using Microsoft.Extensions.Configuration;

using System.Threading.Tasks;

namespace TCF_S.Alpaca
{
    /// <summary>
    /// Accepts the user name and password that the app's configuration (appsettings.json) holds.
    /// </summary>
    public class UserService : IUserService
    {
        private readonly IConfiguration configuration;

        public UserService(IConfiguration configuration)
        {
            this.configuration = configuration;
        }

        public Task<bool> Authenticate(string username, string password)
        {
            return Task.FromResult(username == configuration["UserName"] && password == configuration["Password"]);
        }
    }
}
