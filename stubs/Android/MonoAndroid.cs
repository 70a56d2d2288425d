// Stand-in for Mono.Android: the members of the Android API that MainActivity calls (Activity and
// ActivityAttribute, Application, Context, Intent, PendingIntent, NotificationManager, Notification,
// Bundle, Build.VERSION, Window, Log, GeneratedEnumAttribute, Java.Lang.Object). The device behind them
// is Headless.Device.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose() { }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute { }
}

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object { }

    [Flags]
    public enum ActivityFlags { ClearTop = 0x4000000, NewTask = 0x10000000, SingleTop = 0x20000000 }

    public class Intent : Java.Lang.Object
    {
        readonly Dictionary<string, string> extras = new Dictionary<string, string>();

        public Intent(Context packageContext, Type type) { Component = type; }

        public Type Component { get; }
        public ActivityFlags Flags { get; private set; }

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }

        public Android.OS.Bundle Extras => extras.Count == 0 ? null : new Android.OS.Bundle(extras);
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    [Flags]
    public enum ConfigChanges { Locale = 4, KeyboardHidden = 0x20, Orientation = 0x80, UiMode = 0x200, ScreenSize = 0x400 }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, string> values;

        public Bundle() : this(new Dictionary<string, string>()) { }
        internal Bundle(IDictionary<string, string> values) { this.values = new Dictionary<string, string>(values); }

        public string GetString(string key) => values.TryGetValue(key, out var v) ? v : null;

        public override string ToString() => "Bundle[{" + string.Join(", ", values.Select(kv => kv.Key + "=" + kv.Value)) + "}]";
    }

    public enum BuildVersionCodes { Lollipop = 21, O = 26, Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }
}

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags { KeepScreenOn = 0x80, Fullscreen = 0x400, ForceNotFullscreen = 0x800 }

    public class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; } = WindowManagerFlags.Fullscreen;

        public void ClearFlags(WindowManagerFlags flags) { Flags &= ~flags; }
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string format, params object[] args)
        {
            var line = "D/" + tag + ": " + string.Format(format, args);
            Console.WriteLine(line);
            return line.Length;
        }
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.OS;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public bool NoHistory { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    public class Application : Context
    {
        public static Application Instance { get; } = new Application();
    }

    public class Activity : Context
    {
        public Android.Views.Window Window { get; } = new Android.Views.Window();
        public Application Application => Application.Instance;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnNewIntent(Intent intent) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults) { }

        internal void PerformCreate(Bundle bundle) => OnCreate(bundle);
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
    }

    [Flags]
    public enum PendingIntentFlags { OneShot = 0x40000000, NoCreate = 0x20000000, CancelCurrent = 0x10000000, UpdateCurrent = 0x8000000, Immutable = 0x4000000 }

    public class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Intent intent, PendingIntentFlags flags) { Intent = intent; Flags = flags; }

        internal Intent Intent { get; }
        internal PendingIntentFlags Flags { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent, flags);
    }

    public class Notification : Java.Lang.Object
    {
        internal string Title, Text, ChannelId;
        internal int SmallIcon;
        internal bool AutoCancel;
        internal PendingIntent ContentIntent;
    }

    public class NotificationManager : Java.Lang.Object
    {
        static readonly NotificationManager instance = new NotificationManager();

        public static NotificationManager FromContext(Context context) => instance;

        public void Notify(int id, Notification notification) => Headless.Device.Notify(id, notification);
    }
}
