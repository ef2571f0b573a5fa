/*
 * Builds the app's shell and registers each secondary page as a navigation route named after its
 * class, so pages can be opened by route string.
 */
namespace ObbeRa;

public partial class AppShell : Shell
{
    public AppShell()
    {   
        InitializeComponent();

        // Register your routes here
        Routing.RegisterRoute(nameof(InfoPage), typeof(InfoPage));
        // Using nameof keeps each route string equal to its page's class name, so renaming a class
        // also renames its route.
        Routing.RegisterRoute(nameof(RegistrationPage), typeof(RegistrationPage));
        Routing.RegisterRoute(nameof(RegisterMobileDevice), typeof(RegisterMobileDevice));
        Routing.RegisterRoute(nameof(RegisterCompanyPhone), typeof(RegisterCompanyPhone));
        Routing.RegisterRoute(nameof(ReportBreakdownPage), typeof(ReportBreakdownPage));
        Routing.RegisterRoute(nameof(PrivacyPolicy), typeof(PrivacyPolicy));
        Routing.RegisterRoute(nameof(AboutUs), typeof(AboutUs));
        Routing.RegisterRoute(nameof(CookiesPolicy), typeof(CookiesPolicy));
        Routing.RegisterRoute(nameof(TermsOfUse), typeof(TermsOfUse));
        Routing.RegisterRoute(nameof(SelfService), typeof(SelfService));
        Routing.RegisterRoute(nameof(CheckConnectionPage), typeof(CheckConnectionPage));
        Routing.RegisterRoute(nameof(CallUsModalPage), typeof(CallUsModalPage));
    }
}
