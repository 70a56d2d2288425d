/*
 * Publishes calendar events to a web backend and deletes them, with results reported only through
 * static delegates. Init must run first to supply the HttpClient that both posting methods share.
 * UploadNewEvent builds image JSON, may first push a local picture over SFTP, then posts the event
 * as a form. A successful post raises UploadComplete and raises a per-day counter kept in
 * Preferences. DeleteEvent posts an id and reports through EventDeleted.
 */
using System;
using System.Net.Http;
using Renci.SshNet;
using Xamarin.Essentials;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Net;
using Newtonsoft.Json;

namespace App1
{
    class EventUploadService
    {
        /// <summary>
        /// Both queries are appended to AppConfig.BASE_URL, and the action parameter selects create
        /// or delete on the same endpoint.
        /// </summary>
        private const string QUERY_CREATE = "plugins/services/joomla/helpers/dpevents.php?action=putevent";
        private const string QUERY_DELETE = "plugins/services/joomla/helpers/dpevents.php?action=deleteevent";
        private static string SFTP_HOST { get { return AppConfig.FTP_HOST; } }
        private const string ADMIN_TOKEN = "ADMIN_TOKEN_PLACEHOLDER";
        /// <summary>
        /// Assigned only in Init and null before that. A post without it throws inside the try
        /// blocks, so the error reaches UploadError or EventDeleted instead of escaping.
        /// </summary>
        private static HttpClient HttpClient;

        public delegate void UploadCompleteHandler();
        /// <summary>
        /// Raised only after the create request returns HTTP 200, and never when the image or event
        /// step fails.
        /// </summary>
        public static UploadCompleteHandler UploadComplete;
        public delegate void UploadErrorHandler(string message);
        public static UploadErrorHandler UploadError;
        
        /// <summary>
        /// Preferences keys for the daily upload count and the date that count was last written.
        /// </summary>
        const string KEY_UPLOADED_EVENTS_TODAY = "number_uploaded_events_today";
        const string KEY_LAST_UPLOADED_EVENT_DAY = "last_uploaded_event_datetime";

        public delegate void EventDeletedHandler(bool success, string message);
        public static EventDeletedHandler EventDeleted;

        public static void Init(HttpClient httpClientAuth)
        {
            HttpClient = httpClientAuth;            
        }
        
        public static async void UploadNewEvent(EventDataItem item)
        {
            await Task.Delay(200);
            EventDataImage img = new EventDataImage();
            string imagepath = "";
            bool uploadImage = false;
            // With no upload name, the image comes from the resource URL and no SFTP transfer
            // happens. Otherwise it points at the upload URL and the file must be sent first.
            // Either way, intro and full image share one path.
            if (String.IsNullOrEmpty(item.upload_image_name))
            {
                imagepath = AppConfig.IMAGE_RESOURCES_URL + item.resources_image_name;
                img.image_intro = imagepath;
                img.image_full = imagepath;                
            }
            else
            {
                imagepath = AppConfig.IMAGE_UPLOAD_URL + item.upload_image_name;
                img.image_intro = imagepath;
                img.image_full = imagepath;
                uploadImage = true;
            }                     
            // This JSON goes into the "images" form field, so the backend gets the same URL for
            // both image slots.
            string imgDataJSON = JsonConvert.SerializeObject(img);

            bool uploadEvent = true;

            if (uploadImage)
            {
                //Uploading file via SFTP
                try
                {
                    Console.WriteLine("FTP Upload: " + item.upload_image_name);
                    using (SftpClient client = new SftpClient(
                        new ConnectionInfo(SFTP_HOST, AppConfig.FTP_USERNAME,
                        new PasswordAuthenticationMethod(AppConfig.FTP_USERNAME, AppConfig.FTP_PASSWORD))))
                    {
                        //Connecting...
                        client.Connect();
                        //Change Working directory
                        client.ChangeDirectory(AppConfig.IMAGE_UPLOAD_URL);
                        //Reading
                        using (FileStream fs = File.OpenRead(item.local_image_path))
                        {
                            // The true argument lets an existing remote file with the same name be
                            // overwritten rather than failing the upload.
                            client.UploadFile(fs, item.upload_image_name, true);
                        }
                        client.Disconnect();
                    }
                }
                catch (Exception ex)
                {
                    // Any SFTP failure, whether connecting, changing directory or reading the
                    // local file, cancels the event post, so no event is created that refers to an
                    // image that never arrived.
                    uploadEvent = false;
                    if (UploadError != null)
                        UploadError("Bild-Upload: " + ex.Message);                    
                }
            }
            
            if (uploadEvent)
            {
                Console.WriteLine("Image uploaded. Uploading Event...");
                var values = new[]
                {
                    new KeyValuePair<string, string>("catid", item.catid.ToString()),
                    new KeyValuePair<string, string>("location_id", item.location),
                    new KeyValuePair<string, string>("title", item.title),
                    new KeyValuePair<string, string>("alias", WebUtility.UrlEncode(item.title)), //Spaces must be encoded with +
                    new KeyValuePair<string, string>("created_by", UserListModel.GetUserDetailsByUsername(AdminService.Username).id.ToString()),
                    new KeyValuePair<string, string>("description", "<p>" + WebUtility.HtmlEncode(item.description) + "</p>"),
                    new KeyValuePair<string, string>("all_day", item.all_day),
                    new KeyValuePair<string, string>("start_date", item.start_date),
                    new KeyValuePair<string, string>("end_date", item.end_date),
                    new KeyValuePair<string, string>("color", item.color),
                    new KeyValuePair<string, string>("images", imgDataJSON),
                    new KeyValuePair<string, string>("admintoken", ADMIN_TOKEN),

                };
                // FormUrlEncodedContent encodes every value for the body. The description has
                // already been HTML-escaped and wrapped in a paragraph tag.
                var content = new FormUrlEncodedContent(values);
                Uri uri = new Uri(AppConfig.BASE_URL + QUERY_CREATE);
                HttpResponseMessage response;
                string result;
                try
                {
                    // A network exception ends the method after UploadError. An HTTP error
                    // response does not throw and is handled by the status check below.
                    response = await HttpClient.PostAsync(uri, content);
                    result = await response.Content.ReadAsStringAsync();
                }
                catch (Exception ex)
                {
                    UploadError?.Invoke("Event-Upload: " + ex.Message);
                    return;
                }
                Console.WriteLine("Reponsecontent: " + result.ToString());

                Console.WriteLine("Put event. StatusCode: " + response.StatusCode + " ReasonPhrase: " + response.ReasonPhrase);
                // Only 200 counts as success. A 201, for example, is reported as "Event-Upload:
                // Created".
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    UploadComplete?.Invoke();
                    // The increment reads through the getter first. If the last upload was
                    // yesterday with 5 recorded, the getter resets to 0 and the setter then stores
                    // 1 with today's date.
                    EventsUploadedToday++;
                }
                else
                {
                    UploadError?.Invoke("Event-Upload: " + response.StatusCode.ToString());
                }
            }
        }

