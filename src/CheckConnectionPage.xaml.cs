/*
 * Shows a start screen for breakdown reports. Each time it appears, it asks for location and
 * notification permissions, then checks whether the breakdown key saved in user settings still
 * points to a job that can be resumed. If it can, the continue button is enabled and carries that
 * job's entry-point URL in its binding context. Reporting a new breakdown creates a job through
 * one of two service calls, chosen by a configuration flag. It then overwrites the saved key with
 * the new job ID and navigates to the report page with the returned entry point.
 */
using ObbeRa.Services;

namespace ObbeRa;

public partial class CheckConnectionPage : ContentPage
{
	private readonly VirtualOperatorService virtualOperatorService;
	private readonly ConfigurationService configurationService;
    private readonly IPushNotificationTokenAccessor tokenAccessor;

    public CheckConnectionPage(VirtualOperatorService virtualOperatorService,
		ConfigurationService configurationService,
		IPushNotificationTokenAccessor tokenAccessor)
	{
		InitializeComponent();
        this.virtualOperatorService = virtualOperatorService;
		this.configurationService = configurationService;
        this.tokenAccessor = tokenAccessor;
    }

	/// <summary>
	/// Runs on every appearance, so coming back from the report page checks the saved job again.
	/// Permissions are requested first, so their dialogs come before the button state is settled.
	/// </summary>
	protected override async void OnAppearing()
	{
		base.OnAppearing();

        await RequestPermissions();
        await SetButtonStates();
    }

    /// <summary>
    /// A permission is requested only when its check reports anything other than Granted. The
    /// outcome of the request is ignored, and the page carries on either way.
    /// </summary>
    private static async Task RequestPermissions()
    {
        // Request permissions
        PermissionStatus locationStatus = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

        if (locationStatus != PermissionStatus.Granted)
        {
            await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
        }

        PermissionStatus notificationStatus = await Permissions.CheckStatusAsync<Permissions.PostNotifications>();

        if (notificationStatus != PermissionStatus.Granted)
        {
            await Permissions.RequestAsync<Permissions.PostNotifications>();
        }
    }

    /// <summary>
    /// The button and label are reset first, so an enabled state from an earlier appearance is not
    /// kept when the saved job is no longer valid.
    /// </summary>
    private async Task SetButtonStates()
    {
        ContinueJobButton.IsEnabled = false;
        StatusLabel.Text = String.Empty;

        // Restore VICOBreakdownKey from the user settings
        var breakdownKey = UserSettingsService.VICOBreakdownKey;
        // Guid.Empty means no job has been saved, so the service call is skipped and the "no
        // active reports" message is shown.
        if (breakdownKey != Guid.Empty)
        {
            // Check if the breakdown is still in progress
            var canContinueResponse = await virtualOperatorService.CanContinueAsync(breakdownKey);
            
            // A null response counts as no job. Both CanContinue and a non-empty entry point are
            // needed before resuming is offered.
            if (canContinueResponse?.CanContinue == true && !String.IsNullOrEmpty(canContinueResponse.EntryPoint))
            {
                ContinueJobButton.IsEnabled = true;
                // The binding context carries the entry-point URL to OnContinueJobClicked.
                ContinueJobButton.BindingContext = canContinueResponse.EntryPoint;
                StatusLabel.Text = "You have a breakdown in progress. If you start a new job, you will no longer be able to access your ongoing one.";
                return;
            }
        }

        // No valid job found
        StatusLabel.Text = "There are no active breakdown reports. Please click 'Report New Breakdown' below to get assistance.";
    }

    private async void OnContinueJobClicked(object sender, EventArgs e)
    {
		// The pattern match does nothing unless the binding context holds a non-empty string.
		// Escaping lets the whole URL travel as a single query value.
		if (ContinueJobButton.BindingContext is string url
			&& !String.IsNullOrEmpty(url))
			await Shell.Current.GoToAsync($"ReportBreakdownPage?url={Uri.EscapeDataString(url)}");
    }

