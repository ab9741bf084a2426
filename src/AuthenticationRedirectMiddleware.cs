using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Substantive.AspNetCore;

/// <summary>
/// Middleware that passes requests on to the next middleware unless the endpoint
/// is decorated with <see cref="DisableAuthUIAttribute"/>.
/// </summary>
/// <param name="next"> The next middleware to invoke when passing this middleware. </param>
/// <param name="options"> The <see cref="AuthUIOptions"/> that configure the middleware. </param>
/// <param name="loggerFactory"> The <see cref="ILoggerFactory"/> to use. </param>
/// <exception cref="ArgumentNullException">
/// <paramref name="next"/>, <paramref name="options"/>, or
/// <paramref name="loggerFactory"/> is <c>null</c>.
/// </exception>
[DebuggerStepThrough]
public class AuthenticationRedirectMiddleware(
    RequestDelegate next,
    IOptions<AuthUIOptions> options,
    ILoggerFactory loggerFactory)
{
    private readonly RequestDelegate next = next ?? throw new ArgumentNullException(nameof(next));
    private readonly AuthUIOptions options = options == null ? throw new ArgumentNullException(nameof(options)) : options.Value;
    private readonly ILogger logger = loggerFactory?.CreateLogger<AuthenticationRedirectMiddleware>() ?? throw new ArgumentNullException(nameof(loggerFactory));

    /// <summary>
    /// Invokes the middleware for the request.
    /// </summary>
    /// <param name="context">The current <see cref="HttpContext"/>.</param>
    /// <returns>
    /// A <see cref="Task"/> that can be used to await the response from this middleware.
    /// </returns>
    public async Task InvokeAsync([NotNull] HttpContext context)
    {
        if (!EnableMiddleware(context))
        {
            // route is decorated with DisableAuthUI
            await next(context).ConfigureAwait(false);
            return;
        }

        await next(context).ConfigureAwait(false);
    }

    private static bool EnableMiddleware(HttpContext context)
    {
        var endpoint = context.GetEndpoint();
        var disableUiaAttr = endpoint?.Metadata.GetMetadata<DisableAuthUIAttribute>();

        if (disableUiaAttr != null)
        {
            return false;
        }

        return true;
    }
}
