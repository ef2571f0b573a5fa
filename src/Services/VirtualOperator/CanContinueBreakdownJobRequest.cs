using Newtonsoft.Json;
using System;

namespace ObbeRa.Services.VirtualOperator
{
    /// <summary>
    /// Request model for checking whether a breakdown job can continue.
    /// </summary>
    public class CanContinueBreakdownJobRequest
    {
        public string CompanyCode { get; set; }

        /// <summary>
        /// Taken from the JobID returned when the job was created.
        /// </summary>
        public Guid JobID { get; set; }
    }
}
