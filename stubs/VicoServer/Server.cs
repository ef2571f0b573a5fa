// Stand-in for the company's Virtual Operator (VICO) server: the endpoints that the app's
// VirtualOperatorService calls and the web pages that its web views open, answered from the
// companies in vico-data.json and from registrations and jobs kept in memory.
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;
using ObbeRa.Services.VirtualOperator;

namespace VicoServer;

public static class Server
{
    /// <summary>Builds the server; with no --urls it listens on 127.0.0.1:5080.</summary>
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (builder.Configuration["urls"] == null)
            builder.WebHost.UseUrls("http://127.0.0.1:5080");
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.AddSingleton(new Vico(Path.Combine(AppContext.BaseDirectory, "vico-data.json")));
        var app = builder.Build();
        Map(app, app.Services.GetRequiredService<Vico>());
        return app;
    }

    /// <summary>Starts the server in this process on the given URL (port 0 takes a free port); gives its address.</summary>
    public static async Task<(WebApplication Server, string Address)> StartAsync(string url)
    {
        var app = Create(["--urls", url]);
        await app.StartAsync();
        return (app, app.Urls.First());
    }

    static void Map(WebApplication app, Vico vico)
    {
        var api = app.MapGroup("/api");
        api.MapPost("/register-mobile-device", (RegisterMobileDeviceRequest r) => vico.RegisterMobileDevice(r));
        api.MapPost("/register-mobile-device-by-company-phone", (RegisterMobileDeviceByCompanyPhoneRequest r) => vico.RegisterMobileDeviceByCompanyPhone(r));
        api.MapPost("/get-app-updates", (AppUpdatesRequest r, HttpRequest http) => vico.GetAppUpdates(r, Origin(http)));
        api.MapPost("/get-app-updates-by-company-phone", (AppUpdatesByCompanyPhoneRequest r) => vico.GetAppUpdatesByCompanyPhone(r));
        api.MapPost("/start", (CreateBreakdownJobRequest r, HttpRequest http) => vico.Start(r, Origin(http)));
        api.MapPost("/start-by-company-phone", (CreateBreakdownJobByCompanyPhoneRequest r, HttpRequest http) => vico.StartByCompanyPhone(r, Origin(http)));
        api.MapPost("/can-continue", (CanContinueBreakdownJobRequest r) => vico.CanContinue(r));
        foreach (var page in new[] { "about-us", "how-it-works", "privacy-policy", "cookies-policy", "terms-of-use" })
            api.MapPost("/get-" + page, (AppContentRequest r) => vico.GetContent(r.CompanyCode, page));

        app.MapGet("/web/register", (string companyCode, HttpContext http) =>
        {
            if (vico.RegisterWeb(companyCode) is not { } registration)
                return Results.Content(Html("Registration", "<p>Unknown company.</p>"), "text/html", statusCode: 404);
            http.Response.Cookies.Append("x-access-key", registration.AccessKey);
            return Results.Redirect($"/web/registration-complete?registrationID={registration.ID}");
        });
        app.MapGet("/web/registration-complete", (string registrationID) =>
            Results.Content(Html("Registration complete", $"<p>Your registration {WebUtility.HtmlEncode(registrationID)} is complete.</p>"), "text/html"));
        app.MapGet("/web/job/{jobID:guid}", (Guid jobID) => vico.JobPage(jobID) is { } page
            ? Results.Content(page, "text/html")
            : Results.Content(Html("Breakdown job", "<p>No such job.</p>"), "text/html", statusCode: 404));
        app.MapGet("/web/self-service", (string companyCode) => vico.SelfServicePage(companyCode) is { } page
            ? Results.Content(page, "text/html")
            : Results.Content(Html("Self service", "<p>Unknown company.</p>"), "text/html", statusCode: 404));
    }

    static string Origin(HttpRequest http) => $"{http.Scheme}://{http.Host}";

    internal static string Html(string title, string body) =>
        $"<!DOCTYPE html><html><head><title>{WebUtility.HtmlEncode(title)}</title></head><body><h1>{WebUtility.HtmlEncode(title)}</h1>{body}</body></html>";
}

