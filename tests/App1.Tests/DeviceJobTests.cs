using System;
using System.Collections.Generic;
using System.Net.Http;
using Xunit;

namespace App1.Tests;

// The device jobs through the phone: pushes, tapping a background push, offline and back.
public class DeviceJobTests
{
    // A push while the app runs shows a notification and an alert that opens its event, and so does
    // tapping the notification; a push without data opens nothing; a push that arrives as the app
    // starts opens its article at once; switched off, pushes show nothing.
    [Fact]
    public void PushWhileRunningAtStartAndSwitchedOff()
    {
        using (var started = new TestPhone("push", "Article", "1", "Neu", "Ein Artikel"))
        {
            Assert.Contains("TITLE Heimsieg zum Rückrundenauftakt", started.Screen);
            Assert.DoesNotContain("ALERT", started.Screen);
        }

        using var phone = new TestPhone();
        System.Threading.Thread.Sleep(1500); // past the app's first second, in which a push opens at once
        string push = phone.Do("push Event 2 Termin Skiwochenende kommt");
        Assert.Contains("NOTIFICATION Termin: Skiwochenende kommt", push);
        Assert.Contains("ALERT Termin: Skiwochenende kommt [Anzeigen] [Abbrechen]", push);
        Assert.Contains("TITLE Skiwochenende", phone.Do("accept"));
        phone.Do("back");
        Assert.Contains("TITLE Skiwochenende", phone.Do("notification"));
        phone.Do("back");
        Assert.Contains("NOTIFICATION Vorstand: Sitzung am Freitag", phone.Do("message Vorstand Sitzung am Freitag"));
        Assert.Contains("ListView#EventList", phone.Do("accept")); // the list stays

        phone.Do("tap ButtonShowSettings");
        Assert.Contains("Switch#SwitchNotifications off", phone.Do("toggle SwitchNotifications"));
        phone.Do("back");
        string silent = phone.Do("push Article 1 Neu Ein Artikel");
        Assert.DoesNotContain("NOTIFICATION Neu", silent);
        Assert.DoesNotContain("ALERT", silent);
    }

    // Tapping a push shown while the app was in the background opens its event.
    [Fact]
    public void TappingABackgroundPushOpensItsEvent()
    {
        using var phone = new TestPhone();
        Assert.Contains("BACKGROUND", phone.Do("sleep"));
        string opened = phone.Do("open Event 1");
        Assert.DoesNotContain("BACKGROUND", opened);
        Assert.DoesNotContain("ALERT", opened);
        Assert.Contains("TITLE Sommerfest am Sportplatz", opened);
    }

    // Offline a refresh shows the connection alert and loads nothing; back online both lists
    // reload; coming back to the app reloads them.
    [Fact]
    public void OfflineNothingLoadsOnlineAndResumeReload()
    {
        using var phone = new TestPhone();
        phone.Do("offline");
        AddOnSite(phone.Site, "Offline geschrieben");
        AddEventOnSite(phone.Site, "Offline geplant");
        string refreshed = phone.Do("refresh");
        Assert.Contains("ALERT Verbindungsproblem: Bitte prüfen Sie Ihre Internetverbindung.", refreshed);
        Assert.DoesNotContain("Offline geschrieben", refreshed);
        phone.Do("accept");
        Assert.Contains("ALERT Verbindungsproblem", phone.Do("tap ButtonShowEvents"));
        Assert.DoesNotContain("Offline geplant", phone.Do("accept"));

        Assert.Contains("Offline geplant", phone.Do("online"));
        phone.Do("offline"); // switching back does not load, so the articles shown are those loaded online
        phone.Do("tap ButtonShowArticles");
        Assert.Contains("Offline geschrieben", phone.Do("accept"));
        phone.Do("online");

        AddOnSite(phone.Site, "Im Hintergrund geschrieben");
        phone.Do("sleep");
        Assert.Contains("Im Hintergrund geschrieben", phone.Do("resume"));
    }

    // A featured Fußball article, created on the site by its admin.
    static void AddOnSite(TestSite site, string title)
    {
        using var http = new HttpClient { BaseAddress = new Uri(site.BaseUrl) };
        http.GetStringAsync("api/v1/index.php/user/login/admin.fussball/fussball123").Wait();
        Post(http, "api/v1/index.php/content/create/custom?basic_auth=true", "catid", "17", "title", title,
            "introtext", "Vom Site.", "publish_up", DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm:ss"), "featured", "1");
    }

    static void AddEventOnSite(TestSite site, string title)
    {
        using var http = new HttpClient { BaseAddress = new Uri(site.BaseUrl) };
        Post(http, "plugins/services/joomla/helpers/dpevents.php?action=putevent", "catid", "101", "location_id", "1",
            "title", title, "start_date", "2030-01-01 10:00:00", "end_date", "2030-01-01 12:00:00", "admintoken", "ADMIN_TOKEN_PLACEHOLDER");
    }

    static void Post(HttpClient http, string path, params string[] fields)
    {
        var form = new List<KeyValuePair<string, string>>();
        for (int i = 0; i < fields.Length; i += 2) form.Add(new(fields[i], fields[i + 1]));
        http.PostAsync(path, new FormUrlEncodedContent(form)).Result.EnsureSuccessStatusCode();
    }
}
