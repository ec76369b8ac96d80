namespace BrabeBex
{
    /// <summary>
    /// The platform's busy indicator, shown over the page while a request runs.
    /// </summary>
    public interface IProgressInterface
    {
        void Show(string text);
        void Hide();
    }
}
