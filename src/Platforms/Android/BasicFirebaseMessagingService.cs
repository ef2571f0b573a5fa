/*
 * Receives Firebase Cloud Messaging callbacks on Android. Each new registration token is saved to
 * preferences under DeviceToken. Each incoming message that carries an EntryPoint data value is
 * both posted as a system notification and passed to the registered INotificationHandler. Tapping
 * that notification opens MainActivity with the same EntryPoint as an intent extra. Messages
 * without an EntryPoint are dropped here, even when they have a title and body.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using AndroidX.Core.App;
using ObbeRa.Services;
using Firebase.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;
using NavigationPage = Microsoft.Maui.Controls.NavigationPage;

namespace ObbeRa.Platforms.Android
{
    [Service(Name = "com.fentalio.BasicFirebaseMessagingService", Exported = true), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class BasicFirebaseMessagingService : FirebaseMessagingService
    {
        private const string TAG = "BasicFirebaseMsgService";

        public override void OnNewToken(string token)
        {
            base.OnNewToken(token);

            Log.Debug(TAG, "FCM token: " + token);

            // store the token
            Preferences.Set("DeviceToken", token);

        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            base.OnMessageReceived(message);

            var title = message.GetNotification()?.Title;
            var body = message.GetNotification()?.Body;
            string entryPoint = null;

            if (message.Data != null)
            {
                message.Data.TryGetValue("EntryPoint", out entryPoint);
            }

            // Both the notification and the handler call depend on this check; title and body may
            // still be null if the message had no notification part.
            if (entryPoint != null)
            {

                ShowNotification(title, body, entryPoint);

                var notificationHandler = Microsoft.Maui.IPlatformApplication.Current.Services.GetService<INotificationHandler>();
                // The handler is resolved from the MAUI service container on each message; when
                // none is registered the call is skipped.
                notificationHandler?.HandleNotification(entryPoint);
            }

        }

        private void ShowNotification(string title, string body, string entryPoint = null)
        {
            var intent = new Intent(this, typeof(MainActivity));
            if (!string.IsNullOrEmpty(entryPoint))
            {
                intent.PutExtra("EntryPoint", entryPoint);
            }

            intent.AddFlags(ActivityFlags.ClearTop);
            // Request code 0 with UpdateCurrent makes all these notifications share one pending
            // intent, so its EntryPoint extra is replaced by the one from the latest notification.
            var pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent);

            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            var channelId = "default";

            // Create notification channel for Android 8.0 and above
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var channel = new NotificationChannel(channelId, "General", NotificationImportance.Default)
                {
                    Description = "General notifications"
                    // We intentionally do not set channel color, icons etc.
                };
                // Runs on every notification; Android keeps a channel that already exists under
                // this ID rather than creating a second one.
                notificationManager.CreateNotificationChannel(channel);
            }


            var backgroundColor = (Microsoft.Maui.Graphics.Color)Microsoft.Maui.Controls.Application.Current.Resources["Primary"];

            // Create a notification builder
            var builder = new NotificationCompat.Builder(this, channelId)
                .SetContentTitle(title)
                .SetContentText(body)
                .SetColor(backgroundColor.ToInt())
                .SetSmallIcon(Resource.Drawable.ic_notification_small)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent);

            // Display the notification
            notificationManager.Notify(new Random().Next(), builder.Build());

        }
    }
}
