using Newtonsoft.Json;

namespace ObbeRa.Services.VirtualOperator
{
    /// <summary>
    /// Response model for checking whether a breakdown job can continue.
    /// </summary>
    public class CanContinueBreakdownJobResponse
    {

        public bool Succeeded { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Should this breakdown job continue.
        /// </summary>
        public bool CanContinue { get; set; }

        /// <summary>
        /// Next entry point for the breakdown job.
        /// </summary>
        public string EntryPoint { get; set; }

    }
}
