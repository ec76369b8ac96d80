/*
 * Carries a student ID and user ID with club schedule IDs held as one string.
 */
namespace BrabeBex.Models.QuickTopup
{
    public class WraparoundClubReservations
    {
        public int StudentID { get; set; }
        public int UserID { get; set; }
        public string ClubScheduleIDs { get; set; }
    }
}
