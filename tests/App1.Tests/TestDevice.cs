using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace App1.Tests
{
    // A fresh device: the app's data folder (Preferences, cookies) in a new temp folder.
    public static class TestDevice
    {
        public static string UseFreshDataFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "app1-device-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
            return folder;
        }
    }
}
