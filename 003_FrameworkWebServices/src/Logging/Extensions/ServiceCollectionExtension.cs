/*
 * Registers the app logger as a singleton, so its constructor, which sets Serilog's global logger,
 * runs once when first resolved.
 */
using Framework.Logging.Contracts;
using Microsoft.Extensions.DependencyInjection;

namespace Framework.Logging.Extensions
{
    public static class ServiceCollectionExtension
    {
        public static IServiceCollection AddAppLogging(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddSingleton<IAppLogger, AppLogger>();
            return serviceCollection;
        }
    }
}
