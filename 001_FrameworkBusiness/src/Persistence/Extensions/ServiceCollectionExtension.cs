/*
 * Registers one shared PersistenceService as a singleton and hands out that same instance for both
 * interfaces.
 */
using Framework.Persistence.Contracts.Persistence;
using Framework.Persistence.Persistence;
using Microsoft.Extensions.DependencyInjection;

namespace Framework.Persistence.Extensions
{
    public static class ServiceCollectionExtension
    {
        public static IServiceCollection AddPersistenceServices(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddSingleton<PersistenceService>();
            // Resolving through the concrete registration keeps one instance, and so one file
            // lock, behind both interfaces.
            serviceCollection.AddSingleton<IPersistenceService>(x => x.GetRequiredService<PersistenceService>());
            serviceCollection.AddSingleton<IPersistentObjectStore>(x => x.GetRequiredService<PersistenceService>());
            return serviceCollection;
        }
    }
}
