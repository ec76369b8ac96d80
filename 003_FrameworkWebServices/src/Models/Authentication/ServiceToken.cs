/*
 * An immutable record of a signed-in session: the token, the credentials, the school, the base
 * URL, the user id and the user type. LogHandler reads it from a request's Properties under
 * "ServiceToken" and adds it to the log entry.
 */
using Framework.WebServices.Enums;
using Newtonsoft.Json;

namespace Framework.WebServices.Models.Authentication
{
	public class ServiceToken
	{
		/// <summary>
		/// The properties have no setters, so [JsonConstructor] tells Json.NET to rebuild an
		/// instance through this full constructor.
		/// </summary>
		[JsonConstructor]
		public ServiceToken(AuthenticationToken authenticationToken, string schoolId, string baseUrl, int userId, string username, string password, bool isPasswordHashed, UserType userType)
		{
			AuthenticationToken = authenticationToken;
			SchoolId = schoolId;
			BaseUrl = baseUrl;
			UserId = userId;
			Username = username;
			Password = password;
			IsPasswordHashed = isPasswordHashed;
			UserType = userType;
		}

		/// <summary>
		/// Copies the token, credentials and user type from an existing instance but takes a new
		/// school id, base URL and user id. This moves the same session to another school.
		/// </summary>
		public ServiceToken(ServiceToken serviceToken, string schoolId, string baseUrl, int userId)
		{
			AuthenticationToken = serviceToken.AuthenticationToken;
			SchoolId = schoolId;
			Username = serviceToken.Username;
			Password = serviceToken.Password;
			IsPasswordHashed = serviceToken.IsPasswordHashed;
			UserType = serviceToken.UserType;
			BaseUrl = baseUrl;
			UserId = userId;
		}

		public AuthenticationToken AuthenticationToken { get; }
		public string SchoolId { get; }
		public string Username { get; }
		public string Password { get; }
		public bool IsPasswordHashed { get; }
		public UserType UserType { get; }
		public string BaseUrl { get; }
		public int UserId { get; }
	}
}
