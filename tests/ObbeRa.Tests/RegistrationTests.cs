/*
 * Covers the two registration forms and the web registration page. In the default flow,
 * RegisterMobileDevice is reached by starting unregistered with the policy already accepted. In
 * the company-number flow, RegisterCompanyPhone opens first. Tests fill a form through the fake
 * phone and then check three things: the alerts, the devices the fake server recorded, and the
 * values saved in UserSettingsService. Those values must stay unset when the server refuses or
 * cannot be reached.
 */
namespace ObbeRa.Tests;

public class RegistrationTests
{
    /// <summary>
    /// The policy date is set before the caller's settings, so a caller can override it, and
    /// startup skips the privacy policy to reach the form.
    /// </summary>
    static AppRun OpenRegisterMobileDevice(Action<AppConfig>? configure = null, Action? settings = null)
    {
        var run = AppRun.Start(configure, () =>
        {
            UserSettingsService.PrivacyPolicyLastUpdatedDate = AppRun.PolicyDate;
            settings?.Invoke();
        });
        run.Screen<RegisterMobileDevice>();
        return run;
    }

    /// <summary>
    /// No company phone number is saved, so startup stops at RegisterCompanyPhone, which callers
    /// wait for.
    /// </summary>
    static AppRun OpenRegisterCompanyPhone() => AppRun.Start(config => config.UseCompanyNumberFlow = true);

    [Fact]
    public void RegisteringTheMobileDeviceSavesItOnTheServerAndOnThePhone()
    {
        using var run = OpenRegisterMobileDevice();

        run.Phone.Pick("HearingDifficultyPicker", "Yes");
        run.Phone.Type("PhoneNumberEntry", AppRun.Mobile);
        run.Phone.Type("PolicyNumberEntry", "nw123abc");
        // Lowercase input is shown upper-cased in the entry, and the upper-cased value is sent and
        // saved.
        Assert.Equal("NW123ABC", run.Read(() => run.Phone.Screen.FindByName<Entry>("PolicyNumberEntry").Text));
        run.Phone.Tap("Save Changes");

        run.Until(() => run.Phone.Alerts.Contains($"Registration complete: Your mobile number {AppRun.Mobile} is now registered with Northway Breakdown."), "the server's answer");
        run.Screen<MainPage>();
        var device = Assert.Single(run.Vico.Devices);
        // The server's record and the phone's settings must hold the same three values.
        Assert.Equal((AppRun.Mobile, "NW123ABC", true), (device.MobileNumber, device.PolicyNumber, device.HardOfHearing));
        Assert.Equal((AppRun.Mobile, "NW123ABC", true), run.Read(() => (UserSettingsService.MobileNumber, UserSettingsService.PolicyNumber, UserSettingsService.HardOfHearing)));
    }

    [Fact]
    public void RegisterMobileDeviceNeedsAChoiceAndANumber()
    {
        using var run = OpenRegisterMobileDevice();

        // An empty pick means no choice was made. The first save fails on the hearing question,
        // and the second fails on the blank number.
        run.Phone.Pick("HearingDifficultyPicker", "");
        run.Phone.Type("PhoneNumberEntry", AppRun.Mobile);
        run.Phone.Tap("Save Changes");
        run.Phone.Pick("HearingDifficultyPicker", "No");
        run.Phone.Type("PhoneNumberEntry", " ");
        run.Phone.Tap("Save Changes");

        // Both failures are reported as separate alerts in that order, and no device reaches the
        // server.
        Assert.Equal(["Error: Please select whether you are hard of hearing or have difficulty with speech.", "Error: Please enter a valid mobile phone number."], run.Phone.Alerts);
        Assert.Empty(run.Vico.Devices);
        run.Screen<RegisterMobileDevice>();
    }

