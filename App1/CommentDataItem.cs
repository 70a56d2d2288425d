/*
 * Holds one comment from the comment list; the comment loader fills in article_id, the escaped
 * emoji-rendered text, the readable date and the author name.
 */
namespace App1
{
    public class CommentDataItem
    {
        public string id { get; set; }
        public string article_id { get; set; }
        public string comment { get; set; }
        public string created_by { get; set; }
        public string created_by_name { get; set; } // set by commentservice
        public string created_time { get; set; }
        public string created_time_readable { get; set; } // set by commentservice
        public string title { get; set; }
    }
}