public sealed class Company
{
    public string CompanyCode { get; set; } = "";
    public string Name { get; set; } = "";
    public string CompanyType { get; set; } = "";
    public List<string> SchemeCodes { get; set; } = new();
    public List<string> AssistancePhoneNumbers { get; set; } = new();
    public List<PhoneUsContent> Contacts { get; set; } = new();
    public string? AppStatusTitle { get; set; }
    public string? AppStatusMessage { get; set; }
    public Dictionary<string, AppContentResponse> Pages { get; set; } = new();
}

public sealed record Device(string CompanyCode, string MobileNumber, string? PolicyNumber, string? CompanyPhoneNumber, bool HardOfHearing, string? Platform);

public sealed record Job(Guid ID, string CompanyCode, string MobileNumber, string? DeviceToken, DateTime Started, string EntryPoint)
{
    public bool Open { get; set; } = true;
}

public sealed record WebRegistration(Guid ID, string CompanyCode, string AccessKey);

/// <summary>The server's rules, over the data file and the state held in memory.</summary>
public sealed class Vico(string dataFile)
{
    readonly List<Company> companies = JsonSerializer.Deserialize<Data>(File.ReadAllText(dataFile))!.Companies;
    readonly object gate = new();
    readonly Dictionary<(string, string), Device> devices = new();
    readonly Dictionary<Guid, Job> jobs = new();
    readonly Dictionary<Guid, WebRegistration> registrations = new();

    /// <summary>What the server holds, as its operators see it.</summary>
    public IReadOnlyList<Device> Devices { get { lock (gate) return devices.Values.ToList(); } }
    public IReadOnlyList<Job> Jobs { get { lock (gate) return jobs.Values.ToList(); } }

    sealed class Data
    {
        public List<Company> Companies { get; set; } = new();
    }

    /// <summary>UK numbers compare by digits, with a leading 0 read as +44.</summary>
    static string Normalise(string? number)
    {
        var digits = new string((number ?? "").Where(char.IsDigit).ToArray());
        return digits.StartsWith('0') ? "44" + digits[1..] : digits;
    }

    Company? Find(string? companyCode) => companies.FirstOrDefault(c => c.CompanyCode == companyCode);

    Company? FindByAssistanceNumber(string? number) =>
        companies.FirstOrDefault(c => c.AssistancePhoneNumbers.Any(n => Normalise(n) == Normalise(number)));

    static string UnknownCompany(string? companyCode) => $"The company code \"{companyCode}\" is not recognised.";

    static string UnknownAssistanceNumber(string? number) =>
        $"The assistance number {number} is not recognised. Please check the number you call for breakdown assistance.";

    public RegisterMobileDeviceResponse RegisterMobileDevice(RegisterMobileDeviceRequest request)
    {
        var company = Find(request.CompanyCode);
        var refusal = company == null ? UnknownCompany(request.CompanyCode)
            : !company.SchemeCodes.Contains(request.SchemeCode) ? $"The scheme \"{request.SchemeCode}\" is not recognised."
            : string.IsNullOrWhiteSpace(request.MobileNumber) ? "A mobile number is required."
            : null;
        if (refusal != null)
            return new RegisterMobileDeviceResponse { Succeeded = false, Title = "Registration failed", Message = refusal };
        return Register(new Device(company!.CompanyCode, request.MobileNumber, request.InsurersReference, null, request.HardOfHearing, request.Device), company);
    }

    public RegisterMobileDeviceResponse RegisterMobileDeviceByCompanyPhone(RegisterMobileDeviceByCompanyPhoneRequest request)
    {
        var company = FindByAssistanceNumber(request.CompanyPhoneNumber);
        if (company == null || string.IsNullOrWhiteSpace(request.MobileNumber))
            return new RegisterMobileDeviceResponse
            {
                Succeeded = false,
                Title = "Registration failed",
                Message = company == null ? UnknownAssistanceNumber(request.CompanyPhoneNumber) : "A mobile number is required."
            };
        return Register(new Device(company.CompanyCode, request.MobileNumber, null, request.CompanyPhoneNumber, request.HardOfHearing, request.Device), company);
    }