    [Fact]
    public void RegisterMobileDeviceWordingFollowsTheCompanyType()
    {
        // The default company type gives policy-holder wording; "Membership" switches both the
        // label and the placeholder.
        using (var run = OpenRegisterMobileDevice())
            Assert.StartsWith("If you are a policy holder", run.Read(() => run.Phone.Screen.FindByName<Label>("PolicyOrMembershipLabel").Text));
        using (var run = OpenRegisterMobileDevice(config => config.CompanyType = "Membership"))
        {
            Assert.StartsWith("If you are a member", run.Read(() => run.Phone.Screen.FindByName<Label>("PolicyOrMembershipLabel").Text));
            Assert.Equal("Enter your membership number (optional)", run.Read(() => run.Phone.Screen.FindByName<Entry>("PolicyNumberEntry").Placeholder));
        }
    }

    [Fact]
    public void ALegacyPolicyNumberIsCarriedOverToTheNewKey()
    {
        // The number is stored under the legacy setting as an int.
        using var run = OpenRegisterMobileDevice(settings: () => UserSettingsService.PolicyNumberLegacy = 4711);

        Assert.Equal("4711", run.Read(() => run.Phone.Screen.FindByName<Entry>("PolicyNumberEntry").Text));
        // It is saved again as text under the PolicyNumberString preference.
        Assert.Equal("4711", run.Read(() => Microsoft.Maui.Storage.Preferences.Get("PolicyNumberString", null)));
    }

    [Fact]
    public void ARefusedOrFailedRegistrationIsReported()
    {
        // The server does not know this scheme code and refuses the registration.
        using (var run = OpenRegisterMobileDevice(config => config.SchemeCode = "NO-SUCH-SCHEME"))
        {
            run.Phone.Type("PhoneNumberEntry", AppRun.Mobile);
            run.Phone.Tap("Save Changes");
            run.Until(() => run.Phone.Alerts.Contains("Registration failed: The scheme \"NO-SUCH-SCHEME\" is not recognised."), "the server's refusal");
            Assert.Empty(run.Vico.Devices);
            // The phone is settled before the setting is read, so a null there cannot be a save
            // still waiting to happen.
            run.Phone.Settle();
            Assert.Null(run.Read(() => UserSettingsService.MobileNumber));
            run.Screen<RegisterMobileDevice>();
        }
        using (var run = OpenRegisterMobileDevice())
        {
            // The server is made unreachable after the form is open, so only the save call fails.
            run.Read(() => run.Config.VICOEndpoint = AppRun.Unreachable);
            run.Phone.Type("PhoneNumberEntry", AppRun.Mobile);
            run.Phone.Tap("Save Changes");
            run.Until(() => run.Phone.Alerts.Contains("Error: Sorry, an error has occurred, please try again later."), "the error alert");
            Assert.Null(run.Read(() => UserSettingsService.MobileNumber));
            run.Screen<RegisterMobileDevice>();
        }
    }

    [Fact]
    public void RegisteringTheCompanyPhoneSavesItOnTheServerAndOnThePhone()
    {
        using var run = OpenRegisterCompanyPhone();
        run.Screen<RegisterCompanyPhone>();

        run.Phone.Pick("HearingDifficultyPicker", "No");
        // Numbers are typed with spaces and saved exactly as typed.
        run.Phone.Type("MobileNumberEntry", "07700 900123");
        run.Phone.Type("CompanyPhoneEntry", "+44 1632 960100");
        run.Phone.Tap("Save Settings");

        run.Until(() => run.Phone.Alerts.Contains("Registration complete: Your mobile number 07700 900123 is now registered with Northway Breakdown."), "the server's answer");
        Assert.Equal("+44 1632 960100", Assert.Single(run.Vico.Devices).CompanyPhoneNumber);
        Assert.Equal(("07700 900123", "+44 1632 960100"), run.Read(() => (UserSettingsService.MobileNumber, UserSettingsService.CompanyPhoneNumber)));
        // Home, where the company-number update check now finds the number and opens the policy.
        run.Screen<PrivacyPolicy>();
    }

