namespace Substantive.AspNetCore;

/// <summary>
/// Disables the <see cref="AuthenticationRedirectMiddleware"/> for the decorated endpoint.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
public sealed class DisableAuthUIAttribute : Attribute { }
