/*
 * Loads, posts and deletes article comments and increases article view counts through one server
 * script, picking the action by a query parameter. All state is static: Init must create the
 * shared HttpClient before any request, and results and failures go to the static
 * CommentsUploadComplete, CommentDeleted and LoadError handlers rather than being thrown.
 * LoadComments downloads the list, escapes each comment, swaps emoji codes for image spans, and
 * fills in the article id, a day.month.year date and the author name from UserListModel. The
 * posting methods build form content and send it through Post, which turns a thrown request into a
 * LoadError call and null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace App1
{
    /// <summary>
    /// Schnittstelle zum Upload und Download der Kommentare.
    /// Schnittstelle zum Löschen von Kommentaren.
    /// Schnittstelle zum hochzählen der Artikelaufrufe.
    /// </summary>
    class ArticleFeedbackService
    {
        /// <summary>
        /// Every action goes to this one script below BASE_URL and the query constants pick the
        /// action. Only the comment lookup passes data in the query string; the others send their
        /// data as form fields.
        /// </summary>
        private const string FEEDBACK_URL = "plugins/services/joomla/helpers/article_feedback.php";
        // Params
        private const string QUERY_GET_COMMENTS = "?action=getcomments&article_id=";
        private const string QUERY_ADD_COMMENT = "?action=addcomment";
        private const string QUERY_DELETE_COMMENT = "?action=deletecomment";
        /// <summary>
        /// Emoji images are served from this folder below BASE_URL, and PlaceEmojis joins it with a
        /// file name from EmojiMap.
        /// </summary>
        private const string EMOJI_FOLDER_PATH = "media/jcm/emoji/";
        private const string QUERY_INCREASE_HITS = "?action=increasehits";

        /// <summary>
        /// These handlers are public static fields, so any subscriber can replace or combine them.
        /// Each is invoked with ?. and is skipped when nothing is assigned.
        /// </summary>
        public static CommentsUploadCompleteHandler CommentsUploadComplete;
        public static CommentDeleteCompleteHandler CommentDeleted;
        public static LoadErrorHandler LoadError;


        /// <summary>
        /// Maps a typed emoji code to its image file name, and several codes can share one file.
        /// PlaceEmojis sorts the keys by length, so their order here has no effect.
        /// </summary>
        private static Dictionary<string, string> EmojiMap = new Dictionary<string, string>
        {
            {"(y)", "e6eeb.gif"},
            {"(headphone", "8361d.gif" },
            {":D", "7cdeb.gif.gif"},
            {":-D", "7cdeb.gif.gif"},
            {"(wm)", "c4786.gif.gif"},
            {"(h5)", "0ba2d.gif"},{"(hi)", "32053.gif"},{"(3)", "471f8.gif"},
            {"<3", "471f8.gif"},{"(happy)", "ef011.gif"},{"(handshake", "e1a73.gif"},
            {"(giggle)", "7598e.gif"},{"(yn)", "881ac.gif"},{"(fail)", "b38a0.gif"},
            {"(mm)", "9a2ed.gif"},{"(n)", "8e3e3.gif"},{"(nod)", "2f9ff.gif"},
            {":^)", "d0c8f.gif"},{":-^)", "d0c8f.gif"},{";)", "2969a.gif"},
            {";-)", "2969a.gif"},{":?", "c7020.gif"},{":-?", "c7020.gif"},
            {"(talk)", "9e661.gif"},{"(:|", "9651f.gif"},{":o", "ec39f.gif"},
            {":-o", "ec39f.gif"},{":)", "c95ab.gif"},{":-)", "c95ab.gif"},
            {":(", "d1655.gif"},{":-(", "d1655.gif"},{"(rofl)", "b0405.gif"},
            {"o)", "3b6f1.gif"},{"(ok)", "01f52.gif"},{"(fubar)", "aea4e.gif"},
            {"]:)", "7d2d9.gif"},{"(call)", "58cd2.gif"},{"(bomb)", "f9e74.gif"},
            {":$", "fd0bc.gif"},{":-$", "fd0bc.gif"},{"(nazar)", "a91dc.gif"},
            {"(bike)", "0201b.gif"},{"(bell)", "b0f13.gif"},{"(beer)", "a783a.gif"},
            {"(headbang)", "12769.gif"},{"(bandit)", "03afc.gif"},{":@", "7317f.gif"},
            {":-@", "7317f.gif"},{"(anger)", "ff5cb.gif"},{"(^)", "3de59.gif"},
            {"($)", "fa207.gif"},{"(clap)", "f0c8c.gif"},{"(envy)", "23d26.gif"},
            {"(emo)", "19341.gif"},{"(drunk)", "edba4.gif"},{"(dream)", "eaf3f.gif"},
            {"(donttalk)", "a0aee.gif"},{"(doh)", "e89fe.gif"},{"(devil)", "5212d.gif"},
            {"(penguin)", "68824.gif"},{"(cwl)", "844e9.gif"},{";(", "f956a.gif"},
            {";-(", "f956a.gif"},{"8-)", "e3443.gif"},{"(a)", "7ebc2.gif"}
                };


        // StaticClass
        static DateTime DateTimeLastComment;
        private static HttpClient HttpClientComments;
        /// <summary>
        /// AddComment refuses a new comment until this many minutes have passed since the last
        /// successful upload. The stored time starts as DateTime.MinValue, so the first comment
        /// always passes.
        /// </summary>
        private const int MIN_COMMENT_TIME_DISTANCE = 10; // Minutes. 

        /// <summary>
        /// Must run before any other method here, since every request uses the client it creates.
        /// </summary>
        public static void Init()
        {
            HttpClientComments = new HttpClient();
        }

        /// <summary>
        /// Lädt Daten vom Server herunter.
        /// </summary>
        /// <param name="articleID"></param>
        /// <returns></returns>
        public static async Task<List<CommentDataItem>> LoadComments(string articleID)
        {
            // Check internet
            if (!ConnectivityManager.IsConnected)
            {
                Console.WriteLine("Loading not possible. No internet.");
                // Returns null without calling LoadError. A failed download or an unusable body
                // also returns null, but reports through LoadError first.
                return null; // Do nothing
            }

            string url = AppConfig.BASE_URL + FEEDBACK_URL + QUERY_GET_COMMENTS + articleID;
            Uri uri = new Uri(url);

            Console.WriteLine("CommentsService LoadComments: " + uri);

            string result;
            try
            {
                // GetStringAsync throws both for a failed request and for a status that is not a
                // success, so both cases end in LoadError with the exception message.
                result = await HttpClientComments.GetStringAsync(uri);
            }
            catch (Exception ex)
            {
                LoadError?.Invoke("Kommentare laden: " + ex.Message);
                return null;
            }
            Console.WriteLine("result: " + result);

            // Errors while converting single values are marked handled and skipped, so a malformed
            // entry leaves fields unset instead of failing the whole list. A body that yields no
            // list gives null, which is checked below.
            var data = JsonConvert.DeserializeObject<List<CommentDataItem>>(result, new JsonSerializerSettings // Convert
            {
                NullValueHandling = NullValueHandling.Ignore, // Ignore empty
                MissingMemberHandling = MissingMemberHandling.Ignore, // Ignore wronly spelled
                Error = delegate (object sender, Newtonsoft.Json.Serialization.ErrorEventArgs args)
                {
                    // Ignore Errors
                    args.ErrorContext.Handled = true;
                }
            });
            if (data == null)
            {
                LoadError?.Invoke("Kommentare laden: keine Kommentarliste erhalten");
                return null;
            }

            // Walks the list back to front but removes nothing, so every comment is kept and
            // changed in place.
            for (int i = data.Count - 1; i >= 0; i--)
            {
                // Escape runs before PlaceEmojis, so the text the user wrote shows literally while
                // the emoji spans added afterwards stay live markup. Reversing the order would
                // escape the spans as well.
                CommentDataItem item = data[i];

                // Replace emojis
                item.comment = PlaceEmojis(Escape(item.comment));
                // Add current article_id manually, because server doesn't send it with.
                item.article_id = articleID;

                // Create readable date
                DateTime d = DateTime.Parse(item.created_time);
                // created_time must parse with DateTime.Parse, which otherwise throws and ends the
                // whole call. Day and month are padded to two digits, so day 5 of month 3 becomes
                // "05.03." followed by the year.
                string day = d.Day.ToString();
                // if one digit, prefix 0
                if (day.Length == 1)
                {
                    day = "0" + day;
                }
                string month = d.Month.ToString();
                // if one digit, prefix 0
                if (month.Length == 1)
                {
                    month = "0" + month;
                }
                item.created_time_readable = day + "." + month + "." + d.Year;

                // Set username for user
                UserDetails userDetails = UserListModel.GetUserDetailsById(int.Parse(item.created_by));

                // Set username
                if (userDetails != null)
                {
                    // find user
                    item.created_by_name = userDetails.name;
                }
                else
                {
                    // user not available
                    item.created_by_name = "Unbekannt";
                }
            }
            // Each item now carries article_id, escaped comment HTML, a readable date and an
            // author name. The name is "Unbekannt" when UserListModel has no user for created_by,
            // which must hold an integer for int.Parse.
            return data;
        }

        /// <summary>
        /// Escapes the markup characters, so a comment shows as the text that was written.
        /// </summary>
        private static string Escape(string text)
        {
            // & is replaced first. Doing it later would turn the & of the &lt; and &gt; just added
            // into &amp;lt; and &amp;gt;.
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        /// <summary>
        /// Places images instead of emojis. Longer codes go first, so a code that holds a shorter one
        /// (such as "]:)" with ":)") stays whole; the codes are looked up escaped, as the comment is.
        /// </summary>
        /// <param name="comment"></param>
        /// <returns></returns>
        private static string PlaceEmojis(string comment)
        {
            foreach(string key in EmojiMap.Keys.OrderByDescending(k => k.Length))
            {
                // Each matching code is replaced everywhere in one Replace call by a 20-pixel
                // inline span whose background is the image at BASE_URL plus EMOJI_FOLDER_PATH
                // plus the mapped file name.
                if (comment.Contains(Escape(key)))
                {
                    // Replace
                    comment = comment.Replace(Escape(key), "<span style='display:inline-block; width:20px; height:20px; background-image:url("
                        + AppConfig.BASE_URL + EMOJI_FOLDER_PATH + EmojiMap[key] + ")'></span>");
                }
            }
            return comment;
        }

        /// <summary>
        /// Lädt Daten auf den Server hoch.
        /// </summary>
        /// <param name="item"></param>
        public static async void AddComment(CommentDataItem item)
        {
            // Example: with the last successful upload 7 minutes ago, 7 < 10, so the comment is
            // refused through LoadError and nothing is sent.
            if (DateTime.Now.Subtract(DateTimeLastComment).TotalMinutes < MIN_COMMENT_TIME_DISTANCE)
            {
                LoadError?.Invoke("Zwischen zwei Kommentaren müssen mindestens " + MIN_COMMENT_TIME_DISTANCE.ToString() + " Minuten liegen.");
                return;
            }

            // created_by comes from AdminService.Username looked up in UserListModel, not from
            // item.created_by. The admin token and the device IP address are sent with every
            // comment.
            var values = new[]
            {
                new KeyValuePair<string, string>("article_id", item.article_id),
                new KeyValuePair<string, string>("comment", item.comment),
                new KeyValuePair<string, string>("created_by", UserListModel.GetUserDetailsByUsername(AdminService.Username).id.ToString()),
                new KeyValuePair<string, string>("title", item.title),
                new KeyValuePair<string, string>("ip_address", Util.GetIPAddress()),
                new KeyValuePair<string, string>("admintoken", AdminService.ADMINTOKEN)
            };
            var content = new FormUrlEncodedContent(values);

            Uri uri = new Uri(AppConfig.BASE_URL + FEEDBACK_URL + QUERY_ADD_COMMENT);
            // Post gives null only when the request throws, and it has already called LoadError
            // then. Any received status, including error statuses, comes back as a response.
            var response = await Post(uri, content, "Kommentar-Upload: ");
            if (response == null)
            {
                return;
            }

            Console.Write("Response add comment: " + response.StatusCode);

            // Only status 200 counts as success; any other status, even another 2xx, goes to
            // LoadError.
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                // Call complete
                CommentsUploadComplete?.Invoke();
                // The waiting period starts only after a successful upload, so a failed upload
                // does not delay the next attempt.
                DateTimeLastComment = DateTime.Now;
            } else
            {
                LoadError?.Invoke("Kommentar-Upload: " + response.StatusCode);
            }
        }

        /// <summary>
        /// Delete user token is required
        /// </summary>
        /// <param name="id"></param>
        public static async void DeleteComment(string id)
        {
            // Only the comment id and the admin token are sent, and the outcome is judged by the
            // status code alone.
            var values = new[]
            {
                new KeyValuePair<string, string>("commentid", id),
                new KeyValuePair<string, string>("admintoken", AdminService.ADMINTOKEN)
            };
            var content = new FormUrlEncodedContent(values);

            Uri uri = new Uri(AppConfig.BASE_URL + FEEDBACK_URL + QUERY_DELETE_COMMENT);
            var response = await Post(uri, content, "Kommentar löschen: ");
            if (response == null)
            {
                return;
            }

            Console.Write("Response delete comment: " + response.StatusCode);

            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                // Call complete
                CommentDeleted?.Invoke();
            }
            else
            {
                LoadError?.Invoke("Kommentar löschen: " + response.StatusCode);
            }
        }

        /// <summary>
        /// Lädt newHit auf server hoch um wert zu erhöhen. 
        /// Aktualisiert Object.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static async Task IncreaseHits(ArticleDataItem data)
        {

            // article id
            var values = new[]
            {
                new KeyValuePair<string, string>("id", data.id.ToString()),
                new KeyValuePair<string, string>("admintoken", AdminService.ADMINTOKEN)
            };
            var content = new FormUrlEncodedContent(values);

            Uri uri = new Uri(AppConfig.BASE_URL + FEEDBACK_URL + QUERY_INCREASE_HITS);
            var response = await Post(uri, content, "Aufruf-Anzahl aktualisieren: ");
            if (response == null)
            {
                return;
            }

            Console.Write("Response increase hits: " + response.StatusCode);

            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                // Content is new view count, not success boolean
                var body = await response.Content.ReadAsStringAsync();

                // The body must be a plain integer, or int.Parse throws. Because this method
                // returns a Task, that exception reaches the awaiting caller. The new count is
                // written into the passed item, so the caller's article object holds the server's
                // value.
                data.hits = int.Parse(body);

                Console.WriteLine("New hits: " + data.hits);
            }
            else
            {
                LoadError?.Invoke("Aufruf-Anzahl aktualisieren: " + response.StatusCode);
            }
        }

        /// <summary>
        /// Posts the form. A request that fails is reported through LoadError and gives null.
        /// </summary>
        private static async Task<HttpResponseMessage> Post(Uri uri, FormUrlEncodedContent content, string errorPrefix)
        {
            try
            {
                // PostAsync does not throw for error statuses, so callers still check StatusCode.
                // Only a failed send or a timeout lands in the catch.
                return await HttpClientComments.PostAsync(uri, content);
            }
            catch (Exception ex)
            {
                LoadError?.Invoke(errorPrefix + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The completion handlers carry no arguments. LoadError receives a German message prefixed
        /// with the action that failed.
        /// </summary>
        public delegate void CommentsUploadCompleteHandler();

        public delegate void LoadErrorHandler(string message);

        public delegate void CommentDeleteCompleteHandler();
    }
}
