using System.Threading.Tasks;
using Xunit;

namespace App1.Tests;

// Login and logout: the credentials and the site's session are kept only after a successful login.
public class AdminServiceTests : ServiceTest
{
    public AdminServiceTests(TestSite site) : base(site) { }

    Task<string> SiteUser() => AdminService.HttpClientAuth.GetStringAsync(Site.BaseUrl + "api/v1/index.php/user");

    [Fact]
    public async Task LoginWithTheRightPasswordKeepsTheUserAndTheSession()
    {
        Assert.True(await Login("admin.fussball", "fussball123"));

        Assert.Equal("admin.fussball", AdminService.Username);
        Assert.True(AdminService.UserIsAdmin);
        Assert.Contains("\"username\":\"admin.fussball\"", await SiteUser());
    }

    [Fact]
    public async Task LoginWithAWrongPasswordKeepsNothing()
    {
        Assert.False(await Login("admin.fussball", "falsch"));

        Assert.Equal("", AdminService.Username);
        Assert.False(AdminService.UserIsAdmin);
        Assert.Contains("\"username\":\"\"", await SiteUser());
    }

    [Fact]
    public async Task LogoutEndsTheSessionAndForgetsTheCredentials()
    {
        Assert.True(await Login("admin.ski", "ski123"));

        Assert.True(await Answer<bool>(r => AdminService.LogoutResponse = success => r(success), AdminService.Logout));

        Assert.Equal("", AdminService.Username);
        Assert.Equal("", AdminService.Password);
        Assert.False(AdminService.UserIsAdmin);
        Assert.Contains("\"username\":\"\"", await SiteUser());
    }
}
