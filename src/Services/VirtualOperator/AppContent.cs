using System;
using Newtonsoft.Json;

namespace ObbeRa.Services.VirtualOperator
{
    /// <summary>
    /// Request model for getting app content (About Us, Privacy Policy, etc.).
    /// </summary>
    public class AppContentRequest
    {
        /// <summary>
        /// The company code.
        /// </summary>
        public string CompanyCode { get; set; }
    }

    /// <summary>
    /// Response model for app content.
    /// </summary>
    public class AppContentResponse
    {
        /// <summary>
        /// Indicates whether the request was successful.
        /// </summary>
        public bool Succeeded { get; set; }

        /// <summary>
        /// A message describing the result of the request.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// The title of the content page.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The HTML content to be displayed.
        /// </summary>
        public string HtmlContent { get; set; }

        /// <summary>
        /// The date and time when the content was last updated.
        /// </summary>
        public DateTime? LastUpdated { get; set; }

        /// <summary>
        /// The date and time when the content was created.
        /// </summary>
        public DateTime CreatedDate { get; set; }
    }


    /// <summary>
    /// Model representing a Phone Us contact.
    /// </summary>
    public class PhoneUsContent
    {
        /// <summary>
        /// The phone number.
        /// </summary>
        public string? PhoneNumber { get; set; }

        /// <summary>
        /// The display name for the contact.
        /// </summary>
        public string? DisplayName { get; set; }

        /// <summary>
        /// The order in which the contact should be displayed.
        /// </summary>
        public int Order { get; set; }
    }
}
