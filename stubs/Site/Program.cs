// Stand-in for the club's Joomla site: its API plugin (api/v1/index.php/...), the PHP helpers under
// plugins/services/joomla/helpers/ (article_feedback.php, dpevents.php, app_users.php,
// app_settings.php), get_resized_image.php and the files under the site's root. Seed data comes from
// seed.json; the state lives in memory while the site runs.
// Start: dotnet run --project stubs/Site -- --port 5080 [--root DIR]
// (or APP1_SITE_PORT / APP1_SITE_ROOT; defaults 5080 and <temp dir>/app1-site).
using System.Globalization;
using System.Net;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.StaticFiles;

const string Fmt = "yyyy-MM-dd HH:mm:ss";
const string CookieName = "app1_session";
const string Helpers = "/plugins/services/joomla/helpers/";

string Opt(string name, string env, string dflt)
{
    int i = Array.IndexOf(args, name);
    if (i >= 0 && i + 1 < args.Length) return args[i + 1];
    string e = Environment.GetEnvironmentVariable(env);
    return string.IsNullOrEmpty(e) ? dflt : e;
}
int port = int.Parse(Opt("--port", "APP1_SITE_PORT", "5080"), CultureInfo.InvariantCulture);
string root = Path.GetFullPath(Opt("--root", "APP1_SITE_ROOT", Path.Combine(Path.GetTempPath(), "app1-site"))).TrimEnd('/');

var jsonOpts = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")), jsonOpts);
var gate = new object();
var sessions = new Dictionary<string, User>();
int nextArticle = seed.articles.Select(a => a.id).DefaultIfEmpty(0).Max() + 1;
int nextComment = seed.comments.Select(c => int.Parse(c.id, CultureInfo.InvariantCulture)).DefaultIfEmpty(0).Max() + 1;
int nextEvent = seed.events.Select(e => int.Parse(e.id, CultureInfo.InvariantCulture)).DefaultIfEmpty(0).Max() + 1;

// The file root: photo templates (blank placeholder JPEGs), the upload folder and the emoji folder.
Directory.CreateDirectory(Path.Combine(root, "images", "app_uploads"));
Directory.CreateDirectory(Path.Combine(root, "media", "jcm", "emoji"));
string resources = Directory.CreateDirectory(Path.Combine(root, "images", "app_resources")).FullName;
foreach (var g in seed.groups)
    if (!File.Exists(Path.Combine(resources, g.photo_template)))
        File.WriteAllBytes(Path.Combine(resources, g.photo_template), BlankJpeg(64, 48));

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
var app = builder.Build();
app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine($"Site listening on {app.Urls.First().TrimEnd('/')}/ (file root {root})"));

