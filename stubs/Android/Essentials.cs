// Stand-in for the Android host: the phone's side of MAUI Essentials (preferences, dialer,
// browser launcher, package and device info, runtime permissions), installed into MAUI's own
// static entry points.
using System.Reflection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace HeadlessPhone;

static class Essentials
{
    public static void Install(Phone phone)
    {
        // Preferences live only in memory here, so each Install starts with none, unlike Android,
        // where they persist in shared preferences.
        Set(typeof(Preferences), "SetDefault", new InMemoryPreferences());
        Set(typeof(PhoneDialer), "SetDefault", new Dialer(phone));
        Set(typeof(Launcher), "SetDefault", new Browser(phone));
        Set(typeof(AppInfo), "SetCurrent", new PackageInfo(phone.Manifest));
        Set(typeof(DeviceInfo), "SetCurrent", new Device());
        Set(typeof(MainThread), "SetCustomImplementation",
            () => !UiThread.Instance.IsDispatchRequired, (Action<Action>)(action => UiThread.Instance.Dispatch(action)));
    }

    // MAUI's platform setters are internal; the platform layer is the one that calls them.
    static void Set(Type type, string setter, params object[] arguments) =>
        type.GetMethod(setter, BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, arguments);

    sealed class InMemoryPreferences : IPreferences
    {
        readonly Dictionary<(string?, string), object> values = new();

        public bool ContainsKey(string key, string? sharedName) => values.ContainsKey((sharedName, key));

        public void Remove(string key, string? sharedName) => values.Remove((sharedName, key));

        public void Clear(string? sharedName)
        {
            foreach (var key in values.Keys.Where(k => k.Item1 == sharedName).ToList())
                values.Remove(key);
        }

        // As on Android, setting null removes the key.
        public void Set<T>(string key, T value, string? sharedName)
        {
            if (value is null)
                values.Remove((sharedName, key));
            else
                values[(sharedName, key)] = value;
        }

        public T Get<T>(string key, T defaultValue, string? sharedName) =>
            values.TryGetValue((sharedName, key), out var value) && value is T typed ? typed : defaultValue;
    }

    sealed class Dialer(Phone phone) : IPhoneDialer
    {
        public bool IsSupported => true;

        /// <summary>
        /// This stub only records and prints the number; Android opens the dialler app.
        /// </summary>
        public void Open(string number)
        {
            phone.Dialled.Add(number);
            Phone.Print($"[dialler] {number}");
        }
    }

    sealed class Browser(Phone phone) : ILauncher
    {
        /// <summary>
        /// Every URI counts as openable here, while Android checks that some app can handle it.
        /// </summary>
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

        public Task<bool> OpenAsync(Uri uri)
        {
            phone.OpenedUrls.Add(uri.ToString());
            Phone.Print($"[browser] {uri}");
            return Task.FromResult(true);
        }

        public Task<bool> OpenAsync(OpenFileRequest request) => Task.FromResult(false);

        public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
    }

    sealed class PackageInfo(AndroidManifest manifest) : IAppInfo
    {
        public string PackageName => manifest.Package;
        public string Name => manifest.Package;
        public string VersionString => manifest.VersionName;
        public Version Version => Version.Parse(manifest.VersionName);
        public string BuildString => manifest.VersionCode;
        /// <summary>
        /// This stub does nothing here and fixes the theme to Light; on Android this opens the
        /// app's settings, and the theme follows the system.
        /// </summary>
        public void ShowSettingsUI() { }
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    }

    /// <summary>
    /// This stub fixes every value, whatever device runs it.
    /// </summary>
    sealed class Device : IDeviceInfo
    {
        public string Model => "Headless";
        public string Manufacturer => "Headless";
        public string Name => "Headless phone";
        public string VersionString => "14";
        public Version Version => new(14, 0);
        public DevicePlatform Platform => DevicePlatform.Android;
        public DeviceIdiom Idiom => DeviceIdiom.Phone;
        public DeviceType DeviceType => DeviceType.Virtual;
    }
}

/// <summary>
/// Runtime permissions; src/ObbeRa.csproj maps the name Permissions onto this class. A request is
/// granted as if the user tapped Allow, unless a test set another answer, and only for a
/// permission that the app's manifest declares.
/// </summary>
public static class Permissions
{
    public abstract class BasePermission
    {
        internal abstract string[] AndroidPermissions { get; }
    }

    public class LocationWhenInUse : BasePermission
    {
        internal override string[] AndroidPermissions =>
            ["android.permission.ACCESS_COARSE_LOCATION", "android.permission.ACCESS_FINE_LOCATION"];
    }

    public class PostNotifications : BasePermission
    {
        internal override string[] AndroidPermissions => ["android.permission.POST_NOTIFICATIONS"];
    }

    /// <summary>
    /// This stub reports only what RequestAsync granted earlier, never the system's own state.
    /// </summary>
    public static Task<PermissionStatus> CheckStatusAsync<T>() where T : BasePermission, new() =>
        Task.FromResult(Phone.Current.Granted.Contains(typeof(T)) ? PermissionStatus.Granted : PermissionStatus.Denied);

    public static Task<PermissionStatus> RequestAsync<T>() where T : BasePermission, new()
    {
        var phone = Phone.Current;
        var status = !new T().AndroidPermissions.All(phone.Manifest.Permissions.Contains) ? PermissionStatus.Denied
            : phone.PermissionAnswers.Remove(typeof(T), out var answer) ? answer : PermissionStatus.Granted;
        if (status == PermissionStatus.Granted)
            phone.Granted.Add(typeof(T));
        Phone.Print($"[permission] {typeof(T).Name}: {status}");
        return Task.FromResult(status);
    }
}
