/*
 * Returns the current Firebase Cloud Messaging device token through the Plugin.Firebase
 * cross-platform wrapper.
 */
using Plugin.Firebase.CloudMessaging;

namespace ObbeRa.Services;

public class PushNotificationTokenAccessor : IPushNotificationTokenAccessor
{
    public async Task<string> GetTokenAsync()
    {
        return await CrossFirebaseCloudMessaging.Current.GetTokenAsync();
    }
}
