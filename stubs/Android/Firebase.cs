// Stand-in for the Android host: the AndroidX notification builder, Firebase Cloud Messaging (its
// messaging service and messages, and the Plugin.Firebase token accessor) and the Android resource
// designer that the app calls.
using Android.App;
using Android.Content;
using HeadlessPhone;

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public class Builder(Context context, string channelId)
        {
            readonly Notification notification = new() { ChannelId = channelId };

            public Builder SetContentTitle(string? title) { notification.Title = title; return this; }
            public Builder SetContentText(string? text) { notification.Text = text; return this; }
            public Builder SetColor(int argb) { notification.Color = argb; return this; }
            public Builder SetSmallIcon(int icon) { notification.SmallIcon = icon; return this; }
            public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent? intent) { notification.ContentIntent = intent; return this; }
            /// <summary>
            /// Build returns the same Notification the setters filled, so a later setter still
            /// changes it; AndroidX builds a new one on each call.
            /// </summary>
            public Notification Build() => notification;
        }
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        public virtual void OnNewToken(string token) { }

        public virtual void OnMessageReceived(RemoteMessage message) { }
    }

    public class RemoteMessage
    {
        readonly Notification? notification;

        public RemoteMessage(IDictionary<string, string> data, string? title, string? body)
        {
            Data = data;
            if (title != null || body != null)
                notification = new Notification(title, body);
        }

        public IDictionary<string, string> Data { get; }

        public Notification? GetNotification() => notification;

        public class Notification(string? title, string? body)
        {
            public string? Title { get; } = title;
            public string? Body { get; } = body;
        }
    }
}

namespace Plugin.Firebase.CloudMessaging
{
    public interface IFirebaseCloudMessaging
    {
        Task<string> GetTokenAsync();
    }

    public static class CrossFirebaseCloudMessaging
    {
        public static IFirebaseCloudMessaging Current { get; } = new CloudMessaging();

        // Answers the token that Firebase issued to this install.
        sealed class CloudMessaging : IFirebaseCloudMessaging
        {
            /// <summary>
            /// This stub returns the token issued in StartApp, with no call to Firebase, unlike the
            /// plugin.
            /// </summary>
            public Task<string> GetTokenAsync() => Task.FromResult(Phone.FirebaseToken!);
        }
    }
}

namespace _Microsoft.Android.Resource.Designer
{
    public class ResourceConstant
    {
        public class Drawable
        {
            public const int ic_notification_small = 0x7f020000;
        }
    }
}
