/*
 * Holds one article as read from the article list, plus the fields the loading code fills in
 * afterwards: category name and color, author name, readable date, footer, link and resized image
 * URLs. images arrives as a JSON string and is parsed into ArticleDataImage, while
 * CategoryDataItem carries the id and title of one category.
 */
using Xamarin.Forms;

namespace App1
{
    public class ArticleDataItem
    {
        public int id { get; set; }
        public int catid { get; set; }
        public string catname { get; set; } // Added by Service
        public Color catcolor { get; set; } // Added by Service
        public string created_by { get; set; }
        public string created_by_name { get; set; } // added by service
        public string modified { get; set; }
        public string publish_up { get; set; }
        public string publish_down { get; set; }
        public string published_date_readable { get; set; }
        /// <summary>
        /// Overwritten with the count the server returns after a successful hit increase.
        /// </summary>
        public int hits { get; set; }
        public string footer { get; set; }
        public string title { get; set; }
        /// <summary>
        /// Only items whose value is exactly "1" are kept when articles are loaded; all others are
        /// removed.
        /// </summary>
        public string featured { get; set; }
        public string article_uri { get; set; } // Added by service
        public string introtext { get; set; }
        public string content { get; set; } // substring introtext only
        public string html_content { get; set; } // Only for html view, introtext + fulltext
        /// <summary>
        /// Raw JSON text that is parsed into images_deserialized.
        /// </summary>
        public string images { get; set; }

        // Contains image_intro and image_fulltext
        public ArticleDataImage images_deserialized { get; set; } // for deserialization
        public string local_image_path { get; set; } // Added by listview image updater
        public string upload_image_name { get; set; } // Added by server
        public string resources_image_name { get; set; } // Added by server

        public Color backgroundcolor { get; set; }

        public bool isloading { get; set; } // added by view model for articleservice
    }

    public class ArticleDataImage
    {
        public string image_intro { get; set; }
        public string image_fulltext { get; set; }
    }

    public class CategoryDataItem
    {
        public int id { get; set; }
        public string title { get; set; }
    }

}
