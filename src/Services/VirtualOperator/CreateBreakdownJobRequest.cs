/*
 * Body posted to the start endpoint by VirtualOperatorService.CreateBreakdownJobAsync, which fills
 * PolicyNumber from its insurersReference argument.
 */
using Newtonsoft.Json;

namespace ObbeRa.Services.VirtualOperator
{
    /// <summary>
    /// Request model for creating a breakdown job.
    /// </summary>
    public class CreateBreakdownJobRequest
    {
        public string CompanyCode { get; set; }

        public string SchemeCode { get; set; }

        public string MobileNumber { get; set; }
        public string PolicyNumber { get; set; }    
        public string Device { get; set; }

        public string DeviceToken { get; set; }
    }

}
