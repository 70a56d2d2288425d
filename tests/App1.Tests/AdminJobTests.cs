using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace App1.Tests;

// The admin jobs through the phone: logging in and out, adding an article, adding an event.
public class AdminJobTests
{
    // Empty fields do nothing, a wrong password gives the alert and the form again, the right one
    // logs in; the add button follows the admin group and goes away on logout.
    [Fact]
    public void LoginLogoutAndTheAddButtonFollowsTheAdminGroup()
    {
        using var phone = new TestPhone();
        Assert.DoesNotContain("ButtonAddArticle", phone.Screen);
        phone.Do("tap ButtonShowSettings");
        Assert.Contains("Entry#InputUsername \"\"", phone.Do("tap ButtonLogin"));
        string empty = phone.Do("tap Anmelden");
        Assert.Contains("TITLE Anmelden", empty);
        Assert.DoesNotContain("ALERT", empty);

        phone.Do("type InputUsername admin.fussball");
        phone.Do("type InputPassword falsch");
        Assert.Contains("ALERT Anmelden nicht möglich: Bitte prüfen Sie Ihre Angaben. [OK]", phone.Do("tap Anmelden"));
        string form = phone.Do("accept");
        Assert.Contains("Entry#InputUsername \"admin.fussball\"", form);
        Assert.Contains("Button \"Anmelden\"", form);

        phone.Do("type InputPassword fussball123");
        string settings = phone.Do("tap Anmelden");
        Assert.Contains("ALERT Anmeldung erfolgreich!", settings);
        Assert.Contains("TITLE Einstellungen", settings);
        Assert.Contains("Button#ButtonLogout \"Abmelden\"", settings);
        phone.Do("accept");
        Assert.Contains("TITLEVIEW ImageButton#ButtonAddArticle", phone.Do("back"));

        phone.Do("tap ButtonShowSettings");
        Assert.Contains("Button#ButtonLogin \"Anmelden\"", phone.Do("tap ButtonLogout"));
        Assert.DoesNotContain("ButtonAddArticle", phone.Do("back"));

        phone.LogIn("mitglied", "mitglied/123#"); // a member of no admin group
        Assert.DoesNotContain("ButtonAddArticle", phone.Screen);
    }

    // The action choice, empty title or text refused, a camera photo, a library photo and the
    // template picture; photos go over SFTP to the upload folder; the new articles show in their lists;
    // the site's MaxArticlesPerDay (3) refuses a fourth today.
    [Fact]
    public void AddArticlesWithPhotosUpToTheDailyLimit()
    {
        using var phone = new TestPhone();
        phone.LogIn("admin.fussball", "fussball123");
        string choice = phone.Do("tap ButtonAddArticle");
        Assert.Contains("TITLE Auswahl", choice);
        Assert.Contains("Button#ButtonAddEvent \"Termin hinzufügen\"", choice);
        Assert.Contains("Image#ChosenImage [template_fussball.jpg]", phone.Do("tap Artikel hinzufügen"));

        phone.Do("type InputTitle Kabine renoviert");
        Assert.Contains("ALERT Hinweis: Bitte füllen Sie alle Textfelder aus.", phone.Do("tap Erstellen")); // no text
        phone.Do("accept");
        phone.Do("type InputText Frisch gestrichen.");
        Assert.Contains("Image#ChosenImage [stream]", phone.Do("tap iconCamera.png"));
        string lists = phone.Do("tap Erstellen");
        Assert.Contains("ListView#all 7 rows", lists);
        Assert.Contains("ROW 0: Fußball | Kabine renoviert | Frisch gestrichen. | Franz Fuchs", lists);
        Assert.Contains("Kabine renoviert", phone.Do("tab Fußball"));
        AssertPhotoUploaded(phone.Do("select fussball 0"));
        phone.Do("back");

        phone.Do("tap ButtonAddArticle");
        phone.Do("tap Artikel hinzufügen");
        phone.Do("type InputText Aus dem Archiv.");
        Assert.Contains("ALERT Hinweis", phone.Do("tap Erstellen")); // no title
        phone.Do("accept");
        phone.Do("type InputTitle Altes Mannschaftsfoto");
        phone.Do("tap iconGallery.png");
        Assert.Contains("ROW 0: Fußball | Altes Mannschaftsfoto", phone.Do("tap Erstellen"));
        AssertPhotoUploaded(phone.Do("select fussball 0"));
        phone.Do("back");

        phone.Do("tap ButtonAddArticle");
        phone.Do("tap Artikel hinzufügen");
        phone.Do("type InputTitle Trainingslager");
        phone.Do("type InputText Im Sommer.");
        Assert.Contains("ROW 0: Fußball | Trainingslager", phone.Do("tap Erstellen"));
        Assert.Contains("[img:template_fussball.jpg]", phone.Do("select fussball 0"));
        phone.Do("back");

        phone.Do("tap ButtonAddArticle");
        Assert.Contains("ALERT Momentan nicht möglich: Sie können pro Tag maximal 3 Artikel erstellen.", phone.Do("tap Artikel hinzufügen"));
    }

