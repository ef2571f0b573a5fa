/*
 * Body posted to the register-mobile-device endpoint by RegisterMobileDeviceAsync. Every field is
 * copied straight from that method's arguments, so PolicyID stays null when the caller passes
 * none.
 */
using Newtonsoft.Json;

namespace ObbeRa.Services.VirtualOperator
{
    /// <summary>
    /// Request model for registering a mobile device.
    /// </summary>
    public class RegisterMobileDeviceRequest
    {
        public int? PolicyID { get; set; }

        public string InsurersReference { get; set; }


        public string SchemeCode { get; set; }

        public string CompanyCode { get; set; }

        public string MobileNumber { get; set; }

        public string Device { get; set; }

        public bool HardOfHearing { get; set; }
    }
}