        public static int EventsUploadedToday
        {
            // Resets the stored count when the saved date is not today. If no date has ever been
            // saved, the stored count is returned unchanged, and it defaults to 0.
            get
            {
                //if last sent date is not today, reset number of sent events per day
                if (Preferences.ContainsKey(KEY_LAST_UPLOADED_EVENT_DAY) && Preferences.Get(KEY_LAST_UPLOADED_EVENT_DAY, DateTime.Today) != DateTime.Today)
                {
                    Preferences.Set(KEY_UPLOADED_EVENTS_TODAY, 0);
                }

                Console.WriteLine("Events already uploaded today: " + Preferences.Get(KEY_UPLOADED_EVENTS_TODAY, 0).ToString());
                return Preferences.Get(KEY_UPLOADED_EVENTS_TODAY, 0);
            }
            // Each write also stamps today's date, which is what the getter compares against to
            // start a new day.
            private set
            {
                Console.WriteLine("Setting events uploaded today: " + value.ToString());
                Preferences.Set(KEY_UPLOADED_EVENTS_TODAY, value);
                Preferences.Set(KEY_LAST_UPLOADED_EVENT_DAY, DateTime.Today);
            }
        }

        
        /// <summary>
        /// Returns nothing to the caller. The outcome arrives only through EventDeleted, as a
        /// success flag plus the HTTP reason phrase or the exception message.
        /// </summary>
        public static async void DeleteEvent(string id)
        {
            Console.WriteLine("EventUploadService.DeleteEvent: " + id);
            bool success = false;
            try
            {
                //Create POST request
                var values = new[]
                {
                    new KeyValuePair<string, string>("id", id),
                    new KeyValuePair<string, string>("admintoken", ADMIN_TOKEN),
                };
                var content = new FormUrlEncodedContent(values);

                Uri uri = new Uri(AppConfig.BASE_URL + QUERY_DELETE);
                HttpResponseMessage response = await HttpClient.PostAsync(uri, content);
                Console.WriteLine("Delete Event complete. Statuscode: " + response.StatusCode.ToString());
                // Any status other than 200 yields false, but EventDeleted is still raised with
                // the server's reason phrase.
                success = response.StatusCode == HttpStatusCode.OK;                

                EventDeleted?.Invoke(success, response.ReasonPhrase);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Delete Article Exception: " + ex.Message);
                EventDeleted?.Invoke(false, ex.Message);
            }
        }          
    }
}
