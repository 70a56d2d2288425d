// Stand-in for Xamarin.Forms.Platform.Android (Forms.Init, FormsAppCompatActivity): the headless Forms
// platform. Forms.Init gives Xamarin.Forms its platform services (main thread, timers, sizes, opening
// links), the phone's screen size and the system resources; LoadApplication hands the app to
// Headless.Device, which shows its MainPage on the screen that the phone prints.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            if (IsInitialized) return;
            Device.PlatformServices = new Headless.PlatformServices();
            Device.Info = new Headless.PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, Headless.SystemResources>();
            DependencyService.Register<IDeserializer, Headless.Deserializer>();
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application) => Headless.Device.LoadApplication(application);
    }
}

namespace Headless
{
    using Xamarin.Forms;

    class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => SynchronizationContext.Current != Device.Loop;
        public string RuntimePlatform => Xamarin.Forms.Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Device.Loop.Post(_ => action(), null);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Device.Loop.Post(__ =>
            {
                if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan); else timer.Dispose();
            }, null), null, interval, Timeout.InfiniteTimeSpan);
        }

        public void OpenUriAction(Uri uri) => Console.WriteLine("OPENED " + uri);

        public Ticker CreateTicker() => new PhoneTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => new NoStore();
        public void QuitApplication() { Console.WriteLine("QUIT"); Environment.Exit(0); }
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(double.IsInfinity(widthConstraint) ? 100 : widthConstraint, 40));

        // Android's sizes in sp.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22, NamedSize.Body => 16,
            NamedSize.Caption => 12, NamedSize.Title => 24, NamedSize.Subtitle => 16, NamedSize.Header => 96, _ => 14,
        };
    }

    // UriImageSource's image cache; nothing loads images on the headless screen, so it keeps nothing.
    class NoStore : IIsolatedStorageFile
    {
        public Task CreateDirectoryAsync(string path) => Task.CompletedTask;
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(false);
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(false);
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(DateTimeOffset.Now);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new MemoryStream());
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new MemoryStream());
    }

    // Animation frames, ~60 a second, on the main thread while an animation runs.
    class PhoneTicker : Ticker
    {
        Timer timer;
        protected override void EnableTimer() =>
            timer = new Timer(_ => Device.Loop.Post(__ => SendSignals(), null), null, 16, 16);
        protected override void DisableTimer() { timer?.Dispose(); timer = null; }
    }

    // A phone's screen: 1080 x 2280 pixels at 3x, so 360 x 760 scaled.
    class PhoneInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 2280);
        public override Size ScaledScreenSize => new Size(360, 760);
        public override double ScalingFactor => 3;
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var styles = new ResourceDictionary();
            foreach (var key in new[] { Xamarin.Forms.Device.Styles.TitleStyleKey, Xamarin.Forms.Device.Styles.SubtitleStyleKey,
                Xamarin.Forms.Device.Styles.BodyStyleKey, Xamarin.Forms.Device.Styles.CaptionStyleKey,
                Xamarin.Forms.Device.Styles.ListItemTextStyleKey, Xamarin.Forms.Device.Styles.ListItemDetailTextStyleKey })
                styles[key] = new Style(typeof(Label));
            return styles;
        }
    }

    // Application.Properties, kept for the run.
    class Deserializer : IDeserializer
    {
        IDictionary<string, object> saved = new Dictionary<string, object>();
        public Task<IDictionary<string, object>> DeserializePropertiesAsync() => Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>(saved));
        public Task SerializePropertiesAsync(IDictionary<string, object> properties) { saved = new Dictionary<string, object>(properties); return Task.CompletedTask; }
    }
}
