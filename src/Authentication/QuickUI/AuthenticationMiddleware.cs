/*
 * Redirects unauthenticated requests to the quick UI sign-in path, and passes other requests to
 * the next delegate. The check is skipped when the endpoint allows anonymous access, when the path
 * is excluded, or when enforcement is off. AuthenticationRedirectMiddleware creates this class and
 * calls Invoke after its own URL checks.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;

namespace Substantive.AspNetCore.Authentication.QuickUI;

internal class AuthenticationMiddleware(RequestDelegate next, IOptions<AuthenticationQuickUIOptions> options)
{
    private readonly RequestDelegate next = next;
    private readonly AuthenticationQuickUIOptions options = options.Value;

    public async Task Invoke(HttpContext context)
    {
        if (EnableMiddleware(context))
        {
            var signInPath = new PathString(AuthenticationQuickUIConstant.SignInPath);

            // Allow unauthenticated access to the login path
            var pathIsAuthenticationEndpoint = context.Request.Path.StartsWithSegments(signInPath);

            // The sign-in path is exempt so the redirect target can load without redirecting
            // again, and a missing identity counts as unauthenticated.
            if (!pathIsAuthenticationEndpoint && !(context.User.Identity?.IsAuthenticated ?? false))
            {
                // Account for a configured host path base when constructing the redirect.
                // The ASP.NET Core pipeline path will not include a host path base.
                string hostPathBase = options.HostPathBase?.TrimEnd('/') ?? string.Empty;
                // HostPathBase "/app/" trims to "/app", so joining it to the sign-in path, which
                // starts with a slash, leaves one slash between them.
                string redirectPath = hostPathBase + AuthenticationQuickUIConstant.SignInPath;

                context.Response.Redirect(redirectPath);
                return;
            }
        }

        await next.Invoke(context).ConfigureAwait(false);
    }

    private bool EnableMiddleware(HttpContext context)
    {
        var endpoint = context.GetEndpoint();
        var allowAnonymousAttr = endpoint?.Metadata.GetMetadata<IAllowAnonymous>();

        if (allowAnonymousAttr != null)
        {
            return false;
        }

        // Paths match by whole leading segments, ignoring case, so "/health" skips "/Health/live"
        // but not "/healthz".
        var skippedEndpoint = options.ExcludePaths.Any(path =>
            context.Request.Path.StartsWithSegments(path, StringComparison.OrdinalIgnoreCase));

        return !skippedEndpoint && options.EnforceAuthentication;
    }
}
