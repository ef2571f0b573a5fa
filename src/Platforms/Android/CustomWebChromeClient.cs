/*
 * Answers a web page's geolocation request from the app's current location-when-in-use permission
 * status, waiting synchronously for the check. It never asks the user, and the false last argument
 * means the answer is not remembered for the origin.
 */
using global::Android.Webkit;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;

namespace ObbeRa.Platforms.Android
{
    internal class CustomWebChromeClient : MauiWebChromeClient
    {
        public CustomWebChromeClient(IWebViewHandler handler) : base(handler) { }

        public override void OnGeolocationPermissionsShowPrompt(string origin, GeolocationPermissions.ICallback callback)
        {
            var status = Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>().Result;
            if (status == PermissionStatus.Granted)
            {
                callback.Invoke(origin, true, false);
            }
            else
            {
                callback.Invoke(origin, false, false);
            }

        }

    }

}
