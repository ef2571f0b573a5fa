// Stand-in for the Android host: the headless phone. It installs the app from its assembly (with
// the AndroidManifest.xml packed in it), starts it as Android would, and lets a caller use it as a
// user would, printing and keeping what the phone shows.
using System.Collections.Concurrent;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Firebase.Messaging;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using ControlsApplication = Microsoft.Maui.Controls.Application;

namespace HeadlessPhone;

public sealed class AndroidManifest
{
    static readonly XNamespace Android = "http://schemas.android.com/apk/res/android";

    public AndroidManifest(Stream stream)
    {
        var manifest = XDocument.Load(stream).Root!;
        Package = (string?)manifest.Attribute("package") ?? "";
        VersionName = (string?)manifest.Attribute(Android + "versionName") ?? "1.0";
        VersionCode = (string?)manifest.Attribute(Android + "versionCode") ?? "1";
        Permissions = manifest.Elements("uses-permission").Select(p => (string)p.Attribute(Android + "name")!).ToHashSet();
    }

    public string Package { get; }
    public string VersionName { get; }
    public string VersionCode { get; }
    public HashSet<string> Permissions { get; }
}

public sealed class Phone
{
    static Phone? current;

    readonly Assembly app;
    FirebaseMessagingService? messagingService;
    Activity? activity;

    Phone(Assembly app)
    {
        this.app = app;
        using var stream = app.GetManifestResourceStream("AndroidManifest.xml")
            ?? throw new InvalidOperationException("The app carries no AndroidManifest.xml.");
        Manifest = new AndroidManifest(stream);
    }

    internal static Phone Current => current ?? throw new InvalidOperationException("No app is installed.");

    internal AndroidManifest Manifest { get; }
    internal HashSet<Type> Granted { get; } = new();
    internal static NotificationManager NotificationManager { get; } = new();
    internal static Dictionary<(int, Type), PendingIntent> PendingIntents { get; } = new();
    internal static CookieContainer BrowserCookies { get; private set; } = new();
    internal static string? FirebaseToken { get; private set; }

    /// <summary>Answers for the next permission requests, in place of the user's Allow.</summary>
    public Dictionary<Type, PermissionStatus> PermissionAnswers { get; } = new();

    /// <summary>Answers for the next alerts, in order; with none queued the accept button is tapped.</summary>
    public ConcurrentQueue<bool> AlertAnswers { get; } = new();

    public List<string> Alerts { get; } = new();
    public List<string> Dialled { get; } = new();
    public List<string> OpenedUrls { get; } = new();
    public List<Exception> Crashes { get; } = new();
    public IReadOnlyList<Notification> Notifications => Invoke(() => NotificationManager.Posted.Select(p => p.Notification).ToList());
    public IReadOnlyDictionary<string, NotificationChannel> NotificationChannels => NotificationManager.Channels;

    /// <summary>A fresh install: nothing stored, no notifications, no cookies, no permissions.</summary>
    public static Phone Install(Assembly app)
    {
        DispatcherProvider.SetCurrent(UiThread.Instance);
        var phone = new Phone(app);
        UiThread.Instance.Invoke(() =>
        {
            NotificationManager.Channels.Clear();
            NotificationManager.Posted.Clear();
            PendingIntents.Clear();
            BrowserCookies = new CookieContainer();
            Essentials.Install(phone);
            return current = phone;
        });
        return phone;
    }

