/*
 * Registers AuthenticationRedirectMiddleware either for every request or, through UseWhen, only on
 * a branch where the predicate returns true, wrapping the given AuthUIOptions as IOptions for its
 * constructor.
 */
using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Substantive.AspNetCore;

public static class AuthUIApplicationBuilderExtensions
{
    public static IApplicationBuilder UseAuthUI(this IApplicationBuilder builder, AuthUIOptions? options = null)
    {
        // A null options argument falls back to a new AuthUIOptions with its default values.
        return builder.UseMiddleware<AuthenticationRedirectMiddleware>(Options.Create(options ?? new()));
    }

    public static IApplicationBuilder UseAuthUIWhen(this IApplicationBuilder builder, Func<HttpContext, bool> predicate, AuthUIOptions? options = null)
    {
        return builder.UseWhen(predicate, applicationBuilder => 
        {
            applicationBuilder.UseMiddleware<AuthenticationRedirectMiddleware>(
                Options.Create(options ?? new()));
        });
    }
}
