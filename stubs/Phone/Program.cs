// The phone: launches the app's MainLauncher activity as Android does, prints the screen, and takes one
// command a line on standard input (README.md, "Start"). After each command it waits until the app
// has settled and prints the screen between "== SCREEN" and "== END". A command that cannot be done
// prints "ERROR ..." and the phone goes on; an exception in the app crashes it ("== CRASH ...", exit 1).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Headless;
using Xamarin.Essentials;

Console.OutputEncoding = new UTF8Encoding(false);
if (Environment.GetEnvironmentVariable("APP1_BASE_URL") is string baseUrl && baseUrl.Length > 0) App1.AppConfig.BASE_URL = baseUrl;
if (Environment.GetEnvironmentVariable("APP1_FTP_HOST") is string ftpHost && ftpHost.Length > 0) App1.AppConfig.FTP_HOST = ftpHost;

Device.Start();
var launcher = typeof(App1.Droid.MainActivity).Assembly.GetTypes()
    .First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
Run(() => Device.Launch(launcher));
// A push the hub holds when the app starts (phone arguments: push TYPE ID TITLE BODY) arrives as it starts.
if (args.Length == 5 && args[0] == "push") Device.Push(args[1], args[2], args[3], args[4]);
Show();

string line;
while ((line = Console.ReadLine()) != null)
{
    line = line.Trim();
    if (line.Length == 0 || line.StartsWith("#")) continue;
    var command = line.Split(' ', 2)[0].ToLowerInvariant();
    var rest = line.Length > command.Length ? line.Substring(command.Length).Trim() : "";
    if (command == "quit") break;
    Console.WriteLine("> " + line);
    if (command == "wait") { Wait(rest); continue; }
    if (Run(() => Execute(command, rest))) Show();
}
Console.Out.Flush();
return 0;

// Splits "a b rest of line" into count words, the last taking the rest ("..." quotes a word).
static string[] Args(string rest, int count)
{
    var result = new List<string>();
    while (result.Count < count - 1 && rest.Length > 0)
    {
        string word;
        if (rest.StartsWith("\"") && rest.IndexOf('"', 1) is int end && end > 0) { word = rest.Substring(1, end - 1); rest = rest.Substring(end + 1).Trim(); }
        else { var parts = rest.Split(' ', 2); word = parts[0]; rest = parts.Length > 1 ? parts[1].Trim() : ""; }
        result.Add(word);
    }
    if (rest.Length >= 2 && rest.StartsWith("\"") && rest.EndsWith("\"")) rest = rest.Substring(1, rest.Length - 2);
    result.Add(rest);
    if (result.Count < count || result.Any(string.IsNullOrEmpty)) throw new PhoneException($"needs {count} argument(s)");
    return result.ToArray();
}

static void Execute(string command, string rest)
{
    string[] a;
    switch (command)
    {
        case "show": break;
        case "tap": a = Args(rest, 1); Ui(() => Screen.Tap(a[0])); break;
        case "type": a = Args(rest, 2); Ui(() => Screen.Type(a[0], a[1])); break;
        case "select": a = Args(rest, 2); var i = Parse(() => int.Parse(a[1])); Ui(() => Screen.Select(a[0], i)); break;
        case "tab": a = Args(rest, 1); Ui(() => Screen.Tab(a[0])); break;
        case "date": a = Args(rest, 2); var d = Parse(() => DateTime.ParseExact(a[1], "yyyy-MM-dd", CultureInfo.InvariantCulture)); Ui(() => Screen.Date(a[0], d)); break;
        case "time": a = Args(rest, 2); var t = Parse(() => TimeSpan.ParseExact(a[1], @"hh\:mm", CultureInfo.InvariantCulture)); Ui(() => Screen.Time(a[0], t)); break;
        case "toggle": a = Args(rest, 1); Ui(() => Screen.Toggle(a[0])); break;
        case "refresh": Ui(Screen.Refresh); break;
        case "link": a = Args(rest, 1); Ui(() => Screen.Link(a[0])); break;
        case "back": Ui(Device.Back); break;
        case "accept": Ui(() => Device.Answer(true)); break;
        case "cancel": Ui(() => Device.Answer(false)); break;
        case "push": a = Args(rest, 4); Device.Push(a[0], a[1], a[2], a[3]); break;
        case "message": a = Args(rest, 2); Device.Push(null, null, a[0], a[1]); break;
        case "notification": Device.TapNotification(); break;
        case "open": a = Args(rest, 2); Device.Open(a[0], a[1]); break;
        case "offline": Ui(() => Connectivity.SetNetworkAccess(NetworkAccess.None)); break;
        case "online": Ui(() => Connectivity.SetNetworkAccess(NetworkAccess.Internet)); break;
        case "sleep": Ui(Device.Sleep); break;
        case "resume": Ui(Device.Resume); break;
        default: throw new PhoneException("unknown command: " + command);
    }
}

static void Ui(Action action) => Device.Loop.Invoke(action);

static T Parse<T>(Func<T> parse)
{
    try { return parse(); }
    catch (Exception e) when (e is FormatException || e is OverflowException) { throw new PhoneException(e.Message); }
}

// Runs a command; false (after printing ERROR) if the phone could not do it. The app's own exceptions crash it.
static bool Run(Action action)
{
    try { action(); return true; }
    catch (PhoneException e)
    {
        Console.WriteLine("ERROR " + e.Message);
        return false;
    }
    catch (Exception e) { Device.Crash(e); return false; }
}

static void Show()
{
    Device.WaitIdle();
    Console.WriteLine(Device.Loop.Invoke(Screen.Render));
    Console.Out.Flush();
}

// Waits (up to 15 s) until the screen shows text.
static void Wait(string text)
{
    var until = DateTime.UtcNow.AddSeconds(15);
    while (!Device.Loop.Invoke(Screen.Render).Contains(text) && DateTime.UtcNow < until) Thread.Sleep(200);
    if (!Device.Loop.Invoke(Screen.Render).Contains(text)) Console.WriteLine("ERROR wait timed out: " + text);
    Show();
}
