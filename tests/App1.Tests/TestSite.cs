using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace App1.Tests;

// The built stand-in site (stubs/Site) on a free port with the default file root (the upload
// account's home), e.g. one per test class (IClassFixture<TestSite>); killed on Dispose.
public sealed class TestSite : IDisposable
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "app1-site");
    readonly Process process;
    public int Port { get; }
    public string BaseUrl => "http://127.0.0.1:" + Port + "/";

    public TestSite()
    {
        string dll = BuiltDll("Site");
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (string arg in new[] { dll, "--port", Port.ToString() }) start.ArgumentList.Add(arg);
        start.Environment.Remove("APP1_SITE_ROOT"); // uploads land in the default root
        var output = new StringBuilder();
        var listening = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        process = new Process { StartInfo = start, EnableRaisingEvents = true };
        process.OutputDataReceived += (s, e) =>
        {
            lock (output) output.AppendLine(e.Data);
            if (e.Data?.Contains("Site listening") == true) listening.TrySetResult(true);
        };
        process.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
        process.Exited += (s, e) => listening.TrySetResult(false);
        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        if (!listening.Task.Wait(TimeSpan.FromSeconds(30)) || !listening.Task.Result)
        {
            Dispose();
            lock (output) throw new InvalidOperationException("The Site did not start:\n" + output);
        }
    }

    // stubs/<project>/bin/<this configuration>/net10.0/<project>.dll, found above the test assembly.
    public static string BuiltDll(string project)
    {
        string config = typeof(TestSite).Assembly.GetCustomAttribute<AssemblyConfigurationAttribute>()?.Configuration ?? "Debug";
        string dll = null;
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null && !File.Exists(dll); dir = dir.Parent)
            dll = Path.Combine(dir.FullName, "stubs", project, "bin", config, "net10.0", project + ".dll");
        return File.Exists(dll) ? dll : throw new FileNotFoundException("stubs/" + project + " is not built (" + config + ")");
    }

    public void Dispose()
    {
        try { process.Kill(entireProcessTree: true); process.WaitForExit(5000); }
        catch (InvalidOperationException) { } // already gone
        process.Dispose();
    }
}
