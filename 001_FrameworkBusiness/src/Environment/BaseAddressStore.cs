/*
 * Resolves the web service base address for a school and user type by awaiting the injected base
 * address provider and returning its result.
 */
using Framework.Business.Contracts.Environment;
using Framework.Persistence.Contracts.Persistence;
using Framework.WebServices.Contracts.Authentication;
using Framework.WebServices.Enums;
using System.Threading.Tasks;

namespace Framework.Business.Environment
{
    public class BaseAddressStore : IBaseAddressStore
    {
        private readonly IBaseAddressProvider _baseAddressProvider;
        private readonly IPersistenceService _persistenceService;

        public BaseAddressStore(IBaseAddressProvider baseAddressProvider,
            IPersistenceService persistenceService)
        {
            _baseAddressProvider = baseAddressProvider;
            _persistenceService = persistenceService;
        }

        public async Task<string> GetBaseAddressAsync(string schoolId, UserType userType, bool invalidateCache = false)
        {
            // The provider receives the school id and user type, and its address is returned
            // without further processing.
            return await _baseAddressProvider.GetBaseAddressAsync(schoolId, userType);
        }
    }
}
