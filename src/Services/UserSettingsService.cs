/*
 * Persists user and app settings as typed static properties over MAUI Preferences. Each setting is
 * keyed by its property name, except PolicyNumber, which uses "PolicyNumberString". Values
 * Preferences can't store directly are converted: GUIDs are stored as strings and the phone
 * content list as JSON.
 */
using ObbeRa.Services.VirtualOperator;
using Newtonsoft.Json;

namespace ObbeRa.Services;

public static class UserSettingsService
{
    public static string PolicyNumber
    {
        get
        {
            var value = Preferences.Get("PolicyNumberString", null);
            // An integer policy number saved under the old "PolicyNumber" key is copied on first
            // read; for example, 12345 becomes "12345" in the new key. Zero or negative legacy
            // values are not migrated.
            if (value == null && PolicyNumberLegacy > 0)
            {
                // If the new value isn't populated, but the legacy one is, we can upgrade seamlessly.
                value = PolicyNumberLegacy.ToString();
                Preferences.Set("PolicyNumberString", value);
            }
            return value;
        }
        // Only the new key is written; the legacy integer is left in place.
        set => Preferences.Set("PolicyNumberString", value);
    }

    // Retained for compatibility for people upgrading.
    public static int PolicyNumberLegacy
    {
        // nameof(PolicyNumber) yields "PolicyNumber", the key older installs used, which differs
        // from the string property's key.
        get => Preferences.Get(nameof(PolicyNumber), 0);
        set => Preferences.Set(nameof(PolicyNumber), value);
    }

    public static string MobileNumber
    {
        get => Preferences.Get(nameof(MobileNumber), null);
        set => Preferences.Set(nameof(MobileNumber), value);
    }

    public static Guid RegistrationID
    {
        get
        {
            string result = Preferences.Get(nameof(RegistrationID), null);

            // An unset ID reads as Guid.Empty, while stored text that isn't a GUID makes
            // Guid.Parse throw.
            if (result == null)
                return default;

            return Guid.Parse(result);
        }
        set => Preferences.Set(nameof(RegistrationID), value.ToString());
    }

    public static string AccessKey
    {
        get => Preferences.Get(nameof(AccessKey), null);
        set => Preferences.Set(nameof(AccessKey), value);
    }

    public static string SelfServiceEndpoint
    {
        get => Preferences.Get(nameof(SelfServiceEndpoint), null);
        set => Preferences.Set(nameof(SelfServiceEndpoint), value);
    }

    public static string NotificationsEndpoint
    {
        get => Preferences.Get(nameof(NotificationsEndpoint), null);
        set => Preferences.Set(nameof(NotificationsEndpoint), value);
    }

    public static string RegistrationEndpoint
    {
        get => Preferences.Get(nameof(RegistrationEndpoint), null);
        set => Preferences.Set(nameof(RegistrationEndpoint), value);
    }

    public static string CompanyPhoneNumber
    {
        get => Preferences.Get(nameof(CompanyPhoneNumber), null);
        set => Preferences.Set(nameof(CompanyPhoneNumber), value);
    }

    public static bool HardOfHearing
    {
        get => Preferences.Get(nameof(HardOfHearing), false);
        set => Preferences.Set(nameof(HardOfHearing), value);
    }

    public static DateTime PrivacyPolicyLastUpdatedDate
    {
        // An unset date reads as DateTime.MinValue.
        get => Preferences.Get(nameof(PrivacyPolicyLastUpdatedDate), default(DateTime));
        set => Preferences.Set(nameof(PrivacyPolicyLastUpdatedDate), value);
    }

    public static Guid VICOBreakdownKey
    {
        get
        {
            string result = Preferences.Get(nameof(VICOBreakdownKey), null);
            // Uses the same conversion as RegistrationID, so an unset key gives Guid.Empty.
            if (result == null)
                return default;

            return Guid.Parse(result);
        }
        set => Preferences.Set(nameof(VICOBreakdownKey), value.ToString());
    }

    public static List<PhoneUsContent> PhoneUsContent
    {
        get
        {
            string value = Preferences.Get(nameof(PhoneUsContent), null);
            // Assigning null stores the JSON text "null", which deserializes back to null, the
            // same result as an unset key.
            if (value == null)
                return null;

            return JsonConvert.DeserializeObject<List<PhoneUsContent>>(value);
        }
        set => Preferences.Set(nameof(PhoneUsContent), JsonConvert.SerializeObject(value));
    }
}
