/*
 * Registers the app logging, an in-memory configuration, the authentication services, the
 * web-service classes and two named HTTP clients in the service collection. The returned
 * collection allows chaining.
 */
using Framework.Logging.Extensions;
using Framework.WebServices.Authentication;
using Framework.WebServices.Contracts.Authentication;
using Framework.WebServices.Contracts.ServiceExecutor;
using Framework.WebServices.Contracts.WebServices.Administration.School;
using Framework.WebServices.Contracts.WebServices.Framework;
using Framework.WebServices.Contracts.WebServices.MCAS;
using Framework.WebServices.HttpHandlers;
using Framework.WebServices.ServiceExecutor;
using Framework.WebServices.WebServices.Administration.School;
using Framework.WebServices.WebServices.Framework;
using Framework.WebServices.WebServices.MCAS;
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Framework.WebServices.Extensions
{
	public static class ServiceCollectionExtension
	{
		public static IServiceCollection AddWebServices(this IServiceCollection serviceCollection)
		{
			//Logging
			serviceCollection.AddAppLogging();
			// LogHandler is registered as transient because the client factory needs a fresh
			// handler instance each time it builds a pipeline.
			serviceCollection.AddTransient<LogHandler>();

			//Configuration
			// BRABEBEX_SERVER points the base-address proxy and the cloud services at one server.
			var server = System.Environment.GetEnvironmentVariable("BRABEBEX_SERVER");
			// If BRABEBEX_SERVER holds a value S, the keys become "S/proxy/baseurl/mcas" and
			// "S/nucleus/api". When the variable is unset the collection is empty, so both keys
			// read null. BaseAddressProvider then uses its built-in addresses, and
			// AuthenticationService uses Constants.CloudBaseAddress.
			var configuration = new ConfigurationBuilder().AddInMemoryCollection(string.IsNullOrEmpty(server) ? new Dictionary<string, string>() : new Dictionary<string, string>
			{
				["BaseAddressProviderUrl"] = $"{server}/proxy/baseurl/mcas",
				["CloudBaseAddress"] = $"{server}/nucleus/api"
			}).Build();
			// This in-memory configuration is what AuthenticationService and BaseAddressProvider
			// receive as IConfiguration. The only keys it supplies are these two server addresses.
			serviceCollection.AddSingleton<IConfiguration>(configuration);

			//Framework Services
			serviceCollection.AddTransient<IBaseAddressProvider, BaseAddressProvider>();
			serviceCollection.AddTransient<IAuthenticationService, AuthenticationService>();
			serviceCollection.AddTransient<IIPAddressProvider, IPAddressProvider>();
			serviceCollection.AddTransient<IServiceExecutor, WebServiceExecutor>();
			// Adding LogHandler to both named clients means every call made through them is timed
			// and logged.
			serviceCollection.AddHttpClient(Constants.AnonymousHttpClient).AddHttpMessageHandler<LogHandler>();
			serviceCollection.AddHttpClient(Constants.AuthenticatedHttpClient).AddHttpMessageHandler<LogHandler>();

			//WebServices
			serviceCollection.AddTransient<IUserWebServices, UserWebServices>();
			serviceCollection.AddTransient<IDeviceWebServices, DeviceWebServices>();
			serviceCollection.AddTransient<ISchoolWebServices, SchoolWebServices>();
			serviceCollection.AddTransient<IPersonWebServices, PersonWebServices>();
			serviceCollection.AddTransient<IConfigurationWebServices, ConfigurationWebServices>();

			return serviceCollection;
		}
	}
}
