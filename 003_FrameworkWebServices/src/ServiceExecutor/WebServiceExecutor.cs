/*
 * Sends HTTP requests to a web API and turns the responses into strings or deserialized objects.
 * Each public method takes a fresh named client from the injected factory, builds one request and
 * sends it. EnsureSuccessStatusCode throws on any non-success status before the body is read.
 * Methods taking a ServiceToken use Authenticated_Client and CreateHttpRequestMessage, which joins
 * the token's base URL to the relative path and adds school, contact, proxy and bearer headers.
 * Methods taking a plain URL use Anonymous_Client and add no headers. Bodies are serialized to
 * JSON with Newtonsoft; only GetAsync deserializes through the logging helper, while the other
 * typed methods call JsonConvert directly.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Framework.Logging.Contracts;
using Framework.WebServices.Contracts.ServiceExecutor;
using Framework.WebServices.Enums;
using Framework.WebServices.Models.Authentication;
using Newtonsoft.Json;
using Serilog;

namespace Framework.WebServices.ServiceExecutor
{
    /// <summary>
    /// A web service layer to simplify interactions with the MCAS Web API.
    /// </summary>
    public class WebServiceExecutor : IServiceExecutor
    {
        /// <summary>
        /// Serilog logger tagged with the IServiceExecutor source context; only DeserializeObject
        /// writes to it.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// Every call asks this factory for a client named Authenticated_Client or
        /// Anonymous_Client. Any base address, handlers or timeouts for those names come from how
        /// the factory was registered, not from this class.
        /// </summary>
        private readonly IHttpClientFactory _httpClientFactory;

        /// <summary>
        /// Constructs an instance of WebServiceExecutor using the given logger and http client factory.
        /// </summary>
        public WebServiceExecutor(IAppLogger appLogger, IHttpClientFactory httpClientFactory)
        {
            // ForContext<IServiceExecutor> sets SourceContext to the interface's type name, so
            // these log events are grouped under the interface rather than under this class.
            _logger = appLogger.Logger.ForContext<IServiceExecutor>();
            _httpClientFactory = httpClientFactory;
        }

        /// <summary>
        /// Get request is performed and the response content is returned as a string.
        /// </summary>
        /// <param name="relativeUrl">Relative url for the service. e.g. /messaging/GetMessages</param>
        /// <param name="serviceToken">Service token used for authorisation</param>
        /// <returns>WebService response</returns>
        public async Task<string> GetContentAsync(string relativeUrl, ServiceToken serviceToken)
        {
            // Authenticated GET that returns the body as unparsed text, for callers that parse or
            // store the raw response themselves.
            var client = _httpClientFactory.CreateClient("Authenticated_Client");

            var requestMessage = CreateHttpRequestMessage(HttpMethod.Get, relativeUrl, serviceToken);

            var responseMessage = await client.SendAsync(requestMessage);
            // Throws HttpRequestException for any status outside 200–299, so a failed call never
            // reaches the body read below. The same rule holds in every method of this class.
            responseMessage.EnsureSuccessStatusCode();

            return await responseMessage.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Get request is performed, returned Json response is deserialized into the dto and then returned as a response.
        /// </summary>
        /// <typeparam name="T">Response Dto created for Deserializing Json</typeparam>
        /// <param name="relativeUrl">Relative url for the service. e.g. /messaging/GetMessages</param>
        /// <param name="serviceToken">Service token used for authorisation</param>
        /// <returns>WebService response</returns>
        public async Task<T> GetAsync<T>(string relativeUrl, ServiceToken serviceToken)
        {
            // Authenticated GET whose JSON body is deserialized into T.
            var client = _httpClientFactory.CreateClient("Authenticated_Client");

            var requestMessage = CreateHttpRequestMessage(HttpMethod.Get, relativeUrl, serviceToken);

            var responseMessage = await client.SendAsync(requestMessage);
            responseMessage.EnsureSuccessStatusCode();

            var json = await responseMessage.Content.ReadAsStringAsync();

            // Goes through the logging helper, so a deserialization failure is logged before it is
            // rethrown. The PostAsync overloads that return objects skip this logging.
            return DeserializeObject<T>(json);
        }

        /// <summary>
        /// Delete request is performed with the serialized dto sent as content in the request.
        /// </summary>
        /// <typeparam name="TRequestBody">Request Dto to serialize into and send as content in the request</typeparam>
        /// <param name="relativeUrl">Relative url for the service. e.g. /messaging/GetMessages</param>
        /// <param name="content">Request Dto to serialize into and send as content in the request</param>
        /// <param name="serviceToken">Service token used for authorisation</param>
        public async Task DeleteAsync<TRequestBody>(string relativeUrl, TRequestBody content, ServiceToken serviceToken)
        {
            // Authenticated DELETE that carries a JSON body; the response body is never read, so
            // the task completes once the status check passes.
            var client = _httpClientFactory.CreateClient("Authenticated_Client");

            var requestMessage = CreateHttpRequestMessage(HttpMethod.Delete, relativeUrl, serviceToken);

            // Default Newtonsoft settings are used, so property names go out exactly as declared
            // on the type, and a null content object is sent as the JSON literal null.
            var serializedRequest = JsonConvert.SerializeObject(content);
            // StringContent defaults to text/plain with a UTF-8 charset; the next line replaces
            // the whole header with application/json, which drops the charset parameter.
            requestMessage.Content = new StringContent(serializedRequest);
            requestMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            var responseMessage = await client.SendAsync(requestMessage);
            responseMessage.EnsureSuccessStatusCode();
        }

        public async Task PostAsync(string relativeUrl, ServiceToken serviceToken)
        {
            // Authenticated POST with no body, where only the status code matters to the caller.
            var client = _httpClientFactory.CreateClient("Authenticated_Client");

            var requestMessage = CreateHttpRequestMessage(HttpMethod.Post, relativeUrl, serviceToken);

            var responseMessage = await client.SendAsync(requestMessage);
            responseMessage.EnsureSuccessStatusCode();
        }

        public async Task<string> PostContentAsync(string relativeUrl, ServiceToken serviceToken)
        {
            // Authenticated POST with no body that returns the raw response text;
            // GetSchoolLogoAsync in SchoolWebServices calls this overload to fetch the logo
            // string.
            var client = _httpClientFactory.CreateClient("Authenticated_Client");

            var requestMessage = CreateHttpRequestMessage(HttpMethod.Post, relativeUrl, serviceToken);

            var responseMessage = await client.SendAsync(requestMessage);
            responseMessage.EnsureSuccessStatusCode();

            return await responseMessage.Content.ReadAsStringAsync();
        }

        public async Task<string> PostContentAsync<TRequestBody>(string relativeUrl, TRequestBody body,
            ServiceToken serviceToken)
        {
            // Authenticated POST with a JSON body that returns the response text unparsed;
            // DeviceWebServices reads that text as a boolean.
            var client = _httpClientFactory.CreateClient("Authenticated_Client");

            var requestMessage = CreateHttpRequestMessage(HttpMethod.Post, relativeUrl, serviceToken);

            var serializedRequest = JsonConvert.SerializeObject(body);
            requestMessage.Content = new StringContent(serializedRequest);
            requestMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            var responseMessage = await client.SendAsync(requestMessage);
            responseMessage.EnsureSuccessStatusCode();

            return await responseMessage.Content.ReadAsStringAsync();
        }

        public async Task<TResponse> PostAsync<TResponse>(string relativeUrl, ServiceToken serviceToken)
        {
            // Authenticated POST with no body whose JSON reply is deserialized straight through
            // JsonConvert, so a parse failure here is thrown without the error log that GetAsync
            // writes.
            var client = _httpClientFactory.CreateClient("Authenticated_Client");

            var requestMessage = CreateHttpRequestMessage(HttpMethod.Post, relativeUrl, serviceToken);

            var responseMessage = await client.SendAsync(requestMessage);
            responseMessage.EnsureSuccessStatusCode();

            var json = await responseMessage.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<TResponse>(json);
        }

        public async Task<TResponse> PostAsync<TRequestBody, TResponse>(string relativeUrl, TRequestBody content,
            ServiceToken serviceToken)
        {
            // Full authenticated round trip: a JSON body goes out and the JSON reply is
            // deserialized into TResponse without logging.
            var client = _httpClientFactory.CreateClient("Authenticated_Client");

            var requestMessage = CreateHttpRequestMessage(HttpMethod.Post, relativeUrl, serviceToken);

            var serializedRequest = JsonConvert.SerializeObject(content);
            requestMessage.Content = new StringContent(serializedRequest);
            requestMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            var responseMessage = await client.SendAsync(requestMessage);
            responseMessage.EnsureSuccessStatusCode();

            var json = await responseMessage.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<TResponse>(json);
        }

        public async Task PostAsync<TRequestBody>(string relativeUrl, TRequestBody content, ServiceToken serviceToken)
        {
            // Authenticated POST with a JSON body and no response read. UserWebServices posts its
            // anonymous-typed activity object through this overload.
            var client = _httpClientFactory.CreateClient("Authenticated_Client");

            var requestMessage = CreateHttpRequestMessage(HttpMethod.Post, relativeUrl, serviceToken);

            var serializedRequest = JsonConvert.SerializeObject(content);
            requestMessage.Content = new StringContent(serializedRequest);
            requestMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            var responseMessage = await client.SendAsync(requestMessage);
            responseMessage.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// The anonymous overloads from here on take a complete URL, because no token supplies a
        /// base URL. Apart from the JSON content type where a body is sent, they set no headers.
        /// </summary>
        public async Task<TResponse> PostAsync<TRequestBody, TResponse>(string url, TRequestBody body)
        {
            var client = _httpClientFactory.CreateClient("Anonymous_Client");

            // The string form lets HttpRequestMessage accept a relative or absolute URI. A
            // relative one is resolved against the client's BaseAddress when sent, and SendAsync
            // throws InvalidOperationException if no BaseAddress is set.
            var requestMessage = new HttpRequestMessage(HttpMethod.Post, url);

            var serializedRequest = JsonConvert.SerializeObject(body);
            requestMessage.Content = new StringContent(serializedRequest);
            requestMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            var responseMessage = await client.SendAsync(requestMessage);
            responseMessage.EnsureSuccessStatusCode();

            var json = await responseMessage.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<TResponse>(json);
        }

        public async Task PostAsync<TRequestBody>(string url, TRequestBody body)
        {
            // Anonymous POST with a JSON body; the response body is ignored.
            var client = _httpClientFactory.CreateClient("Anonymous_Client");

            var requestMessage = new HttpRequestMessage(HttpMethod.Post, url);

            var serializedRequest = JsonConvert.SerializeObject(body);
            requestMessage.Content = new StringContent(serializedRequest);
            requestMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            var responseMessage = await client.SendAsync(requestMessage);
            responseMessage.EnsureSuccessStatusCode();
        }

        public async Task<TResponse> PostAsync<TResponse>(string url)
        {
            // Anonymous POST with no body whose JSON reply is deserialized into TResponse.
            var client = _httpClientFactory.CreateClient("Anonymous_Client");

            var requestMessage = new HttpRequestMessage(HttpMethod.Post, url);

            var responseMessage = await client.SendAsync(requestMessage);
            responseMessage.EnsureSuccessStatusCode();

            var json = await responseMessage.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<TResponse>(json);
        }

        public async Task PostAsync(string url)
        {
            // Anonymous POST with no body and no response read; only the status check can fail it.
            var client = _httpClientFactory.CreateClient("Anonymous_Client");

            var requestMessage = new HttpRequestMessage(HttpMethod.Post, url);

            var responseMessage = await client.SendAsync(requestMessage);
            responseMessage.EnsureSuccessStatusCode();
        }

        public async Task<string> PostContentAsync<TRequestBody>(string url, TRequestBody body)
        {
            // Anonymous POST with a JSON body that returns the response text as received.
            var client = _httpClientFactory.CreateClient("Anonymous_Client");

            var requestMessage = new HttpRequestMessage(HttpMethod.Post, url);

            var serializedRequest = JsonConvert.SerializeObject(body);
            requestMessage.Content = new StringContent(serializedRequest);
            requestMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            var responseMessage = await client.SendAsync(requestMessage);
            responseMessage.EnsureSuccessStatusCode();

            return await responseMessage.Content.ReadAsStringAsync();
        }

        public async Task<string> PostContentAsync(string url)
        {
            // Anonymous POST with no body that returns the raw response text.
            var client = _httpClientFactory.CreateClient("Anonymous_Client");

            var requestMessage = new HttpRequestMessage(HttpMethod.Post, url);

            var responseMessage = await client.SendAsync(requestMessage);
            responseMessage.EnsureSuccessStatusCode();

            return await responseMessage.Content.ReadAsStringAsync();
        }

        public async Task<string> GetContentAsync(string url)
        {
            // Anonymous GET that returns the raw response text.
            var client = _httpClientFactory.CreateClient("Anonymous_Client");

            var requestMessage = new HttpRequestMessage(HttpMethod.Get, url);

            var responseMessage = await client.SendAsync(requestMessage);
            responseMessage.EnsureSuccessStatusCode();

            return await responseMessage.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Creates an instance of HttpRequestMessage with all the headers added for performing web service requests.
        /// </summary>
        /// <param name="httpMethod">Specifies the method to be performed upon the service</param>
        /// <param name="relativeUrl">Relative url of the service's endpoint</param>
        /// <param name="serviceToken">Service Token used for authorisation</param>
        /// <returns>Instance of HttpRequestMessage</returns>
        private HttpRequestMessage CreateHttpRequestMessage(HttpMethod httpMethod, string relativeUrl,
            ServiceToken serviceToken)
        {
            // The token supplies both the host part of the address and every identity header, so
            // all authenticated calls depend on its fields being filled in.
            var baseUrl = serviceToken.BaseUrl;
            // Adds a slash only when one is missing. For example, a base ending in /api joined
            // with v1/x gives /api/v1/x instead of /apiv1/x.
            if (!baseUrl.EndsWith("/"))
            {
                baseUrl = baseUrl + "/";
            }

            // Built by plain string concatenation rather than Uri combining, so any query string
            // in relativeUrl passes through unchanged.
            var retVal = new HttpRequestMessage(httpMethod, baseUrl + relativeUrl);

            // SchoolID is added for every user type, taken from the token as a string.
            retVal.Headers.Add("SchoolID", serviceToken.SchoolId);

            // Only MCAS tokens send the user ID, as ContactID, using the default ToString format
            // of UserId. VLE and any other type send no contact header.
            if (serviceToken.UserType == UserType.MCAS)
            {
                retVal.Headers.Add("ContactID", serviceToken.UserId.ToString());
            }

            // A UserType other than MCAS or VLE matches no case and gets no ProxyType header; the
            // request is still sent.
            switch (serviceToken.UserType)
            {
                case UserType.MCAS:
                    retVal.Headers.Add("ProxyType", "mcas");
                    break;
                case UserType.VLE:
                    retVal.Headers.Add("ProxyType", "VLE");
                    break;
            }

            // Attaches the token to the request's Properties bag, where handlers in the named
            // client's pipeline can read it; this class never reads it back.
            retVal.Properties["ServiceToken"] = serviceToken;

            // The token's AuthenticationToken must be present; its access_token string becomes the
            // Bearer credential on every authenticated request.
            retVal.Headers.Authorization = new AuthenticationHeaderValue("Bearer",
                serviceToken.AuthenticationToken.Token);

            return retVal;
        }

        /// <summary>
        /// Deserializes the JSON, logs the result at Verbose with LogType set to
        /// WS-DeserializedObject, and on any exception logs an error and rethrows.
        /// </summary>
        private T DeserializeObject<T>(string json)
        {
            try
            {
                var retVal = JsonConvert.DeserializeObject<T>(json);

                // The @ prefix tells Serilog to destructure the object into its properties rather
                // than call ToString, so the Verbose event records the whole deserialized object.
                _logger.ForContext("LogType", "WS-DeserializedObject").Verbose("Json DeserializeObject - {@DeserializedObject}", retVal);

                return retVal;
            }
            catch (System.Exception deserializeException)
            {
                _logger.Error(deserializeException, "DeserializeObject failed!");
                // A bare throw keeps the original exception and stack trace, so callers see the
                // Newtonsoft error, not a wrapper.
                throw;
            }
        }
    }
}
