namespace BrabeBex.Models.Store
{
    /// <summary>
    /// Wraps one ID for a JSON request body: serialises as {"ID": value}.
    /// </summary>
    public class ab<T>
    {
        public ab(T id)
        {
            ID = id;
        }

        public T ID { get; set; }
    }
}
