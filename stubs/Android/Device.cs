// Stand-in for the Android device around the app: the activity Android launches, the main thread, the
// status bar's notifications, the push channel of the notification hub, alert dialogs, the app going to
// the background and back, and Appearing/Disappearing as pages come on and leave the screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using WindowsAzure.Messaging.NotificationHubs;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Application = Xamarin.Forms.Application;

namespace Headless
{
    public class PhoneException : Exception
    {
        public PhoneException(string message) : base(message) { }
    }

    public static class Device
    {
        static readonly object alertSubscriber = new object();
        static readonly List<(int Id, Notification Notification)> notifications = new List<(int, Notification)>();
        static List<Page> shown = new List<Page>();

        public static MainLoop Loop { get; private set; }
        public static Activity Activity { get; private set; }
        public static Application App { get; private set; }
        public static bool Asleep { get; private set; }
        // Alerts on screen, the newest last (it lies on top).
        public static List<AlertArguments> Alerts { get; } = new List<AlertArguments>();

        public static void Start()
        {
            AppDomain.CurrentDomain.UnhandledException += (s, e) => Crash(e.ExceptionObject as Exception);
            Loop = new MainLoop();
            Loop.AfterItem += SyncPages;
        }

        // Android starts the activity: OnCreate(null) on the main thread.
        public static void Launch(Type activityType) => Loop.Invoke(() =>
        {
            Activity = (Activity)Activator.CreateInstance(activityType);
            Activity.PerformCreate(null);
        });

        internal static void LoadApplication(Application app)
        {
            App = app;
            Application.Current = app;
            MessagingCenter.Subscribe<Page, AlertArguments>(alertSubscriber, Page.AlertSignalName, (page, args) => Alerts.Add(args));
            // Start comes after OnCreate returns, as Android's OnStart does; the MainPage then appears.
            Loop.Post(_ => app.SendStart(), null);
        }

        public static void WaitIdle() => Loop.WaitIdle(() => Alerts.Count > 0);

        public static void Crash(Exception e)
        {
            Console.Out.Flush();
            Console.WriteLine("== CRASH " + e);
            Console.Out.Flush();
            Environment.Exit(1);
        }

        // The chain of pages on screen: MainPage, the navigation's top page, a tabbed page's current tab.
        internal static List<Page> ShownChain()
        {
            var chain = new List<Page>();
            for (var page = App?.MainPage; page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
                chain.Add(page);
            return chain;
        }

        static IEnumerable<Page> AllPages(Page page)
        {
            if (page == null) yield break;
            yield return page;
            foreach (var child in ((IElementController)page).LogicalChildren.OfType<Page>())
                foreach (var p in AllPages(child)) yield return p;
        }

        // After each piece of main-thread work: pages in the app's tree get their "renderer" (so their
        // alerts show), and pages that came on or left the screen get Appearing/Disappearing.
        static void SyncPages()
        {
            if (App == null) return;
            for (int round = 0; round < 10; round++)
            {
                foreach (var page in AllPages(App.MainPage).Where(p => !p.IsPlatformEnabled).ToList())
                    page.IsPlatformEnabled = true;
                var now = ShownChain();
                if (now.SequenceEqual(shown)) return;
                var old = shown;
                shown = now;
                foreach (var page in old.Where(p => !now.Contains(p)).Reverse()) page.SendDisappearing();
                foreach (var page in now.Where(p => !old.Contains(p))) page.SendAppearing();
            }
        }

        public static void Answer(bool accept)
        {
            var alert = Alerts.LastOrDefault() ?? throw new PhoneException("no alert on screen");
            if (accept && alert.Accept == null && alert.Cancel != null) accept = false;   // its only button
            Alerts.Remove(alert);
            alert.SetResult(accept);
        }

        // The hardware back button: an open alert is cancelled; else the app handles it, or it leaves the screen.
        public static void Back()
        {
            if (Alerts.Count > 0) { Answer(false); return; }
            if (App.MainPage.SendBackButtonPressed()) return;
            Console.WriteLine("HOME the app left the screen");
            Sleep();
        }

        public static void Sleep()
        {
            if (Asleep) return;
            Asleep = true;
            App.SendSleep();
        }

        public static void Resume()
        {
            if (!Asleep) return;
            Asleep = false;
            App.SendResume();
        }

        internal static void Notify(int id, Notification notification)
        {
            lock (notifications)
            {
                notifications.RemoveAll(n => n.Id == id);
                notifications.Add((id, notification));
            }
            Console.WriteLine("NOTIFICATION " + notification.Title + ": " + notification.Text);
        }

        // A push arrives: the hub's listener is called on a background thread, as Firebase's service does.
        // Without a type its data are empty.
        public static void Push(string type, string id, string title, string body)
        {
            var listener = NotificationHub.Listener ?? throw new PhoneException("no notification hub listener");
            var message = new NotificationMessage { Title = title, Body = body, Data = type == null ? new Dictionary<string, string>() : new Dictionary<string, string> { ["type"] = type, ["id"] = id } };
            var thread = new Thread(() => listener.OnPushNotificationReceived(Android.App.Application.Instance, message)) { Name = "push" };
            thread.Start();
            thread.Join();
        }

        // Tapping the newest notification in the status bar delivers its PendingIntent to the activity.
        public static void TapNotification()
        {
            Notification n;
            lock (notifications)
            {
                if (notifications.Count == 0) throw new PhoneException("no notification in the status bar");
                n = notifications[^1].Notification;
                if (n.AutoCancel) notifications.RemoveAt(notifications.Count - 1);
            }
            if (n.ContentIntent == null) return;
            Console.WriteLine("NOTIFICATION TAPPED " + n.Title);
            Deliver(n.ContentIntent.Intent);
        }

        // Tapping a push that came while the app was in the background: its data travel as intent extras.
        public static void Open(string type, string id) =>
            Deliver(new Intent(Android.App.Application.Instance, Activity.GetType()).PutExtra("type", type).PutExtra("id", id));

        static void Deliver(Intent intent) => Loop.Invoke(() =>
        {
            Activity.PerformNewIntent(intent);
            Resume();   // the activity comes to the front
        });
    }
}
