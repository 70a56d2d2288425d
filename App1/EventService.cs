/*
 * Downloads event and location lists as JSON from paths under AppConfig.BASE_URL and hands them to
 * subscribers through static delegate fields. Events are enriched first: parsed dates, German date
 * text, image URLs routed through a resizing script, a category color and an HTML detail page
 * stored in description. Callers set EventsUpdated, LocationsLoaded and EventsUpdateError before
 * calling LoadEvents or LoadLocations, because the tasks return no data and results arrive only
 * through those delegates. Both loads share one static HttpClient and report every caught
 * exception's message to EventsUpdateError.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using Xamarin.Forms.Internals;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace App1
{
    class EventService
    {
        public delegate void EventsUpdateErrorHandler(string msg);
        /// <summary>
        /// Public delegate fields, so assigning with = replaces any earlier handler; invocations
        /// use ?. and a null field means nobody is told.
        /// </summary>
        public static EventsUpdateErrorHandler EventsUpdateError;

        public delegate void EventsUpdatedHandler(List<EventDataItem> results);
        public static EventsUpdatedHandler EventsUpdated;

        public delegate void LocationsLoadedHandler(List<LocationsDataItem> results);
        public static LocationsLoadedHandler LocationsLoaded;

        /// <summary>
        /// Appended straight to AppConfig.BASE_URL, so BASE_URL needs its trailing separator for
        /// the URI to be valid.
        /// </summary>
        private const string JSON_QUERY_EVENTS = "plugins/services/joomla/helpers/dpevents.php?action=getevents";
        private const string JSON_QUERY_LOCATIONS = "plugins/services/joomla/helpers/dpevents.php?action=getlocations";
        /// <summary>
        /// The dir parameter receives a full absolute URL appended as is; thumbnails are requested
        /// 300 wide, content images 600.
        /// </summary>
        private const string THUMBNAIL_IMAGE_PHP = "get_resized_image.php?width=300&dir=";
        private const string CONTENT_IMAGE_PHP = "get_resized_image.php?width=600&dir=";
        /// <summary>
        /// Indexed by (int)DayOfWeek, where Sunday is 0, so the list starts with Sunday's
        /// abbreviation.
        /// </summary>
        private static readonly string[] WeekDays = { "So", "Mo", "Di", "Mi", "Do", "Fr", "Sa" };

        private static HttpClient HttpClient = new HttpClient();

        public static void Init()
        {
        }

        public async static System.Threading.Tasks.Task LoadEvents()
        {
            // Offline returns silently: no delegate fires, so subscribers get neither data nor an
            // error.
            if (!ConnectivityManager.IsConnected)
            {
                Console.WriteLine("Events update nicht möglich. Keine Internetverbindung.");
                return;
            }

            var uri = new Uri(AppConfig.BASE_URL + JSON_QUERY_EVENTS);
            Console.WriteLine("Loading: " + uri);

            try
            {
                var response = await HttpClient.GetStringAsync(uri);
                var settings = new Newtonsoft.Json.JsonSerializerSettings
                {
                    NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore, // ignore null value (do not initialize them)
                    MissingMemberHandling = Newtonsoft.Json.MissingMemberHandling.Ignore // ignore not existent fields in deserialization
                };
                Console.WriteLine("Event Result: " + response);
                // An empty JSON array gives an empty list that still reaches EventsUpdated; a JSON
                // null body gives a null list, the loop throws, and the message goes to
                // EventsUpdateError.
                var result = Newtonsoft.Json.JsonConvert.DeserializeObject<List<EventDataItem>>(response, settings);

                foreach (EventDataItem eventData in result)
                {
                    Console.WriteLine("Event data: " + eventData.title);

                    eventData.backgroundcolor = Xamarin.Forms.Color.White;

                    // Any start or end value not exactly in the yyyy-MM-dd HH:mm:ss shape throws,
                    // which aborts the whole batch, so no event is delivered.
                    eventData.DateStart = ConvertToDate(eventData.start_date);
                    eventData.DateEnd = ConvertToDate(eventData.end_date);
                    // Start text always carries the full date; end text drops the date when both
                    // fall on one calendar day, e.g. a same-day 16:30 end becomes " - 16:30 Uhr".
                    eventData.DateStartReadable = FormatDate(eventData.DateStart, AllDay(eventData), false);
                    eventData.DateEndReadable = FormatDate(eventData.DateEnd, AllDay(eventData), SameDay(eventData));

                    // images holds a second JSON document as a string, parsed separately from the
                    // outer list.
                    eventData.images_deserialized = Newtonsoft.Json.JsonConvert.DeserializeObject<EventDataImage>(eventData.images);
                    // Each empty image field is filled from the other; when both are empty they
                    // stay empty and the URLs below point at BASE_URL itself.
                    if (string.IsNullOrEmpty(eventData.images_deserialized.image_full))
                    {
                        eventData.images_deserialized.image_full = eventData.images_deserialized.image_intro;
                    }
                    else if(string.IsNullOrEmpty(eventData.images_deserialized.image_intro))
                    {
                        eventData.images_deserialized.image_intro = eventData.images_deserialized.image_full;
                    }

                    // With BASE_URL B and intro path images/a.jpg, ThumbUrl becomes B +
                    // get_resized_image.php?width=300&dir= + B + images/a.jpg.
                    var thumb_url_path = AppConfig.BASE_URL + eventData.images_deserialized.image_intro;
                    eventData.ThumbUrl = AppConfig.BASE_URL + THUMBNAIL_IMAGE_PHP + thumb_url_path;
                    var content_url_path = AppConfig.BASE_URL + eventData.images_deserialized.image_full;
                    eventData.ImageUrl = AppConfig.BASE_URL + CONTENT_IMAGE_PHP + content_url_path;

                   eventData.CategoryColor = UserListModel.GetGroupColorFromCalendarId(eventData.catid);

                    string htmlString = "";

                    // The image div fills the upper half; ImageUrl goes through EncodeCssUrl
                    // because it sits inside a CSS string inside a single-quoted attribute, and
                    // the title is HTML-encoded.
                    htmlString += "<div style='width:100%; height:50%; background: url(\"" + EncodeCssUrl(eventData.ImageUrl) + "\"); background-repeat: no-repeat; background-size: contain; background-position:center center; background-color:#e9e9e9;'></div>";
                    // This div stays open through the time block and description and is closed
                    // after them.
                    htmlString += "<div style='margin: 10px 8px; font-size:10pt; font-family:sans-serif;'>";
                    htmlString += "<p style='font-size:16px; color:#222222; font-weight:bold;'>" + WebUtility.HtmlEncode(eventData.title) + "</p>";

                    htmlString += CreateTimeAndLocation(eventData);

                    // The server's description loses its HTML via Util.StripHtml and is
                    // overwritten by header plus text, so the original is no longer kept on the
                    // item.
                    eventData.description = htmlString+ Util.StripHtml(eventData.description);
                    
                    eventData.description += "</div>";
                }

                // Sits inside the try, so an exception thrown by a subscriber is also caught and
                // reported through EventsUpdateError.
                EventsUpdated?.Invoke(result);
            }
            catch (Exception ex)
            {
                EventsUpdateError?.Invoke(ex.Message);
            }
        }

        /// <summary>
        /// Builds two green blocks side by side: labels on the left, values on the right, and each
        /// label line must match a value line. Same day gives "Am" plus one value line; otherwise
        /// "Von:" and "Bis:" take the start and end lines, and "Wo:" is added only for a non-empty
        /// location.
        /// </summary>
        private static string CreateTimeAndLocation(EventDataItem data)
        {
            string headColor = "#009438";
            string time_and_location = "<div style='float:left; margin-left:-3px; padding:5px 10px 5px 5px; font-size:14px; color:#fff; background-color:" + headColor + ";'>";

            if (SameDay(data))
            {
                time_and_location += "Am";
            }
            else
            {
                time_and_location += "Von:";
                time_and_location += "</br>Bis:";
            }

            if (data.location != null && data.location.Length > 0)
            {
                time_and_location += "</br>Wo:";
            }
            time_and_location += "</div>";

            time_and_location += "<div style='display:inline-block; margin-left:-3px; padding:5px 10px 5px 5px; font-size:14px; color:#fff; background-color:" + headColor + ";'>" + data.DateStartReadable;

            if (SameDay(data))
            {
                // A same-day all-day event has an empty DateEndReadable, since FormatDate with
                // allDay and useOnlyTime both true returns "", so " - Ganztägig" fills that gap.
                if (AllDay(data))
                {
                    time_and_location += " - Ganztägig";
                }
                else
                {
                    time_and_location += data.DateEndReadable;
                }
            }
            else
            {
                // For multi-day events DateEndReadable holds a full date, with time unless
                // all-day.
                time_and_location += "</br>" + data.DateEndReadable;
                if (AllDay(data))
                {
                    time_and_location += " - Ganztägig";
                }
            }

            if (data.location != null && data.location.Length > 0)
            {
                time_and_location += "</br>" + WebUtility.HtmlEncode(data.location);
            }

            time_and_location += "</div>";

            return time_and_location;
        }

        /// <summary>
        /// Percent-escapes backslash, double quote, newline and carriage return so they cannot
        /// close the url("...") string or break the line, then HTML-encodes so quotes cannot close
        /// the style attribute; null gives an empty string.
        /// </summary>
        private static string EncodeCssUrl(string url)
        {
            if (url == null)
            {
                return "";
            }
            return WebUtility.HtmlEncode(url.Replace("\\", "%5C").Replace("\"", "%22").Replace("\n", "%0A").Replace("\r", "%0D"));
        }

        /// <summary>
        /// Only calendar dates are compared, so an event ending at 00:00 the next day counts as
        /// multi-day.
        /// </summary>
        private static bool SameDay(EventDataItem data)
        {
            // return true if start and end date are the same
            return data.DateStart.Date == data.DateEnd.Date;
        }

        private static bool AllDay(EventDataItem data)
        {
            // Only the exact string "1" means all-day; null, "0" or "true" all count as timed.
            return data.all_day == "1";
        }

        /// <summary>
        /// Returns the date part unless useOnlyTime, then the time part unless allDay; time follows
        /// ", " after a date or " - " alone, and with both flags true the result is empty. Hour 9,
        /// minute 5 gives "09:05 Uhr" through the manual zero padding.
        /// </summary>
        private static string FormatDate(DateTime dt, bool allDay, bool useOnlyTime)
        {
            string date = "";

            if (!useOnlyTime)
            {
                string day = dt.Day.ToString();
                if (day.Length == 1)
                {
                    day = "0" + day;
                }

                string month = dt.Month.ToString();
                if (month.Length == 1)
                {
                    month = "0" + month;
                }

                date += WeekDays[(int)dt.DayOfWeek] + ", " + day + "." + month + "." + dt.Year.ToString();
            }
            if (!allDay)
            {
                string hour = dt.Hour.ToString();
                if (hour.Length == 1)
                {
                    hour = "0" + hour;
                }

                string minute = dt.Minute.ToString();
                if (minute.Length == 1)
                {
                    minute = "0" + minute;
                }

                date += (useOnlyTime ? " - " : ", ") + hour + ":" + minute + " Uhr";
            }

            return date;
        }

        private static DateTime ConvertToDate(string yyyymmddhhmmss)
        {
            // Invariant culture and 24-hour HH; the result has unspecified Kind and no time zone
            // conversion, and null or a malformed string throws.
            return DateTime.ParseExact(yyyymmddhhmmss, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Has no connectivity check and no post-processing; its failures share EventsUpdateError
        /// with LoadEvents, so a handler cannot tell which load failed.
        /// </summary>
        public async static System.Threading.Tasks.Task LoadLocations()
        {

            var uri = new Uri(AppConfig.BASE_URL + JSON_QUERY_LOCATIONS);     
            Console.WriteLine("Loading: " + uri);

            try
            {
                var response = await HttpClient.GetStringAsync(uri);
                var settings = new Newtonsoft.Json.JsonSerializerSettings
                {
                    NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore, // ignore null value (do not initialize them)
                    MissingMemberHandling = Newtonsoft.Json.MissingMemberHandling.Ignore // ignore not existent fields in deserialization
                };
                Console.WriteLine("Event Result: " + response);
                var result = Newtonsoft.Json.JsonConvert.DeserializeObject<List<LocationsDataItem>>(response, settings);

                LocationsLoaded?.Invoke(result);
            }
            catch (Exception ex)
            {
                EventsUpdateError?.Invoke(ex.Message);
            }            
        }


    }

    /// <summary>
    /// Deserialization target whose snake_case properties mirror the server JSON; DateStart,
    /// DateEnd, the readable dates, the URLs, the colors and images_deserialized are set by
    /// LoadEvents after parsing.
    /// </summary>
    public class EventDataItem
    {
        public string id
        {
            get;
            set;
        }
        public int catid
        {
            get;
            set;
        }
        public string category_name
        {
            get;
            set;
        }
        public string title
        {
            get;
            set;
        }
        public string created_by
        {
            get;
            set;
        }
        public string modified
        {
            get;
            set;
        }
        public string description
        {
            get;
            set;
        }
        public string alias
        {
            get;
            set;
        }
        public string start_date
        {
            get;
            set;
        }
        public string end_date
        {
            get;
            set;
        }
        public string images
        {
            get;
            set;
        }
        public EventDataImage images_deserialized
        {
            get;
            set;
        }
        public string color
        {
            get;
            set;
        }
        public string location
        {
            get;
            set;
        }
        public string all_day
        {
            get;
            set;
        }

        public string ThumbUrl
        {
            get;
            set;
        }
        public string ImageUrl
        {
            get;
            set;
        }
        public DateTime DateStart
        {
            get;
            set;
        }
        public DateTime DateEnd
        {
            get;
            set;
        }
        public string DateStartReadable
        {
            get;
            set;
        }
        public string DateEndReadable
        {
            get;
            set;
        }
        public Color CategoryColor
        {
            get;
            set;
        }

        public string local_image_path
        {
            get;
            set;
        }
        public string upload_image_name
        {
            get;
            set;
        }
        public string resources_image_name
        {
            get;
            set;
        }
        public Xamarin.Forms.Color backgroundcolor
        {
            get;
            set;
        }
        public bool isloading
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Filled only by deserialization and passed to LocationsLoaded unchanged.
    /// </summary>
    public class LocationsDataItem
    {
        public string id
        {
            get;
            set;
        }
        public string title
        {
            get;
            set;
        }
        public string city
        {
            get;
            set;
        }
        public string street
        {
            get;
            set;
        }
        public string number
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Parsed from an event's images string; LoadEvents copies one path into the other when one is
    /// empty.
    /// </summary>
    public class EventDataImage
    {
        public string image_intro
        {
            get;
            set;
        }
        public string image_full
        {
            get;
            set;
        }
    }
}
