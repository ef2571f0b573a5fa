/*
 * Drives the breakdown-report flow end to end. Each test starts the app as a registered phone,
 * goes from home to the connection-check screen, and then inspects four things: its status label,
 * the continue button, the fake server's job list and the job web page. StartJob links the screen
 * to the server by returning the breakdown key the app saved. Tests compare that key with the job
 * the server recorded. Values are read through run.Read, and results that arrive later are awaited
 * with run.Until before they are asserted.
 */
using Permissions = HeadlessPhone.Permissions;

namespace ObbeRa.Tests;

public class BreakdownTests
{
    /// <summary>
    /// Compared for exact equality with the status label, so any change to the app's wording must
    /// be copied here.
    /// </summary>
    const string NoJob = "There are no active breakdown reports. Please click 'Report New Breakdown' below to get assistance.";
    const string JobInProgress = "You have a breakdown in progress. If you start a new job, you will no longer be able to access your ongoing one.";

    /// <summary>
    /// Passes both arguments to AppRun.Start with registered set to true: configure adjusts the app
    /// config and settings sets stored user settings for the run. The run is returned undisposed,
    /// so the caller owns it and disposes it, as each test does with using.
    /// </summary>
    static AppRun OpenCheckConnection(Action<AppConfig>? configure = null, Action? settings = null)
    {
        var run = AppRun.Start(configure, settings, registered: true);
        // Home must be on screen before its button is tapped.
        run.Screen<MainPage>();
        run.Phone.Tap("Report Breakdown");
        run.Screen<CheckConnectionPage>();
        return run;
    }

    /// <summary>
    /// Finds the label by name on whatever page is current, so it only means something while the
    /// connection-check page is showing.
    /// </summary>
    static string Status(AppRun run) => run.Read(() => run.Phone.Screen.FindByName<Label>("StatusLabel").Text);

    static bool ContinueEnabled(AppRun run) => run.Read(() => run.Phone.Screen.FindByName<Button>("ContinueJobButton").IsEnabled);

    /// <summary>
    /// Returns the key held in UserSettingsService.VICOBreakdownKey once the report page is on
    /// screen, so it is the key of the job just started.
    /// </summary>
    static Guid StartJob(AppRun run)
    {
        run.Phone.Tap("Report New Breakdown");
        run.Screen<ReportBreakdownPage>();
        return run.Read(() => UserSettingsService.VICOBreakdownKey);
    }

    [Fact]
    public void ReportBreakdownAsksForPermissionsAndShowsThatThereIsNoJob()
    {
        using var run = OpenCheckConnection();

        // The status settles only after the connection check finishes, so it is awaited before the
        // button state is asserted.
        run.Until(() => Status(run) == NoJob, "the no-job text");
        Assert.False(ContinueEnabled(run));
        // Both permissions end up granted, which shows that opening the screen requested location
        // and notification access.
        Assert.Equal(PermissionStatus.Granted, run.Read(() => Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>().Result));
        Assert.Equal(PermissionStatus.Granted, run.Read(() => Permissions.CheckStatusAsync<Permissions.PostNotifications>().Result));
    }

    [Fact]
    public void ReportNewBreakdownStartsAJobAndShowsItsEntryPoint()
    {
        using var run = OpenCheckConnection();

        var key = StartJob(run);

        // Exactly one job must exist on the server, and its ID must equal the locally saved key.
        var job = Assert.Single(run.Vico.Jobs);
        Assert.Equal(job.ID, key);
        // The job carries the device token the app stored under the DeviceToken preference.
        Assert.Equal(run.Read(() => Microsoft.Maui.Storage.Preferences.Get("DeviceToken", null)), job.DeviceToken);
        // The page's requested URL is checked at once, while the web view's own URL is awaited on
        // the next line because loading happens later.
        Assert.Equal(job.EntryPoint, run.Read(() => ((ReportBreakdownPage)run.Phone.Screen).GetCurrentUrl()));
        run.Until(() => run.Web.Url == job.EntryPoint, "the job page");
        // Geolocation is allowed to the page because location permission was granted.
        Assert.True(run.Web.GeolocationAllowed);
    }

    [Fact]
    public void ReportNewBreakdownInTheCompanyNumberFlowStartsAJob()
    {
        // The company-number flow needs a saved company phone number, otherwise startup would stop
        // at its registration form.
        using var run = OpenCheckConnection(config => config.UseCompanyNumberFlow = true,
            () => UserSettingsService.CompanyPhoneNumber = "01632960101");

        var key = StartJob(run);

        Assert.Equal(Assert.Single(run.Vico.Jobs).ID, key);
    }

