/*
 * Shows about-us HTML fetched from the virtual operator service for the configured company code.
 * The constructor keeps both injected services, and each time the page appears it requests the
 * content again and loads the returned HTML into the web view.
 */
using ObbeRa.Services;
using ObbeRa.Services.VirtualOperator;

namespace ObbeRa;

public partial class AboutUs : ContentPage
{
    private readonly ConfigurationService configurationService;
    private readonly VirtualOperatorService virtualOperatorService;

#pragma warning disable CS8618 // Non-nullable field must contain a value when exiting constructor. Consider adding the 'required' modifier or declaring as nullable.
    public AboutUs(VirtualOperatorService virtualOperatorService, ConfigurationService configurationService)
#pragma warning restore CS8618 // Non-nullable field must contain a value when exiting constructor. Consider adding the 'required' modifier or declaring as nullable.
    {
        InitializeComponent();
        this.virtualOperatorService = virtualOperatorService;
        this.configurationService = configurationService;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // The company code is read on every appearance, so a changed configuration applies on the
        // next visit.
        AppContentResponse? resp = await virtualOperatorService.GetAboutUsAsync(configurationService.Config.CompanyCode);
        // A null response leaves the web view's current source unchanged.
        if (resp is not null)
        {
            WebView.Source = new HtmlWebViewSource()
            {
                Html = resp.HtmlContent
            };
        }
    }
}
