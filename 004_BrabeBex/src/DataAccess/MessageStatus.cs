/*
 * Carries a read flag, defaulting to 1, and selected IDs kept as one string.
 */
namespace BrabeBex.DataAccess
{

	public class MessageStatus
	{
		public int markAsRead = 1;
		public string selectedIDs = "";
	}

}
