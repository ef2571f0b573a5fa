/*
 * Checks what a launch does before any user action. The app fetches updates from the server and
 * saves the endpoints and contacts they carry. It then routes to the privacy policy, registration
 * or home, depending on stored state and the chosen flow. Further tests cover accepting the
 * policy, the Settings and Info screens, and the Android window and notification-channel setup.
 */
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;
using Application = Microsoft.Maui.Controls.Application;
using Button = Microsoft.Maui.Controls.Button;

namespace ObbeRa.Tests;

public class StartupTests
{
    /// <summary>
    /// Alerts are recorded as "Title: Message", which is why the text starts with its title.
    /// </summary>
    const string StatusAlert = "Service update: Our recovery teams are busy in the north west today; response times may be longer than usual.";

    [Fact]
    public void FreshInstallSavesTheUpdatesAndOpensTheNewerPrivacyPolicy()
    {
        // No accepted policy date is stored, so the newer policy from the server opens.
        using var run = AppRun.Start();

        run.Screen<PrivacyPolicy>();
        Assert.Equal(run.Address + "/web/register?companyCode=NORTHWAY", run.Read(() => UserSettingsService.RegistrationEndpoint));
        Assert.Equal(run.Address + "/web/self-service?companyCode=NORTHWAY", run.Read(() => UserSettingsService.SelfServiceEndpoint));
        // Only the start is checked, because the saved endpoint may carry more after the path.
        Assert.StartsWith(run.Address + "/api/notifications", run.Read(() => UserSettingsService.NotificationsEndpoint));
        Assert.Equal(["Breakdown Assistance", "Customer Services", "Claims"], run.Read(() => UserSettingsService.PhoneUsContent.Select(c => c.DisplayName)));
        // A fresh install shows no alert; the status message appears only for a registered phone.
        Assert.Empty(run.Phone.Alerts);
    }

    [Fact]
    public void LaunchSendsAnUnregisteredPhoneToRegistrationAndShowsTheStatusToARegisteredOne()
    {
        // With the policy accepted but no mobile number saved, launch goes to registration.
        using (var run = AppRun.Start(settings: () => UserSettingsService.PrivacyPolicyLastUpdatedDate = AppRun.PolicyDate))
            run.Screen<RegisterMobileDevice>();

        using (var run = AppRun.Start(registered: true))
        {
            run.Until(() => run.Phone.Alerts.Contains(StatusAlert), "the status message");
            run.Screen<MainPage>();
        }
    }

    [Fact]
    public void LaunchAlertsWhenTheServerCannotBeReached()
    {
        // If the update check fails, the user gets an alert and still lands on home instead of the
        // policy.
        using var run = AppRun.Start(config => config.VICOEndpoint = AppRun.Unreachable);

        run.Until(() => run.Phone.Alerts.Contains("Error: Unable to check for updates. Please check your network connection and try again."), "the update alert");
        run.Screen<MainPage>();
    }

    [Fact]
    public void CompanyNumberFlowRegistersFirstThenSavesTheContactsInServerOrder()
    {
        // With no company phone number saved, the company-number flow opens its registration form
        // first.
        using (var run = AppRun.Start(config => config.UseCompanyNumberFlow = true))
            run.Screen<RegisterCompanyPhone>();

        using (var run = AppRun.Start(config => config.UseCompanyNumberFlow = true, () => UserSettingsService.CompanyPhoneNumber = "01632960100"))
        {
            run.Screen<PrivacyPolicy>();
            var contacts = run.Read(() => UserSettingsService.PhoneUsContent);
            // The saved contacts keep the server's order, with Order values 0 to 2.
            Assert.Equal(["Breakdown Assistance:01632960100:0", "Customer Services:01632960250:1", "Claims:01632960377:2"],
                contacts.Select(c => $"{c.DisplayName}:{c.PhoneNumber}:{c.Order}"));
        }
    }

    [Fact]
    public void CompanyNumberFlowShowsOnlyANonBlankStatus()
    {
        // A company whose status message is not blank shows it as an alert at launch.
        using (var run = AppRun.Start(config => config.UseCompanyNumberFlow = true, () =>
               {
                   UserSettingsService.CompanyPhoneNumber = "01632960100";
                   UserSettingsService.PrivacyPolicyLastUpdatedDate = AppRun.PolicyDate;
               }))
            run.Until(() => run.Phone.Alerts.Contains(StatusAlert), "the status message");

        // Harbour's status message is blank.
        using (var run = AppRun.Start(config => { config.UseCompanyNumberFlow = true; config.CompanyCode = "HARBOUR"; }, () =>
               {
                   UserSettingsService.CompanyPhoneNumber = "01632960800";
                   UserSettingsService.PrivacyPolicyLastUpdatedDate = AppRun.PolicyDate;
               }))
        {
            // With a blank message, home opens with no alert at all.
            run.Screen<MainPage>();
            Assert.Empty(run.Phone.Alerts);
        }
    }

