/*
 * Signs the current user out on a GET request and then redirects. The external-scheme cookie is
 * cleared first, then the injected sign-in manager signs out. The redirect goes to the return URL
 * only if it is local, otherwise to the configured host base path or "/".
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Substantive.AspNetCore.Authentication.QuickUI.Pages
{
    internal class LogoutModel : PageModel
    {
        private readonly SignInManager<UserAccount> signInManager;
        private readonly ILogger<LogoutModel> logger;
        private readonly AuthenticationQuickUIOptions options;

        public LogoutModel(SignInManager<UserAccount> signInManager, ILogger<LogoutModel> logger, IOptions<AuthenticationQuickUIOptions> options)
        {
            this.signInManager = signInManager;
            this.logger = logger;
            this.options = options.Value; 
        }

        public async Task OnGetAsync(string? returnUrl = null)
        {
            try
            {
                // Redirect logic
                string defaultRedirect = string.IsNullOrEmpty(options.HostPathBase) ? "/" : options.HostPathBase;
                // With no returnUrl and an empty HostPathBase the target is "/"; with HostPathBase
                // "/app" it is "/app".
                returnUrl ??= defaultRedirect;

                // Clear the current session / sign-in cookie.
                await HttpContext.SignOutAsync(IdentityConstants.ExternalScheme).ConfigureAwait(false);
                await signInManager.SignOutAsync().ConfigureAwait(false);

                // Don't allow redirects outside this site
                string safeReturnUrl = Url.IsLocalUrl(returnUrl) ? returnUrl : defaultRedirect;

                // Redirect back to the specified return URL
                HttpContext.Response.Redirect(safeReturnUrl);

            }
            catch (Exception ex)
            {
                // The exception is swallowed after logging, so an error before the redirect leaves
                // the response without one.
                logger.LogError(ex, "Error occurred during logout with Authentication Quick UI.");
            }
        }
    }
}
