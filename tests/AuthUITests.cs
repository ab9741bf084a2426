/*
 * Integration tests that run the example site in memory through WebApplicationFactory and check
 * the Quick UI by status codes and Location headers. Each test gets a client from Client, which
 * applies any option overrides and turns off automatic redirects. The SignIn helper loads the
 * login page, takes its antiforgery token and posts the form with it. Most tests use the demo
 * account the example seeds, while the last one builds a bare app to try UseAuthUIWhen.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Substantive.AspNetCore.Authentication.QuickUI;
using Xunit;

namespace Substantive.AspNetCore.Tests;

public class AuthUITests(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    private static readonly WebApplicationFactoryClientOptions NoRedirects = new() { AllowAutoRedirect = false };

    /// <summary>
    /// A null configure registers a no-op, which leaves the defaults. The client keeps cookies
    /// between calls, so a sign-in carries over to its later requests.
    /// </summary>
    private HttpClient Client(Action<AuthenticationQuickUIOptions>? configure = null) => factory
        .WithWebHostBuilder(builder => builder.ConfigureServices(services => services.Configure(configure ?? (_ => { }))))
        .CreateClient(NoRedirects);

    private static async Task<HttpResponseMessage> SignIn(HttpClient client, string userName, string password, string query = "")
    {
        var page = await client.GetStringAsync("/login" + query);
        // The post is rejected unless it carries the token from this hidden field together with
        // the antiforgery cookie that the GET set. If the pattern misses, the token is empty.
        var token = Regex.Match(page, "__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)").Groups[1].Value;
        return await client.PostAsync("/login" + query, new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["UserName"] = userName,
            ["Password"] = password,
            ["__RequestVerificationToken"] = token,
        }));
    }

    [Fact]
    public async Task LoginSignsInWithTheRightPasswordOnly()
    {
        var client = Client();
        // An empty user name fails the Required check before any password is tried.
        Assert.Contains("The UserName field is required.", await (await SignIn(client, "", "x")).Content.ReadAsStringAsync());
        Assert.Contains("Invalid user name or password.", await (await SignIn(client, "demo", "wrong")).Content.ReadAsStringAsync());
        Assert.Equal("/health", (await SignIn(client, "demo", "Demo-pass1", "?returnUrl=/health")).Headers.Location?.OriginalString);
        Assert.Equal("/", (await SignIn(client, "demo", "Demo-pass1", "?returnUrl=https://other.example/")).Headers.Location?.OriginalString);
        Assert.Equal("demo", await client.GetStringAsync("/"));
    }

    [Fact]
    public async Task LogoutSignsOutAndRedirectsOnlyWithinTheSite()
    {
        var client = Client();
        await SignIn(client, "demo", "Demo-pass1");
        // Logout, like login, replaces an off-site return URL with "/", and afterwards the root
        // sends the visitor back to login.
        Assert.Equal("/", (await client.GetAsync("/logout?returnUrl=https://other.example/")).Headers.Location?.OriginalString);
        Assert.Equal("/login", (await client.GetAsync("/")).Headers.Location?.OriginalString);
    }

    [Fact]
    public async Task VisitorWhoIsNotSignedInIsSentToLogin()
    {
        var response = await Client().GetAsync("/");
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        Assert.Equal("/login", response.Headers.Location?.OriginalString);
    }

    [Fact]
    public async Task UrlSettingsRedirectPermanently()
    {
        var client = Client();
        // Mixed case and a trailing slash are expected to get a 301 to the lowercase absolute URL,
        // and a www host to lose its prefix.
        var response = await client.GetAsync("/Login/");
        Assert.Equal(HttpStatusCode.MovedPermanently, response.StatusCode);
        Assert.Equal("http://localhost/login", response.Headers.Location?.OriginalString);
        var request = new HttpRequestMessage(HttpMethod.Get, "/") { Headers = { Host = "www.localhost" } };
        Assert.Equal("http://localhost/", (await client.SendAsync(request)).Headers.Location?.OriginalString);
        // Only the path is normalized: a capitalized query string stays as it is and the page
        // answers directly.
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/login?ReturnUrl=/X")).StatusCode);
    }

    [Fact]
    public async Task DisableAuthUISkipsTheMiddleware()
    {
        var client = Client();
        Assert.Equal("ok", await client.GetStringAsync("/health"));
        Assert.Equal("ok", await client.GetStringAsync("/Health/"));
    }

    [Fact]
    public async Task QuickUIOptionsShapeTheRedirect()
    {
        var client = Client(options =>
        {
            // The path base prefixes the login redirect without doubling its slash. The excluded
            // path is let through, so the unmapped /open/page ends in 404 instead of a redirect.
            options.HostPathBase = "/app/";
            options.ExcludePaths.Add("/open");
        });
        Assert.Equal("/app/login", (await client.GetAsync("/")).Headers.Location?.OriginalString);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/open/page")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await Client(options => options.EnforceAuthentication = false).GetAsync("/")).StatusCode);
    }

    [Fact]
    public async Task UseAuthUIWhenActsOnlyOnMatchingRequests()
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        await using var app = builder.Build();
        // The predicate limits the middleware to /private paths. With LowercaseUrls off,
        // /private/Page gets no case redirect, so its only redirect is to login.
        app.UseAuthUIWhen(context => context.Request.Path.StartsWithSegments("/private"), new AuthUIOptions { LowercaseUrls = false });
        app.MapGet("/private/Page", () => "private");
        app.MapGet("/private/anonymous", [AllowAnonymous] () => "anonymous");
        app.MapGet("/Public", () => "public");
        await app.StartAsync();

        var client = app.GetTestClient();
        Assert.Equal("/login", (await client.GetAsync("/private/Page")).Headers.Location?.OriginalString);
        // AllowAnonymous lets a matching path through, and /Public, outside the predicate, is
        // served untouched.
        Assert.Equal("anonymous", await client.GetStringAsync("/private/anonymous"));
        Assert.Equal("public", await client.GetStringAsync("/Public"));
    }
}