    [Fact]
    public void AcceptingThePrivacyPolicyStoresItsDateAndReturnsHome()
    {
        using var run = AppRun.Start();
        var page = run.Screen<PrivacyPolicy>();
        run.Until(() => run.Web.Html?.Contains("Northway Breakdown uses your mobile number") == true, "the policy's HTML");

        // Accepting stores the policy's date, so the same policy will not be shown again at
        // launch.
        run.Phone.Tap("Accept");

        Assert.Equal(AppRun.PolicyDate, run.Read(() => UserSettingsService.PrivacyPolicyLastUpdatedDate));
        // Home again, which sends the unregistered phone on to registration.
        run.Screen<RegisterMobileDevice>();
    }

    [Fact]
    public void AnAcceptedPolicyShowsWithoutAccept()
    {
        using var run = AppRun.Start(registered: true);
        // A registered run already holds the accepted date, so the policy opens without an Accept
        // button.
        run.Phone.Go(nameof(PrivacyPolicy));

        run.Until(() => run.Web.Html?.Contains("Privacy Policy") == true, "the policy's HTML");
        Assert.False(run.Read(() => run.Phone.Screen.FindByName<Button>("btnAccept").IsVisible));
    }

    [Fact]
    public void SettingsOpensTheRegistrationPageOfTheActiveFlow()
    {
        // In the default flow Settings opens the mobile-device form; in the company-number flow it
        // opens the company-phone form.
        using (var run = AppRun.Start(registered: true))
        {
            run.Phone.Tap("Settings");
            run.Screen<RegisterMobileDevice>();
        }
        using (var run = AppRun.Start(config => config.UseCompanyNumberFlow = true, registered: true,
                   settings: () => UserSettingsService.CompanyPhoneNumber = "01632960100"))
        {
            run.Screen<MainPage>();
            run.Phone.Tap("Settings");
            run.Screen<RegisterCompanyPhone>();
        }
    }

    [Fact]
    public void MainActivitySetsResizeAndCreatesTheDefaultChannel()
    {
        using var run = AppRun.Start(registered: true);

        // The window is set to resize when the soft keyboard shows.
        Assert.Equal(WindowSoftInputModeAdjust.Resize, run.Read(() => Application.Current!.On<Microsoft.Maui.Controls.PlatformConfiguration.Android>().GetWindowSoftInputModeAdjust()));
        // This "default" channel is the one push notifications are posted to.
        Assert.Equal("General", run.Phone.NotificationChannels["default"].Name);
    }

    [Fact]
    public void InfoNamesTheVersionAndPlatformAndLinksToTheContentPages()
    {
        using var run = AppRun.Start(registered: true);
        run.Phone.Tap("Info");
        run.Screen<InfoPage>();

        // The label reports the app version and the platform it runs on.
        Assert.Equal("You are running version 1.0 of our app for Android.", run.Read(() => run.Phone.Screen.FindByName<Label>("PlatformLabel").Text));
        // Each Info button must open its own page, and going back must return to Info before the
        // next button is tapped.
        foreach (var (button, page) in new[] { ("About Us", typeof(AboutUs)), ("Privacy Policy", typeof(PrivacyPolicy)), ("Cookies Policy", typeof(CookiesPolicy)), ("Terms of Use", typeof(TermsOfUse)) })
        {
            run.Phone.Tap(button);
            run.Until(() => run.Phone.Screen.GetType() == page, page.Name + " on screen");
            run.Phone.Go("..");
            run.Screen<InfoPage>();
        }
    }

    [Fact]
    public void InfoHidesAboutUsInTheCompanyNumberFlow()
    {
        using var run = AppRun.Start(config => config.UseCompanyNumberFlow = true, registered: true,
            settings: () => UserSettingsService.CompanyPhoneNumber = "01632960100");
        run.Screen<MainPage>();
        run.Phone.Tap("Info");
        run.Screen<InfoPage>();

        // In the company-number flow the About Us button is hidden.
        Assert.False(run.Read(() => run.Phone.Screen.FindByName<Button>("AboutUsButton").IsVisible));
    }
}
