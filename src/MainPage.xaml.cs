/*
 * Checks for app updates from the virtual operator service each time the page appears, then stores
 * the reply in static UserSettingsService properties and may route the user elsewhere. A
 * configuration flag picks the flow. The company-phone flow is keyed by a stored company number.
 * The default flow is keyed by a registration ID. The tap handlers open a call-us modal or
 * navigate by Shell route, and the setup handler uses the same flag to choose its registration
 * page.
 */
using ObbeRa.Services;
using System.Linq;
using System.Diagnostics;

namespace ObbeRa
{
   public partial class MainPage : ContentPage
   {
      #region Private Fields

      private readonly ConfigurationService configurationService;
      private readonly VirtualOperatorService virtualOperatorService;

      #endregion Private Fields

      #region Public Constructors

      public MainPage(VirtualOperatorService virtualOperatorService, ConfigurationService configurationService)
      {
         InitializeComponent();
         // Binding the page to itself lets XAML bindings, such as those on IsBusy, resolve against
         // the page's own properties.
         this.BindingContext = this;
         this.virtualOperatorService = virtualOperatorService;
         this.configurationService = configurationService;

         // With a debugger attached, both values are reset. A MinValue date makes any published
         // policy date compare newer, so the policy page is shown again, and a null mobile number
         // sends the default flow to registration.
         if (Debugger.IsAttached)
         {
            UserSettingsService.MobileNumber = null;
            UserSettingsService.PrivacyPolicyLastUpdatedDate = DateTime.MinValue;
         }
      }

      #endregion Public Constructors

      #region Protected Methods
      
      protected override async void OnAppearing()
      {
         // The finally block clears this flag on every exit, including early returns and
         // exceptions.
         IsBusy = true;

         try
         {
            // Decide flow
            if (configurationService.Config.UseCompanyNumberFlow)
            {
                // Without a stored company number, the page routes to registration before any
                // server call is made.
                if (string.IsNullOrWhiteSpace(UserSettingsService.CompanyPhoneNumber))
                {
                    // Get registered
                    await Shell.Current.GoToAsync("RegisterCompanyPhone");
                    return;
                }

                var response = await virtualOperatorService.GetAppUpdatesByCompanyPhoneAsync(
                    configurationService.Config.CompanyCode, UserSettingsService.CompanyPhoneNumber);

                // On a null or failed reply, the stored settings are left as they were.
                if (response == null || !response.Succeeded)
                {
                    await DisplayAlert("Error",
                        "Unable to check for updates. Please check your network connection and try again.",
                        "OK");
                    return;
                }
                
                // Update settings
                if (response.PhoneUsContent != null && response.PhoneUsContent.Count > 0)
                {
                    // Each key/value pair becomes an entry whose Order is its position in the
                    // reply. For example, the first pair gets 0 and the second gets 1. An empty or
                    // missing list keeps the previous entries.
                    UserSettingsService.PhoneUsContent = response.PhoneUsContent
                        .Select((kv, idx) => new Services.VirtualOperator.PhoneUsContent
                        {
                            DisplayName = kv.Key,
                            PhoneNumber = kv.Value,
                            Order = idx
                        })
                        .ToList();
                }

                // Updated privacy policy
                if (response.PrivacyPolicy?.LastUpdated > UserSettingsService.PrivacyPolicyLastUpdatedDate)
                {
                    // If PrivacyPolicy is null, the lifted comparison is false, so no navigation
                    // happens. When it does navigate, the status message is skipped.
                    await Shell.Current.GoToAsync("PrivacyPolicy");
                    return;
                }
                
                if (!string.IsNullOrWhiteSpace(response.AppStatusMessage))
                {
                    await DisplayAlert(response.AppStatusTitle ?? "Notice", response.AppStatusMessage, "OK");
                }

                return;
            }

            // Default (registration ID) flow
            var result = await virtualOperatorService.GetAppUpdatesAsync(configurationService.Config.CompanyCode, UserSettingsService.RegistrationID);
            if (result == null || !result.Succeeded)
            {
                await DisplayAlert("Error",
                    "Unable to check for updates. Please check your network connection and try again.",
                    "OK");
            }
            else
            {
                // Update settings
                UserSettingsService.SelfServiceEndpoint = result.SelfServiceEndpoint;
                // The endpoints are copied from the reply as given, null included. The contact
                // list below is replaced only when the reply has entries.
                UserSettingsService.NotificationsEndpoint = result.NotificationsEndpoint;
                UserSettingsService.RegistrationEndpoint = result.RegistrationEndpoint;
                if (result.PhoneUsContent != null && result.PhoneUsContent.Count > 0)
                    UserSettingsService.PhoneUsContent = result.PhoneUsContent;

                // Updated privacy policy
                if (result.PrivacyPolicy?.LastUpdated > UserSettingsService.PrivacyPolicyLastUpdatedDate)
                {
                    // This check comes before the registration check, so a newer policy is shown
                    // even to a user without a mobile number.
                    await Shell.Current.GoToAsync("PrivacyPolicy");
                    return;
                }
                // Not registered
                else if (UserSettingsService.MobileNumber == null)
                {
                    await Shell.Current.GoToAsync(nameof(RegisterMobileDevice));
                    return;
                }

                // App updates
                if (result.AppStatusMessage != null)
                {
                    // Only a null message suppresses this alert, so an empty string still opens a
                    // dialog, unlike the company flow, which skips blank text.
                    await DisplayAlert(result.AppStatusTitle ?? "Notice", result.AppStatusMessage, "OK");
                }
            }
         }
         finally
         {
            IsBusy = false;
         }

         // This line is reached only when the default flow finishes without navigating. Each
         // return above exits after the finally block and skips it.
         base.OnAppearing();
      }
      #endregion Protected Methods

      #region private methods

      private async void OnCallUsTapped(object sender, EventArgs e)
      {
         try
         {
            // Any exception from building or pushing the modal is reported in an alert rather than
            // propagated.
            var modalPage = new CallUsModalPage(configurationService);

            // Push the modal page
            await Shell.Current.Navigation.PushModalAsync(modalPage);
         }
         catch (Exception ex)
         {
            await DisplayAlert("Error", "An error occurred: " + ex.Message, "OK");
         }
      }

      private async void OnInfoIconTapped(object sender, EventArgs e)
      {
         await Shell.Current.GoToAsync(nameof(InfoPage));
      }

      private async void OnSetUpTapped(object sender, EventArgs e)
      {
            // This uses the same flag as OnAppearing, so setup opens the registration page
            // matching the active flow.
            if (configurationService.Config.UseCompanyNumberFlow)
            {
                await Shell.Current.GoToAsync("RegisterCompanyPhone");
            }
            else
            {
                await Shell.Current.GoToAsync(nameof(RegisterMobileDevice));
            }
      }


      /// <summary>
      /// The route name is built with nameof, so it follows the page type name.
      /// </summary>
      async void OnReportBreakdownClicked(object? sender, EventArgs e)
      {
         await Shell.Current.GoToAsync(nameof(CheckConnectionPage));
      }

      #endregion private methods

   }
}
