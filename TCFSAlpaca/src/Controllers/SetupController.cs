/*
 * Redirects browser entry points to the focuser page: the site root goes to the page for device 0,
 * and the Alpaca setup URL goes to the page for the requested device.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace TCF_S.Alpaca.Controllers
{
    [ApiController]
    [ServiceFilter(typeof(AuthorizationFilter))]
    public class SetupController : Controller
    {
        [AllowAnonymous]
        [HttpGet]
        [Route("/")]
        public void MainPage() => Response.Redirect($"focuser/0", false);

        [AllowAnonymous]
        [HttpGet]
        [Route("/setup/v1/focuser/{device_number}/setup")]
        public void Setup(int device_number)
        {
            // The device number is not checked here; any integer in the route is passed through.
            Response.Redirect($"/focuser/{device_number}", false);
        }
    }
}