    /// <summary>Starts the app's process: its Application class, then Firebase's first token.</summary>
    public void StartApp()
    {
        var applicationType = app.GetTypes().Single(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
        Invoke(() =>
        {
            var application = (Android.App.Application)Activator.CreateInstance(applicationType, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
            application.OnCreate();
            ((ControlsApplication)IPlatformApplication.Current!.Application).PageAppearing += (_, page) => AttachViews(page);
            return application;
        });
        var serviceType = app.GetTypes().Single(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains("com.google.firebase.MESSAGING_EVENT")));
        messagingService = (FirebaseMessagingService)Activator.CreateInstance(serviceType)!;
        FirebaseToken = "fcm-" + Guid.NewGuid().ToString("N");
        // Firebase calls its service on a worker thread, not on the main thread.
        Task.Run(() => messagingService.OnNewToken(FirebaseToken)).Wait();
        Settle();
    }

    /// <summary>Opens the app's launcher activity, as a tap on its icon does.</summary>
    public void OpenMainActivity()
    {
        var activityType = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        Invoke(() =>
        {
            activity = (Activity)Activator.CreateInstance(activityType)!;
            activity.PerformCreate(null);
            return activity;
        });
        Settle();
    }

    /// <summary>The page on screen: the top modal page, else the Shell's current page.</summary>
    public Page Screen => Invoke(() => Shell.Current.Navigation.ModalStack.LastOrDefault() ?? Shell.Current.CurrentPage);

    /// <summary>What the screen shows: the page, its texts, fields, buttons and list rows, and any web page.</summary>
    public string Describe() => Invoke(() =>
    {
        var page = Screen;
        var lines = new List<string> { $"screen: {page.GetType().Name} \"{page.Title}\"" };
        foreach (var element in Visible(page))
            lines.Add(element switch
            {
                Button button => $"  [{button.Text}]{(button.IsEnabled ? "" : " (disabled)")}",
                Label { Text.Length: > 0 } label => $"  {label.Text}",
                Entry entry => $"  {entry.StyleId}: {entry.Text}",
                Picker picker => $"  {picker.StyleId}: {picker.SelectedItem}",
                ListView list => string.Join("\n", ((ITemplatedItemsView<Cell>)list).TemplatedItems.OfType<ViewCell>()
                    .Select(cell => $"  (row) {string.Join(" ", Visible(cell.View).OfType<Label>().Select(l => l.Text))}")),
                WebView { Handler.PlatformView: Android.Webkit.WebView web } =>
                    $"  web page: {web.Url ?? "(HTML)"} {Regex.Replace(Regex.Replace(web.Html ?? "", "<head.*?</head>|<script.*?</script>|<[^>]+>", " "), @"\s+", " ")}",
                _ => ""
            });
        return string.Join("\n", lines.Where(l => l.Length > 0));
    });

    /// <summary>Taps what shows the text: a button, a label inside a tappable view, a list row.</summary>
    public void Tap(string text)
    {
        Invoke(() =>
        {
            var views = Visible(Screen).ToList();
            if (views.OfType<Button>().FirstOrDefault(b => b.Text?.Trim() == text) is { } button)
            {
                if (!button.IsEnabled)
                    throw new InvalidOperationException($"The button \"{text}\" is disabled.");
                button.SendClicked();
                return true;
            }
            if (views.OfType<Label>().FirstOrDefault(l => l.Text?.Trim() == text) is { } label)
            {
                for (Element? view = label; view != null; view = view.Parent)
                    if (view is View { GestureRecognizers: var gestures } tappable && gestures.OfType<TapGestureRecognizer>().FirstOrDefault() is { } tap)
                    {
                        typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(tap, [tappable, null]);
                        return true;
                    }
            }
            foreach (var list in views.OfType<ListView>())
            {
                var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                for (int row = 0; row < cells.Count; row++)
                    if (cells[row] is ViewCell cell && Visible(cell.View).OfType<Label>().Any(l => l.Text?.Trim() == text))
                    {
                        list.NotifyRowTapped(row, cell);
                        return true;
                    }
            }
            throw new InvalidOperationException($"Nothing on {Screen.GetType().Name} shows \"{text}\".");
        });
        Settle();
    }

    public void Type(string entryName, string text)
    {
        Invoke(() => Screen.FindByName<Entry>(entryName).Text = text);
        Settle();
    }

    public void Pick(string pickerName, string item)
    {
        Invoke(() =>
        {
            var picker = Screen.FindByName<Picker>(pickerName);
            return picker.SelectedIndex = picker.ItemsSource.IndexOf(item);
        });
        Settle();
    }

    /// <summary>Opens a route as a deep link would.</summary>
    public void Go(string route)
    {
        Invoke(() => Shell.Current.GoToAsync(route));
        Settle();
    }

    /// <summary>Follows a link in the web page on screen.</summary>
    public void FollowLink(string url)
    {
        Invoke(() =>
        {
            var webView = Visible(Screen).OfType<WebView>().Single();
            ((Android.Webkit.WebView)webView.Handler!.PlatformView!).LoadUrl(url);
            return webView;
        });
        Settle();
    }

    /// <summary>Firebase delivers a push message to the app's messaging service.</summary>
    public void Push(IDictionary<string, string> data, string? title = null, string? body = null)
    {
        Print($"[push] {string.Join(", ", data.Select(d => $"{d.Key}={d.Value}"))}");
        Task.Run(() => messagingService!.OnMessageReceived(new RemoteMessage(data, title, body))).Wait();
        Settle();
    }

    /// <summary>Taps a posted notification: its intent starts its activity, or reaches the running SingleTop one.</summary>
    public void TapNotification(int index)
    {
        Invoke(() =>
        {
            var (id, notification) = NotificationManager.Posted[index];
            if (notification.AutoCancel)
                NotificationManager.Posted.RemoveAt(index);
            var intent = notification.ContentIntent!.Intent;
            if (activity?.GetType() == intent.Component && intent.Component.GetCustomAttribute<ActivityAttribute>()?.LaunchMode == LaunchMode.SingleTop)
                activity.PerformNewIntent(intent);
            else
                (activity = (Activity)Activator.CreateInstance(intent.Component)!).PerformCreate(null);
            return id;
        });
        Settle();
    }

    /// <summary>Polls until the condition holds on the UI thread; false after the limit.</summary>
    public bool WaitFor(Func<bool> condition, int seconds = 30)
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        while (!Invoke(condition))
        {
            if (DateTime.UtcNow > until)
                return false;
            Thread.Sleep(25);
        }
        return true;
    }

