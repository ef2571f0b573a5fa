/*
 * Hosts the registration web flow. The constructor points the web view at the stored registration
 * endpoint. When a navigation reaches a URL containing "registration-complete", the handler reads
 * the registration ID from the query string and the access key from the x-access-key cookie. It
 * then saves both through UserSettingsService and returns to the root page.
 */
using ObbeRa.Services;

namespace ObbeRa;

public partial class RegistrationPage : ContentPage, IQueryAttributable
{
	public RegistrationPage()
	{
		InitializeComponent();
		// MAUI leaves Cookies null unless the page gives the web view a container to keep them in.
		WebView.Cookies = new System.Net.CookieContainer();

		string endpoint = UserSettingsService.RegistrationEndpoint;

		// With no stored endpoint the view gets no source, and no Uri is built.
		if (endpoint != null)
		{
			WebView.AllowedHosts.Add(new Uri(endpoint).Host);
			WebView.Source = endpoint;
		}
	}

	public void ApplyQueryAttributes(IDictionary<string, object> query)
	{
	}

	private async void OnWebViewNavigated(object sender, WebNavigatedEventArgs e)
	{
		if (e.Url.Contains("registration-complete"))
		{
			try
			{
				// Parse the registration ID from the URL query string.
				var uri = new Uri(e.Url);
				var queryParams = System.Web.HttpUtility.ParseQueryString(uri.Query);
				string registrationID = queryParams["registrationID"];

				var cookies = WebView.Cookies.GetAllCookies();
				// If the cookie is absent, the access key stays null and null is assigned to
				// AccessKey.
				var accessKeyCookie = cookies.FirstOrDefault(c => c.Name == "x-access-key");
				string accessKey = accessKeyCookie?.Value;

				Guid regId;
				// A missing or non-GUID registrationID leads to the error alert, and nothing is
				// saved.
				if (Guid.TryParse(registrationID, out regId))
				{
					UserSettingsService.RegistrationID = regId;
					UserSettingsService.AccessKey = accessKey;

					await DisplayAlert("Success", "Registration complete!", "OK");

					await Navigation.PopToRootAsync();
				}
				else
				{
					await DisplayAlert("Error", "Invalid registration ID.", "OK");
				}
			}
			catch (Exception ex)
			{
				await DisplayAlert("Error", "An error occurred: " + ex.Message, "OK");
			}
		}
	}
}
