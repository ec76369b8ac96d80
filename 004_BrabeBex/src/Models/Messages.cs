using System;

namespace BrabeBex.Models
{
    /// <summary>
    /// One entry of a chat (api/v1/person/{id}/conversations): a message, or, with AttachmentID set
    /// and ShowMessageDetails false, a file attached to a received message. Mode 0 = received by
    /// the parent, 1 = sent by the parent.
    /// </summary>
    public class Messages
    {
        public int MessageId { get; set; }
        public string Message { get; set; }
        public string MessageFormattedString { get; set; }
        public string Subject { get; set; }
        public bool IsRead { get; set; }
        public DateTimeOffset MessageDate { get; set; }
        public int Mode { get; set; }
        public string RecipientName { get; set; }
        public int AttachmentID { get; set; }
        public int LinkingRecipientID { get; set; }
        public bool ShowMessageDetails { get; set; }

        public bool IsMessageRecievedVisible => Mode == 0;
        public bool IsMessageSentVisible => Mode != 0;
        public bool IsAttachmentType => AttachmentID > 0;
        public string MessageDateDisplay => MessageDate.ToLocalTime().ToString("dd/MM/yyyy HH:mm");

        /// <summary>
        /// The server names the message's own recipient (the parent, for a received message); the
        /// chat shows the other person of the conversation instead.
        /// </summary>
        public void AssignAdditionalProperties(string recipientName)
        {
            RecipientName = recipientName;
        }
    }
}
