using Newtonsoft.Json;
using System;

namespace ObbeRa.Services.VirtualOperator
{
    /// <summary>
    /// Response model for creating a breakdown job.
    /// </summary>
    public class CreateBreakdownJobResponse
    {

        public bool Succeeded { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Job ID for new breakdown job.
        /// </summary>
        public Guid JobID { get; set; }


        /// <summary>
        /// Next entry point for the breakdown job.
        /// </summary>
        public string EntryPoint { get; set; }
    }
}
