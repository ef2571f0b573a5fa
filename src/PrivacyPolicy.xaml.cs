/*
 * Page that shows the privacy policy fetched from the virtual operator service and lets the user
 * accept it. Each time the page appears it loads the HTML for the configured company code and
 * compares the policy's update date with the date the user last accepted. The accept button
 * appears only when the policy is newer, and accepting stores the fetched date and returns to the
 * root page.
 */
using ObbeRa.Services;
using ObbeRa.Services.VirtualOperator;

namespace ObbeRa;

public partial class PrivacyPolicy : ContentPage
{
    private readonly ConfigurationService configurationService;
    private readonly VirtualOperatorService virtualOperatorService;
    /// <summary>
    /// Holds the fetched policy date so OnAcceptClicked can store it; it stays default(DateTime)
    /// until a policy is loaded.
    /// </summary>
    private DateTime PrivacyPolicyLastUpdatedDate;

    public PrivacyPolicy(VirtualOperatorService virtualOperatorService, ConfigurationService configurationService)
    {
        InitializeComponent();
        this.virtualOperatorService = virtualOperatorService;
        this.configurationService = configurationService;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        AppUpdatesResponse appUpdatesResponse = await virtualOperatorService.GetAppUpdatesAsync(configurationService.Config.CompanyCode);
        if (appUpdatesResponse.PrivacyPolicy != null)
        {
            WebView.Source = new HtmlWebViewSource { Html = appUpdatesResponse.PrivacyPolicy.HtmlContent };
            PrivacyPolicyLastUpdatedDate = appUpdatesResponse.PrivacyPolicy?.LastUpdated ?? default(DateTime);
            DateTime? lastUpdated = appUpdatesResponse.PrivacyPolicy?.LastUpdated;
            var userAcceptedPrivacyPolicy = UserSettingsService.PrivacyPolicyLastUpdatedDate;
            // A nullable comparison is false when lastUpdated is null. For example, a policy
            // updated on the 10th against a stored acceptance from the 1st shows the button.
            if (lastUpdated > userAcceptedPrivacyPolicy)
            {
                btnAccept.IsVisible = true;
            }
        }
    }

    private async void OnAcceptClicked(object sender, EventArgs e)
    {
        UserSettingsService.PrivacyPolicyLastUpdatedDate = PrivacyPolicyLastUpdatedDate;
        await Navigation.PopToRootAsync();
    }
}
