/*
 * Shared constants: the default cloud and MCAS lookup addresses, an application id and secret pair
 * per user type, fixed request values, and the names of the two registered HttpClients.
 * CreateClient must use exactly these names, or the factory hands back a client without
 * LogHandler.
 */
namespace Framework.WebServices
{
	public static class Constants
	{
		public const string CloudBaseAddress = "https://cloud.example/nucleus/api/";
		public const string MCASBaseAddressProviderUrl = "https://parents.example/proxy/baseurl/mcas";
		public const string MCASApplicationId = "YOUR_MCAS_APPLICATION_ID";
		public const string MCASApplicationSecret = "YOUR_MCAS_APPLICATION_SECRET";
		public const string VLEApplicationId = "YOUR_VLE_APPLICATION_ID";
		public const string VLEApplicationSecret = "YOUR_VLE_APPLICATION_SECRET";
		public const string MISApplicationId = "YOUR_MIS_APPLICATION_ID";
		public const string MISApplicationSecret = "YOUR_MIS_APPLICATION_SECRET";
		/// <summary>
		/// Sent as the apiSource value on every AuthenticationService request.
		/// </summary>
		public const string ApiSource = "app";
		/// <summary>
		/// Sent as grant_type in every token form.
		/// </summary>
		public const string GrantType = "password";
		public const string AnonymousHttpClient = "Anonymous_Client";
		public const string AuthenticatedHttpClient = "Authenticated_Client";
	}
}
