using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace App1.Tests;

// The Phone (stubs/Phone) as a child process on a fresh device against its own Site, driven as a
// person would: Do(command) types a line and returns all the phone printed up to the next screen.
public sealed class TestPhone : IDisposable
{
    public readonly TestSite Site = new TestSite();
    readonly Process process;
    readonly StringBuilder output = new StringBuilder();
    int read;

    public TestPhone(params string[] args)
    {
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            StandardOutputEncoding = Encoding.UTF8, StandardInputEncoding = new UTF8Encoding(false)
        };
        start.ArgumentList.Add(TestSite.BuiltDll("Phone"));
        foreach (string arg in args) start.ArgumentList.Add(arg);
        start.Environment["APP1_BASE_URL"] = Site.BaseUrl;
        start.Environment["APP1_FTP_HOST"] = "127.0.0.1";
        start.Environment["XDG_DATA_HOME"] = Path.Combine(Path.GetTempPath(), "app1-phone-" + Guid.NewGuid().ToString("N"));
        process = new Process { StartInfo = start };
        process.OutputDataReceived += (s, e) => { lock (output) { output.AppendLine(e.Data); Monitor.PulseAll(output); } };
        process.ErrorDataReceived += (s, e) => { lock (output) { output.AppendLine(e.Data); Monitor.PulseAll(output); } };
        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        Screen = Next();
    }

    // The last screen the phone printed, with what it printed before it since the last command.
    public string Screen { get; private set; }

    public string Do(string command)
    {
        process.StandardInput.WriteLine(command);
        process.StandardInput.Flush();
        return Screen = Next();
    }

    // Logs in from the settings page (logging out first if someone is logged in) and goes back.
    public void LogIn(string username, string password)
    {
        if (Do("tap ButtonShowSettings").Contains("Button#ButtonLogout")) Do("tap ButtonLogout");
        Xunit.Assert.Contains("TITLE Anmelden", Do("tap ButtonLogin"));
        Do("type InputUsername " + username);
        Do("type InputPassword " + password);
        Xunit.Assert.Contains("ALERT Anmeldung erfolgreich!: Sie sind als " + username + " angemeldet.", Do("tap Anmelden"));
        Do("accept");
        Xunit.Assert.Contains("TABS", Do("back"));
    }

    string Next()
    {
        var until = DateTime.UtcNow.AddSeconds(40);
        lock (output)
        {
            while (true)
            {
                int end = output.ToString().IndexOf("== END", read, StringComparison.Ordinal);
                if (end >= 0)
                {
                    string text = output.ToString(read, end - read);
                    read = end + 6;
                    return text;
                }
                if (process.HasExited || DateTime.UtcNow > until)
                    throw new InvalidOperationException("No screen from the phone:\n" + output.ToString(read, output.Length - read));
                Monitor.Wait(output, 200);
            }
        }
    }

    public void Dispose()
    {
        try { process.Kill(entireProcessTree: true); process.WaitForExit(5000); }
        catch (InvalidOperationException) { }
        process.Dispose();
        Site.Dispose();
    }
}
