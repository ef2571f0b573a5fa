/*
 * A settings page that loads the saved mobile number, assistance number and hard-of-hearing flag
 * into its controls, then on save checks them and registers the device with the virtual operator
 * service. The checks run in a fixed order: picker selection, mobile format, assistance-number
 * format, then a test that the two numbers differ once both are put in the 44 form. Only a
 * successful server reply writes the entered values back to UserSettingsService and moves to the
 * main page. The picker title colour follows the app theme and is set again whenever the theme
 * changes.
 */
using ObbeRa.Services;
using ObbeRa.Services.VirtualOperator;
using Microsoft.Maui.Controls;
using System;
using System.Linq;

namespace ObbeRa
{
    public partial class RegisterCompanyPhone : ContentPage
    {
        private readonly VirtualOperatorService virtualOperatorService;
        private readonly ConfigurationService configurationService;

        public RegisterCompanyPhone(VirtualOperatorService virtualOperatorService, ConfigurationService configurationService)
        {
            InitializeComponent();
            BindingContext = this;
            this.virtualOperatorService = virtualOperatorService;
            this.configurationService = configurationService;

            MobileNumberEntry.Text = UserSettingsService.MobileNumber;
            CompanyPhoneEntry.Text = UserSettingsService.CompanyPhoneNumber;

            // The stored flag is matched to a picker item by its text, "Yes" or "No"; if nothing
            // matches or ItemsSource is not a list, no selection is made here, and save will
            // refuse while SelectedIndex is below zero.
            if (HearingDifficultyPicker.ItemsSource is System.Collections.IList items)
            {
                var hard = UserSettingsService.HardOfHearing ? "Yes" : "No";
                for (int i = 0; i < items.Count; i++)
                {
                    if (items[i]?.ToString() == hard)
                    {
                        HearingDifficultyPicker.SelectedIndex = i;
                        break;
                    }
                }
            }

            SetPickerColors();

            // TitleColor is set directly instead of through a theme-aware resource, so it has to
            // be set again each time the theme changes.
            Application.Current.RequestedThemeChanged += (s, e) =>
            {
                SetPickerColors();
            };
        }
        private void SetPickerColors()
        {
            Color titleColor = Application.Current.RequestedTheme == AppTheme.Dark
                ? Colors.White
                : Colors.Gray;

            HearingDifficultyPicker.TitleColor = titleColor;
        }

        /// <summary>
        /// Only digits are counted, so spaces and dashes are ignored: "07123 456789" becomes
        /// "07123456789", which starts with 07 and has 11 digits, so it passes.
        /// </summary>
        private bool IsValidUkMobile(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            var trimmed = value.Trim();
            var digits = new string(trimmed.Where(char.IsDigit).ToArray());

            // The prefix is tested on the trimmed text, so "447..." without a plus or "0044..."
            // falls through to false.
            if (trimmed.StartsWith("+44"))
            {
                return digits.StartsWith("447") && digits.Length == 12;
            }

            if (trimmed.StartsWith("07"))
            {
                return digits.Length == 11 && digits[0] == '0' && digits[1] == '7';
            }

            return false;
        }

        /// <summary>
        /// Works like the mobile check, but any digit may follow 44 or 0, so landlines pass too: 12
        /// digits after +44, or 11 digits after 0.
        /// </summary>
        private bool IsValidUkPhone(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            var trimmed = value.Trim();
            var digits = new string(trimmed.Where(char.IsDigit).ToArray());

            if (trimmed.StartsWith("+44"))
            {
                return digits.StartsWith("44") && digits.Length == 12;
            }

            return trimmed.StartsWith("0") && digits.Length == 11;
        }

        /// <summary>
        /// Used only to compare the two numbers. "07123 456789" and "+44 7123 456789" both become
        /// "447123456789", so the same number typed in two ways still counts as equal. Any other
        /// input comes back as bare digits.
        /// </summary>
        private string NormalizeUkPhone(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            var digits = new string(value.Where(char.IsDigit).ToArray());

            if (digits.StartsWith("44"))
            {
                return digits;
            }

            if (digits.StartsWith("0") && digits.Length == 11)
            {
                return "44" + digits.Substring(1);
            }

            return digits;
        }

        private async void OnSaveSettingsClicked(object sender, EventArgs e)
        {
            // The finally block clears IsBusy, so every early return after an alert also resets
            // it.
            IsBusy = true;
            try
            {
                var hearingDifficulty = HearingDifficultyPicker.SelectedItem?.ToString();
                var mobileNumber = MobileNumberEntry.Text;
                var companyPhone = CompanyPhoneEntry.Text;

                if (HearingDifficultyPicker.SelectedIndex < 0)
                {
                    await DisplayAlert("Error", "Please select whether you are hard of hearing or have difficulty with speech.", "OK");
                    return;
                }

                if (!IsValidUkMobile(mobileNumber))
                {
                    await DisplayAlert("Error", "Please enter a valid UK mobile number.", "OK");
                    return;
                }

                if (!IsValidUkPhone(companyPhone))
                {
                    await DisplayAlert("Error", "Please enter a valid UK assistance phone number (starts with 0 or +44).", "OK");
                    return;
                }

                var normalizedMobile = NormalizeUkPhone(mobileNumber);
                var normalizedCompany = NormalizeUkPhone(companyPhone);
                if (normalizedMobile == normalizedCompany)
                {
                    await DisplayAlert("Error", "Your assistance number must be different from your mobile number. This should be the number you call for assistance.", "OK");
                    return;
                }

                var platform = Microsoft.Maui.Devices.DeviceInfo.Platform.ToString();
                // The raw entered text is sent, not the normalized form. The flag is true only
                // when the selected item's text is "Yes".
                var serverResponse = await virtualOperatorService.RegisterMobileDeviceByCompanyPhoneAsync(companyPhone, mobileNumber, platform, hearingDifficulty == "Yes");
                // A null response means the registration failed; settings are kept only after the
                // server accepts, so a failed or refused call leaves the earlier saved values
                // unchanged.
                if (serverResponse == null)
                {
                    await DisplayAlert("Error", "Sorry, an error has occurred, please try again later.", "OK");
                }
                else if (!serverResponse.Succeeded)
                {
                    await DisplayAlert(serverResponse.Title, serverResponse.Message, "OK");
                }
                else
                {
                    UserSettingsService.MobileNumber = mobileNumber;
                    UserSettingsService.CompanyPhoneNumber = companyPhone;
                    UserSettingsService.HardOfHearing = hearingDifficulty == "Yes";

                    await DisplayAlert(serverResponse.Title, serverResponse.Message, "OK");
                    // "//MainPage" is an absolute Shell route, so it replaces the navigation stack
                    // instead of pushing a page onto it.
                    await Shell.Current.GoToAsync("//MainPage");
                }
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
