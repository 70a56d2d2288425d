using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using App1.Services;
using Xunit;

namespace App1.Tests;

// ArticleUploadService and EventUploadService: a template picture is only named, a photo goes
// over SFTP (stubs/sftp's sshd on 127.0.0.1) into the site's images/app_uploads/.
public class UploadTests : ServiceTest
{
    public UploadTests(TestSite site) : base(site) { }

    static Task<string> UploadArticle(ArticleDataItem item) => Answer<string>(r =>
        { ArticleUploadService.UploadComplete = () => r("OK"); ArticleUploadService.UploadError = m => r(m); },
        () => ArticleUploadService.UploadNewArticle(item));

    static Task<string> UploadEvent(EventDataItem item) => Answer<string>(r =>
        { EventUploadService.UploadComplete = () => r("OK"); EventUploadService.UploadError = m => r(m); },
        () => EventUploadService.UploadNewEvent(item));

    // As AddArticlePage and AddEventPage fill them (dates "yyyy-MM-dd H:mm:ss").
    static ArticleDataItem NewArticle(string image) => new ArticleDataItem
    {
        catid = 17, title = "Artikel " + Guid.NewGuid().ToString("N"), introtext = "<p>Aus der App</p>", resources_image_name = image,
        publish_up = DateTime.Today.ToString("yyyy-MM-dd H:mm:ss"), publish_down = DateTime.Today.AddDays(60).ToString("yyyy-MM-dd H:mm:ss"),
    };

    static EventDataItem NewEvent(string image) => new EventDataItem
    {
        catid = 101, location = "1", title = "Termin " + Guid.NewGuid().ToString("N"), description = "Training & Spiel", all_day = "0",
        start_date = "2030-07-01 9:00:00", end_date = "2030-07-01 11:00:00", color = "#2E7D32", resources_image_name = image,
    };

    // A small JPEG as the camera hands it over, uploaded under a unique name.
    static (string name, string path, byte[] jpeg) Photo()
    {
        byte[] jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 16, 0x4A, 0x46, 0x49, 0x46, 0, 1, 1, 0, 0, 1, 0, 1, 0, 0 }
            .Concat(Guid.NewGuid().ToByteArray()).Concat(new byte[] { 0xFF, 0xD9 }).ToArray();
        string name = "test_" + Guid.NewGuid().ToString("N") + ".jpg", path = Path.Combine(Path.GetTempPath(), name);
        File.WriteAllBytes(path, jpeg);
        return (name, path, jpeg);
    }

    // The photo is in the upload folder, and the site serves it at the url the app shows.
    static async Task AssertUploaded(byte[] jpeg, string name, string url)
    {
        string uploaded = Path.Combine(TestSite.Root, "images", "app_uploads", name);
        Assert.Equal(jpeg, File.ReadAllBytes(uploaded));
        Assert.Equal(jpeg, await new HttpClient().GetByteArrayAsync(url));
        File.Delete(uploaded);
        File.Delete(Path.Combine(Path.GetTempPath(), name));
    }

    [Fact]
    public async Task ArticleWithTheTemplatePictureIsListed()
    {
        Assert.True(await Login("admin.fussball", "fussball123"));
        var item = NewArticle(UserListModel.GetPhotoTemplateNameByUsername("admin.fussball"));

        Assert.Equal("OK", await UploadArticle(item));

        var listed = (await Articles()).Single(a => a.title == item.title);
        Assert.Equal(Site.BaseUrl + "get_resized_image.php?width=300&dir=images/app_resources/template_fussball.jpg", listed.images_deserialized.image_intro);
        Assert.Equal(1, ArticleUploadService.ArticlesUploadedToday);
    }

    [Fact]
    public async Task ArticlePhotoReachesTheUploadFolder()
    {
        Assert.True(await Login("admin.fussball", "fussball123"));
        var item = NewArticle(null);
        (item.upload_image_name, item.local_image_path, var jpeg) = Photo();

        Assert.Equal("OK", await UploadArticle(item));

        await AssertUploaded(jpeg, item.upload_image_name, (await Articles()).Single(a => a.title == item.title).images_deserialized.image_intro);
    }

    [Fact]
    public async Task ArticleUploadWithoutSessionReportsUnauthorized()
    {
        var item = NewArticle("template_fussball.jpg");

        Assert.Equal("Artikel-Upload: Unauthorized", await UploadArticle(item));
        Assert.DoesNotContain(await Articles(), a => a.title == item.title);
    }

    [Fact]
    public async Task UploadsWithTheSiteGoneReportAnError()
    {
        Assert.True(await Login("admin.fussball", "fussball123"));
        AppConfig.BASE_URL = "http://127.0.0.1:1/"; // nothing answers there

        Assert.StartsWith("Artikel-Upload: ", await UploadArticle(NewArticle("template_fussball.jpg")));
        Assert.StartsWith("Event-Upload: ", await UploadEvent(NewEvent("template_fussball.jpg")));
        Assert.Equal(0, EventUploadService.EventsUploadedToday);
    }

    [Fact]
    public async Task EventWithTheTemplatePictureIsListed()
    {
        Assert.True(await Login("admin.fussball", "fussball123"));
        var item = NewEvent("template_fussball.jpg");

        Assert.Equal("OK", await UploadEvent(item));

        var listed = (await Events()).Single(e => e.title == item.title);
        Assert.Equal(("Sportplatz", new DateTime(2030, 7, 1, 9, 0, 0), "1"), (listed.location, listed.DateStart, listed.created_by));
        Assert.Equal(Site.BaseUrl + "images/app_resources/template_fussball.jpg", listed.ThumbUrl.Split("dir=")[1]);
        Assert.EndsWith("Training & Spiel</div>", listed.description);
        Assert.Equal(1, EventUploadService.EventsUploadedToday);
    }

    [Fact]
    public async Task EventPhotoReachesTheUploadFolder()
    {
        Assert.True(await Login("admin.fussball", "fussball123"));
        var item = NewEvent(null);
        (item.upload_image_name, item.local_image_path, var jpeg) = Photo();

        Assert.Equal("OK", await UploadEvent(item));

        await AssertUploaded(jpeg, item.upload_image_name, (await Events()).Single(e => e.title == item.title).ThumbUrl);
    }

    [Fact]
    public async Task DeleteArticleReportsTheSitesAnswer()
    {
        Assert.True(await Login("admin.haupt", "haupt123"));
        Task<(bool, string)> Delete() => Answer<(bool, string)>(r => ArticleUploadService.ArticleDeleted = (ok, m) => r((ok, m)), () => ArticleUploadService.DeleteArticle(6));

        Assert.Equal((true, "OK"), await Delete());
        Assert.DoesNotContain(await Articles(), a => a.id == 6);
        Assert.Equal((false, "Not Found"), await Delete());
    }

    [Fact]
    public async Task DeleteEventReportsTheSitesAnswer()
    {
        Task<(bool, string)> Delete() => Answer<(bool, string)>(r => EventUploadService.EventDeleted = (ok, m) => r((ok, m)), () => EventUploadService.DeleteEvent("3"));

        Assert.Equal((true, "OK"), await Delete());
        Assert.DoesNotContain(await Events(), e => e.id == "3");
        Assert.Equal((false, "Not Found"), await Delete());
    }
}
