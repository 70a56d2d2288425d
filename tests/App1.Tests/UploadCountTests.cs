using System;
using App1;
using App1.Services;
using Xamarin.Essentials;
using Xunit;

namespace App1.Tests
{
    // The daily upload counts live in Preferences under the services' own keys.
    public class UploadCountTests
    {
        public UploadCountTests()
        {
            TestDevice.UseFreshDataFolder();
        }

        [Fact]
        public void ArticleCountStartsAgainOnANewDay()
        {
            Assert.Equal(0, ArticleUploadService.ArticlesUploadedToday);

            Preferences.Set("number_uploaded_articles_today", 2);
            Preferences.Set("last_uploaded_article_day", DateTime.Today);
            Assert.Equal(2, ArticleUploadService.ArticlesUploadedToday);

            Preferences.Set("last_uploaded_article_day", DateTime.Today.AddDays(-1));
            Assert.Equal(0, ArticleUploadService.ArticlesUploadedToday);
        }

        [Fact]
        public void EventCountStartsAgainOnANewDay()
        {
            Assert.Equal(0, EventUploadService.EventsUploadedToday);

            Preferences.Set("number_uploaded_events_today", 3);
            Preferences.Set("last_uploaded_event_datetime", DateTime.Today);
            Assert.Equal(3, EventUploadService.EventsUploadedToday);

            Preferences.Set("last_uploaded_event_datetime", DateTime.Today.AddDays(-1));
            Assert.Equal(0, EventUploadService.EventsUploadedToday);
        }
    }
}
