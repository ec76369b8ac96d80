/*
 * Registers the business layer in dependency injection: web service and persistence registrations
 * are added first, then BaseAddressStore as the singleton IBaseAddressStore, and the same
 * collection is returned for chaining.
 */
using Framework.Business.Contracts.Environment;
using Framework.Business.Environment;
using Framework.Persistence.Extensions;
using Framework.WebServices.Extensions;
using Microsoft.Extensions.DependencyInjection;

namespace Framework.Business.Extensions
{
    public static class ServiceCollectionExtension
    {
        public static IServiceCollection AddBusinessServices(this IServiceCollection serviceCollection)
        {
            serviceCollection
                .AddWebServices()
                .AddPersistenceServices()
                .AddSingleton<IBaseAddressStore, BaseAddressStore>();
            return serviceCollection;
        }
    }
}
