/*
 * Adds Serilog destructuring rules so that a request or response logged with the @ operator, as
 * AuthenticationService does, becomes a small object. A request keeps its method and its URI
 * without the query string; a response keeps its status code and success flag. Dropping the query
 * keeps query parameters such as ApplicationSecret and Password out of logs.
 */
using System;
using System.Net.Http;
using Serilog;
using Serilog.Configuration;

namespace Framework.WebServices.Extensions
{
	public static class LoggerConfigurationExtension
	{
		public static LoggerConfiguration AddSerilogDestructures(this LoggerConfiguration configuration)
		{
			return configuration.Destructure.ByTransforming<HttpRequestMessage>(DestructureHttpRequestMessage)
				.Destructure.ByTransforming<HttpResponseMessage>(DestructureHttpResponseMessage);
		}

		private static object DestructureHttpRequestMessage(HttpRequestMessage requestMessage)
		{
			// An absolute URI keeps its scheme, host and path via GetLeftPart(UriPartial.Path). A
			// relative URI is cut at its first '?'. A null URI is logged as null.
			var requestUri = requestMessage.RequestUri;
			return new
			{
				AbsoluteUri = requestUri == null ? null : requestUri.IsAbsoluteUri ? requestUri.GetLeftPart(UriPartial.Path) : requestUri.ToString().Split('?')[0],
				HttpMethod = requestMessage.Method
			};
		}

		private static object DestructureHttpResponseMessage(HttpResponseMessage responseMessage)
		{
			return new
			{
				StatusCode = responseMessage.StatusCode,
				IsSuccessStatusCode = responseMessage.IsSuccessStatusCode
			};
		}
	}
}
