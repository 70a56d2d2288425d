// Stand-in for the library bindings MainActivity calls: AndroidX.Core's NotificationCompat.Builder,
// Azure Notification Hubs (WindowsAzure.Messaging.NotificationHubs), Plugin.CurrentActivity,
// FormsControls.Droid (AnimationNavigationPage's Android renderer setup) and Plugin.Permissions'
// Android PermissionsImplementation. Pushes come from the phone's `push` command (Headless.Device).
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            readonly Notification n = new Notification();

            public Builder(Context context, string channelId) { n.ChannelId = channelId; }

            public Builder SetContentTitle(string title) { n.Title = title; return this; }
            public Builder SetContentText(string text) { n.Text = text; return this; }
            public Builder SetSmallIcon(int icon) { n.SmallIcon = icon; return this; }
            public Builder SetAutoCancel(bool autoCancel) { n.AutoCancel = autoCancel; return this; }
            public Builder SetShowWhen(bool showWhen) => this;
            public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
            public Builder SetChannelId(string channelId) { n.ChannelId = channelId; return this; }
            public Notification Build() => n;
        }
    }
}

namespace WindowsAzure.Messaging.NotificationHubs
{
    public interface INotificationMessage
    {
        string Title { get; }
        string Body { get; }
        IDictionary<string, string> Data { get; }
    }

    public interface INotificationListener
    {
        void OnPushNotificationReceived(Context context, INotificationMessage message);
    }

    public static class NotificationHub
    {
        internal static INotificationListener Listener;
        internal static bool Started;

        public static void Start(Android.App.Application application, string hubName, string connectionString) { Started = true; }

        public static void SetListener(INotificationListener listener) { Listener = listener; }
    }

    internal class NotificationMessage : INotificationMessage
    {
        public string Title { get; set; }
        public string Body { get; set; }
        public IDictionary<string, string> Data { get; set; }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
    }

    class CurrentActivityImplementation : ICurrentActivity
    {
        public Activity Activity { get; set; }
        public void Init(Activity activity, Bundle bundle) { Activity = activity; }
    }
}

namespace FormsControls.Droid
{
    public static class Main
    {
        // The real call registers AnimationNavigationPage's renderer; headless pages need none.
        public static void Init(Activity activity) { }
    }
}

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        // The stand-in permission dialogs (stubs/Plugins) answer at once, so no request is pending here.
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
    }
}
