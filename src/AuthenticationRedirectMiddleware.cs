using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Substantive.AspNetCore.Authentication.QuickUI;

namespace Substantive.AspNetCore;

/// <summary>
/// Middleware that passes requests on to the next middleware unless the endpoint
/// is decorated with <see cref="DisableAuthUIAttribute"/>.
/// </summary>
/// <param name="next"> The next middleware to invoke when passing this middleware. </param>
/// <param name="options"> The <see cref="AuthUIOptions"/> that configure the middleware. </param>
/// <param name="loggerFactory"> The <see cref="ILoggerFactory"/> to use. </param>
/// <param name="quickUIOptions"> The <see cref="AuthenticationQuickUIOptions"/> that configure the sign-in redirect. </param>
/// <exception cref="ArgumentNullException">
/// <paramref name="next"/>, <paramref name="options"/>, or
/// <paramref name="loggerFactory"/> is <c>null</c>.
/// </exception>
[DebuggerStepThrough]
public class AuthenticationRedirectMiddleware(
    RequestDelegate next,
    IOptions<AuthUIOptions> options,
    ILoggerFactory loggerFactory,
    IOptions<AuthenticationQuickUIOptions> quickUIOptions)
{
    private readonly RequestDelegate next = next ?? throw new ArgumentNullException(nameof(next));
    private readonly AuthUIOptions options = options == null ? throw new ArgumentNullException(nameof(options)) : options.Value;
    private readonly ILogger logger = loggerFactory?.CreateLogger<AuthenticationRedirectMiddleware>() ?? throw new ArgumentNullException(nameof(loggerFactory));
    /// <summary>
    /// Shares the same next delegate, so authentication runs after URL normalization and then
    /// continues the pipeline.
    /// </summary>
    private readonly AuthenticationMiddleware authentication = new(next, quickUIOptions);

    /// <summary>
    /// Invokes the middleware for the request.
    /// </summary>
    /// <param name="context">The current <see cref="HttpContext"/>.</param>
    /// <returns>
    /// A <see cref="Task"/> that can be used to await the response from this middleware.
    /// </returns>
    public async Task InvokeAsync([NotNull] HttpContext context)
    {
        // Endpoints marked DisableAuthUI skip both URL normalization and the authentication check.
        if (!EnableMiddleware(context))
        {
            // route is decorated with DisableAuthUI
            await next(context).ConfigureAwait(false);
            return;
        }

        var request = context.Request;
        var host = options.RemoveWwwPrefix && request.Host.Host.StartsWith("www.", StringComparison.OrdinalIgnoreCase)
            ? new HostString(request.Host.Value![4..])
            : request.Host;
        var path = request.Path.Value ?? string.Empty;
        // Length above 1 leaves the root "/" intact. Only one slash is removed per request, so
        // "/a//" takes two redirects.
        path = options.RemoveTrailingSlash && path.Length > 1 && path.EndsWith('/') ? path[..^1] : path;
        path = options.LowercaseUrls ? path.ToLowerInvariant() : path;
        var query = options.LowercaseQueryStrings ? new QueryString(request.QueryString.Value?.ToLowerInvariant()) : request.QueryString;

        // PathBase is passed through unchanged, so only the path below it is normalized.
        var url = UriHelper.BuildAbsolute(request.Scheme, host, request.PathBase, path, query);
        // Any difference from the encoded request URL sends a permanent redirect. Authentication
        // only runs once the URL is already normalized.
        if (url != request.GetEncodedUrl())
        {
            logger.LogDebug("Redirecting {RequestUrl} to {RedirectUrl}.", request.GetEncodedUrl(), url);
            context.Response.Redirect(url, permanent: true);
            return;
        }

        await authentication.Invoke(context).ConfigureAwait(false);
    }

    private static bool EnableMiddleware(HttpContext context)
    {
        var endpoint = context.GetEndpoint();
        var disableAuthUIAttr = endpoint?.Metadata.GetMetadata<DisableAuthUIAttribute>();

        if (disableAuthUIAttr != null)
        {
            return false;
        }

        return true;
    }
}
