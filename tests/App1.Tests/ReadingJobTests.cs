using System.Collections.Generic;
using System.Net.Http;
using Xunit;

namespace App1.Tests;

// The reading jobs (reading, commenting, deleting), each driven through the Phone as a person
// would against its own Site. Seed: article 1 "Heimsieg zum Rückrundenauftakt" (Fußball, 12 views,
// comments 1 "Super Spiel :) (y)" by Maria Mitglied and 2 "Weiter so!"), event 1 "Sommerfest am
// Sportplatz" (Fußball's calendar 101).
public class ReadingJobTests
{
    const string Article = "Heimsieg zum Rückrundenauftakt", Event = "Sommerfest am Sportplatz";

    // The title bar buttons switch the lists; pull to refresh reloads the list on screen.
    [Fact]
    public void TitleBarSwitchesListsAndRefreshReloadsThem()
    {
        using var phone = new TestPhone();
        using var site = new HttpClient { BaseAddress = new System.Uri(phone.Site.BaseUrl) }; // keeps the session cookie

        string events = phone.Do("tap ButtonShowEvents");
        Assert.DoesNotContain("TABS", events);
        Assert.Contains("ListView#EventList 4 rows", events);
        site.PostAsync("plugins/services/joomla/helpers/dpevents.php?action=deleteevent", new FormUrlEncodedContent(new Dictionary<string, string>
            { ["id"] = "1", ["admintoken"] = AdminService.ADMINTOKEN })).Result.EnsureSuccessStatusCode();
        events = phone.Do("refresh");
        Assert.Contains("ListView#EventList 3 rows", events);
        Assert.DoesNotContain(Event, events);

        string articles = phone.Do("tap ButtonShowArticles");
        Assert.Contains("TABS [Alle] |", articles);
        Assert.Contains("ListView#all 6 rows", articles);
        Assert.Contains("\"status\":\"200\"", site.GetStringAsync("api/v1/index.php/user/login/admin.ski/ski123").Result);
        site.PostAsync("api/v1/index.php/content/create/custom?basic_auth=true", new FormUrlEncodedContent(new Dictionary<string, string>
            { ["catid"] = "18", ["title"] = "Neuschnee am Wochenende", ["introtext"] = "<p>Die Lifte laufen.</p>", ["state"] = "1", ["featured"] = "1" }))
            .Result.EnsureSuccessStatusCode();
        articles = phone.Do("refresh");
        Assert.Contains("ListView#all 7 rows", articles);
        Assert.Contains("| Neuschnee am Wochenende |", articles);
    }

    // An article's details with comments and emoji pictures; views count; open; share; with the
    // site gone it still opens.
    [Fact]
    public void ReadAnArticle()
    {
        using var phone = new TestPhone();
        string uri = phone.Site.BaseUrl + "?option=com_content&view=article&id=1";

        string page = phone.Do("select all 0");
        Assert.Contains("TITLE " + Article, page);
        Assert.Contains("WEB Die Erste gewinnt 3:1 gegen den FC Nachbarort & bleibt Tabellenführer.", page);
        Assert.Contains("WEB Aufrufe: 13", page);
        Assert.Contains("WEB Maria Mitglied, 03.03.2024\nWEB Super Spiel [img:c95ab.gif] [img:e6eeb.gif]\n", page);
        Assert.Contains("WEB Weiter so!", page);
        Assert.Contains("OPENED " + uri + "\n", phone.Do("tap \"Zum Artikel\""));
        Assert.Contains("SHARED Neuer Beitrag: " + Article + ": " + uri + "\n", phone.Do("tap ButtonShare"));

        phone.Do("back");
        Assert.Contains("WEB Aufrufe: 14", phone.Do("select all 0"));

        phone.Site.Dispose();
        phone.Do("back");
        Assert.Contains("TITLE " + Article, phone.Do("select all 0"));
    }

