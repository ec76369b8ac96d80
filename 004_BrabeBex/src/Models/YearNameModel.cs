namespace BrabeBex.Models
{
    /// <summary>
    /// Holds one year name for display.
    /// </summary>
    public class YearNameModel
    {
        public string YearName { get; set; }
    }
}
