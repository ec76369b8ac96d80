/*
 * Holds a message's sender, recipient, subject and body as preset string fields.
 */
namespace BrabeBex.Models
{
   public class ComposeMessageModel
    {
        public string senderID = "22061";
        public string recipientID = "2690";
        public string messageSubject = "Hello";
        public string messageBody = "Welcome";
    }
}
