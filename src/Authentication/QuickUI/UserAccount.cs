using Microsoft.AspNetCore.Identity;

namespace Substantive.AspNetCore.Authentication.QuickUI;

/// <summary>
/// The user account that signs in through the Authentication Quick UI.
/// </summary>
public class UserAccount : IdentityUser
{
}
