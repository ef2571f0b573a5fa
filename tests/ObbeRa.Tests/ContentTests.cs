/*
 * Checks the content screens and the content calls behind them. The Info buttons show server HTML
 * in a web view, and a failed call leaves that view with no source. The remaining service calls
 * are made directly through run.Service. The call-us tests start an app whose server cannot be
 * reached, so only the contacts they seed appear. Rows reads the list back as name-and-number
 * strings in display order.
 */
using ObbeRa.Services.VirtualOperator;

namespace ObbeRa.Tests;

public class ContentTests
{
    [Theory]
    [InlineData("About Us", "Northway Breakdown has rescued drivers")]
    [InlineData("Cookies Policy", "We use one cookie, x-access-key")]
    [InlineData("Terms of Use", "The app is for reporting genuine breakdowns")]
    public void ContentPagesShowTheCompanysHtml(string button, string html)
    {
        using var run = AppRun.Start(registered: true);
        run.Phone.Tap("Info");
        run.Screen<InfoPage>();

        run.Phone.Tap(button);

        // Html is null until the page loads, so comparing with true treats null as not yet loaded.
        run.Until(() => run.Web.Html?.Contains(html) == true, button + " HTML");
    }

    [Fact]
    public void AFailedContentCallLeavesThePageAsItWas()
    {
        using var run = AppRun.Start(registered: true);
        run.Phone.Tap("Info");
        run.Screen<InfoPage>();
        // The endpoint is broken only after Info is shown, so only the About call fails.
        run.Read(() => run.Config.VICOEndpoint = AppRun.Unreachable);

        run.Phone.Tap("About Us");

        run.Screen<AboutUs>();
        // A null Source means the page was never given content.
        Assert.Null(run.Read(() => run.Phone.Screen.FindByName<WebView>("WebView").Source));
    }

    [Fact]
    public void TheOtherContentCallsAnswerFromTheServer()
    {
        using var run = AppRun.Start(registered: true);
        var service = run.Service<VirtualOperatorService>();

        // GetAwaiter().GetResult() blocks the test until the service call returns.
        Assert.Contains("Report your breakdown", service.GetHowItWorksAsync("NORTHWAY").GetAwaiter().GetResult().HtmlContent);
        Assert.Equal(AppRun.PolicyDate, service.GetPrivacyPolicyAsync("NORTHWAY").GetAwaiter().GetResult().LastUpdated);
        // An unknown company code comes back as an unsuccessful result rather than as an
        // exception.
        Assert.False(service.GetPrivacyPolicyAsync("NOPE").GetAwaiter().GetResult().Succeeded);
    }

    /// <summary>
    /// Makes the endpoint unreachable first and then applies the caller's configure, so a caller
    /// could still change it. The accepted policy date and the saved mobile number make startup
    /// land on home, which is awaited before Call Us is tapped.
    /// </summary>
    static AppRun OpenCallUs(Action<AppConfig>? configure = null, List<PhoneUsContent>? contacts = null)
    {
        // The update check cannot reach the server, so it saves no contacts of its own.
        var run = AppRun.Start(config => { config.VICOEndpoint = AppRun.Unreachable; configure?.Invoke(config); }, () =>
        {
            UserSettingsService.PrivacyPolicyLastUpdatedDate = AppRun.PolicyDate;
            UserSettingsService.MobileNumber = AppRun.Mobile;
            UserSettingsService.PhoneUsContent = contacts;
        });
        run.Screen<MainPage>();
        run.Phone.Tap("Call Us");
        run.Screen<CallUsModalPage>();
        return run;
    }

    /// <summary>
    /// Casts ItemsSource back to contacts and formats each row as "DisplayName PhoneNumber".
    /// </summary>
    static List<string> Rows(AppRun run) => run.Read(() =>
        ((IEnumerable<PhoneUsContent>)run.Phone.Screen.FindByName<ListView>("PhoneNumberListView").ItemsSource).Select(c => $"{c.DisplayName} {c.PhoneNumber}").ToList());

    [Fact]
    public void CallUsListsTheSavedContactsInOrderAndDialsTheTappedOne()
    {
        // Listed with Order 2 before Order 0; the screen sorts by Order, so Rescue comes first.
        using var run = OpenCallUs(contacts: [new() { DisplayName = "Claims", PhoneNumber = "01632960377", Order = 2 }, new() { DisplayName = "Rescue", PhoneNumber = "01632960100", Order = 0 }]);

        Assert.Equal(["Rescue 01632960100", "Claims 01632960377"], Rows(run));
        run.Phone.Tap("Claims");

        // Tapping a row dials only that number and closes the modal, returning to home.
        Assert.Equal(["01632960377"], run.Phone.Dialled);
        run.Screen<MainPage>();
    }

    [Fact]
    public void CallUsFallsBackToTheConfiguredNumberThenTheDefault()
    {
        // With no saved contacts, the single row uses the configured assistance number.
        using (var run = OpenCallUs())
            Assert.Equal(["Breakdown Assistance 01632960100"], Rows(run));

        // When the configured number is blank and the contact list is empty, the row falls back to
        // the default number.
        using (var run = OpenCallUs(config => config.AssistancePhoneNumber = " ", contacts: []))
        {
            Assert.Equal(["Breakdown Assistance +441632960000"], Rows(run));
            run.Phone.Tap("Cancel");
            run.Screen<MainPage>();
            // Cancel closes the modal without dialling.
            Assert.Empty(run.Phone.Dialled);
        }
    }

    [Fact]
    public void SelfServiceShowsTheSavedEndpoint()
    {
        using var run = AppRun.Start(registered: true);
        run.Screen<MainPage>();

        // Navigates by route name; the page loads the self-service endpoint saved at startup.
        run.Phone.Go(nameof(SelfService));

        run.Until(() => run.Web.Url == run.Address + "/web/self-service?companyCode=NORTHWAY" && run.Web.Html!.Contains("View your cover"), "the self-service page");
    }
}
