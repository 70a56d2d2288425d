using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xunit;
using S = App1.RemoteSettingsService.SettingTypes;

namespace App1.Tests;

// UserListModel's lookups in the site's user list and RemoteSettingsService's values.
public class UserAndSettingsTests : ServiceTest
{
    public UserAndSettingsTests(TestSite site) : base(site) { }

    static int[] Settings() => new[] { S.MaxArticlesPerDay, S.ArticleMaxPublishDelay, S.ArticleMaxPublishDays }.Select(t => RemoteSettingsService.Settings[t]).ToArray();

    [Fact]
    public void AnAdminsLookupsGiveHisGroupsValues()
    {
        Assert.True(UserListModel.UserIsInAdminGroup("admin.fussball"));
        Assert.Equal(17, UserListModel.GetArticleGroupIdFromUsername("admin.fussball"));
        Assert.Equal(101, UserListModel.GetCalendarIdFromUsername("admin.fussball"));
        Assert.Equal(Color.FromHex("#2E7D32"), UserListModel.GetGroupColorFromUsername("admin.fussball"));
        Assert.Equal("template_fussball.jpg", UserListModel.GetPhotoTemplateNameByUsername("admin.fussball"));
        Assert.Equal(Color.FromHex("#1565C0"), UserListModel.GetArticleGroupColorById(18));
        Assert.Equal(Color.FromHex("#1565C0"), UserListModel.GetGroupColorFromCalendarId(102));
    }

    [Fact]
    public void MembersWithoutGroupAndUnknownUsersAreNoAdmins()
    {
        Assert.Equal("Maria Mitglied", UserListModel.GetUserDetailsByUsername("mitglied").name);
        Assert.False(UserListModel.UserIsInAdminGroup("mitglied"));
        Assert.False(UserListModel.UserIsInAdminGroup("niemand"));
        Assert.Null(UserListModel.GetUserDetailsById(77));
        Assert.Equal(Color.Gray, UserListModel.GetArticleGroupColorById(99));
        Assert.Equal(Color.Gray, UserListModel.GetGroupColorFromCalendarId(999));
    }

    [Fact]
    public void AdminsMayDeleteOnlyTheirDepartmentsItems()
    {
        Assert.True(UserListModel.UserCanDeleteEvent("admin.fussball", new EventDataItem { catid = 101 }));
        Assert.False(UserListModel.UserCanDeleteEvent("admin.fussball", new EventDataItem { catid = 102 }));
        Assert.True(UserListModel.UserCanDeleteArticle("admin.ski", new ArticleDataItem { catid = 18 }));
        Assert.False(UserListModel.UserCanDeleteArticle("admin.ski", new ArticleDataItem { catid = 17 }));
        Assert.False(UserListModel.UserCanDeleteArticle("mitglied", new ArticleDataItem { catid = 17 }));
    }

    [Fact]
    public void InitPutsWorkingDefaultsInPlace()
    {
        RemoteSettingsService.Init();
        Assert.Equal(new[] { 3, 14, 60 }, Settings());
    }

    [Fact]
    public async Task LoadSettingsTakesTheSitesValues()
    {
        foreach (var type in RemoteSettingsService.Settings.Keys.ToList())
            RemoteSettingsService.Settings[type] = 0; // the seed's values equal the defaults

        await RemoteSettingsService.LoadSettings();

        Assert.Equal(new[] { 3, 14, 60 }, Settings());
    }
}
