/*
 * Handles the posted login form of the Quick UI. The bound user name and password are checked for
 * presence, then verified by the Identity sign-in manager. A failed check shows the page again
 * with a model error. A success redirects to a local return URL, or else to the configured host
 * path base, falling back to "/". The options are read once, when the model is created.
 */
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Substantive.AspNetCore.Authentication.QuickUI.Pages
{
    internal class LoginModel : PageModel
    {
        private readonly SignInManager<UserAccount> signInManager;
        private readonly ILogger<LoginModel> logger;
        private readonly AuthenticationQuickUIOptions options;

        public LoginModel(SignInManager<UserAccount> signInManager, ILogger<LoginModel> logger, IOptions<AuthenticationQuickUIOptions> options)
        {
            this.signInManager = signInManager;
            this.logger = logger;
            this.options = options.Value;
        }

        /// <summary>
        /// Gets or sets the user name to sign in with.
        /// </summary>
        [BindProperty]
        [Required]
        public string UserName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the password to sign in with.
        /// </summary>
        [BindProperty]
        [Required]
        public string Password { get; set; } = string.Empty;

        public async Task<IActionResult> OnPostAsync(string? returnUrl = null)
        {
            if (!ModelState.IsValid)
            {
                return Page();
            }

            // A non-persistent cookie lasts only for the browser session, and failed attempts here
            // never count toward account lockout.
            var result = await signInManager.PasswordSignInAsync(UserName, Password, isPersistent: false, lockoutOnFailure: false).ConfigureAwait(false);

            if (!result.Succeeded)
            {
                logger.LogInformation("Failed sign-in for {UserName} with Authentication Quick UI.", UserName);
                ModelState.AddModelError(string.Empty, "Invalid user name or password.");
                return Page();
            }

            // Don't allow redirects outside this site
            string defaultRedirect = string.IsNullOrEmpty(options.HostPathBase) ? "/" : options.HostPathBase;
            return Redirect(Url.IsLocalUrl(returnUrl) ? returnUrl : defaultRedirect);
        }
    }
}
