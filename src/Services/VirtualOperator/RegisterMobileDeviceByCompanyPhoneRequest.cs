using Newtonsoft.Json;

namespace ObbeRa.Services.VirtualOperator
{
    /// <summary>
    /// Request model for registering a mobile device by company phone number.
    /// </summary>
    public class RegisterMobileDeviceByCompanyPhoneRequest
    {

        public string CompanyPhoneNumber { get; set; }

        public string MobileNumber { get; set; }

        /// <summary>
        /// Free-form device description supplied by the caller.
        /// </summary>
        public string Device { get; set; }

        public bool HardOfHearing { get; set; }

    }
}
