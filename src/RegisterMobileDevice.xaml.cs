/*
 * Registers the phone with the virtual operator service and stores the user's contact settings.
 * The constructor fills the form from saved user settings, picks membership or policy wording from
 * the loaded configuration, and hooks the theme and text-change handlers. The save handler checks
 * the input, then sends the number, the policy or membership number, the scheme and company codes,
 * the platform name and the hearing flag. Settings are saved and the app goes to the main page
 * only after the service reports success. IsBusy is true for the whole save.
 */
using ObbeRa.Services;
using ObbeRa.Services.VirtualOperator;
using Microsoft.Maui.ApplicationModel;
using System.Net.Http.Json;
using System.Text.Json;

namespace ObbeRa;

public partial class RegisterMobileDevice : ContentPage
{
    private readonly VirtualOperatorService virtualOperatorService;
    private readonly ConfigurationService configurationService;

    public RegisterMobileDevice(VirtualOperatorService virtualOperatorService, ConfigurationService configurationService)
    {
        InitializeComponent();

        BindingContext = this;

        this.virtualOperatorService = virtualOperatorService;
        this.configurationService = configurationService;

        // A null Config makes this comparison false, so any value other than exactly "Membership"
        // gets the policy wording.
        if (configurationService.Config?.CompanyType == "Membership")
        {
            PolicyOrMembershipLabel.Text = "If you are a member and have your membership number available, please enter it below.";
            PolicyNumberEntry.Placeholder = "Enter your membership number (optional)";
        }
        else
        {
            PolicyOrMembershipLabel.Text = "If you are a policy holder and have your policy number available, please enter it below.";
            PolicyNumberEntry.Placeholder = "Enter your policy number (optional)";
        }

        PhoneNumberEntry.Text = UserSettingsService.MobileNumber;
        PolicyNumberEntry.Text = UserSettingsService.PolicyNumber;

        // Set the saved hearing difficulty value
        var hearingDifficultyItems = HearingDifficultyPicker.ItemsSource;
        if (hearingDifficultyItems != null)
        {
            // Items are matched by their string form, so if neither "Yes" nor "No" is found the
            // selection is left as it was and save will ask the user to choose.
            var selectedValue = UserSettingsService.HardOfHearing ? "Yes" : "No";
            for (int i = 0; i < hearingDifficultyItems.Count; i++)
            {
                if (hearingDifficultyItems[i]?.ToString() == selectedValue)
                {
                    HearingDifficultyPicker.SelectedIndex = i;
                    break;
                }
            }
        }

        // Set initial color based on current theme
        SetPickerColors();

        // Listen for theme changes
        Application.Current.RequestedThemeChanged += (s, e) => SetPickerColors();

        // Force uppercase for policy/membership number
        PolicyNumberEntry.TextChanged += (s, e) =>
        {
            // Setting Text raises TextChanged again, but the new value is already uppercase, so
            // the second call does nothing. For example, "ab1" becomes "AB1", and the follow-up
            // event sees no change.
            if (e.NewTextValue != null && e.NewTextValue != e.NewTextValue.ToUpper())
            {
                var entry = (Entry)s!;
                // The cursor is saved and put back because assigning Text can move it, which would
                // break typing in the middle of the value.
                var cursorPos = entry.CursorPosition;
                entry.Text = e.NewTextValue.ToUpper();
                entry.CursorPosition = cursorPos;
            }
        };
    }

    void SetPickerColors()
    {
        // With no current application this is false, so the title falls back to the light-mode
        // gray.
        var isDarkMode = Application.Current?.RequestedTheme == AppTheme.Dark;

        // Dark mode: White, Light mode: Gray
        var pickerColor = isDarkMode ? Colors.White : Colors.Gray;

        HearingDifficultyPicker.TitleColor = pickerColor;
    }


    async void OnSaveChangesClicked(object sender, EventArgs e)
    {
        IsBusy = true;
        try
        {
            // Only the exact string "Yes" counts as hard of hearing. Any other item, or no
            // selection, gives false.
            var hearingDifficulty = HearingDifficultyPicker.SelectedItem?.ToString();
            var phoneNumber = PhoneNumberEntry.Text;
            var policyNumber = PolicyNumberEntry.Text;
            // Passing null leaves the service to decide what to do with a registration that has no
            // policy ID.
            int? policyID = null;

            // The picker is checked before the phone number, so a form missing both shows only the
            // picker error first.
            if (HearingDifficultyPicker.SelectedIndex < 0)
            {
                await DisplayAlert("Error", "Please select whether you are hard of hearing or have difficulty with speech.", "OK");
                return;
            }

            if (string.IsNullOrWhiteSpace(phoneNumber))
            {
                await DisplayAlert("Error", "Please enter a valid mobile phone number.", "OK");
                return;
            }

            var platform = DeviceInfo.Platform.ToString();

            var resp = await virtualOperatorService.RegisterMobileDeviceAsync(policyID,
                policyNumber,
                configurationService.Config.SchemeCode,
                configurationService.Config.CompanyCode,
                phoneNumber, platform,
                hearingDifficulty == "Yes");

            // A null response is treated as a failed call, and a refusal shows the server's reason.
            // Local settings are only written after the service accepts the registration, so the
            // form keeps the user's input for a retry.
            if (resp == null)
            {
                await DisplayAlert("Error", "Sorry, an error has occurred, please try again later.", "OK");
                return;
            }
            if (!resp.Succeeded)
            {
                await DisplayAlert(resp.Title, resp.Message, "OK");
                return;
            }

            // Save settings
            UserSettingsService.MobileNumber = phoneNumber;
            UserSettingsService.PolicyNumber = policyNumber;
            UserSettingsService.HardOfHearing = hearingDifficulty == "Yes";

            // The success message uses the server's own title and text, and navigation waits until
            // the user dismisses it.
            await DisplayAlert(resp.Title, resp.Message, "OK");

            // Navigate to the main page
            await Shell.Current.GoToAsync("//MainPage");
        }
        finally
        {
            // This runs on the early validation returns and on exceptions too, so the page never
            // stays busy.
            IsBusy = false;
        }
    }

}
