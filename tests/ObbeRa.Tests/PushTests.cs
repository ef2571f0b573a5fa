/*
 * Sends push messages through the fake phone and checks what the app does with them. A message
 * that carries an EntryPoint posts a notification and opens that URL on the report page. A message
 * without one is dropped. Message builds the data payload, and Pages counts the shell navigation
 * stack to show whether a push added a page.
 */
using Plugin.Firebase.CloudMessaging;
using Color = Microsoft.Maui.Graphics.Color;

namespace ObbeRa.Tests;

public class PushTests
{
    /// <summary>
    /// Without an entry point the payload holds only a closed job status, which gives the app
    /// nothing to open.
    /// </summary>
    static Dictionary<string, string> Message(string? entryPoint) =>
        entryPoint == null ? new() { ["JobStatus"] = "Closed" } : new() { ["EntryPoint"] = entryPoint };

    static AppRun Home()
    {
        var run = AppRun.Start(registered: true);
        run.Screen<MainPage>();
        return run;
    }

    static int Pages(AppRun run) => run.Read(() => Shell.Current.Navigation.NavigationStack.Count);

    [Fact]
    public void FirebasesTokenIsStoredAndGivenToTheApp()
    {
        using var run = Home();

        var token = run.Read(() => Microsoft.Maui.Storage.Preferences.Get("DeviceToken", null));
        // The fake Firebase token has an "fcm-" prefix, and the token accessor hands back the same
        // stored value.
        Assert.StartsWith("fcm-", token);
        Assert.Equal(token, run.Service<IPushNotificationTokenAccessor>().GetTokenAsync().GetAwaiter().GetResult());
    }

    [Fact]
    public void APushWithAnEntryPointPostsANotificationAndOpensTheJob()
    {
        using var run = Home();
        var entryPoint = run.Address + "/web/self-service?companyCode=NORTHWAY";

        run.Phone.Push(Message(entryPoint), "Breakdown update", "Your patrol is 10 minutes away.");

        var notification = Assert.Single(run.Phone.Notifications);
        Assert.Equal(("default", "Breakdown update", "Your patrol is 10 minutes away."), (notification.ChannelId, notification.Title, notification.Text));
        // Colours are compared as integers, because the notification stores an int.
        Assert.Equal(Color.FromArgb("#C8102E").ToInt(), notification.Color);
        Assert.Equal(Resource.Drawable.ic_notification_small, notification.SmallIcon);
        // The content intent carries the URL as an extra, so tapping the notification can open it
        // later.
        Assert.Equal(entryPoint, notification.ContentIntent!.Intent.GetStringExtra("EntryPoint"));
        Assert.Equal(entryPoint, run.Read(() => run.Screen<ReportBreakdownPage>().GetCurrentUrl()));
    }

    [Fact]
    public void APushForThePageOnScreenOpensNoSecondPage()
    {
        using var run = Home();
        var entryPoint = run.Address + "/web/self-service?companyCode=NORTHWAY";
        run.Phone.Push(Message(entryPoint));
        run.Screen<ReportBreakdownPage>();
        var pages = Pages(run);

        // A second push for the URL already showing adds no page.
        run.Phone.Push(Message(entryPoint));
        Assert.Equal(pages, Pages(run));

        // Changing the query makes a different URL, so a new page is pushed.
        run.Phone.Push(Message(entryPoint + "&page=2"));
        run.Until(() => Pages(run) == pages + 1, "a page for the other URL");
        // All three pushes posted a notification, including the one that opened no page.
        Assert.Equal(3, run.Phone.Notifications.Count);
    }

    [Fact]
    public void APushWithoutAnEntryPointIsIgnored()
    {
        using var run = Home();

        run.Phone.Push(Message(null), "Job closed", "Your job is closed.");

        Assert.Empty(run.Phone.Notifications);
        run.Screen<MainPage>();
    }

    [Fact]
    public void TappingTheNotificationOpensItsEntryPoint()
    {
        using var run = Home();
        var entryPoint = run.Address + "/web/self-service?companyCode=NORTHWAY";
        run.Phone.Push(Message(entryPoint));
        // The absolute route clears back to home, so the report page is no longer on screen.
        run.Phone.Go("//MainPage");
        run.Screen<MainPage>();

        run.Phone.TapNotification(0);

        Assert.Equal(entryPoint, run.Read(() => run.Screen<ReportBreakdownPage>().GetCurrentUrl()));
        // Tapping a notification removes it from the phone.
        Assert.Empty(run.Phone.Notifications);
    }
}