    /// <summary>
    /// Worked cases: 01632960123 is refused as a mobile, and +447700 90012 is too short. 1632960100
    /// starts with neither 0 nor +44, and +44 1632 96010 is too short. The last two rows write the
    /// same number once with +44 and once with 0, with spaces, and they count as equal.
    /// </summary>
    [Theory]
    [InlineData("", "07700900123", "01632960100", "Please select whether you are hard of hearing or have difficulty with speech.")]
    [InlineData("No", "01632960123", "01632960100", "Please enter a valid UK mobile number.")]
    [InlineData("No", "+447700 90012", "01632960100", "Please enter a valid UK mobile number.")]
    [InlineData("No", "07700900123", "1632960100", "Please enter a valid UK assistance phone number (starts with 0 or +44).")]
    [InlineData("No", "07700900123", "+44 1632 96010", "Please enter a valid UK assistance phone number (starts with 0 or +44).")]
    [InlineData("No", "+44 7700 900123", "07700 900123", "Your assistance number must be different from your mobile number. This should be the number you call for assistance.")]
    [InlineData("No", "07700 900123", "+44 7700 900123", "Your assistance number must be different from your mobile number. This should be the number you call for assistance.")]
    public void RegisterCompanyPhoneChecksTheForm(string hearing, string mobile, string assistance, string alert)
    {
        using var run = OpenRegisterCompanyPhone();
        run.Screen<RegisterCompanyPhone>();

        run.Phone.Pick("HearingDifficultyPicker", hearing);
        run.Phone.Type("MobileNumberEntry", mobile);
        run.Phone.Type("CompanyPhoneEntry", assistance);
        run.Phone.Tap("Save Settings");

        // Each bad form produces exactly one alert, and nothing is sent to the server.
        Assert.Equal(["Error: " + alert], run.Phone.Alerts);
        Assert.Empty(run.Vico.Devices);
    }

    [Fact]
    public void RegisterCompanyPhoneShowsTheServersRefusalOfAnUnknownNumber()
    {
        using var run = OpenRegisterCompanyPhone();
        run.Screen<RegisterCompanyPhone>();

        run.Phone.Pick("HearingDifficultyPicker", "No");
        run.Phone.Type("MobileNumberEntry", AppRun.Mobile);
        // The server does not recognise this assistance number, so it refuses.
        run.Phone.Type("CompanyPhoneEntry", "01632960999");
        run.Phone.Tap("Save Settings");

        run.Until(() => run.Phone.Alerts.Contains("Registration failed: The assistance number 01632960999 is not recognised. Please check the number you call for breakdown assistance."), "the server's refusal");
        Assert.Empty(run.Vico.Devices);
        run.Phone.Settle();
        Assert.Null(run.Read(() => UserSettingsService.CompanyPhoneNumber));
        run.Screen<RegisterCompanyPhone>();
    }

    [Fact]
    public void WebRegistrationSavesTheRegistrationIDAndAccessKey()
    {
        using var run = AppRun.Start(registered: true);
        run.Screen<MainPage>();

        // The page follows the saved registration endpoint, which completes straight away on the
        // test server.
        run.Phone.Go(nameof(RegistrationPage));

        run.Until(() => run.Phone.Alerts.Contains("Success: Registration complete!"), "the success alert");
        var (id, key) = run.Read(() => (UserSettingsService.RegistrationID, UserSettingsService.AccessKey));
        Assert.NotEqual(Guid.Empty, id);
        // The access key is 32 upper-case hex characters.
        Assert.Matches("^[0-9A-F]{32}$", key);
        run.Screen<MainPage>();
        // Once registered, the server no longer asks this ID to register.
        Assert.False(run.Service<VirtualOperatorService>().GetAppUpdatesAsync("NORTHWAY", id).GetAwaiter().GetResult().RequireRegistration);
    }

    [Fact]
    public void WebRegistrationAlertsOnABadID()
    {
        using var run = AppRun.Start(registered: true);
        run.Screen<MainPage>();
        // "42" is not a GUID, so the page reports an invalid ID.
        run.Read(() => UserSettingsService.RegistrationEndpoint = run.Address + "/web/registration-complete?registrationID=42");

        run.Phone.Go(nameof(RegistrationPage));

        run.Until(() => run.Phone.Alerts.Contains("Error: Invalid registration ID."), "the error alert");
        // RegistrationID stays Guid.Empty after the failure.
        Assert.Equal(Guid.Empty, run.Read(() => UserSettingsService.RegistrationID));
    }
}
