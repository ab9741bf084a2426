/*
 * Hosts a sample site with Razor Pages and ASP.NET Core Identity on an in-memory Entity Framework
 * store. It seeds one demo account at startup, then runs authentication and the Quick UI
 * middleware ahead of the endpoints.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Substantive.AspNetCore;
using Substantive.AspNetCore.Authentication.QuickUI;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddRazorPages();
builder.Services.AddDbContext<IdentityDbContext<UserAccount>>(db => db.UseInMemoryDatabase("example"));
builder.Services.AddIdentity<UserAccount, IdentityRole>().AddEntityFrameworkStores<IdentityDbContext<UserAccount>>();

var app = builder.Build();

// UserManager is a scoped service, so seeding needs its own scope, and it runs before the app
// starts taking requests.
using (var scope = app.Services.CreateScope())
{
    var userManager = scope.ServiceProvider.GetRequiredService<UserManager<UserAccount>>();
    await userManager.CreateAsync(new UserAccount { UserName = "demo" }, "Demo-pass1");
}

app.UseAuthentication();
app.UseAuthUI();
app.MapRazorPages();
app.MapGet("/", (HttpContext context) => context.User.Identity?.Name ?? string.Empty);
app.MapGet("/health", [DisableAuthUI] () => "ok");

app.Run();
