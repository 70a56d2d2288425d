/*
 * Starts the Android app, connects it to Azure Notification Hubs, and turns each incoming push
 * into both a tray notification and an in-app MessagingCenter "notificationReceived" message
 * carrying a four-string array. OnCreate starts the hub and registers a NotificationListener,
 * whose delegate calls back into NotificationListener_MessageReceivedHandler. That handler builds
 * the array and hands it to SendLocalNotification and SendMessageToMainPage. Tapping the tray
 * notification brings the type and id back through OnNewIntent, which sends the same message with
 * only those two entries filled.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.OS;
using Plugin.CurrentActivity;
using Xamarin.Forms.Platform.Android;
using FormsControls.Droid;
using WindowsAzure.Messaging.NotificationHubs;
using Java.Lang;
using Android.Util;
using Xamarin.Essentials;


namespace App1.Droid
{
    /// <summary>
    /// With SingleInstance, a tap on the notification reaches the already running activity through
    /// OnNewIntent instead of creating a second activity.
    /// </summary>
    [Activity(Label = "GARMEVEX", Icon = "@mipmap/icon", Theme = "@style/MainTheme", MainLauncher = true,
              LaunchMode = LaunchMode.SingleInstance, NoHistory = false,
              ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation,
              ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;
            FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;

            Window.ClearFlags(Android.Views.WindowManagerFlags.Fullscreen);
            // The current-activity plugin is initialised before base.OnCreate, and Forms.Init runs
            // before LoadApplication.
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            base.OnCreate(savedInstanceState);

            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            Main.Init(this);

            NotificationHub.Start(this.Application, AppConfig.NotificationHubName, AppConfig.ListenConnectionString);

            var notificationListener = new NotificationListener();
            NotificationHub.SetListener(notificationListener);
            // The listener holds a plain delegate field, so += chains this handler onto any that
            // are already assigned.
            notificationListener.NotificationReceived += NotificationListener_MessageReceivedHandler;

            LoadApplication(new App());


        }
        private void NotificationListener_MessageReceivedHandler(INotificationMessage message)
        {
            // The preference defaults to true, so pushes are handled until it is switched off;
            // while it is off, neither a tray notification nor an in-app message is produced.
            if (!Preferences.Get(AppConfig.PREF_KEY_ENABLE_PUSH, true))
            {
                return;
            }
            //read values from notification (a push without data has no type and id, and opens nothing)
            string type = null, id = null;
            message.Data?.TryGetValue("type", out type);
            message.Data?.TryGetValue("id", out id);
            // Index 0 is the title, 1 the body, 2 the type and 3 the id; SendLocalNotification and
            // the MainPage subscribers read these positions.
            var values = new string[4] { message.Title, message.Body, type, id };

            SendLocalNotification(values);
            SendMessageToMainPage(values);
        }
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Forwards permission results to the Permissions plugin so its pending permission
            // requests can complete.
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
        private void SendLocalNotification(string[] values)
        {
            Console.WriteLine("SendLocalNotification");

            var intent = new Android.Content.Intent(this, typeof(MainActivity));
            intent.AddFlags(Android.Content.ActivityFlags.ClearTop);
            // Only the body is stored under "message"; the title is not put on the intent.
            intent.PutExtra("message", values[1]);
            // Type and id go along, so that OnNewIntent opens the item when the notification is tapped.
            intent.PutExtra("type", values[2]);
            intent.PutExtra("id", values[3]);

            var random = new System.Random();
            // A random request code keeps each PendingIntent distinct, so a later notification
            // does not reuse an earlier one's extras.
            var requestCode = random.Next();
            var pendingIntent = PendingIntent.GetActivity(this, requestCode, intent, PendingIntentFlags.OneShot);

            var notificationBuilder = new AndroidX.Core.App.NotificationCompat.Builder(this, AppConfig.NotificationChannelName)
                .SetContentTitle(values[0])
                .SetSmallIcon(Resource.Drawable.logo)
                .SetContentText(values[1])
                .SetAutoCancel(true)
                .SetShowWhen(false)
                .SetContentIntent(pendingIntent);

            // Notification channels exist only from Android 8 (API 26); earlier versions build
            // without a channel id.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                notificationBuilder.SetChannelId(AppConfig.NotificationChannelName);
            }

            NotificationManager notificationManager = NotificationManager.FromContext(this);

            // Every notification uses id 0, so a new push replaces the previous one in the tray
            // instead of stacking.
            notificationManager.Notify(0, notificationBuilder.Build());
        }

        private void SendMessageToMainPage(string[] values)
        {
            //send message to currently running app
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                // The send is posted to the main thread because subscribers on the Forms side may
                // update UI.
                Xamarin.Forms.MessagingCenter.Send<Xamarin.Forms.Application, string[]>(Xamarin.Forms.Application.Current, "notificationReceived", values);
            });
        }
        protected override void OnNewIntent(Android.Content.Intent intent)
        {
            Console.WriteLine("OnNewIntent: " + intent.Extras?.ToString());

            if (intent.Extras != null)
            {
                // Title and body stay empty strings, so a tap sends only type and id in positions
                // 2 and 3.
                var values = new string[4] { "","","","" };                
                var type = intent.Extras.GetString("type");
                var id = intent.Extras.GetString("id");

                // Both extras must be non-empty; for example, an intent with only "message" set,
                // or a push that lacked an id, sends nothing.
                if (type?.Length > 0 && id?.Length > 0)
                {
                    values[2] = type;
                    values[3] = id;
                    Console.WriteLine("Found values in intent. Calling MainPage");
                    //send message to current open MainPage
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        Xamarin.Forms.MessagingCenter.Send<Xamarin.Forms.Application, string[]>(Xamarin.Forms.Application.Current, "notificationReceived", values);
                    });
                }
            }
            base.OnNewIntent(intent);
        }



    }
    /// <summary>
    /// Adapts the hub's Java listener interface to a .NET delegate so the activity can receive
    /// pushes.
    /// </summary>
    public class NotificationListener : Java.Lang.Object, INotificationListener
    {
        void INotificationListener.OnPushNotificationReceived(Android.Content.Context context, INotificationMessage message)
        {
            var extras = message.Data;
            if (extras != null)
            {
                foreach (var extra in extras)
                {
                    Log.Debug("AZURE-NOTIFICATION-HUBS", "Key: {0}, Value: {1}", extra.Key, extra.Value);
                }
            }
            // Every data key and value is logged first; with no delegate assigned, the push is
            // only logged.
            NotificationReceived?.Invoke(message);
        }

        public delegate void NotificationReceivedHandler(INotificationMessage message);
        public NotificationReceivedHandler NotificationReceived;
    }
}
