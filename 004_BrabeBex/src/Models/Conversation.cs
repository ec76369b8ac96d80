using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace BrabeBex.Models
{
    /// <summary>
    /// The parent's chat with one member of staff (RecipientId -1 = the school office).
    /// </summary>
    public class Conversation
    {
        public int RecipientId { get; set; }
        public string RecipientName { get; set; }
        public List<Messages> Messages { get; set; } = new List<Messages>();

        [JsonIgnore]
        public ImageSource UserImage { get; set; }
        public bool ShouldShowBlankLabel { get; set; }

        Messages Last => Messages?.Where(x => x.AttachmentID == 0).OrderBy(x => x.MessageDate).LastOrDefault();
        public string LastMessage => Last?.MessageFormattedString ?? Last?.Message;

        /// <summary>
        /// The time for a message of today, the date otherwise.
        /// </summary>
        public string LastMessageDateDisplay
        {
            get
            {
                if (Last == null) return "";
                var date = Last.MessageDate.ToLocalTime();
                return date.Date == DateTime.Today ? date.ToString("HH:mm") : date.ToString("dd/MM/yyyy");
            }
        }

        /// <summary>
        /// Received messages not read yet (attachment entries repeat their message, so they are left out).
        /// </summary>
        public int UnreadCount => Messages?.Count(x => x.Mode == 0 && !x.IsRead && x.AttachmentID == 0) ?? 0;
        public bool IsUnreadCountVisible => UnreadCount > 0;
    }
}