// ---- helpers ----
IResult Json(object o, int code = 200) => Results.Text(JsonSerializer.Serialize(o, jsonOpts), "application/json; charset=utf-8", null, code);
string Now() => DateTime.Now.ToString(Fmt, CultureInfo.InvariantCulture);
DateTime? Parse(string s) => DateTime.TryParseExact((s ?? "").Trim(), new[] { Fmt, "yyyy-MM-dd H:mm:ss", "yyyy-MM-dd H:mm", "yyyy-MM-dd" },
    CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;
// "" stays "", a valid date becomes "yyyy-MM-dd HH:mm:ss", anything else null.
string Norm(string s) => string.IsNullOrWhiteSpace(s) ? "" : Parse(s)?.ToString(Fmt, CultureInfo.InvariantCulture);
bool OpenEnd(string s) => string.IsNullOrWhiteSpace(s) || s.StartsWith("0000-00-00");
async Task<IFormCollection> Form(HttpRequest r) => r.HasFormContentType ? await r.ReadFormAsync() : FormCollection.Empty;
bool TokenOk(IFormCollection f) => f["admintoken"] == seed.token;
User SessionUser(HttpRequest r)
{
    lock (gate) return r.Cookies.TryGetValue(CookieName, out var s) && sessions.TryGetValue(s, out var u) ? u : null;
}
bool Published(Article a, DateTime now)
{
    var up = Parse(a.publish_up);
    if (up == null || up > now) return false;
    return OpenEnd(a.publish_down) || (Parse(a.publish_down) ?? DateTime.MaxValue) >= now;
}
bool NotOver(Event e, DateTime now)
{
    var end = Parse(e.end_date);
    if (end == null) return false;
    return (e.all_day == "1" ? end.Value.Date.AddDays(1) : end.Value) >= now;
}
var types = new FileExtensionContentTypeProvider();
IResult ServeFile(string rel)
{
    string full = Path.GetFullPath(Path.Combine(root, (rel ?? "").TrimStart('/')));
    if (!full.StartsWith(root + "/", StringComparison.Ordinal) || !File.Exists(full)) return Results.NotFound();
    return Results.File(full, types.TryGetContentType(full, out var ct) ? ct : "application/octet-stream");
}

// ---- API plugin ----
app.MapGet("/api/v1/index.php/category/list/all", () =>
    Json(seed.categories.ToDictionary(c => c.id.ToString(CultureInfo.InvariantCulture), c => c)));

app.MapGet("/api/v1/index.php/content/list/published", () =>
{
    var now = DateTime.Now;
    lock (gate) return Json(seed.articles.Where(a => Published(a, now)).OrderBy(a => a.id)
        .ToDictionary(a => a.id.ToString(CultureInfo.InvariantCulture), a => a));
});

app.MapPost("/api/v1/index.php/content/create/custom", async (HttpRequest r) =>
{
    var user = SessionUser(r);
    if (user == null) return Json(new { status = "401", msg = "Nicht angemeldet" }, 401);
    var f = await Form(r);
    if (!int.TryParse(f["catid"], out int catid) || !seed.categories.Any(c => c.id == catid))
        return Json(new { status = "400", msg = "Unbekannte Kategorie" }, 400);
    string up = Norm(f["publish_up"]), down = OpenEnd(f["publish_down"]) ? f["publish_down"].ToString() : Norm(f["publish_down"]);
    if (string.IsNullOrWhiteSpace(f["title"]) || up == null || down == null)
        return Json(new { status = "400", msg = "Titel oder Datum fehlt oder ist ungültig" }, 400);
    lock (gate)
    {
        var a = new Article
        {
            id = nextArticle++, catid = catid, created_by = user.id.ToString(CultureInfo.InvariantCulture),
            modified = Now(), publish_up = up == "" ? Now() : up, publish_down = down,
            featured = string.IsNullOrEmpty(f["featured"]) ? "0" : f["featured"].ToString(), title = f["title"].ToString(),
            introtext = f["introtext"].ToString(), hits = 0,
            images = string.IsNullOrEmpty(f["images"]) ? "{\"image_intro\":\"\",\"image_fulltext\":\"\"}" : f["images"].ToString(),
        };
        seed.articles.Add(a);
        return Json(new { status = "200", msg = "Artikel gespeichert", id = a.id });
    }
});

app.MapDelete("/api/v1/index.php/content/delete/{id}", (HttpRequest r, string id) =>
{
    if (SessionUser(r) == null) return Json(new { status = "401", msg = "Nicht angemeldet" }, 401);
    lock (gate)
    {
        int n = int.TryParse(id, out int i) ? seed.articles.RemoveAll(a => a.id == i) : 0;
        if (n == 0) return Json(new { status = "404", msg = "Artikel nicht gefunden" }, 404);
        seed.comments.RemoveAll(c => c.article_id == id);
        return Json(new { status = "200", msg = "Artikel gelöscht" });
    }
});

app.MapGet("/api/v1/index.php/user/login/{username}/{password}", (HttpRequest r, HttpResponse resp) =>
{
    // Each credential is one escaped path segment, decoded once (the route values keep "%2F").
    string[] path = r.HttpContext.Features.Get<IHttpRequestFeature>().RawTarget.Split('?')[0].Split('/');
    string username = Uri.UnescapeDataString(path[^2]), password = Uri.UnescapeDataString(path[^1]);
    var user = seed.users.FirstOrDefault(u => u.username == username && u.password == password);
    if (user == null) return Json(new { status = "401", msg = "Benutzername oder Passwort falsch" });
    string session = Convert.ToHexString(Guid.NewGuid().ToByteArray()).ToLowerInvariant();
    lock (gate) sessions[session] = user;
    resp.Cookies.Append(CookieName, session, new CookieOptions { Path = "/", HttpOnly = true, Expires = DateTimeOffset.Now.AddDays(30) });
    return Json(new { status = "200", msg = "Angemeldet als " + user.username, session });
});

app.MapGet("/api/v1/index.php/user/logout/{username}/{session}", (HttpRequest r, string username, string session) =>
{
    lock (gate)
    {
        sessions.Remove(session);
        if (r.Cookies.TryGetValue(CookieName, out var s)) sessions.Remove(s);
    }
    r.HttpContext.Response.Cookies.Delete(CookieName, new CookieOptions { Path = "/" });
    return Json(new { status = "200", msg = "Abgemeldet" });
});

app.MapGet("/api/v1/index.php/user", (HttpRequest r) =>
{
    var u = SessionUser(r);
    return Json(new { status = "200", username = u?.username ?? "", email = u?.email ?? "", msg = u == null ? "Nicht angemeldet" : "Angemeldet" });
});

// ---- PHP helpers ----
app.MapMethods(Helpers + "article_feedback.php", new[] { "GET", "POST" }, async (HttpRequest r) =>
{
    string action = r.Query["action"];
    if (action == "getcomments")
    {
        string articleId = r.Query["article_id"];
        lock (gate) return Json(seed.comments.Where(c => c.article_id == articleId).OrderBy(c => int.Parse(c.id, CultureInfo.InvariantCulture))
            .Select(c => new { c.id, c.comment, c.created_by, c.created_time, c.title }).ToList());
    }
    var f = await Form(r);
    if (action is not ("addcomment" or "deletecomment" or "increasehits")) return Results.BadRequest();
    if (!TokenOk(f)) return Results.StatusCode(403);
    lock (gate)
    {
        switch (action)
        {
            case "addcomment":
                string aid = f["article_id"];
                if (!seed.articles.Any(a => a.id.ToString(CultureInfo.InvariantCulture) == aid)) return Results.NotFound();
                if (string.IsNullOrWhiteSpace(f["comment"])) return Results.BadRequest();
                var c = new Comment
                {
                    id = (nextComment++).ToString(CultureInfo.InvariantCulture), article_id = aid, comment = f["comment"].ToString(),
                    created_by = f["created_by"].ToString(), created_time = Now(), title = f["title"].ToString(), ip_address = f["ip_address"].ToString(),
                };
                seed.comments.Add(c);
                return Json(new { status = "200", id = c.id });
            case "deletecomment":
                if (seed.comments.RemoveAll(x => x.id == f["commentid"]) == 0) return Results.NotFound();
                return Json(new { status = "200" });
            default: // increasehits
                var art = seed.articles.FirstOrDefault(a => a.id.ToString(CultureInfo.InvariantCulture) == f["id"]);
                if (art == null) return Results.NotFound();
                art.hits++;
                return Results.Text(art.hits.ToString(CultureInfo.InvariantCulture));
        }
    }
});

app.MapMethods(Helpers + "dpevents.php", new[] { "GET", "POST" }, async (HttpRequest r) =>
{
    string action = r.Query["action"];
    if (action == "getevents")
    {
        var now = DateTime.Now;
        lock (gate) return Json(seed.events.Where(e => NotOver(e, now)).OrderBy(e => e.start_date, StringComparer.Ordinal).ToList());
    }
    if (action == "getlocations") return Json(seed.locations);
    if (action is not ("putevent" or "deleteevent")) return Results.BadRequest();
    var f = await Form(r);
    if (!TokenOk(f)) return Results.StatusCode(403);
    lock (gate)
    {
        if (action == "deleteevent")
            return seed.events.RemoveAll(e => e.id == f["id"]) == 0 ? Results.NotFound() : Json(new { status = "200" });
        string start = Norm(f["start_date"]), end = Norm(f["end_date"]);
        if (!int.TryParse(f["catid"], out int catid) || string.IsNullOrWhiteSpace(f["title"]) || string.IsNullOrEmpty(start) || string.IsNullOrEmpty(end))
            return Json(new { status = "400", msg = "catid, title, start_date or end_date missing or invalid" }, 400);
        var ev = new Event
        {
            id = (nextEvent++).ToString(CultureInfo.InvariantCulture), catid = catid,
            category_name = seed.groups.FirstOrDefault(g => g.calendar_id == catid)?.title ?? "",
            title = f["title"].ToString(), created_by = f["created_by"].ToString(), modified = Now(), description = f["description"].ToString(), alias = f["alias"].ToString(),
            start_date = start, end_date = end,
            images = string.IsNullOrEmpty(f["images"]) ? "{\"image_intro\":\"\",\"image_full\":\"\"}" : f["images"].ToString(),
            color = f["color"].ToString(), location = seed.locations.FirstOrDefault(l => l.id == f["location_id"])?.title ?? "",
            all_day = f["all_day"] == "1" ? "1" : "0",
        };
        seed.events.Add(ev);
        return Json(new { status = "200", id = ev.id });
    }
});

app.MapGet(Helpers + "app_users.php", (HttpRequest r) => r.Query["action"] != "getusers" ? Results.BadRequest() :
    Json(new { users = seed.users.Select(u => new { u.id, u.name, u.username }), groups = seed.groups }));

app.MapGet(Helpers + "app_settings.php", (HttpRequest r) => r.Query["action"] != "getsettings" ? Results.BadRequest() : Json(seed.settings));

// ---- files ----
// The stand-in does not resize; dir is a path under the root or a whole URL on this site.
app.MapGet("/get_resized_image.php", (HttpRequest r) =>
{
    string dir = r.Query["dir"];
    if (Uri.TryCreate(dir, UriKind.Absolute, out var u) && (u.Scheme == "http" || u.Scheme == "https"))
        dir = Uri.UnescapeDataString(u.AbsolutePath);
    return ServeFile(dir);
});

app.MapFallback("{**path}", (HttpContext ctx) =>
    HttpMethods.IsGet(ctx.Request.Method) || HttpMethods.IsHead(ctx.Request.Method) ? ServeFile(ctx.Request.Path.Value) : Results.NotFound());

app.Run();

// A uniformly grey baseline JPEG (width and height multiples of 8): every block is DC 0 and EOB,
// each coded with a one-bit Huffman code.
static byte[] BlankJpeg(int w, int h)
{
    var b = new List<byte>();
    void Add(params int[] xs) { foreach (int x in xs) b.Add((byte)x); }
    Add(0xFF, 0xD8, 0xFF, 0xE0, 0, 16, 'J', 'F', 'I', 'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0); // SOI, JFIF
    Add(0xFF, 0xDB, 0, 67, 0); Add(Enumerable.Repeat(1, 64).ToArray()); // quantization table
    Add(0xFF, 0xC0, 0, 11, 8, h >> 8, h & 255, w >> 8, w & 255, 1, 1, 0x11, 0); // SOF0, one component
    foreach (int cls in new[] { 0x00, 0x10 }) // DC and AC table: one code of length 1 for symbol 0
    { Add(0xFF, 0xC4, 0, 20, cls, 1); Add(new int[15]); Add(0); }
    Add(0xFF, 0xDA, 0, 8, 1, 1, 0, 0, 63, 0); // SOS
    int bits = 2 * (w / 8) * (h / 8);
    Add(new int[bits / 8]);
    if (bits % 8 != 0) Add(0xFF >> (bits % 8));
    Add(0xFF, 0xD9); // EOI
    return b.ToArray();
}

// The seed file and the site's state (property names are the JSON field names).
class Seed
{
    public string token { get; set; } public Dictionary<string, int> settings { get; set; }
    public List<Category> categories { get; set; } public List<User> users { get; set; }
    public List<Group> groups { get; set; } public List<Article> articles { get; set; }
    public List<Comment> comments { get; set; } public List<Location> locations { get; set; }
    public List<Event> events { get; set; }
}
class Category
{
    public int id { get; set; } public string title { get; set; }
}
class User
{
    public int id { get; set; } public string name { get; set; } public string username { get; set; }
    public string password { get; set; } public string email { get; set; }
}
class Group
{
    public string title { get; set; } public int catid { get; set; } public int calendar_id { get; set; }
    public string color { get; set; } public string photo_template { get; set; }
    public List<int> members { get; set; }
}
class Article
{
    public int id { get; set; } public int catid { get; set; } public string created_by { get; set; }
    public string modified { get; set; } public string publish_up { get; set; }
    public string publish_down { get; set; } public string featured { get; set; }
    public string title { get; set; } public string introtext { get; set; } public string images { get; set; }
    public int hits { get; set; }
}
class Comment
{
    public string id { get; set; } public string article_id { get; set; } public string comment { get; set; }
    public string created_by { get; set; } public string created_time { get; set; }
    public string title { get; set; } public string ip_address { get; set; }
}
class Location
{
    public string id { get; set; } public string title { get; set; } public string city { get; set; }
    public string street { get; set; } public string number { get; set; }
}
class Event
{
    public string id { get; set; } public int catid { get; set; } public string category_name { get; set; }
    public string title { get; set; } public string created_by { get; set; }
    public string modified { get; set; } public string description { get; set; }
    public string alias { get; set; } public string start_date { get; set; }
    public string end_date { get; set; } public string images { get; set; } public string color { get; set; }
    public string location { get; set; } public string all_day { get; set; }
}
