/*
 * Contract for synchronously returning an IP address as a string.
 */
namespace Framework.WebServices.Contracts.Authentication
{
	public interface IIPAddressProvider
	{
		string GetIPAddress();
	}
}
