/*
 * Routes a notification's entry-point URL to ReportBreakdownPage through Shell navigation on the
 * main thread. Nothing happens when the entry point is empty or no window page exists yet.
 */
namespace ObbeRa.Services;

public interface INotificationHandler
{
    void HandleNotification(string entryPoint);
}

public interface IPushNotificationTokenAccessor
{
    Task<string> GetTokenAsync();
}

public class NotificationHandler : INotificationHandler
{
    public void HandleNotification(string entryPoint)
    {
        var mainPage = Application.Current?.Windows?.FirstOrDefault()?.Page;
        if (!string.IsNullOrEmpty(entryPoint) && mainPage != null)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // Skips navigation when that page already shows the same URL, so a repeated
                // notification doesn't push a duplicate page.
                if (Shell.Current?.CurrentPage is ReportBreakdownPage currentPage && currentPage.GetCurrentUrl() == entryPoint)
                    return;

                await Shell.Current.GoToAsync($"ReportBreakdownPage?url={Uri.EscapeDataString(entryPoint)}");
            });
        }
    }
}
