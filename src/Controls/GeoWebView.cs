/*
 * Keeps the embedded web view on a list of allowed hosts. After the first real page load, any
 * navigation to a URL whose host is not in AllowedHosts is cancelled and handed to the system
 * browser instead. An alert is shown when that launch or the check itself fails. All of these
 * rules run in one Navigating handler that the constructor wires up.
 */
using System.Collections.Generic;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace ObbeRa.Controls
{

    public class GeoWebView : WebView
    {
        public List<string> AllowedHosts { get; set; } = new List<string>();
        /// <summary>
        /// Starts true and is cleared by the first navigation that isn't about:blank, so only that
        /// one load skips the host check.
        /// </summary>
        bool FirstNavigation = true;

        public GeoWebView()
        {
            Navigating += async (s, e) =>
            {
                try
                {
                    if (e?.Url == "about:blank") return; // Swallow initial navigations before they error.

                    // let the first load through, so commons can check we are ok.
                    if (FirstNavigation)
                    {
                        FirstNavigation = false;
                        return;
                    }

                    if (e?.Url == null || !IsAllowedHost(e.Url))
                    {
                        e.Cancel = true;

                        if (!await OpenExternalBrowser(e.Url))
                        {
                            await Shell.Current.DisplayAlert("Error", "Sorry, there was a problem trying to navigate.", "OK");
                        }

                    }
                }
                catch (Exception)
                {
                    await Shell.Current.DisplayAlert("Error", "Sorry, an error occurred when trying to navigate.", "OK");
                }
            };
        }

        bool IsAllowedHost(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return false;

            // A value that is not an absolute URI makes this constructor throw, and the Navigating
            // handler's catch turns that into the error alert.
            var uri = new Uri(url);

            // The host must match an entry exactly as a string; no subdomain or pattern matching
            // is done.
            if (AllowedHosts.Contains(uri.Host))
                return true;

            return false;
        }

        async Task<bool> OpenExternalBrowser(string url)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                return await Launcher.OpenAsync(uri);
            }
            return false;
        }

    }

}
