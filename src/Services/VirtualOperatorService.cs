/*
 * Client for the virtual operator web API. Each public method wraps its arguments in a request
 * model, serialises it to JSON and posts it through PostAsync to a named endpoint under the
 * configured VICOEndpoint base address. A success status leads to the body being deserialised into
 * the matching response model. A failed post, a thrown send exception or a non-success status all
 * come back to the caller as null, so callers must check for null before reading Succeeded. One
 * HttpClient, built in the constructor, is shared by every call on the instance.
 */
using ObbeRa.Services.VirtualOperator;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Text;

namespace ObbeRa.Services
{
    public class VirtualOperatorService
    {
        /// <summary>
        /// Made once from the factory and reused for every request from this instance; its default
        /// headers and timeout are set only in the constructor.
        /// </summary>
        private readonly HttpClient httpClient;
        private readonly ConfigurationService configurationService;

        public VirtualOperatorService(ConfigurationService configurationService, IHttpClientFactory httpClientFactory)
        {
            httpClient = httpClientFactory.CreateClient();
            // A request that takes longer than 30 seconds is cancelled; the cancellation is
            // swallowed in PostAsync, so the caller just receives null.
            httpClient.Timeout = TimeSpan.FromSeconds(30);

            // Add User-Agent without validation
            httpClient.DefaultRequestHeaders.TryAddWithoutValidation(
                "User-Agent",
                "ObbeRas"
            );

            this.configurationService = configurationService;
        }

        /// <summary>
        /// Asks the server whether an existing breakdown job may go on and where it should resume.
        /// Returns null when the post fails or the status is not a success, without reading the
        /// body in that case.
        /// </summary>
        public async Task<CanContinueBreakdownJobResponse> CanContinueBreakdownJobAsync(string companyCode, Guid jobID)
        {

            var requestContent = new StringContent(JsonConvert.SerializeObject(new CanContinueBreakdownJobRequest
            {
                CompanyCode = companyCode,
                JobID = jobID,
            }), Encoding.UTF8, "application/json");


            var response = await PostAsync("can-continue", requestContent);
            if (response != null && response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                // A body that is not valid JSON throws from here to the caller, as only PostAsync
                // catches exceptions.
                return JsonConvert.DeserializeObject<CanContinueBreakdownJobResponse>(content);

            }

            return null;
        }

        /// <summary>
        /// Same check, with the company code taken from the current configuration at call time.
        /// </summary>
        public async Task<CanContinueBreakdownJobResponse> CanContinueAsync(Guid jobID)
        {
            return await CanContinueBreakdownJobAsync(configurationService.Config.CompanyCode, jobID);
        }


        /// <summary>
        /// insurersReference is sent as the request's PolicyNumber; posts to start and hands back
        /// the new job's ID and entry point, or null on failure.
        /// </summary>
        public async Task<CreateBreakdownJobResponse> CreateBreakdownJobAsync(string companyCode, string scheme, string mobileNumber, string device, string deviceToken, string insurersReference)
        {

            var requestContent = new StringContent(JsonConvert.SerializeObject(new CreateBreakdownJobRequest
            {
                CompanyCode = companyCode,
                SchemeCode = scheme,
                MobileNumber = mobileNumber,
                Device = device,
                DeviceToken = deviceToken,
                PolicyNumber = insurersReference,
            }), Encoding.UTF8, "application/json");


            var response = await PostAsync("start", requestContent);
            if (response != null && response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<CreateBreakdownJobResponse>(content);

            }

            return null;
        }

        /// <summary>
        /// Starts a job identified by the company phone number instead of a scheme and policy; the
        /// response model is the same as for CreateBreakdownJobAsync.
        /// </summary>
        public async Task<CreateBreakdownJobResponse> CreateBreakdownJobByCompanyPhoneAsync(string companyCode, string companyPhoneNumber, string mobileNumber, string device, string deviceToken)
        {

            var requestContent = new StringContent(JsonConvert.SerializeObject(new CreateBreakdownJobByCompanyPhoneRequest
            {
                CompanyCode = companyCode,
                CompanyPhoneNumber = companyPhoneNumber,
                MobileNumber = mobileNumber,
                Device = device,
                DeviceToken = deviceToken
            }), Encoding.UTF8, "application/json");


            var response = await PostAsync("start-by-company-phone", requestContent);
            if (response != null && response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<CreateBreakdownJobResponse>(content);

            }

            return null;
        }

        /// <summary>
        /// Registers the device for a policy given by PolicyID, insurers reference and scheme, with
        /// every argument copied into the request unchanged.
        /// </summary>
        public async Task<RegisterMobileDeviceResponse> RegisterMobileDeviceAsync(int? policyID, string insurersReference, string scheme, string companyCode, string mobileNumber, string device, bool hardOfHearing)
        {

            var requestContent = new StringContent(JsonConvert.SerializeObject(new RegisterMobileDeviceRequest
            {
                PolicyID = policyID,
                InsurersReference = insurersReference,
                SchemeCode = scheme,
                CompanyCode = companyCode,
                MobileNumber = mobileNumber,
                Device = device,
                HardOfHearing = hardOfHearing
            }), Encoding.UTF8, "application/json");


            var response = await PostAsync("register-mobile-device", requestContent);
            if (response != null && response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<RegisterMobileDeviceResponse>(content);

            }

            return null;
        }

