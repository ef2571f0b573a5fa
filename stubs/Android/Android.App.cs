// Stand-in for the Android host: the Android.App members that the app calls (application,
// activity and service bases, their manifest attributes, notifications and pending intents).
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using HeadlessPhone;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string? Theme { get; set; }
        public bool MainLauncher { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string? Name { get; set; }
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute(string[] actions) : Attribute
    {
        public string[] Actions { get; } = actions;
    }

    public class Application : Context
    {
        public Application(IntPtr handle, JniHandleOwnership ownership) { }

        public virtual void OnCreate() { }
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle? savedInstanceState) { }

        protected virtual void OnResume() { }

        protected virtual void OnNewIntent(Intent? intent) { }

        // The system's side of the activity lifecycle, called by the phone.
        internal void PerformCreate(Bundle? savedInstanceState) { OnCreate(savedInstanceState); OnResume(); }

        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
    }

    public class Service : Context { }

    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4 }

    public class NotificationChannel(string id, string name, NotificationImportance importance)
    {
        public string Id { get; } = id;
        public string Name { get; } = name;
        public NotificationImportance Importance { get; } = importance;
        public string? Description { get; set; }
    }

    public class Notification
    {
        public string? ChannelId { get; internal set; }
        public string? Title { get; internal set; }
        public string? Text { get; internal set; }
        public int Color { get; internal set; }
        public int SmallIcon { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public PendingIntent? ContentIntent { get; internal set; }
    }

    /// <summary>The app's notification manager: keeps its channels and the notifications on show.</summary>
    public class NotificationManager
    {
        public Dictionary<string, NotificationChannel> Channels { get; } = new();
        public List<(int Id, Notification Notification)> Posted { get; } = new();

        // Creating a channel that exists already changes nothing, as on Android.
        public void CreateNotificationChannel(NotificationChannel channel) => Channels.TryAdd(channel.Id, channel);

        public void Notify(int id, Notification notification)
        {
            // Android 8.0 and later drops a notification whose channel does not exist.
            if (notification.ChannelId == null || !Channels.ContainsKey(notification.ChannelId))
            {
                Phone.Print($"[notification dropped] no channel \"{notification.ChannelId}\"");
                return;
            }
            Posted.RemoveAll(p => p.Id == id);
            Posted.Add((id, notification));
            Phone.Print($"[notification] {notification.Title}: {notification.Text} ({notification.ContentIntent?.Intent.GetStringExtra("EntryPoint")})");
        }
    }

    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 0x08000000, Immutable = 0x04000000 }

    public class PendingIntent
    {
        PendingIntent(Intent intent) => Intent = intent;

        public Intent Intent { get; private set; }

        /// <summary>
        /// As on Android, one PendingIntent stands for each request code and target; UpdateCurrent
        /// gives the existing one the new intent's extras.
        /// </summary>
        public static PendingIntent GetActivity(Context? context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            var key = (requestCode, intent.Component);
            if (!Phone.PendingIntents.TryGetValue(key, out var pending))
                Phone.PendingIntents[key] = pending = new PendingIntent(intent);
            else if (flags.HasFlag(PendingIntentFlags.UpdateCurrent))
                pending.Intent = intent;
            return pending;
        }
    }
}
