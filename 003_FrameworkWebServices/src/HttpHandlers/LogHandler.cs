/*
 * A delegating handler that times each outgoing request and writes one structured log entry per
 * call. SendAsync routes a 2xx response to LogSuccess at Verbose level. A non-success status, a
 * null response or a thrown exception goes to LogError at Error level, and exceptions are rethrown
 * afterwards. Both paths build up an ILogger through LogRequestAsync, LogResponseAsync and
 * LogServiceToken. Each of these returns a new logger with extra properties, and the final message
 * template refers to those properties by name.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Framework.Logging.Contracts;
using Framework.WebServices.Models.Authentication;
using Serilog;

namespace Framework.WebServices.HttpHandlers
{
	public class LogHandler : DelegatingHandler
	{
		/// <summary>
		/// Headers are matched case-insensitively, so a "password" header is logged as ["***"] just
		/// like "Password".
		/// </summary>
		private static readonly string[] SensitiveHeaders = { "Authorization", "Password", "ApplicationSecret" };

		private readonly IAppLogger _appLogger;
		private bool _isDebug;

		public LogHandler(IAppLogger appLogger)
		{
			_appLogger = appLogger;
		}

		protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage requestMessage, CancellationToken cancellationToken)
		{
			// A context logger is created on every call; nothing is shared between requests apart
			// from the injected IAppLogger.
			var logger = _appLogger.Logger.ForContext<LogHandler>();
			Stopwatch stopwatch = null;
			HttpResponseMessage responseMessage = null;
			try
			{
				stopwatch = Stopwatch.StartNew();
				responseMessage = await base.SendAsync(requestMessage, cancellationToken);
				stopwatch.Stop();
				var elapsedMilliseconds = stopwatch.ElapsedMilliseconds;
				// A status code never makes the handler throw: the response is logged and returned
				// unchanged, whatever its status.
				if (responseMessage != null && responseMessage.IsSuccessStatusCode)
				{
					await LogSuccess(requestMessage, responseMessage, elapsedMilliseconds, logger);
				}
				else
				{
					await LogError(requestMessage, responseMessage, elapsedMilliseconds, logger);
				}
				return responseMessage;
			}
			catch (Exception exception)
			{
				stopwatch.Stop();
				var elapsedMilliseconds = stopwatch.ElapsedMilliseconds;
				// When base.SendAsync throws, responseMessage is still null, so LogResponseAsync
				// adds no response properties.
				await LogError(requestMessage, responseMessage, elapsedMilliseconds, logger, exception);
				throw;
			}
		}

		private async Task<ILogger> LogRequestAsync(HttpRequestMessage requestMessage, ILogger logger, bool isSuccessStatusCode)
		{
			// Only the path part of the URI is logged, which keeps query parameters out of the
			// entry.
			logger = logger.ForContext("AbsoluteUri", GetLoggableUri(requestMessage.RequestUri));
			logger = logger.ForContext("HttpMethod", requestMessage.Method);
			if (_isDebug || !isSuccessStatusCode)
			{
				// Form-encoded bodies are never read, which keeps the token form's password and
				// secret out of logs. Other content is logged as text only for failed calls or
				// when _isDebug is true.
				if (requestMessage.Content != null && !(requestMessage.Content is FormUrlEncodedContent))
				{
					var requestContent = await requestMessage.Content.ReadAsStringAsync();
					logger = logger.ForContext("RequestContent", requestContent);
				}
			}

			foreach (var header in requestMessage.Headers)
			{
				// Each header becomes its own property. For example, the Accept header is logged
				// as header_key_Accept, holding the list of its values.
				var key = $"header_key_{header.Key}";
				var values = IsSensitiveHeader(header.Key) ? new[] { "***" }.ToList() : header.Value.ToList();
				logger = logger.ForContext(key, values);
			}
			return logger;
		}

		private async Task<ILogger> LogResponseAsync(HttpResponseMessage responseMessage, ILogger logger)
		{
			// A null response can only arrive from the exception path; returning the logger
			// unchanged keeps that path from failing.
			if (responseMessage == null) return logger;

			logger = logger.ForContext("StatusCode", responseMessage.StatusCode);
			logger = logger.ForContext("ReasonPhrase", responseMessage.ReasonPhrase);
			if (_isDebug || !responseMessage.IsSuccessStatusCode)
			{
				if (responseMessage.Content != null)
				{
					var responseContent = await responseMessage.Content.ReadAsStringAsync();
					logger = logger.ForContext("ResponseContent", responseContent);
				}
			}
			return logger;
		}

		private async Task LogSuccess(HttpRequestMessage requestMessage, HttpResponseMessage responseMessage, long elapsedMilliseconds, ILogger logger)
		{
			logger = logger.ForContext("ElapsedMilliseconds", elapsedMilliseconds);
			logger = await LogRequestAsync(requestMessage, logger, true);
			logger = await LogResponseAsync(responseMessage, logger);
			logger = LogServiceToken(requestMessage, logger);
			// The template is given no arguments; its placeholders are rendered from the
			// properties that ForContext added above.
			logger.Verbose("{HttpMethod} - {AbsoluteUri} executed in {ElapsedMilliseconds} milliseconds with status code {StatusCode}");
		}

		private async Task LogError(HttpRequestMessage requestMessage, HttpResponseMessage responseMessage, long elapsedMilliseconds, ILogger logger, Exception exception = null)
		{
			logger = logger.ForContext("ElapsedMilliseconds", elapsedMilliseconds);
			logger = await LogRequestAsync(requestMessage, logger, false);
			logger = await LogResponseAsync(responseMessage, logger);
			logger = LogServiceToken(requestMessage, logger);
			if (exception == null)
			{
				logger.Error("{HttpMethod} - {AbsoluteUri} executed in {ElapsedMilliseconds} milliseconds with status code {StatusCode} {ReasonPhrase}");
			}
			else
			{
				logger.Error(exception, "{HttpMethod} - {AbsoluteUri} executed in {ElapsedMilliseconds} milliseconds with status code {StatusCode} {ReasonPhrase}");
			}
		}

		private ILogger LogServiceToken(HttpRequestMessage requestMessage, ILogger logger)
		{
			try
			{
				// The token is read from the request's Properties bag under the key
				// "ServiceToken". If that entry is missing or holds another type, the logger is
				// returned unchanged.
				if (!requestMessage.Properties.ContainsKey("ServiceToken")) return logger;
				if (!(requestMessage.Properties["ServiceToken"] is ServiceToken serviceToken)) return logger;
				logger = logger.ForContext("TokenSchoolId", serviceToken.SchoolId);
				logger = logger.ForContext("TokenUserId", serviceToken.UserId);
				logger = logger.ForContext("TokenEmail", serviceToken.Username);
				logger = logger.ForContext("TokenIsPasswordHashed", serviceToken.IsPasswordHashed);
				if (serviceToken.AuthenticationToken == null) return logger;
				// LinkedAccountsJson is added only when the ServiceToken holds an
				// AuthenticationToken.
				logger = logger.ForContext("TokenLinkedAccountsJson", serviceToken.AuthenticationToken.LinkedAccountsJson);
				return logger;
			}
			catch (Exception exception)
			{
				// Any error here is logged and swallowed, so failing to log the token never fails
				// the request itself.
				logger.Error(exception, "LogServiceToken failed");
				return logger;
			}
		}

		private static bool IsSensitiveHeader(string headerName)
		{
			return SensitiveHeaders.Contains(headerName, StringComparer.OrdinalIgnoreCase);
		}

		private static string GetLoggableUri(Uri uri)
		{
			if (uri == null) return null;
			// Mirrors the URI rule in LoggerConfigurationExtension: an absolute URI keeps its path
			// without the query, and a relative one is cut at its first '?'.
			return uri.IsAbsoluteUri ? uri.GetLeftPart(UriPartial.Path) : uri.ToString().Split('?')[0];
		}
	}
}
