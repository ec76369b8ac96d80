/*
 * Holds selectedIDs, a single string field that starts out empty.
 */
namespace BrabeBex.Models
{
   public class DeleteMessageModel
    {
        public string selectedIDs = "";
    }
}
