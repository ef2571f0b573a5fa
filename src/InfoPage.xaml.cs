/*
 * Shows the app's version and platform and sends each about or policy button to its Shell route,
 * hiding the about-us button when the loaded configuration enables the company-number flow.
 */
using ObbeRa.Services;

namespace ObbeRa;

public partial class InfoPage : ContentPage
{
    private readonly ConfigurationService? configurationService;

    public InfoPage(ConfigurationService configurationService)
    {
        InitializeComponent();
        this.configurationService = configurationService;
        SetPlatformInfo();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Checked on each appearance, not once in the constructor; a null service, null Config or
        // unset flag all count as false, so the button shows.
        this.AboutUsButton.IsVisible = !(configurationService?.Config?.UseCompanyNumberFlow ?? false);
    }

    private void SetPlatformInfo()
    {
        PlatformLabel.Text = $"You are running version {AppInfo.VersionString} of our app for {DeviceInfo.Platform.ToString()}.";
    }

    private async void OnAboutUsClicked(object sender, EventArgs e)
    {
        // Relative route names like this one push a page onto the current navigation stack.
        await Shell.Current.GoToAsync("AboutUs");
    }

    private async void OnPrivacyPolicyClicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("PrivacyPolicy");
    }

    private async void OnCookiesPolicyClicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("CookiesPolicy");
    }

    private async void OnTermsOfUseClicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("TermsOfUse");
    }
}
