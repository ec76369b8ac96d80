/*
 * Fetches tokens, linked accounts, password hashes and account emails from remote web services,
 * all through the Constants.AnonymousHttpClient named client. GetTokenAsync adds a local IPv4
 * address only for MCAS users and hands off to ExecuteGetTokenAsync, which posts a form body
 * chosen by user type to "{baseUrl}/token". GetLinkedAccountsAsync and GetHashedPasswordAsync
 * target the configured CloudBaseAddress, or Constants.CloudBaseAddress when it is unset.
 * GetEmailsAsync asks IBaseAddressProvider for a base URL when none is passed. Each method logs a
 * failure with its request and response, then rethrows the same exception to the caller.
 */
using Framework.Logging.Contracts;
using Framework.WebServices.Contracts.Authentication;
using Framework.WebServices.Enums;
using Framework.WebServices.Exceptions.Authentication;
using Framework.WebServices.Models.Authentication;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Threading.Tasks;
using System.Web;

namespace Framework.WebServices.Authentication
{
	public class AuthenticationService : IAuthenticationService
	{
		private readonly IHttpClientFactory _httpClientFactory;
		private readonly IIPAddressProvider _ipAddressProvider;
		private readonly IConfiguration _configuration;
		private readonly IBaseAddressProvider _baseAddressProvider;
		private ILogger _logger;

		public AuthenticationService(IHttpClientFactory httpClientFactory, IIPAddressProvider ipAddressProvider, IConfiguration configuration, 
			IBaseAddressProvider baseAddressProvider, IAppLogger appLogger)
		{
			_httpClientFactory = httpClientFactory;
			_ipAddressProvider = ipAddressProvider;
			_configuration = configuration;
			_baseAddressProvider = baseAddressProvider;
			// Tagging the logger with the AuthenticationService source context lets its error
			// entries be filtered by class.
			_logger = appLogger.Logger.ForContext<AuthenticationService>();
		}

		public async Task<AuthenticationToken> GetTokenAsync(string username, string password, bool isPasswordHashed, UserType userType, string schoolId, string baseUrl)
		{
			// Only the MCAS form carries an ipAddress field, so other user types skip the DNS
			// lookup and pass an empty string that ExecuteGetTokenAsync never reads.
			var ipAddress = userType == UserType.MCAS ? _ipAddressProvider.GetIPAddress() : "";
			return await ExecuteGetTokenAsync(username, password, isPasswordHashed, userType, schoolId, baseUrl, ipAddress);
		}

		public async Task<IEnumerable<LinkedAccount>> GetLinkedAccountsAsync(string email)
		{
			// The response is declared outside the try block so the catch block can log it. It
			// stays null when the failure comes before a response arrives, such as an empty
			// argument or a network error, which is why the log call uses
			// response?.RequestMessage.
			HttpResponseMessage response = null;
			try
			{
				if (string.IsNullOrEmpty(email))
				{
					// The throw sits inside the try block, so this ArgumentException is also
					// logged before it is rethrown.
					throw new ArgumentException("email parameter is NULL or empty!");
				}
				// The key is only filled when BRABEBEX_SERVER is set (see
				// ServiceCollectionExtension); otherwise the built-in constant address is used.
				string baseUrl = _configuration["CloudBaseAddress"];
				if (string.IsNullOrEmpty(baseUrl))
				{
					baseUrl = Constants.CloudBaseAddress;
				}
				var uri = $"{baseUrl}/api/v1/mcas/user/schoolcontactinfo?" +
				          $"ApplicationId={HttpUtility.UrlEncode(Constants.MCASApplicationId)}" +
				          $"&ApplicationSecret={HttpUtility.UrlEncode(Constants.MCASApplicationSecret)}" +
				          $"&email={HttpUtility.UrlEncode(email)}" +
				          $"&apiSource={Constants.ApiSource}";
				response = await _httpClientFactory.CreateClient(Constants.AnonymousHttpClient).GetAsync(uri);
				// A non-2xx status throws HttpRequestException here, which the catch block logs
				// and rethrows.
				response.EnsureSuccessStatusCode();
				// The body must be a JSON array of LinkedAccount. A literal JSON null body
				// deserializes to a null result rather than an empty list.
				return JsonConvert.DeserializeObject<IEnumerable<LinkedAccount>>(await response.Content.ReadAsStringAsync());
			}
			catch (Exception exception)
			{
				_logger.Error(exception, "GetLinkedAccountsAsync() failed {@Request} {@Response} {LoginEmail}", response?.RequestMessage, response, email);
				throw;
			}
		}

