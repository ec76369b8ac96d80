/*
 * Holds the ID of an announcement attachment, set through the constructor.
 */
namespace BrabeBex.Models
{
    public class AnnouncementGetFileModel
    {
        public string ID { get; set; }
        public AnnouncementGetFileModel(string attachmentID)
        {
            ID = attachmentID;
        }
    }
}
