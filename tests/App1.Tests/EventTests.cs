using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace App1.Tests;

// EventService.LoadEvents prepares the site's events (seed "1" same day, "2" several days,
// "3" all day, "5" all day over several days, "4" over); EventItemModel keeps them by start.
public class EventTests : ServiceTest
{
    public EventTests(TestSite site) : base(site) { }

    static async Task<EventDataItem> Event(string id) => (await Events()).Single(e => e.id == id);

    [Fact]
    public async Task DatesAreParsedAndMadeReadable()
    {
        var (sameDay, severalDays, allDay) = (await Event("1"), await Event("2"), await Event("3"));

        Assert.Equal((new DateTime(2030, 6, 15, 14, 0, 0), new DateTime(2030, 6, 15, 18, 30, 0)), (sameDay.DateStart, sameDay.DateEnd));
        Assert.Equal(("Sa, 15.06.2030, 14:00 Uhr", " - 18:30 Uhr"), (sameDay.DateStartReadable, sameDay.DateEndReadable));
        Assert.Equal(("Fr, 10.01.2031, 08:00 Uhr", "So, 12.01.2031, 17:00 Uhr"), (severalDays.DateStartReadable, severalDays.DateEndReadable));
        Assert.Equal(("Sa, 18.09.2032", ""), (allDay.DateStartReadable, allDay.DateEndReadable));
    }

    [Fact]
    public async Task SameDayDescriptionSaysAmWithBothTimesAndLocation()
    {
        string html = (await Event("1")).description;

        Assert.Contains(">Am</br>Wo:</div>", html);
        Assert.Contains(">Sa, 15.06.2030, 14:00 Uhr - 18:30 Uhr</br>Sportplatz</div>", html);
        Assert.EndsWith("Grillen & Spiele für alle.</div>", html);
    }

    [Fact]
    public async Task SeveralDaysDescriptionSaysVonAndBis()
    {
        string html = (await Event("2")).description;

        Assert.Contains(">Von:</br>Bis:</br>Wo:</div>", html);
        Assert.Contains(">Fr, 10.01.2031, 08:00 Uhr</br>So, 12.01.2031, 17:00 Uhr</br>Skih&#252;tte Almblick</div>", html);
    }

    [Fact]
    public async Task AllDayDescriptionSaysGanztaegig()
    {
        string oneDay = (await Event("3")).description, days = (await Event("5")).description; // 5 has no location

        Assert.Contains(">Am</br>Wo:</div>", oneDay);
        Assert.Contains(">Sa, 18.09.2032 - Ganztägig</br>Vereinsheim</div>", oneDay);
        Assert.Contains(">Von:</br>Bis:</div>", days);
        Assert.Contains(">Fr, 01.07.2033</br>So, 03.07.2033 - Ganztägig</div>", days);
    }

    [Fact]
    public async Task NewEventsAreSortedInByStart()
    {
        var model = new EventItemModel();
        await model.LoadItems();
        Assert.Equal(new[] { "1", "2", "3", "5" }, model.EventCollection.Select(e => e.id)); // placeholder gone
        foreach (string start in new[] { "2031-06-01 10:00:00", "2029-01-01 10:00:00" })
            await ChangeSite(HttpMethod.Post, "plugins/services/joomla/helpers/dpevents.php?action=putevent", new Dictionary<string, string>
                { ["catid"] = "101", ["title"] = start, ["start_date"] = start, ["end_date"] = start, ["admintoken"] = AdminService.ADMINTOKEN });

        await model.LoadItems();

        Assert.Equal(new[] { "2029-01-01 10:00:00", "Sommerfest am Sportplatz", "Skiwochenende", "2031-06-01 10:00:00", "Vereinsausflug", "Fitness-Camp" },
            model.EventCollection.Select(e => e.title));
    }
}