		public async Task<string> GetHashedPasswordAsync(string password)
		{
			HttpResponseMessage response = null;
			try
			{
				if (string.IsNullOrEmpty(password))
				{
					throw new ArgumentException("password parameter is NULL or empty!");
				}
				string baseUrl = _configuration["CloudBaseAddress"];
				if (string.IsNullOrEmpty(baseUrl))
				{
					baseUrl = Constants.CloudBaseAddress;
				}
				var uri = $"{baseUrl}/api/v1/mcas/user/hashpassword?" +
				          $"ApplicationId={HttpUtility.UrlEncode(Constants.MCASApplicationId)}" +
				          $"&ApplicationSecret={HttpUtility.UrlEncode(Constants.MCASApplicationSecret)}" +
				          $"&Password={HttpUtility.UrlEncode(password)}" +
				          $"&apiSource={Constants.ApiSource}";
				response = await _httpClientFactory.CreateClient(Constants.AnonymousHttpClient).GetAsync(uri);
				response.EnsureSuccessStatusCode();
				// The service answers with a JSON string literal. Removing every double quote
				// turns a body of "\"abc\"" into abc, and it also removes any quotes inside the
				// value.
				var hashedPassword = (await response.Content.ReadAsStringAsync()).Replace("\"", "");
				return hashedPassword;
			}
			catch (Exception exception)
			{
				_logger.Error(exception, "GetHashedPasswordAsync() failed {@Request} {@Response}", response?.RequestMessage, response);
				throw;
			}
		}

		public async Task<RetrieveEmailsDTO> GetEmailsAsync(string schoolId, string loginName, string password, string baseUrl)
		{
			HttpResponseMessage response = null;
			try
			{
				// A null or empty baseUrl triggers an extra lookup call for the MCAS base address.
				// A BaseAddressException from that lookup is logged and rethrown here like any
				// other failure.
				if (string.IsNullOrEmpty(baseUrl))
				{
					baseUrl = await _baseAddressProvider.GetBaseAddressAsync(schoolId, UserType.MCAS);
				}
				// loginName is URL-encoded, while schoolId is placed into the path unchanged.
				var uri = $"{baseUrl}/api/v1/mcas/user/retrieveemail/{schoolId}/{HttpUtility.UrlEncode(loginName)}?apiSource={Constants.ApiSource}";
				var requestMessage = new HttpRequestMessage(HttpMethod.Get, uri);
				// The credentials travel as headers. LogHandler replaces the values of the
				// Password and ApplicationSecret headers with "***" when it logs them.
				requestMessage.Headers.Add("Password", password);
				requestMessage.Headers.Add("ApplicationId", Constants.MCASApplicationId);
				requestMessage.Headers.Add("ApplicationSecret", Constants.MCASApplicationSecret);
				response = await _httpClientFactory.CreateClient(Constants.AnonymousHttpClient).SendAsync(requestMessage);
				response.EnsureSuccessStatusCode();
				return JsonConvert.DeserializeObject<RetrieveEmailsDTO>(await response.Content.ReadAsStringAsync());
			}
			catch (Exception exception)
			{
				_logger.Error(exception, "GetEmailsAsync() failed {@Request} {@Response}", response?.RequestMessage, response);
				throw;
			}
		}

