/*
 * Request and response shapes for the get-app-updates and get-app-updates-by-company-phone calls
 * in VirtualOperatorService, which serialises the requests and deserialises the responses with
 * Newtonsoft.Json. The two responses differ mainly in how phone contacts arrive: an ordered list
 * here, a string-to-string map in the company-phone form.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObbeRa.Services.VirtualOperator
{
    /// <summary>
    /// Request model for GetAppUpdatesAsync.
    /// </summary>
    public class AppUpdatesRequest
    {
        public string? CompanyCode { get; set; }
        /// <summary>
        /// Left null when GetAppUpdatesAsync is called without a registration ID.
        /// </summary>
        public Guid? AppRegistrationID { get; set; }
    }

    /// <summary>
    /// Response model for GetAppUpdatesAsync.
    /// </summary>
    public class AppUpdatesResponse
    {
        public bool Succeeded { get; set; }
        public string? Message { get; set; }

        public string? AppStatusTitle { get; set; }
        public string? AppStatusMessage { get; set; }

        public bool RequireRegistration { get; set; }

        public AppContentResponse? PrivacyPolicy { get; set; }

        public string? RegistrationEndpoint { get; set; }
        public string? SelfServiceEndpoint { get; set; }
        public string? NotificationsEndpoint { get; set; }

        /// <summary>
        /// Entries carry an Order value for sorting; nothing in these models sorts them.
        /// </summary>
        public List<PhoneUsContent>? PhoneUsContent { get; set; }
    }
}

namespace ObbeRa.Services.VirtualOperator
{
    /// <summary>
    /// Request model for GetAppUpdatesByCompanyPhoneAsync.
    /// </summary>
    public class AppUpdatesByCompanyPhoneRequest
    {
        public string CompanyCode { get; set; }
        public string CompanyPhoneNumber { get; set; }
    }

    /// <summary>
    /// Response model for GetAppUpdatesByCompanyPhoneAsync.
    /// </summary>
    public class AppUpdatesByCompanyPhoneResponse
    {
        public bool Succeeded { get; set; }
        public string Message { get; set; }

        public string AppStatusTitle { get; set; }
        public string AppStatusMessage { get; set; }

        public bool RequireRegistration { get; set; }

        public AppContentResponse PrivacyPolicy { get; set; }

        /// <summary>
        /// Keys and values are plain strings here, with no display order field as in the
        /// PhoneUsContent list.
        /// </summary>
        public Dictionary<string, string> PhoneUsContent { get; set; }
    }
}
