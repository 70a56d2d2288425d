using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace App1.Tests;

// ArticleFeedbackService: comments (seed 1-2 on article 1, 3 on article 3) and hits.
public class ArticleFeedbackTests : ServiceTest
{
    public ArticleFeedbackTests(TestSite site) : base(site) { }

    [Fact]
    public async Task EmojiCodesBecomeSpansWithTheEmojiImages()
    {
        string comment = (await ArticleFeedbackService.LoadComments("1")).Single(c => c.id == "1").comment; // "Super Spiel :) (y)"

        string span = "<span style='display:inline-block; width:20px; height:20px; background-image:url(" + Site.BaseUrl + "media/jcm/emoji/";
        Assert.Equal("Super Spiel " + span + "c95ab.gif)'></span> " + span + "e6eeb.gif)'></span>", comment);
    }

    [Fact]
    public async Task CommentsNameTheirAuthorOrUnbekannt()
    {
        Assert.Equal("Maria Mitglied", (await ArticleFeedbackService.LoadComments("1")).Single(c => c.id == "1").created_by_name);
        Assert.Equal("Unbekannt", (await ArticleFeedbackService.LoadComments("3")).Single().created_by_name); // user 77
    }

    [Fact]
    public async Task ASecondCommentWithinTenMinutesIsRefused()
    {
        Assert.True(await Login("admin.ski", "ski123"));
        Task<string> AddComment(string text) => Answer<string>(r =>
        {
            ArticleFeedbackService.CommentsUploadComplete = () => r("OK");
            ArticleFeedbackService.LoadError = m => r(m);
        }, () => ArticleFeedbackService.AddComment(new CommentDataItem { article_id = "2", comment = text, title = "Zusage" }));

        Assert.Equal("OK", await AddComment("Bin dabei"));
        Assert.Equal("Sabine Schnee", (await ArticleFeedbackService.LoadComments("2")).Single().created_by_name);

        Assert.Equal("Zwischen zwei Kommentaren müssen mindestens 10 Minuten liegen.", await AddComment("Noch einer"));
        Assert.Single(await ArticleFeedbackService.LoadComments("2"));
    }

    [Fact]
    public async Task DeletedCommentIsGone()
    {
        Assert.True(await Answer<bool>(r => ArticleFeedbackService.CommentDeleted = () => r(true), () => ArticleFeedbackService.DeleteComment("2")));

        Assert.DoesNotContain(await ArticleFeedbackService.LoadComments("1"), c => c.id == "2");
    }

    [Fact]
    public async Task IncreaseHitsRaisesTheCount()
    {
        var article = (await Articles()).Single(a => a.id == 3);
        int before = article.hits;

        await ArticleFeedbackService.IncreaseHits(article);

        Assert.Equal(before + 1, article.hits);
        Assert.Equal(before + 1, (await Articles()).Single(a => a.id == 3).hits);
    }
}
