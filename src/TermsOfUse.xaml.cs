/*
 * Shows the terms of use. Each time the page appears, it asks VirtualOperatorService for the
 * content for the configured company code and renders the returned HTML in the web view.
 */
using ObbeRa.Services;
using ObbeRa.Services.VirtualOperator;

namespace ObbeRa;

public partial class TermsOfUse : ContentPage
{
	private readonly ConfigurationService configurationService;
	private readonly VirtualOperatorService virtualOperatorService;

	public TermsOfUse(VirtualOperatorService virtualOperatorService, ConfigurationService configurationService)
	{
		InitializeComponent();

		this.virtualOperatorService = virtualOperatorService;
		this.configurationService = configurationService;
	}

	protected override async void OnAppearing()
	{
		base.OnAppearing();

		AppContentResponse response = await virtualOperatorService.GetTermsOfUseAsync(configurationService.Config.CompanyCode);
		// A null response leaves whatever the web view already shows.
		if (response != null)
		{
			WebView.Source = new HtmlWebViewSource()
			{
				Html = response.HtmlContent
			};
		}
	}
}
