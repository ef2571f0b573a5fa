/*
 * Holds the settings deserialized from the embedded appsettings.json. Property names must match
 * the JSON keys, since System.Text.Json matches case-sensitively by default.
 */
namespace ObbeRa.Services;

public class AppConfig
{
    public string GAApplicationName { get; set; }

    public bool UseCompanyNumberFlow { get; set; }

    public string VICOEndpoint { get; set; }

    public string CompanyCode { get; set; }

    public string SchemeCode { get; set; }

    public string CompanyType { get; set; }

    public string AssistancePhoneNumber { get; set; }
}
