extern alias vico;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using vico::VicoServer;

// MAUI's state is static: one app runs at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObbeRa.Tests;

/// <summary>
/// One launch of the app, as Android starts it, on a fresh install of the headless phone, against
/// a stand-in VICO server of its own.
/// </summary>
sealed class AppRun : IDisposable
{
    /// <summary>The date of Northway's privacy policy in vico-data.json.</summary>
    public static readonly DateTime PolicyDate = new(2026, 11, 1);
    public const string Mobile = "07700900123";
    /// <summary>A VICO endpoint on this machine where nothing listens.</summary>
    public const string Unreachable = "http://127.0.0.1:1/api";

    readonly WebApplication server;

    AppRun(WebApplication server, string address, Phone phone) => (this.server, Address, Phone) = (server, address, phone);

    public Phone Phone { get; }
    public string Address { get; }
    public Vico Vico => server.Services.GetRequiredService<Vico>();
    public AppConfig Config => Service<ConfigurationService>().Config;

    /// <summary>
    /// Starts the app, points it at this run's server, lets the caller change its configuration
    /// and settings, then opens MainActivity. Registered: the policy is accepted and the phone's
    /// mobile number is registered with the server through the app's own service.
    /// </summary>
    public static AppRun Start(Action<AppConfig>? configure = null, Action? settings = null, bool registered = false, bool open = true)
    {
        var (server, address) = Server.StartAsync("http://127.0.0.1:0").GetAwaiter().GetResult();
        var run = new AppRun(server, address, Phone.Install(typeof(MainApplication).Assembly));
        run.Phone.StartApp();
        run.Phone.Invoke(() =>
        {
            run.Config.VICOEndpoint = address + "/api";
            configure?.Invoke(run.Config);
            if (registered)
            {
                UserSettingsService.PrivacyPolicyLastUpdatedDate = PolicyDate;
                UserSettingsService.MobileNumber = Mobile;
            }
            settings?.Invoke();
            return 0;
        });
        if (registered)
        {
            var config = run.Config;
            var answer = run.Service<VirtualOperatorService>()
                .RegisterMobileDeviceAsync(null, null, config.SchemeCode, config.CompanyCode, Mobile, "Android", false).GetAwaiter().GetResult();
            Assert.True(answer.Succeeded);
        }
        if (open)
            run.Phone.OpenMainActivity();
        return run;
    }

    public T Service<T>() where T : notnull => IPlatformApplication.Current!.Services.GetRequiredService<T>();

    /// <summary>Waits for the page to be on screen and gives it.</summary>
    public T Screen<T>() where T : Page
    {
        Until(() => Phone.Screen is T, $"{typeof(T).Name} on screen; it shows {Phone.Screen.GetType().Name}");
        return (T)Phone.Screen;
    }

    public void Until(Func<bool> condition, string what) => Assert.True(Phone.WaitFor(condition), "Waited for: " + what);

    public T Read<T>(Func<T> read) => Phone.Invoke(read);

    /// <summary>The page shown by the web view on screen.</summary>
    public Android.Webkit.WebView Web => Read(() => (Android.Webkit.WebView)Phone.Screen.FindByName<WebView>("WebView").Handler!.PlatformView!);

    public void Dispose()
    {
        server.StopAsync().GetAwaiter().GetResult();
        Assert.Empty(Phone.Crashes);
    }
}
