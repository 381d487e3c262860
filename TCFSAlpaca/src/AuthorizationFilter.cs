/*
 * Runs before each action it is applied to and decides by setting context.Result or leaving it
 * null: a null result lets the action run, while the 401 set at the end ends the request there.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

using System;
using System.Linq;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace TCF_S.Alpaca
{
    /// <summary>
    /// Lets [AllowAnonymous] actions through; any other action needs HTTP Basic credentials that
    /// the IUserService accepts, else it answers 401.
    /// </summary>
    public class AuthorizationFilter : IAsyncAuthorizationFilter
    {
        private readonly IUserService userService;

        public AuthorizationFilter(IUserService userService)
        {
            this.userService = userService;
        }

        public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
        {
            if (context.ActionDescriptor.EndpointMetadata.OfType<IAllowAnonymous>().Any())
            {
                return;
            }
            if (AuthenticationHeaderValue.TryParse(context.HttpContext.Request.Headers.Authorization, out AuthenticationHeaderValue header)
                && header.Scheme == "Basic" && header.Parameter != null)
            {
                // The split is limited to two parts so a password may itself contain ':'; for
                // example "bob:a:b" gives user "bob" and password "a:b", while text with no ':'
                // gives one part and falls through to 401.
                string[] pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Parameter)).Split(':', 2);
                if (pair.Length == 2 && await userService.Authenticate(pair[0], pair[1]))
                {
                    return;
                }
            }
            // The WWW-Authenticate header tells the client to retry with Basic credentials.
            context.HttpContext.Response.Headers.WWWAuthenticate = "Basic";
            context.Result = new UnauthorizedResult();
        }
    }
}