		/// <summary>
		/// Builds a password-grant form whose fields depend on the user type, then posts it to the
		/// token endpoint. Each user type sends its own application id and secret pair.
		/// isPasswordHash is sent as bool.ToString(), so it is "True" or "False". The ipAddress
		/// parameter is read only in the MCAS branch.
		/// </summary>
		private async Task<AuthenticationToken> ExecuteGetTokenAsync(string username, string password, bool isPasswordHashed, UserType userType, string schoolId,
			string baseUrl, string ipAddress = "")
		{
			HttpResponseMessage response = null;
			try
			{
				FormUrlEncodedContent content;
				switch (userType)
				{
					case UserType.MIS:
						content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
						{
							new KeyValuePair<string, string>("schoolid", schoolId),
							new KeyValuePair<string, string>("username", username),
							new KeyValuePair<string, string>("password", password),
							new KeyValuePair<string, string>("grant_type", Constants.GrantType),
							new KeyValuePair<string, string>("apiSource", Constants.ApiSource),
							new KeyValuePair<string, string>("application_id", Constants.MISApplicationId),
							new KeyValuePair<string, string>("application_secret", Constants.MISApplicationSecret),
							new KeyValuePair<string, string>("isPasswordHash", isPasswordHashed.ToString())
						});
						break;
					// The MCAS form adds userType "mcas", the caller's ipAddress, and
					// mcasParentLoginFromMIS fixed at "false". The MIS form sends no userType
					// field.
					case UserType.MCAS:
						content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
						{
							new KeyValuePair<string, string>("schoolid", schoolId),
							new KeyValuePair<string, string>("username", username),
							new KeyValuePair<string, string>("password", password),
							new KeyValuePair<string, string>("grant_type", Constants.GrantType),
							new KeyValuePair<string, string>("apiSource", Constants.ApiSource),
							new KeyValuePair<string, string>("userType", "mcas"),
							new KeyValuePair<string, string>("application_id", Constants.MCASApplicationId),
							new KeyValuePair<string, string>("application_secret", Constants.MCASApplicationSecret),
							new KeyValuePair<string, string>("ipAddress", ipAddress),
							new KeyValuePair<string, string>("mcasParentLoginFromMIS", "false"),
							new KeyValuePair<string, string>("isPasswordHash", isPasswordHashed.ToString())
						});
						break;
					case UserType.VLE:
						content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
						{
							new KeyValuePair<string, string>("schoolid", schoolId),
							new KeyValuePair<string, string>("username", username),
							new KeyValuePair<string, string>("password", password),
							new KeyValuePair<string, string>("grant_type", Constants.GrantType),
							new KeyValuePair<string, string>("apiSource", Constants.ApiSource),
							new KeyValuePair<string, string>("userType", "VLE"),
							new KeyValuePair<string, string>("application_id", Constants.VLEApplicationId),
							new KeyValuePair<string, string>("application_secret", Constants.VLEApplicationSecret),
							new KeyValuePair<string, string>("isPasswordHash", isPasswordHashed.ToString())
						});
						break;
					default:
						// Any other UserType value fails here, before a request exists, so the log
						// entry carries a null request and a null response.
						throw new ArgumentException("Invalid UserType");
				}

				var requestMessage = new HttpRequestMessage(HttpMethod.Post, $"{baseUrl}/token");
				requestMessage.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
				// Form-encoded content is never written to logs by LogHandler, so the password and
				// secret in this body stay out of request logging.
				requestMessage.Content = content;
				response = await _httpClientFactory.CreateClient(Constants.AnonymousHttpClient).SendAsync(requestMessage);
				// A 400 response is mapped to InvalidCredentialException before
				// EnsureSuccessStatusCode runs. This lets callers tell rejected credentials apart
				// from other failures, which surface as HttpRequestException.
				if (response.StatusCode == HttpStatusCode.BadRequest)
				{
					throw new InvalidCredentialException();
				}
				response.EnsureSuccessStatusCode();
				var responseContent = await response.Content.ReadAsStringAsync();
				// An empty body is rejected with GetTokenException instead of being deserialized
				// into a null token.
				if (string.IsNullOrEmpty(responseContent))
				{
					throw new GetTokenException("Web service returned null or empty content");
				}
				var authenticationToken = JsonConvert.DeserializeObject<AuthenticationToken>(responseContent);
				return authenticationToken;
			}
			catch (InvalidCredentialException)
			{
				throw;
			}
			catch (Exception exception)
			{
				// The username is logged under the LoginEmail property, together with the school
				// id.
				_logger.Error(exception, "ExecuteGetTokenAsync() failed {@Request} {@Response} {LoginEmail} {LoginSchoolId}", response?.RequestMessage, response, username, schoolId);
				throw;
			}
		}
	}
}
