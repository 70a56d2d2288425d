/*
 * Loads the published article list and the category list from the site's API and turns each
 * featured article into a display-ready item. LoadArticles first awaits LoadCategories, which
 * fills a static id-to-title cache, then deserializes the articles and drops every item whose
 * featured flag is not "1". It fills category name and color, resized image URLs, the article
 * link, a day.month.year date, author name, footer and HTML-free text. Init must create the shared
 * HttpClient before either load runs. Failures only reach the console: a failed category load
 * leaves names empty, while any failure in the article step returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace App1
{
    /// <summary>
    /// Service zum Laden der Daten.
    /// Benutzt die Joomla API.
    /// </summary>
    class ArticleService
    {
        // Url Teilstrings
        private const string QUERY_GET_ARTICLES = "api/v1/index.php/content/list/published";
        /// <summary>
        /// Both list endpoints return a JSON object keyed by strings; it is read as a dictionary,
        /// and its values are used as the list.
        /// </summary>
        private const string QUERY_GET_CATEGORIES = "api/v1/index.php/category/list/all";
        private const string CONTENT_QUERY = "?option=com_content&view=article&id=";
        /// <summary>
        /// Images are requested through a resizing script, at width 300 for the list thumbnail and
        /// 600 for the article view.
        /// </summary>
        private const string THUMBNAIL_PHP = "get_resized_image.php?width=300&dir=";
        private const string CONTENT_IMAGE_PHP = "get_resized_image.php?width=600&dir=";

        // ID -> Category Name
        private static Dictionary<int, string> Categories = new Dictionary<int, string>();

        // StaticClass
        private static HttpClient HttpClientArticles;
        private static List<UserDetails> UserDetails; // access over UserListModel

        /// <summary>
        /// Must run before LoadArticles, because both loads use the client created here.
        /// </summary>
        public static void Init()
        {
            HttpClientArticles = new HttpClient();
        }

        /// <summary>
        /// Lädt alle Artikel und bereitet sie auf.
        /// </summary>
        /// <returns></returns>
        public static async Task<List<ArticleDataItem>> LoadArticles()
        {
            // Categories are loaded first so catname can be filled below. This call never throws,
            // since it catches its own errors.
            await LoadCategories();
            
            Console.WriteLine("ArticleService LoadArticles");
            Uri uri = new Uri(AppConfig.BASE_URL + QUERY_GET_ARTICLES);

            try
            {
                // Conversion errors on single values are skipped. A body that yields no object
                // makes the Values access throw, and the catch below turns that into a null
                // result.
                var alldata = JsonConvert.DeserializeObject<Dictionary<string, ArticleDataItem>>(await HttpClientArticles.GetStringAsync(uri), new JsonSerializerSettings // Convert
                {
                    NullValueHandling = NullValueHandling.Ignore, // Ignore empty
                    MissingMemberHandling = MissingMemberHandling.Ignore, // Ignore wronly spelled
                    Error = delegate (object sender, Newtonsoft.Json.Serialization.ErrorEventArgs args)
                    {
                        // Ignore Errors
                        args.ErrorContext.Handled = true;
                    }
                }).Values.ToList(); // Pretend its a list

                // Clean data, remove not featured featured
                for (int i = alldata.Count - 1; i >= 0; i--)
                {
                    // Walking backwards lets RemoveAt drop items without shifting the indices
                    // still to be visited. With three items, removing index 1 leaves index 0 as
                    // the next one, unchanged.
                    ArticleDataItem item = alldata[i];
                    // Delete not marked with featured
                    if (item.featured != "1")
                    {
                        alldata.RemoveAt(i);
                    }
                    else
                    {
                        Console.WriteLine("ID: " + item.id);

                        item.backgroundcolor = Color.White;

                        // Add category name (none when the categories could not be loaded)
                        item.catname = Categories.TryGetValue(item.catid, out string catname) ? catname : "";
                        // Add cat color
                        item.catcolor = UserListModel.GetArticleGroupColorById(item.catid);

                        // Deserialize inner images
                        item.images_deserialized = JsonConvert.DeserializeObject<ArticleDataImage>(item.images);

                        // Modify image name
                        if (String.IsNullOrEmpty(item.images_deserialized.image_fulltext))
                        {
                            // Fulltext not available, take intro
                            item.images_deserialized.image_fulltext = item.images_deserialized.image_intro;
                        }
                        else if (String.IsNullOrEmpty(item.images_deserialized.image_intro))
                        {
                            // Intro not available, take fulltext
                            item.images_deserialized.image_intro = item.images_deserialized.image_fulltext;
                        }
                        // Add api prefix
                        item.images_deserialized.image_intro = AppConfig.BASE_URL + THUMBNAIL_PHP + item.images_deserialized.image_intro;
                        // Example: an intro of "a.jpg" with an empty fulltext makes both "a.jpg",
                        // so intro gets the width-300 URL and fulltext the width-600 URL of the
                        // same file. When both are empty, both URLs end in "dir=".
                        item.images_deserialized.image_fulltext = AppConfig.BASE_URL + CONTENT_IMAGE_PHP + item.images_deserialized.image_fulltext;

                        // Add article uri
                        item.article_uri = AppConfig.BASE_URL + CONTENT_QUERY + item.id;

                        // Create readable published_date
                        DateTime d = DateTime.Parse(item.publish_up);
                        // publish_up must parse with DateTime.Parse. Day and month are padded to
                        // two digits, so day 7 of month 11 gives "07.11." plus the year.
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
                        item.published_date_readable = day + "." + month + "." + d.Year;

                        // Find created_by user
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

                        // Create article footer
                        item.footer = item.created_by_name + "\n" + item.published_date_readable;


                        // Cut off content
                        item.content = item.introtext;

                        // Remove html from content
                        item.content = Util.StripHtml(item.content);
                    }
                }
                // Each kept item's footer joins author name and date with a line break, and
                // content is introtext with HTML removed by Util.StripHtml.
                return alldata;
            } catch (Exception e)
            {
                // An exception for any single item, such as an unparsable date or a non-numeric
                // created_by, lands here and loses the whole list, not just that item.
                Console.WriteLine("Couldn't load article items. Error: " + e.Message);
            }
            return null;
        }


        /// <summary>
        /// Läd alle Kategorien
        /// </summary>
        /// <returns></returns>
        private static async Task LoadCategories()
        {
            Console.WriteLine("ArticleService LoadCategories");
            Uri uri = new Uri(AppConfig.BASE_URL + QUERY_GET_CATEGORIES);

            try
            {
                var alldata = JsonConvert.DeserializeObject<Dictionary<string, CategoryDataItem>>(await HttpClientArticles.GetStringAsync(uri), new JsonSerializerSettings // Convert
                {
                    NullValueHandling = NullValueHandling.Ignore, // Ignore empty
                    MissingMemberHandling = MissingMemberHandling.Ignore, // Ignore wronly spelled
                    Error = delegate (object sender, Newtonsoft.Json.Serialization.ErrorEventArgs args)
                    {
                        // Ignore Errors
                        args.ErrorContext.Handled = true;
                    }
                }).Values.ToList(); // Pretend its a list

                // Add Category data
                for (int i=0; i<alldata.Count; i++)
                {
                    // The cache is static and only grows: a known id keeps its first title even if
                    // a later load sends another one, and nothing is removed between loads.
                    if (!Categories.ContainsKey(alldata[i].id))
                    {
                        Categories.Add(alldata[i].id, alldata[i].title);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are only logged, so LoadArticles continues with whatever the cache
                // already holds, and unknown ids get an empty category name.
                Console.WriteLine("Couldn't load categories. Error: " + e.Message);
            }
        }
    }
}
