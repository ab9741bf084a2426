namespace Substantive.AspNetCore;

/// <summary>
/// Specifies the options to configure the <see cref="AuthenticationRedirectMiddleware"/> middleware.
/// </summary>
public class AuthUIOptions
{
    /// <summary>
    /// Gets a value indicating whether to enable lower casing of URLs.
    /// </summary>
    /// <value> Enabled by default. </value>
    public bool LowercaseUrls { get; init; } = true;

    /// <summary>
    /// Gets a value indicating whether to enable lower casing of URL query strings.
    /// </summary>
    /// <value> Disabled by default. </value>
    public bool LowercaseQueryStrings { get; init; } = false;

    /// <summary>
    /// Gets a value indicating whether to remove trailing slashes from URLs.
    /// </summary>
    /// <value> Enabled by default. </value>
    public bool RemoveTrailingSlash { get; init; } = true;

    /// <summary>
    /// Gets a value indicating whether to remove www prefix from URLs.
    /// </summary>
    /// <value> Enabled by default. </value>
    public bool RemoveWwwPrefix { get; init; } = true;
}
