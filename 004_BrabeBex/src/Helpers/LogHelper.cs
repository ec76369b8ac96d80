/*
 * Writes diagnostic entries through Serilog's global logger. Each RestSharp response gets one
 * entry, with method, address and status attached as context properties. Each basket change gets
 * one entry naming the change, the calling place and the item. The cart methods differ only in the
 * label they pass to LogCartChange.
 */
using BrabeBex.Models.Store;
using RestSharp;
using Serilog;

namespace BrabeBex.Helpers
{
    /// <summary>
    /// Logs RestSharp responses (address without the query, status; the body only when asked or on
    /// failure) and every change to the basket lists.
    /// </summary>
    public static class LogHelper
    {
        public static void LogWebServiceResponse(IRestResponse response, bool logContent = false)
        {
            if (response == null) return;
            // GetLeftPart(Path) drops the query and fragment, so query parameters never reach the
            // log; a null ResponseUri or Request is logged as null.
            var logger = Log.Logger
                .ForContext("AbsoluteUri", response.ResponseUri?.GetLeftPart(System.UriPartial.Path))
                .ForContext("HttpMethod", response.Request?.Method)
                .ForContext("StatusCode", response.StatusCode);
            if (response.IsSuccessful)
            {
                if (logContent) logger = logger.ForContext("ResponseContent", response.Content);
                // Verbose sits below the Debug minimum that AppLogger sets, so under that
                // configuration success entries are filtered out.
                logger.Verbose("{HttpMethod} - {AbsoluteUri} returned {StatusCode}");
            }
            else
            {
                // Failures always carry the body and RestSharp's ErrorException, which may be
                // null.
                logger.ForContext("ResponseContent", response.Content).Error(response.ErrorException, "{HttpMethod} - {AbsoluteUri} failed with {StatusCode}");
            }
        }

        public static void LogCartListWillClear(string where) => LogCartChange("clear", where, null);

        public static void LogCartListWillAddItem(ProductInCartModel item, string where) => LogCartChange("add", where, item);

        public static void LogCartListWillRemoveItem(ProductInCartModel item, string where) => LogCartChange("remove", where, item);

        public static void LogCartListWillUpdateClubItem(ProductInCartModel item, string where) => LogCartChange("update club", where, item);

        public static void LogCartListWillUpdateDinnerItem(ProductInCartModel item, string where) => LogCartChange("update dinner", where, item);

        public static void LogCartListWillUpdateProductItem(ProductInCartModel item, string where) => LogCartChange("update product", where, item);

        public static void LogCheckoutCartListWillAddItem(ProductInCartModel item, string where) => LogCartChange("checkout add", where, item);

        private static void LogCartChange(string change, string where, ProductInCartModel item)
        {
            // The null-conditional reads let a clear, which passes no item, use the same template
            // with null item fields.
            Log.Logger.Information("Basket {Change} at {Where}: {ItemId} {ProductName} x{ProductCount} {Price}",
                change, where, item?.ItemId, item?.ProductName, item?.ProductCount, item?.Price);
        }
    }
}
