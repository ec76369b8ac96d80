using Xamarin.Forms;

namespace BrabeBex.Helpers
{
    /// <summary>
    /// Colour strings from the school's services come with or without a leading '#'; views bind
    /// them straight to Color properties, which need the '#'.
    /// </summary>
    public static class ColorHelper
    {
        public static string WithHash(string hex) =>
            string.IsNullOrEmpty(hex) || hex.StartsWith("#") ? hex : "#" + hex;

        /// <summary>
        /// White text or dots would not show on the white pages, so white becomes black.
        /// </summary>
        public static string ConvertToBlackIfWhite(string hex)
        {
            hex = WithHash(hex);
            if (string.IsNullOrEmpty(hex))
                return hex;
            var colour = Color.FromHex(hex);
            return colour.R == 1 && colour.G == 1 && colour.B == 1 ? "#000000" : hex;
        }
    }
}
