/*
 * Describes one menu entry read from a JSON token: its name, titles, link, icon, sort position,
 * enabled flag, and which of the side, user and footer menus it appears in. IsValid judges whether
 * the parsed entry is usable by checking only its Name.
 */
using Newtonsoft.Json.Linq;
using System;

namespace BrabeBex.Models
{
    /// <summary>
    /// Model for Check menu items enabled
    /// </summary>
    public class CheckMenuItemsEnabledModel
    {
        #region Variables
        public string Name { get; set; }
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public bool Enabled { get; set; }
        public int SortOrder { get; set; }
        public string Url { get; set; }
        public string Icon { get; set; }
        public bool IsSideMenu { get; set; }
        public bool IsUserMenu { get; set; }
        public bool IsFooterMenu { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor to parse data received from server on request
        /// </summary>
        /// <param name="data"></param>
        public CheckMenuItemsEnabledModel(JToken data)
        {
            try
            {
                Name = (string)data.SelectToken("Name");
                Title = (string)data.SelectToken("Title");
                SubTitle = (string)data.SelectToken("SubTitle");
                // Enabled, SortOrder and the three menu flags use non-nullable casts, so a missing
                // token throws. The catch then leaves that property and every later one at false,
                // 0 or null, while Name, Title and SubTitle keep their parsed values.
                Enabled = (bool)data.SelectToken("Enabled");
                SortOrder = (int)data.SelectToken("SortOrder");
                Url = (string)data.SelectToken("Url");
                Icon = (string)data.SelectToken("Icon");
                IsSideMenu = (bool)data.SelectToken("IsSideMenu");
                IsUserMenu = (bool)data.SelectToken("IsUserMenu");
                IsFooterMenu = (bool)data.SelectToken("IsFooterMenu");
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Returns true whenever Name is non-empty, even if parsing stopped partway; an entry
        /// missing only SortOrder still counts as valid, with SortOrder at 0.
        /// </summary>
        public bool IsValid()
        {
            bool IsValid = false;
            if (!string.IsNullOrEmpty(Name))
            {
                IsValid = true;
            }
            return IsValid;
        }
        #endregion
    }
}