    RegisterMobileDeviceResponse Register(Device device, Company company)
    {
        lock (gate)
            devices[(device.CompanyCode, Normalise(device.MobileNumber))] = device;
        return new RegisterMobileDeviceResponse
        {
            Succeeded = true,
            Title = "Registration complete",
            Message = $"Your mobile number {device.MobileNumber} is now registered with {company.Name}."
        };
    }

    public AppUpdatesResponse GetAppUpdates(AppUpdatesRequest request, string origin)
    {
        if (Find(request.CompanyCode) is not { } company)
            return new AppUpdatesResponse { Succeeded = false, Message = UnknownCompany(request.CompanyCode) };
        var code = Uri.EscapeDataString(company.CompanyCode);
        lock (gate)
            return new AppUpdatesResponse
            {
                Succeeded = true,
                AppStatusTitle = company.AppStatusTitle,
                AppStatusMessage = company.AppStatusMessage,
                RequireRegistration = request.AppRegistrationID is not { } id || !registrations.TryGetValue(id, out var registration) || registration.CompanyCode != company.CompanyCode,
                PrivacyPolicy = Content(company, "privacy-policy"),
                RegistrationEndpoint = $"{origin}/web/register?companyCode={code}",
                SelfServiceEndpoint = $"{origin}/web/self-service?companyCode={code}",
                NotificationsEndpoint = $"{origin}/api/notifications?companyCode={code}",
                PhoneUsContent = company.Contacts.Select((c, i) => new PhoneUsContent { DisplayName = c.DisplayName, PhoneNumber = c.PhoneNumber, Order = i }).ToList()
            };
    }

    public AppUpdatesByCompanyPhoneResponse GetAppUpdatesByCompanyPhone(AppUpdatesByCompanyPhoneRequest request)
    {
        var company = Find(request.CompanyCode);
        if (company == null || FindByAssistanceNumber(request.CompanyPhoneNumber) != company)
            return new AppUpdatesByCompanyPhoneResponse
            {
                Succeeded = false,
                Message = company == null ? UnknownCompany(request.CompanyCode) : UnknownAssistanceNumber(request.CompanyPhoneNumber)
            };
        lock (gate)
            return new AppUpdatesByCompanyPhoneResponse
            {
                Succeeded = true,
                AppStatusTitle = company.AppStatusTitle,
                AppStatusMessage = company.AppStatusMessage,
                RequireRegistration = !devices.Values.Any(d => d.CompanyCode == company.CompanyCode && Normalise(d.CompanyPhoneNumber) == Normalise(request.CompanyPhoneNumber)),
                PrivacyPolicy = Content(company, "privacy-policy"),
                PhoneUsContent = company.Contacts.ToDictionary(c => c.DisplayName!, c => c.PhoneNumber!)
            };
    }

    public CreateBreakdownJobResponse Start(CreateBreakdownJobRequest request, string origin)
    {
        var company = Find(request.CompanyCode);
        var refusal = company == null ? UnknownCompany(request.CompanyCode)
            : !company.SchemeCodes.Contains(request.SchemeCode) ? $"The scheme \"{request.SchemeCode}\" is not recognised."
            : null;
        return StartJob(company, refusal, request.MobileNumber, request.DeviceToken, origin);
    }

    public CreateBreakdownJobResponse StartByCompanyPhone(CreateBreakdownJobByCompanyPhoneRequest request, string origin)
    {
        var company = Find(request.CompanyCode);
        var refusal = company == null ? UnknownCompany(request.CompanyCode)
            : FindByAssistanceNumber(request.CompanyPhoneNumber) != company ? UnknownAssistanceNumber(request.CompanyPhoneNumber)
            : null;
        return StartJob(company, refusal, request.MobileNumber, request.DeviceToken, origin);
    }

