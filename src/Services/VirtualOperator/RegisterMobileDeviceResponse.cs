using Newtonsoft.Json;

namespace ObbeRa.Services.VirtualOperator
{
    /// <summary>
    /// Response model for registering a mobile device.
    /// </summary>
    public class RegisterMobileDeviceResponse
    {

        public bool Succeeded { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// HTML text, to be shown in a view able to render markup.
        /// </summary>
        public string SalesMessageHTML { get; set; }
    }

}
