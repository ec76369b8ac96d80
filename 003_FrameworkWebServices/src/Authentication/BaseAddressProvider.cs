/*
 * Resolves the base URL of a school's services for a given user type. For MCAS it calls a lookup
 * endpoint and returns the response body as the address. The lookup endpoint is the configured
 * BaseAddressProviderUrl, or a fixed one picked from the school id's first character. For VLE it
 * returns a fixed address picked the same way, or the cloud address for ids that are not six
 * characters long. MIS always throws NotSupportedException.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Framework.WebServices.Contracts.Authentication;
using Framework.WebServices.Enums;
using Framework.WebServices.Exceptions.Authentication;
using Microsoft.Extensions.Configuration;

namespace Framework.WebServices.Authentication
{
	public class BaseAddressProvider : IBaseAddressProvider
	{
		private readonly IHttpClientFactory _httpClientFactory;
		private readonly IConfiguration _configuration;

		public BaseAddressProvider(IHttpClientFactory httpClientFactory, IConfiguration configuration)
		{
			_httpClientFactory = httpClientFactory;
			_configuration = configuration;
		}

		public async Task<string> GetBaseAddressAsync(string schoolId, UserType userType)
		{
			// This check runs before the switch, so an empty id fails with ArgumentException for
			// every user type, MIS included.
			if (string.IsNullOrEmpty(schoolId))
			{
				throw new ArgumentException("SchoolId parameter is NULL or empty!");
			}

			var baseAddressProviderUrl = _configuration["BaseAddressProviderUrl"];
			switch (userType)
			{
				case UserType.MIS:
					throw new NotSupportedException();
				case UserType.MCAS:
					// A configured lookup URL wins for every school id; the first-character choice
					// below applies only when the key is unset.
					if (string.IsNullOrEmpty(baseAddressProviderUrl))
					{

						// Only six-character ids are routed by their first character. For example,
						// "812345" takes the "8" address and "912345" takes the default. A
						// five-character id such as "12345" goes to the else branch, which uses
						// the same default address. That default equals
						// Constants.MCASBaseAddressProviderUrl.
						if (schoolId.Length == 6)
						{
							switch (schoolId.Substring(0, 1))
							{
								case "8":
									baseAddressProviderUrl = "https://parents-features1.example/proxy/baseurl/mcas";
									break;
								case "7":
									baseAddressProviderUrl = "https://parents-regression.example/proxy/baseurl/mcas";
									break;
                                case "6":
                                    baseAddressProviderUrl = "https://parents-kanban.example/proxy/baseurl/mcas";
                                    break;
                                case "5":
									baseAddressProviderUrl = "https://parents-scrum.example/proxy/baseurl/mcas";
									break;
                                case "4":
                                    baseAddressProviderUrl = "https://parents-master.example/proxy/baseurl/mcas";
                                    break;
                                default:
                                    baseAddressProviderUrl = "https://parents.example/proxy/baseurl/mcas";
                                    break;
							}
						}
						else
						{
							baseAddressProviderUrl = "https://parents.example/proxy/baseurl/mcas";
						}
					}
					// The lookup is a GET to "{lookupUrl}/{schoolId}", with the id appended
					// unencoded.
					var httpResponseMessage = await _httpClientFactory.CreateClient(Constants.AnonymousHttpClient).GetAsync($"{baseAddressProviderUrl}/{schoolId}");
					// Only the status check is wrapped. A network failure inside GetAsync escapes
					// as its original exception, while a non-success status becomes a
					// BaseAddressException that carries the school id.
					try
					{
						httpResponseMessage.EnsureSuccessStatusCode();
					}
					catch (Exception exception)
					{
						throw new BaseAddressException(schoolId, "Web service returned non-success status code.", exception);
					}
					// The body is returned verbatim as the base URL, with no parsing or trimming.
					return await httpResponseMessage.Content.ReadAsStringAsync();
				case UserType.VLE:
					// VLE never reads BaseAddressProviderUrl. A six-character id always returns a
					// fixed address, for example "712345" gives the "7" address. There is no "4"
					// case, so "412345" falls to the default, which matches
					// Constants.CloudBaseAddress. Only ids of other lengths reach the configured
					// CloudBaseAddress below.
					if (schoolId.Length == 6)
					{
						switch (schoolId.Substring(0, 1))
						{
							case "8":
								return "https://beta-features1.example/Nucleus/API/";
							case "7":
								return "https://beta-regression.example/Nucleus/API/";
                            case "6":
                                return "https://beta-kanban.example/nucleus/API/";
                            case "5":
								return "https://beta-scrum.example/Nucleus/API/";
							default:
								return "https://cloud.example/nucleus/api/";
						}
					}
					string cloudBaseAddress = _configuration["CloudBaseAddress"];
					if (string.IsNullOrEmpty(cloudBaseAddress))
					{
						cloudBaseAddress = Constants.CloudBaseAddress;
					}
					return cloudBaseAddress;
				default:
					throw new ArgumentException("Invalid UserType!");
			}
		}
	}
}
