/*
 * Registers the parent layer's services on top of the base business registrations. Each
 * environment class is registered once as a concrete singleton, and its interfaces resolve through
 * factories that return that same instance, so every interface shares one object and its state.
 */
using Framework.Business.Extensions;
using Framework.Business.Parent.Contracts.DataServices;
using Framework.Business.Parent.Contracts.Environment;
using Framework.Business.Parent.DataServices;
using Framework.Business.Parent.Environment;
using Microsoft.Extensions.DependencyInjection;

namespace Framework.Business.Parent.Extensions
{
    public static class ServiceCollectionExtension
    {
        public static IServiceCollection AddParentBusinessServices (this IServiceCollection serviceCollection)
        {
            // The base registrations go first: when a service type is registered more than once, a
            // single resolve returns the last one, so the entries below win.
            serviceCollection.AddBusinessServices();

            // AppEnvironment
            serviceCollection.AddSingleton<AppEnvironment>();
            // Forwarding to the concrete registration means IAppEnvironmentBase and
            // IAppEnvironment give one shared instance rather than two separate singletons.
            serviceCollection.AddSingleton<Business.Contracts.Environment.IAppEnvironmentBase>(x => x.GetRequiredService<AppEnvironment>());
            serviceCollection.AddSingleton<IAppEnvironment>(x => x.GetRequiredService<AppEnvironment>());

            // AccountStore
            serviceCollection.AddSingleton<AccountStore>();
            // The base store interface is closed over the base Account entity, so code written
            // against it gets this parent-layer store.
            serviceCollection.AddSingleton<Business.Contracts.Environment.IAccountStoreBase<Business.Entities.Environment.Account>>(x => x.GetRequiredService<AccountStore>());
            serviceCollection.AddSingleton<IAccountStore>(x => x.GetRequiredService<AccountStore>());

            // SchoolConfiguration
            serviceCollection.AddSingleton<SchoolConfiguration>();
            serviceCollection.AddSingleton<Business.Contracts.Environment.ISchoolConfigurationBase>(x => x.GetRequiredService<SchoolConfiguration>());
            serviceCollection.AddSingleton<ISchoolConfiguration>(x => x.GetRequiredService<SchoolConfiguration>());

            // TokenProvider
            serviceCollection.AddSingleton<IServiceTokenProvider, ServiceTokenProvider>();

            // DataServices
            serviceCollection.AddTransient<IUserDataService, UserDataService>();

            // Returned so calls can be chained.
            return serviceCollection;
        }
    }
}
