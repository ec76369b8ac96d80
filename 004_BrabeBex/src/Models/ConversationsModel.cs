using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BrabeBex.Models
{
    /// <summary>
    /// Body of GET api/v1/person/{id}/conversations/true.
    /// </summary>
    public class ConversationsModel
    {
        public List<Conversation> Conversations { get; set; }
        public List<MessageAttachments> MessageAttachments { get; set; }
    }

    public class MessageAttachments
    {
        public int MessageID { get; set; }
        public string FileName { get; set; }
        public int AttachmentID { get; set; }
    }

    /// <summary>
    /// The entries of the conversation shown in the chat page.
    /// </summary>
    public class ChatListingMessages
    {
        public ObservableCollection<Messages> MessagesModel { get; set; } = new ObservableCollection<Messages>();
    }
}