        /// <summary>
        /// With no registrationID the request carries a null AppRegistrationID. The result holds
        /// the company's status text, registration requirement, privacy policy and service
        /// endpoints.
        /// </summary>
        public async Task<AppUpdatesResponse> GetAppUpdatesAsync(string companyCode, Guid? registrationID = null)
        {

            var requestContent = new StringContent(JsonConvert.SerializeObject(new AppUpdatesRequest
            {
                CompanyCode = companyCode,
                AppRegistrationID = registrationID
            }), Encoding.UTF8, "application/json");


            var response = await PostAsync("get-app-updates", requestContent);
            if (response != null && response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<AppUpdatesResponse>(content);

            }

            return null;
        }

        /// <summary>
        /// Unlike RegisterMobileDeviceAsync, no company code is sent; only the company phone number
        /// identifies the company.
        /// </summary>
        public async Task<RegisterMobileDeviceResponse> RegisterMobileDeviceByCompanyPhoneAsync(string companyPhoneNumber, string mobileNumber, string device, bool hardOfHearing)
        {

            var requestContent = new StringContent(JsonConvert.SerializeObject(new RegisterMobileDeviceByCompanyPhoneRequest
            {
                CompanyPhoneNumber = companyPhoneNumber,
                MobileNumber = mobileNumber,
                Device = device,
                HardOfHearing = hardOfHearing
            }), Encoding.UTF8, "application/json");


            var response = await PostAsync("register-mobile-device-by-company-phone", requestContent);
            if (response != null && response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<RegisterMobileDeviceResponse>(content);

            }

            return null;
        }

        /// <summary>
        /// Returns phone contacts as a string map rather than the ordered list GetAppUpdatesAsync
        /// gives.
        /// </summary>
        public async Task<AppUpdatesByCompanyPhoneResponse> GetAppUpdatesByCompanyPhoneAsync(string companyCode, string companyPhoneNumber)
        {

            var requestContent = new StringContent(JsonConvert.SerializeObject(new AppUpdatesByCompanyPhoneRequest
            {
                CompanyCode = companyCode,
                CompanyPhoneNumber = companyPhoneNumber
            }), Encoding.UTF8, "application/json");


            var response = await PostAsync("get-app-updates-by-company-phone", requestContent);
            if (response != null && response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<AppUpdatesByCompanyPhoneResponse>(content);

            }

            return null;
        }

        /// <summary>
        /// These five content getters differ only in the endpoint name passed to GetContentAsync;
        /// each sends just the company code and gets the same AppContentResponse shape back.
        /// </summary>
        public async Task<AppContentResponse> GetAboutUsAsync(string companyCode) => await GetContentAsync("get-about-us", companyCode);
        public async Task<AppContentResponse> GetHowItWorksAsync(string companyCode) => await GetContentAsync("get-how-it-works", companyCode);
        public async Task<AppContentResponse> GetPrivacyPolicyAsync(string companyCode) => await GetContentAsync("get-privacy-policy", companyCode);
        public async Task<AppContentResponse> GetCookiesPolicyAsync(string companyCode) => await GetContentAsync("get-cookies-policy", companyCode);
        public async Task<AppContentResponse> GetTermsOfUseAsync(string companyCode) => await GetContentAsync("get-terms-of-use", companyCode);

        /// <summary>
        /// Shared by the content getters above; like the other calls it yields null unless the post
        /// returns a success status.
        /// </summary>
        private async Task<AppContentResponse> GetContentAsync(string endpoint, string companyCode)
        {
            var requestContent = new StringContent(JsonConvert.SerializeObject(new AppContentRequest
            {
                CompanyCode = companyCode
            }), Encoding.UTF8, "application/json");

            var response = await PostAsync(endpoint, requestContent);
            if (response != null && response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<AppContentResponse>(content);
            }

            return null;
        }



        /// <summary>
        /// Builds the URL by joining the configured base and the endpoint with a single slash,
        /// reading the base from configuration on every call: a base ending in /vo and the endpoint
        /// start give .../vo/start. Any exception from the send, including the 30 second timeout,
        /// is swallowed and reported as null, which callers treat the same as a non-success status.
        /// </summary>
        protected async Task<HttpResponseMessage> PostAsync(string endpoint, HttpContent content)
        {
            try
            {
                return await httpClient.PostAsync(configurationService.Config.VICOEndpoint + "/" + endpoint, content);
            }
            catch (Exception)
            {
            }

            return null;
        }
    }
}
