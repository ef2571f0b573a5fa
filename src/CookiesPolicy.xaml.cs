/*
 * Displays the cookies policy. On each appearance it fetches HTML for the configured company code
 * from the virtual operator service and loads it into the page's WebView.
 */
using System;
using ObbeRa.Services;

namespace ObbeRa;

public partial class CookiesPolicy : ContentPage
{
    private readonly ConfigurationService configurationService;
    private readonly VirtualOperatorService virtualOperatorService;
    
	public CookiesPolicy(VirtualOperatorService virtualOperatorService,
		ConfigurationService configurationService)
	{
		InitializeComponent();
        this.virtualOperatorService = virtualOperatorService;
        this.configurationService = configurationService;
    }

	protected override async void OnAppearing()
	{
		base.OnAppearing();

        var response = await virtualOperatorService.GetCookiesPolicyAsync(configurationService.Config.CompanyCode);

        if (response != null)
        {
            // A null response leaves whatever the WebView already shows unchanged.
            WebView.Source = new HtmlWebViewSource { Html = response.HtmlContent };
        }
    }
}
