/*
 * Asks the MIS service for the minimum parent-app version and returns the raw response body as
 * text. The request is sent without a token, and any exception is logged and turns into an empty
 * string.
 */
using System;
using System.Threading.Tasks;
using Framework.WebServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using Xamarin.Essentials;
using Syncfusion.Licensing;
using BrabeBex.Helpers;
using RestSharp.Extensions;
using BrabeBex.Models;
using Serilog;
using Xamarin.Forms;
using Polly;
using Framework.WebServices.Models.Authentication;
using Framework.Business.Parent;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms.Xaml;
using Framework.Business.Parent.Contracts.Environment;

namespace BrabeBex.DataAccess
{
    public class AccountDataAccess
    {

        /// <summary>
        /// Gets the parent app minimum version.
        /// </summary>
        /// <returns>The parent app minimum version.</returns>
        public async Task<string> GetParentAppMinimumVersion()
        {
            var client = new RestClient(Constant.MIS_BASE_URL);
            // The RestSharp timeout is in milliseconds, so the call gives up after 15 seconds.
            client.Timeout = 15000;
            var endPoint = Constant.GetParentAppMinimumVersion;

            TaskCompletionSource<IRestResponse> tcs = new TaskCompletionSource<IRestResponse>();
            try
            {
                var request = new RestRequest(endPoint, Method.GET);
                request.AddHeader("Content-type", "application/json");
                request.RequestFormat = DataFormat.Json;


                // The callback form of ExecuteAsync is wrapped in a TaskCompletionSource so the
                // method can await it. A transport failure still delivers a response, with
                // ErrorException set, so the await completes.
                client.ExecuteAsync(request, restResponse =>
                {
                    var t = restResponse.ErrorException;
                    tcs.SetResult(restResponse);
                });

                var response = await tcs.Task;

				LogHelper.LogWebServiceResponse(response, false);


                // The body is returned unparsed; callers compare or parse the version text
                // themselves.
                return Convert.ToString(response.Content);
            }
            catch (Exception e1)
            {
                Log.Logger.Error(e1, "GetParentAppMinimumVersion");

                return "";
            }

        }
    }
}