    /// <summary>A job starts only for a registered mobile number; it closes that number's open job.</summary>
    CreateBreakdownJobResponse StartJob(Company? company, string? refusal, string? mobileNumber, string? deviceToken, string origin)
    {
        lock (gate)
        {
            if (refusal == null && !devices.ContainsKey((company!.CompanyCode, Normalise(mobileNumber))))
                refusal = "Your mobile number is not registered. Please register it in Settings before reporting a breakdown.";
            if (refusal != null)
                return new CreateBreakdownJobResponse { Succeeded = false, Message = refusal };
            foreach (var open in jobs.Values.Where(j => j.Open && j.CompanyCode == company!.CompanyCode && Normalise(j.MobileNumber) == Normalise(mobileNumber)))
                open.Open = false;
            var id = Guid.NewGuid();
            var job = jobs[id] = new Job(id, company!.CompanyCode, mobileNumber!, deviceToken, DateTime.UtcNow, $"{origin}/web/job/{id}");
            return new CreateBreakdownJobResponse { Succeeded = true, JobID = job.ID, EntryPoint = job.EntryPoint };
        }
    }

    public CanContinueBreakdownJobResponse CanContinue(CanContinueBreakdownJobRequest request)
    {
        if (Find(request.CompanyCode) == null)
            return new CanContinueBreakdownJobResponse { Succeeded = false, Message = UnknownCompany(request.CompanyCode) };
        lock (gate)
        {
            if (jobs.TryGetValue(request.JobID, out var job) && job.Open && job.CompanyCode == request.CompanyCode)
                return new CanContinueBreakdownJobResponse { Succeeded = true, CanContinue = true, EntryPoint = job.EntryPoint };
            return new CanContinueBreakdownJobResponse { Succeeded = true, CanContinue = false, Message = "There is no open breakdown job." };
        }
    }

    public AppContentResponse GetContent(string? companyCode, string page) =>
        Find(companyCode) is { } company && Content(company, page) is { } content
            ? content
            : new AppContentResponse { Succeeded = false, Message = UnknownCompany(companyCode) };

    static AppContentResponse? Content(Company company, string page) =>
        company.Pages.TryGetValue(page, out var content)
            ? new AppContentResponse { Succeeded = true, Title = content.Title, HtmlContent = content.HtmlContent, LastUpdated = content.LastUpdated, CreatedDate = content.CreatedDate }
            : null;

    public WebRegistration? RegisterWeb(string companyCode)
    {
        if (Find(companyCode) is not { } company)
            return null;
        var registration = new WebRegistration(Guid.NewGuid(), company.CompanyCode, Convert.ToHexString(RandomNumberGenerator.GetBytes(16)));
        lock (gate)
            registrations[registration.ID] = registration;
        return registration;
    }

    /// <summary>The job's page; it asks for the driver's location so that the recovery team can find them.</summary>
    public string? JobPage(Guid jobID)
    {
        lock (gate)
        {
            if (!jobs.TryGetValue(jobID, out var job))
                return null;
            var company = Find(job.CompanyCode)!;
            return Server.Html($"{company.Name}: your breakdown",
                $"<p>Job reference {job.ID.ToString()[..8].ToUpperInvariant()}, reported {job.Started:HH:mm} UTC.</p>" +
                $"<p>Status: {(job.Open ? "help is on its way" : "closed")}.</p>" +
                (job.Open ? "<script>navigator.geolocation.getCurrentPosition(function (p) { document.getElementById('where').textContent = p.coords.latitude + ', ' + p.coords.longitude; });</script><p id=\"where\">Finding your location…</p>" : ""));
        }
    }

    public string? SelfServicePage(string companyCode) => Find(companyCode) is { } company
        ? Server.Html($"{company.Name} self service", "<p>View your cover, update your vehicle and see past breakdowns.</p>")
        : null;
}
