/*
 * Builds the MAUI application: it registers fonts, replaces the WebView chrome client on Android,
 * and fills the dependency container that pages and services are resolved from. A single
 * ConfigurationService instance is shared by everything that asks for it. Notification and token
 * services are singletons, while every page is transient, so each navigation gets a fresh page
 * with its dependencies injected through the constructor.
 */
using ObbeRa.Controls;
using ObbeRa.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Handlers;
using ObbeRa.Platforms.Android;

namespace ObbeRa;

public static class MauiProgram
{
	public static MauiApp CreateMauiApp()
	{
		var builder = MauiApp.CreateBuilder();
		builder
			.UseMauiApp<App>()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
            })
            .ConfigureMauiHandlers(handlers =>
            {
                // This runs while handlers are configured, before any WebView is created, so every
                // WebView picks up the custom mapping.
                CustomizeWebViewHandler();
            });
        builder.Services.AddHttpClient();
        // Built here instead of by the container, so this exact object is the singleton handed to
        // every consumer.
        var configurationService = new ConfigurationService();
        builder.Services.AddSingleton(configurationService);
        builder.Services.AddScoped<VirtualOperatorService>();
        builder.Services.AddSingleton<IPushNotificationTokenAccessor, PushNotificationTokenAccessor>();
        builder.Services.AddSingleton<INotificationHandler, NotificationHandler>();
        // Transient registration means each resolve builds a new page, so state held in page
        // fields does not carry over between visits.
        builder.Services.AddTransient<MainPage>();
        builder.Services.AddTransient<InfoPage>();
        builder.Services.AddTransient<RegistrationPage>();
        builder.Services.AddTransient<RegisterMobileDevice>();
        builder.Services.AddTransient<RegisterCompanyPhone>();
        builder.Services.AddTransient<ReportBreakdownPage>();
        builder.Services.AddTransient<PrivacyPolicy>();
        builder.Services.AddTransient<AboutUs>();
        builder.Services.AddTransient<CookiesPolicy>();
        builder.Services.AddTransient<TermsOfUse>();
        builder.Services.AddTransient<SelfService>();
        builder.Services.AddTransient<CallUsModalPage>();
        return builder.Build();
	}

    private static void CustomizeWebViewHandler()
    {
        // ModifyMapping changes the shared static mapper, so every WebView in the app gets a
        // CustomWebChromeClient that holds its own handler.
        WebViewHandler.Mapper.ModifyMapping("WebChromeClient", (handler, view, args) =>
        {
            handler.PlatformView.SetWebChromeClient(new CustomWebChromeClient(handler));
        });
    }
}