    /// <summary>Runs code on the UI thread, as the app's own code runs.</summary>
    public T Invoke<T>(Func<T> function) => UiThread.Instance.Invoke(function);

    /// <summary>Waits until the UI thread has nothing queued and no async handler under way.</summary>
    public void Settle(int seconds = 30)
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        for (int quiet = 0; quiet < 3 && DateTime.UtcNow < until; Thread.Sleep(10))
            quiet = UiThread.Instance.IsIdle ? quiet + 1 : 0;
    }

    internal static Task<bool> ShowAlert(Page page, AlertArguments alert)
    {
        var phone = Current;
        var line = $"{alert.Title}: {alert.Message}";
        phone.Alerts.Add(line);
        var answer = phone.AlertAnswers.TryDequeue(out var queued) ? queued : alert.Accept != null;
        Print($"[alert] {line} [{string.Join("|", new[] { alert.Accept, alert.Cancel }.Where(b => b != null))}] -> {(answer ? alert.Accept : alert.Cancel)}");
        return Task.FromResult(answer);
    }

    internal static void Crash(Exception ex)
    {
        current?.Crashes.Add(ex);
        Print($"[crash] {ex}");
    }

    public static void Print(string line) => Console.WriteLine(line);

    // A page and its web views get their platform views when the page appears.
    static void AttachViews(Page page)
    {
        var context = IPlatformApplication.Current!.Application.Handler!.MauiContext!;
        if (page.Handler == null)
            Headless.Attach(page, new BareViewHandler(), context);
        foreach (var webView in Visible(page).OfType<WebView>().Where(w => w.Handler == null))
            Headless.Attach(webView, new HeadlessWebViewHandler(), context);
    }

    // A list's rows are reached through their ListView, as Tap and Describe do.
    static IEnumerable<Element> Visible(Element root)
    {
        if (root is VisualElement { IsVisible: false } or Cell)
            yield break;
        yield return root;
        foreach (var child in ((IVisualTreeElement)root).GetVisualChildren().OfType<Element>())
            foreach (var element in Visible(child))
                yield return element;
    }
}
