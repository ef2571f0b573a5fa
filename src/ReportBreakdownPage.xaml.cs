namespace ObbeRa;

public partial class ReportBreakdownPage : ContentPage, IQueryAttributable
{
	public ReportBreakdownPage()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Shows the job's page from the "url" query value, with that URL's host allowed.
	/// </summary>
	public void ApplyQueryAttributes(IDictionary<string, object> query)
	{
		if (query.TryGetValue("url", out var value) && value is string url)
		{
			WebView.AllowedHosts.Add(new Uri(url).Host);
			WebView.Source = url;
		}
	}

	public string? GetCurrentUrl()
	{
		return (WebView.Source as UrlWebViewSource)?.Url;
	}
}
