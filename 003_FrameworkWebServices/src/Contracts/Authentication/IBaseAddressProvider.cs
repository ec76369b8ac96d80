/*
 * Contract for asynchronously getting a base address string from a school id and user type.
 */
using System.Threading.Tasks;
using Framework.WebServices.Enums;

namespace Framework.WebServices.Contracts.Authentication
{
	public interface IBaseAddressProvider
	{
		Task<string> GetBaseAddressAsync(string schoolId, UserType userType);
	}
}
