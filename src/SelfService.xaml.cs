using ObbeRa.Services;

namespace ObbeRa;

public partial class SelfService : ContentPage
{
	/// <summary>
	/// Shows the self-service site stored by the update check; with none saved, the web view stays
	/// blank.
	/// </summary>
	public SelfService()
	{
		InitializeComponent();

		string endpoint = UserSettingsService.SelfServiceEndpoint;

		if (endpoint != null)
		{
			WebView.AllowedHosts.Add(new Uri(endpoint).Host);
			WebView.Source = endpoint;
		}
	}
}
