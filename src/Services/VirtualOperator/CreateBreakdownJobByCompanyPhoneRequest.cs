using Newtonsoft.Json;

namespace ObbeRa.Services.VirtualOperator
{
    /// <summary>
    /// Request model for creating a breakdown job by company phone number.
    /// </summary>
    public class CreateBreakdownJobByCompanyPhoneRequest
    {
        /// <summary>
        /// Sent with the company phone number; the server resolves the scheme from them.
        /// </summary>
        public string CompanyCode { get; set; }

        public string CompanyPhoneNumber { get; set; }

        public string MobileNumber { get; set; }

        public string Device { get; set; }

        /// <summary>
        /// The push token, so the server can send job updates to this device.
        /// </summary>
        public string DeviceToken { get; set; }

    }

}
