/*
 * Shows a modal list of assistance phone numbers and dials the one the user taps. The constructor
 * fills the list once from GetPhoneNumbers, which prefers the numbers from UserSettingsService
 * sorted by Order, then a single entry built from the configured assistance number, then a
 * built-in number. A tap opens the device dialer, then clears the selection and closes the modal.
 */
using ObbeRa.Services;
using ObbeRa.Services.VirtualOperator;

namespace ObbeRa;

public partial class CallUsModalPage : ContentPage
{
    private readonly ConfigurationService configurationService;

    public CallUsModalPage(ConfigurationService configurationService)
    {
        InitializeComponent();
        // Must be set before GetPhoneNumbers runs, because its second fallback reads Config from
        // it.
        this.configurationService = configurationService;

        // Get phone numbers from user settings, configuration or the default fallback
        var phoneNumbers = GetPhoneNumbers();

        PhoneNumberListView.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<PhoneUsContent>(phoneNumbers);

        PhoneNumberListView.ItemTapped += OnPhoneNumberTapped;
    }

    private List<PhoneUsContent> GetPhoneNumbers()
    {
        // First, try to get from UserSettingsService
        var settingsPhoneNumbers = UserSettingsService.PhoneUsContent;
        // An empty list counts as no settings, so control falls through to the configuration.
        if (settingsPhoneNumbers != null && settingsPhoneNumbers.Count > 0)
        {
            // OrderBy is a stable sort, so entries with equal Order keep their stored order.
            return settingsPhoneNumbers.OrderBy(x => x.Order).ToList();
        }

        // Fallback: Get from config service
        var phoneNumber = configurationService.Config?.AssistancePhoneNumber;
        // A null Config or a blank or whitespace-only number skips to the built-in default.
        if (!string.IsNullOrWhiteSpace(phoneNumber))
        {
            return new List<PhoneUsContent>
            {
                new PhoneUsContent
                {
                    DisplayName = "Breakdown Assistance",
                    PhoneNumber = phoneNumber,
                    Order = 0
                }
            };
        }

        // Final fallback: Default hardcoded number
        return new List<PhoneUsContent>
        {
            new PhoneUsContent
            {
                DisplayName = "Breakdown Assistance",
                PhoneNumber = "+441632960000",
                Order = 0
            }
        };
    }

    private async void OnPhoneNumberTapped(object sender, ItemTappedEventArgs e)
    {
        // Taps on items of any other type are ignored and leave the modal open.
        if (e.Item is PhoneUsContent selectedPhoneNumber)
        {
            try
            {
                // Open native phone dialer
                if (PhoneDialer.Default.IsSupported)
                {
                    PhoneDialer.Default.Open(selectedPhoneNumber.PhoneNumber);
                }
                else
                {
                    await DisplayAlert("Error", "Phone dialer is not supported on this device.", "OK");
                }
            }
            catch (FeatureNotSupportedException)
            {
                await DisplayAlert("Error", "Phone dialer is not supported on this device.", "OK");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", $"Sorry, an error has occurred, please try again later.{Environment.NewLine}({ex.Message})", "OK");
            }

            // Close the modal
            ((ListView)sender).SelectedItem = null;
            // Runs after any awaited error alert, so the modal closes whether or not dialing
            // worked.
            await Navigation.PopModalAsync();
        }
    }

    private async void OnCancelClicked(object sender, EventArgs e)
    {
        await Navigation.PopModalAsync();
    }
}
