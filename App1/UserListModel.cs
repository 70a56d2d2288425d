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
    /// Benutzer und Administrations-Gruppen der Website.
    /// </summary>
    class UserListModel
    {
        private const string QUERY_GET_USERS = "plugins/services/joomla/helpers/app_users.php?action=getusers";

        private static HttpClient HttpClientUsers = new HttpClient();
        private static UserList Users = new UserList();

        public static async Task UpdateUserList()
        {
            try
            {
                Users = JsonConvert.DeserializeObject<UserList>(await HttpClientUsers.GetStringAsync(new Uri(AppConfig.BASE_URL + QUERY_GET_USERS)));
            }
            catch (Exception e)
            {
                Console.WriteLine("Couldn't load user list. Error: " + e.Message);
            }
        }

        public static UserDetails GetUserDetailsById(int id)
        {
            return Users.users.FirstOrDefault(u => u.id == id);
        }

        public static UserDetails GetUserDetailsByUsername(string username)
        {
            return Users.users.FirstOrDefault(u => u.username == username);
        }

        // The groups the user is a member of, the first one counts.
        private static IEnumerable<GroupDetails> GetGroupsByUsername(string username)
        {
            UserDetails user = GetUserDetailsByUsername(username);
            return Users.groups.Where(g => user != null && g.members.Contains(user.id));
        }

        public static bool UserIsInAdminGroup(string username)
        {
            return GetGroupsByUsername(username).Any();
        }

        public static int GetArticleGroupIdFromUsername(string username)
        {
            return GetGroupsByUsername(username).First().catid;
        }

        public static int GetCalendarIdFromUsername(string username)
        {
            return GetGroupsByUsername(username).First().calendar_id;
        }

        public static Color GetGroupColorFromUsername(string username)
        {
            return Color.FromHex(GetGroupsByUsername(username).First().color);
        }

        public static string GetPhotoTemplateNameByUsername(string username)
        {
            return GetGroupsByUsername(username).First().photo_template;
        }

        public static Color GetArticleGroupColorById(int catid)
        {
            GroupDetails group = Users.groups.FirstOrDefault(g => g.catid == catid);
            return group != null ? Color.FromHex(group.color) : Color.Gray;
        }

        public static Color GetGroupColorFromCalendarId(int calendarId)
        {
            GroupDetails group = Users.groups.FirstOrDefault(g => g.calendar_id == calendarId);
            return group != null ? Color.FromHex(group.color) : Color.Gray;
        }

        public static bool UserCanDeleteEvent(string username, EventDataItem item)
        {
            return GetGroupsByUsername(username).Any(g => g.calendar_id == item.catid);
        }

        public static bool UserCanDeleteArticle(string username, ArticleDataItem item)
        {
            return GetGroupsByUsername(username).Any(g => g.catid == item.catid);
        }
    }

    public class UserDetails
    {
        public int id { get; set; }
        public string name { get; set; }
        public string username { get; set; }
    }

    public class GroupDetails
    {
        public string title { get; set; }
        public int catid { get; set; }
        public int calendar_id { get; set; }
        public string color { get; set; }
        public string photo_template { get; set; }
        public List<int> members { get; set; } = new List<int>();
    }

    public class UserList
    {
        public List<UserDetails> users { get; set; } = new List<UserDetails>();
        public List<GroupDetails> groups { get; set; } = new List<GroupDetails>();
    }
}