    private async void OnReportNewBreakdownClicked(object sender, EventArgs e)
    {
        // Check if there is an ongoing breakdown and confirm user wants to start a new one
        if (ContinueJobButton.IsEnabled)
        {
            // The enabled state of ContinueJobButton doubles as the "job in progress" flag set by
            // SetButtonStates.
            bool answer = await DisplayAlert(
                "Start New Breakdown?",
                "You have a breakdown in progress. If you start a new job, you will no longer be able to access your ongoing one. Are you sure you want to continue?",
                "Yes, Start New",
                "Cancel");

            if (!answer)
            {
                // User chose to cancel, don't proceed
                    return;
            }
        }

        // Disabled to stop repeated taps while a job is being created. Both the success and
        // failure branches turn it back on.
        ReportNewBreakdownButton.IsEnabled = false;

        // Log that we're starting the create job
        System.Diagnostics.Debug.WriteLine("CheckConnection: Starting to create breakdown job");

        
        var platform = DeviceInfo.Platform.ToString();
        var pushNotificationToken = await tokenAccessor.GetTokenAsync();

        // Check if we need to use the company phone number flow
        if (configurationService.Config.UseCompanyNumberFlow)
        {
            // Use phone number flow
            var phoneNumber = UserSettingsService.CompanyPhoneNumber ?? configurationService.Config.AssistancePhoneNumber;

            // Log the phone number being used
            System.Diagnostics.Debug.WriteLine($"CheckConnection: Using phone number flow with number: {phoneNumber}");
            System.Diagnostics.Debug.WriteLine($"CheckConnection: Client number: {UserSettingsService.MobileNumber}");
            System.Diagnostics.Debug.WriteLine($"CheckConnection: Company Code: {configurationService.Config.CompanyCode}");

            // A company phone number saved in user settings takes precedence. The configured
            // assistance number is used only when that setting is null.
            var createJobResponse = await virtualOperatorService.CreateBreakdownJobByCompanyPhoneAsync(
                    configurationService.Config.CompanyCode,
                    phoneNumber,
                    UserSettingsService.MobileNumber,
                    platform,
                    pushNotificationToken
                );

            // Log the response
            System.Diagnostics.Debug.WriteLine($"CheckConnection: Create job response: {(createJobResponse?.EntryPoint ?? "null")}");

            // Success needs a response with a non-empty entry point. Anything else falls through
            // to the status message.
            if (createJobResponse != null && !String.IsNullOrEmpty(createJobResponse.EntryPoint))
            {
                ReportNewBreakdownButton.IsEnabled = true;
                
                // Store the VICOBreakdownKey for later use
                UserSettingsService.VICOBreakdownKey = createJobResponse.JobID;
                
                // The new job ID is saved before navigation so a later appearance can offer to
                // resume it. It replaces any earlier key, which is what the confirmation dialog
                // warns about.
                await Shell.Current.GoToAsync($"ReportBreakdownPage?url={Uri.EscapeDataString(createJobResponse.EntryPoint)}");
            }
            else
            {
                // Shows the service's message when one is returned, otherwise a fixed fallback
                // text.
                StatusLabel.Text = createJobResponse?.Message ?? "Unable to start a new breakdown job.";
                ReportNewBreakdownButton.IsEnabled = true;
            }
        }
        else
        {
            // This flow sends the scheme code and policy number instead of phone numbers. Its
            // response is handled the same way.
            var createJobResponse = await virtualOperatorService.CreateBreakdownJobAsync(
                    configurationService.Config.CompanyCode,
                    configurationService.Config.SchemeCode,
                    UserSettingsService.MobileNumber,
                    platform,
                    pushNotificationToken,
                    UserSettingsService.PolicyNumber
                );

            // Log the response
            System.Diagnostics.Debug.WriteLine($"CheckConnection: Create job response: {(createJobResponse?.EntryPoint ?? "null")}");

            if (createJobResponse != null && !String.IsNullOrEmpty(createJobResponse.EntryPoint))
            {
                ReportNewBreakdownButton.IsEnabled = true;
                
                // Store the VICOBreakdownKey for later use
                UserSettingsService.VICOBreakdownKey = createJobResponse.JobID;
                
                await Shell.Current.GoToAsync($"ReportBreakdownPage?url={Uri.EscapeDataString(createJobResponse.EntryPoint)}");
            }
            else
            {
                StatusLabel.Text = createJobResponse?.Message ?? "Unable to start a new breakdown job.";
                ReportNewBreakdownButton.IsEnabled = true;
            }
        }
    }
}
