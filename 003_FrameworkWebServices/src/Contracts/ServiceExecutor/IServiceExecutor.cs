/*
 * Declares asynchronous calls addressed by URL that return either raw string content, a typed
 * result of the caller's chosen type, or nothing. The first group takes a ServiceToken with each
 * call. The second group, starting at the tokenless GetContentAsync, omits it.
 */
using Framework.WebServices.Models.Authentication;
using System.Threading.Tasks;

namespace Framework.WebServices.Contracts.ServiceExecutor
{
    public interface IServiceExecutor
    {
        Task<string> GetContentAsync(string relativeUrl, ServiceToken serviceToken);
        Task<T> GetAsync<T>(string relativeUrl, ServiceToken serviceToken);
        /// <summary>
        /// DeleteAsync sends a request body, unlike GetAsync, and returns no result.
        /// </summary>
        Task DeleteAsync<TRequestBody>(string relativeUrl, TRequestBody body, ServiceToken serviceToken);
        Task<TResponse> PostAsync<TRequestBody, TResponse>(string relativeUrl, TRequestBody body, ServiceToken serviceToken);
        Task<TResponse> PostAsync<TResponse>(string relativeUrl, ServiceToken serviceToken);
        Task PostAsync<TRequestBody>(string relativeUrl, TRequestBody body, ServiceToken serviceToken);
        Task PostAsync(string relativeUrl, ServiceToken serviceToken);
        Task<string> PostContentAsync<TRequestBody>(string relativeUrl, TRequestBody body, ServiceToken serviceToken);
        Task<string> PostContentAsync(string relativeUrl, ServiceToken serviceToken);
        /// <summary>
        /// From here on, overloads take no ServiceToken. The POST overloads name their parameter
        /// url, while this GetContentAsync and the bodiless PostContentAsync keep relativeUrl.
        /// </summary>
        Task<string> GetContentAsync(string relativeUrl);
        Task<TResponse> PostAsync<TRequestBody, TResponse>(string url, TRequestBody body);
        Task<TResponse> PostAsync<TResponse>(string url);
        Task PostAsync<TRequestBody>(string url, TRequestBody body);
        Task PostAsync(string url);
        Task<string> PostContentAsync<TRequestBody>(string url, TRequestBody body);
        Task<string> PostContentAsync(string relativeUrl);
    }
}
