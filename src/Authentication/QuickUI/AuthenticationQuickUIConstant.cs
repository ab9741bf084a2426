/*
 * Holds one internal constant path, "/login", named for sign-in.
 */
namespace Substantive.AspNetCore.Authentication.QuickUI
{
    internal static class AuthenticationQuickUIConstant
    {
        public const string SignInPath = "/login";
    }
}