    // The details page shows the uploaded photo, and the file is in the site's upload folder.
    static void AssertPhotoUploaded(string details)
    {
        var photo = Regex.Match(details, @"\[img:([-0-9.]+\.jpg)\]");
        Assert.True(photo.Success, details);
        Assert.True(File.Exists(Path.Combine(TestSite.Root, "images", "app_uploads", photo.Groups[1].Value)), photo.Value);
    }

    // The site's locations, start and end (the end moves after a later start), all day; the new
    // events show in EventList; three events today refuse a fourth, while articles are not counted.
    [Fact]
    public void AddEventsWithLocationTimesAndAllDayUpToTheDailyLimit()
    {
        using var phone = new TestPhone();
        phone.LogIn("admin.fussball", "fussball123");
        phone.Do("tap ButtonAddArticle");
        string page = phone.Do("tap Termin hinzufügen");
        Assert.Contains("TITLE Neuer Termin", page);
        Assert.Contains("Picker#PickerLocation selected=0 \"Sportplatz\" items: [0] Sportplatz | [1] Vereinsheim | [2] Skihütte Almblick", page);
        phone.Do("type InputTitle Jugendturnier");
        phone.Do("type InputText Alle Jahrgänge.");
        phone.Do("date DatePickerEventStart 2031-02-03");
        phone.Do("time TimePickerEventEnd 15:00");
        string moved = phone.Do("time TimePickerEventStart 16:30");
        Assert.Contains("TimePicker#TimePickerEventEnd 17:30", moved);
        Assert.Contains("DatePicker#DatePickerEventEnd 2031-02-03", moved);
        phone.Do("select PickerLocation 2");
        phone.Do("tap Erstellen");
        Assert.Contains("ROW 2: Jugendturnier | Mo, 03.02.2031, 16:30 Uhr |  - 17:30 Uhr | Skihütte Almblick", phone.Do("tap ButtonShowEvents"));

        phone.Do("tap ButtonAddArticle");
        phone.Do("tap Termin hinzufügen");
        phone.Do("type InputTitle Vereinsfeier");
        phone.Do("type InputText Den ganzen Tag.");
        phone.Do("date DatePickerEventStart 2030-07-04");
        string allDay = phone.Do("tap ButtonWholeDay");
        Assert.DoesNotContain("TimePicker", allDay);
        phone.Do("select PickerLocation 1");
        phone.Do("tap Erstellen");
        Assert.Contains("ROW 1: Vereinsfeier | Do, 04.07.2030 | Vereinsheim", phone.Do("tap ButtonShowEvents"));

        phone.Do("tap ButtonAddArticle");
        phone.Do("tap Termin hinzufügen");
        phone.Do("type InputTitle Saisonabschluss");
        phone.Do("type InputText Mit Grillen.");
        phone.Do("tap Erstellen");

        phone.Do("tap ButtonAddArticle");
        Assert.Contains("ALERT Momentan nicht möglich: Sie können pro Tag maximal 3 Termine erstellen.", phone.Do("tap Termin hinzufügen"));
        phone.Do("accept");
        Assert.Contains("TITLE Neuer Beitrag", phone.Do("tap Artikel hinzufügen"));
    }
}
