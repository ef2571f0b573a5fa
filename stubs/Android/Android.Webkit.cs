// Stand-in for the Android host: the system WebView (a headless browser that really loads pages),
// its chrome client and the MAUI handler that puts it behind each MAUI WebView.
using System.Net;
using Android.Webkit;
using HeadlessPhone;
using Microsoft.Maui.Handlers;

namespace Android.Webkit
{
    public static class GeolocationPermissions
    {
        public interface ICallback
        {
            void Invoke(string? origin, bool allow, bool retain);
        }
    }

    public class WebChromeClient
    {
        public virtual void OnGeolocationPermissionsShowPrompt(string origin, GeolocationPermissions.ICallback callback) { }
    }

    /// <summary>
    /// Navigates as a browser would: Navigating first (a cancel stops it), a GET, each redirect hop
    /// through Navigating again, cookies in the MAUI view's container when it has one, then
    /// Navigated. A loaded page that asks for the location goes to the chrome client.
    /// </summary>
    public class WebView(IWebView view) : GeolocationPermissions.ICallback, IWebViewDelegate
    {
        public WebChromeClient? ChromeClient { get; private set; }

        /// <summary>The page on show: its address (null for HTML given directly) and content.</summary>
        public string? Url { get; private set; }
        public string? Html { get; private set; }

        /// <summary>The chrome client's answer to the page's last request for the location.</summary>
        public bool? GeolocationAllowed { get; private set; }

        public void SetWebChromeClient(WebChromeClient? client) => ChromeClient = client;

        public void LoadHtml(string? html, string? baseUrl) => (Url, Html) = (null, html);

        // async void, so the phone counts the page load as work in progress on the UI thread.
        public async void LoadUrl(string? url)
        {
            if (url == null || view.Navigating(WebNavigationEvent.NewPage, url))
                return;
            if (url == "about:blank")
            {
                (Url, Html) = (url, "");
                view.Navigated(WebNavigationEvent.NewPage, url, WebNavigationResult.Success);
                return;
            }
            var cookies = view.Cookies ?? Phone.BrowserCookies;
            using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = cookies });
            try
            {
                var response = await client.GetAsync(url);
                while (response.Headers.Location is { } location)
                {
                    url = new Uri(new Uri(url), location).ToString();
                    if (view.Navigating(WebNavigationEvent.NewPage, url))
                        return;
                    response = await client.GetAsync(url);
                }
                (Url, Html) = (url, await response.Content.ReadAsStringAsync());
                view.Navigated(WebNavigationEvent.NewPage, url, response.IsSuccessStatusCode ? WebNavigationResult.Success : WebNavigationResult.Failure);
            }
            catch (HttpRequestException)
            {
                view.Navigated(WebNavigationEvent.NewPage, url, WebNavigationResult.Failure);
                return;
            }
            if (Html!.Contains("navigator.geolocation"))
                ChromeClient?.OnGeolocationPermissionsShowPrompt(new Uri(url).GetLeftPart(UriPartial.Authority), this);
        }

        void GeolocationPermissions.ICallback.Invoke(string? origin, bool allow, bool retain)
        {
            GeolocationAllowed = allow;
            Phone.Print($"[web page location] {origin}: {(allow ? "allowed" : "denied")}");
        }
    }
}

namespace Microsoft.Maui.Platform
{
    public class MauiWebChromeClient(IWebViewHandler handler) : WebChromeClient
    {
    }
}

namespace Microsoft.Maui.Handlers
{
    /// <summary>The WebView handler of the headless phone; its platform view is the stand-in WebView.</summary>
    public class HeadlessWebViewHandler : WebViewHandler
    {
        // Made on first use, after the app has changed WebViewHandler.Mapper, which it extends.
        static PropertyMapper<IWebView, IWebViewHandler>? mapper;

        public HeadlessWebViewHandler()
            : base(mapper ??= new(Mapper) { [nameof(IWebView.Source)] = MapPlatformSource }, CommandMapper)
        {
        }

        protected override object CreatePlatformView() => new Android.Webkit.WebView(VirtualView);

        static void MapPlatformSource(IWebViewHandler handler, IWebView view) =>
            view.Source?.Load((Android.Webkit.WebView)handler.PlatformView);
    }

    public static class WebViewPlatformExtensions
    {
        public static void SetWebChromeClient(this object platformView, WebChromeClient? client) =>
            ((Android.Webkit.WebView)platformView).SetWebChromeClient(client);
    }
}
