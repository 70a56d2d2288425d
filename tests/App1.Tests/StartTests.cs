using Xunit;

namespace App1.Tests;

// The app starts with the site's featured articles in their department tabs and the
// events in the events state, sorted by start.
public class StartTests
{
    [Fact]
    public void StartShowsArticlesByDepartmentAndEventsByStart()
    {
        using var phone = new TestPhone();
        Assert.Contains("TABS [Alle] | Hauptverein | Fußball | Ski | Fitness | Bike | Stockschützen", phone.Screen);
        Assert.Contains("ListView#all 6 rows", phone.Screen);
        Assert.DoesNotContain("Trainingszeiten", phone.Screen); // article 7 is not featured

        foreach (var (tab, list, title) in new[] { ("Hauptverein", "hauptverein", "Jahreshauptversammlung"), ("Fußball", "fussball", "Heimsieg zum Rückrundenauftakt"),
            ("Ski", "ski", "Skikurs für Kinder"), ("Fitness", "fitness", "Neuer Fitnesskurs"), ("Bike", "bike", "Radausfahrt zum See"), ("Stockschützen", "stockschuetzen", "Stockschützen Vereinsmeister") })
        {
            string screen = phone.Do("tab " + tab);
            Assert.Contains("ListView#" + list + " 1 rows", screen);
            Assert.Contains("ROW 0: " + tab + " | " + title, screen);
        }

        string events = phone.Do("tap ButtonShowEvents");
        Assert.DoesNotContain("TABS", events);
        Assert.Matches("ROW 0: Sommerfest[^\n]*\nROW 1: Skiwochenende[^\n]*\nROW 2: Vereinsausflug[^\n]*\nROW 3: Fitness-Camp", events);
    }
}
