using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using App1.Services;
using Xunit;

namespace App1.Tests;

// Base of the in-process service tests: a fresh device, the app pointed at this class's Site,
// the services set up as MainPage does; Dispose drops every handler the tests attached.
public abstract class ServiceTest : IClassFixture<TestSite>, IDisposable
{
    protected readonly TestSite Site;

    protected ServiceTest(TestSite site)
    {
        Site = site;
        TestDevice.UseFreshDataFolder();
        AppConfig.BASE_URL = site.BaseUrl;
        AppConfig.FTP_HOST = "127.0.0.1";
        RemoteSettingsService.Init();
        AdminService.Init();
        ArticleUploadService.Init(AdminService.HttpClientAuth);
        EventUploadService.Init(AdminService.HttpClientAuth);
        ArticleFeedbackService.Init();
        ArticleService.Init();
        UserListModel.UpdateUserList().GetAwaiter().GetResult();
    }

    public void Dispose()
    {
        AdminService.LoginResponse = null; AdminService.LogoutResponse = null;
        ArticleUploadService.UploadComplete = null; ArticleUploadService.UploadError = null; ArticleUploadService.ArticleDeleted = null;
        EventUploadService.UploadComplete = null; EventUploadService.UploadError = null; EventUploadService.EventDeleted = null;
        ArticleFeedbackService.CommentsUploadComplete = null; ArticleFeedbackService.CommentDeleted = null; ArticleFeedbackService.LoadError = null;
        EventService.EventsUpdated = null; EventService.EventsUpdateError = null;
    }

    // The services answer through static delegates, mostly from async void methods: hook sets
    // the delegates to report through its argument, then call runs; the first report counts.
    protected static async Task<T> Answer<T>(Action<Action<T>> hook, Action call)
    {
        var answer = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        hook(value => answer.TrySetResult(value));
        call();
        return await answer.Task.WaitAsync(TimeSpan.FromSeconds(15));
    }

    protected static Task<bool> Login(string username, string password) =>
        Answer<bool>(r => AdminService.LoginResponse = (success, wasLoggedIn) => r(success), () => AdminService.Login(username, password));

    protected static async Task<List<ArticleDataItem>> Articles() => await ArticleService.LoadArticles() ?? throw new Exception("no articles");

    protected static async Task<List<EventDataItem>> Events()
    {
        string error = null;
        return await Answer<List<EventDataItem>>(r => { EventService.EventsUpdated += e => r(e); EventService.EventsUpdateError = m => { error = m; r(null); }; },
            () => _ = EventService.LoadEvents()) ?? throw new Exception(error);
    }

    // A change made on the site directly, not through the app (login: "user/password").
    protected async Task ChangeSite(HttpMethod method, string path, Dictionary<string, string> form = null, string login = null)
    {
        using var client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
        if (login != null) (await client.GetAsync(Site.BaseUrl + "api/v1/index.php/user/login/" + login)).EnsureSuccessStatusCode();
        var request = new HttpRequestMessage(method, Site.BaseUrl + path) { Content = form == null ? null : new FormUrlEncodedContent(form) };
        (await client.SendAsync(request)).EnsureSuccessStatusCode();
    }
}