    // A logged-in member (a password with a slash and a hash) comments, and the text shows as written;
    // an empty comment and a second one within 10 minutes are refused.
    [Fact]
    public void WriteAComment()
    {
        using var phone = new TestPhone();
        phone.LogIn("mitglied", "mitglied/123#");
        Assert.Contains("Editor#InputComment", phone.Do("select all 0"));

        Assert.Contains("ALERT Hinweis: Bitte geben Sie einen Kommentar ein.", phone.Do("tap Senden"));
        phone.Do("accept");

        phone.Do("type InputComment Bin beim nächsten Heimspiel dabei, Treffpunkt <Vereinsheim>");
        Assert.Matches(@"WEB Maria Mitglied, \d\d\.\d\d\.\d{4}\nWEB Bin beim nächsten Heimspiel dabei, Treffpunkt <Vereinsheim>\n", phone.Do("tap Senden"));

        phone.Do("type InputComment Noch ein Kommentar");
        Assert.Contains("ALERT Fehler: Zwischen zwei Kommentaren müssen mindestens 10 Minuten liegen.", phone.Do("tap Senden"));
        Assert.DoesNotContain("WEB Noch ein Kommentar", phone.Do("accept"));
    }

    // Only an admin of the article's department sees delete links; following one deletes the comment;
    // with the site gone, deleting or writing a comment says so.
    [Fact]
    public void DeleteACommentAsDepartmentAdmin()
    {
        using var phone = new TestPhone();
        phone.LogIn("admin.ski", "ski123");
        Assert.DoesNotContain("deletecomment", phone.Do("select all 0"));
        phone.Do("back");

        phone.LogIn("admin.fussball", "fussball123");
        Assert.Contains("WEB Super Spiel [img:c95ab.gif] [img:e6eeb.gif] [link: app1://deletecomment/1 Löschen]", phone.Do("select all 0"));
        string page = phone.Do("link app1://deletecomment/1");
        Assert.DoesNotContain("Super Spiel", page);
        Assert.Contains("WEB Weiter so! [link: app1://deletecomment/2 Löschen]", page);

        phone.Site.Dispose();
        Assert.Contains("ALERT Fehler: Kommentar löschen: ", phone.Do("link app1://deletecomment/2"));
        phone.Do("accept");
        phone.Do("type InputComment Danke");
        Assert.Contains("ALERT Fehler: Kommentar-Upload: ", phone.Do("tap Senden"));
    }

    // An admin of the department deletes an article after the confirm alert; cancel keeps it.
    [Fact]
    public void DeleteAnArticleAsDepartmentAdmin()
    {
        using var phone = new TestPhone();
        phone.LogIn("admin.fussball", "fussball123");
        phone.Do("select all 0");
        Assert.Contains("ALERT Artikel löschen: Sind Sie sicher, dass Sie diesen Artikel löschen möchten? [JETZT LÖSCHEN] [ABBRECHEN]", phone.Do("tap Löschen"));
        Assert.Contains("TITLE " + Article, phone.Do("cancel"));
        phone.Do("back");
        Assert.Contains("ROW 0: Fußball | " + Article, phone.Do("refresh"));

        phone.Do("select all 0");
        Assert.Contains("ALERT Artikel löschen", phone.Do("tap Löschen"));
        string list = phone.Do("accept");
        Assert.Contains("ListView#all 5 rows", list);
        Assert.DoesNotContain(Article, list);
        Assert.Contains("ListView#fussball 0 rows", phone.Do("tab Fußball"));
    }

    // An event's date, time and location; open it on the site; share it.
    [Fact]
    public void ReadAnEvent()
    {
        using var phone = new TestPhone();
        string uri = phone.Site.BaseUrl + "index.php/?option=com_dpcalendar&view=event&id=1";
        phone.Do("tap ButtonShowEvents");

        string page = phone.Do("select EventList 0");
        Assert.Contains("TITLE " + Event, page);
        Assert.Contains("WEB Sa, 15.06.2030, 14:00 Uhr - 18:30 Uhr\nWEB Sportplatz\n", page);
        Assert.Contains("OPENED " + uri + "\n", phone.Do("tap \"Zum Termin\""));
        Assert.Contains("SHARED Neuer Termin: " + Event + ": " + uri + "\n", phone.Do("tap ButtonShare"));
    }

    // An admin of the event's calendar deletes it after the confirm alert.
    [Fact]
    public void DeleteAnEventAsCalendarAdmin()
    {
        using var phone = new TestPhone();
        phone.LogIn("admin.fussball", "fussball123");
        phone.Do("tap ButtonShowEvents");
        phone.Do("select EventList 0");
        Assert.Contains("ALERT Termin löschen: Sind Sie sicher, dass Sie diesen Termin löschen möchten?", phone.Do("tap Löschen"));
        string list = phone.Do("accept");
        Assert.Contains("ListView#EventList 3 rows", list);
        Assert.DoesNotContain(Event, list);
    }
}
