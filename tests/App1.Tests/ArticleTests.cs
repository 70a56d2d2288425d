using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xunit;

namespace App1.Tests;

// ArticleService.LoadArticles: what it makes of the site's published list (seed articles 1-8).
public class ArticleListTests : ServiceTest
{
    public ArticleListTests(TestSite site) : base(site) { }

    static async Task<ArticleDataItem> Article(int id) => (await Articles()).Single(a => a.id == id);

    [Fact]
    public async Task OnlyFeaturedArticlesAreListed() => // 7 is not featured, 8's window is over
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, (await Articles()).Select(a => a.id).OrderBy(id => id));

    [Fact]
    public async Task CategoryNameAndColourComeFromTheSite()
    {
        var article = await Article(6);
        Assert.Equal(("Stockschützen", Color.FromHex("#6A1B9A")), (article.catname, article.catcolor));
    }

    [Fact]
    public async Task AuthorIsTheUsersNameOrUnbekannt()
    {
        Assert.Equal("Franz Fuchs", (await Article(1)).created_by_name);
        Assert.Equal("Unbekannt", (await Article(4)).created_by_name); // user 77
    }

    [Fact]
    public async Task FooterHoldsAuthorAndReadableDate() => Assert.Equal("Sabine Schnee\n15.01.2024", (await Article(2)).footer);

    [Fact]
    public async Task ContentIsTheIntroTextWithoutHtml()
    {
        Assert.Equal("Die Erste gewinnt 3:1 gegen den FC Nachbarort & bleibt Tabellenführer.", (await Article(1)).content);
        Assert.Equal("Anmeldung bis Ende Januar.Treffpunkt: Talstation", (await Article(2)).content);
    }
}

// ArticleModel.LoadItems merges a new load into its lists ("all" and one per department).
public class ArticleMergeTests : ServiceTest
{
    public ArticleMergeTests(TestSite site) : base(site) { }

    static async Task<ArticleModel> LoadedModel()
    {
        var model = new ArticleModel();
        await model.LoadItems();
        return model;
    }

    [Fact]
    public async Task NewArticleGoesOnTopOfAllAndItsDepartment()
    {
        var model = await LoadedModel();
        Assert.DoesNotContain(model.ArticleCollections["all"], a => a.isloading); // the placeholder is gone
        string title = "Neu " + Guid.NewGuid().ToString("N");
        await ChangeSite(HttpMethod.Post, "api/v1/index.php/content/create/custom", new Dictionary<string, string>
            { ["catid"] = "18", ["title"] = title, ["publish_up"] = "", ["featured"] = "1" }, login: "admin.ski/ski123");

        await model.LoadItems();

        Assert.Equal(title, model.ArticleCollections["all"][0].title);
        Assert.Equal(title, model.ArticleCollections["ski"][0].title);
        Assert.DoesNotContain(model.ArticleCollections["fussball"], a => a.title == title);
    }

    [Fact]
    public async Task DeletedArticleLeavesEveryList()
    {
        var model = await LoadedModel();
        int count = model.ArticleCollections["all"].Count;
        await ChangeSite(HttpMethod.Delete, "api/v1/index.php/content/delete/5", login: "admin.haupt/haupt123");

        await model.LoadItems();

        Assert.Equal(count - 1, model.ArticleCollections["all"].Count);
        Assert.DoesNotContain(model.ArticleCollections["all"], a => a.id == 5);
        Assert.Empty(model.ArticleCollections["bike"]); // it held only 5
    }

    [Fact]
    public async Task ChangedArticleIsReplacedInPlace()
    {
        var model = await LoadedModel();
        var all = model.ArticleCollections["all"];
        var unchanged = all.Single(a => a.id == 3);
        var old = all.Single(a => a.id == 1);
        int index = all.IndexOf(old), indexFussball = model.ArticleCollections["fussball"].IndexOf(old);
        old.modified = "2000-01-01 00:00:00"; // the lists hold an older version of article 1
        old.title = "alt";

        await model.LoadItems();

        Assert.Equal("Heimsieg zum Rückrundenauftakt", all[index].title);
        Assert.Same(all[index], model.ArticleCollections["fussball"][indexFussball]);
        Assert.Same(unchanged, all.Single(a => a.id == 3));
    }
}
