using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace BrabeBex
{
    /// <summary>
    /// Shared page helpers, and the readers that turn a missing or null JSON value into the type's
    /// empty value.
    /// </summary>
    public class Common
    {
        public void HideKeyBoardAndroid()
        {
            DependencyService.Get<IHideKeyBoard>()?.DismissKeyboard();
        }

        public static string CheckNullValueForString(JToken data, string key) => Read(data, key, "");

        public static int CheckNullValueForInt(JToken data, string key) => Read(data, key, 0);

        public static double CheckNullValueForDouble(JToken data, string key) => Read(data, key, 0d);

        public static bool CheckNullValueForBool(JToken data, string key) => Read(data, key, false);

        public static DateTime CheckNullValueForDateTime(JToken data, string key) => Read(data, key, DateTime.MinValue);

        /// <summary>
        /// Reads a date sent as "/Date(milliseconds)/" or as date text; empty text gives
        /// DateTime.MinValue.
        /// </summary>
        public static DateTime ExtractDateFromString(string date)
        {
            if (string.IsNullOrEmpty(date))
            {
                return DateTime.MinValue;
            }
            var match = Regex.Match(date, @"/Date\((-?\d+)");
            if (match.Success)
            {
                return DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(match.Groups[1].Value)).LocalDateTime;
            }
            return DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out var value)
                ? value
                : DateTime.Parse(date, CultureInfo.CurrentCulture);
        }

        private static T Read<T>(JToken data, string key, T empty)
        {
            var token = data?.SelectToken(key);
            return token == null || token.Type == JTokenType.Null ? empty : token.ToObject<T>();
        }
    }
}