    [Fact]
    public void ReportNewBreakdownShowsTheServersRefusal()
    {
        // This mobile number is not registered on the server, so the job request is refused.
        using var run = OpenCheckConnection(settings: () => UserSettingsService.MobileNumber = "07700900999");

        // Tapped directly rather than through StartJob, because the report page never opens.
        run.Phone.Tap("Report New Breakdown");

        run.Until(() => Status(run) == "Your mobile number is not registered. Please register it in Settings before reporting a breakdown.", "the refusal");
        Assert.Empty(run.Vico.Jobs);
        // The button is enabled again after the refusal, so the user can retry.
        Assert.True(run.Read(() => run.Phone.Screen.FindByName<Button>("ReportNewBreakdownButton").IsEnabled));
    }

    [Fact]
    public void AnOpenJobCanBeContinuedAndIsOnlyReplacedAfterConfirming()
    {
        using var run = OpenCheckConnection();
        var first = StartJob(run);
        // Going back returns to the connection check, which now finds the open job and enables
        // Continue.
        run.Phone.Go("..");
        run.Until(() => ContinueEnabled(run) && Status(run) == JobInProgress, "the job in progress");

        run.Phone.Tap("Continue Job");
        Assert.Equal(run.Vico.Jobs.Single().EntryPoint, run.Read(() => run.Screen<ReportBreakdownPage>().GetCurrentUrl()));
        run.Phone.Go("..");

        // Answering false to the confirmation keeps the existing job: the key is unchanged and the
        // connection check stays on screen.
        run.Phone.AlertAnswers.Enqueue(false);
        run.Phone.Tap("Report New Breakdown");
        Assert.Equal(first, run.Read(() => UserSettingsService.VICOBreakdownKey));
        run.Screen<CheckConnectionPage>();

        // With no queued answer the alert is still shown and the flow goes ahead, so a second job
        // is made with a new key.
        run.Phone.Tap("Report New Breakdown");
        Assert.Contains("Start New Breakdown?: You have a breakdown in progress. If you start a new job, you will no longer be able to access your ongoing one. Are you sure you want to continue?", run.Phone.Alerts);
        run.Screen<ReportBreakdownPage>();
        Assert.NotEqual(first, run.Read(() => UserSettingsService.VICOBreakdownKey));
        // The first job still exists on the server; only the local key moved on to the new one.
        Assert.Equal(2, run.Vico.Jobs.Count);
    }

    [Fact]
    public void AJobThatCannotContinueOrAnUnreachableServerShowsNoJob()
    {
        // A saved key that matches no server job leads to the no-job text, and so does a server
        // that cannot be reached.
        using (var run = OpenCheckConnection(settings: () => UserSettingsService.VICOBreakdownKey = Guid.NewGuid()))
        {
            run.Until(() => Status(run) == NoJob, "the no-job text");
            Assert.False(ContinueEnabled(run));
        }
        using (var run = AppRun.Start(registered: true))
        {
            run.Screen<MainPage>();
            // The key and endpoint are changed only after home appears, so the startup update
            // check had already run against the working server.
            run.Read(() =>
            {
                UserSettingsService.VICOBreakdownKey = Guid.NewGuid();
                // Returns the assignment's value because run.Read takes a function that yields a
                // result.
                return run.Config.VICOEndpoint = AppRun.Unreachable;
            });
            run.Phone.Tap("Report Breakdown");
            // The screen type is part of the wait because Status would otherwise look for the
            // label on the previous page.
            run.Until(() => run.Phone.Screen is CheckConnectionPage && Status(run) == NoJob, "the no-job text");
        }
    }

    [Fact]
    public void TheJobPageLetsListedHostsThroughAndSendsOthersToTheBrowser()
    {
        using var run = OpenCheckConnection();
        StartJob(run);
        var entryPoint = run.Vico.Jobs.Single().EntryPoint;
        run.Until(() => run.Web.Url == entryPoint, "the job page");

        // about:blank is let through and loads in the web view.
        run.Phone.FollowLink("about:blank");
        Assert.Equal("about:blank", run.Web.Url);
        // A page on the test server's own address is also let through.
        run.Phone.FollowLink(run.Address + "/web/self-service?companyCode=NORTHWAY");
        run.Until(() => run.Web.Url == run.Address + "/web/self-service?companyCode=NORTHWAY", "the listed host's page");
        // Any other host is handed to the phone's browser, so the web view keeps the previous URL.
        run.Phone.FollowLink("https://maps.example.org/route");

        Assert.Equal(["https://maps.example.org/route"], run.Phone.OpenedUrls);
        Assert.Equal(run.Address + "/web/self-service?companyCode=NORTHWAY", run.Web.Url);
    }

    [Fact]
    public void TheJobPageGetsTheLocationOnlyWhileTheAppHoldsIt()
    {
        using var run = AppRun.Start(registered: true);
        // Set before the breakdown screen asks, so the location request is answered Denied.
        run.Phone.PermissionAnswers[typeof(Permissions.LocationWhenInUse)] = PermissionStatus.Denied;
        run.Screen<MainPage>();
        run.Phone.Tap("Report Breakdown");
        run.Screen<CheckConnectionPage>();

        StartJob(run);

        // With location denied to the app, the job page is refused geolocation as well.
        run.Until(() => run.Web.GeolocationAllowed == false, "the location refused to the page");
    }
}
