namespace Substantive.AspNetCore.Authentication.QuickUI;

/// <summary>
/// Specifies the options to configure the Authentication Quick UI.
/// </summary>
public class AuthenticationQuickUIOptions
{
    /// <summary>
    /// Gets or sets the path base that the host serves the application under.
    /// </summary>
    /// <value> None by default. </value>
    public string? HostPathBase { get; set; }

    /// <summary>
    /// Gets or sets the paths that visitors may reach without signing in.
    /// </summary>
    /// <value> Empty by default. </value>
    public IList<string> ExcludePaths { get; set; } = [];

    /// <summary>
    /// Gets or sets a value indicating whether visitors must sign in.
    /// </summary>
    /// <value> Enabled by default. </value>
    public bool EnforceAuthentication { get; set; } = true;
}
