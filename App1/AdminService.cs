/*
 * Talks to the admin part of the web API. Init builds one HttpClient whose handler shares a static
 * CookieContainer, seeded from a JSON file, so server cookies survive restarts. Login,
 * LoadUserInfo and Logout each send one GET to a path under AppConfig.BASE_URL and parse the JSON
 * into a result class, where a status of "200" means success. They report through the matching
 * static delegate instead of returning a value. A successful login stores the encrypted
 * credentials, the session and an admin flag in Preferences and saves the cookies, while logout
 * clears the credentials and the flag. Init must run before any request, since HttpClientAuth is
 * null until then.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace App1
{
    /// <summary>
    /// All members are static, so the client, the cookies and the handlers are shared app-wide.
    /// Callers assign the delegate fields before calling the async void methods, whose results
    /// arrive only through those delegates; assigning with = replaces an earlier handler, while +=
    /// adds one.
    /// </summary>
    class AdminService
    {
        // Path for querying user info.
        const string QUERY_USERINFO = "api/v1/index.php/user";
        // Path for logging in
        const string QUERY_LOGIN = "api/v1/index.php/user/login/";
        // Path for logging out
        const string QUERY_LOGOUT = "api/v1/index.php/user/logout/";

        // Key for username text in Preferences.
        static readonly string KEY_USERNAME = "vLhlk&%tds";
        // Key for password text in Preferences.
        static readonly string KEY_PASSWORD = "df&5dere";
        // Key for passing the session token after a login.
        static readonly string KEY_CURRENT_SESSION = "DL/&DFkpo";

        // Key if the user currently is admin or not.
        static readonly string KEY_IS_ADMIN = "dkjUOH/85";

        // Token the site's helpers expect with every call.
        public const string ADMINTOKEN = "ADMIN_TOKEN_PLACEHOLDER";

        /// <summary>
        /// The HttpClient for all calls that need admin access.
        /// </summary>
        public static HttpClient HttpClientAuth { get; private set; }

        /// <summary>
        /// Cookie container to collect all the cookies that have been stored.
        /// </summary>
        static CookieContainer CookieContainer;

        /// <summary>
        /// Called when the user info has been loaded.
        /// </summary>
        public static UserInfoLoadedHandler UserInfoLoaded;

        /// <summary>
        /// Called when a login response has been received.
        /// </summary>
        public static LoginResponseHandler LoginResponse;

        /// <summary>
        /// Called when a logout response has been received.
        /// </summary>
        public static LogoutResponseHandler LogoutResponse;

        /// <summary>
        /// Sets up the HttpClient for all admin calls.
        /// </summary>
        public static void Init()
        {
            // First read the cookies from disk and store them in the container
            CookieContainer = ReadCookiesFromDisk();

            // The handler gets the same container instance that was just loaded, so cookies set by
            // responses land in the object that WriteCookiesToDisk later reads; redirects are
            // followed automatically.
            HttpClientHandler clientHandler = new HttpClientHandler();
            clientHandler.AllowAutoRedirect = true;
            clientHandler.UseCookies = true;
            clientHandler.CookieContainer = CookieContainer;

            // Calling Init again replaces both the client and the container with a fresh read from
            // disk.
            HttpClientAuth = new HttpClient(clientHandler);
        }
        /// <summary>
        /// The saved admin username.
        /// </summary>
        public static string Username
        {
            get
            {
                // With no stored key this returns an empty string without decrypting; a stored
                // value must be Base64 produced by EncryptionService.Encrypt, or Decrypt throws.
                if (Xamarin.Essentials.Preferences.ContainsKey(KEY_USERNAME))
                {
                    return EncryptionService.Decrypt(Xamarin.Essentials.Preferences.Get(KEY_USERNAME, ""));
                }
                return "";
            }
        }

        /// <summary>
        /// The saved password of the admin user.
        /// </summary>
        public static string Password
        {
            get
            {
                // Same pattern as Username: empty when the key is missing, the decrypted value
                // otherwise.
                if (Xamarin.Essentials.Preferences.ContainsKey(KEY_PASSWORD))
                {
                    return EncryptionService.Decrypt(Xamarin.Essentials.Preferences.Get(KEY_PASSWORD, ""));
                }
                return "";
            }
        }

        /// <summary>
        /// Delegate to be called when the user info is loaded.
        /// </summary>
        /// <param name="result"></param>
        public delegate void UserInfoLoadedHandler(UserInfoResult result);

        /// <summary>
        /// Loads all user info. Currently needs to wait a bit, because the server needs a bit to set the cookies
        /// after the hello has been sent.
        /// </summary>
        /// <returns></returns>
        public static async void LoadUserInfo()
        {
            // Need to wait a bit because the server seems to need some time to set the cookies.
            // If the user info is loaded too early, the server doesn't see the login cookies and won't log in.
            await Task.Delay(500);

            // Collect the content
            Uri uri = new Uri(AppConfig.BASE_URL + QUERY_USERINFO);
            // success stays false when the request, the parsing or the status check throws; a body
            // of null leaves deserialized null, so reading its status throws and lands in the
            // catch.
            bool success = false;
            UserInfoResult deserialized = null;
            try
            {
                // GetStringAsync throws on a non-success HTTP status, which the catch turns into a
                // logged failure.
                string content = await HttpClientAuth.GetStringAsync(uri);
                System.Console.WriteLine("Userinfo Result: " + content);

                // Convert
                deserialized = JsonConvert.DeserializeObject<UserInfoResult>(content);
                // Any status other than the exact string "200" counts as failure.
                success = deserialized.status == "200";
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Userinfo Exception: " + ex.Message);
            }

            // loggedIn is derived here from username: for example, a username of "" or null gives
            // false and "admin" gives true.
            if (success)
            {
                // Check if the user is logged in or not
                if(string.IsNullOrEmpty(deserialized.username))
                {
                    deserialized.loggedIn = false;
                }
                else
                {
                    deserialized.loggedIn = true;
                }

                // Return the result
                UserInfoLoaded?.Invoke(deserialized);
            } 
            else
            {
                // On failure only this line is logged and UserInfoLoaded is not invoked, so
                // listeners get no callback at all.
                System.Console.WriteLine("Error");
            }
        }

        /// <summary>
        /// Delegate to be called when a login request has completed.
        /// </summary>
        /// <param name="succes">True if the login was successfull, false if not.</param>
        /// <param name="wasLoggedIn">True if this user was already logged in before.</param>
        public delegate void LoginResponseHandler(bool succes, bool wasLoggedIn);

        /// <summary>
        /// Logs the user in.
        /// </summary>
        /// <param name="username">The user's username.</param>
        /// <param name="password">The users password.</param>
        public static async void Login(string username, string password)
        {
            // Check if the user was already logged in before the login.
            bool wasLoggedIn = Xamarin.Essentials.Preferences.ContainsKey(KEY_USERNAME) && Xamarin.Essentials.Preferences.ContainsKey(KEY_PASSWORD);

            // Need to trim the credentials, because for some reason there's a newline at the end after copypasting.
            username = username.TrimEnd();
            // TrimEnd strips all trailing whitespace, so "secret\r\n" becomes "secret"; a null
            // username or password throws here, before any request is sent.
            password = password.TrimEnd();

            // Construct the request
            // Escaped, so that a slash, question mark or hash stays part of the credentials
            String requestString = AppConfig.BASE_URL + QUERY_LOGIN + Uri.EscapeDataString(username) + "/" + Uri.EscapeDataString(password);
            System.Console.Write("Login: " + AppConfig.BASE_URL + QUERY_LOGIN + username + " query end");
            // For a username "a/b" the segment becomes "a%2Fb", so the server sees exactly two
            // segments after QUERY_LOGIN: the username, then the password.
            Uri uri = new Uri(requestString);

            // session keeps "" unless a parsed response supplies one.
            bool success = false;
            string session = "";
            // Request
            try
            {
                string content = await HttpClientAuth.GetStringAsync(uri);
                System.Console.WriteLine("Login Result: " + content);

                // Interpret result
                LoginResult deserialized = JsonConvert.DeserializeObject<LoginResult>(content);
                // session is copied even when the status differs, but it is only stored below when
                // success is true.
                success = deserialized.status == "200";
                session = deserialized.session;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Login Exception: " + ex.Message);
            }

            // Stored state changes only on success; a failed login leaves the earlier credentials,
            // session and admin flag as they were, and LoginResponse still fires with false.
            if (success)
            {
                // Remember the username and password
                Xamarin.Essentials.Preferences.Set(KEY_USERNAME, EncryptionService.Encrypt(username));
                // Username and password are stored encrypted, while the session and the admin flag
                // are stored as plain strings.
                Xamarin.Essentials.Preferences.Set(KEY_PASSWORD, EncryptionService.Encrypt(password));
                Xamarin.Essentials.Preferences.Set(KEY_CURRENT_SESSION, session);
                Xamarin.Essentials.Preferences.Set(KEY_IS_ADMIN, "1");

                // Saving the cookies right after login lets the next Init restore them from disk.
                WriteCookiesToDisk();
            }

            // Invoke result
            LoginResponse?.Invoke(success, wasLoggedIn);
        }

        /// <summary>
        /// Delegate to be called when a logout response is received.
        /// </summary>
        /// <param name="success"></param>
        public delegate void LogoutResponseHandler(bool success);
        /// <summary>
        /// Logs the user out.
        /// </summary>
        /// <returns></returns>
        public static async void Logout()
        {
            // Falls back to "" when no session was stored, which leaves the URL ending in a slash
            // after the username.
            string session = Xamarin.Essentials.Preferences.Get(KEY_CURRENT_SESSION, "");

            // Construct the request
            Uri uri = new Uri(AppConfig.BASE_URL + QUERY_LOGOUT + Uri.EscapeDataString(Username) + "/" + session);

            // The server result only decides the value passed to LogoutResponse; the local cleanup
            // below runs whether or not the request succeeded.
            bool success = false;
            // Request
            try
            {
                string content = await HttpClientAuth.GetStringAsync(uri);
                System.Console.WriteLine("Logout Result: " + content);

                // Interpret result
                LogoutResult deserialized = JsonConvert.DeserializeObject<LogoutResult>(content);
                success = deserialized.status == "200";
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Logout Exception: " + ex.Message);
            }

            // Credentials are removed only when both keys exist; KEY_CURRENT_SESSION and the
            // cookie file are left as they are.
            if (Xamarin.Essentials.Preferences.ContainsKey(KEY_USERNAME) && Xamarin.Essentials.Preferences.ContainsKey(KEY_PASSWORD))
            {
                Xamarin.Essentials.Preferences.Remove(KEY_USERNAME);
                Xamarin.Essentials.Preferences.Remove(KEY_PASSWORD);
            }

            // Remove the 'isAdmin' key if it exists
            if (Xamarin.Essentials.Preferences.ContainsKey(KEY_IS_ADMIN))
            {
                // Without this key, UserIsAdmin returns false from now on.
                Xamarin.Essentials.Preferences.Remove(KEY_IS_ADMIN);
            }

            // Invoke result
            LogoutResponse?.Invoke(success);
        }

        /// <summary>
        /// Writes the cookies to disk, to re-use them later since Xamarin does not implement persistent cookies.
        /// </summary>
        public static void WriteCookiesToDisk()
        {
            // File.Create overwrites any previous cookies.dat. It sits outside the try, so a
            // failure to open the file reaches the caller, which for Login is an async void
            // method.
            using (Stream outputStream = File.Create(Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "cookies.dat")))
            {
                try
                {
                    Console.Out.Write("Writing cookies to disk... ");
                    List<Cookie> cookies = new List<Cookie>();
                    // Only cookies that match AppConfig.BASE_URL are collected, into a plain List
                    // that Json.NET serializes as a JSON array.
                    foreach (Cookie cookie in CookieContainer.GetCookies(new Uri(AppConfig.BASE_URL)))
                    {
                        cookies.Add(cookie);
                    }
                    // leaveOpen is true, so disposing the writer flushes the JSON without closing
                    // the stream, which the outer using then closes.
                    using (StreamWriter writer = new StreamWriter(outputStream, Encoding.UTF8, 1024, true))
                    {
                        writer.Write(JsonConvert.SerializeObject(cookies));
                    }
                    Console.Out.WriteLine("Done.");
                }
                catch (Exception e)
                {
                    Console.Out.WriteLine("Problem writing cookies to disk: " + e.GetType());
                }
            }
        }

        /// <summary>
        /// Reads the cookies from the disk after app restart
        /// </summary>
        /// <returns></returns>
        public static CookieContainer ReadCookiesFromDisk()
        {
            // A missing or unreadable file or invalid JSON lands in the catch and yields an empty
            // container, so Init always gets a usable container.
            try
            {
                using (Stream inputStream = File.Open(Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "cookies.dat"), FileMode.Open))
                using (StreamReader reader = new StreamReader(inputStream, Encoding.UTF8))
                {
                    Console.Out.Write("Reading cookies from disk... ");
                    CookieContainer container = new CookieContainer();
                    List<Cookie> cookies = JsonConvert.DeserializeObject<List<Cookie>>(reader.ReadToEnd());
                    // A file holding the JSON literal null deserializes to null and also yields an
                    // empty container.
                    if (cookies != null)
                    {
                        foreach (Cookie cookie in cookies)
                        {
                            container.Add(cookie);
                        }
                    }
                    Console.Out.WriteLine("Done.");
                    return container;
                }
            }
            catch (Exception e)
            {
                Console.Out.WriteLine("Problem reading cookies from disk: " + e.GetType());
                return new CookieContainer();
            }
        }

        /// <summary>
        /// Prints the raw sessions response for diagnosis; errors are only logged, and nothing is
        /// parsed or stored.
        /// </summary>
        private static async void LogSessions()
        {
            Uri uri = new Uri(AppConfig.BASE_URL + "api/v1/index.php/user/sessions");
            try
            {
                string content = await HttpClientAuth.GetStringAsync(uri);
                System.Console.WriteLine("Sessions Result: " + content);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Sessions Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Prints the cookies that match AppConfig.BASE_URL; it needs Init to have run, since
        /// CookieContainer is null before that.
        /// </summary>
        private static void LogCookies()
        {
            CookieCollection collection = CookieContainer.GetCookies(new Uri(AppConfig.BASE_URL));
            foreach (Cookie cookie in collection)
            {
                System.Console.WriteLine("Cookie: " + cookie.ToString());
            }
        }

        public static bool UserIsAdmin
        {
            get
            {
                // Only the presence of the key counts, not its stored value "1"; Login sets it and
                // Logout removes it.
                return Preferences.ContainsKey(KEY_IS_ADMIN);
            }
        }
    }

    /// <summary>
    /// Result of a user info query.
    /// </summary>
    public class UserInfoResult
    {
        /// <summary>
        /// Filled by Json.NET from the response field of the same name; fields absent from the JSON
        /// stay null.
        /// </summary>
        public string msg { get; set; }
        // "" if not logged in, username otherwise
        public string username { get; set; }
        // E-mail
        public string email { get; set; }
        // Not in the server response, needed to check whether the user is logged in or not since
        // this is json and when the string is null or empty, a crash will occur.
        public bool loggedIn { get; set; }
        // Status of the query, "200" on success.
        public string status { get; set; }
    }

    /// <summary>
    /// Result of a login query.
    /// </summary>
    public class LoginResult
    {
        /// <summary>
        /// Filled by Json.NET from the login response; session is the value Login stores under
        /// KEY_CURRENT_SESSION.
        /// </summary>
        public string msg { get; set; }
        // Current session
        public string session { get; set; }
        // Status of the query, "200" on success.
        public string status { get; set; }
    }

    /// <summary>
    /// Result of a logout query.
    /// </summary>
    public class LogoutResult
    {
        /// <summary>
        /// Filled by Json.NET from the logout response; only status is read by Logout.
        /// </summary>
        public string msg { get; set; }
        // Status of the query, "200" on success.
        public string status { get; set; }
    }
}
