/*
 * Android entry activity that prepares the MAUI window and notification support on launch and
 * forwards notification taps to the app's notification handler. OnCreate sets the soft-keyboard
 * mode and registers a notification channel once the base activity is built. OnNewIntent reads the
 * "EntryPoint" extra from intents that reach the already running activity and passes it to
 * whatever INotificationHandler the dependency container resolves.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using ObbeRa.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;
using AApplication = Android.App.Application;
using Application = Microsoft.Maui.Controls.Application;
namespace ObbeRa
{
    [Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, LaunchMode = LaunchMode.SingleTop,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
    public class MainActivity : MauiAppCompatActivity
    {
        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Resize mode shrinks the window when the keyboard opens, so focused inputs stay in
            // view instead of being covered.
            Application.Current!.On<Microsoft.Maui.Controls.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);
            // Create Notification Channel ("default" ID for compatibility with fcm_default_channel)
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var channel = new NotificationChannel("default", "General", NotificationImportance.Default)
                {
                    Description = "General notifications"
                };
                NotificationManager? notificationManager = (NotificationManager?)GetSystemService(NotificationService);
                notificationManager!.CreateNotificationChannel(channel);
            }
            
        }
        /// <summary>
        /// With SingleTop launch mode, an intent aimed at the activity while it is already on top
        /// arrives here instead of creating a new instance.
        /// </summary>
        protected override void OnNewIntent(Intent? intent)
        {
            base.OnNewIntent(intent);
            if (intent != null)
            {
                string? entryPoint = intent.GetStringExtra("EntryPoint");
                // GetService returns null when no handler is registered, so the null-conditional
                // call below skips handling rather than throwing.
                var notificationHandler = IPlatformApplication.Current!.Services.GetService<INotificationHandler>();
                notificationHandler?.HandleNotification(entryPoint);
            }
        }
    }
}
