// Stand-in for the Android host: Android.Content, Android.Content.PM, Android.OS, Android.Runtime
// and Android.Util members that the app calls.
using HeadlessPhone;

namespace Android.Content
{
    public class Context
    {
        public const string NotificationService = "notification";

        /// <summary>
        /// This stub serves only the notification service and gives null for any other name, unlike
        /// Android, which serves many system services.
        /// </summary>
        public object? GetSystemService(string name) => name == NotificationService ? Phone.NotificationManager : null;
    }

    [Flags]
    public enum ActivityFlags { ClearTop = 0x04000000, SingleTop = 0x20000000, NewTask = 0x10000000 }

    /// <summary>Keeps its target, extras and flags.</summary>
    public class Intent(Context? context, Type component)
    {
        readonly Dictionary<string, string?> extras = new();

        public Type Component { get; } = component;
        public ActivityFlags Flags { get; private set; }

        public Intent PutExtra(string name, string? value) { extras[name] = value; return this; }

        public string? GetStringExtra(string name) => extras.GetValueOrDefault(name);

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400,
        SmallestScreenSize = 0x800, Density = 0x1000
    }
}

namespace Android.OS
{
    public class Bundle { }

    public enum BuildVersionCodes { O = 26, Tiramisu = 33, UpsideDownCake = 34 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// This stub fixes the value at API 34, while a device reports its own release.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string message)
        {
            Phone.Print($"D/{tag}: {message}");
            return 0;
        }
    }
}
